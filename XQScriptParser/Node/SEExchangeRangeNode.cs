/*
 * Holds an exchange-range call that takes an optional string argument naming an exchange. The
 * quotes are stripped when the node is built, and getExchId returns the name in upper case.
 */
using System;
using BrideVo.Common;

namespace XQScriptParser.Node
{
    class SEExchangeRangeNode : SENode
    {
        private SENodeList m_List = null;

        public string sExch = "";

        public SEExchangeRangeNode(ELParserImp Parser, SENodeList nodelist)
            : base(Parser)
        {
            m_List = nodelist;

            string strName = "ExchabgeRange";
            int ln = m_List.LineNumber;
            int col = m_List.LinePosition;
            if (m_List.Arguments.Count != 0)
            {
                if (!(m_List.Arguments[0] is SEString))
                    throw new ELException("E1037", ln, col, new object[] { strName, 1, ELType.String });
                // Drops the first and last characters of the literal. An empty literal of two
                // quote characters leaves an empty name, and with no arguments sExch stays empty.
                sExch = m_List.Arguments[0].TokenText.Substring(1, m_List.Arguments[0].TokenText.Length - 2);
            }
        }

        public string getExchId()
        {
            return sExch.ToUpper();
        }

        public SENodeList getList()
        {
            return m_List;
        }
    }
}
