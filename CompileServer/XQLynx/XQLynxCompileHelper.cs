/*
 * Drives parsing and compilation of scripts through ScriptCompiler. Init must run after
 * SetConfigFileName, because both the logger setup and ScriptCompiler read the stored file name.
 * The string overloads of Parse and Compile turn an argument string into an XQLynxParam and open a
 * GlobalConfig for one call. The main overloads then pick the input source by which parameter is
 * set: a stored script found by ID, a preset script folder, or an XML script file. Each returns
 * the compiler status as an integer minus one and hands the compiler's exceptions out through
 * parseEx.
 */
using System;
using System.Text;
using System.IO;
using DJLibrary.Log;
using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Xml;
using XQLynxCompile;

namespace XQLynx
{
    public class XQLynxCompileHelper
    {
        /// <summary>
        /// Static, so it is shared by every caller in the process. It is read by SetConfig and
        /// handed to ScriptCompiler, so it has to be set before Init.
        /// </summary>
        private static string m_sConfigFileName;

        public static void SetConfigFileName(string sConfigFileName)
        {
            m_sConfigFileName = sConfigFileName;
        }
        /// <summary>
        /// The logger is configured first, then ScriptCompiler receives the file name and
        /// initialises. Any exception along the way is logged and reported as false rather than
        /// thrown.
        /// </summary>
        public static bool Init()
        {
            try
            {
                SetConfig();
                ScriptCompiler.SetConfigFileName(m_sConfigFileName);
                return ScriptCompiler.Init();
            }
            catch (Exception error)
            {
                Logger.LogException(error);
                return false;
            }
        }
        /// <summary>
        /// Runs only the parse step. The result is (int)response.Status - 1. parseEx is assigned in
        /// the finally block, so it is also set on the early ScriptNotExist return.
        /// </summary>
        public static int Parse(XQLynxParam param, GlobalConfig config, out CompileExceptionGroup parseEx)
        {
            ScriptCompiler.CompilerResponse response = new ScriptCompiler.CompilerResponse();
            try
            {
                string strScriptName;
                // Sources are tried in this order: script ID, then preset folder, then XML file.
                // ToParam accepts only one non-empty source, so the order matters only for
                // parameters built some other way.
                if (param.InputScriptID != string.Empty)
                {
                    // Looks up the stored script by app, user, script ID and type, with the third
                    // argument passed as empty.
                    ScriptDoc outputScriptDoc = config.ScriptDocHelper.FindScriptDocByGUID(param.AppID, param.UId, string.Empty, param.InputScriptID, param.Scripttype);
                    if (outputScriptDoc == null)
                    {
                        response.Status = CompileStatus.ScriptNotExist;
                        // This return still passes through the finally block, so parseEx comes
                        // from the fresh response, on which no parse has run.
                        return (int)response.Status - 1;
                    }
                    else
                    {
                        var compiler = new ScriptCompiler(config);
                        response = compiler.ParseScript(new ScriptCompiler.CompilerRequest(outputScriptDoc, param.IsUseShareGrammar, param.Lang));
                        strScriptName = outputScriptDoc.Name;
                        // The C++ and header text are read from the document after ParseScript has
                        // been called on it.
                        string strCppCode = outputScriptDoc.CPPCode;
                        string strHeadCode = outputScriptDoc.HCode;
                        if (response.Status == CompileStatus.OK)
                        {
                            // With -t, output goes to T_<name>.cpp and T_<name>.h. For a script
                            // named Foo and no -out folder, that is <current directory>\T_Foo.cpp
                            // and <current directory>\T_Foo.h.
                            if (param.IsOnlyTranslate)
                            {

                                string strFilePath;
                                if (string.IsNullOrEmpty(param.Out))
                                {
                                    strFilePath = Directory.GetCurrentDirectory() + @"\T_" + strScriptName;
                                }
                                else
                                {
                                    strFilePath = param.Out + @"\T_" + strScriptName;
                                }
                                // StreamWriter(path) creates or truncates the file, so earlier
                                // translations of the same script name are overwritten.
                                StreamWriter Cpp = new StreamWriter(strFilePath + ".cpp");
                                Cpp.WriteLine(strCppCode);
                                Cpp.Close();
                                StreamWriter Hpp = new StreamWriter(strFilePath + ".h");
                                Hpp.WriteLine(strHeadCode);
                                Hpp.Close();
                            }
                        }
                    }
                }
                else if (param.PresetScriptFolder != string.Empty)
                {
                    var compiler = new ScriptCompiler(config);
                    // Every file in the folder is passed, and the type and grammar flags apply to
                    // all of them. This branch writes no translation files.
                    response = compiler.ParseScriptHash(new ScriptCompiler.CompilerHashRequest(Directory.GetFiles(param.PresetScriptFolder), (ScriptType)param.Scripttype, param.IsUseShareGrammar, param.Lang));
                    strScriptName = "Presets";
                }
                else
                {
                    ScriptDocCollection outputScriptDocs;
                    // The whole XML file is read, but only the first ScriptDoc it yields is used.
                    using (StreamReader reader = File.OpenText(param.InputScriptFile))
                        outputScriptDocs = XmlHelper.CreateScriptDocs(reader.ReadToEnd());
                    ScriptDoc outputScriptDoc = outputScriptDocs[0];
                    // Type, user and app from the parameters replace whatever the XML document
                    // held before the document reaches the compiler.
                    outputScriptDoc.Scripttype = param.Scripttype;
                    outputScriptDoc.UserID = param.UId;
                    outputScriptDoc.AppID = param.AppID;
                    var compiler = new ScriptCompiler(config);
                    response = compiler.ParseScript(new ScriptCompiler.CompilerRequest(outputScriptDoc, param.IsUseShareGrammar, param.Lang));
                    strScriptName = outputScriptDoc.Name;
                    string strCppCode = outputScriptDoc.CPPCode;
                    string strHeadCode = outputScriptDoc.HCode;
                    if (response.Status == CompileStatus.OK && param.IsOnlyTranslate)
                    {
                        string strFilePath;
                        if (string.IsNullOrEmpty(param.Out))
                        {
                            strFilePath = Directory.GetCurrentDirectory() + @"\T_" + strScriptName;
                        }
                        else
                        {
                            strFilePath = param.Out + @"\T_" + strScriptName;
                        }
                        StreamWriter Cpp = new StreamWriter(strFilePath + ".cpp");
                        Cpp.WriteLine(strCppCode);
                        Cpp.Close();
                        StreamWriter Hpp = new StreamWriter(strFilePath + ".h");
                        Hpp.WriteLine(strHeadCode);
                        Hpp.Close();
                    }
                }
            }
            finally
            {
                parseEx = response.Exceptions;
            }
            return (int)response.Status - 1;
        }
        /// <summary>
        /// Uses the same source selection, return value and parseEx handling as Parse, but runs the
        /// compile step. One ScriptCompiler instance serves every branch.
        /// </summary>
        public static int Compile(XQLynxParam param, GlobalConfig config, out CompileExceptionGroup parseEx)
        {
            ScriptCompiler.CompilerResponse response = new ScriptCompiler.CompilerResponse();
            ScriptCompiler compiler = new ScriptCompiler(config);
            try
            {
                string strScriptName;

                // When -presetid is set, a preset hash compile with an empty folder runs first and
                // is only logged; the PresetId value itself appears only in the log lines. For
                // parameters from ToParam, one input branch below also runs and its response
                // replaces this one. The exception is the early return on a missing script ID,
                // which leaves this preset response in parseEx.
                if (param.PresetId != string.Empty)
                {
                    response = compiler.CompilePresetScriptHash(new ScriptCompiler.CompilerPresetRequest((ScriptType)param.Scripttype, string.Empty, param.IsUseShareGrammar, param.Lang));

                    if (response.Status == CompileStatus.OK)
                        Logger.LogInfo(string.Format("-- Compilation of {0} {1} succesfull", param.PresetId, ((ScriptType)param.Scripttype).ToString()));
                    else
                    {
                        Logger.LogInfo(string.Format("-- Compilation of {0} {1} fail", param.PresetId, ((ScriptType)param.Scripttype).ToString()));
                        Logger.LogInfo(response.Message);
                    }
                }

                if (param.InputScriptID != string.Empty)
                {
                    ScriptDoc outputScriptDoc = config.ScriptDocHelper.FindScriptDocByGUID(param.AppID, param.UId, string.Empty, param.InputScriptID, param.Scripttype);
                    if (outputScriptDoc == null)
                    {
                        // Unlike in Parse, response is not updated here. parseEx therefore takes
                        // whatever response holds: a fresh one, or the preset result from above.
                        return (int)CompileStatus.ScriptNotExist - 1;
                    }
                    else
                    {
                        response = compiler.CompileUserScript(new ScriptCompiler.CompilerRequest(outputScriptDoc, param.IsUseShareGrammar, param.Lang));
                        strScriptName = outputScriptDoc.Name;
                        string strCppCode = outputScriptDoc.CPPCode;
                        string strHeadCode = outputScriptDoc.HCode;

                        if (response.Status == CompileStatus.OK)
                        {
                            if (param.IsOnlyTranslate)
                            {
                                string strFilePath;

                                if (string.IsNullOrEmpty(param.Out))
                                {
                                    strFilePath = Directory.GetCurrentDirectory() + @"\T_" + strScriptName;
                                }
                                else
                                {
                                    strFilePath = param.Out + @"\T_" + strScriptName;
                                }
                                StreamWriter Cpp = new StreamWriter(strFilePath + ".cpp");
                                Cpp.WriteLine(strCppCode);
                                Cpp.Close();
                                StreamWriter Hpp = new StreamWriter(strFilePath + ".h");
                                Hpp.WriteLine(strHeadCode);
                                Hpp.Close();
                            }
                        }
                    }
                }
                else if (param.PresetScriptFolder != string.Empty)
                {
                    // The folder path itself goes into the request here, whereas Parse passes the
                    // folder's file list.
                    response = compiler.CompilePresetScriptHash(new ScriptCompiler.CompilerPresetRequest((ScriptType)param.Scripttype, param.PresetScriptFolder, param.IsUseShareGrammar, param.Lang));
                    
                    if (response.Status == CompileStatus.OK)
                        Logger.LogInfo(string.Format("-- Compilation of {0} {1} succesfull", param.UId, ((ScriptType)param.Scripttype).ToString()));
                    else
                    {
                        Logger.LogInfo(string.Format("-- Compilation of {0} {1} fail", param.UId, ((ScriptType)param.Scripttype).ToString()));
                        Logger.LogInfo(response.Message);
                    }
                }
                else if (param.InputScriptFile != string.Empty)
                {
                    ScriptDocCollection outputScriptDocs;
                    using (StreamReader reader = File.OpenText(param.InputScriptFile))
                        outputScriptDocs = XmlHelper.CreateScriptDocs(reader.ReadToEnd());
                    ScriptDoc outputScriptDoc = outputScriptDocs[0];
                    outputScriptDoc.Scripttype = param.Scripttype;
                    outputScriptDoc.UserID = param.UId;
                    outputScriptDoc.AppID = param.AppID;
                    response = compiler.CompileUserScript(new ScriptCompiler.CompilerRequest(outputScriptDoc, param.IsUseShareGrammar, param.Lang));
                    strScriptName = outputScriptDoc.Name;
                    string strCppCode = outputScriptDoc.CPPCode;
                    string strHeadCode = outputScriptDoc.HCode;
                    if (response.Status == CompileStatus.OK && param.IsOnlyTranslate)
                    {
                        string strFilePath;
                        if (string.IsNullOrEmpty(param.Out))
                        {
                            strFilePath = Directory.GetCurrentDirectory() + @"\T_" + strScriptName;
                        }
                        else
                        {
                            strFilePath = param.Out + @"\T_" + strScriptName;
                        }
                        StreamWriter Cpp = new StreamWriter(strFilePath + ".cpp");
                        Cpp.WriteLine(strCppCode);
                        Cpp.Close();
                        StreamWriter Hpp = new StreamWriter(strFilePath + ".h");
                        Hpp.WriteLine(strHeadCode);
                        Hpp.Close();
                    }
                }
            }
            finally
            {
                parseEx = response.Exceptions;
            }
            return (int)response.Status - 1;
        }

