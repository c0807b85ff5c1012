/*
 * Checks the pairs given to Dict when the node is built, and keeps the list for getList. Each
 * entry must be a two-element bracket list. Keys may be strings, numbers or unary expressions, and
 * values may also be booleans. Every key must share the first key's type, and no key's token text
 * may repeat. An empty list runs no checks and passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrideVo.Common;

namespace XQScriptParser.Node
{
    class SEDictNode : SENode
    {
        private SENodeList m_pairList = null;

        public SEDictNode(ELParserImp Parser, SENodeList nodelist) : base(Parser)
        {
            m_pairList = nodelist;
            List<String> ExistingPair = new List<String>();
            ELType pairType = ELType.None;
            String sFuncName = "inputkind := Dict([Key,Value])", sFPPoint = "[Key,Value]";

            for (int i = 0; i < m_pairList.Count; i++)
            {
                // An entry not written as a bracket list comes back null from the cast and is
                // rejected with E1067.
                SENodeList p = m_pairList.Arguments[i] as SENodeList;

                if (p == null)
                    throw new ELException("E1067", m_pairList.LineNumber, m_pairList.LinePosition, new object[] { sFuncName, sFPPoint, "[...]" });

                int ln = p.LineNumber, col = p.LinePosition;
                if (p.Count != 2)
                    throw new ELException("E1068", ln, col, new object[] { sFuncName, sFPPoint, "2" });

                if (!(p.Arguments[0] is SEString) && !(p.Arguments[0] is SENumber) && !(p.Arguments[0] is SEUnaryExpression))
                    throw new ELException("E1067", ln, col, new object[] { sFuncName, "Key", ELType.String + ", " + ELType.Numeric });

                if (!(p.Arguments[1] is SEString) && !(p.Arguments[1] is SENumber) && !(p.Arguments[1] is SEBoolean) && !(p.Arguments[1] is SEUnaryExpression))
                    throw new ELException("E1067", ln, col, new object[] { sFuncName, "Value", ELType.String + ", " + ELType.Numeric + ", " + ELType.TrueFalse });

                // The first key fixes the type that every later key must match; a string key after
                // a numeric one raises E1065.
                if (i == 0)
                {
                    pairType = p.Arguments[0].Type;
                }
                else if (pairType != p.Arguments[0].Type)
                    throw new ELException("E1065", ln, col, new object[] { sFuncName });

                // Duplicates are found by exact, case-sensitive comparison of token text, so two
                // keys count as distinct whenever their text differs.
                if (ExistingPair.Contains(p.Arguments[0].TokenText))
                    throw new ELException("E1066", ln, col, new object[] { sFuncName });

                ExistingPair.Add(p.Arguments[0].TokenText);
            }
        }

        public SENodeList getList()
        {
            return m_pairList;
        }
    }
}
