/*
 * Turns compile, preset-compile, dependency and parse requests into XML or JSON reply strings.
 * Each public task loads a GlobalConfig for the caller's ids inside a using block and checks the
 * request. It then finds the script and calls the static XQLynxCompileHelper to compile or parse
 * it, mapping the helper's integer result to a ReqStatus code. The compile and dependency tasks
 * fill a Result object and its children and serialize it at the end, on success and on failure
 * alike. The parse task builds each reply by hand with XmlDocument or JObject and returns as soon
 * as the outcome is known. A TimeMeasureLogger wraps most of the work, so replies can report
 * elapsed milliseconds and the outcome is logged.
 */
using BrideVo.Common;
using static BrideVo.Xml.XmlHelper;
using DJLibrary;
using DJLibrary.Log;
using System;
using System.Xml;
namespace CompileServer
{
    public class ReqTask
    {
        static XQLynx.XQLynxCompileHelper m_compile_helper = new XQLynx.XQLynxCompileHelper();
        /// <summary>
        /// 編譯param參數的Task
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string CompileParamTask(XQLynx.XQLynxParam param,bool bXml)
        {

            // Compiles the script described by param and returns the reply as XML when bXml is
            // true, JSON otherwise. Failures raised inside the try become a status code instead of
            // propagating. The measurer's stopwatch starts here, so the reported time includes
            // validation, lookup and compilation.
            using (BrideVo.Util.Utils.TimeMeasureLogger measurer = new BrideVo.Util.Utils.TimeMeasureLogger("CompileParamTask"))
            {
                Result.Result res = new Result.Result();
                // status is the Status object held through res and starts as SUCCESS. The catch
                // block overwrites its Code and ErrMsg on failure, and the Time assignment after
                // the try/catch writes to the same object.
                Result.Status status = res.Query<Result.Status>();
                status.Code = (ushort)ReqStatus.SUCCESS;
                // Declared outside the try so the catch can still read the per-error details that
                // Compile hands back through its out parameter. It stays null when the failure
                // happens before Compile runs.
                BrideVo.Script.CompileExceptionGroup exceptionGroup = null;
                try
                {
                    // The ids are copied to res before validation, so even a rejected request
                    // echoes back what the caller sent.
                    res.AppID = param.AppID;
                    res.UID = param.UId;

                    // A request is rejected only when it has neither an AppID nor a UId; either
                    // one alone is enough to continue.
                    if (string.IsNullOrEmpty(param.AppID) && string.IsNullOrEmpty(param.UId))
                        throw new ReqTaskException(ReqStatus.NOT_DEFINE_INPUT);

                    // The request must name a script id or a preset folder. With neither, there is
                    // nothing to look up.
                    if (string.IsNullOrEmpty(param.InputScriptID) && string.IsNullOrEmpty(param.PresetScriptFolder))
                        throw new ReqTaskException(ReqStatus.NOT_DEFINE_INPUT);


                    res.Type = param.Scripttype;
                    // The config is disposed when this block exits, including when a
                    // ReqTaskException is thrown out of it.
                    using (GlobalConfig config = GlobalConfig.GetConfig(param.AppID, param.UId, null))
                    {
                        // A preset folder may be given only when the loaded config reports the
                        // Preset user level; any other level gets ERROR_URL.
                        if (!string.IsNullOrEmpty(param.PresetScriptFolder) && config.UserLevel != GlobalConfig.USERLEVEL.Preset)
                        {
                            //Preset must use editor
                            throw new ReqTaskException(ReqStatus.ERROR_URL);
                        }

                        // With no script id, param.UId is rewritten through
                        // config.Preset.ParseToID before the lookup. Because param itself is
                        // changed, both FindScriptDocByGUID and Compile below see the converted
                        // id, so this step must stay ahead of them.
                        if (string.IsNullOrEmpty(param.InputScriptID))
                        {
                            param.UId = config.Preset.ParseToID(param.UId);

                        }

                        // The lookup is keyed by AppID, UId, script id and script type. A null
                        // result is reported as SCRIPT_NOT_EXIST before any compilation is tried.
                        BrideVo.Script.ScriptDoc scriptDoc = config.ScriptDocHelper.FindScriptDocByGUID(param.AppID, param.UId, string.Empty, param.InputScriptID, param.Scripttype);



                        if (scriptDoc == null)
                            throw new ReqTaskException(ReqStatus.SCRIPT_NOT_EXIST);

                        // Builds the display path reported in the reply. A script named Foo in the
                        // root folder gives \User\Foo; the same script in folder Bar gives
                        // \User\Bar\Foo.
                        if(scriptDoc.Folder.IsRoot())
                            res.Script = string.Format(@"\User\{0}", scriptDoc.Name);
                        else
                            res.Script = string.Format(@"\User\{0}\{1}", scriptDoc.Folder.Name, scriptDoc.Name);



                        // The helper's integer result is shifted by one before it is read as a
                        // CompileStatus, so a return of n selects the status whose numeric value
                        // is n + 1. Only OK falls through; each listed error maps to its own
                        // ReqStatus, and any other value is reported as FAIL. Throwing here lets
                        // the shared catch block fill the status and attach the error lines.
                        switch ((BrideVo.Script.CompileStatus)(XQLynx.XQLynxCompileHelper.Compile(param, config,out exceptionGroup) + 1))
                        {

                            case BrideVo.Script.CompileStatus.ParseError:
                                throw new ReqTaskException(ReqStatus.PARSE_ERROR);
                            case BrideVo.Script.CompileStatus.DLLError:
                                throw new ReqTaskException(ReqStatus.DELETE_DLL_ERROR);
                            case BrideVo.Script.CompileStatus.CompileError:
                                throw new ReqTaskException(ReqStatus.COMPILE_ERROR);
                            case BrideVo.Script.CompileStatus.TranslateError:
                                throw new ReqTaskException(ReqStatus.TRANSLATATION_ERROR);
                            case BrideVo.Script.CompileStatus.ScriptNotExist:
                                throw new ReqTaskException(ReqStatus.SCRIPT_NOT_EXIST);
                            default:
                                throw new ReqTaskException(ReqStatus.FAIL);
                            case BrideVo.Script.CompileStatus.OK:
                                break;
                        }
                    }

                    // Reached only after a successful compile; logs the success message with the
                    // ids, type and script path.
                    measurer.Add(CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_SUCCESS), res.AppID, res.UID, res.Type, res.Script);

                }
                catch (Exception e)
                {
                    // A ReqTaskException carries its own ReqStatus and message. Any other
                    // exception is reported with the generic FAIL code and message, and its own
                    // text reaches only the log through measurer.
                    ReqTaskException e1 = e as ReqTaskException;
                    if (e1 != null)
                    {
                        status.Code = (ushort)e1.CompileStatus;
                        status.ErrMsg =e1.Message;
                    }
                    else
                    {
                        status.Code = (ushort)ReqStatus.FAIL;
                        status.ErrMsg = CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_FAIL);
                    }
                    // When Compile produced an exception group, each entry becomes a Line child of
                    // status holding its line number, position and message. For example, a group
                    // of three entries adds three Line objects.
                    if (exceptionGroup != null)
                    {
                        for (int Count = 0; Count < exceptionGroup.Count; Count++)
                        {
                            Result.Line line = new Result.Line();
                            line.Num = exceptionGroup.GetLine(Count);
                            line.pos = exceptionGroup.GetPos(Count);
                            line.Dec = exceptionGroup.GetExceptionMsg(Count);
                            status.Add(line);
                        }
                    }
                    measurer.Add(e.Message);
                }
                // Set after the try/catch so the elapsed time covers both the success and the
                // failure paths.
                status.Time = measurer.GetStopwatch().ElapsedMilliseconds;
                // The XML reply is serialized with param.Lang; the JSON reply takes no language.
                if (bXml)
                    return res.SerializeToXML(param.Lang).OuterXml; 
                else
                    return res.SerializeToJSON().ToString();  
            }
        }

        /// <summary>
        /// 編譯preset parm參數的Task
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public static string CompilePresetParamTask(XQLynx.XQLynxParam param,bool bXml)
        {

            // Compiles the preset named by param.PresetId and returns its reply under the same
            // format rule as CompileParamTask. No AppID or script id is checked; the preset id
            // alone selects the config.
            using (BrideVo.Util.Utils.TimeMeasureLogger measurer = new BrideVo.Util.Utils.TimeMeasureLogger("CompilePresetParamTask"))
            {
                Result.Result res = new Result.Result();
               
                Result.Status status = res.Query<Result.Status>();
                status.Code = (ushort)ReqStatus.SUCCESS;
                BrideVo.Script.CompileExceptionGroup exceptionGroup = null;
                try
                {

                    // The config is loaded with an empty AppID and the preset id in the user-id
                    // position. Unless it reports the Preset user level, the request is rejected
                    // with ERROR_URL before anything is compiled.
                    using (GlobalConfig config = GlobalConfig.GetConfig(string.Empty, param.PresetId, null))
                    {
                        if (config.UserLevel != GlobalConfig.USERLEVEL.Preset)
                        {
                            //Preset must use editor
                            throw new ReqTaskException(ReqStatus.ERROR_URL);
                        }
                        // Same shifted mapping as in CompileParamTask: the helper's result plus
                        // one is read as a CompileStatus, OK passes, listed errors map to their
                        // ReqStatus, and anything else becomes FAIL.
                        switch ((BrideVo.Script.CompileStatus)(XQLynx.XQLynxCompileHelper.Compile(param, config,out exceptionGroup) + 1))
                        {

                            case BrideVo.Script.CompileStatus.ParseError:
                                throw new ReqTaskException(ReqStatus.PARSE_ERROR);
                            case BrideVo.Script.CompileStatus.DLLError:
                                throw new ReqTaskException(ReqStatus.DELETE_DLL_ERROR);
                            case BrideVo.Script.CompileStatus.CompileError:
                                throw new ReqTaskException(ReqStatus.COMPILE_ERROR);
                            case BrideVo.Script.CompileStatus.TranslateError:
                                throw new ReqTaskException(ReqStatus.TRANSLATATION_ERROR);
                            case BrideVo.Script.CompileStatus.ScriptNotExist:
                                throw new ReqTaskException(ReqStatus.SCRIPT_NOT_EXIST);
                            default:
                                throw new ReqTaskException(ReqStatus.FAIL);
                            case BrideVo.Script.CompileStatus.OK:
                                break;
                        }
                    }

                    measurer.Add(CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_SUCCESS), res.PreserID, res.Type);

                }
                catch (Exception e)
                {
                    // Code and message are chosen exactly as in CompileParamTask: the
                    // ReqTaskException's own status, or FAIL with the generic message.
                    ReqTaskException e1 = e as ReqTaskException;
                    if (e1 != null)
                    {
                        status.Code = (ushort)e1.CompileStatus;
                        status.ErrMsg = e1.Message;
                    }
                    else
                    {
                        status.Code = (ushort)ReqStatus.FAIL;
                        status.ErrMsg = CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_FAIL);
                    }
                    if (exceptionGroup != null)
                    {
                        // Each error entry is added as a Script child that carries the id and type
                        // of the script the error came from, together with its line, position and
                        // message.
                        for (int Count = 0; Count < exceptionGroup.Count; Count++)
                        {
                            Result.Script line = new Result.Script();
                            line.ID = exceptionGroup.GetScriptID(Count);
                            line.Type = exceptionGroup.GetScriptType(Count);
                            line.Num = exceptionGroup.GetLine(Count);
                            line.pos = exceptionGroup.GetPos(Count);
                            line.Dec = exceptionGroup.GetExceptionMsg(Count);
                            status.Add(line);
                        }
                    }
                    measurer.Add(e.Message);
                }
                // Time is written after the try/catch, so it covers the whole request on either
                // path.
                status.Time = measurer.GetStopwatch().ElapsedMilliseconds;
                if (bXml)
                    return res.SerializeToXML(param.Lang).OuterXml;
                else
                    return res.SerializeToJSON().ToString();
            }
        }


        public static string GetDependencyParamTask(XQLynx.XQLynxParam param, bool bXml)
        {
            // Returns, as XML or JSON, the scripts that
            // config.DependentGraphHelper.GetDependentScript yields for the requested script, each
            // with a dirty flag. Success is recorded in res.Status itself; a Status child object
            // is added only when something fails.
            using (BrideVo.Util.Utils.TimeMeasureLogger measurer = new BrideVo.Util.Utils.TimeMeasureLogger("GetDependencyParamTask"))
            {
                Result.Result res = new Result.Result();

                // Starts as SUCCESS and is changed to FAIL only in the catch block.
                res.Status = (ushort)ReqStatus.SUCCESS;

                // Declared outside the try because the serialization after the catch reads it.
                string Lang = null;

                try
                {


                    res.AppID = param.AppID;
                    res.UID = param.UId;

                    // As in the compile task, at least one of AppID and UID is needed; here a
                    // script id is required as well.
                    if (string.IsNullOrEmpty(res.AppID) && string.IsNullOrEmpty(res.UID))
                        throw new ReqTaskException(ReqStatus.NOT_DEFINE_INPUT);

                    res.ScriptID = param.InputScriptID;
                    if (string.IsNullOrEmpty(res.ScriptID))
                        throw new ReqTaskException(ReqStatus.NOT_DEFINE_INPUT);
                    res.Type = param.Scripttype;
                    Lang = param.Lang;
                    // A null or empty language falls back to TW.
                    if (string.IsNullOrEmpty(Lang))
                        Lang = "TW";
                    using (GlobalConfig config = GlobalConfig.GetConfig(res.AppID, res.UID, null))
                    {
                    
                        // A null lookup result means no script matches these ids and this type; it
                        // is reported as SCRIPT_NOT_EXIST.
                        BrideVo.Script.ScriptDoc scriptDoc = config.ScriptDocHelper.FindScriptDocByGUID(res.AppID, res.UID, string.Empty, res.ScriptID, res.Type);
                  
                        if (scriptDoc == null)
                            throw new ReqTaskException(ReqStatus.SCRIPT_NOT_EXIST);

                        // Each entry pairs a script id with a boolean, which is stored as IsDirty
                        // 1 for true and 0 for false. For example, an entry whose value is true
                        // becomes a Depend with IsDirty 1.
                        foreach (var depend in  config.DependentGraphHelper.GetDependentScript(scriptDoc))
                        {
                            Result.Depend d = new Result.Depend();
                            d.ScriptID = depend.Key;
                            d.IsDirty = depend.Value?1:0;
                            res.Add(d);
                        }
                    }
                    // Logged only after the whole dependency list has been added to res.
                    measurer.Add(CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_SUCCESS));

                }
                catch (Exception e)
                {

                    Result.Status status = new Result.Status();//用這個物件包在res子物件裡面,給別人包
                    res.Add(status);
                    // The elapsed time is recorded only on this failure path. Unlike the compile
                    // tasks, ErrMsg keeps the raw exception text even for exceptions that are not
                    // ReqTaskException.
                    status.Time = measurer.GetStopwatch().ElapsedMilliseconds;
                    status.ErrMsg = e.Message;
                    
                    // The top-level status only says that the request failed; the specific reason
                    // is in the Status child's Code.
                    res.Status = (ushort)ReqStatus.FAIL;
                    if (e is ReqTaskException)
                        status.Code = (ushort)((ReqTaskException)e).CompileStatus;
                    else
                        status.Code = (ushort)ReqStatus.FAIL;
                    measurer.Add(e.Message);
                }
                // The XML output uses Lang, which is TW when the request gave none.
                if (bXml)
                    return res.SerializeToXML(Lang).OuterXml;
                else
                    return res.SerializeToJSON().ToString();
            }
        }
        /// <summary>
        /// Runs XQLynxCompileHelper.Parse on the script named by param.InputScriptID and returns
        /// the outcome as XML or JSON. Each reply is built directly with XmlDocument or JObject
        /// rather than through Result, and each outcome returns at once.
        /// </summary>
        public static string ParseParamTask(XQLynx.XQLynxParam param, bool bXml)
        {
            string Lang = param.Lang;
            // Only an exactly empty language is replaced with TW. The language also selects the
            // encoding of the XML declaration in CreateXMLDecl.
            if (Lang == "")
                Lang = "TW";
            string strScriptID = param.InputScriptID;

            // A request with no script id is answered before any config is loaded or timing
            // starts, so the XML reply has empty ids and a Time of 0.
            if (string.IsNullOrEmpty(strScriptID))
            {
                Logger.LogInfo("CompileServer:" + CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_NOT_DEFINE_INPUT));
                if (bXml)
                {


                    XmlDocument doc = new XmlDocument();

                    XmlElement ResultNode = doc.CreateElement("Result");
                    XmlAttribute Attribute;
                    Attribute = doc.CreateAttribute("AppID");
                    Attribute.Value = "";
                    ResultNode.SetAttributeNode(Attribute);
                    Attribute = doc.CreateAttribute("UID");
                    Attribute.Value = "";
                    ResultNode.SetAttributeNode(Attribute);
                    Attribute = doc.CreateAttribute("Type");
                    Attribute.Value = "";
                    ResultNode.SetAttributeNode(Attribute);
                    Attribute = doc.CreateAttribute("Script");
                    Attribute.Value = "";
                    ResultNode.SetAttributeNode(Attribute);
                    doc.AppendChild(ResultNode);
                    // The declaration is inserted before the Result element so that it becomes the
                    // document's first node.
                    doc.InsertBefore(CreateXMLDecl(Lang, ref doc), ResultNode);

                    XmlElement status = doc.CreateElement("Status");
                    Attribute = doc.CreateAttribute("Code");
                    Attribute.Value = ((int)ReqStatus.NOT_DEFINE_INPUT).ToString();
                    status.SetAttributeNode(Attribute);
                    Attribute = doc.CreateAttribute("Time");
                    Attribute.Value = "0";
                    status.SetAttributeNode(Attribute);
                    Attribute = doc.CreateAttribute("ErrMsg");
                    Attribute.Value = CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_NOT_DEFINE_INPUT);
                    status.SetAttributeNode(Attribute);
                    ResultNode.AppendChild(status);
                    return doc.OuterXml;
                }
                else
                {
                    Newtonsoft.Json.Linq.JObject doc = new Newtonsoft.Json.Linq.JObject();
                 
                    
                    // The JSON form of this reply has only a FAIL status and a fixed message,
                    // while the XML form carries the NOT_DEFINE_INPUT code.
                    doc.Add(new Newtonsoft.Json.Linq.JProperty("Status", (int)ReqStatus.FAIL));
                    doc.Add(new Newtonsoft.Json.Linq.JProperty("Msg", "Not define input"));
                    return doc.ToString();
                }

            }

             // Both the config and the measurer are disposed on every return made from inside
             // these blocks.
             using (GlobalConfig config = GlobalConfig.GetConfig(param.AppID, param.UId, null))
             {
                 using (BrideVo.Util.Utils.TimeMeasureLogger measurer = new BrideVo.Util.Utils.TimeMeasureLogger("ParseParamTask", param.AppID, param.UId, strScriptID))
                 {

                     // A UId that the config recognises as a preset is turned away with ERROR_URL.
                     // The reply has empty ids and a Time of 0.
                     if (config.Preset.IsPreset(param.UId))
                     {
                         if (bXml)
                         {


                             XmlDocument doc = new XmlDocument();

                             XmlElement ResultNode = doc.CreateElement("Result");
                             XmlAttribute Attribute;
                             Attribute = doc.CreateAttribute("AppID");
                             Attribute.Value = "";
                             ResultNode.SetAttributeNode(Attribute);
                             Attribute = doc.CreateAttribute("UID");
                             Attribute.Value = "";
                             ResultNode.SetAttributeNode(Attribute);
                             Attribute = doc.CreateAttribute("Type");
                             Attribute.Value = "";
                             ResultNode.SetAttributeNode(Attribute);
                             Attribute = doc.CreateAttribute("Script");
                             Attribute.Value = "";
                             ResultNode.SetAttributeNode(Attribute);
                             doc.AppendChild(ResultNode);
                             doc.InsertBefore(CreateXMLDecl(Lang, ref doc), ResultNode);

                             XmlElement status = doc.CreateElement("Status");
                             Attribute = doc.CreateAttribute("Code");
                             Attribute.Value = ((int)ReqStatus.ERROR_URL).ToString();
                             status.SetAttributeNode(Attribute);
                             Attribute = doc.CreateAttribute("Time");
                             Attribute.Value = "0";
                             status.SetAttributeNode(Attribute);
                             Attribute = doc.CreateAttribute("ErrMsg");
                             Attribute.Value = CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_ERROR_URL);
                             status.SetAttributeNode(Attribute);
                             ResultNode.AppendChild(status);
                             return doc.OuterXml;
                         }
                         else
                         {
                             Newtonsoft.Json.Linq.JObject JResultNode = new Newtonsoft.Json.Linq.JObject();
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("AppID", ""));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("UID", ""));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Type", ""));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Script", ""));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Code", ((int)ReqStatus.ERROR_URL).ToString()));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Time", "0"));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("ErrMsg", CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_ERROR_URL)));
                             return JResultNode.ToString();
                         }
                     }
                     int ret = (int)ReqStatus.FAIL;
                     if (param.InputScriptID != string.Empty)
                     {
                         // Stays empty until the script is found. The not-found reply, and any
                         // exception raised before the path is built, therefore report an empty
                         // Script value.
                         string ScriptName = "";

                         BrideVo.Script.ScriptDoc doc;
                         BrideVo.Script.CompileExceptionGroup exceptionGroup;
                         // The try covers the lookup, the path building and the Parse call. Any
                         // exception there is logged and answered with FAIL and the generic
                         // failure message; the exception text is not included.
                         try
                         {
                             doc = config.ScriptDocHelper.FindScriptDocByGUID(param.AppID, param.UId, "", param.InputScriptID, param.Scripttype);
                             
                             // A missing script is answered with SCRIPT_NOT_EXIST, the request's
                             // ids and type, and the time measured so far.
                             if (doc == null)
                             {
                                 measurer.Add(CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_SCRIPT_NOT_EXIST));
                                 if (bXml)
                                 {

                                     XmlDocument resDoc = new XmlDocument();

                                     XmlElement ResultNode = resDoc.CreateElement("Result");
                                     XmlAttribute Attribute;
                                     Attribute = resDoc.CreateAttribute("AppID");
                                     Attribute.Value = param.AppID;
                                     ResultNode.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("UID");
                                     Attribute.Value = param.UId;
                                     ResultNode.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("Type");
                                     Attribute.Value = param.Scripttype.ToString();
                                     ResultNode.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("Script");
                                     Attribute.Value = ScriptName;
                                     ResultNode.SetAttributeNode(Attribute);
                                     resDoc.AppendChild(ResultNode);
                                     resDoc.InsertBefore(CreateXMLDecl(Lang, ref resDoc), ResultNode);

                                     XmlElement status = resDoc.CreateElement("Status");
                                     Attribute = resDoc.CreateAttribute("Code");
                                     Attribute.Value = ((int)ReqStatus.SCRIPT_NOT_EXIST).ToString();
                                     status.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("Time");
                                     Attribute.Value = measurer.GetStopwatch().ElapsedMilliseconds.ToString();
                                     status.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("ErrMsg");
                                     Attribute.Value = CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_SCRIPT_NOT_EXIST);
                                     status.SetAttributeNode(Attribute);
                                     ResultNode.AppendChild(status);
                                     return resDoc.OuterXml;
                                 }
                                 else
                                 {

                                     Newtonsoft.Json.Linq.JObject JResultNode = new Newtonsoft.Json.Linq.JObject();
                                     JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("AppID", param.AppID));
                                     JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("UID", param.UId));
                                     JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Type", param.Scripttype.ToString()));
                                     JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Script", ScriptName));
                                     JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Code", ((int)ReqStatus.SCRIPT_NOT_EXIST).ToString()));
                                     JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Time", measurer.GetStopwatch().ElapsedMilliseconds.ToString()));
                                     JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("ErrMsg", CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_SCRIPT_NOT_EXIST)));


                                     return JResultNode.ToString();
                                 }
                             }
                             // Same display-path rule as in CompileParamTask: \User\Name for the
                             // root folder, \User\Folder\Name otherwise.
                             if (doc.Folder.IsRoot())
                                 ScriptName = string.Format(@"\User\{0}", doc.Name);
                             else
                                 ScriptName = string.Format(@"\User\{0}\{1}", doc.Folder.Name, doc.Name);
                             
                             // Parse returns a raw status code and hands back its error details
                             // through exceptionGroup, which the reply below reads.
                             ret =XQLynx.XQLynxCompileHelper.Parse(param, config, out exceptionGroup);

                         }
                         catch (Exception e)
                         {
                             Logger.LogInfo("CompileServer:" + e.Message);
                             if (bXml)
                             {

                                 XmlDocument resDoc = new XmlDocument();

                                 XmlElement ResultNode = resDoc.CreateElement("Result");
                                 XmlAttribute Attribute;
                                 Attribute = resDoc.CreateAttribute("AppID");
                                 Attribute.Value = param.AppID;
                                 ResultNode.SetAttributeNode(Attribute);
                                 Attribute = resDoc.CreateAttribute("UID");
                                 Attribute.Value = param.UId;
                                 ResultNode.SetAttributeNode(Attribute);
                                 Attribute = resDoc.CreateAttribute("Type");
                                 Attribute.Value = param.Scripttype.ToString();
                                 ResultNode.SetAttributeNode(Attribute);
                                 Attribute = resDoc.CreateAttribute("Script");
                                 Attribute.Value = ScriptName;
                                 ResultNode.SetAttributeNode(Attribute);
                                 resDoc.AppendChild(ResultNode);
                                 resDoc.InsertBefore(CreateXMLDecl(Lang, ref resDoc), ResultNode);
                                 
                                 XmlElement status = resDoc.CreateElement("Status");
                                 Attribute = resDoc.CreateAttribute("Code");
                                 Attribute.Value = ((int)ReqStatus.FAIL).ToString();
                                 status.SetAttributeNode(Attribute);
                                 Attribute = resDoc.CreateAttribute("Time");
                                 Attribute.Value = measurer.GetStopwatch().ElapsedMilliseconds.ToString();
                                 status.SetAttributeNode(Attribute);
                                 Attribute = resDoc.CreateAttribute("ErrMsg");
                                 Attribute.Value = CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_FAIL);
                                 status.SetAttributeNode(Attribute);
                                 ResultNode.AppendChild(status);
                                 return resDoc.OuterXml;
                             }
                             else
                             {
                                 Newtonsoft.Json.Linq.JObject JResultNode = new Newtonsoft.Json.Linq.JObject();
                                 JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("AppID", param.AppID));
                                 JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("UID", param.UId));
                                 JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Type", param.Scripttype.ToString()));
                                 JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Script", ScriptName));
                                 JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Code", ((int)ReqStatus.FAIL).ToString()));
                                 JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Time", measurer.GetStopwatch().ElapsedMilliseconds.ToString()));
                                 JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("ErrMsg", CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_FAIL)));


                                 return JResultNode.ToString();
                             }

                         }




                         // From here on, the reply is built from ret and exceptionGroup. The XML
                         // branch maps ret to a ReqStatus; the JSON branch reports ret as it is.
                         if (bXml)
                         {

                             XmlDocument resDoc = new XmlDocument();

                             XmlElement ResultNode = resDoc.CreateElement("Result");
                             XmlAttribute Attribute;
                             Attribute = resDoc.CreateAttribute("AppID");
                             Attribute.Value = param.AppID;
                             ResultNode.SetAttributeNode(Attribute);
                             Attribute = resDoc.CreateAttribute("UID");
                             Attribute.Value = param.UId;
                             ResultNode.SetAttributeNode(Attribute);
                             Attribute = resDoc.CreateAttribute("Type");
                             Attribute.Value = param.Scripttype.ToString();
                             ResultNode.SetAttributeNode(Attribute);
                             Attribute = resDoc.CreateAttribute("Script");
                             Attribute.Value = ScriptName;
                             ResultNode.SetAttributeNode(Attribute);
                             resDoc.AppendChild(ResultNode);
                             resDoc.InsertBefore(CreateXMLDecl(Lang, ref resDoc), ResultNode);

                             XmlElement status = resDoc.CreateElement("Status");
                             XmlNode newLine;
                             // The parse result is shifted by one and read as a CompileStatus, as
                             // with compilation. OK, ParseError and ScriptNotExist get their own
                             // codes and messages, and every other value is reported as FAIL. The
                             // two error cases also log the first exception message.
                             switch ((BrideVo.Script.CompileStatus)(ret + 1))
                             {
                                 case BrideVo.Script.CompileStatus.OK:
                                     Attribute = resDoc.CreateAttribute("Code");
                                     Attribute.Value = ((int)ReqStatus.SUCCESS).ToString();
                                     status.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("Time");
                                     Attribute.Value = measurer.GetStopwatch().ElapsedMilliseconds.ToString();
                                     status.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("ErrMsg");
                                     Attribute.Value = "";
                                     status.SetAttributeNode(Attribute);
                                     measurer.Add(CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_SUCCESS));
                                     break;
                                 case BrideVo.Script.CompileStatus.ParseError:
                                     Attribute = resDoc.CreateAttribute("Code");
                                     Attribute.Value = ((int)ReqStatus.PARSE_ERROR).ToString();
                                     status.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("Time");
                                     Attribute.Value = measurer.GetStopwatch().ElapsedMilliseconds.ToString();
                                     status.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("ErrMsg");
                                     Attribute.Value = CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_PARSE_ERROR);
                                     status.SetAttributeNode(Attribute);
                                     measurer.Add(CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_PARSE_ERROR), exceptionGroup.GetExceptionMsg(0));
                                     break;
                                 case BrideVo.Script.CompileStatus.ScriptNotExist:
                                     Attribute = resDoc.CreateAttribute("Code");
                                     Attribute.Value = ((int)ReqStatus.SCRIPT_NOT_EXIST).ToString();
                                     status.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("Time");
                                     Attribute.Value = measurer.GetStopwatch().ElapsedMilliseconds.ToString();
                                     status.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("ErrMsg");
                                     Attribute.Value = CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_SCRIPT_NOT_EXIST);
                                     status.SetAttributeNode(Attribute);
                                     measurer.Add(CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_SCRIPT_NOT_EXIST), exceptionGroup.GetExceptionMsg(0));
                                     break;
                                 default:
                                     Attribute = resDoc.CreateAttribute("Code");
                                     Attribute.Value = ((int)ReqStatus.FAIL).ToString();
                                     status.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("Time");
                                     Attribute.Value = measurer.GetStopwatch().ElapsedMilliseconds.ToString();
                                     status.SetAttributeNode(Attribute);
                                     Attribute = resDoc.CreateAttribute("ErrMsg");
                                     Attribute.Value = CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_FAIL);
                                     status.SetAttributeNode(Attribute);
                                     measurer.Add(CompileStatusMsg.GetMsg(CompileStatusMsgTable.STATUS_FAIL));
                                     break;
                             }
                             // Every entry in the exception group is added as a Line element under
                             // Status, with Num, pos and Dec attributes. For example, a group of
                             // three entries yields three Line elements.
                             if (exceptionGroup != null && exceptionGroup.Count > 0)
                             {
                                 for (int Count = 0; Count < exceptionGroup.Count; Count++)
                                 {
                                     newLine = resDoc.CreateElement("Line");
                                     Attribute = resDoc.CreateAttribute("Num");
                                     Attribute.Value = exceptionGroup.GetLine(Count).ToString();
                                     newLine.Attributes.SetNamedItem(Attribute);
                                     Attribute = resDoc.CreateAttribute("pos");
                                     Attribute.Value = exceptionGroup.GetPos(Count).ToString();
                                     newLine.Attributes.SetNamedItem(Attribute);
                                     Attribute = resDoc.CreateAttribute("Dec");
                                     Attribute.Value = exceptionGroup.GetExceptionMsg(Count);
                                     newLine.Attributes.SetNamedItem(Attribute);
                                     status.AppendChild(newLine);
                                 }
                             }

                             ResultNode.AppendChild(status);
                             return resDoc.OuterXml;
                         }
                         else
                         {

                             // Code holds the raw value returned by Parse, without the mapping
                             // used for XML, and this reply has no ErrMsg.
                             Newtonsoft.Json.Linq.JObject JResultNode = new Newtonsoft.Json.Linq.JObject();
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("AppID", param.AppID));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("UID", param.UId));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Type", param.Scripttype.ToString()));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Script", ScriptName));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Code", ret.ToString()));
                             JResultNode.Add(new Newtonsoft.Json.Linq.JProperty("Time", measurer.GetStopwatch().ElapsedMilliseconds.ToString()));

                          // Only the first exception entry is included, as an object under a
                          // Status property holding its line, position and message.
                          if (exceptionGroup != null && exceptionGroup.Count > 0)
                             {
                                 Newtonsoft.Json.Linq.JObject NewLine = new
                                 Newtonsoft.Json.Linq.JObject
                                 ( 
                                     new Newtonsoft.Json.Linq.JProperty("Num", exceptionGroup.GetLine(0).ToString()),
                                     new Newtonsoft.Json.Linq.JProperty("pos", exceptionGroup.GetPos(0).ToString()),
                                     new Newtonsoft.Json.Linq.JProperty("Dec",  exceptionGroup.GetExceptionMsg(0))
                                 );
                                 Newtonsoft.Json.Linq.JProperty ExceptionNode = new Newtonsoft.Json.Linq.JProperty("Status",NewLine);
                                 JResultNode.Add(ExceptionNode);
                             }
                             return JResultNode.ToString();
                         }
                     }

                     return null;
                 }
             }


        }




        /// <summary>
        /// Chooses the XML declaration's encoding from the language, ignoring case: TW or tw gives
        /// Big5, CN gives gb2312. Any other value throws, which aborts building the reply.
        /// </summary>
        private static XmlDeclaration CreateXMLDecl(string strLang, ref XmlDocument doc)
        {
            if (strLang.ToUpper() == "TW")
                return doc.CreateXmlDeclaration("1.0", "Big5", null);
            if (strLang.ToUpper() == "CN")
                return doc.CreateXmlDeclaration("1.0", "gb2312", null);
            throw new Exception("Wrong lang");
        }

    }
}
