/*
 * Checks a NumRange(min, max, step) argument list and stores the three values as their script
 * text. min and max may be a number or a unary expression; step must be a plain number. The values
 * are then parsed with the invariant culture. Any min above max, or any step larger than max minus
 * min, is rejected. getList returns the original list.
 */
using System;
using System.Globalization;
using BrideVo.Common;


namespace XQScriptParser.Node
{
    class SENumRangeNode : SENode
    {
        private SENodeList m_List;

        public String m_sMin { get; protected set; }
        public String m_sMax { get; protected set; }
        public String m_sStep { get; protected set; }

        public SENumRangeNode(ELParserImp Parser, SENodeList nodelist)
            : base(Parser)
        {
            m_List = nodelist;
            string identifier = "NumRange";
            string param = "(min,max,step)";

            int lineNumber = m_List.LineNumber;
            int linePosition = m_List.LinePosition;
            if (m_List.Count != 3)
            {
                throw new ELException("E1069", lineNumber, linePosition, identifier, param);
            }

            // A unary expression is accepted for min and max, which lets a negative value such as
            // -5 through; step has no such case.
            if (!(m_List.Arguments[0] is SENumber) && !(m_List.Arguments[0] is SEUnaryExpression))
                throw new ELException("E1037", lineNumber, linePosition, identifier, 1, ELType.Numeric);

            if (!(m_List.Arguments[1] is SENumber) && !(m_List.Arguments[1] is SEUnaryExpression))
                throw new ELException("E1037", lineNumber, linePosition, identifier, 2, ELType.Numeric);

            if (!(m_List.Arguments[2] is SENumber))
                throw new ELException("E1037", lineNumber, linePosition, identifier, 3, ELType.Numeric);

            m_sMin = m_List.Arguments[0].GetELCode();
            m_sMax = m_List.Arguments[1].GetELCode();
            m_sStep = m_List.Arguments[2].GetELCode();

            // Example: min 10, max 5 throws E1076.
            if (double.Parse(m_sMin, CultureInfo.InvariantCulture) > double.Parse(m_sMax, CultureInfo.InvariantCulture))
                throw new ELException("E1076", lineNumber, linePosition, identifier, 2, 1);

            // Example: min 1, max 10 gives a span of 9, so step 10 throws E1074 while step 9
            // passes; a step equal to the span is allowed.
            if (double.Parse(m_sStep, CultureInfo.InvariantCulture) > (double.Parse(m_sMax, CultureInfo.InvariantCulture) - double.Parse(m_sMin, CultureInfo.InvariantCulture)))
                throw new ELException("E1074", lineNumber, linePosition, identifier, 3, m_sMin, m_sMax);
        }

        public SENodeList getList()
        {
            return m_List;
        }
    }
}
