/*
 * String literal node. The surrounding double quotes are stripped on creation, and NodeTranslate
 * re-quotes the value for C++ with each backslash doubled, so a value holding one backslash is
 * emitted with two.
 */
using System;

using BrideVo.Common;

namespace XQScriptParser.Node
{
	/// <summary>
	/// Summary description for SEString.
	/// </summary>
	class SEString : SENode
	{
		public  string Value;
		
		public SEString(ELParserImp Parser, string strValue) : base(Parser)
		{
            Type  = ELType.String;
            // Trim removes every leading and trailing double quote, not just one pair.
            Value = strValue.Trim(new char[] { '"'});
		}
        public SEString(SEString node) : base(node)
        {
            Value = node.Value;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            return "\"" + Value.Replace("\\", "\\\\") + "\"";
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            return this;
        }

        /// <summary>
        /// Returns the value without quotes; SetValueFunction records this text as the function
        /// name.
        /// </summary>
        public override string GetELCode()
        {
            return Value;
        }

        public override SENode Clone()
        {
            return new SEString(this);
        }        
    }
}
