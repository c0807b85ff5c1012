/*
 * Reads and writes the version record in the Version table, opening one connection per call
 * through StoreSqlite.GetSqliteDB. If FindOne gives a null row, ToVersion turns it into null.
 */
using BrideVo.Common;
using BrideVo.Script;
using DJLibrary.Log;
using System.Data.SQLite;

namespace XQScriptStore
{
    public class VersionDocHelperSqlite : VersionDocHelperBase
    {
        public override VersionDoc FindVersionDoc(string sAppID, string sUserID, string sGroup)
        {
            using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
            {
                return SQLiteHelper.FindOne<VersionRow>(db, StoreSqlite.TABLE_VERSION).ToVersion();
            }
        }

        public override void InsertVersion(string sAppID, string sUserID, string sGroup, VersionDoc version)
        {
            using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
            {
                // The insert count from SQLiteHelper is not passed back, because these methods
                // return nothing.
                SQLiteHelper.Insert<VersionRow>(db, StoreSqlite.TABLE_VERSION, new VersionRow(version));
            }
        }

        public override void UpdateVersion(string sAppID, string sUserID, string sGroup, VersionDoc version)
        {
            using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
            {
                SQLiteHelper.Update<VersionRow>(db, StoreSqlite.TABLE_VERSION, new VersionRow(version));
            }
        }
    }
}
