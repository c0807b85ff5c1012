/*
 * Entry point that reads the app and user IDs from the command line and opens the compile dialog
 * only when needed. It returns at once if either ID is missing. It also returns if the .version
 * file exists for that pair and holds the current GlobalConfig.ScriptVersion. The path uses
 * uppercased IDs, which matches the path CompileUserScript builds from UserInfo.
 */
using System;
using System.IO;
using System.Windows.Forms;

using BrideVo.Common;

namespace ElteLioForm
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            string strAppID = null;
            string strUserID = null;

            string[] cmds = Environment.GetCommandLineArgs();

            for (int i = 1; i < cmds.Length; ++i) // 0 is exe file, the 1~ are the args.
            {
                // A flag is used only when a value follows it. For example, "-AppID A -userid"
                // sets the app ID to A, leaves the user ID null and ends the program.
                if (string.Compare(cmds[i], "-appid", StringComparison.OrdinalIgnoreCase) == 0 && i + 1 < cmds.Length)
                {
                    strAppID = cmds[++i];
                }
                else if (string.Compare(cmds[i], "-userid", StringComparison.OrdinalIgnoreCase) == 0 && i + 1 < cmds.Length)
                {
                    strUserID = cmds[++i];
                }
            }

            if (String.IsNullOrEmpty(strAppID) || String.IsNullOrEmpty(strUserID))
            {
                return;
            }

            string strScriptVersionFilePath = string.Format(@"{0}\XS\\Bin\\User\\{1}\\{2}\\.version", GlobalConfig.StartingDirectory, strAppID.ToUpper(), strUserID.ToUpper());
            if (File.Exists(strScriptVersionFilePath))
            {
                using (BinaryReader reader = new BinaryReader(File.Open(strScriptVersionFilePath, FileMode.Open)))
                {
                    // A matching version means a previous complete run already compiled these
                    // scripts.
                    if (reader.ReadInt32() == GlobalConfig.ScriptVersion)
                    {
                        return;
                    }
                }
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ElteLioForm(new UserInfo(strAppID, strUserID)));
        }
    }
}
