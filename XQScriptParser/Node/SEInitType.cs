/*
 * Holds init-type text that can appear in source but cannot be translated: GetELCode echoes it,
 * and NodeTranslate always throws E1040.
 */
using BrideVo.Common;

namespace XQScriptParser.Node
{
    internal class SEInitType : SENode
    {
        private string m_strInitType;

        private int nLine;
        private int nPos;

        public SEInitType(ELParserImp Parser, string strInitType)
            : base(Parser)
        {
            m_strInitType = strInitType;
            // The position is taken from the parser at construction, so the later error points to
            // where the text was parsed.
            nLine = Parser.m_parser.LineNumber;
            nPos = Parser.m_parser.LinePosition;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            throw new ELException("E1040", nLine, nPos, m_strInitType);
        }

        public override string GetELCode()
        {
            return m_strInitType;
        }
    }
}
