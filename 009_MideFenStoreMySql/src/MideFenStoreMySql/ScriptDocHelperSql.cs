using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

using DJLibrary.Utility;
using DJLibrary.DB;
using BrideVo.Common;

namespace XQScriptStore
{
    public class ScriptDocHelperSql : IScriptDocHelper
    {
        private static string m_strDB = "server=db01.example;database=XSUser;uid=sa;pwd=<password>";
        private static int m_nSqlTimeout = 120;

        public ScriptDocHelperSql()
        {

        }

        ~ScriptDocHelperSql()
        {
            Dispose();
        }

        public void Dispose()
        {

        }

        public override ScriptDoc FindScriptDocByName(string sAppID, string sUserID, string sGroup, string sScriptName, int nScriptType)
        {
            try
            {
                ScriptDoc doc = new ScriptDoc();

                DataSet ds = SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_FindScriptByName",
                    sAppID, sUserID, sScriptName, nScriptType);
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
                doc.Name = sScriptName;
                doc.ID = DBConvert.ToString(dr[0]);
                doc.Folder = DBConvert.ToString(dr[1]);
                doc.StatusMask = DBConvert.ToString(dr[2]);
                doc.CompileStatus = (CompileStatus)DBConvert.ToInt(dr[3]);
                doc.UpdateTime = DBConvert.ToDateTime(dr[4]);
                doc.XS = DBConvert.ToString(dr[5]);
                doc.ExecType = (ELExecType)DBConvert.ToInt(dr[6]);
                doc.RetType = (ELType)DBConvert.ToInt(dr[7]);


                ds = SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_FindScriptCompileStatus_ByGUID", doc.ID);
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
                doc.PlotList = DBConvert.ToString(dr[4]);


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
                doc.ParamList = DBConvert.ToString(dr[0]);
                doc.PresetFunctionList = DBConvert.ToString(dr[1]);
                doc.UserFunctionList = DBConvert.ToString(dr[2]);
                doc.Extra = DBConvert.ToString(dr[3]);

                return doc;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Sql exception : {0}", ex.Message));
            }
        }

        public override ScriptDoc FindScriptDocByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType)
        {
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
                doc.ID = sGUID;
                doc.Name = DBConvert.ToString(dr[0]);
                doc.Scripttype = DBConvert.ToInt(dr[1]);
                doc.Folder = DBConvert.ToString(dr[2]);
                doc.StatusMask = DBConvert.ToInt(dr[3]).ToString();
                doc.CompileStatus = (CompileStatus)DBConvert.ToInt(dr[4]);
                doc.UpdateTime = DBConvert.ToDateTime(dr[5]);
                doc.XS = DBConvert.ToString(dr[6]);
                doc.ExecType = (ELExecType)DBConvert.ToInt(dr[7]);
                doc.RetType = (ELType)DBConvert.ToInt(dr[8]);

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
                doc.PlotList = DBConvert.ToString(dr[4]);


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
                doc.ParamList = DBConvert.ToString(dr[0]);
                doc.PresetFunctionList = DBConvert.ToString(dr[1]);
                doc.UserFunctionList = DBConvert.ToString(dr[2]);
                doc.Extra = DBConvert.ToString(dr[3]);

                return doc;
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Sql exception : {0}", ex.Message));
            }

        }



        public override List<ScriptDoc> FindAllScriptDoc(string sAppID, string sUserID, string sGroup, int nScriptType)
        {
            throw new Exception("ScriptDocHelperSql::FindAllScriptDoc is not impelmented");
        }

        public override void InsertScript(string sAppID, string sUserID, string sGroup, ScriptDoc script)
        {
            try
            { 
                SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_AddScript",
                    sAppID, 
                    sUserID, 
                    script.ID, 
                    script.Scripttype, 
                    script.Name, 
                    script.Folder, 
                    script.XS,
                    script.ExecType,
                    script.RetType,
                    script.Description,
                    script._ParamListStr, 
                    script.PresetFunctionList, 
                    script.UserFunctionList, 
                    script._PlotListStr, 
                    script.Extra);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Sql exception : {0}", ex.Message));
            }
        }


        public override void UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDoc script)
        {

            try
            {
                SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_UpdateScript",
                    sAppID,
                    sUserID,  
                    script.ID, 
                    script.Scripttype, 
                    script.Name, 
                    script.Folder, 
                    script.StatusMask, 
                    script.XS,
                    script.ExecType,
                    script.RetType,
                    script.Description);

                SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_UpdateCompileStatus",
                    script.ID, 
                    script.CompileStatus, 
                    script.CompileMsg, 
                    script.LastCompileTime, 
                    script.LastCompileOKTime,
                    script._PlotListStr);

                SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_UpdateRefFunctionList",
                    script.ID, 
                    script._ParamListStr, 
                    script.PresetFunctionList, 
                    script.UserFunctionList, 
                    script.Extra);
            }
            catch (Exception ex)
            {
                throw new Exception(string.Format("Sql exception : {0}", ex.Message));
            }
        }


        public override void RemoveScript(string sAppID, string sUserID, string sGroup, ScriptDoc script)
        {
            try
            {
                SqlHelper.ExecuteDataset(m_strDB, m_nSqlTimeout, "Spj_XS_DelScript", script.ID);
            }

            catch (Exception ex)
            {
                throw new Exception(string.Format("Sql exception : {0}", ex.Message));
            }
        }

        public override void RemoveAllScript(string sAppID, string sUserID, string sGroup)
        {
            throw new Exception("ScriptDocHelperSql::RemoveAllScript is not impelmented");
        }

        public override void TruncateTable(string sAppID, string sUserID, string sGroup, ScriptType type)
        {
            throw new Exception("ScriptDocHelperSql::TruncateTable is not impelmented");
        }

    }
}
