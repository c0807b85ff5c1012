/*
 * Exercises the MySQL-backed script store chosen by MySqlStore.config through the same helper the
 * other tests use. One test takes a script through insert, lookup by name and by GUID, a full
 * update and removal; others check that FuncDocMapImp hands back the same function object and
 * finds preset functions stored under the SYSTEM user, that a missing script is null and a bad
 * login surfaces the database error, and that ScriptCompiler saves its result to the store. Each
 * test uses its own user id.
 */
using System;
using System.Linq;
using BrideVo.Common;
using static BrideVo.Data.DbHelper;
using BrideVo.Script;
using BrideVo.Script.Property.Arg;
using BrideVo.Script.Property.Extra;
using BrideVo.Script.Property.Plot;
using BrideVo.Xml;
using XQLynxCompile;
using XQScriptStore;
using Xunit;

namespace Program.Tests
{
    // Needs the MariaDB that .ci/run starts on 127.0.0.1:3306 with the database XSUser (MideFenStoreMySql/sql/XSUser.sql) and the login xs/xs
    public class MySqlStoreTests
    {
        const string Config = "MySqlStore.config";
        const string App = "APP1";

        [Fact]
        public void AScriptIsInsertedFoundUpdatedAndRemoved()
        {
            using (var config = GlobalConfig.GetConfig(App, "MYSQL1", Config))
            {
                var store = config.ScriptDocHelper;
                store.RemoveScriptByGUID(App, "MYSQL1", "", "MY1", 1); // left by a run that stopped half-way
                // The script carries non-ASCII text, a folder, a user function list and XML
                // parameters, so each of these columns is checked for a faithful round trip.
                var script = new ScriptDoc
                {
                    ID = "MY1", Name = "MyAvg", Scripttype = (int)ScriptType.Function, XS = "MyAvg = Average(Close, Length); // 均線", RetType = ELType.Numeric,
                    Folder = { Name = "B", ParentPath = "/A" }, UserFunctionList = UserFuncCollection.Parse("F1;F2"),
                    ParamList = XmlHelper.Deserialize<Arg>(@"<Arg seed=""s1""><Param name=""Length"" varname=""Length"" type=""1"" value=""10"" /></Arg>")
                };
                Assert.Equal(1, store.InsertScript(App, "MYSQL1", "", script));
                // Parameter lists are compared through ToString, their serialized text.
                Assert.Equal(script.ParamList.ToString(), store.FindScriptDocByGUID(App, "MYSQL1", "", "MY1", 1).ParamList.ToString());

                // Every stored field is changed before the update, so a column the update left out
                // would show up as a mismatch below.
                script.XS += " ";
                script.StatusMask = "2";
                script.CompileStatus = CompileStatus.OK;
                script.CompileMsg = "done";
                // The stored LastCompileOKTime is compared exactly later, so this value must
                // survive the database round trip unchanged.
                script.LastCompileOKTime = script.LastCompileTime = SQLite.Now;
                script.PlotList = XmlHelper.Deserialize<Plots>(@"<Plots><Plot name=""MA"" number=""1"" color=""255"" /></Plots>");
                script.PresetFunctionList = PresetFunctionCollection.Parse("SYS.Average");
                script.Extra = XmlHelper.Deserialize<Extra>(@"<Extra><TotalBar val=""100"" /></Extra>");
                Assert.Equal(1, store.UpdateScript(App, "MYSQL1", "", script));

                // Both lookups must return the whole record, AppID and UserID included, though the
                // script object never set them.
                foreach (var found in new[] { store.FindScriptDocByName(App, "MYSQL1", "", "MyAvg", 1), store.FindScriptDocByGUID(App, "MYSQL1", "", "MY1", 1) })
                    Assert.Equal(new object[] { App, "MYSQL1", "MY1", "MyAvg", 1, "B", "/A", "2", script.XS, ELType.Numeric, CompileStatus.OK, "done", script.LastCompileOKTime,
                            script.ParamList.ToString(), script.PlotList.ToString(), script.Extra.ToString(), "SYS.Average", "F1;F2" },
                        new object[] { found.AppID, found.UserID, found.ID, found.Name, found.Scripttype, found.Folder.Name, found.Folder.ParentPath, found.StatusMask, found.XS, found.RetType,
                            found.CompileStatus, found.CompileMsg, found.LastCompileOKTime, found.ParamList.ToString(), found.PlotList.ToString(), found.Extra.ToString(),
                            found.PresetFunctionList.ToString(), found.UserFunctionList.ToString() });

                var map = new FuncDocMapImp(config);
                // Two lookups of the same name through one map must give the same object.
                Assert.Same(map.GetFunc("MyAvg", "MYSQL1"), map.GetFunc("MyAvg", "MYSQL1"));

                Assert.Equal(1, store.RemoveScriptByGUID(App, "MYSQL1", "", "MY1", 1));
                Assert.Null(store.FindScriptDocByGUID(App, "MYSQL1", "", "MY1", 1));
            }
        }