        /// <summary>
        /// Handles an argument string such as "-appid A -uid U -type Indicator -scriptid S". It
        /// opens a GlobalConfig for that app and user and disposes it once the parse returns; the
        /// exception group is discarded.
        /// </summary>
        public static int Parse(string strArgs)
        {
            XQLynxParam param = new XQLynxParam();
            // ToParam returns a new object, so the instance created on the line above serves only
            // to call it.
            param = param.ToParam(strArgs);
            CompileExceptionGroup parseEx;
            using (GlobalConfig config = GlobalConfig.GetConfig(param.AppID, param.UId))
            {
                return Parse(param, config, out parseEx);
            }
        }
        /// <summary>
        /// Same as the string overload of Parse, but runs Compile. The GlobalConfig is disposed
        /// after the call returns.
        /// </summary>
        public static int Compile(string strArgs)
        {
            XQLynxParam param = new XQLynxParam();
            param = param.ToParam(strArgs);
            CompileExceptionGroup parseEx;
            using (GlobalConfig config = GlobalConfig.GetConfig(param.AppID, param.UId))
            {
                return Compile(param, config, out parseEx);
            }
        }

        /// <summary>
        /// Loads the logger configuration text from the config file in the starting directory,
        /// using the system default encoding. Any failure, such as a missing file, is swallowed, so
        /// Init continues without it.
        /// </summary>
        private static void SetConfig()
        {
            try
            {
                string sContents = "";
                StreamReader sr = new StreamReader(GlobalConfig.StartingDirectory + "\\" + m_sConfigFileName, Encoding.Default);
                sContents = sr.ReadToEnd();
                sr.Close();
                Logger.SetConfig(sContents);
            }
            catch (Exception)
            {
            }
        }
    }


}
