/*
 * Runs the script compiler in process: user scripts of four types compile into DLLs that dlopen
 * can load, with status, compile time and DLL hash stored; generated C++ is checked for some
 * field-state and order functions; parsing alone stores a status without building; preset
 * functions from a folder compile into one shared DLL. Errors are checked by line and position,
 * and each test uses its own user or preset ID so stored scripts don't mix.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using BrideVo.Common;
using BrideVo.Script;
using XQLynxCompile;
using XQScriptParser;
using Xunit;

namespace Program.Tests
{
    public class CompilerTests
    {
        const string Config = "StoreSqlite.config";

        /// <summary>
        /// Loads a built DLL through the C library loader to check it is a loadable shared library;
        /// flag 2 is RTLD_NOW, which resolves every symbol at load, so a missing symbol fails here.
        /// </summary>
        [DllImport("libdl.so.2")]
        static extern IntPtr dlopen(string sFile, int nFlags);

        static ScriptDoc Script(string sUser, ScriptType type, string sName, string sXS, ELType retType = ELType.None)
        {
            // IDs are "ID" plus the name, so ID and Name differ and the lookups by GUID below use
            // the ID.
            return new ScriptDoc { ID = "ID" + sName, Name = sName, AppID = "APP1", UserID = sUser, Scripttype = (int)type, RetType = retType, StatusMask = "0", XS = sXS };
        }

        [Fact]
        public void InitBuildsTheSelfTestAndWarmsUpTheParser()
        {
            // The config file name is set before Init, which runs with it.
            ScriptCompiler.SetConfigFileName(Config);
            Assert.True(ScriptCompiler.Init());
        }

        [Fact]
        public void UserScriptsCompileIntoLoadableDllsAndTheirStatusIsStored()
        {
            var sDllDir = Path.Combine(GlobalConfig.StartingDirectory, "XS", "Bin", "User", "APP1", "COMPILER1", "DLL");
            // MyAvg comes first in the array, and the three later scripts call it.
            var scripts = new[]
            {
                Script("COMPILER1", ScriptType.Function, "MyAvg", "input: Price(numericseries), Length(numericsimple); MyAvg = Average(Price, Length);", ELType.Numeric),
                Script("COMPILER1", ScriptType.Indicator, "MyInd", @"input: Length(5); Plot1(MyAvg(Close, Length), ""MA"");"),
                Script("COMPILER1", ScriptType.Sensor, "MySensor", @"if Close crosses above MyAvg(Close, 5) then begin RetMsg = ""up""; RetVal = 1; end;"),
                Script("COMPILER1", ScriptType.Filter, "MyFilter", @"OutputField1(Volume, ""Volume""); if Close > Close[1] then RetVal = 1;")
            };

            using (var config = GlobalConfig.GetConfig("APP1", "COMPILER1", Config))
            {
                foreach (var script in scripts)
                {
                    var response = new ScriptCompiler(config).CompileUserScript(new ScriptCompiler.CompilerRequest(script, true, "TW"));

                    Assert.True(response.Status == CompileStatus.OK, script.Name + ": " + response.Message);
                    var sDll = Path.Combine(sDllDir, script.DLLName);
                    // A zero handle from dlopen means the DLL could not be loaded.
                    Assert.NotEqual(IntPtr.Zero, dlopen(sDll, 2));
                    var stored = config.ScriptDocHelper.FindScriptDocByGUID("APP1", "COMPILER1", "", script.ID, script.Scripttype);
                    Assert.Equal(CompileStatus.OK, stored.CompileStatus);
                    Assert.NotEqual(default(DateTime), stored.LastCompileOKTime);
                    using (var md5 = MD5.Create())
                        Assert.Equal(BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(sDll))).Replace("-", "").ToLower(), stored.Identify);
                }

                var bad = Script("COMPILER1", ScriptType.Indicator, "BadInd", "value1 = 1;\nif value1 > 0 Plot1(value1);");
                var failed = new ScriptCompiler(config).CompileUserScript(new ScriptCompiler.CompilerRequest(bad, true, "TW"));
                Assert.Equal(CompileStatus.Error, failed.Status);
                Assert.Equal(new[] { 2, 15 }, new[] { failed.Exceptions.GetLine(0), failed.Exceptions.GetPos(0) });
                // The failure is stored as the script's status, and no DLL is written for it.
                Assert.Equal(CompileStatus.Error, config.ScriptDocHelper.FindScriptDocByGUID("APP1", "COMPILER1", "", bad.ID, bad.Scripttype).CompileStatus);
                Assert.False(File.Exists(Path.Combine(sDllDir, bad.DLLName)));
            }
        }

        [Fact]
        public void FieldStateAndOrderSystemFunctionsBuildIntoDlls()
        {
            var ind = Script("COMPILER3", ScriptType.Indicator, "BSInd", @"if GetFieldOK(""Close"") then Plot1(GetBS(1, ""House"", ""Bid"") - GetSymbolBS(""2330.TW"", 1, ""House"", ""Bid"")[1]);");
            var sensor = Script("COMPILER3", ScriptType.Sensor, "OKSensor", @"if GetQuoteOK(""Close"") then RetVal = 1;");
            using (var config = GlobalConfig.GetConfig("APP1", "COMPILER3", Config))
            {
                foreach (var script in new[] { ind, sensor })
                {
                    var response = new ScriptCompiler(config).CompileUserScript(new ScriptCompiler.CompilerRequest(script, true, "TW"));
                    Assert.True(response.Status == CompileStatus.OK, script.Name + ": " + response.Message + script.CPPCode);
                }
                // The [1] on GetSymbolBS becomes its last argument 1, while GetBS without an
                // offset gets 0.
                Assert.Contains("F_DBL_OK(TA_Close, 0, FREQ::None)", ind.CPPCode);
                Assert.Contains("F_BS_DBL(1, \"House\", BS_Bid, 0)", ind.CPPCode);
                Assert.Contains("F_BS_Symbol_DBL(\"2330.TW\", 1, \"House\", BS_Bid, 1)", ind.CPPCode);
                Assert.Contains("FQ_DBL_OK(QT_Close)", sensor.CPPCode);

                // GetBS given "1" as a string instead of a number must fail ParseScript with
                // E1037.
                var bad = Script("COMPILER3", ScriptType.Indicator, "BadBS", @"value1 = GetBS(""1"", ""House"", ""Bid"");");
                Assert.Equal("E1037", Assert.Throws<ELException>(() => new ParseHelper(config).ParseScript(bad, null, true)).ErrorCode);
            }
        }

        [Fact]
        public void ParseScriptReportsAndStoresItsStatus()
        {
            using (var config = GlobalConfig.GetConfig("APP1", "COMPILER2", Config))
            {
                var good = Script("COMPILER2", ScriptType.Indicator, "Good", "Plot1(Average(Close, 5));");
                // ParseScript also writes the status to the store, as the next lookup checks.
                Assert.Equal(CompileStatus.OK, new ScriptCompiler(config).ParseScript(new ScriptCompiler.CompilerRequest(good, true, "TW")).Status);
                Assert.Equal(CompileStatus.OK, config.ScriptDocHelper.FindScriptDocByGUID("APP1", "COMPILER2", "", good.ID, good.Scripttype).CompileStatus);

                var bad = Script("COMPILER2", ScriptType.Indicator, "Bad", "value1 = Nothing;");
                var response = new ScriptCompiler(config).ParseScript(new ScriptCompiler.CompilerRequest(bad, true, "TW"));
                Assert.Equal(new object[] { CompileStatus.Error, 1, 10 }, new object[] { response.Status, response.Exceptions.GetLine(0), response.Exceptions.GetPos(0) });
                Assert.Equal(CompileStatus.Error, config.ScriptDocHelper.FindScriptDocByGUID("APP1", "COMPILER2", "", bad.ID, bad.Scripttype).CompileStatus);
            }
        }

        [Fact]
        public void PresetFunctionsCompileIntoOnePresetDll()
        {
            // Rebuilt with only a Preset.xml for group PRESETC, so the DLL checked below can only
            // come from this test.
            var sBin = Path.Combine(GlobalConfig.StartingDirectory, "System", "XSSystem", "Bin", "PRESETC");
            if (Directory.Exists(sBin))
                Directory.Delete(sBin, true);
            Directory.CreateDirectory(sBin);
            File.WriteAllText(Path.Combine(sBin, "Preset.xml"), @"<XSPreset><Group ID=""PRESETC"" Name=""P"" /></XSPreset>");
            var sFolder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(sFolder);
            const string Xsb = @"<Scripts><Script Type=""1"" Name=""{0}"" ID=""{0}"" ReturnType=""1""><Code><![CDATA[{1}]]></Code></Script></Scripts>";
            File.WriteAllText(Path.Combine(sFolder, "a.xsb"), string.Format(Xsb, "PTwice", "PTwice = PAvg * 2;"));
            File.WriteAllText(Path.Combine(sFolder, "b.xsb"), string.Format(Xsb, "PAvg", "PAvg = Average(Close, 5);"));
            var sDll = Path.Combine(sBin, "DLL", "PRESETC_FNC.dll");

            using (var config = GlobalConfig.GetConfig("", "PRESETC", "Graph.Parse.config"))
            {
                var files = Directory.GetFiles(sFolder);
                // ParseScriptHash checks all the folder's files and must leave no DLL behind.
                Assert.Equal(CompileStatus.OK, new ScriptCompiler(config).ParseScriptHash(new ScriptCompiler.CompilerHashRequest(files, ScriptType.Function, true, "TW")).Status);
                Assert.False(File.Exists(sDll));

                // Compiling the folder writes PRESETC_FNC.dll, and both functions must be stored
                // with status OK under PRESETC.
                var response = new ScriptCompiler(config).CompilePresetScriptHash(new ScriptCompiler.CompilerPresetRequest(ScriptType.Function, sFolder, true, "TW"));
                Assert.True(response.Status == CompileStatus.OK, response.Message);
                Assert.NotEqual(IntPtr.Zero, dlopen(sDll, 2));
                var stored = config.ScriptDocHelper.FindAllScriptDoc("", "", "PRESETC", (int)ScriptType.Function);
                Assert.Equal(new[] { "PAvg", "PTwice" }, stored.Where(x => x.CompileStatus == CompileStatus.OK).Select(x => x.Name).OrderBy(x => x));

                // A third file with a syntax error: parsing now gives ParseError, naming only
                // PBad.
                File.WriteAllText(Path.Combine(sFolder, "c.xsb"), string.Format(Xsb, "PBad", "PBad = ;"));
                var failed = new ScriptCompiler(config).ParseScriptHash(new ScriptCompiler.CompilerHashRequest(Directory.GetFiles(sFolder), ScriptType.Function, true, "TW"));
                Assert.Equal(new object[] { CompileStatus.ParseError, "PBad" }, new object[] { failed.Status, failed.Exceptions.Single().ScriptName });

                // A folder that does not exist gives Error, with its path in the message.
                var missing = new ScriptCompiler(config).CompilePresetScriptHash(new ScriptCompiler.CompilerPresetRequest(ScriptType.Function, sFolder + "x", true, "TW"));
                Assert.Equal(CompileStatus.Error, missing.Status);
                Assert.Contains(sFolder + "x", missing.Message);
            }
        }
    }
}
