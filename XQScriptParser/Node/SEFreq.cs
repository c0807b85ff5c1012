/*
 * Holds frequency text as a numeric node and translates it verbatim, returning the stored string
 * with no lookup or check.
 */
using System;
using BrideVo.Common;

namespace XQScriptParser.Node
{
    internal class SEFreq : SENode
    {
        private string m_strFreq;

        public SEFreq(ELParserImp Parser, string strFreq)
            : base(Parser)
        {
            Type = ELType.Numeric;
            m_strFreq = strFreq;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            return m_strFreq;
        }
    }
}
