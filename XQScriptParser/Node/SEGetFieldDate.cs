/*
 * Handles GetFieldDate(field[, freq[, param]]), where trailing arguments may be named field:=,
 * freq:= or param:=. The constructor maps each role to an argument index, replaces named wrappers
 * with their values, and checks each role. It then resolves the field among TA fields and picks an
 * explicit or default parameter. NodeTranslate registers the TA field through AddTranslatorField
 * before emitting a FieldDate or StringFieldDate call. NodeToBackRef accumulates a bar offset, and
 * GetELCode rebuilds script text from the stored indexes.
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
using XQScriptParser.Var;
using FieldType = BrideVo.Common.FieldType;

namespace XQScriptParser.Node
{
    /// <summary>
    ///  %,(,1:0:0,GetFieldDate,(
    ///%,",4:2:0,CHAR,",GetFieldDate_1
    ///%,,,5:4:153,NULL,,GetFieldDate_1_2
    ///%,,,6:3:0,NULL,,GetFieldDate_1
    ///%,,,7:6:154,NULL,,GetFieldDate_1_2
    ///%,,,8:5:153,NULL,,GetFieldDate
    ///%,),4:7:0,CHAR,)
    /// </summary>
    internal class SEGetFieldDate : SEGetFieldBase
    {
        /// <summary>
        /// Freq holds the frequency constant's translated text and nFreq its integer form, which is
        /// passed to AddTranslatorField.
        /// </summary>
        string Freq;
        int nFreq;

        /// <summary>
        /// Positions in Arguments of the field, freq and param roles; -1 marks a role not given.
        /// </summary>
        public int nFieldIdx;
        public int nFreqIdx;
        public int nParamIdx;

        /// <summary>
        /// Either the explicit param argument or a literal built from the field's default; null
        /// when the field's param type is none of Numeric, String or TrueFalse.
        /// </summary>
        public SENode Param;
        public VarMap varmap { get; protected set; }

        public SEGetFieldDate(ELParserImp Parser, SENodeList args, ScriptType scriptType)
            : base(Parser, args)
        {
            varmap = Parser.m_varmap;

            // Between one and three arguments are accepted; counts outside that range throw E1036
            // or E1035.
            if (Arguments.Count < 1)
                throw new ELException("E1036", LineNumber, LinePosition, "GetFieldDate", 1);

            if (Arguments.Count > 3)
                throw new ELException("E1035", LineNumber, LinePosition, "GetFieldDate", "1 ~ 3");


            // Named 파라메터 검사.
            #region Named 파라메터 검사

            int startNamedParam = GetNamedParamStartIndex(args);
            // nSentinal is the number of positional arguments, which fill field, freq and param in
            // that order. Example: (f, freq:=x) gives startNamedParam 1 and nSentinal 1, so only
            // nFieldIdx is 0 before the loop sets nFreqIdx to 1.
            int nSentinal = startNamedParam == -1 ? args.Count : startNamedParam;
            nFieldIdx = nSentinal >= 1 ? 0 : -1;
            nFreqIdx = nSentinal >= 2 ? 1 : -1;
            nParamIdx = nSentinal >= 3 ? 2 : -1;

            if (startNamedParam != -1)
            {
                for (int i = startNamedParam; i < args.Count; i++)
                {
                    // Every argument from startNamedParam on is an SENamedParam, because
                    // GetNamedParamStartIndex throws otherwise, so np is non-null here.
                    var np = args[i] as SENamedParam;

                    // Names match case-insensitively, and a named role overwrites any positional
                    // index for the same role. An unknown name throws E1059 with its 1-based
                    // position.
                    switch (np.Name.ToLower())
                    {
                        case "field": nFieldIdx = i; break;
                        case "freq": nFreqIdx = i; break;
                        case "param": nParamIdx = i; break;
                        default: throw new ELException("E1059", np.LineNumber, np.LinePosition, "GetField", i + 1, np.Name);
                    }

                    // args and Arguments are the same list, since the base constructor stores args
                    // as Arguments. Later checks and GetELCode therefore see the bare value, not
                    // the wrapper.
                    args[i] = np.Value;
                    Arguments[i] = np.Value;
                }
            }
            #endregion


            // The field must be a string literal; E1062 is thrown only when all arguments are
            // named and none is field.
            if (nFieldIdx != -1)
            {
                if (!(Arguments[nFieldIdx] is SEString))
                    throw new ELException("E1037", Arguments[nFieldIdx].LineNumber, Arguments[nFieldIdx].LinePosition, NodeName, nFieldIdx + 1, ELType.String);
            }
            else
                throw new ELException("E1062", LineNumber, LinePosition, "GetFieldDate", "Field");


            // Defaults used when no freq argument is given; the 999 check below may still replace
            // them.
            Freq = "FREQ::None";
            nFreq = 0;
            if (nFreqIdx != -1)
            {
                // GetFieldDate의 Freq는 문자열이어야 한다.
                if (!(Arguments[nFreqIdx] is SEString))
                    throw new ELException("E1037", Arguments[nFreqIdx].LineNumber, Arguments[nFreqIdx].LinePosition, NodeName, nFreqIdx + 1, ELType.String);

                // The token must be a defined constant name; the error reports it with its quotes
                // trimmed.
                if (!ConstantNameParser.IsDefined(Arguments[nFreqIdx].TokenText))
                    throw new ELException("E0003", Arguments[nFreqIdx].LineNumber, Arguments[nFreqIdx].LinePosition, Arguments[nFreqIdx].TokenText.Trim('"'));

                Freq = ConstantNameParser.ParseToValue(Arguments[nFreqIdx].TokenText);
                nFreq = ConstantNameParser.ParseToObject<int>(Arguments[nFreqIdx].TokenText);
            }
            // The lookup is limited to TA fields; it runs after the freq checks, so a bad
            // frequency is reported before a bad field name.
            InitField(Arguments[nFieldIdx].TokenText, scriptType, FieldType.FieldType.TA, FieldType.FieldType.TA);


            // Describes the parameter this field accepts: its type, default and allowed literal
            // values.
            var fieldParam = FieldID.GetParam();
            if (nParamIdx != -1)
            {
                // An explicit param must be a number, string or boolean literal, or an input
                // variable. The field must take a param, the types must match, and a literal must
                // appear in the field's allowed list; input variables skip the list check.
                if ((!(Arguments[nParamIdx] is SENumber)) && (!(Arguments[nParamIdx] is SEString)) && (!(Arguments[nParamIdx] is SEBoolean)) && (!Arguments[nParamIdx].IsInput))
                    throw new ELException("E1072", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition);

                if (fieldParam.Type == ELType.None)
                    throw new ELException("E1071", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition, Arguments[nFieldIdx].TokenText);

                if (!Arguments[nParamIdx].Type.Is(fieldParam.Type))
                    throw new ELException("E1037", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition, NodeName, nParamIdx + 1, fieldParam.Type);

                if (!fieldParam.GetParamListCollection().Contains(Arguments[nParamIdx].TokenText.Trim('"')) && !Arguments[nParamIdx].IsInput)
                    throw new ELException("E1052", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition, NodeName, nParamIdx + 1, Arguments[nParamIdx].TokenText);

                Param = Arguments[nParamIdx];
            }
            else
            {
                // Without an explicit param, a literal of the field's param type is built from its
                // default value.
                switch (fieldParam.Type)
                {
                    case ELType.Numeric: Param = new SENumber(Parser, fieldParam.Default); break;
                    case ELType.String: Param = new SEString(Parser, fieldParam.Default); break;
                    case ELType.TrueFalse: Param = new SEBoolean(Parser, fieldParam.Default); break;
                    default: Param = null; break;
                }
            }


            #region GetFieldDate에서도 생략할 수 있도록 추가
            // A field whose Freq text contains "999" overrides Freq and nFreq, even when the
            // script supplied its own frequency.
            if (FieldID.Freq != null && FieldID.Freq.Contains("999"))
            {
                Freq = ConstantNameParser.ParseToValue("\"O\"");
                nFreq = 999;
            }
            #endregion

        }

        /// <summary>
        /// Copies every role index so GetELCode on the clone rebuilds the same text.
        /// </summary>
        public SEGetFieldDate(SEGetFieldDate node)
            : base(node)
        {
            Freq = node.Freq;
            nFreq = node.nFreq;
            Param = node.Param;
            varmap = node.varmap;
            nFieldIdx = node.nFieldIdx;
            nFreqIdx = node.nFreqIdx;
            nParamIdx = node.nParamIdx;
        }

        public override SENode Clone()
        {
            return new SEGetFieldDate(this);
        }

        /// <summary>
        /// Registers the field first, then formats the call. With no back reference the offset is
        /// "0". Example: a numeric field, no offset and no param gives FieldDate("",
        /// &lt;XQField&gt;, 0, FREQ::None). Any node type other than Numeric or String throws.
        /// </summary>
        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            AddTranslatorField(translator, nFreq, Param);

            string pts = BackReference == null ? "0" : BackReference.NodeTranslate(translator, bBreak, nTab);
            string paramStr = "";
            if (Param != null && Param.GetELCode() != "")
            {
                // An input variable is passed as the quoted text "_<index>", followed by the
                // integer code of its ELType.
                if (Param is SEVarRefNode)
                    paramStr = ", \"" + "_" + varmap.GetInputIndex(Param.TokenText.Replace("\"", "")) + "\", " + (int)Param.Type;
                else
                {
                    // A literal param is passed as text: numbers through ToString((int)…),
                    // booleans through ToString(…), strings as they are; each is followed by its
                    // ELType code.
                    switch (Param.Type)
                    {
                        case ELType.Numeric: paramStr = string.Format(", ToString((int){0}), {1}", Param.NodeTranslate(translator, bBreak, nTab), (int)Param.Type); break;
                        case ELType.String: paramStr = string.Format(", {0}, {1}", Param.NodeTranslate(translator, bBreak, nTab), (int)Param.Type); break;
                        case ELType.TrueFalse: paramStr = string.Format(", ToString({0}), {1}", Param.NodeTranslate(translator, bBreak, nTab), (int)Param.Type); break;
                        default: paramStr = ""; break;
                    }
                }
            }


            if (Type == ELType.Numeric)
                return string.Format("FieldDate(\"{0}\", {1}, {2}, {3}{4})", "", FieldID.XQField, pts, Freq, paramStr);
            else if (Type == ELType.String)
                return string.Format("StringFieldDate(\"{0}\", {1}, {2}, {3}{4})", "", FieldID.XQField, pts, Freq, paramStr);
            else
                throw new Exception("");
            
        }

        /// <summary>
        /// Successive offsets are combined. Example: [1] then [2] folds into the literal 3, while
        /// [1] then [n] becomes the expression 1 + n. Returns this, so the caller keeps using this
        /// node.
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
        /// Field and freq are always written positionally, even if given as named args, and param
        /// is always written as ",param:=". Example: GetFieldDate("a",freq:="D")[1] comes back as
        /// GetFieldDate("a","D")[1].
        /// </summary>
        public override string GetELCode()
        {
            string sParam = nParamIdx != -1 ? ",param:=" + Arguments[nParamIdx].TokenText : "";
            if (nFreqIdx != -1)
            {
                if (BackReference == null)
                    return "GetFieldDate(" + Arguments[nFieldIdx].TokenText + "," + Arguments[nFreqIdx].TokenText + sParam + ")";
                else
                    return "GetFieldDate(" + Arguments[nFieldIdx].TokenText + "," + Arguments[nFreqIdx].TokenText + sParam + ")[" + BackReference.GetELCode() + "]";
            }
            else
            {
                if (BackReference == null)
                    return "GetFieldDate(" + Arguments[nFieldIdx].TokenText + sParam + ")";
                else
                    return "GetFieldDate(" + Arguments[nFieldIdx].TokenText + sParam + ")[" + BackReference.GetELCode() + "]";
            }
        }
    }
}
