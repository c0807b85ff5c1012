/*
 * Stores and loads script documents in SQL Server through stored procedures, using a connection
 * string and timeout taken from GlobalConfig. A script's data sits in three result sets keyed by
 * its GUID: the main row, its compile status, and its referenced function list. Both lookups read
 * all three in that order, while insert sends everything in one call and the single-script update
 * writes all three. Lookups return null unless every query yields exactly one row. Any failure is
 * rethrown as a new Exception whose message starts with "Sql exception : ". Bulk, truncate, schema
 * and list operations throw.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using DJLibrary.Utility;
using DJLibrary.DB;
using BrideVo.Common;
using BrideVo.Script;

namespace XQScriptStore
{
    public class ScriptDocHelperSql : ScriptDocHelperBase
    {
        /// <summary>
        /// Built once per instance from GlobalConfig.SqlConnectionInfo when the object is created,
        /// so later config changes do not reach an existing helper; every stored-procedure call
        /// below uses it.
        /// </summary>
        private string m_strDB = string.Format("server={0};database={1};uid={2};pwd={3}", GlobalConfig.SqlConnectionInfo.Server,
            GlobalConfig.SqlConnectionInfo.DbName, GlobalConfig.SqlConnectionInfo.UserID, GlobalConfig.SqlConnectionInfo.Password);
        /// <summary>
        /// Command timeout passed with every call, captured at construction like the connection
        /// string.
        /// </summary>
        private int m_nSqlTimeout = GlobalConfig.SqlConnectionInfo.Timeout;

        public ScriptDocHelperSql()
        {

        }

        ~ScriptDocHelperSql()
        {
            Dispose();
        }

        /// <summary>
        /// The class holds only a string and an int, so all cleanup is the base class's.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
        }

        public override ScriptDoc FindScriptDocByName(string sAppID, string sUserID, string sGroup, string sScriptName, int nScriptType)
        {
            // a preset group's scripts are stored under the group's ID, with no app
            if (!string.IsNullOrEmpty(sGroup))
            {
                // The remapped values are also what the returned doc reports as AppID and UserID,
                // not the caller's originals.
                sAppID = string.Empty;
                sUserID = sGroup;
            }

            try
            {
                ScriptDoc doc = new ScriptDoc();

                // Arguments are positional and must follow the procedure's parameter order. The
                // row's columns are read by index: ID, folder path, status mask, compile status,
                // update time, XS, exec type, return type.
                DataSet ds = SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_FindScriptByName",
                    sAppID, sUserID, sScriptName, nScriptType);
                // Anything other than one result table counts as an error; the exception is caught
                // below and rethrown with the prefix.
                if (ds.Tables.Count != 1)
                {
                    throw new Exception("");
                }
                DataTable dt = ds.Tables[0];
                // Zero rows (not found) and more than one row (duplicate name) both yield null
                // rather than an error.
                if (dt.Rows.Count != 1)
                {
                    return null;
                }
                DataRow dr = dt.Rows[0];
                doc.AppID = sAppID;
                doc.UserID = sUserID;
                doc.Name = sScriptName;
                // Name lookup takes the type from the argument, not from the row.
                doc.Scripttype = nScriptType;
                doc.ID = DBConvert.ToString(dr[0]);
                doc.Folder = ToFolderDoc(DBConvert.ToString(dr[1]), nScriptType);
                // The mask is stored as an integer but kept on the doc as its decimal string, e.g.
                // 5 becomes "5".
                doc.StatusMask = DBConvert.ToInt(dr[2]).ToString();
                // Provisional value; the compile-status query below overwrites it.
                doc.CompileStatus = (CompileStatus)DBConvert.ToInt(dr[3]);
                doc.UpdateTime = DBConvert.ToDateTime(dr[4]);
                doc.XS = DBConvert.ToString(dr[5]);
                doc.ExecType = (ELExecType)DBConvert.ToInt(dr[6]);
                doc.RetType = (ELType)DBConvert.ToInt(dr[7]);


                // The second and third queries are keyed only by the GUID read from the first row;
                // app and user play no further part.
                ds = SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_FindScriptCompileStatus_ByGUID", doc.ID);
                if (ds.Tables.Count != 1)
                {
                    throw new Exception("");
                }
                dt = ds.Tables[0];
                if (dt.Rows.Count != 1)
                {
                    // A script with a main row but no compile-status row, or more than one, is
                    // reported as not found.
                    return null;
                }
                dr = dt.Rows[0];
                doc.CompileStatus = (CompileStatus)DBConvert.ToInt(dr[0]);
                doc.CompileMsg = DBConvert.ToString(dr[1]);
                doc.LastCompileTime = DBConvert.ToDateTime(dr[2]);
                doc.LastCompileOKTime = DBConvert.ToDateTime(dr[3]);
                // Malformed plot XML makes this throw, and it surfaces through the catch as a Sql
                // exception.
                doc.PlotList = BrideVo.Xml.XmlHelper.Deserialize<BrideVo.Script.Property.Plot.Plots>(DBConvert.ToString(dr[4]));


                ds = SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_FindScriptRefFunctionList_ByGUID", doc.ID);
                if (ds.Tables.Count != 1)
                {
                    throw new Exception("");
                }
                dt = ds.Tables[0];
                if (dt.Rows.Count != 1)
                {
                    return null;
                }
                dr = dt.Rows[0];
                // Columns are parameter XML, preset function list, user function list and extra
                // XML, each turned back into its object form. These are the strings UpdateScript
                // writes through Spj_XS_UpdateRefFunctionList.
                doc.ParamList = BrideVo.Xml.XmlHelper.Deserialize<BrideVo.Script.Property.Arg.Arg>(DBConvert.ToString(dr[0]));
                doc.PresetFunctionList = PresetFunctionCollection.Parse(DBConvert.ToString(dr[1]));
                doc.UserFunctionList = UserFuncCollection.Parse(DBConvert.ToString(dr[2]));
                doc.Extra = BrideVo.Xml.XmlHelper.Deserialize<BrideVo.Script.Property.Extra.Extra>(DBConvert.ToString(dr[3]));

                return doc;
            }
            catch (Exception ex)
            {
                // Every failure, including a wrong table count and parse errors, becomes a plain
                // Exception carrying only the original message text; the original exception object
                // is not attached.
                throw new Exception(string.Format("Sql exception : {0}", ex.Message));
            }
        }

        /// <summary>
        /// Same three-step read as FindScriptDocByName, but the main query takes only the GUID.
        /// </summary>
        public override ScriptDoc FindScriptDocByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType)
        {
            if (!string.IsNullOrEmpty(sGroup))
            {
                // sAppID and sUserID never reach any query here; after the group remap they only
                // fill the doc's AppID and UserID.
                sAppID = string.Empty;
                sUserID = sGroup;
            }

            try
            {
                ScriptDoc doc = new ScriptDoc();

                DataSet ds = SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_FindScriptByGUID", sGUID);
                if (ds.Tables.Count != 1)
                {
                    throw new Exception("");
                }
                DataTable dt = ds.Tables[0];
                if (dt.Rows.Count != 1)
                {
                    return null;
                }
                DataRow dr = dt.Rows[0];
                doc.AppID = sAppID;
                doc.UserID = sUserID;
                doc.ID = sGUID;
                // Column order is shifted by one compared with the name lookup: name and type come
                // first, then folder, mask, compile status, update time, XS, exec type and return
                // type.
                doc.Name = DBConvert.ToString(dr[0]);
                doc.Scripttype = DBConvert.ToInt(dr[1]);
                // The type comes from the row, so the folder gets the stored type.
                doc.Folder = ToFolderDoc(DBConvert.ToString(dr[2]), doc.Scripttype);
                doc.StatusMask = DBConvert.ToInt(dr[3]).ToString();
                // Provisional, like in the name lookup; the compile-status query replaces it.
                doc.CompileStatus = (CompileStatus)DBConvert.ToInt(dr[4]);
                doc.UpdateTime = DBConvert.ToDateTime(dr[5]);
                doc.XS = DBConvert.ToString(dr[6]);
                doc.ExecType = (ELExecType)DBConvert.ToInt(dr[7]);
                doc.RetType = (ELType)DBConvert.ToInt(dr[8]);

                // Same GUID-keyed queries as the name lookup, called with the caller's GUID
                // directly.
                ds = SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_FindScriptCompileStatus_ByGUID", sGUID);
                if (ds.Tables.Count != 1)
                {
                    throw new Exception("");
                }
                dt = ds.Tables[0];
                if (dt.Rows.Count != 1)
                {
                    return null;
                }
                dr = dt.Rows[0];
                doc.CompileStatus = (CompileStatus)DBConvert.ToInt(dr[0]);
                doc.CompileMsg = DBConvert.ToString(dr[1]);
                doc.LastCompileTime = DBConvert.ToDateTime(dr[2]);
                doc.LastCompileOKTime = DBConvert.ToDateTime(dr[3]);
                doc.PlotList = BrideVo.Xml.XmlHelper.Deserialize<BrideVo.Script.Property.Plot.Plots>(DBConvert.ToString(dr[4]));


                ds = SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_FindScriptRefFunctionList_ByGUID", sGUID);
                if (ds.Tables.Count != 1)
                {
                    throw new Exception("");
                }
                dt = ds.Tables[0];
                if (dt.Rows.Count != 1)
                {
                    return null;
                }
                dr = dt.Rows[0];
                doc.ParamList = BrideVo.Xml.XmlHelper.Deserialize<BrideVo.Script.Property.Arg.Arg>(DBConvert.ToString(dr[0]));
                doc.PresetFunctionList = PresetFunctionCollection.Parse(DBConvert.ToString(dr[1]));
                doc.UserFunctionList = UserFuncCollection.Parse(DBConvert.ToString(dr[2]));
                doc.Extra = BrideVo.Xml.XmlHelper.Deserialize<BrideVo.Script.Property.Extra.Extra>(DBConvert.ToString(dr[3]));

                return doc;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Sql exception : {0}", ex.Message));
            }

        }



        public override ScriptDocCollection FindAllScriptDoc(string sAppID, string sUserID, string sGroup, int nScriptType)
        {
            throw new Exception("ScriptDocHelperSql::FindAllScriptDoc is not impelmented");
        }

        /// <summary>
        /// Single-script insert: all fields go into one procedure call, unlike UpdateScript's
        /// three.
        /// </summary>
        public override int InsertScript(string sAppID, string sUserID, string sGroup, ScriptDoc script)
        {
            try
            { 
                // sGroup is not applied here, so sAppID and sUserID are sent as given. Folder,
                // ParamList, PresetFunctionList, UserFunctionList, PlotList and Extra must be
                // non-null, or the dereference throws and is rethrown as a Sql exception.
                // StatusMask and the compile fields are not sent.
                SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_AddScript",
                    sAppID, 
                    sUserID, 
                    script.ID, 
                    script.Scripttype, 
                    script.Name, 
                    script.Folder.FullPath, 
                    script.XS,
                    (int)script.ExecType,
                    (int)script.RetType,
                    script.Description,
                    script.ParamList.ToString(), 
                    script.PresetFunctionList.ToString(), 
                    script.UserFunctionList.ToString(), 
                    script.PlotList.ToString(), 
                    script.Extra.ToString());
                // Returns 1 whenever the call does not throw; the result set is discarded, so
                // affected rows are not reported.
                return 1;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Sql exception : {0}", ex.Message));
            }
        }


        public override int UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDoc script)
        {

            try
            {
                // Main row first, with StatusMask sent back in its string form. Values are
                // positional and must match the procedure's parameter order.
                SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_UpdateScript",
                    sAppID,
                    sUserID,  
                    script.ID, 
                    script.Scripttype, 
                    script.Name, 
                    script.Folder.FullPath, 
                    script.StatusMask, 
                    script.XS,
                    (int)script.ExecType,
                    (int)script.RetType,
                    script.Description);

                // Compile status is written in a separate call keyed by script.ID, matching the
                // second lookup query.
                SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_UpdateCompileStatus",
                    script.ID, 
                    (int)script.CompileStatus, 
                    script.CompileMsg, 
                    script.LastCompileTime, 
                    script.LastCompileOKTime,
                    script.PlotList.ToString());

                // Function lists and extra data go in a third call. The three calls share no
                // transaction in this code, so if a later one throws, the earlier ones have
                // already been applied.
                SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_UpdateRefFunctionList",
                    script.ID, 
                    script.ParamList.ToString(), 
                    script.PresetFunctionList.ToString(), 
                    script.UserFunctionList.ToString(), 
                    script.Extra.ToString());
                // 1 is returned however many rows the procedures touched.
                return 1;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Sql exception : {0}", ex.Message));
            }
        }


        public override int RemoveScriptByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType)
        {
            try
            {
                // Only the GUID reaches the procedure; app, user, group and type are ignored here.
                SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_DelScript", sGUID);
                // Returns 1 even when no script had that GUID.
                return 1;
            }

            catch (Exception ex)
            {
                throw new Exception(string.Format("Sql exception : {0}", ex.Message));
            }
        }

        public override int RemoveAllScript(string sAppID, string sUserID, string sGroup)
        {
            throw new Exception("ScriptDocHelperSql::RemoveAllScript is not impelmented");
        }

        public override void TruncateTable(string sAppID, string sUserID, string sGroup, ScriptType type)
        {
            throw new Exception("ScriptDocHelperSql::TruncateTable is not impelmented");
        }

        /// <summary>
        /// This and the remaining overloads throw whatever NotSupported builds from the method
        /// name.
        /// </summary>
        public override int InsertScript(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts)
        {
            throw NotSupported("InsertScript");
        }

        public override int UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts)
        {
            throw NotSupported("UpdateScript");
        }

        public override int RemoveScriptByGUID(string sAppID, string sUserID, string sGroup, List<string> sGUIDs, int nScriptType)
        {
            throw NotSupported("RemoveScriptByGUID");
        }

        public override void AlterAddColumn(string sAppID, string sUserID, string sGroup, string sColumn, Type type)
        {
            throw NotSupported("AlterAddColumn");
        }

        public override void AlterColumnType(string sAppID, string sUserID, string sGroup)
        {
            throw NotSupported("AlterColumnType");
        }

        // Folder 欄存的是 FullPath：拆回上層路徑與名稱
        private static FolderDoc ToFolderDoc(string sFolder, int nScriptType)
        {
            // Example "a/b/c": LastIndexOf gives 3, so Name is "c" and ParentPath is "a/b". With
            // no slash, LastIndexOf is -1, so Name is the whole string and Math.Max keeps
            // ParentPath at "". "/c" gives Name "c" and ParentPath "".
            return new FolderDoc()
            {
                Name = sFolder.Substring(sFolder.LastIndexOf('/') + 1),
                ParentPath = sFolder.Substring(0, Math.Max(sFolder.LastIndexOf('/'), 0)),
                ScriptType = (ScriptType)nScriptType
            };
        }

    }
}
