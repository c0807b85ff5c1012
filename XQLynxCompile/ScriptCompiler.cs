/*
 * Takes a script from source text to a compiled DLL, or parses it only. The static Init runs once
 * per process: it loads the grammar, builds a test shared library from embedded C++ resources and
 * preloads the parse helper. After that, instance methods work on ScriptDoc objects. ParseScript
 * and ParseScriptHash only parse. CompileUserScript parses, translates and compiles one user
 * script into its own DLL, and CompilePresetScriptHash does the same for every script of one type
 * into a single DLL. Each instance shares one GlobalConfig among its parse helper, translate
 * helper and a FuncDocMapImp, which resolves function calls and caches function scripts across
 * calls. Outcomes are written back onto the ScriptDoc, saved through ScriptDocHelper and mirrored
 * into a CompilerResponse.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using DJLibrary.Log;
using GoldParser;
using BrideVo.Util;
using BrideVo.Common;
using BrideVo.Xml;
using static BrideVo.Data.DbHelper;
using BrideVo.Script;
using XQScriptParser;
using XQScriptTranslator;
using XQScriptStore;
using System.Security.Cryptography;

namespace XQLynxCompile
{
    public class ScriptCompiler
    {
        /// <summary>
        /// Function lookup table passed to every ParseScript call on this instance. Preset
        /// functions stay in it between calls, while the single-script paths drop user functions
        /// from it after a successful parse.
        /// </summary>
        protected FuncDocMapImp m_funcMap;
        private GlobalConfig m_config;
        private ParseHelper m_parse_helper;
        private TranslateHelper m_translate_helper;
        /// <summary>
        /// Guards the body of Init. IsInited is static, so once Init has succeeded, every later
        /// call returns true without taking the lock.
        /// </summary>
        private static readonly object m_mtx = new object();
        private static bool IsInited = false;
        private Stopwatch m_stopwatch = new Stopwatch();
        /// <summary>
        /// Passed to GlobalConfig.GetConfig inside Init, so it must be set through
        /// SetConfigFileName before the first successful Init; after that it is no longer read.
        /// </summary>
        private static string m_sConfigFileName = null;
        #region Compile Helper

        /// <summary>
        /// Both helpers and the function map receive the same config object, so a work stage opened
        /// on m_config is also the one CompileUserDLL reads through m_config.CurrentWork.
        /// </summary>
        public ScriptCompiler(GlobalConfig config)
        {
            m_config = config;
            m_parse_helper = new ParseHelper(m_config);
            m_translate_helper = new TranslateHelper(m_config);

            m_funcMap = new FuncDocMapImp(config);
        }

        /// <summary>
        /// Copies three embedded resources to temp files with random names. In the two .cpp
        /// resources it substitutes the generated header's file name, then compiles all of them
        /// into a shared DLL. Returns true only when the compiler exits with code 0; otherwise it
        /// logs the compiler's standard error.
        /// </summary>
        protected static bool InitGCC(GlobalConfig config)
        {
            Assembly assembly = Assembly.GetExecutingAssembly();

            string sTempDir = GlobalConfig.TempDir;

            // Each name is a fresh GUID in "N" format (32 hex digits, no dashes), so these files
            // do not collide with others left in TempDir.
            string sCompilePath = string.Format("{0}\\{1}.cpp", sTempDir, Guid.NewGuid().ToString("N"));
            // The bare header name is kept apart from its full path because the .cpp sources
            // receive only the name, and they are written into the same TempDir as the header.
            string sIntegratedHeader = string.Format("{0}.h", Guid.NewGuid().ToString("N"));
            string sIntegratedHeaderPath = string.Format("{0}\\{1}", sTempDir, sIntegratedHeader);
            string sScriptPath = string.Format("{0}\\{1}.cpp", sTempDir, Guid.NewGuid().ToString("N"));
            string sDllPath = string.Format("{0}\\{1}.dll", sTempDir, Guid.NewGuid().ToString("N"));

            // The list handed to CompileShareDll also contains the output DLL path next to the
            // three sources.
            ReferenceFileCollection lstFile = new ReferenceFileCollection();
            lstFile.Add(sCompilePath);
            lstFile.Add(sIntegratedHeaderPath);
            lstFile.Add(sScriptPath);
            lstFile.Add(sDllPath);

            StreamWriter sw = new StreamWriter(sCompilePath);

            string res = "XQScriptCompile.InitGCC.DJScriptAPI.cpp";

            using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream(res)))
            {
                // A literal Replace of "{0}" is used rather than string.Format, so any other
                // braces in the C++ source pass through unchanged.
                sw.Write(sr.ReadToEnd().Replace("{0}", sIntegratedHeader));
                sw.Close();
            }

            res = "XQScriptCompile.InitGCC.script.cpp";

            using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream(res)))
            {
                sw = new StreamWriter(sScriptPath);
                sw.Write(sr.ReadToEnd().Replace("{0}", sIntegratedHeader));
                sw.Close();
            }

            res = "XQScriptCompile.InitGCC.script.h";

            using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream(res)))
            {
                sw = new StreamWriter(sIntegratedHeaderPath);
                // The header itself is copied without substitution.
                sw.Write(sr.ReadToEnd());
                sw.Close();
            }

            // Opens a work stage on the config. The using on CurrentWork disposes that stage once
            // the compile has finished.
            config.CreateWorkStage();

            using (config.CurrentWork)
            {
                using (CompileProcess cp = ProcessFactory.CreateCompileProcess(config, "UTF-8"))
                {
                    ProcessExecResult result = cp.CompileShareDll(sDllPath, lstFile);

                    if (result.ExitCode != 0)
                    {
                        Logger.LogError("InitGCC failed. g++ returns:\n=====\n{0}\n=====\n"
                            , result.StandardError);
                    }

                    return result.ExitCode == 0;
                }
            }
        }

        public static void SetConfigFileName(string sConfigFileName)
        {
            m_sConfigFileName = sConfigFileName;
        }

        /// <summary>
        /// Returns true at once after an earlier success. A false result leaves IsInited false, so
        /// the next call runs every step again, including the g++ build.
        /// </summary>
        public static bool Init()
        {
            if (IsInited)
            {
                return true;
            }

            lock (m_mtx)
            {
                using (Utils.TimeMeasureLogger logger = new Utils.TimeMeasureLogger("ScriptCompiler.Init"))
                {
                    using (GlobalConfig config = GlobalConfig.GetConfig(string.Empty, "System", m_sConfigFileName))
                    {
                        Utils.CreateDir(GlobalConfig.TempDir);
                        Assembly assembly = Assembly.GetExecutingAssembly();

                        // Init Parser
                        GoldParser.Grammar grammar = GrammarFactory.GetGrammar(true);
                        // The parser step counts as ready whenever the factory returns a grammar.
                        bool isParserInited = grammar != null;


                        // Init GCC
                        bool isGccInited = InitGCC(config);


                        // Init ParserHelper
                        FuncDocMap docMap = new FuncDocMap();
                        string strXmlPreparseContent;
                        using (StreamReader sr = new StreamReader(assembly.GetManifestResourceStream("XQScriptCompile.InitGCC.Preparsed.xml")))
                        {
                            strXmlPreparseContent = sr.ReadToEnd();
                        }
                        ScriptDocCollection sdc = XmlHelper.CreateScriptDocs(strXmlPreparseContent);

                        // InitParser receives the first script doc from the embedded preparsed
                        // XML, or null if the XML yields none.
                        bool isParseHelper = ParseHelper.InitParser(sdc.FirstOrDefault(), grammar, docMap, config);

                        // The non-short-circuit & is applied after all three steps have already
                        // run; Init succeeds only if each of them succeeded.
                        IsInited = isParserInited & isGccInited & isParseHelper;

                        return IsInited;
                    }
                }
            }
        }
        #endregion


        #region Parse and Compile Script

        /// <summary>
        /// Input for ParseScript and CompileUserScript. Lang is used only by translation and by the
        /// compiler process, and ParseScript ignores it.
        /// </summary>
        public class CompilerRequest
        {
            public ScriptDoc Script { get; set; }
            public bool GrammarUsage { get; set; }
            public string Lang { get; set; }

            public CompilerRequest(ScriptDoc script, bool grammar_usage, string lang)
            {
                Script = script;

                GrammarUsage = grammar_usage;

                Lang = lang;
            }
        }

        /// <summary>
        /// Starts as None with an empty message and an empty exception group, so callers can read
        /// Exceptions without checking for null.
        /// </summary>
        public class CompilerResponse
        {
            public CompileStatus Status { get; set; }

            public string Message { get; set; }

            public CompileExceptionGroup Exceptions { get; set; }

            public CompilerResponse()
            {
                Status = CompileStatus.None;
                Message = string.Empty;
                Exceptions = new CompileExceptionGroup();
            }
        }

        /// <summary>
        /// Parses one script without translating or compiling it. A script not yet in the store is
        /// inserted first, and the status is saved afterwards. ELException maps to Error and is
        /// saved with its line and position. DbException maps to DBError and is not saved. Any
        /// other exception maps to Error and is not saved.
        /// </summary>
        public ScriptCompiler.CompilerResponse ParseScript(ScriptCompiler.CompilerRequest request)
        {
            ScriptCompiler.CompilerResponse response = new ScriptCompiler.CompilerResponse();

            try
            {
                // Scripts of type None are rejected before any database write.
                if (request.Script.Scripttype == (int)ScriptType.None)
                {
                    throw new Exception("No Script Type.");
                }

                // LastCompileTime is stamped before parsing, so even a failed parse records when
                // it was attempted, as long as the ELException branch saves it.
                request.Script.LastCompileTime = SQLite.Now;

                // The lookup is by ID and type. CreateTime and UpdateTime are stamped only when
                // the script is inserted for the first time.
                if (m_config.ScriptDocHelper.FindScriptDocByGUID(
                    m_config.AppID, m_config.UserID, string.Empty, request.Script.ID, request.Script.Scripttype) == null)
                {
                    request.Script.CreateTime = SQLite.Now;

                    request.Script.UpdateTime = SQLite.Now;

                    m_config.ScriptDocHelper.InsertScript(
                        m_config.AppID, m_config.UserID, string.Empty, request.Script);
                }

                request.Script.Clear();

                // Runs in two passes: a static syntax parse that uses only the grammar flag, then
                // the full parse that resolves calls through m_funcMap. Clear is called on the
                // script before each pass.
                ParseHelper.SyntaxParse(request.Script, request.GrammarUsage);

                request.Script.Clear();

                m_parse_helper.ParseScript(request.Script, m_funcMap, request.GrammarUsage);

                request.Script.CompileStatus = CompileStatus.OK;

                request.Script.CompileMsg = string.Empty;

                // Reached only on success. It removes the non-preset functions cached during this
                // parse, so the next request looks them up again through GetFunc.
                m_funcMap.DeleteUserFunc();

                m_config.ScriptDocHelper.UpdateScript(
                    m_config.AppID, m_config.UserID, string.Empty, request.Script);
            }
            catch (ELException ex)
            {
                request.Script.CompileStatus = CompileStatus.Error;
                if (ex.InnerException != null)
                {
                    request.Script.CompileMsg = string.Format("Error:[{0}] At Line:[{1}] Pos:[{2}]",
                    ex.InnerException.Message, ex.SrcLineNumber, ex.SrcPosition);
                }
                else
                {
                    request.Script.CompileMsg = string.Format("{0} At Line:[{1}] Pos:[{2}]",
                        ex.Message, ex.SrcLineNumber, ex.SrcPosition);
                }

                response.Exceptions.Add(request.Script.Name, request.Script.ID, request.Script.Scripttype
                    , ex.SrcLineNumber, ex.SrcPosition, ex);

                m_config.ScriptDocHelper.UpdateScript(
                    m_config.AppID, m_config.UserID, string.Empty, request.Script);
            }
            catch (System.Data.Common.DbException ex)
            {
                // No UpdateScript is attempted in this branch, so the DBError status reaches only
                // the response. The position is recorded as 0,0.
                request.Script.CompileStatus = CompileStatus.DBError;
                request.Script.CompileMsg = ex.Message;
                response.Exceptions.Add(request.Script.Name, request.Script.ID, request.Script.Scripttype
                    , 0, 0, ex);
            }
            catch (Exception ex)
            {
                request.Script.CompileStatus = CompileStatus.Error;
                request.Script.CompileMsg = ex.Message;
                response.Exceptions.Add(request.Script.Name, request.Script.ID, request.Script.Scripttype
                    , 0, 0, ex);
            }
            finally
            {
                // Copies the script's final status and message in every case. If UpdateScript
                // throws inside the first catch, this still runs, but that exception then leaves
                // the method.
                response.Status = request.Script.CompileStatus;

                response.Message = request.Script.CompileMsg;
            }

            return response;
        }

        /// <summary>
        /// Input for CompilePresetScriptHash. A non-empty Folder makes that method wipe the user's
        /// scripts of this type and reload them from the files there; an empty one reuses what is
        /// already stored.
        /// </summary>
        public class CompilerPresetRequest
        {
            public ScriptType Type { get; set; }
            public string Folder { get; set; }
            public bool GrammarUsage { get; set; }
            public string Lang { get; set; }

            public CompilerPresetRequest(ScriptType type, string folder, bool grammar_usage, string lang)
            {
                Type = type;

                Folder = folder;

                GrammarUsage = grammar_usage;

                Lang = lang;
            }
        }

        /// <summary>
        /// Input for ParseScriptHash: a list of XSB file paths plus the script type to pick out of
        /// them.
        /// </summary>
        public class CompilerHashRequest
        {
            public string[] Files { get; set; }
            public ScriptType Type { get; set; }
            public bool GrammarUsage { get; set; }
            public string Lang { get; set; }

            public CompilerHashRequest(string[] files, ScriptType type, bool grammar_usage, string lang)
            {
                Files = files;

                Type = type;

                GrammarUsage = grammar_usage;

                Lang = lang;
            }
        }

        /// <summary>
        /// 解析預設腳本檔（XSB）中指定類型的腳本，不翻譯也不編譯
        /// </summary>
        public CompilerResponse ParseScriptHash(CompilerHashRequest request)
        {
            CompilerResponse response = new CompilerResponse();

            using (new Utils.TimeMeasureLogger(MethodInfo.GetCurrentMethod().Name, request.Type, request.Files.Length))
            {
                ScriptDocCollection lstSd = new ScriptDocCollection();
                // Files are read with Encoding.Default, which depends on the runtime and the
                // system, so the XSB files must be written in that encoding.
                foreach (string sFile in request.Files)
                {
                    lstSd.AddRange(XmlHelper.CreateScriptDocs(File.ReadAllText(sFile, Encoding.Default))
                        .Where(sd => sd.Scripttype == (int)request.Type));
                }

                // AppID and UserID are stamped before AddFunc because the map key is UserID.Name.
                // Otherwise the key would carry whatever user the XML held.
                foreach (ScriptDoc sd in lstSd)
                {
                    sd.AppID = m_config.AppID;
                    sd.UserID = m_config.UserID;
                }
                // Every function in the batch is registered before any parsing, so a script can
                // call a function that appears later in the list or in another file. AddFunc keeps
                // only Function-type scripts.
                m_funcMap.AddFunc(lstSd);

                foreach (ScriptDoc sd in lstSd)
                {
                    // An ELException is recorded and the loop moves on to the next script. Any
                    // other exception leaves the method with no response.
                    try
                    {
                        m_parse_helper.ParseScript(sd, m_funcMap, request.GrammarUsage);
                    }
                    catch (ELException ex)
                    {
                        response.Exceptions.Add(sd.Name, sd.ID, sd.Scripttype, ex.SrcLineNumber, ex.SrcPosition, ex);
                    }
                }

                // The status is ParseError if at least one script failed, and OK otherwise,
                // including when no script matched the type.
                response.Status = response.Exceptions.Count == 0 ? CompileStatus.OK : CompileStatus.ParseError;
            }
            return response;
        }

        /// <summary>
        /// Runs the full pipeline for one user script inside a work stage. The steps are: pre
        /// event, store lookup or insert, removal of the old DLL, syntax parse, parse, translate,
        /// compile, and an MD5 of the new DLL. Each failing stage sets its own status before
        /// rethrowing, and the shared catch keeps that status. The finally block always fires the
        /// post event, saves the script and logs.
        /// </summary>
        public CompilerResponse CompileUserScript(CompilerRequest request)
        {
            CompilerResponse response = new CompilerResponse();
            using (Utils.TimeMeasureLogger logger = new Utils.TimeMeasureLogger(MethodInfo.GetCurrentMethod().Name, request.Script))
            {
                // CompileUserDLL reads m_config.CurrentWork.ReferenceFiles, so compiling must
                // happen inside this using block.
                using (m_config.CreateWorkStage())
                {
                    ScriptDoc origScript = null;
                    try
                    {
                        if (GlobalConfig.CompileEvents.PreEvent != null)
                        {
                            GlobalConfig.CompileEvents.PreEvent(m_config);
                        }
                        if (request.Script.Scripttype == (int)ScriptType.None)
                        {
                            throw new Exception("Script type is None.");
                        }

                        // origScript is kept so that, on failure, the stored version is saved back
                        // with only its status and message changed, instead of the request's
                        // edited content.
                        origScript = m_config.ScriptDocHelper.FindScriptDocByGUID(m_config.AppID
                            , m_config.UserID, string.Empty, request.Script.ID, request.Script.Scripttype);

                        if (origScript == null)
                        {
                            request.Script.CreateTime = SQLite.Now;

                            request.Script.UpdateTime = SQLite.Now;

                            m_config.ScriptDocHelper.InsertScript(m_config.AppID, m_config.UserID, string.Empty,
                                request.Script);
                        }
                        else
                        {
                            // For an existing script, UpdateTime is taken from the stored copy.
                            request.Script.UpdateTime = origScript.UpdateTime;
                        }

                        string sDllPath = string.Format("{0}\\{1}", m_config.UserDllDir,
                            request.Script.DLLName);

                        using (new Utils.TimeMeasureLogger("Check Dll", sDllPath))
                        {
                            // The old DLL is deleted before compiling, so after a failed build no
                            // DLL from an earlier build remains at this path.
                            if (File.Exists(sDllPath))
                            {
                                // Attributes are reset to Normal first because File.Delete throws
                                // on a read-only file.
                                File.SetAttributes(sDllPath, FileAttributes.Normal);

                                if (Utils.IsFileLocked(new FileInfo(sDllPath)))
                                {
                                    // DLLError is set before throwing. Because it is neither OK
                                    // nor None, the catch below does not overwrite it with Error.
                                    request.Script.CompileStatus = CompileStatus.DLLError;

                                    request.Script.CompileMsg =
                                        "The script is running. Stop it before compiling.";

                                    throw new Exception(request.Script.CompileMsg);
                                }

                                File.Delete(sDllPath);
                            }
                        }

                        try
                        {
                            ParseHelper.SyntaxParse(request.Script, request.GrammarUsage);
                        }
                        catch (ELException)
                        {
                            // Syntax and parse failures map to Error, and translation failures map
                            // to TranslateError. Each rethrow carries that status into the catch.
                            request.Script.CompileStatus = CompileStatus.Error;
                            throw;
                        }

                        IELTree treeExp = null;

                        try
                        {
                            treeExp = m_parse_helper.ParseScript(request.Script, m_funcMap, request.GrammarUsage);

                            // Runs only when the parse succeeded.
                            m_funcMap.DeleteUserFunc();
                        }
                        catch (ELException)
                        {
                            request.Script.CompileStatus = CompileStatus.Error;
                            throw;
                        }

                        try
                        {
                            m_translate_helper.TranslateScript(request.Script, treeExp, request.Lang);
                        }
                        catch (ELException)
                        {
                            request.Script.CompileStatus = CompileStatus.TranslateError;
                            throw;
                        }

                        string strOutput = string.Empty;
                        string strError = string.Empty;

                        // Yields OK or CompileError from the compiler's exit code. If
                        // CompileUserDLL itself throws, it sets CompileError and rethrows into the
                        // catch below.
                        request.Script.CompileStatus = CompileUserDLL(request.Script
                            , out strOutput, out strError, request.Lang);

                        if (request.Script.CompileStatus == CompileStatus.OK)
                        {
                            request.Script.LastCompileOKTime = SQLite.Now;
                            request.Script.LastCompileTime = request.Script.LastCompileOKTime;
                            request.Script.CompileMsg = string.Empty;

                            // Identify becomes the lowercase hex MD5 of the new DLL. The file is
                            // read through readAllBytes, which keeps retrying while the file
                            // cannot be opened.
                            request.Script.Identify = GetMd5Hash(readAllBytes(sDllPath));

                            // Clears the Normal, UrgentImportant and Important bits and leaves
                            // every other bit as it was. Each XOR runs only after its bit tests as
                            // set, so it can only clear. For example, a mask holding Normal plus
                            // one other flag ends with only that other flag.
                            int statusMask = Convert.ToInt32(request.Script.StatusMask);
                            if ((statusMask & (int)UrgentLevel.Normal) == (int)UrgentLevel.Normal)
                            {
                                statusMask ^= (int)UrgentLevel.Normal;
                            }
                            if ((statusMask & (int)UrgentLevel.UrgentImportant) == (int)UrgentLevel.UrgentImportant)
                            {
                                statusMask ^= (int)UrgentLevel.UrgentImportant;
                            }
                            if ((statusMask & (int)UrgentLevel.Important) == (int)UrgentLevel.Important)
                            {
                                statusMask ^= (int)UrgentLevel.Important;
                            }
                            request.Script.StatusMask = statusMask.ToString();
                        }
                        else
                        {
                            // On a compile failure the message is the compiler's standard error
                            // and Identify is emptied.
                            request.Script.CompileMsg = strError;
                            request.Script.Identify = string.Empty;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);

                        // Only exceptions that are not ELException and that arrive while the
                        // status is still OK or None become Error. Statuses already set by the
                        // stages, such as DLLError or TranslateError, are kept.
                        if (!(ex is ELException) && (request.Script.CompileStatus == CompileStatus.OK || request.Script.CompileStatus == CompileStatus.None))
                            request.Script.CompileStatus = CompileStatus.Error;

                        // When a stored copy exists, it replaces the request's script, and only
                        // the new status and message are carried over.
                        if (origScript != null)
                        {
                            origScript.CompileStatus = request.Script.CompileStatus;
                            origScript.CompileMsg = request.Script.CompileMsg;
                            request.Script = origScript;
                        }
                        request.Script.LastCompileTime = SQLite.Now;

                        if (ex is ELException)
                        {
                            ELException ee = ex as ELException;

                            if (ee.InnerException != null)
                            {
                                request.Script.CompileMsg = string.Format("{0} at Line:[{1}] Pos:[{2}]",
                                    ee.InnerException.Message, ee.SrcLineNumber, ee.SrcPosition);
                            }
                            else
                            {
                                request.Script.CompileMsg = string.Format("{0} at Line:[{1}] Pos:[{2}]",
                                    ee.Message, ee.SrcLineNumber, ee.SrcPosition);
                            }

                            // ELExceptions carry their source line and position, while other
                            // exceptions are recorded at -1,-1.
                            response.Exceptions.Add(request.Script.Name, request.Script.ID,
                                request.Script.Scripttype, ee.SrcLineNumber, ee.SrcPosition, ex);
                        }
                        else
                        {
                            request.Script.CompileMsg = ex.Message;

                            response.Exceptions.Add(request.Script.Name, request.Script.ID,
                                request.Script.Scripttype, -1, -1, ex);
                        }
                    }
                    finally
                    {
                        // PostEvent runs before the save and sees the final script and the
                        // exceptions collected so far.
                        if (GlobalConfig.CompileEvents.PostEvent != null)
                        {
                            GlobalConfig.CompileEvents.PostEvent(m_config, request.Script,
                                response.Exceptions);
                        }

                        // The script is saved on every outcome, both success and failure.
                        m_config.ScriptDocHelper.UpdateScript(
                            m_config.AppID, m_config.UserID, string.Empty, request.Script);

                        logger.SetLogger(
                            request.Script.CompileStatus == CompileStatus.OK ? Utils.TimeMeasureLogger.Status.Success : Utils.TimeMeasureLogger.Status.Failed,
                            false, request.Script.CompileStatus, request.Script.CompileMsg);

                        response.Status = request.Script.CompileStatus;

                        response.Message = request.Script.CompileMsg;
                    }
                }
            }
            return response;
        }

        #endregion

        #region Compile Preset Script

        /// <summary>
        /// Builds one DLL holding every script of one type for the configured user. It may first
        /// reload those scripts from XSB files, then parses and translates each one, stopping
        /// before the compiler if any script fails. It runs the compiler once over the work stage's
        /// reference files, and finally stamps every script with the DLL's MD5.
        /// </summary>
        public CompilerResponse CompilePresetScriptHash(CompilerPresetRequest request)
        {
            CompilerResponse response = new CompilerResponse();

            using (new Utils.TimeMeasureLogger(
                MethodInfo.GetCurrentMethod().Name, request.Type, request.Folder, request.GrammarUsage, request.Lang))
            {
                // The stage lives under TempDir in a subfolder named after the type abbreviation.
                // Its ReferenceFiles are what CompilePreset receives.
                m_config.CreateWorkStage(string.Format("{0}\\{1}"
                    , GlobalConfig.TempDir, ScriptTypeStr.GetScriptTypeAbbr(request.Type)));

                using (WorkInfo info = m_config.CurrentWork)
                {
                    try
                    {
                        // 删除dll
                        string sPath = string.Format("{0}\\{1}_{2}.dll", m_config.UserDllDir, m_config.UserID, ScriptTypeStr.GetScriptTypeAbbr(request.Type));
                        // For Lang "cn" in any case, the name gets an uppercase language suffix.
                        // For example, user "u1" and abbreviation "ABC" give "u1_ABC_CN.dll"
                        // instead of "u1_ABC.dll".
                        if (request.Lang.ToLower() == "cn")
                        {
                            sPath = string.Format("{0}\\{1}_{2}_{3}.dll", m_config.UserDllDir, m_config.UserID, ScriptTypeStr.GetScriptTypeAbbr(request.Type),request.Lang.ToUpper());
                        }
                        // The old DLL is removed before building. This same path is hashed after a
                        // successful compile.
                        if (File.Exists(sPath))
                        {
                            File.SetAttributes(sPath, FileAttributes.Normal);

                            File.Delete(sPath);
                        }

                        ScriptDocCollection lstSd = new ScriptDocCollection();

                        using (new Utils.TimeMeasureLogger(string.Format("Load preset XSB files from '{0}'",
                            string.IsNullOrEmpty(request.Folder) ? m_config.UserDbPath : request.Folder)))
                        {
                            if (!string.IsNullOrEmpty(request.Folder))
                            {
                                // Both the scripts and the folders of this user and type are wiped
                                // before reloading, so the store ends up holding exactly what the
                                // XSB files in the folder contain.
                                m_config.ScriptDocHelper.TruncateTable(string.Empty, string.Empty, m_config.UserID, request.Type);
                                m_config.FolderDocHelper.RemoveFolderByType(string.Empty, string.Empty, m_config.UserID, request.Type);

                                foreach (string sFile in Directory.GetFiles(request.Folder))
                                {
                                    ScriptDocCollection lstTmp = XmlHelper.CreateScriptDocs(
                                        File.ReadAllText(sFile, Encoding.Default));

                                    foreach (ScriptDoc sd in lstTmp)
                                    {
                                        if (sd.Scripttype == (int)request.Type)
                                        {
                                            sd.AppID = m_config.AppID;
                                            sd.UserID = m_config.UserID;
                                            
                                            // A non-root folder is inserted only when
                                            // FindFolderDoc finds none with the same name, type
                                            // and parent path.
                                            if (!sd.Folder.IsRoot())
                                            {
                                                FolderDoc folderDoc = m_config.FolderDocHelper.FindFolderDoc(
                                                    string.Empty, string.Empty, m_config.UserID,
                                                    sd.Folder.Name, (ScriptType)sd.Scripttype, sd.Folder.ParentPath);
                                                if (folderDoc == null)
                                                {
                                                    folderDoc = new FolderDoc(sd.Folder);
                                                    m_config.FolderDocHelper.InsertFolder(string.Empty, string.Empty, m_config.UserID, folderDoc);
                                                }
                                            }

                                            lstSd.Add(sd);
                                        }
                                    }
                                }
                                // All loaded scripts are inserted in one batch, after every file
                                // has been read.
                                m_config.ScriptDocHelper.InsertScript(string.Empty, string.Empty, m_config.UserID, lstSd);
                            }
                            else
                            {
                                lstSd = m_config.ScriptDocHelper.FindAllScriptDoc(string.Empty, string.Empty,
                                    m_config.UserID, (int)request.Type);
                            }
                        }

                        // Function scripts are reordered by GetBuildOrder and filtered back to the
                        // requested type; other types keep their load order. The order matters
                        // because each function that translates is added to m_funcMap only after
                        // its own turn.
                        ScriptDocCollection compiList =
                            request.Type.Is(ScriptType.Function)
                            ? new ScriptDocCollection(m_config.DependentGraphHelper.GetBuildOrder(lstSd)
                                .Where(s => ((ScriptType)s.Scripttype).Is(request.Type))) : lstSd;

                        int processed_script_count = 0;

                        using (new Utils.TimeMeasureLogger("Parse and translator {0} script(s)", compiList.Count))
                        {
                            // BeginTranslateScripts and EndTranslateScripts bracket the per-script
                            // TranslateScripts calls for this type.
                            m_translate_helper.BeginTranslateScripts(request.Type);

                            foreach (ScriptDoc sd in compiList)
                            {
                                sd.LastCompileTime = SQLite.Now;

                                IELTree treeExp;

                                try
                                {
                                    treeExp = m_parse_helper.ParseScript(sd, m_funcMap, request.GrammarUsage);
                                }
                                catch (ELException ex)
                                {
                                    // A parse failure is saved and recorded in
                                    // response.Exceptions, and the loop continues with the next
                                    // script.
                                    sd.CompileStatus = CompileStatus.Error;
                                    sd.CompileMsg = string.Format("{0} At Line:[{1}] Pos:[{2}]",
                                        ex.InnerException != null ? ex.InnerException.Message : ex.Message,
                                        ex.SrcLineNumber, ex.SrcPosition);

                                    response.Exceptions.Add(sd.Name, sd.ID, sd.Scripttype,
                                        ex.SrcLineNumber, ex.SrcPosition, ex);

                                    m_config.ScriptDocHelper.UpdateScript(
                                        string.Empty, string.Empty, m_config.UserID, sd);

                                    Logger.LogException(ex);

                                    continue;
                                }

                                try
                                {
                                    m_translate_helper.TranslateScripts(sd, treeExp, request.Lang);
                                }
                                catch (Exception ex)
                                {
                                    // A translation failure is saved with TranslateError but is
                                    // not added to response.Exceptions, so the summary message
                                    // built below lists only parse errors.
                                    sd.CompileStatus = CompileStatus.TranslateError;
                                    sd.CompileMsg = ex.Message;

                                    m_config.ScriptDocHelper.UpdateScript(
                                        string.Empty, string.Empty, m_config.UserID, sd);

                                    Logger.LogException(ex);

                                    continue;
                                }

                                sd.CompileStatus = CompileStatus.OK;
                                sd.CompileMsg = string.Empty;
                                sd.LastCompileOKTime = SQLite.Now;

                                if (sd.Scripttype == (int)ScriptType.Function)
                                {
                                    m_funcMap.AddFunc(sd);
                                }

                                processed_script_count++;
                            }

                            m_translate_helper.EndTranslateScripts();
                        }

                        // If any script failed, the compiler is never run. The message starts with
                        // the user ID and type, followed by one line per recorded exception.
                        // CompileError survives the catch because that catch overwrites only OK or
                        // None.
                        if (processed_script_count != compiList.Count)
                        {
                            response.Status = CompileStatus.CompileError;
                            response.Message = string.Format("Error: {0} {1}\n", m_config.UserID, request.Type.ToString());
                            foreach (var item in response.Exceptions)
                            {
                                response.Message += item.ExceptionMsg + "\n";
                            }

                            throw new ApplicationException(response.Message);
                        }

                        using (CompileProcess process = ProcessFactory.CreateCompileProcess(m_config, request.Lang))
                        {
                            Utils.CreateDir(m_config.UserDllDir);

                            // One compiler run covers all translated scripts through the stage's
                            // reference files.
                            ProcessExecResult exec_result = process.CompilePreset(m_config.UserID, request.Type, info.ReferenceFiles, request.Lang);

                            string identify = string.Empty;

                            if (exec_result.ExitCode == 0)
                            {
                                response.Status = CompileStatus.OK;
                                response.Message = string.Empty;

                                // Unlike CompileUserScript, this reads the DLL once, with no
                                // retry.
                                identify = GetMd5Hash(File.ReadAllBytes(sPath));
                            }
                            else
                            {
                                response.Status = CompileStatus.CompileError;
                                response.Message = exec_result.StandardError;
                                throw new ApplicationException(response.Message);
                            }
                            // This point is reached only when every script succeeded. Each script
                            // then gets the same Identify, and all of them are saved in one batch.
                            foreach (ScriptDoc sd in compiList)
                            {
                                sd.Identify = identify;
                            }
                            m_config.ScriptDocHelper.UpdateScript(string.Empty, string.Empty, m_config.UserID, compiList);
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex);

                        if (response.Status == CompileStatus.OK || response.Status == CompileStatus.None)
                        {
                            response.Status = CompileStatus.Error;
                            response.Message = ex.Message;
                        }
                    }
                }
            }
            return response;
        }

        /// <summary>
        /// Runs the compiler for one script with the current work stage's reference files. It
        /// reports OK or CompileError from the exit code. On an exception, it fills both out
        /// strings with the exception's message, marks the script CompileError, and rethrows.
        /// </summary>
        protected CompileStatus CompileUserDLL(ScriptDoc script, out string strOutput, out string strError, string strLang)
        {
            try
            {
                CompileStatus status = CompileStatus.CompileError;

                using (CompileProcess process = ProcessFactory.CreateCompileProcess(m_config, strLang))
                {
                    Utils.CreateDir(m_config.UserDllDir);

                    ProcessExecResult result = process.CompileScript(script, m_config.CurrentWork.ReferenceFiles);

                    strOutput = result.StandardOutput;
                    strError = result.StandardError;

                    status = result.ExitCode == 0 ? CompileStatus.OK : CompileStatus.CompileError;
                }

                return status;
            }
            catch (Exception ex)
            {
                strOutput = ex.Message;
                strError = ex.Message;

                script.CompileStatus = CompileStatus.CompileError;

                throw;
            }
        }

        /// <summary>
        /// Writes the given command to the compiler process's standard input and returns its exit
        /// code. On a non-zero exit, standard error is written to
        /// "&lt;UserID&gt;&lt;type&gt;Output.txt", a path relative to the current working
        /// directory.
        /// </summary>
        protected int CompilePresetDLL(string sScriptType, string strCmd, out string strOutput,
            out string strError, string sLang)
        {
            Utils.CreateDir(m_config.UserDllDir);

            using (CompileProcess process = ProcessFactory.CreateCompileProcess(m_config, sLang))
            {
                process.StandardInput.WriteLine(strCmd);

                ProcessExecResult result = new ProcessExecResult(process);

                
                strOutput = result.StandardOutput;

                strError = result.StandardError;

                if (result.ExitCode != 0)
                {
                    using (StreamWriter sw = new StreamWriter(string.Format("{0}{1}Output.txt", m_config.UserID, sScriptType)))
                    {
                        sw.Write(strError);
                    }
                }

                return result.ExitCode;
            }
        }

        /// <summary>
        /// Retries right away with no delay, making up to 100001 attempts in total, and then
        /// rethrows the last exception.
        /// </summary>
        private byte[] readAllBytes(string path)
        {
            int maxRetry = 100000;
            int retryTime = 0;
            byte[] bytes;
            while (true)
            {
                try
                {
                    bytes = File.ReadAllBytes(path);
                    break;
                }
                catch (Exception)
                {
                    if (++retryTime > maxRetry)
                    {
                        throw;
                    }
                    continue;
                }
            }
            return bytes;
        }

        /// <summary>  
        /// 获取一个byte[]的Md5值   
        /// </summary>  
        private static string GetMd5Hash(byte[] input)
        {
            MD5 md5 = MD5.Create();//实例化一个md5对像  
            byte[] data = md5.ComputeHash(input);

            // A 16-byte digest always yields 32 characters. For example, a digest starting with
            // bytes 0x0A and 0xFF starts with "0aff".
            StringBuilder sBuilder = new StringBuilder();
            // 通过使用循环，将字节类型的数组转换为字符串，此字符串是常规字符格式化所得  
            for (int i = 0; i < data.Length; i++)
            {
                // 将得到的字符串使用十六进制类型格式。格式后的字符是小写的字母，如果使用大写（X）则格式后的字符是大写字符   
                sBuilder.Append(data[i].ToString("x2"));
            }
            return sBuilder.ToString();
        }

        #endregion
    }
}
