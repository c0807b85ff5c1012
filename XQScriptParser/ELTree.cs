/*
 * Holds a parsed script as a root statement plus an optional variable map, and translates both
 * through one translator, with the variables emitted before the statements.
 */
using XQScriptParser.Var;
using XQScriptParser.Node;
using BrideVo.Script;
using BrideVo.Script.Property.Arg;
using BrideVo.Script.Property.Plot;
using BrideVo.Common;

namespace XQScriptParser
{
    public class ELTreeImp : IELTree
    {
        private ScriptType m_Type;
        internal VarMap m_varMapCurrent;
        internal SEStatement m_rootStmt;
        public SEStatement Root { get { return m_rootStmt; } set { m_rootStmt = value; } }

        public ELTreeImp(ScriptType scripttype)
        {
            m_Type = scripttype;            
        }

        public ScriptType ScriptType
        {
            get { return m_Type; }
        }

        /// <summary>
        /// Throws when no root statement was set. When a variable map exists, it is translated
        /// before the root, so its declarations reach the translator ahead of the statement code.
        /// </summary>
        public void Translate(IELTranslator translator)
        {
            if (null == m_rootStmt)
            {
                // 最外层空语句
                throw new ELException("E1053", 0, 0);
            }

            if (null != m_varMapCurrent)
            {
                m_varMapCurrent.NodeTranslate(translator);
            }
            
            m_rootStmt.NodeTranslate(translator, false, 0);
        }

        /// <summary>
        /// Creates the map on the first call and returns the same instance on every later call, so
        /// all callers add to one map.
        /// </summary>
        internal VarMap GetCurrentVarMap()
        {
            if (null != m_varMapCurrent)
            {
                return m_varMapCurrent;
            }
            else
            {
                m_varMapCurrent = new VarMap();
                return m_varMapCurrent;
            }
        }

    }
}
