/*
 * Emits a block that runs at most once until eval-init resets it. Each instance gets a numbered
 * BoolSimpleVar member that is set false in eval-init, tested before the block and set true at the
 * block's end. An optional TrueFalse condition is also tested.
 */
using System;

using BrideVo.Common;

namespace XQScriptParser.Node
{
    class SEOnceStatement : SEStatement
    {
        private SENode m_nodeCondition;
        private SEStatement m_stmt;

        /// <summary>
        /// Counter that numbers the OnceVar_ members; it is static, so all instances draw from the
        /// same value.
        /// </summary>
        private static int m_nCount;

        public SEOnceStatement(ELParserImp Parser, SENode nodeCondition, SEStatement stmt)
            : base(Parser)
        {
            m_nodeCondition = nodeCondition;
            if (m_nodeCondition != null && m_nodeCondition.Type != ELType.TrueFalse)
                throw new ELException("E1025", m_nodeCondition.LineNumber, m_nodeCondition.LinePosition);

            m_stmt = stmt;

            // Each construction resets the counter to -1, so the first translation after the last
            // once statement is built produces OnceVar_0.
            m_nCount = -1;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string tap = string.Empty;
            for (int i = 0; i < nTab; i++)
            {
                tap += "\t";
            }

            int nCount = ++m_nCount; // the body's once statements advance m_nCount
            string strHVar = "BoolSimpleVar OnceVar_" + m_nCount.ToString() + ";";
            string strConstructor = "OnceVar_" + m_nCount.ToString() + ".SetScriptBase(this);";
            string strEvalInit = "OnceVar_" + m_nCount.ToString() + ".Set(0, false);";

            translator.AddHMemberStatement(strHVar);
            translator.AddCPPConstructorStatement(strConstructor);
            translator.AddCPPEvalInitStatement(strEvalInit);


            string strOnce = null;
            // With a condition, the block runs only when the flag is still false and the condition
            // holds.
            if (m_nodeCondition != null)
                strOnce = "if (!OnceVar_" + m_nCount.ToString() + "[0]&&(" + m_nodeCondition.NodeTranslate(translator, bBreak, nTab) + "))";
            else
                strOnce = "if (!OnceVar_" + m_nCount.ToString() + "[0])";
                

            translator.AddCPPEvalBarStatement(tap + strOnce);
            translator.AddCPPEvalBarStatement(tap + "{");

            m_stmt.NodeTranslate(translator, bBreak, nTab + 1);

            // The closing assignment targets this statement's own flag through nCount, e.g.
            // OnceVar_0 even when the body created OnceVar_1.
            translator.AddCPPEvalBarStatement(tap + "\tOnceVar_" + nCount.ToString() + "[0]=true;");
            translator.AddCPPEvalBarStatement(tap + "}");
            return null;
        }        
    }
}