        [Fact]
        public void AUserFindsAFunctionOfItsPresetGroup()
        {
            using (var config = GlobalConfig.GetConfig(App, "MYSQL4", Config))
            {
                var store = config.ScriptDocHelper;
                store.RemoveScriptByGUID("", "SYSTEM", "", "MYP1", 1);
                // The preset function is stored with an empty app id under the SYSTEM user, not
                // under MYSQL4, yet MYSQL4's lookup must reach it.
                store.InsertScript("", "SYSTEM", "", new ScriptDoc { ID = "MYP1", Name = "MyPresetAvg", Scripttype = (int)ScriptType.Function, XS = "MyPresetAvg = Average(Close, 5);", RetType = ELType.Numeric });

                var fnc = new FuncDocMapImp(config).GetFunc("MyPresetAvg", "MYSQL4");

                // The null-conditional reads turn a missing function into a failed comparison
                // rather than a NullReferenceException.
                Assert.Equal(new object[] { "MYP1", "", "SYSTEM" }, new object[] { fnc?.ID, fnc?.AppID, fnc?.UserID });
                store.RemoveScriptByGUID("", "SYSTEM", "", "MYP1", 1);
            }
        }

        [Fact]
        public void AMissingScriptIsNullAndABadLoginIsTheStoresError()
        {
            using (var config = GlobalConfig.GetConfig(App, "MYSQL2", Config))
                Assert.Null(config.ScriptDocHelper.FindScriptDocByName(App, "MYSQL2", "", "Nothing", 1));
            // Assert.Throws needs the exception to be exactly Exception, and its message must
            // begin with the store's prefix followed by the database's access-denied text.
            using (var config = GlobalConfig.GetConfig(App, "MYSQL2", "MySqlStoreBadLogin.config"))
                Assert.StartsWith("Sql exception : Access denied",
                    Assert.Throws<Exception>(() => config.ScriptDocHelper.FindScriptDocByGUID(App, "MYSQL2", "", "MY1", 1)).Message);
        }

        [Fact]
        public void CompileUserScriptSavesTheCompileStatus()
        {
            using (var config = GlobalConfig.GetConfig(App, "MYSQL3", Config))
            {
                var script = new ScriptDoc { ID = "MY3", Name = "MyInd", AppID = App, UserID = "MYSQL3", Scripttype = (int)ScriptType.Indicator, StatusMask = "0", XS = @"Plot1(Average(Close, 5), ""MA"");" };
                // The script is not inserted first; any old row is removed so only the compile can
                // put it back.
                config.ScriptDocHelper.RemoveScriptByGUID(App, "MYSQL3", "", "MY3", script.Scripttype);

                var response = new ScriptCompiler(config).CompileUserScript(new ScriptCompiler.CompilerRequest(script, true, "TW"));

                Assert.True(response.Status == CompileStatus.OK, response.Message);
                var stored = config.ScriptDocHelper.FindScriptDocByGUID(App, "MYSQL3", "", "MY3", script.Scripttype);
                // The stored time must equal the one left on the script object, and the plot name
                // comes from the second argument of Plot1.
                Assert.Equal(new object[] { CompileStatus.OK, script.LastCompileOKTime, "MA" },
                    new object[] { stored.CompileStatus, stored.LastCompileOKTime, stored.PlotList.GetPlotCollection().Single().name });
            }
        }
    }
}
