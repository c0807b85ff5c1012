/*
 * Stores and reads scripts in the SQLite database for an app, user and group, with each script
 * type in its own table: Indicator, Function, Sensor and Filter. Every public method takes the
 * shared static lock and opens a connection through StoreSqlite.GetSqliteDB. It then picks the
 * table by casting the type number to ScriptType and throws for any type outside those four.
 * Scripts become rows through Encrypt and come back through Decrypt in SqliteRowExtension. Batch
 * methods given two or more items wrap all their statements in one transaction, while single items
 * run without one.
 */
using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Util;
using DJLibrary.Log;
using System;
using System.Collections.Generic;
using System.Linq;

namespace XQScriptStore
{
    public class ScriptDocHelperSqlite : ScriptDocHelperBase
    {
        public ScriptDocHelperSqlite()
        { }




        /// <summary>
        /// The filter is the Name column alone, so the folder path plays no part in the match.
        /// </summary>
        public override ScriptDoc FindScriptDocByName(string sAppID, string sUserID, string sGroup, string sScriptName, int nScriptType)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    // A null connection from GetSqliteDB is raised as an exception rather than
                    // treated as not found.
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::FindScriptDocByName didn't find sqlitedb");

                    ScriptRow row = null;
                    // The int is cast to ScriptType, and each of the four supported types maps to
                    // its own table. Any other value, including one that matches no enum member,
                    // falls to default and throws.
                    switch ((ScriptType)nScriptType)
                    {
                        case ScriptType.Indicator:
                            row = SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, new object[] { ScriptRow.COLUMN__NAME, sScriptName });
                            break;
                        case ScriptType.Function:
                            row = SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, new object[] { ScriptRow.COLUMN__NAME, sScriptName });
                            break;
                        case ScriptType.Sensor:
                            row = SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, new object[] { ScriptRow.COLUMN__NAME, sScriptName });
                            break;
                        case ScriptType.Filter:
                            row = SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_FILTER, new object[] { ScriptRow.COLUMN__NAME, sScriptName });
                            break;
                        default:
                            throw new Exception("Not support script type.");
                    }

                    // A missing row returns null to the caller. Decrypt also returns null when a
                    // stored field fails to decode, so null covers both cases.
                    if (row == null)
                        return null;

                    // The row holds no owner or type, so Decrypt stamps the caller's app, user,
                    // group and type onto the ScriptDoc.
                    return row.Decrypt(sAppID, sUserID, sGroup, nScriptType);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as FindScriptDocByName, but filters on the ID column using the
        /// GUID string.
        /// </summary>
        public override ScriptDoc FindScriptDocByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::FindScriptDocByGUID didn't find sqlitedb");

                    ScriptRow row = null;
                    switch ((ScriptType)nScriptType)
                    {
                        case ScriptType.Indicator:
                            row = SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, new object[] { ScriptRow.COLUMN__ID, sGUID });
                            break;
                        case ScriptType.Function:
                            row = SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, new object[] { ScriptRow.COLUMN__ID, sGUID });
                            break;
                        case ScriptType.Sensor:
                            row = SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, new object[] { ScriptRow.COLUMN__ID, sGUID });
                            break;
                        case ScriptType.Filter:
                            row = SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_FILTER, new object[] { ScriptRow.COLUMN__ID, sGUID });
                            break;
                        default:
                            throw new Exception("Not support script type.");
                    }

                    if (row == null)
                        return null;

                    return row.Decrypt(sAppID, sUserID, sGroup, nScriptType);
                }
            }
        }

        public override ScriptDocCollection FindAllScriptDoc(string sAppID, string sUserID, string sGroup, int nScriptType)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::FindAllScriptDoc didn't find sqlitedb");

                    // Rows are collected into a ScriptTable first so they can be sorted before
                    // decoding.
                    var table = new ScriptTable();
                    switch ((ScriptType)nScriptType)
                    {
                        case ScriptType.Indicator:
                            table.AddRange(SQLiteHelper.Find<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR));
                            break;
                        case ScriptType.Function:
                            table.AddRange(SQLiteHelper.Find<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION));
                            break;
                        case ScriptType.Sensor:
                            table.AddRange(SQLiteHelper.Find<ScriptRow>(db, StoreSqlite.TABLE_SENSOR));
                            break;
                        case ScriptType.Filter:
                            table.AddRange(SQLiteHelper.Find<ScriptRow>(db, StoreSqlite.TABLE_FILTER));
                            break;
                        default:
                            throw new Exception("Not support script type.");
                    }

                    // Rows are ordered by their stored Name before decoding. Rows whose Decrypt
                    // failed come back null and the Where drops them, so the result can be shorter
                    // than the table. Example: rows B, A and C, where C fails to decode, give the
                    // collection A, B.
                    return new ScriptDocCollection(table.OrderBy(x=>x.Name).Select(x => x.Decrypt(sAppID, sUserID, sGroup, nScriptType)).Where(x => x != null));
                }
            }
        }

        /// <summary>
        /// Encodes the script before opening the connection, routes the row by the script's own
        /// Scripttype, and returns the count from SQLiteHelper.Insert.
        /// </summary>
        public override int InsertScript(string sAppID, string sUserID, string sGroup, ScriptDoc script)
        {
            lock (m_lock)
            {
                ScriptRow row = script.Encrypt();
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::FindAllScriptDoc didn't find sqlitedb");
                    switch ((ScriptType)script.Scripttype)
                    {
                        case ScriptType.Function:
                            return SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, row);
                        case ScriptType.Indicator:
                            return SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, row);
                        case ScriptType.Sensor:
                            return SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, row);
                        case ScriptType.Filter:
                            return SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_FILTER, row);
                        default:
                            throw new Exception("Not support script type.");
                    }
                }
            }
        }

        public override int InsertScript(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts)
        {
            // An empty collection does nothing and returns 0. A single script goes through the
            // single-item overload, which runs without a transaction.
            if (scripts.Count <= 0)
                return 0;
            if (scripts.Count == 1)
                return InsertScript(sAppID, sUserID, sGroup, scripts[0]);

            // The lock is taken only after those shortcuts, so the delegating call above acquires
            // the lock for itself.
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::FindAllScriptDoc didn't find sqlitedb");

                    // All inserts in the batch share one transaction on this connection. Each
                    // script is routed by its own type, so one batch may mix types.
                    using (var tran = db.BeginTransaction())
                    {
                        int num = 0;
                        try
                        {
                            foreach (var script in scripts)
                            {
                                switch ((ScriptType)script.Scripttype)
                                {
                                    case ScriptType.Function:
                                        // Each script is encoded just before its own insert,
                                        // inside the transaction.
                                        num += SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, script.Encrypt());
                                        break;
                                    case ScriptType.Indicator:
                                        num += SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, script.Encrypt());
                                        break;
                                    case ScriptType.Sensor:
                                        num += SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, script.Encrypt());
                                        break;
                                    case ScriptType.Filter:
                                        num += SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_FILTER, script.Encrypt());
                                        break;
                                    default:
                                        throw new Exception("Not support script type.");
                                }
                            }
                            // Commit runs only after every script has been inserted. If any insert
                            // or the default case throws, the using block disposes the transaction
                            // uncommitted, and the earlier inserts in the batch are rolled back.
                            tran.Commit();
                        }
                        catch
                        {
                            throw;
                        }

                        // Returns the sum of the per-row counts from SQLiteHelper.Insert.
                        return num;
                    }
                }
            }
        }

        /// <summary>
        /// Overwrites the row whose ID column equals the script's ID, in the table for the script's
        /// current type. A script whose type number has changed is therefore looked for in the new
        /// type's table.
        /// </summary>
        public override int UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDoc script)
        {
            lock (m_lock)
            {
                // Encrypt copies ID unchanged, so row.ID below is the same key as script.ID.
                ScriptRow row = script.Encrypt();
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::UpdateScript didn't find SQLite DB");

                    switch ((ScriptType)script.Scripttype)
                    {
                        case ScriptType.Function:
                            return SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, row, new object[] { ScriptRow.COLUMN__ID, row.ID });
                        case ScriptType.Indicator:
                            return SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, row, new object[] { ScriptRow.COLUMN__ID, row.ID });
                        case ScriptType.Sensor:
                            return SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, row, new object[] { ScriptRow.COLUMN__ID, row.ID });
                        case ScriptType.Filter:
                            return SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_FILTER, row, new object[] { ScriptRow.COLUMN__ID, row.ID });
                        default:
                            throw new Exception("Not support script type.");
                    }
                }
            }
        }

        public override int UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts)
        {
            // Uses the same shortcuts as the batch insert: 0 for an empty collection and the
            // single overload for exactly one script.
            if (scripts.Count <= 0)
                return 0;
            if (scripts.Count == 1)
                return UpdateScript(sAppID, sUserID, sGroup, scripts[0]);

            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::UpdateScript didn't find SQLite DB");

                    // One transaction covers the whole batch. Each script is routed by its own
                    // type and matched by script.ID.
                    using (var tran = db.BeginTransaction())
                    {
                        int num = 0;
                        foreach (var script in scripts)
                        {
                            switch ((ScriptType)script.Scripttype)
                            {
                                case ScriptType.Function:
                                    num += SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, script.Encrypt(), new object[] { ScriptRow.COLUMN__ID, script.ID });
                                    break;
                                case ScriptType.Indicator:
                                    num += SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, script.Encrypt(), new object[] { ScriptRow.COLUMN__ID, script.ID });
                                    break;
                                case ScriptType.Sensor:
                                    num += SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, script.Encrypt(), new object[] { ScriptRow.COLUMN__ID, script.ID });
                                    break;
                                case ScriptType.Filter:
                                    num += SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_FILTER, script.Encrypt(), new object[] { ScriptRow.COLUMN__ID, script.ID });
                                    break;
                                default:
                                    throw new Exception("Not support script type.");
                            }
                        }
                        // Reached only if every update ran. An exception skips Commit, and the
                        // transaction is disposed uncommitted.
                        tran.Commit();
                        return num;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the rows whose ID column equals the GUID from the table for the given type, and
        /// returns the count that Delete reports.
        /// </summary>
        public override int RemoveScriptByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::RemoveScript didn't find sqlitedb");

                    switch ((ScriptType)nScriptType)
                    {
                        case ScriptType.Function:
                            return SQLiteHelper.Delete(db, StoreSqlite.TABLE_FUNCTION, new object[] { ScriptRow.COLUMN__ID, sGUID });
                        case ScriptType.Indicator:
                            return SQLiteHelper.Delete(db, StoreSqlite.TABLE_INDICATOR, new object[] { ScriptRow.COLUMN__ID, sGUID });
                        case ScriptType.Sensor:
                            return SQLiteHelper.Delete(db, StoreSqlite.TABLE_SENSOR, new object[] { ScriptRow.COLUMN__ID, sGUID });
                        case ScriptType.Filter:
                            return SQLiteHelper.Delete(db, StoreSqlite.TABLE_FILTER, new object[] { ScriptRow.COLUMN__ID, sGUID });
                        default:
                            throw new Exception("Not support script type.");
                    }
                }
            }
        }

        public override int RemoveScriptByGUID(string sAppID, string sUserID, string sGroup, List<string> sGUIDs, int nScriptType)
        {
            // An empty list returns 0 and a single GUID uses the single overload. Unlike the
            // insert and update batches, one type number applies to every GUID here.
            if (sGUIDs.Count <= 0)
                return 0;
            if (sGUIDs.Count == 1)
                return RemoveScriptByGUID(sAppID, sUserID, sGroup, sGUIDs[0], nScriptType);

            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::RemoveScript didn't find sqlitedb");
                    // All deletes share one transaction, and an unsupported type throws before
                    // Commit, so nothing in the batch is committed.
                    using (var tran = db.BeginTransaction())
                    {
                        int num = 0;
                        foreach (var guid in sGUIDs)
                        {
                            switch ((ScriptType)nScriptType)
                            {
                                case ScriptType.Function:
                                    num += SQLiteHelper.Delete(db, StoreSqlite.TABLE_FUNCTION, new object[] { ScriptRow.COLUMN__ID, guid });
                                    break;
                                case ScriptType.Indicator:
                                    num += SQLiteHelper.Delete(db, StoreSqlite.TABLE_INDICATOR, new object[] { ScriptRow.COLUMN__ID, guid });
                                    break;
                                case ScriptType.Sensor:
                                    num += SQLiteHelper.Delete(db, StoreSqlite.TABLE_SENSOR, new object[] { ScriptRow.COLUMN__ID, guid });
                                    break;
                                case ScriptType.Filter:
                                    num += SQLiteHelper.Delete(db, StoreSqlite.TABLE_FILTER, new object[] { ScriptRow.COLUMN__ID, guid });
                                    break;
                                default:
                                    throw new Exception("Not support script type.");
                            }
                        }
                        tran.Commit();
                        return num;
                    }
                }
            }
        }

        /// <summary>
        /// Empties the Folder, Function, Indicator, Sensor, Filter, Rank and ValueFunction tables
        /// and leaves the Version table alone. The seven deletes run one after another without a
        /// transaction.
        /// </summary>
        public override int RemoveAllScript(string sAppID, string sUserID, string sGroup)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::RemoveAllScript didn't find sqlitedb");
                    // Each Delete is called with no filter, so every row is removed. The result is
                    // the sum of the seven counts: for example, 3 folders and 5 functions with the
                    // other tables empty give 8.
                    return
                        0 +
                        SQLiteHelper.Delete(db, StoreSqlite.TABLE_FOLDER) +
                        SQLiteHelper.Delete(db, StoreSqlite.TABLE_FUNCTION) +
                        SQLiteHelper.Delete(db, StoreSqlite.TABLE_INDICATOR) +
                        SQLiteHelper.Delete(db, StoreSqlite.TABLE_SENSOR) +
                        SQLiteHelper.Delete(db, StoreSqlite.TABLE_FILTER) +
                        SQLiteHelper.Delete(db, StoreSqlite.TABLE_RANK) +
                        SQLiteHelper.Delete(db, StoreSqlite.TABLE_VALUEFUNCTION);
                }
            }
        }

        /// <summary>
        /// Empties one of the four type tables through SQLiteHelper.Truncate and returns nothing.
        /// Rank and ValueFunction cannot be chosen here, and any other type throws.
        /// </summary>
        public override void TruncateTable(string sAppID, string sUserID, string sGroup, ScriptType type)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::TruncateTable didn't find sqlitedb");
                    switch (type)
                    {
                        case ScriptType.Function:
                            SQLiteHelper.Truncate(db, StoreSqlite.TABLE_FUNCTION);
                            break;
                        case ScriptType.Indicator:
                            SQLiteHelper.Truncate(db, StoreSqlite.TABLE_INDICATOR);
                            break;
                        case ScriptType.Sensor:
                            SQLiteHelper.Truncate(db, StoreSqlite.TABLE_SENSOR);
                            break;
                        case ScriptType.Filter:
                            SQLiteHelper.Truncate(db, StoreSqlite.TABLE_FILTER);
                            break;
                        default:
                            throw new Exception("Not support script type.");
                    }
                }
            }

        }


        /// <summary>
        /// Adds the same column, with the given .NET type, to the Function, Indicator, Sensor,
        /// Filter, Rank and ValueFunction tables in that order. Folder and Version are not touched.
        /// If one call throws, the tables earlier in the list keep the new column.
        /// </summary>
        public override void AlterAddColumn(string sAppID, string sUserID, string sGroup, string sColumn, Type type)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::AlterAddColumn didn't find sqlitedb");

                    SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_FUNCTION, sColumn, type);
                    SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_INDICATOR, sColumn, type);
                    SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_SENSOR, sColumn, type);
                    SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_FILTER, sColumn, type);
                    SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_RANK, sColumn, type);
                    SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_VALUEFUNCTION, sColumn, type);
                }
            }
        }

        /// <summary>
        /// Runs SQLiteHelper.AlterColumnType with ScriptRow as the row type on the same six tables,
        /// so Rank and ValueFunction are treated as having ScriptRow's columns.
        /// </summary>
        public override void AlterColumnType(string sAppID, string sUserID, string sGroup)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::RemoveAllScript didn't find sqlitedb");
                    SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION);
                    SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR);
                    SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_SENSOR);
                    SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_FILTER);
                    SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_RANK);
                    SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_VALUEFUNCTION);
                }
            }
        }

        /// <summary>
        /// Static, so one lock serializes every ScriptDocHelperSqlite instance across every
        /// database they open. The folder and version helpers shown here do not take it.
        /// </summary>
        static object m_lock = new object();
    }

    /// <summary>
    /// Converts between ScriptDoc and ScriptRow, and between the version and folder rows and their
    /// documents.
    /// </summary>
    static class SqliteRowExtension
    {
        /// <summary>
        /// Builds a ScriptRow for storage from a ScriptDoc, and null in gives null out. Extra,
        /// Identify, ParamList, PlotList, StatusMask, XS and DueDate go through
        /// Utils.EncryptMessageWithUTF8. Name, Description, CompileMsg, the times and the two
        /// function lists are stored as given.
        /// </summary>
        public static ScriptRow Encrypt(this ScriptDoc script)
        {
            if (script == null)
                return null;

            // CPPCode and HCode are always written as empty strings, whatever the ScriptDoc holds.
            // The folder is flattened to its FullPath string, and ParamList, PlotList and Extra
            // are turned into strings with ToString before encoding.
            return new ScriptRow()
            {
                CompileMsg = script.CompileMsg,
                CompileStatus = (int)script.CompileStatus,
                CPPCode = string.Empty,
                CreateTime = script.CreateTime,
                Description = script.Description,
                ExecType = (int)script.ExecType,
                Extra = Utils.EncryptMessageWithUTF8(script.Extra.ToString()),
                Folder = script.Folder.FullPath,
                HCode = string.Empty,
                ID = script.ID,
                Identify = Utils.EncryptMessageWithUTF8(script.Identify),
                LastCompileOKTime = script.LastCompileOKTime,
                LastCompileTime = script.LastCompileTime,
                Name = script.Name,
                ParamList = Utils.EncryptMessageWithUTF8(script.ParamList.ToString()),
                PlotList = Utils.EncryptMessageWithUTF8(script.PlotList.ToString()),
                PresetFunctionList = script.PresetFunctionList.ToString(),
                RetType = (int)script.RetType,
                StatusMask = Utils.EncryptMessageWithUTF8(script.StatusMask),
                UpdateTime = script.UpdateTime,
                UserFunctionList = script.UserFunctionList.ToString(),
                XS = Utils.EncryptMessageWithUTF8(script.XS),
                DueDate = Utils.EncryptMessageWithUTF8(script.DueDate),
            };
        }

        /// <summary>
        /// Rebuilds a ScriptDoc from a row for the given owner and type, and null in gives null
        /// out. Any exception raised while decoding, casting or deserializing is logged and becomes
        /// a null result, which FindAllScriptDoc then filters out.
        /// </summary>
        public static ScriptDoc Decrypt(this ScriptRow row, string appid, string userid, string groupid,int script_type)
        {
            if (row == null)
                return null;

            // A non-empty group takes over ownership: AppID becomes empty and UserID becomes the
            // group id. Example: app X, user U and group G give AppID empty and UserID G, while an
            // empty group keeps X and U.
            if (!string.IsNullOrEmpty(groupid))
            {
                appid = string.Empty;
                userid = groupid;
            }

            try
            {
                // The nested Folder initializer sets members of the Folder object the new
                // ScriptDoc already holds rather than assigning a new one. The path is split at
                // the last '/': "/A/B" gives Name "B" and ParentPath "/A", and "/A" gives "A" with
                // an empty parent. A string with no '/' becomes the whole Name, because Math.Max
                // turns the -1 index into an empty parent. ParamList, PlotList and Extra are
                // decoded and then read from XML, while the function lists are parsed from plain
                // text.
                return new ScriptDoc()
                {
                    AppID = appid,
                    UserID = userid,
                    Scripttype = script_type,

                    ID = row.ID,
                    Name = row.Name,
                    // Folder 欄存的是 FullPath：拆回上層路徑與名稱
                    Folder =
                    {
                        Name = row.Folder?.Substring(row.Folder.LastIndexOf('/') + 1),
                        ParentPath = row.Folder?.Substring(0, Math.Max(row.Folder.LastIndexOf('/'), 0)),
                        ScriptType = (ScriptType)script_type
                    },
                    StatusMask = Utils.DecryptMessageWithUTF8(row.StatusMask),
                    CompileStatus = (CompileStatus)row.CompileStatus,
                    CompileMsg = row.CompileMsg,
                    CreateTime = row.CreateTime,
                    UpdateTime = row.UpdateTime,
                    LastCompileTime = row.LastCompileTime,
                    LastCompileOKTime = row.LastCompileOKTime,
                    XS = Utils.DecryptMessageWithUTF8(row.XS),
                    ExecType = (ELExecType)row.ExecType,
                    RetType = (ELType)row.RetType,
                    Description = row.Description,
                    CPPCode = row.CPPCode,
                    HCode = row.HCode,
                    ParamList = BrideVo.Xml.XmlHelper.Deserialize<BrideVo.Script.Property.Arg.Arg>(Utils.DecryptMessageWithUTF8(row.ParamList)), //arg
                    PresetFunctionList = BrideVo.Script.PresetFunctionCollection.Parse(row.PresetFunctionList),
                    UserFunctionList = BrideVo.Script.UserFuncCollection.Parse(row.UserFunctionList),
                    PlotList = BrideVo.Xml.XmlHelper.Deserialize<BrideVo.Script.Property.Plot.Plots>(Utils.DecryptMessageWithUTF8(row.PlotList)), //plots
                    Extra = BrideVo.Xml.XmlHelper.Deserialize<BrideVo.Script.Property.Extra.Extra>(Utils.DecryptMessageWithUTF8(row.Extra)),//extra
                    Identify = Utils.DecryptMessageWithUTF8(row.Identify),
                    DueDate = Utils.DecryptMessageWithUTF8(row.DueDate),
                };
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                return null;
            }
        }

        /// <summary>
        /// Copies the single version number, and a null row gives null.
        /// </summary>
        public static VersionDoc ToVersion(this VersionRow row)
        {
            if (row == null)
                return null;

            return new VersionDoc()
            {
                Version = row.Version,
            };
        }

        /// <summary>
        /// In this table the Folder column holds the folder's own name, not a full path as in
        /// ScriptRow. The stored int is cast back to ScriptType.
        /// </summary>
        public static FolderDoc ToFolderDoc(this FolderRow row)
        {
            if (row == null)
                return null;

            return new FolderDoc()
            {
                Name = row.Folder,
                ScriptType = (ScriptType)row.ScriptType,
                ParentPath = row.ParentPath
            };
        }

    }

}
