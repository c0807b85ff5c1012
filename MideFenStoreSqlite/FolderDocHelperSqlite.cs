/*
 * Maps folder records between FolderDoc objects and rows of the Folder table in the SQLite
 * database chosen by app, user and group. Each method opens its own connection through
 * StoreSqlite.GetSqliteDB, makes one SQLiteHelper call with FolderRow as the row type, and
 * disposes the connection when its using block ends. A folder is identified by three values: its
 * name, its script type stored as an integer, and its parent path. Lookup, update and delete all
 * filter on those three values, while RemoveFolderByType filters on type alone. None of these
 * methods takes a lock.
 */
using BrideVo.Common;
using BrideVo.Script;
using DJLibrary.Log;
using System.Data.SQLite;
using System.Linq;

namespace XQScriptStore
{
    public class FolderDocHelperSqlite : FolderDocHelperBase
    {
        /// <summary>
        /// Reads every row of the Folder table with no filter and converts each row through
        /// ToFolderDoc into a single collection.
        /// </summary>
        public override FolderDocCollection FindAllFolderDoc(string sAppID, string sUserID, string sGroup)
        {
            using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
            {
                var result = SQLiteHelper.Find<FolderRow>(db, StoreSqlite.TABLE_FOLDER);
                return new FolderDocCollection(result.Select(x => x.ToFolderDoc()));
            }
        }

        public override FolderDoc FindFolderDoc(string sAppID, string sUserID, string sGroup, string sName, ScriptType type, string sParentPath)
        {
            using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
            {
                // The filter array holds alternating column names and values. The type is passed
                // as its int value because FolderRow stores ScriptType as an int.
                var result = SQLiteHelper.FindOne<FolderRow>(db,StoreSqlite.TABLE_FOLDER, new object[] { FolderRow.COLUMN__NAME, sName, FolderRow.COLUMN__SCRIPT_TYPESTR, (int)type, FolderRow.COLUMN__PARENT_PATH, sParentPath });
                // If FindOne gives null, ToFolderDoc passes the null through instead of building a
                // FolderDoc.
                return result.ToFolderDoc();
            }
        }

        public override int InsertFolder(string sAppID, string sUserID, string sGroup, FolderDoc folder)
        {
            using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
            {
                return SQLiteHelper.Insert<FolderRow>(db,StoreSqlite.TABLE_FOLDER, new FolderRow(folder));
            }
        }

        public override int UpdateFolder(string sAppID, string sUserID, string sGroup, FolderDoc newFolderDoc, FolderDoc oldFolderDoc)
        {
            using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
            {
                // The new values come from newFolderDoc, but the row to change is found by the old
                // name, type and parent path. A rename or move must therefore pass the folder
                // exactly as it was stored.
                return SQLiteHelper.Update<FolderRow>(db, StoreSqlite.TABLE_FOLDER, new FolderRow(newFolderDoc), new object[] { FolderRow.COLUMN__NAME, oldFolderDoc.Name, FolderRow.COLUMN__SCRIPT_TYPESTR, (int)oldFolderDoc.ScriptType, FolderRow.COLUMN__PARENT_PATH, oldFolderDoc.ParentPath });
            }
        }

        public override int RemoveFolder(string sAppID, string sUserID, string sGroup, FolderDoc folder)
        {
            using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
            {
                return SQLiteHelper.Delete(db, StoreSqlite.TABLE_FOLDER, new object[] { FolderRow.COLUMN__NAME, folder.Name, FolderRow.COLUMN__SCRIPT_TYPESTR, (int)folder.ScriptType, FolderRow.COLUMN__PARENT_PATH, folder.ParentPath });
            }
        }

        public override int RemoveFolderByType(string sAppID, string sUserID, string sGroup, ScriptType nScriptType)
        {
            using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
            {
                // Deletes every folder of one script type under every parent path and returns the
                // count that SQLiteHelper.Delete reports.
                return SQLiteHelper.Delete(db, StoreSqlite.TABLE_FOLDER, new object[] { FolderRow.COLUMN__SCRIPT_TYPESTR, (int)nScriptType });
            }
        }
    }
}
