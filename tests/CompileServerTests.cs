/*
 * Starts the CompileServer over HTTP on a free local port for each test and calls its Compile,
 * GetDependency, Parse and CompilePreset routes with query strings, checking the XML or JSON
 * answers and the DLL files left on disk; a last test runs the same work through
 * XQLynxCompileHelper command strings. Each test stores scripts for its own user, SERVER1 to
 * SERVER4, under a cleared data folder, so tests do not see each other's scripts. Status codes are
 * compared against CompileStatusMsg through Expected.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mime;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;
using BrideVo.Common;
using BrideVo.Script;
using CompileServer;
using CompileServer.Util;
using Newtonsoft.Json.Linq;
using XQLynx;
using Xunit;

namespace Program.Tests
{
    // The CompileServer as its Main starts it (its own config), on a free port
    public class CompileServerTests : IDisposable
    {
        /// <summary>
        /// Store opens the same config file the server starts with.
        /// </summary>
        const string Config = "CompileServer.exe.config";
        /// <summary>
        /// Template of a single-function .xsb file: {0} is both name and ID, {1} the code.
        /// </summary>
        const string Xsb = @"<Scripts><Script Type=""1"" Name=""{0}"" ID=""{0}"" ReturnType=""1""><Code><![CDATA[{1}]]></Code></Script></Scripts>";
        readonly int m_nPort;
        readonly HttpSvc.Httpd.Httpd m_server;

        public CompileServerTests()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so the server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            m_nPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            m_server = CompileServer.Program.Start(Config, m_nPort);
        }

        /// <summary>
        /// xUnit creates and disposes an instance per test, so each test gets its own server,
        /// closed after it.
        /// </summary>
        public void Dispose()
        {
            m_server.Dispose();
        }

        // The answer decoded in the charset the server names
        string Get(string sRoute, string sQuery)
        {
            using (var client = new WebClient())
            {
                var body = client.DownloadData(string.Format("http://127.0.0.1:{0}/{1}?{2}", m_nPort, sRoute, sQuery));
                return Encoding.GetEncoding(new ContentType(client.ResponseHeaders["Content-Type"]).CharSet).GetString(body);
            }
        }

        XElement Xml(string sRoute, string sQuery)
        {
            return XDocument.Parse(Get(sRoute, sQuery)).Root;
        }

        /// <summary>
        /// Returns Code and ErrMsg of the Status element, the same shape Expected builds.
        /// </summary>
        static string[] Status(XElement result)
        {
            var status = result.Element("Status");
            return new[] { (string)status.Attribute("Code"), (string)status.Attribute("ErrMsg") };
        }

        static string[] Expected(string sKey)
        {
            // E.g. "STATUS0005": Substring(6) is "0005", which parses to 5, giving "5" and
            // CompileStatusMsg's message for that key.
            return new[] { int.Parse(sKey.Substring(6)).ToString(), CompileStatusMsg.GetMsg(sKey) };
        }

        static ScriptDoc Script(string sUser, ScriptType type, string sName, string sXS)
        {
            return new ScriptDoc { ID = sName, Name = sName, AppID = "APP1", UserID = sUser, Scripttype = (int)type,
                RetType = type == ScriptType.Function ? ELType.Numeric : ELType.None, StatusMask = "0", XS = sXS };
        }

        static void Store(string sUser, params ScriptDoc[] scripts)
        {
            // Deletes the user's data folder first so a test starts from an empty store even after
            // an earlier run; with no scripts given, only the clearing happens.
            var sDir = Path.Combine(GlobalConfig.StartingDirectory, "XS", "Data", "APP1", sUser);
            if (Directory.Exists(sDir))
                Directory.Delete(sDir, true);
            using (var config = GlobalConfig.GetConfig("APP1", sUser, Config))
                foreach (var script in scripts)
                    config.ScriptDocHelper.InsertScript("APP1", sUser, "", script);
        }

        static string NewDir()
        {
            var sDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            return sDir;
        }

        [Fact]
        public void CompileBuildsAStoredScriptOrReportsItsErrorLines()
        {
            var good = Script("SERVER1", ScriptType.Indicator, "Good", "Plot1(Average(Close, 5));");
            Store("SERVER1", good, Script("SERVER1", ScriptType.Indicator, "Bad", "value1 = 1;\nvalue2 = ;"));

            // A successful compile answers Code 0 and the script path \User\Good, and its DLL must
            // be under XS/Bin/User/APP1/SERVER1/DLL.
            var result = Xml("Compile.xs", "appid=APP1&uid=SERVER1&type=2&scriptID=Good");
            Assert.Equal(new[] { "0", @"\User\Good" }, new[] { (string)result.Element("Status").Attribute("Code"), (string)result.Attribute("Script") });
            Assert.True(File.Exists(Path.Combine(GlobalConfig.StartingDirectory, "XS", "Bin", "User", "APP1", "SERVER1", "DLL", good.DLLName)));

            var line = Xml("Compile.xs", "appid=APP1&uid=SERVER1&type=2&scriptID=Bad").Element("Status").Elements("Line").Single();
            Assert.Equal(new[] { "2", "10" }, new[] { (string)line.Attribute("Num"), (string)line.Attribute("pos") });
            Assert.Contains(";", (string)line.Attribute("Dec"));
            var json = JObject.Parse(Get("Compile.xs", "appid=APP1&uid=SERVER1&type=2&scriptID=Bad&format=json"));
            Assert.Equal(new[] { 1, 2 }, new[] { JsonUtil.GetNodeValue_Int(json, "Result.Status[1].Code"), JsonUtil.GetNodeValue_Int(json, "Result.Status[1].Line.Num") });

            // Without appid the server answers STATUS0005; as uid SYSTEM it answers STATUS0010,
            // the same code as an unknown script ID below.
            Assert.Equal(Expected("STATUS0005"), Status(Xml("Compile.xs", "type=2&scriptID=Good")));
            Assert.Equal(Expected("STATUS0010"), Status(Xml("Compile.xs", "uid=SYSTEM&type=2&scriptID=Good")));
            // lang=CN makes the answer declare gb2312, and Get decodes it in the charset of the
            // Content-Type header.
            Assert.StartsWith(@"<?xml version=""1.0"" encoding=""gb2312""?>", Get("Compile.xs", "appid=APP1&uid=SERVER1&type=2&scriptID=Nothing&lang=CN"));
            Assert.Equal(Expected("STATUS0010"), Status(Xml("Compile.xs", "appid=APP1&uid=SERVER1&type=2&scriptID=Nothing")));
        }

        [Fact]
        public void GetDependencyListsTheFunctionsAScriptUsesWithTheirDirtyFlags()
        {
            // F1 was updated a day before its last successful compile and F2 a day after, so only
            // F2 should count as dirty.
            var compiled = new DateTime(2024, 1, 2);
            var f1 = Script("SERVER2", ScriptType.Function, "F1", "F1 = Close;");
            var f2 = Script("SERVER2", ScriptType.Function, "F2", "F2 = F1 + 1;");
            f1.LastCompileOKTime = f2.LastCompileOKTime = compiled;
            f1.UpdateTime = compiled.AddDays(-1);
            f2.UpdateTime = compiled.AddDays(1);
            // I1 calls F2, which calls F1, so F1 must be listed although I1 does not name it.
            Store("SERVER2", f1, f2, Script("SERVER2", ScriptType.Indicator, "I1", "Plot1(F2);"));

            var depends = Xml("GetDependency.xs", "appid=APP1&uid=SERVER2&type=2&scriptID=I1").Elements("Depend");
            // Sorted because the order of Depend elements is not part of the check.
            Assert.Equal(new[] { "F1:0", "F2:1" }, depends.Select(d => d.Attribute("ScriptID").Value + ":" + d.Attribute("IsDirty").Value).OrderBy(s => s));
            Assert.Equal(Expected("STATUS0010"), Status(Xml("GetDependency.xs", "uid=SYSTEM&type=2&scriptID=I1")));
        }

        [Fact]
        public void ParseChecksWithoutBuildingAndPresetCompilesAPresetGroupFromItsFolder()
        {
            var good = Script("SERVER3", ScriptType.Indicator, "Good", "Plot1(Close);");
            Store("SERVER3", good, Script("SERVER3", ScriptType.Indicator, "Bad", "value1 = ;"));
            // Parse answers Code 0 but, as the next assert checks, writes no DLL.
            Assert.Equal("0", (string)JObject.Parse(Get("Parse.xs", "appid=APP1&uid=SERVER3&type=2&scriptID=Good&format=json"))["Code"]);
            Assert.False(File.Exists(Path.Combine(GlobalConfig.StartingDirectory, "XS", "Bin", "User", "APP1", "SERVER3", "DLL", good.DLLName)));
            var status = Xml("Parse.xs", "appid=APP1&uid=SERVER3&type=2&scriptID=Bad").Element("Status");
            Assert.Equal(new[] { "1", "1", "10" }, new[] { (string)status.Attribute("Code"), (string)status.Element("Line").Attribute("Num"), (string)status.Element("Line").Attribute("pos") });

            // The preset's Bin folder is rebuilt with only a Preset.xml defining group PRESETS, so
            // a DLL found later can only come from this run.
            var sBin = Path.Combine(GlobalConfig.StartingDirectory, "System", "XSSystem", "Bin", "PRESETS");
            if (Directory.Exists(sBin))
                Directory.Delete(sBin, true);
            Directory.CreateDirectory(sBin);
            File.WriteAllText(Path.Combine(sBin, "Preset.xml"), @"<XSPreset><Group ID=""PRESETS"" Name=""P"" /></XSPreset>");
            var sFolder = NewDir();
            // a.xsb calls PAvg, which only b.xsb defines, so the group compiles only if functions
            // resolve across the folder's files.
            File.WriteAllText(Path.Combine(sFolder, "a.xsb"), string.Format(Xsb, "PTwice", "PTwice = PAvg * 2;"));
            File.WriteAllText(Path.Combine(sFolder, "b.xsb"), string.Format(Xsb, "PAvg", "PAvg = Average(Close, 5);"));
            var sQuery = "presetid=PRESETS&type=1&inputpresetscriptfolder=" + Uri.EscapeDataString(sFolder);
            // Compiling the folder must produce PRESETS_FNC.dll under the preset's Bin/DLL.
            Assert.Equal("0", (string)Xml("CompilePreset.xs", sQuery).Element("Status").Attribute("Code"));
            Assert.True(File.Exists(Path.Combine(sBin, "DLL", "PRESETS_FNC.dll")));

            File.WriteAllText(Path.Combine(sFolder, "c.xsb"), string.Format(Xsb, "PBad1", "PBad1 = ;"));
            File.WriteAllText(Path.Combine(sFolder, "d.xsb"), string.Format(Xsb, "PBad2", "PBad2 = Nothing;"));
            var json = JObject.Parse(Get("CompilePreset.xs", sQuery + "&format=json"));
            // Both broken files are reported by script ID under Result.Status[1].Script; sorting
            // drops their order from the check.
            Assert.Equal(new[] { "PBad1", "PBad2" }, json["Result"]["Status"][1]["Script"].Select(s => (string)s["ID"]).OrderBy(s => s));

            // STATUS0008 is expected three ways: a preset compile without presetid, a user compile
            // given a preset folder, and a Parse as uid SYSTEM.
            Assert.Equal(Expected("STATUS0008"), Status(Xml("CompilePreset.xs", "type=1&inputpresetscriptfolder=" + Uri.EscapeDataString(sFolder))));
            Assert.Equal(Expected("STATUS0008"), Status(Xml("Compile.xs", "appid=APP1&uid=SERVER3&type=1&inputpresetscriptfolder=" + Uri.EscapeDataString(sFolder))));
            Assert.Equal(Expected("STATUS0008"), Status(Xml("Parse.xs", "appid=APP1&uid=SYSTEM&type=2&scriptID=Good")));
            // In JSON, Parse as uid SYSTEM gives Code 8, the number of STATUS0008, and script type
            // 9 gives Code 1.
            Assert.Equal(new[] { "8", "1" }, new[] { "uid=SYSTEM&type=2", "uid=SERVER3&type=9" }.Select(s => (string)JObject.Parse(Get("Parse.xs", "appid=APP1&" + s + "&scriptID=Good&format=json"))["Code"]));
        }

        [Fact]
        public void CommandStringsImportCompileTranslateAndParse()
        {
            // Only clears SERVER4's data; its one script arrives through the import below.
            Store("SERVER4");
            var sDir = NewDir();
            const string Scripts = @"<Scripts AppID=""APP1"" UserID=""SERVER4""><Script Type=""2"" Name=""{0}"" ID=""{0}"" ReturnType=""0""><Code><![CDATA[{1}]]></Code></Script></Scripts>";
            File.WriteAllText(Path.Combine(sDir, "good.xml"), string.Format(Scripts, "Imported", "Plot1(Close);"));
            File.WriteAllText(Path.Combine(sDir, "bad.xml"), string.Format(Scripts, "Broken", "value1 = ;"));

            // Imports good.xml with -inputfile; 0 means success.
            Assert.Equal(0, XQLynxCompileHelper.Compile("-appid APP1 -uid SERVER4 -type 2 -inputfile " + Path.Combine(sDir, "good.xml")));
            var param = new XQLynxParam { AppID = "APP1", UId = "SERVER4", InputScriptID = "Imported" };
            param.SetScriptType("2");
            var sOut = Path.Combine(sDir, "out");
            // The param's string form with -t and -out appended must write T_Imported.cpp, holding
            // CImported, and T_Imported.h into sOut.
            Assert.Equal(0, XQLynxCompileHelper.Compile(param + "-t -out " + sOut));
            Assert.Contains("CImported", File.ReadAllText(Path.Combine(sOut, "T_Imported.cpp")));
            Assert.True(File.Exists(Path.Combine(sOut, "T_Imported.h")));
            var file = new XQLynxParam { AppID = "APP1", UId = "SERVER4", InputScriptFile = Path.Combine(sDir, "good.xml"), Out = Path.Combine(sDir, "fileout") };
            file.SetScriptType("2");
            // With InputScriptFile and Out set on the param, the -t output goes to the fileout
            // folder.
            Assert.Equal(0, XQLynxCompileHelper.Compile(file + "-t"));
            Assert.True(File.Exists(Path.Combine(sDir, "fileout", "T_Imported.cpp")));
            // ToParam reads a command string back into a param; only the -lang value is checked.
            Assert.Equal("CN", new XQLynxParam().ToParam("-appid APP1 -uid SERVER4 -type 2 -scriptid Imported -lang CN").Lang);

            // Parse returns the CompileStatus value minus one, so the broken file gives
            // (int)CompileStatus.Error - 1, while the imported script gives 0.
            Assert.Equal((int)CompileStatus.Error - 1, XQLynxCompileHelper.Parse("-appid APP1 -uid SERVER4 -type 2 -inputfile " + Path.Combine(sDir, "bad.xml")));
            Assert.Equal(0, XQLynxCompileHelper.Parse("-appid APP1 -uid SERVER4 -type 2 -scriptid Imported"));
            // A missing script gives ScriptNotExist minus one from both Parse and Compile.
            Assert.Equal(new[] { (int)CompileStatus.ScriptNotExist - 1, (int)CompileStatus.ScriptNotExist - 1 }, new[] {
                XQLynxCompileHelper.Parse("-appid APP1 -uid SERVER4 -type 2 -scriptid Nothing"), XQLynxCompileHelper.Compile("-appid APP1 -uid SERVER4 -type 2 -scriptid Nothing") });
        }
    }
}
