/*
 * Caches function ScriptDocs under keys of the form UserID.Name, compared case-insensitively.
 * GetFunc falls back to the store, first for the current user and then for each preset ID, and it
 * caches whatever it finds. DeleteUserFunc evicts every entry that does not belong to a preset
 * user.
 */
using System;
using System.Collections.Generic;
using BrideVo.Common;
using BrideVo.Script;
using System.Linq;

namespace XQScriptStore
{
    public class FuncDocMapImp : FuncDocMap
    {
        private Dictionary<string, ScriptDoc> m_map;
        private GlobalConfig m_config;

        public FuncDocMapImp(GlobalConfig config)
        {
            m_config = config;
            m_map = new Dictionary<string, ScriptDoc>(StringComparer.CurrentCultureIgnoreCase);
        }

        public void InitPresetFuncMap(IEnumerable<ScriptDoc> listSysFunc)
        {
            AddFunc(listSysFunc);
        }

        /// <summary>
        /// strName must be the full UserID.Name key. A missing key returns null with no store
        /// lookup.
        /// </summary>
        public override ScriptDoc GetFuncFromBuf(string strName)
        {
            ScriptDoc fd;
            if (m_map.TryGetValue(strName, out fd))
            {
                return fd;
            }
            else
            {
                return null;
            }
        }

        public override ScriptDoc GetFunc(string sFuncName, string sUserID)
        {
            ScriptDoc fd;

            // The key match is culture-insensitive to case, and the UserID check repeats that test
            // with ordinal, case-insensitive rules.
            if (m_map.TryGetValue(sUserID + "." + sFuncName, out fd))
            {
                if (fd.UserID.Equals(sUserID, StringComparison.OrdinalIgnoreCase))
                {
                    return fd;
                }
            }

            if (m_config.Preset.GetUserLevel(sUserID) == GlobalConfig.USERLEVEL.User)
            {
                // This lookup uses the config's AppID and UserID, not sUserID.
                fd = m_config.ScriptDocHelper.FindScriptDocByName(m_config.AppID, m_config.UserID, string.Empty, sFuncName, (int)ScriptType.Function);
            }

            if (fd == null)
            {
                // Preset IDs are tried in GetIDList order, and the first hit in either the map or
                // the store wins.
                foreach (string sTmpUserID in m_config.Preset.GetIDList)
                {
                    if (m_map.TryGetValue(sTmpUserID + "." + sFuncName, out fd))
                    {
                        break;
                    }
                    else
                    {
                        fd = m_config.ScriptDocHelper.FindScriptDocByName(string.Empty, string.Empty, sTmpUserID, sFuncName, (int)ScriptType.Function);
                        if (fd != null)
                        {
                            break;
                        }
                    }
                }
            }

            if (fd != null)
            {
                AddFunc(fd);
            }

            return fd;
        }

        /// <summary>
        /// Unlike GetFuncFromBuf, this throws KeyNotFoundException when the key is missing.
        /// </summary>
        public override ScriptDoc GetFuncbyFullName(string sFullFuncName)
        {
            return m_map[sFullFuncName];
        }

        public override void AddFunc(ScriptDoc fnc)
        {
            string sFullName = string.Format("{0}.{1}", fnc.UserID, fnc.Name);

            // An existing entry with the same key, compared ignoring case, is replaced.
            m_map[sFullName] = fnc;
        }

        public void AddFunc(IEnumerable<ScriptDoc> listFnc)
        {
            foreach (ScriptDoc fnc in listFnc.Where(o => ((ScriptType)o.Scripttype).Is(ScriptType.Function)))
            {
                AddFunc(fnc);
            }
        }

        public override bool IsDefined(string strName)
        {
            ScriptDoc fd;

            return m_map.TryGetValue(strName, out fd);
        }

        public override void DeleteUserFunc()
        {
            // Keys are collected first because removing entries while enumerating m_map would
            // throw.
            Dictionary<string, ScriptDoc> tmp = new Dictionary<string, ScriptDoc>();

            foreach (string key in m_map.Keys)
            {
                if (!m_config.Preset.IsPreset(m_map[key].UserID))
                {
                    tmp.Add(key, m_map[key]);
                }
            }

            foreach (string key in tmp.Keys)
            {
                m_map.Remove(key);
            }
        }
    }
}
