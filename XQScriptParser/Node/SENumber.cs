/*
 * Numeric literal node. It parses its text with the invariant culture and writes the value back
 * the same way, so the decimal point is always '.'; it counts as input and ignores bar offsets.
 */
using System;
using System.Globalization;

using BrideVo.Common;

namespace XQScriptParser.Node
{
	/// <summary>
	/// Summary description for SENumber.
	/// </summary>
	class SENumber : SENode
	{
		public      double       Value { get; protected set; }

        /// <summary>
        /// Adds 0.5 and truncates: 2.5 gives 3 and 2.4 gives 2, but -2.6 gives -2 because the cast
        /// truncates toward zero.
        /// </summary>
        public      int GetValRoundOff { get { return (int)(Value + 0.5); }}


		public SENumber(ELParserImp Parser, string strValue) : base(Parser)
		{
            Type = ELType.Numeric;
            Value = double.Parse(strValue, CultureInfo.InvariantCulture);
            // Literals are treated as input values.
            IsInput = true;
		}
        public SENumber(SENumber node) : base(node)
        {
            Value = node.Value;
        }

        public override SENode Clone()
        {
            return new SENumber(this);
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            return this;
        }

        public override string GetELCode()
        {
            return Value.ToString(CultureInfo.InvariantCulture);
        }
    }
}
