/*
 * Builds the node for a GetSymbolInfo call, which looks up one symbol-information field by name
 * and emits a typed runtime accessor for it. The constructor requires exactly one string literal
 * and resolves it as a FieldType.SIF field for the script type. It takes the node's result type
 * from the field definition and keeps the definition's Attr as FieldName. NodeTranslate then picks
 * the Double, Bool or String accessor by that type and passes FieldName.
 */
using System;
using BrideVo.Common;
using XQScriptParser.Object.XmlSerializable;
using BrideVo.Common.FieldType;
using BrideVo.Script;
using XQScriptParser.Object;

namespace XQScriptParser.Node
{
    class SEGetSymbolInfo : SENode
    {
        public XQScriptParser.Object.XmlSerializable.FieldID.Field FieldID {get;protected set;}
        /// <summary>
        /// Raw token text of the argument, quotes included; used for the lookup and in the error
        /// message.
        /// </summary>
        public String FieldLiteral {get;protected set;}
        public String FieldName { get; protected set; }
        public SEGetSymbolInfo(ELParserImp Parser, SENodeList args, ScriptType scriptType)
            : base(Parser)
        {
            if (args.Count != 1) throw new ELException("E1035", LineNumber, LinePosition, NodeName, 1);
            if (!(args[0] is SEString)) throw new ELException("E1037", LineNumber, LinePosition, NodeName, 1, ELType.String);

            this.FieldLiteral = args[0].TokenText;
            this.InitField(scriptType);
            this.FieldName = FieldID.Attr;
        }

        /// <summary>
        /// An unknown name throws E1030 with the script type text. This must run before FieldName
        /// is read, since it sets FieldID.
        /// </summary>
        protected void InitField(ScriptType scriptType)
        {
            this.FieldID = XQScriptParser.Object.FieldIDParser.QueryByName(this.FieldLiteral, scriptType, FieldType.SIF);
            if (null == this.FieldID) throw new ELException("E1030", LineNumber, LinePosition, this.FieldLiteral, ScriptTypeStr.GetScriptTypeStr(scriptType));
            this.Type = this.FieldID.Type;
        }

        /// <summary>
        /// The copy shares the same field definition object.
        /// </summary>
        public SEGetSymbolInfo(SEGetSymbolInfo node)
            : base(node)
        {
            this.FieldID = node.FieldID;
            this.FieldLiteral = node.FieldLiteral;
            this.FieldName = node.FieldName;
        }
        public override String NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // Types other than Numeric, TrueFalse and String translate to an empty string.
            switch (Type)
            {
                case ELType.Numeric:
                    return String.Format(@"BIF::GetSymbolInfo_Double(this, ""{0}"")", FieldName);

                case ELType.TrueFalse:
                    return String.Format(@"BIF::GetSymbolInfo_Bool(this, ""{0}"")", FieldName);

                case ELType.String:
                    return String.Format(@"BIF::GetSymbolInfo_String(this, ""{0}"")", FieldName);

                default:
                    return "";
            }

        }
        /// <summary>
        /// A bar offset is ignored; the node is returned unchanged.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser,SENode nodeBB)
        {
            return this;
        }
        /// <summary>
        /// Uses the resolved Attr name without quotes, so the text can differ from the literal the
        /// script wrote.
        /// </summary>
        public override string GetELCode()
        {
            return String.Format("GetSymbolInfo({0})", FieldName);
        }

        public override SENode Clone()
        {
            return new SEGetSymbolInfo(this);
        }
    }
}
