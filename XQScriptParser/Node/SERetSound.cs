/*
 * Builds the node for a RetSound assignment under the same checks as RetMsg: script type number 3
 * and a string-typed value. At parse time it also stores a RetSound setting with val "1" in the
 * script's Extra data. Translation emits BIF::SetRetSound on the translated value. A bar offset
 * throws E1024.
 */
using System;
using System.Collections.Generic;
using BrideVo.Script.Property.Extra;
using BrideVo.Script;

namespace XQScriptParser.Node
{
    class SERetSound : SENode
    {
        private SENode ValueNode;
        public SERetSound(ELParserImp Parser, SENode val, ScriptDoc script)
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

            // 另外存入 sRetSound 設定, 用來判斷播放聲音
            RetSound retSound = new RetSound();
            retSound.val = "1";

            // Any earlier RetSound entry is removed first, so repeated assignments leave one
            // setting of this type.
            script.Extra.Remove(typeof(RetSound));
            script.Extra.Set(retSound);
        }

        public SERetSound(SERetSound node)
            : base(node)
        {
        }
        public override String NodeTranslate(BrideVo.Common.IELTranslator translator, Boolean bBreak, int nTab)
        {
            return "BIF::SetRetSound(this, " + ValueNode.NodeTranslate(translator, bBreak, nTab) + ")";
        }
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            throw new ELException("E1024", nodeBB.LineNumber, nodeBB.LinePosition);
        }

        /// <summary>
        /// Rebuilt from the value's token text.
        /// </summary>
        public override string GetELCode()
        {
            return "RetSound = " + ValueNode.TokenText;
        }
    }
}
