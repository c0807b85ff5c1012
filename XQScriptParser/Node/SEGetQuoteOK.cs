/*
 * Handles GetQuoteOK(field), which takes exactly one string argument resolved among Quote fields
 * and yields a TrueFalse node. Translation subscribes the field's XQTAId as a quote symbol and
 * emits FQ_DBL_OK, FQ_STR_OK or FQ_BOOL_OK according to the field's own value type. Back
 * references are rejected with E1024.
 */
using System;
using BrideVo.Common;
using BrideVo.Script;
using XQScriptParser;
using XQScriptParser.Node;
using XQScriptParser.Object;
using XQScriptParser.Object.XmlSerializable.FieldID;
using FieldType = BrideVo.Common.FieldType;

namespace XQScriptParser.Node
{
    /// <summary>
    ///  %,(,1:0:0,GetQuoteOK,(
    ///%,",4:2:0,CHAR,",GetQuoteOK
    ///%,,,5:3:147,NULL,,GetQuoteOK_1_2
    ///%,,,6:4:0,NULL,,GetQuoteOK_1
    ///%,,,7:5:148,NULL,,GetQuoteOK_1_2
    ///%,,,8:6:147,NULL,,GetQuoteOK
    ///%,),4:7:0,CHAR,)
    /// </summary>
    //Syntax: GetQuoteOK(string)	string - 상장증권 정보 필드명
    internal class SEGetQuoteOK : SEGetFieldBase
    {
        public SEGetQuoteOK(ELParserImp Parser, SENodeList args, ScriptType scriptType)
            : base(Parser, args)
        {

            // Any count other than one throws E1035.
            if (Arguments.Count != 1)
                throw new ELException("E1035", LineNumber, LinePosition, "GetQuoteOK", 1);

            if (!(Arguments[0].Type.Is(ELType.String)))
                throw new ELException("E1037", Arguments[0].LineNumber, Arguments[0].LinePosition, NodeName, 1, ELType.String);

            // Lookup is limited to Quote fields; InitField sets Type to the field's value type,
            // which the next line replaces.
            InitField(Arguments[0].TokenText, scriptType, FieldType.FieldType.Quote);

            Type = ELType.TrueFalse;
        }
        public SEGetQuoteOK(SEGetQuoteOK node) : base(node) { }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // The field's XQTAId, not an offset, is what gets subscribed here.
            int pts = FieldID.XQTAId;
            translator.AddSubcribeQuoteSymbol(pts);

            if (FieldID.Type == ELType.Numeric)
                return "FQ_DBL_OK(" + FieldID.XQField + ")";
            else if (FieldID.Type == ELType.String)
                return "FQ_STR_OK(" + FieldID.XQField + ")";
            else if (FieldID.Type == ELType.TrueFalse)
                return "FQ_BOOL_OK(" + FieldID.XQField + ")";
            else
                return null;
        }


        /// <summary>
        /// Indexing such as GetQuoteOK("x")[1] always throws, so this node never carries an offset.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            throw new ELException("E1024", nodeBB.LineNumber, nodeBB.LinePosition);
        }

        public override string GetELCode()
        {
            return "GetQuoteOK(" + Arguments[0].TokenText + ")";
        }
    }
}
