/*
 * Checks the dependency graph that orders a user's scripts for compiling, using either of the
 * graph implementations that the Graph.Parse and Graph.Hash configs select. Login empties the
 * user's data folder and stores the scripts, Stored reads back the functions and indicators, and
 * the tests compare build orders, dirty flags, cycle messages and parse failures. Where both
 * implementations run, the results show what they share and, in the cycle and parse-failure cases,
 * where they differ.
 */
using System;
using System.IO;
using System.Linq;
using BrideVo.Common;
using BrideVo.Script;
using XQScriptParser;
using Xunit;

namespace Program.Tests
{
    public class GraphTests
    {
        /// <summary>
        /// Compile time one day after the UpdateTime that Script gives every script, so stored
        /// scripts count as compiled since their last change.
        /// </summary>
        static readonly DateTime Compiled = new DateTime(2024, 1, 2);

        // Logs a new user in with the graph the config names, and stores the scripts
        static GlobalConfig Login(string sImp, string sUser, params ScriptDoc[] scripts)
        {
            var sDir = Path.Combine(GlobalConfig.StartingDirectory, "XS", "Data", "APP1", sUser);
            if (Directory.Exists(sDir))
                Directory.Delete(sDir, true);
            var config = GlobalConfig.GetConfig("APP1", sUser, "Graph." + sImp + ".config");
            foreach (var script in scripts)
            {
                // Owner fields are overwritten so the shared ScriptDoc objects belong to whichever
                // user is logging in.
                script.AppID = "APP1";
                script.UserID = sUser;
                config.ScriptDocHelper.InsertScript("APP1", sUser, "", script);
            }
            return config;
        }

        static ScriptDoc Script(ScriptType type, string sName, string sXS)
        {
            return new ScriptDoc { ID = sName, Name = sName, Scripttype = (int)type, RetType = type == ScriptType.Function ? ELType.Numeric : ELType.None,
                StatusMask = "0", XS = sXS, UpdateTime = new DateTime(2024, 1, 1), LastCompileOKTime = Compiled };
        }

        static ScriptDocCollection Stored(GlobalConfig config)
        {
            var scripts = new ScriptDocCollection();
            // Only functions and indicators are read, functions first; other script types stay out
            // of the graph.
            foreach (var type in new[] { ScriptType.Function, ScriptType.Indicator })
                scripts.AddRange(config.ScriptDocHelper.FindAllScriptDoc(config.AppID, config.UserID, "", (int)type));
            return scripts;
        }

        static ScriptDoc[] Functions()
        {
            // F1 is called by F2, which I1 calls, while I2 depends on nothing: one chain of three
            // plus a lone script.
            return new[]
            {
                Script(ScriptType.Function, "F1", "F1 = Close;"),
                Script(ScriptType.Function, "F2", "F2 = F1 + 1;"),
                Script(ScriptType.Indicator, "I1", "Plot1(F2);"),
                Script(ScriptType.Indicator, "I2", "Plot1(Close);")
            };
        }

        [Theory]
        [InlineData("Parse")]
        [InlineData("Hash")]
        public void BuildOrderCompilesFunctionsBeforeTheirCallers(string sImp)
        {
            using (var config = Login(sImp, "GRAPH" + sImp.ToUpper() + "1", Functions()))
            {
                var build_order = config.DependentGraphHelper.GetBuildOrderConcurrently(Stored(config));

                // The concurrent order lists only scripts with no dependencies, F1 and I2; F2 and
                // I1 hang below F1 as one chain, and DeepCount counts all four nodes.
                Assert.Equal(new[] { "F1", "I2" }, build_order.Select(n => n.Script.Name));
                Assert.Equal("F1->F2->I1", build_order[0].Childs.Single().ToString());
                Assert.Equal(4, build_order.DeepCount);
                // The flat order puts each function before its callers.
                Assert.Equal(new[] { "F1", "F2", "I1", "I2" }, config.DependentGraphHelper.GetBuildOrder(Stored(config)).Select(s => s.Name));
            }
        }

