/*
 * Runs the ElteLioForm program under mono as a separate process for a freshly emptied user, then
 * inspects what it left behind: the compiled DLLs in the user's Bin folder, the .version file and
 * the compile status saved in the script store. NewUser clears the user's folders and stores the
 * scripts before Run starts the program, so each test sees only its own scripts and output.
 */
using System;
using System.Diagnostics;
using System.IO;
using BrideVo.Common;
using BrideVo.Script;
using Xunit;

namespace Program.Tests
{
    public class ElteLioFormTests
    {
        // Starts the program as a user does (its window needs a display: run the tests under xvfb-run)
        static void Run(string sArgs)
        {
            using (var process = Process.Start(new ProcessStartInfo("mono", "ElteLioForm.exe " + sArgs) { WorkingDirectory = GlobalConfig.StartingDirectory, UseShellExecute = false }))
            {
                // WaitForExit takes milliseconds, so the program gets five minutes; a run that
                // hangs fails the test instead of blocking it.
                Assert.True(process.WaitForExit(300000));
            }
        }

        // A new user with the given scripts in the store; returns the user's Bin folder
        static string NewUser(string sUser, params ScriptDoc[] scripts)
        {
            // Deleting both folders removes DLLs and a .version file from an earlier run, which
            // would otherwise satisfy the assertions without any new work.
            foreach (var sDir in new[] { Path.Combine(GlobalConfig.StartingDirectory, "XS", "Data", "APP1", sUser), Path.Combine(GlobalConfig.StartingDirectory, "XS", "Bin", "User", "APP1", sUser) })
                if (Directory.Exists(sDir))
                    Directory.Delete(sDir, true);
            using (var config = GlobalConfig.GetConfig("APP1", sUser, "Graph.Parse.config"))
                foreach (var script in scripts)
                    config.ScriptDocHelper.InsertScript("APP1", sUser, "", script);
            return Path.Combine(GlobalConfig.StartingDirectory, "XS", "Bin", "User", "APP1", sUser);
        }

        static ScriptDoc Script(ScriptType type, string sName, string sXS)
        {
            return new ScriptDoc { ID = sName, Name = sName, AppID = "APP1", UserID = "FORM1", Scripttype = (int)type, StatusMask = "0", XS = sXS,
                RetType = type == ScriptType.Function ? ELType.Numeric : ELType.None };
        }

        [Fact]
        public void UpgradeCompilesTheUsersScriptsInOrderThenWritesTheVersion()
        {
            // I1 calls F1, and S1's condition has no right operand, so one script must be compiled
            // after another and one must fail.
            var sBin = NewUser("FORM1", Script(ScriptType.Indicator, "I1", "Plot1(F1);"), Script(ScriptType.Function, "F1", "F1 = Close * 2;"),
                Script(ScriptType.Sensor, "S1", "if Close > then RetVal = 1;"));

            Run("-appid APP1 -userid FORM1");

            var f1 = new FileInfo(Path.Combine(sBin, "DLL", "FNC_F1.dll"));
            var i1 = new FileInfo(Path.Combine(sBin, "DLL", "IND_I1.dll"));
            // F1's DLL written no later than I1's shows the function was compiled before the
            // indicator that calls it.
            Assert.True(f1.Exists && i1.Exists && f1.LastWriteTimeUtc <= i1.LastWriteTimeUtc);
            // The first four bytes of .version, read as an Int32 in machine byte order, must hold
            // 1.
            Assert.Equal(1, BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(sBin, ".version")), 0));
            using (var config = GlobalConfig.GetConfig("APP1", "FORM1", "Graph.Parse.config"))
            {
                Assert.Equal(CompileStatus.OK, config.ScriptDocHelper.FindScriptDocByGUID("APP1", "FORM1", "", "I1", (int)ScriptType.Indicator).CompileStatus);
                Assert.Equal(CompileStatus.Error, config.ScriptDocHelper.FindScriptDocByGUID("APP1", "FORM1", "", "S1", (int)ScriptType.Sensor).CompileStatus);
            }

            // A second run with the id in lower case must leave I1's DLL untouched: the test
            // expects the id to match without regard to case and the already versioned user not to
            // be compiled again.
            Run("-appid APP1 -userid form1");
            Assert.Equal(i1.LastWriteTimeUtc, new FileInfo(i1.FullName).LastWriteTimeUtc);
        }

        [Theory]
        [InlineData("FORM2")]
        [InlineData("FORM{2}")]
        public void WithoutAUserItStopsAndForAUserWithoutScriptsItOnlyWritesTheVersion(string sUser)
        {
            var sBin = NewUser(sUser);
            // With no -userid the program must write nothing for the user.
            Run("-appid APP1");
            Assert.False(File.Exists(Path.Combine(sBin, ".version")));

            Run("-appid APP1 -userid " + sUser);
            Assert.Equal(1, BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(sBin, ".version")), 0));
        }
    }
}
