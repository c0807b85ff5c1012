/*
 * Represents a named constant as a numeric input node: translation swaps the stored name for its
 * value through ConstantNameParser, while GetELCode returns the source text unchanged.
 */
using System;
using BrideVo.Common;
using XQScriptParser.Object;

namespace XQScriptParser.Node
{
    internal class SEConstant : SENode
    {
        string Constant;

        public SEConstant(ELParserImp Parser, string strConstant)
            : base(Parser)
        {
            Type = ELType.Numeric;
            Constant = strConstant;
            IsInput = true;
        }

        /// <summary>
        /// The base copy constructor handles the shared node state; only the constant text is
        /// copied here.
        /// </summary>
        public SEConstant(SEConstant node)
            : base(node)
        {
            Constant = node.Constant;
        }

        public override SENode Clone()
        {
            return new SEConstant(this);
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            return ConstantNameParser.ParseToValue(Constant);
        }

        public override string GetELCode()
        {
            return Constant;
        }
    }
}
