/*
 * Runs a local HTTP compile service. Main reads the port and starts the server; Start initialises
 * the compile helper from the named config file and only then maps four routes, each bound to a
 * different ReqTask function. Every route goes through Serve, which builds an XQLynxParam from
 * query-string values, runs the task, and writes the returned text as JSON or as XML. For XML the
 * reply is parsed so its declaration's encoding can be used when writing, and a reply with no
 * declaration is written as UTF-8.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Xml;
using CompileServer.Util;
using DJLibrary.Utility;
using HttpSvc.Httpd;
using XQLynx;

namespace CompileServer
{
    public class Program
    {
        static void Main(string[] args)
        {
            // The Port config value is used when present, otherwise 8080.
            int nPort = ConfigUtil.GetIntValue("Port", 8080);
            // Only the config file's name is passed, with its directory stripped.
            Start(Path.GetFileName(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile), nPort);
            Console.WriteLine("CompileServer: http://127.0.0.1:{0}/", nPort);
            // Blocks the main thread with no timeout, so the process runs until it is stopped from
            // outside.
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// 載入設定、初始化編譯器，並在 127.0.0.1:nPort 提供四個請求
        /// </summary>
        public static Httpd Start(string sConfigFileName, int nPort)
        {
            XQLynxCompileHelper.SetConfigFileName(sConfigFileName);
            // Initialisation must succeed before any route is mapped; on failure nothing is served
            // and Start throws.
            if (!XQLynxCompileHelper.Init())
                throw new Exception("XQLynxCompileHelper.Init failed");

            // Binds to the loopback address only, so the service answers requests from the same
            // machine.
            Httpd httpd = new Httpd("127.0.0.1", nPort);
            httpd.Map("/Compile.xs", (request, response) => Serve(request, response, ReqTask.CompileParamTask));
            httpd.Map("/GetDependency.xs", (request, response) => Serve(request, response, ReqTask.GetDependencyParamTask));
            httpd.Map("/Parse.xs", (request, response) => Serve(request, response, ReqTask.ParseParamTask));
            httpd.Map("/CompilePreset.xs", (request, response) => Serve(request, response, ReqTask.CompilePresetParamTask));
            httpd.Start();
            return httpd;
        }

        /// <summary>
        /// 由查詢參數建立 XQLynxParam 執行請求；回傳 XML（以其宣告的編碼寫出），或在 format=json 時回傳 JSON
        /// </summary>
        private static void Serve(HttpRequest request, HttpResponse response, Func<XQLynxParam, bool, string> task)
        {
            XQLynxParam param = new XQLynxParam();
            param.AppID = RequestParam.GetString(request, "appid");
            param.UId = RequestParam.GetString(request, "uid");
            // The type is read as an int and passed on as its decimal text.
            param.SetScriptType(RequestParam.GetInt(request, "type").ToString());
            param.InputScriptID = RequestParam.GetString(request, "scriptID");
            param.PresetScriptFolder = RequestParam.GetString(request, "inputpresetscriptfolder");
            param.PresetId = RequestParam.GetString(request, "presetid");
            // The value already in param.Lang is the default when the request gives no lang.
            param.Lang = RequestParam.GetString(request, "lang", param.Lang);
            // Shared grammar is on (1) unless the request sets sharegrammar.
            param.SetIsUseShareGrammar(RequestParam.GetInt(request, "sharegrammar", 1).ToString());
            // Only format=json, in any case, selects JSON; every other value gives XML.
            bool bXml = !RequestParam.GetString(request, "format").Equals("json", StringComparison.OrdinalIgnoreCase);

            string sResult = task(param, bXml);
            if (!bXml)
            {
                response.Write(sResult, "application/json", Encoding.UTF8);
                return;
            }
            XmlDocument doc = new XmlDocument();
            // The result is parsed only to read its declaration, and text that is not well-formed
            // XML makes LoadXml throw.
            doc.LoadXml(sResult);
            XmlDeclaration decl = doc.FirstChild as XmlDeclaration;
            // A result declaring encoding "Big5" is written as Big5 with a text/xml type; without
            // a declaration as its first node UTF-8 is used.
            response.Write(sResult, "text/xml", decl == null ? Encoding.UTF8 : Encoding.GetEncoding(decl.Encoding));
        }
    }
}
