/*
 * Turns the declared type keyword in the current token into an expression type, ignoring case:
 * double, float and int become Numeric, string becomes String, and bool becomes TrueFalse.
 */
using System;
using BrideVo.Common;

namespace XQScriptParser.Node
{
    class SEDeclType : SENode
    {
        public SEDeclType(ELParserImp Parser) : base(Parser)
        {
            string strCode = TokenText;

            if (strCode.Equals("double", StringComparison.OrdinalIgnoreCase) ||
                strCode.Equals("float", StringComparison.OrdinalIgnoreCase) ||
                strCode.Equals("int", StringComparison.OrdinalIgnoreCase))
            {
                Type = ELType.Numeric;
            }
            else if (strCode.Equals("string", StringComparison.OrdinalIgnoreCase))
            {
                Type = ELType.String;
            }
            else if (strCode.Equals("bool", StringComparison.OrdinalIgnoreCase))
            {
                Type = ELType.TrueFalse;
            }
            else
            {
                // Any other keyword is rejected with E1040, which carries the unrecognised text.
                throw new ELException("E1040", LineNumber, LinePosition, new object[] { strCode });
            }
        }
    }
}
