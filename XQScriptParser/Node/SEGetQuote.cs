/*
 * Builds a GetQuote node that takes exactly one string field name, resolved by InitField among
 * quote fields only. It translates to an FQ_DBL, FQ_STR or FQ_BOOL call after subscribing the
 * field's TA id for quotes.
 */
using System;
using BrideVo.Common;
using BrideVo.Common.FieldType;
using BrideVo.Script;

namespace XQScriptParser.Node
{
    internal class SEGetQuote : SEGetFieldBase
    {
        public SEGetQuote(ELParserImp Parser, SENodeList args, ScriptType scriptType)
            : base(Parser, args)
        {
            // Any argument count other than one is rejected, and the single argument must have
            // string type.
            if (Arguments.Count != 1)
            {
                throw new ELException("E1035", LineNumber, LinePosition, "GetQuote", 1);
            }
            else if (!Arguments[0].Type.Is(ELType.String))
            {
                throw new ELException("E1037", Arguments[0].LineNumber, Arguments[0].LinePosition, NodeName, 1, ELType.String);
            }

            InitField(Arguments[0].TokenText, scriptType, FieldType.Quote);
        }

        public SEGetQuote(SEGetQuote node)
            : base(node)
        {
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            int nTaId = FieldID.XQTAId;
            // The quote symbol is subscribed on every translation of this node, before the call
            // text is returned; types other than numeric, string or true/false yield null.
            translator.AddSubcribeQuoteSymbol(nTaId);
            if (Type == ELType.Numeric)
            {
                return "FQ_DBL(" + FieldID.XQField + ")";
            }
            else if (Type == ELType.String)
            {
                return "FQ_STR(" + FieldID.XQField + ")";
            }
            else if (Type == ELType.TrueFalse)
            {
                return "FQ_BOOL(" + FieldID.XQField + ")";
            }

            return null;
        }

        /// <summary>
        /// Any subscript on a quote is rejected with E1024 at the subscript's position.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
// Quote에서는 Reference Name을 사용할 수 없다.
            throw new ELException("E1024", nodeBB.LineNumber, nodeBB.LinePosition);
        }

        public override string GetELCode()
        {
            return "GetQuote(" + Arguments[0].TokenText + ")";
        }
    }
}
