/*
 * Creates the SQLite versions of the script, folder and version helpers, with a new instance on
 * each call.
 */
using BrideVo.Script;

namespace XQScriptStore
{
    /// <summary>
    /// 建立存儲引擎所用的 SQLite 存取物件
    /// </summary>
    public static class HelperFactory
    {
        /// <summary>
        /// The app, user and group arguments do not affect which helper is created.
        /// </summary>
        public static IScriptDocHelper CreateScriptDocHelper(string sAppID, string sUserID, string sGroup)
        {
            return new ScriptDocHelperSqlite();
        }

        public static IFolderDocHelper CreateFolderDocHelper(string sAppID, string sUserID, string sGroup)
        {
            return new FolderDocHelperSqlite();
        }

        public static IVersionDocHelper CreateVersionDocHelper(string sAppID, string sUserID, string sGroup)
        {
            return new VersionDocHelperSqlite();
        }
    }
}