        [Theory]
        [InlineData("Parse")]
        [InlineData("Hash")]
        public void DependentScriptsReportWhetherTheyAreDirty(string sImp)
        {
            using (var config = Login(sImp, "GRAPH" + sImp.ToUpper() + "2", Functions()))
            {
                var i1 = config.ScriptDocHelper.FindScriptDocByGUID(config.AppID, config.UserID, "", "I1", (int)ScriptType.Indicator);
                var dirty = config.DependentGraphHelper.GetDependentScript(i1);
                // I1 reports its direct function F2 and also F1, which it reaches through F2, both
                // clean at first.
                Assert.Equal(new[] { "F1", "F2" }, dirty.Keys.OrderBy(k => k));
                Assert.DoesNotContain(true, dirty.Values);

                var f1 = config.ScriptDocHelper.FindScriptDocByGUID(config.AppID, config.UserID, "", "F1", (int)ScriptType.Function);
                // Changing F1 after its compile time makes it dirty; F2 is expected to turn dirty
                // as well, though only F1 changed, since F2 calls F1.
                f1.UpdateTime = Compiled.AddDays(1);
                config.ScriptDocHelper.UpdateScript(config.AppID, config.UserID, "", f1);
                dirty = config.DependentGraphHelper.GetDependentScript(i1);
                Assert.True(dirty["F1"] && dirty["F2"]);
            }
        }

        [Fact]
        public void ADependentOfTwoFunctionsIsOneNode()
        {
            using (var config = Login("Parse", "GRAPHP3", Script(ScriptType.Function, "F1", "F1 = Close;"), Script(ScriptType.Function, "F0", "F0 = Open;"),
                Script(ScriptType.Function, "F2", "F2 = F1;"), Script(ScriptType.Function, "F3", "F3 = F0;"), Script(ScriptType.Indicator, "I1", "Plot1(F2 + F3);")))
            {
                var build_order = config.DependentGraphHelper.GetBuildOrderConcurrently(Stored(config));
                // I1 depends on both F2 and F3 yet is one node with two parents, so the count is
                // five, not six.
                Assert.Equal(5, build_order.DeepCount);
                Assert.Equal(new[] { "F2", "F3" }, build_order.Find(n => n.Script.Name == "I1").Parents.Select(n => n.Script.Name).OrderBy(s => s));
            }
        }

        /// <summary>
        /// The Parse graph names the cycle as a path back to its start, while the Hash graph lists
        /// the scripts involved by name, I1 included.
        /// </summary>
        [Theory]
        [InlineData("Parse", "Detect cycle in F1->F2->F3->F1")]
        [InlineData("Hash", "Detect cycle in F1,F2,F3,I1")]
        public void ACycleIsReported(string sImp, string sMessage)
        {
            using (var config = Login(sImp, "GRAPH" + sImp.ToUpper() + "4", Script(ScriptType.Indicator, "I1", "Plot1(F1);"), Script(ScriptType.Function, "F1", "F1 = F2;"),
                Script(ScriptType.Function, "F2", "F2 = F3;"), Script(ScriptType.Function, "F3", "F3 = F1;")))
            {
                var ex = Assert.ThrowsAny<Exception>(() => config.DependentGraphHelper.GetBuildOrder(Stored(config)));
                Assert.Equal(new[] { "CyclicException", sMessage }, new[] { ex.GetType().Name, ex.Message });
            }
        }

        [Fact]
        public void AScriptThatFailsToParse()
        {
            var broken = new[] { Script(ScriptType.Function, "F1", "F1 = Close;"), Script(ScriptType.Indicator, "I1", "Plot1(F1 +);") };
            // With the Parse graph a script that does not parse still takes its place in the
            // order.
            using (var config = Login("Parse", "GRAPHP5", broken))
                Assert.Equal(new[] { "F1", "I1" }, config.DependentGraphHelper.GetBuildOrderConcurrently(Stored(config)).Select(n => n.Script.Name));

            using (var config = Login("Hash", "GRAPHH5", broken))
            {
                var ex = Assert.Throws<ScanException>(() => config.DependentGraphHelper.GetBuildOrder(Stored(config)));
                // Position 11 is the closing parenthesis in Plot1(F1 +);, counted from 1, where
                // the missing operand is noticed.
                Assert.Equal(new object[] { "I1", 1, 11 }, new object[] { ex.ScriptName, ex.SrcLineNumber, ex.SrcPosition });
                var stored = config.ScriptDocHelper.FindScriptDocByGUID(config.AppID, config.UserID, "", "I1", (int)ScriptType.Indicator);
                // The failure is also saved on the stored script, with the same line and position
                // in its message.
                Assert.Equal(CompileStatus.Error, stored.CompileStatus);
                Assert.Contains("Line:[1] Pos:[11]", stored.CompileMsg);
            }
        }
    }
}
