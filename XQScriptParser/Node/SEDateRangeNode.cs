/*
 * Validates a DateRange call when the node is built. The call needs two numeric date arguments,
 * the first strictly below the second, and may take a third string argument that names a defined
 * constant for the frequency. Named parameters must follow every positional argument, and the
 * positional count decides whether a frequency argument is present. The bounds are kept as raw
 * token text, and the whole argument list stays reachable through getList.
 */
using System;
using System.Linq;
using BrideVo.Common;
using XQScriptParser.Object;

namespace XQScriptParser.Node
{
    class SEDateRangeNode : SENode
    {
        private SENodeList m_List = null;

        public string m_sMin { get; protected set; }
        public string m_sMax { get; protected set; }
        public int nFreqIdx { get; protected set; }

        public SEDateRangeNode(ELParserImp Parser, SENodeList nodelist)
            : base(Parser)
        {
            m_List = nodelist;

            int NamedParamStartIndex = GetNamedParamStartIndex(nodelist);
            // Positional arguments are those before the first named one; with no named parameters,
            // every argument counts.
            int argc = (NamedParamStartIndex != -1 ? NamedParamStartIndex : m_List.Count);

            // The frequency sits at index 2 only when at least three positional arguments exist.
            // For [a, b, x=1] the named start is 2, so argc is 2 and no frequency is checked,
            // while Count is 3 and still passes the 2~3 check below.
            nFreqIdx = argc >= 3 ? 2 : -1;

            String strName = "DateRange";
            int ln = m_List.LineNumber, col = m_List.LinePosition;
            if (m_List.Count < 2 || m_List.Count > 3)
                throw new ELException("E1035", ln, col, new object[] { strName, "2~3" });
            if (!(m_List.Arguments[0] is SENumber))
                throw new ELException("E1037", ln, col, new object[] { strName, 1, ELType.Numeric });
            if (!(m_List.Arguments[1] is SENumber))
                throw new ELException("E1037", ln, col, new object[] { strName, 2, ELType.Numeric });
            if (!UtilityTranslate.IsDate(m_List.Arguments[0].GetELCode()))
                throw new ELException("E1052", ln, col, new object[] { strName, 1, m_List.Arguments[0].GetELCode() });
            if (!UtilityTranslate.IsDate(m_List.Arguments[1].GetELCode()))
                throw new ELException("E1052", ln, col, new object[] { strName, 2, m_List.Arguments[1].GetELCode() });
            m_sMin = m_List.Arguments[0].TokenText;
            m_sMax = m_List.Arguments[1].TokenText;
            // The bounds are compared as integers with >=, so equal bounds are rejected too.
            if (int.Parse(m_sMin) >= int.Parse(m_sMax))
                throw new ELException("E1076", ln, col, new object[] { strName, 2, 1 });
            if (nFreqIdx != -1)
            {
                if (!(m_List[nFreqIdx] is SEString))
                    throw new ELException("E1037", m_List[nFreqIdx].LineNumber, m_List[nFreqIdx].LinePosition, new object[] { NodeName, nFreqIdx + 1, ELType.String });
                if (!ConstantNameParser.IsDefined(m_List[nFreqIdx].TokenText))
                    throw new ELException("E0003", m_List[nFreqIdx].LineNumber, m_List[nFreqIdx].LinePosition, new object[] { m_List[nFreqIdx].TokenText.Trim(new char[] { '\"' }) });
            }
        }

        public SENodeList getList()
        {
            return m_List;
        }

        /// <summary>
        /// Returns the index of the first SENamedParam, or -1 when there is none. [a, b, n=1] gives
        /// 2, while [a, n=1, b] throws E1061 because a positional argument follows a named one.
        /// </summary>
        public int GetNamedParamStartIndex(SENodeList args)
        {
            int nStart = -1;
            bool bFound = false;
            for (int i = 0; i < args.Count; i++)
            {
                if (args[i] is SENamedParam)
                {
                    if (bFound == false)
                    {
                        nStart = i;
                        bFound = true;
                    }
                    continue;
                }
                if (bFound)
                    throw new ELException("E1061", LineNumber, LinePosition);
            }
            return nStart;
        }

    }
}
