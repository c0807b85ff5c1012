/*
 * Exercises the shared script library without a server: reading a Scripts XML into ScriptDoc
 * objects and writing it back, error messages per culture, loading config files, mapping fields to
 * attributes, compile-node trees, the compile process and preset groups. Several tests load
 * another config through GlobalConfig.GetConfig and then reload ErrorMsgEN.config in a finally
 * block, so the tests that follow, which expect English messages, start from that setting.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Script.Property.Arg;
using BrideVo.Script.Property.Extra;
using BrideVo.Util;
using BrideVo.Xml;
using XQScriptParser;
using Xunit;

namespace Program.Tests
{
    public class CommonTests
    {
        /// <summary>
        /// Two scripts: the first has no StatusMask of its own and the second sets "0", so the test
        /// can tell the root's StatusMask="2" from a script's own; Arg, Extra and Plots hold XML of
        /// their own inside CDATA.
        /// </summary>
        const string ScriptsXml = @"<Scripts AppID=""APP"" UserID=""U1"" StatusMask=""2"">
  <Script Type=""1"" Name=""MyAvg"" ID=""F1"" ReturnType=""1"" Folder=""Lib"" UpdateTime=""20240102-030405"">
    <Desc><![CDATA[average]]></Desc>
    <Code><![CDATA[MyAvg = Average(Close, Length);]]></Code>
    <Arg><![CDATA[<Arg seed=""s1""><Param name=""Length"" varname=""Length"" type=""1"" value=""10"" /></Arg>]]></Arg>
    <Extra><![CDATA[<Extra><TotalBar val=""100"" /></Extra>]]></Extra>
  </Script>
  <Script Type=""2"" Name=""MyInd"" ID=""I1"" ReturnType=""0"" Folder=""B"" ParentPath=""/A"" StatusMask=""0"">
    <Desc><![CDATA[indicator]]></Desc>
    <Code><![CDATA[Plot1(MyAvg(10));]]></Code>
    <Plots><![CDATA[<Plots><Plot name=""Plot1"" number=""1"" color=""255"" /></Plots>]]></Plots>
  </Script>
</Scripts>";

        [Fact]
        public void ScriptXmlReadsAndWritesBack()
        {
            // The asserts below pin down how each attribute maps, e.g. UpdateTime
            // "20240102-030405" must read as 2024-01-02 03:04:05 and ReturnType "1" as
            // ELType.Numeric.
            var scripts = XmlHelper.CreateScriptDocs(ScriptsXml);

            Assert.Equal(2, scripts.Count);
            var fnc = scripts[0];
            // The first script has no StatusMask attribute, so "2" here can only come from the
            // Scripts element.
            Assert.Equal(new object[] { "APP", "U1", 1, "MyAvg", ELType.Numeric, "2" }, new object[] { fnc.AppID, fnc.UserID, fnc.Scripttype, fnc.Name, fnc.RetType, fnc.StatusMask });
            Assert.Equal(new DateTime(2024, 1, 2, 3, 4, 5), fnc.UpdateTime);
            Assert.Equal("10", fnc.ParamList.GetChilds<Param>().Single().value);
            Assert.Equal("100", fnc.Extra.Find<TotalBar>().val);
            Assert.Equal("Lib", fnc.Folder.FullPath);
            Assert.Equal("0", scripts[1].StatusMask);
            // Folder "B" with ParentPath "/A" joins into "/A/B", while "Lib" without a parent
            // stays as it is.
            Assert.Equal("/A/B", scripts[1].Folder.FullPath);
            Assert.Equal(255u, scripts[1].PlotList.GetPlotCollection().Single().color);

            // Round trip: the parsed scripts are written out in TW form and parsed again, and
            // every compared field must come back unchanged.
            var again = XmlHelper.CreateScriptDocs(XmlHelper.CreateXS(scripts, "TW"));

            Assert.Equal(scripts.ToArray(), again.ToArray());
            for (int i = 0; i < scripts.Count; i++)
            {
                Assert.Equal(new object[] { scripts[i].Name, scripts[i].XS, scripts[i].Description, scripts[i].Folder.FullPath, scripts[i].UpdateTime, scripts[i].RetType },
                    new object[] { again[i].Name, again[i].XS, again[i].Description, again[i].Folder.FullPath, again[i].UpdateTime, again[i].RetType });
                // ParamList is checked through its own Equals, while plots and extras are compared
                // by their serialized text.
                Assert.True(scripts[i].ParamList.Equals(again[i].ParamList));
                Assert.Equal(scripts[i].PlotList.ToString(), again[i].PlotList.ToString());
                Assert.Equal(scripts[i].Extra.ToString(), again[i].Extra.ToString());
            }
            // An EN document must start with the UTF-8 declaration followed directly by the
            // Scripts element.
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?><Scripts", XmlHelper.CreateXS(scripts, "EN"));
            var doc = new XmlDocument();
            // Only the Name attribute and the Code node are requested, yet the indicator's Plots
            // node is expected in the result.
            Assert.NotNull(XmlHelper.AppendScriptToXmlNode(scripts[1], doc, doc, XmlHelper.ScriptAttributes.Name, XmlHelper.ScriptNodes.Code).SelectSingleNode("Plots"));
        }

        [Fact]
        public void ScriptXmlEmptyOrBadDocument()
        {
            // Empty text gives an empty list rather than an exception; cut-off XML gives an
            // XmlException or a subclass, which ThrowsAny accepts; a Script without Type fails
            // with FormatException.
            Assert.Empty(XmlHelper.CreateScriptDocs(string.Empty));
            Assert.ThrowsAny<XmlException>(() => XmlHelper.CreateScriptDocs("<Scripts><Script>"));
            Assert.Throws<FormatException>(() => XmlHelper.CreateScriptDocs(@"<Scripts><Script Name=""NoType"" /></Scripts>"));
        }

        [Theory]
        [InlineData("EN", "Unknown identifier: Foo.")]
        [InlineData("TW", "無法識別的識別字：Foo。")]
        [InlineData("CN", "无法识别的标识符：Foo。")]
        public void ErrorMessageFollowsTheErrorMsgSetting(string sCulture, string sMessage)
        {
            using (GlobalConfig.GetConfig("", "", "ErrorMsg" + sCulture + ".config"))
            {
                var ex = new ELException("E1013", 3, 5, "Foo");
                Assert.Equal(new object[] { sMessage, 3, 5 }, new object[] { ex.Message, ex.SrcLineNumber, ex.SrcPosition });
            }
        }

        [Fact]
        public void ErrorMessageOfUnknownCultureOrSyntaxError()
        {
            try
            {
                // Under ErrorMsgJP.config, building an ELException must throw exactly
                // System.Exception, as Assert.Throws requires, with the message "Load error msg
                // failed".
                using (GlobalConfig.GetConfig("", "", "ErrorMsgJP.config"))
                    Assert.Equal("Load error msg failed", Assert.Throws<Exception>(() => new ELException("E1013", 1, 1, "Foo")).Message);
            }
            finally
            {
                GlobalConfig.GetConfig("", "", "ErrorMsgEN.config").Dispose();
            }
            // The expected tokens are quoted and joined with ", "; E1041 with the (EOF) token
            // reads as an unexpected end of script.
            Assert.Equal("Unexpected end of script, expected \"THEN\", \"AND\".", new ELException("E1041", "(EOF)", new[] { "THEN", "AND" }, 2, 1).Message);
            Assert.Equal("Syntax error: unexpected ;, expected \"THEN\".", new ELException("E0004", ";", new[] { "THEN" }, 2, 1).Message);
        }

        [Fact]
        public void ABadSettingFailsTheLogin()
        {
            try
            {
                // GetConfig itself must throw on BadSetting.config, so the failure comes while
                // loading, before any config object is returned.
                Assert.Throws<FormatException>(() => GlobalConfig.GetConfig("APP1", "BADSETTING", "BadSetting.config"));
            }
            finally
            {
                GlobalConfig.GetConfig("", "", "ErrorMsgEN.config").Dispose();
            }
        }

        [Fact]
        public void ACustomSettingFileGivesItsWorkModeEventsAndWholePassword()
        {
            try
            {
                using (GlobalConfig.GetConfig("", "", "CustomSetting.config"))
                {
                    Assert.Equal(GlobalConfig.WORKMODE.Single, GlobalConfig.WorkMode);
                    Assert.NotNull(GlobalConfig.CompileEvents.PostEvent);
                    Assert.Equal(2, GlobalConfig.ScriptEvents.PostEvent.GetInvocationList().Length);
                    // The password "p=w" holds an equals sign and must come back whole, not cut at
                    // the '='.
                    Assert.Equal("p=w", GlobalConfig.SqlConnectionInfo.Password);
                }
            }
            finally
            {
                GlobalConfig.GetConfig("", "", "ErrorMsgEN.config").Dispose();
            }
        }

        public class Tagged
        {
            public string _Tag_ { get; set; }
        }

        [Fact]
        public void AMemberNamedInUnderscoresIsWrittenAndReadUnderItsStrippedName()
        {
            var doc = new XmlDocument();
            var node = (XmlElement)doc.AppendChild(doc.CreateElement("Tagged"));
            XmlHelper.MappingFieldsToAttributes(new Tagged { _Tag_ = "x" }, node, doc);

            // Writing drops the underscores, so _Tag_ becomes attribute Tag, and reading maps Tag
            // back onto _Tag_.
            Assert.Equal("x", node.GetAttribute("Tag"));
            Assert.Equal("x", XmlHelper.MappingAttributesToFields(node, new Tagged())._Tag_);
        }

        [Theory]
        [InlineData("<FieldSec><Field ELId=\"Close\" /></FieldSec>")]
        [InlineData("<?xml version=\"1.0\"?><FieldSec><Field ELId=\"Close\" /></FieldSec>")]
        public void AnXmlFileWithoutADeclaredEncodingLoadsAsUtf8(string sXml)
        {
            // Each case writes a temporary file with File.WriteAllText, which writes UTF-8 without
            // a byte order mark: once with no declaration, once with a declaration that names no
            // encoding.
            var sFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(sFile, sXml);

            Assert.Equal("Close", XmlHelper.LoadXmlWithEncoding(sFile).SelectSingleNode("/FieldSec/Field/@ELId").Value);
        }

        /// <summary>
        /// The Find calls below build fresh objects with this helper, so matching there depends on
        /// ScriptDoc.Equals and not on reference identity.
        /// </summary>
        static ScriptDoc Script(string sID)
        {
            return new ScriptDoc { ID = sID, Name = sID, UserID = "U1", Scripttype = (int)ScriptType.Function };
        }

        [Fact]
        public void CompileNodesFindDeepAddOnceAndCountAll()
        {
            // Tree: a holds b, b holds c, and a also holds a second node for C.
            var a = new CompileNode(Script("A"));
            var b = new CompileNode(Script("B"));
            var c = new CompileNode(Script("C"));
            a.Childs.Add(b);
            b.Childs.Add(c);
            a.Childs.Add(new CompileNode(Script("C")));
            var roots = new CompileNodeCollection();
            roots.Add(a);
            // A second root for A; Assert.Single shows that an equal script is not added twice.
            roots.Add(new CompileNode(Script("A")));

            Assert.Single(roots);
            // Find searches below the roots, so b is found one level down.
            Assert.Same(b, roots.Find(n => n.Script.Equals(Script("B"))));
            Assert.Null(roots.Find(n => n.Script.Equals(Script("Z"))));
            // 3 counts A, B and C once each: neither the second C under a nor the second A adds to
            // the total.
            Assert.Equal(3, roots.DeepCount);
        }

        [Fact]
        public void CompileProcessRunsTheCommandAndReadsBackItsOutput()
        {
            var sDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sDir);
            var sTool = Path.Combine(sDir, "tool.sh");
            // A shell script used as the compiler: it prints its arguments, writes "broken" to
            // standard error and exits with 3, so the exact command line, error output and exit
            // code can be checked.
            File.WriteAllText(sTool, "#!/bin/sh\necho \"$@\"\necho broken >&2\nexit 3\n");
            // The script must be executable before Process can start it.
            Process.Start("chmod", "+x " + sTool).WaitForExit();
            var sSource = Path.Combine(sDir, "a.cpp");
            File.WriteAllText(sSource, "");
            var refs = new ReferenceFileCollection();
            refs.Add(sSource);
            // The summary log read below lives in GlobalConfig.TempDir, so that directory is
            // created first.
            Utils.CreateDir(GlobalConfig.TempDir);

            using (var config = GlobalConfig.GetConfig("", ""))
            using (var work = config.CreateWorkStage())
            using (var process = ProcessFactory.CreateCompileProcess(config, "tw"))
            {
                // Replaces the program the factory set up, keeping the arguments it builds.
                process.StartInfo.FileName = sTool;
                process.ErrorLog = Path.Combine(sDir, "err.txt");
                // The output path holds a space, and the expected output shows it passed on as it
                // is after -o.
                var result = process.CompileShareDll(@"C:\Out Dir\x.dll", refs);

                Assert.Equal(3, result.ExitCode);
                // The "tw" culture must add -fexec-charset=big5 to the command line.
                Assert.Contains("-fexec-charset=big5", result.StandardOutput);
                Assert.Contains(sSource + @" -L" + GlobalConfig.LibDir + @" -lXSScriptLib -shared -o C:\Out Dir\x.dll", result.StandardOutput);
                Assert.Equal("broken\n", File.ReadAllText(process.ErrorLog));
                var log = new XmlDocument();
                log.Load(GlobalConfig.TempDir + "\\" + work.UniformResourceIdentifier + ".log");
                // Exit code 3 must also reach the errorlevel node of the work stage's log.
                Assert.Equal("3", log.SelectSingleNode("/summary/errorlevel").InnerText);
                Assert.True(File.Exists(sSource));
            }
        }

        [Fact]
        public void PresetListsTheGroupsOfTheUsersPresetXml()
        {
            var sDir = Path.Combine(GlobalConfig.StartingDirectory, "XS", "Data", "APP1", "PRESETUSER");
            Directory.CreateDirectory(sDir);
            // Written in code page 950, with a third group whose ID differs from the first only by
            // case.
            File.WriteAllText(Path.Combine(sDir, "Preset.xml"), @"<XSPreset><Group ID=""System"" Name=""系統"" /><Group ID=""Bank1"" Name=""B"" /><Group ID=""system"" Name=""again"" /></XSPreset>", Encoding.GetEncoding(950));

            using (var config = GlobalConfig.GetConfig("APP1", "PRESETUSER", "StoreSqlite.config"))
            {
                // The duplicate "system" group is left out and the first kept, IDs in file order.
                Assert.Equal(new[] { "System", "Bank1" }, config.Preset.GetIDList);
                Assert.True(config.Preset.IsPreset("SYSTEM"));
                Assert.Equal("Bank1", config.Preset.ParseToID("bank1"));
                Assert.Null(config.Preset.ParseToID("Nobody"));
                // The name comes from the first group, not from the duplicate's "again".
                Assert.Equal("系統", config.Preset.ParseToName("system"));
                // A preset ID in any case gives Preset, any other user ID gives User, and an empty
                // ID gives None.
                Assert.Equal(new[] { GlobalConfig.USERLEVEL.Preset, GlobalConfig.USERLEVEL.User, GlobalConfig.USERLEVEL.None },
                    new[] { config.Preset.GetUserLevel("bank1"), config.Preset.GetUserLevel("U1"), config.Preset.GetUserLevel("") });
            }
        }
    }
}
