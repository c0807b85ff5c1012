/*
 * Caches script documents keyed by user id and function name joined with a dot, compared
 * case-insensitively.
 */
using System;
using System.Collections.Generic;

namespace BrideVo.Script
{
    /// <summary>
    /// 解析時查找函數用的對照表（以 "使用者.函數名" 爲鍵）
    /// </summary>
    public class FuncDocMap
    {
        private readonly Dictionary<string, ScriptDoc> m_map = new Dictionary<string, ScriptDoc>(StringComparer.OrdinalIgnoreCase);

        public virtual ScriptDoc GetFuncFromBuf(string strName)
        {
            ScriptDoc fd;
            // Returns null for an unknown name, unlike GetFuncbyFullName, which throws
            // KeyNotFoundException.
            return m_map.TryGetValue(strName, out fd) ? fd : null;
        }

        public virtual ScriptDoc GetFunc(string sFuncName, string sUserID)
        {
            return GetFuncFromBuf(sUserID + "." + sFuncName);
        }

        public virtual ScriptDoc GetFuncbyFullName(string sFullFuncName)
        {
            return m_map[sFullFuncName];
        }

        public virtual void AddFunc(ScriptDoc fnc)
        {
            // Adding the same user and name again replaces the earlier entry; "u1.Avg" and
            // "U1.avg" share one slot.
            m_map[fnc.UserID + "." + fnc.Name] = fnc;
        }

        public virtual bool IsDefined(string strName)
        {
            return m_map.ContainsKey(strName);
        }

        public virtual void DeleteUserFunc()
        {
            m_map.Clear();
        }
    }
}
