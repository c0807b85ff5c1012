/*
 * Opens the script SQLite database for a user or a group, creating the file if needed, makes sure
 * every table exists, and upgrades older stored schemas and data to GlobalConfig.SqliteVersion.
 * GetSqliteDB builds the path, opens the connection, then calls createDatabase and CheckDbVersion
 * in that order. If either fails, the connection is disposed and the exception is rethrown, so
 * callers get either an open, current connection or an exception. CheckDbVersion reads the first
 * version row and inserts it, returns early, or runs cumulative schema steps and a row-by-row
 * rewrite, all inside one transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Data.SQLite;
using BrideVo.Script;
using BrideVo.Common;
using BrideVo.Util;


namespace XQScriptStore
{
    /// <summary>
    /// Implement for sqlite database
    /// </summary>
    public partial class StoreSqlite
    {
        /// <summary>
        /// A non-empty group name overrides both IDs: the app ID is cleared and the group name
        /// takes the user slot, which picks the system path. For example, app "A" and user "U" with
        /// no group give {start}\XS\Data\A\U\A_U_Script.sqlite, while group "G" gives
        /// {start}\System\XSSystem\Bin\G\G_Script.sqlite. An empty app ID with no group also takes
        /// the system path.
        /// </summary>
        public static SQLiteConnection GetSqliteDB(string strAppID, string strUserID, string strGroupName)
        {
            string strAIDName = strAppID;
            string strUIDName = strUserID;
            if (!string.IsNullOrEmpty(strGroupName))
            {
                strAIDName = string.Empty;
                strUIDName = strGroupName;
            }

            // 取得檔案路徑
            string strDataBasePath = null;
            if (string.IsNullOrEmpty(strAIDName))
                strDataBasePath = string.Format(@"{0}\System\XSSystem\Bin\{1}\{1}_Script.sqlite", GlobalConfig.StartingDirectory, strUIDName);
            else
                strDataBasePath = string.Format(@"{0}\XS\Data\{1}\{2}\{1}_{2}_Script.sqlite", GlobalConfig.StartingDirectory, strAIDName, strUIDName);

            if (string.IsNullOrEmpty(strDataBasePath))
                return null;

            if (File.Exists(strDataBasePath))
            {
                // Clears attributes such as read-only on an existing file so the connection can
                // write to it.
                File.SetAttributes(strDataBasePath, FileAttributes.Normal);   // 先將屬性設為 normal
            }
            else
            {
                // For a new file the path goes through Utils.CheckFilePath first, and SQLite then
                // creates the file when the connection opens.
                Utils.CheckFilePath(strDataBasePath);
            }

            // The data source string is built here directly, and no password is applied.
            var db = new SQLiteConnection(string.Format("DATA SOURCE={0}", strDataBasePath));
            db.Open();

            // 建立缺少的資料表（新檔，或 RemoveAllScript 之後），再檢查版本
            try
            {
                // Tables must exist before the version check, because the upgrade steps ALTER and
                // rebuild them. On a new file the version table is still empty at this point, so
                // the current version gets inserted.
                createDatabase(db);
                CheckDbVersion(db, strAppID, strUserID);
            }
            catch
            {
                // Releases the file before rethrowing, because the caller never receives this
                // connection.
                db.Dispose();
                throw;
            }


            // The caller owns the returned open connection and must dispose it.
            return db;
        }


        /// <summary>
        /// Upgrade the database to the current version
        /// </summary>
        /// <param name="db">DB connection</param>
        /// <param name="appid">App ID</param>
        /// <param name="userid">User ID</param>
        private static void CheckDbVersion(SQLiteConnection db, string appid, string userid)
        {
            // Every upgrade step runs in this one transaction. When anything throws, the
            // transaction is disposed without Commit, so the stored version stays old and the
            // upgrade runs again on the next open.
            using (var trans = db.BeginTransaction())
            {
                // 檢查
                VersionRow oldVersion = SQLiteHelper.FindOne<VersionRow>(db, TABLE_VERSION);
                // insert version
                if (oldVersion == null)
                {
                    // A missing version row means the tables were just built from the current row
                    // types, so the database is stamped with the current version and no upgrade
                    // runs.
                    oldVersion = new VersionRow();
                    oldVersion.Version = GlobalConfig.SqliteVersion;
                    SQLiteHelper.Insert(db, TABLE_VERSION, oldVersion);
                }
                // version is the same
                else if (oldVersion.Version == GlobalConfig.SqliteVersion)
                {
                    // Leaves without Commit, which is harmless because nothing has been written on
                    // this path.
                    return;
                }
                // update version
                else
                {
                    // Only versions 1 to 5 can be upgraded. Any other stored version throws, the
                    // transaction rolls back, and GetSqliteDB disposes the connection.
                    if (oldVersion.Version < 1 || oldVersion.Version > 5)
                    {
                        throw new Exception("Fail in version transfer.");
                    }

                    // 每一步都做到目前版本：1,2 → 3 → 4 → 5 → 6
                    // 增加 identify
                    if (oldVersion.Version == 1 || oldVersion.Version == 2)
                    {
                        // add identify
                        SQLiteHelper.AlterAddColumn(db, TABLE_FUNCTION, "Identify", typeof(string));
                        SQLiteHelper.AlterAddColumn(db, TABLE_INDICATOR, "Identify", typeof(string));
                        SQLiteHelper.AlterAddColumn(db, TABLE_SENSOR, "Identify", typeof(string));
                        SQLiteHelper.AlterAddColumn(db, TABLE_FILTER, "Identify", typeof(string));
                    }
                    // 3: schema unchanged, only data transfer
                    // 增加 due date
                    if (oldVersion.Version <= 4)
                    {
                        // add due date
                        SQLiteHelper.AlterAddColumn(db, TABLE_FUNCTION, "DueDate", typeof(string));
                        // Steps are cumulative by threshold: version 1 or 2 runs all three schema
                        // blocks, 3 or 4 runs the last two, and 5 runs only the folder block.
                        SQLiteHelper.AlterAddColumn(db, TABLE_INDICATOR, "DueDate", typeof(string));
                        SQLiteHelper.AlterAddColumn(db, TABLE_SENSOR, "DueDate", typeof(string));
                        SQLiteHelper.AlterAddColumn(db, TABLE_FILTER, "DueDate", typeof(string));

                        // alter DateTime to text
                        SQLiteHelper.AlterColumnType<ScriptRow>(db, TABLE_FUNCTION);
                        // AlterColumnType rebuilds each table as temp_ with the current ScriptRow
                        // column types, copies rows by ScriptRow's member names, drops the old
                        // table and renames the copy. DueDate is added just above so the copy's
                        // SELECT finds it. The rebuilt table is created with an empty key, so it
                        // has no PRIMARY KEY(ID).
                        SQLiteHelper.AlterColumnType<ScriptRow>(db, TABLE_INDICATOR);
                        SQLiteHelper.AlterColumnType<ScriptRow>(db, TABLE_SENSOR);
                        SQLiteHelper.AlterColumnType<ScriptRow>(db, TABLE_FILTER);
                    }
                    if (oldVersion.Version <= 5)
                    {
                        // add parent path
                        SQLiteHelper.AlterAddColumn(db, TABLE_FOLDER, "ParentPath", typeof(string));

                        // alter DateTime to text
                        SQLiteHelper.AlterColumnType<FolderRow>(db, TABLE_FOLDER);
                    }

                    // transfer data
                    {
                        // Only these four script tables are rewritten; the rank and value-function
                        // tables are left as they are.
                        foreach (string table in new string[] { TABLE_FUNCTION, TABLE_INDICATOR, TABLE_SENSOR, TABLE_FILTER })
                        {
                            int nCount = 0;
                            List<ScriptRow> scripts = SQLiteHelper.Find<ScriptRow>(db, table);
                            foreach (var script in scripts)
                            {
                                // The per-row rewrite depends on the stored version. Version 1
                                // encrypts each text column from plain text. Version 2 does the
                                // same but decrypts XS first. Version 3 decrypts and re-encrypts
                                // all six. Version 4 touches only DueDate. Version 5 keeps the
                                // values as read but still writes each row back.
                                if (oldVersion.Version == 1)
                                {
                                    script.StatusMask = Utils.EncryptMessageWithUTF8(script.StatusMask);  // + 加密
                                    script.XS = Utils.EncryptMessageWithUTF8(script.XS);
                                    script.ParamList = Utils.EncryptMessageWithUTF8(script.ParamList);
                                    script.PlotList = Utils.EncryptMessageWithUTF8(script.PlotList);
                                    script.Extra = Utils.EncryptMessageWithUTF8(script.Extra);
                                    script.Identify = Utils.EncryptMessageWithUTF8(script.Identify);
                                }
                                else if (oldVersion.Version == 2)
                                {
                                    // StatusMask 未加密
                                    script.StatusMask = Utils.EncryptMessageWithUTF8(script.StatusMask);  // + 加密

                                    // 所有 UTF8 Base64 欄位舊有預設是加密字串，需要重新加密
                                    script.ParamList = Utils.EncryptMessageWithUTF8(script.ParamList);
                                    script.PlotList = Utils.EncryptMessageWithUTF8(script.PlotList);
                                    script.Extra = Utils.EncryptMessageWithUTF8(script.Extra);
                                    script.Identify = Utils.EncryptMessageWithUTF8(script.Identify);

                                    // XS 是未加密檔。
                                    script.XS = Utils.EncryptMessageWithUTF8(Utils.DecryptMessage(script.XS));
                                }
                                else if (oldVersion.Version == 3)
                                {
                                    // 重讀 script ， ParamList 被使用者儲存過了
                                    script.StatusMask = Utils.EncryptMessageWithUTF8(Utils.DecryptMessage(script.StatusMask));
                                    script.ParamList = Utils.EncryptMessageWithUTF8(Utils.DecryptMessage(script.ParamList));

                                    script.PlotList = Utils.EncryptMessageWithUTF8(Utils.DecryptMessage(script.PlotList));
                                    script.Extra = Utils.EncryptMessageWithUTF8(Utils.DecryptMessage(script.Extra));
                                    script.Identify = Utils.EncryptMessageWithUTF8(Utils.DecryptMessage(script.Identify));
                                    script.XS = Utils.EncryptMessageWithUTF8(Utils.DecryptMessage(script.XS));
                                }
                                else if (oldVersion.Version == 4)
                                {
                                    script.DueDate = Utils.EncryptMessageWithUTF8(Utils.DecryptMessage(script.DueDate));
                                }

                                // Update sets only the non-null properties, matched by ID, and
                                // returns the number of affected rows, so each script should add
                                // exactly 1.
                                nCount += SQLiteHelper.Update<ScriptRow>(db, table, script, "ID", script.ID);
                            }

                            // Any script whose update hit no row makes the totals differ. The
                            // exception then rolls back the whole upgrade.
                            if (nCount != scripts.Count())
                            {
                                throw new InvalidDataException(
                                    string.Format("轉換腳本時發生錯誤。共 {0} 個腳本，轉換成功 {1} 個。", scripts.Count, nCount));
                            }
                        }

                        // folder
                        foreach (var folder in SQLiteHelper.Find<FolderRow>(db, TABLE_FOLDER))
                        {
                            // 轉換母路徑
                            if (oldVersion.Version == 5)
                            {
                                if (folder.ParentPath == "")
                                    folder.ParentPath = Utils.EncryptMessageWithUTF8(Utils.DecryptMessage(folder.ParentPath));
                            }

                            // Folders are matched by their Folder value, and the update count is
                            // not checked here, unlike scripts.
                            SQLiteHelper.Update<FolderRow>(db, TABLE_FOLDER, folder, "Folder", folder.Folder);
                        }
                    }

                    // change version
                    oldVersion.Version = GlobalConfig.SqliteVersion;
                    // Without queries Update adds no WHERE clause, so every row in the version
                    // table gets the new version.
                    SQLiteHelper.Update<VersionRow>(db, TABLE_VERSION, oldVersion);
                }

                // Reached only after inserting a version row or finishing an upgrade.
                trans.Commit();
            }
        }

        /// <summary>
        /// Create database of sqlite
        /// </summary>
        /// <param name="conn"></param>
        internal static void createDatabase(SQLiteConnection conn)
        {
            // transaction
            using (var trans = conn.BeginTransaction())
            {
                // CREATE TABLE IF NOT EXISTS leaves existing tables untouched, so this can run on
                // every open. All six script tables share the ScriptRow columns, keyed by ID.
                SQLiteHelper.CreateTable<ScriptRow>(conn, TABLE_FUNCTION, "ID");
                SQLiteHelper.CreateTable<ScriptRow>(conn, TABLE_INDICATOR, "ID");
                SQLiteHelper.CreateTable<ScriptRow>(conn, TABLE_SENSOR, "ID");
                SQLiteHelper.CreateTable<ScriptRow>(conn, TABLE_FILTER, "ID");
                SQLiteHelper.CreateTable<ScriptRow>(conn, TABLE_RANK, "ID");
                SQLiteHelper.CreateTable<ScriptRow>(conn, TABLE_VALUEFUNCTION, "ID");
                // The folder and version tables get an empty key, so they have no primary key
                // constraint.
                SQLiteHelper.CreateTable<FolderRow>(conn, TABLE_FOLDER, "");
                SQLiteHelper.CreateTable<VersionRow>(conn, TABLE_VERSION, "");

                // All eight CREATE statements commit together.
                trans.Commit();
            }
        }
    }
}
