/*
 * Builds the node for a RetMsg assignment. The assignment is allowed only when the script type
 * number is 3 and the assigned value is string-typed; otherwise E1030 or E1040 is thrown. It
 * translates to BIF::SetRetMsg on the translated value. Applying a bar offset throws E1024.
 */
using System;
using BrideVo.Script.Property.Extra;
using BrideVo.Script;

namespace XQScriptParser.Node
{
    class SERetMsg : SENode
    {
        private SENode ValueNode;
        public SERetMsg(ELParserImp Parser, SENode val, ScriptDoc script)
            : base(Parser)
        {
            if (script.Scripttype != 3)
            {
                throw new ELException("E1030", LineNumber, LinePosition, NodeName, ScriptTypeStr.GetScriptTypeStr((ScriptType)script.Scripttype));
            }

            if (val.Type != BrideVo.Common.ELType.String)
            {
                throw new ELException("E1040", LineNumber, LinePosition);
            }

            ValueNode = val;
        }
         
        public SERetMsg(SERetMsg node)
            : base(node)
        {
        }
        public override String NodeTranslate(BrideVo.Common.IELTranslator translator, Boolean bBreak, int nTab)
        {
            return "BIF::SetRetMsg(this, " + ValueNode.NodeTranslate(translator, bBreak, nTab) + ")";
        }
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            throw new ELException("E1024", nodeBB.LineNumber, nodeBB.LinePosition);
        }

        /// <summary>
        /// Uses the value's token text, not re-generated code.
        /// </summary>
        public override string GetELCode()
        {
            return "RetMsg = " + ValueNode.TokenText;
        }
    }
}
