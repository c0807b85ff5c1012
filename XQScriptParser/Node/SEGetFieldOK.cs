/*
 * Handles GetFieldOK(field[, freq]) and always yields a TrueFalse node. The constructor checks
 * argument counts and types, parses an optional frequency constant, and resolves the field among
 * TA fields. Translation registers the field with frequency 0 and emits F_DBL_OK, F_STR_OK or
 * F_BOOL_OK, chosen by the field's own value type. Back references fold numeric offsets the same
 * way as the other field nodes.
 */
using System;
using System.Linq;
using System.Reflection;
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
    ///  %,(,1:0:0,GetFieldOK,(
    ///%,",4:2:0,CHAR,",GetFieldOK_1
    ///%,,,5:4:145,NULL,,GetFieldOK_1_2
    ///%,,,6:3:0,NULL,,GetFieldOK_1
    ///%,,,7:6:146,NULL,,GetFieldOK_1_2
    ///%,,,8:5:145,NULL,,GetFieldOK
    ///%,",4:7:0,CHAR,",GetFieldOK_2
    ///%,,,5:8:145,NULL,,GetFieldOK_2_3
    ///%,,,6:9:148,NULL,,GetFieldOK_2
    ///%,,,9:10:145,NULL,,NullFactor
    ///%,),4:11:0,CHAR,)
    /// </summary>
    //Syntax: GetFieldOK(string,int)	string - 상장증권 정보 필드명 , int - 이벤트 발생 주기
    internal class SEGetFieldOK : SEGetFieldBase
    {
        /// <summary>
        /// Freq is the translated frequency text used in the emitted call; nFreq is its integer
        /// form.
        /// </summary>
        public string Freq { get; protected set; }
        public int nFreq { get; protected set; }

        public SEGetFieldOK(ELParserImp Parser, SENodeList args, ScriptType scriptType)
            : base(Parser, args)
        {
            if (Arguments.Count < 1)
                throw new ELException("E1036", LineNumber, LinePosition, "GetFieldOK", 1);

            // Indicator and Sensor scripts allow only the field argument; other script types allow
            // a second, frequency argument.
            if (scriptType.Is(ScriptType.Indicator, ScriptType.Sensor) && Arguments.Count > 1)
                throw new ELException("E1035", LineNumber, LinePosition, "GetFieldOK", 1);

            if (Arguments.Count > 2)
                throw new ELException("E1035", LineNumber, LinePosition, "GetFieldOK", "1 ~ 2");
                
            int n = 1;
            // Every argument must be string-typed; n tracks the 1-based position reported in the
            // error.
            foreach (var arg in Arguments)
            {
                if (!arg.Type.Is(ELType.String))
                    throw new ELException("E1037", arg.LineNumber, arg.LinePosition, NodeName, n, ELType.String);

                n++;
            }
            
            Freq = "FREQ::None";
            nFreq = 0;

            // The second argument must be a defined constant name; its text and integer value
            // replace the defaults.
            if (Arguments.Count >= 2)
            {
                if (!ConstantNameParser.IsDefined(Arguments[1].TokenText))
                    throw new ELException("E0003", Arguments[1].LineNumber, Arguments[1].LinePosition, Arguments[1].TokenText.Trim('"'));

                Freq = ConstantNameParser.ParseToValue(Arguments[1].TokenText);
                nFreq = ConstantNameParser.ParseToObject<int>(Arguments[1].TokenText);
            }

            /// 원주증권 정보 필드와 옵션증권 정보 필드를 모두 검색해야 하므로, 필드 한글명인지, 영어 필드인지는 상관없다.
            InitField(Arguments[0].TokenText, scriptType, FieldType.FieldType.TA, FieldType.FieldType.TA);

            #region GetFieldOK에서도 생략할 수 있도록 추가
            // A field whose Freq text contains "999" replaces Freq but leaves nFreq unchanged.
            if (FieldID.Freq != null && FieldID.Freq.Contains("999"))
            {
                Freq = ConstantNameParser.ParseToValue("\"O\"");
            }
            #endregion

            // Overwrites the value type that InitField copied from the field, so NodeTranslate
            // must choose its function from FieldID.Type rather than from Type.
            Type = ELType.TrueFalse;
        }
        /// <summary>
        /// Copies only Freq and resets Type to TrueFalse; the base copy constructor supplies the
        /// field, arguments and offset.
        /// </summary>
        public SEGetFieldOK(SEGetFieldOK node)
            : base(node)
        {
            Freq = node.Freq;
            Type = ELType.TrueFalse;
        }

        public override SENode Clone()
        {
            return new SEGetFieldOK(this);
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // Registers the field with frequency 0, whatever frequency the script gave.
            if (FieldID.FieldType == FieldType.FieldType.TA)
                translator.AddTAField(FieldID.XQTAId, 0);

            string pts = BackReference == null ? "0" : BackReference.NodeTranslate(translator, bBreak, nTab);

            // Returns null for a field whose value type is not Numeric, String or TrueFalse.
            if (FieldID.Type == ELType.Numeric)
                return "F_DBL_OK(" + FieldID.XQField + ", " + pts + ", " + Freq + ")";
            else if (FieldID.Type == ELType.String)
                return "F_STR_OK(" + FieldID.XQField + ", " + pts + ", " + Freq + ")";
            else if(FieldID.Type == ELType.TrueFalse)
                return "F_BOOL_OK(" + FieldID.XQField + ", " + pts + ", " + Freq + ")";
            else
                return null;
        }

        /// <summary>
        /// Same folding as the other field nodes: two numeric literals add up, anything else
        /// becomes a "+" expression.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            if (BackReference == null)
                BackReference = nodeBB;
            else if ((BackReference is SENumber) && (nodeBB is SENumber))
            {
                SENumber a = BackReference as SENumber;
                SENumber b = nodeBB as SENumber;
                BackReference = new SENumber(Parser, (a.Value + b.Value).ToString());
            }
            else
                BackReference = new SEBinaryExpression(Parser, BackReference, "+", nodeBB);
            return this;
        }

        /// <summary>
        /// Rebuilds the call from the raw tokens and appends any offset in square brackets.
        /// </summary>
        public override string GetELCode()
        {
            if (Arguments.Count == 2)
            {
                if (BackReference == null)
                    return "GetFieldOK(" + Arguments[0].TokenText + "," + Arguments[1].TokenText + ")";
                else
                    return "GetFieldOK(" + Arguments[0].TokenText + "," + Arguments[1].TokenText + ")[" + BackReference.GetELCode() + "]";
            }
            else
            {
                if (BackReference == null)
                    return "GetFieldOK(" + Arguments[0].TokenText + ")";
                else
                    return "GetFieldOK(" + Arguments[0].TokenText + ")[" + BackReference.GetELCode() + "]";
            }
        }
    }
}
