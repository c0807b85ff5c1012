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




        public override ScriptDoc FindScriptDocByName(string sAppID, string sUserID, string sGroup, string sScriptName, int nScriptType)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::FindScriptDocByName didn't find sqlitedb");

                    ScriptRow row = null;
                    switch ((ScriptType)nScriptType)
                    {
                        case ScriptType.INDICATOR:
                            row = SQLDBLib.SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, new object[] { ScriptRow.COLUMN__NAME, sScriptName });
                            break;
                        case ScriptType.FUNCTION:
                            row = SQLDBLib.SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, new object[] { ScriptRow.COLUMN__NAME, sScriptName });
                            break;
                        case ScriptType.SENSOR:
                            row = SQLDBLib.SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, new object[] { ScriptRow.COLUMN__NAME, sScriptName });
                            break;
                        case ScriptType.FILTER:
                            row = SQLDBLib.SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_FILTER, new object[] { ScriptRow.COLUMN__NAME, sScriptName });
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
                        case ScriptType.INDICATOR:
                            row = SQLDBLib.SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, new object[] { ScriptRow.COLUMN__ID, sGUID });
                            break;
                        case ScriptType.FUNCTION:
                            row = SQLDBLib.SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, new object[] { ScriptRow.COLUMN__ID, sGUID });
                            break;
                        case ScriptType.SENSOR:
                            row = SQLDBLib.SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, new object[] { ScriptRow.COLUMN__ID, sGUID });
                            break;
                        case ScriptType.FILTER:
                            row = SQLDBLib.SQLiteHelper.FindOne<ScriptRow>(db, StoreSqlite.TABLE_FILTER, new object[] { ScriptRow.COLUMN__ID, sGUID });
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

                    var table = new ScriptTable();
                    switch ((ScriptType)nScriptType)
                    {
                        case ScriptType.INDICATOR:
                            table.AddRange(SQLDBLib.SQLiteHelper.Find<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR));
                            break;
                        case ScriptType.FUNCTION:
                            table.AddRange(SQLDBLib.SQLiteHelper.Find<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION));
                            break;
                        case ScriptType.SENSOR:
                            table.AddRange(SQLDBLib.SQLiteHelper.Find<ScriptRow>(db, StoreSqlite.TABLE_SENSOR));
                            break;
                        case ScriptType.FILTER:
                            table.AddRange(SQLDBLib.SQLiteHelper.Find<ScriptRow>(db, StoreSqlite.TABLE_FILTER));
                            break;
                        default:
                            throw new Exception("Not support script type.");
                    }

                    return new ScriptDocCollection(table.OrderBy(x=>x.Name).Select(x => x.Decrypt(sAppID, sUserID, sGroup, nScriptType)).Where(x => x != null));
                }
            }
        }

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
                        case ScriptType.FUNCTION:
                            return SQLDBLib.SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, row);
                        case ScriptType.INDICATOR:
                            return SQLDBLib.SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, row);
                        case ScriptType.SENSOR:
                            return SQLDBLib.SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, row);
                        case ScriptType.FILTER:
                            return SQLDBLib.SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_FILTER, row);
                        default:
                            throw new Exception("Not support script type.");
                    }
                }
            }
        }

        public override int InsertScript(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts)
        {
            if (scripts.Count <= 0)
                return 0;
            if (scripts.Count == 1)
                return InsertScript(sAppID, sUserID, sGroup, scripts[0]);

            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::FindAllScriptDoc didn't find sqlitedb");

                    using (var tran = db.BeginTransaction())
                    {
                        int num = 0;
                        try
                        {
                            foreach (var script in scripts)
                            {
                                switch ((ScriptType)script.Scripttype)
                                {
                                    case ScriptType.FUNCTION:
                                        num += SQLDBLib.SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, script.Encrypt());
                                        break;
                                    case ScriptType.INDICATOR:
                                        num += SQLDBLib.SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, script.Encrypt());
                                        break;
                                    case ScriptType.SENSOR:
                                        num += SQLDBLib.SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, script.Encrypt());
                                        break;
                                    case ScriptType.FILTER:
                                        num += SQLDBLib.SQLiteHelper.Insert<ScriptRow>(db, StoreSqlite.TABLE_FILTER, script.Encrypt());
                                        break;
                                    default:
                                        throw new Exception("Not support script type.");
                                }
                            }
                        }
                        catch
                        {
                            throw;
                        }
                        finally
                        {
                            tran.Commit();
                        }

                        return num;
                    }
                }
            }
        }

        public override int UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDoc script)
        {
            lock (m_lock)
            {
                ScriptRow row = script.Encrypt();
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::UpdateScript didn't find SQLite DB");

                    switch ((ScriptType)script.Scripttype)
                    {
                        case ScriptType.FUNCTION:
                            return SQLDBLib.SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, row, new object[] { ScriptRow.COLUMN__ID, row.ID });
                        case ScriptType.INDICATOR:
                            return SQLDBLib.SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, row, new object[] { ScriptRow.COLUMN__ID, row.ID });
                        case ScriptType.SENSOR:
                            return SQLDBLib.SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, row, new object[] { ScriptRow.COLUMN__ID, row.ID });
                        case ScriptType.FILTER:
                            return SQLDBLib.SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_FILTER, row, new object[] { ScriptRow.COLUMN__ID, row.ID });
                        default:
                            throw new Exception("Not support script type.");
                    }
                }
            }
        }

        public override int UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts)
        {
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

                    using (var tran = db.BeginTransaction())
                    {
                        int num = 0;
                        foreach (var script in scripts)
                        {
                            switch ((ScriptType)script.Scripttype)
                            {
                                case ScriptType.FUNCTION:
                                    num += SQLDBLib.SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION, script.Encrypt(), new object[] { ScriptRow.COLUMN__ID, script.ID });
                                    break;
                                case ScriptType.INDICATOR:
                                    num += SQLDBLib.SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR, script.Encrypt(), new object[] { ScriptRow.COLUMN__ID, script.ID });
                                    break;
                                case ScriptType.SENSOR:
                                    num += SQLDBLib.SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_SENSOR, script.Encrypt(), new object[] { ScriptRow.COLUMN__ID, script.ID });
                                    break;
                                case ScriptType.FILTER:
                                    num += SQLDBLib.SQLiteHelper.Update<ScriptRow>(db, StoreSqlite.TABLE_FILTER, script.Encrypt(), new object[] { ScriptRow.COLUMN__ID, script.ID });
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
                        case ScriptType.FUNCTION:
                            return SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_FUNCTION, new object[] { ScriptRow.COLUMN__ID, sGUID });
                        case ScriptType.INDICATOR:
                            return SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_INDICATOR, new object[] { ScriptRow.COLUMN__ID, sGUID });
                        case ScriptType.SENSOR:
                            return SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_SENSOR, new object[] { ScriptRow.COLUMN__ID, sGUID });
                        case ScriptType.FILTER:
                            return SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_FILTER, new object[] { ScriptRow.COLUMN__ID, sGUID });
                        default:
                            throw new Exception("Not support script type.");
                    }
                }
            }
        }

        public override int RemoveScriptByGUID(string sAppID, string sUserID, string sGroup, List<string> sGUIDs, int nScriptType)
        {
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
                    using (var tran = db.BeginTransaction())
                    {
                        int num = 0;
                        foreach (var guid in sGUIDs)
                        {
                            switch ((ScriptType)nScriptType)
                            {
                                case ScriptType.FUNCTION:
                                    num += SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_FUNCTION, new object[] { ScriptRow.COLUMN__ID, guid });
                                    break;
                                case ScriptType.INDICATOR:
                                    num += SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_INDICATOR, new object[] { ScriptRow.COLUMN__ID, guid });
                                    break;
                                case ScriptType.SENSOR:
                                    num += SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_SENSOR, new object[] { ScriptRow.COLUMN__ID, guid });
                                    break;
                                case ScriptType.FILTER:
                                    num += SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_FILTER, new object[] { ScriptRow.COLUMN__ID, guid });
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

        public override int RemoveAllScript(string sAppID, string sUserID, string sGroup)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::RemoveAllScript didn't find sqlitedb");
                    return
                        0 +
                        SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_FOLDER) +
                        SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_FUNCTION) +
                        SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_INDICATOR) +
                        SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_SENSOR) +
                        SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_FILTER) +
                        SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_RANK) +
                        SQLDBLib.SQLiteHelper.Delete(db, StoreSqlite.TABLE_VALUEFUNCTION);
                }
            }
        }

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
                        case ScriptType.FUNCTION:
                            SQLDBLib.SQLiteHelper.Truncate(db, StoreSqlite.TABLE_FUNCTION);
                            break;
                        case ScriptType.INDICATOR:
                            SQLDBLib.SQLiteHelper.Truncate(db, StoreSqlite.TABLE_INDICATOR);
                            break;
                        case ScriptType.SENSOR:
                            SQLDBLib.SQLiteHelper.Truncate(db, StoreSqlite.TABLE_SENSOR);
                            break;
                        case ScriptType.FILTER:
                            SQLDBLib.SQLiteHelper.Truncate(db, StoreSqlite.TABLE_FILTER);
                            break;
                        default:
                            throw new Exception("Not support script type.");
                    }
                }
            }

        }


        public override void AlterAddColumn(string sAppID, string sUserID, string sGroup, string sColumn, Type type)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::AlterAddColumn didn't find sqlitedb");

                    SQLDBLib.SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_FUNCTION, sColumn, type);
                    SQLDBLib.SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_INDICATOR, sColumn, type);
                    SQLDBLib.SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_SENSOR, sColumn, type);
                    SQLDBLib.SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_FILTER, sColumn, type);
                    SQLDBLib.SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_RANK, sColumn, type);
                    SQLDBLib.SQLiteHelper.AlterAddColumn(db, StoreSqlite.TABLE_VALUEFUNCTION, sColumn, type);
                }
            }
        }

        public override void AlterColumnType(string sAppID, string sUserID, string sGroup)
        {
            lock (m_lock)
            {
                using (var db = StoreSqlite.GetSqliteDB(sAppID, sUserID, sGroup))
                {
                    if (db == null)
                        throw new Exception("ScriptDocHelperSqlite::RemoveAllScript didn't find sqlitedb");
                    SQLDBLib.SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_FUNCTION);
                    SQLDBLib.SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_INDICATOR);
                    SQLDBLib.SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_SENSOR);
                    SQLDBLib.SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_FILTER);
                    SQLDBLib.SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_RANK);
                    SQLDBLib.SQLiteHelper.AlterColumnType<ScriptRow>(db, StoreSqlite.TABLE_VALUEFUNCTION);
                }
            }
        }

        static object m_lock = new object();
    }

    static class SqliteRowExtension
    {
        public static ScriptRow Encrypt(this ScriptDoc script)
        {
            if (script == null)
                return null;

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

        public static ScriptDoc Decrypt(this ScriptRow row, string appid, string userid, string groupid,int script_type)
        {
            if (row == null)
                return null;

            if (!string.IsNullOrEmpty(groupid))
            {
                appid = string.Empty;
                userid = groupid;
            }

            try
            {
                return new ScriptDoc()
                {
                    AppID = appid,
                    UserID = userid,
                    Scripttype = script_type,

                    ID = row.ID,
                    Name = row.Name,
                    Folder = { Name = row.Folder, ScriptType = (ScriptType)script_type },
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

        public static VersionDoc ToVersion(this VersionRow row)
        {
            if (row == null)
                return null;

            return new VersionDoc()
            {
                Version = row.Version,
            };
        }

        public static FolderDoc ToFolderDoc(this FolderRow row)
        {
            if (row == null)
                return null;

            return new FolderDoc()
            {
                Name = row.Folder,
                ScriptType = (ScriptType)row.ScriptType
            };
        }

    }

}
