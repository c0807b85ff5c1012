/*
 * Builds and validates a GetField call node, then emits its runtime field access. The constructor
 * maps up to three arguments (field, freq, param), positional or named, onto index fields and
 * checks each one. It resolves the frequency through ConstantNameParser and lets InitField pick
 * the field before the field's parameter rules are read from FieldID. Later subscripts are folded
 * into BackReference by NodeToBackRef. NodeTranslate registers the field with the translator and
 * formats an F_DBL, F_STR or F_BOOL call, while GetELCode rebuilds script text from the same
 * argument indices.
 */
using System;
using BrideVo.Common;
using BrideVo.Common.FieldType;
using DJLibrary;
using XQScriptParser.Object;
using XQScriptParser.Object.XmlSerializable;
using XQScriptParser.Var;
using BrideVo.Script;

namespace XQScriptParser.Node
{
    internal class SEGetField : SEGetFieldBase
    {
        /// <summary>
        /// Argument position of each part, or -1 when the call leaves that part out; named
        /// parameters may put them in any order.
        /// </summary>
        public int nFieldIdx;
        public int nParamIdx;
        public int nFreqIdx;
        /// <summary>
        /// The parameter used in translation: the script's own argument, a literal built from the
        /// field's default, or null when the field takes no parameter.
        /// </summary>
        public SENode Param;

        public string Freq { get; protected set; }

        public int nFreq { get; protected set; }

        public VarMap varmap { get; protected set; }        

        public SEGetField(ELParserImp Parser, SENodeList args, ScriptType scriptType)
            : base(Parser, args)
        {
            varmap = Parser.m_varmap;
            if (Arguments.Count < 1)
            {
                throw new ELException("E1036", LineNumber, LinePosition, "GetField", 1);
            }
            else if (Arguments.Count > 3)
            {
                throw new ELException("E1035", LineNumber, LinePosition, "GetField", "1 ~ 3");
            }

            // Positional slots end where named parameters begin. Example: GetField("Close",
            // param:=5) has its named start at 1, so field gets 0 and freq and param stay -1 until
            // the loop below sets param to 1; GetField("Close", "D") has no named part, so field
            // is 0 and freq is 1.
            int nStartIndex = GetNamedParamStartIndex(args);
            int nMaxPositionalCount = nStartIndex != -1 ? nStartIndex : args.Count;
            nFieldIdx = nMaxPositionalCount >= 1 ? 0 : -1;
            nFreqIdx = nMaxPositionalCount >= 2 ? 1 : -1;
            nParamIdx = nMaxPositionalCount >= 3 ? 2 : -1;
            if (nStartIndex != -1)
            {
                for (int i = nStartIndex; i < args.Count; ++i)
                {
                    SENamedParam namedParm = args[i] as SENamedParam;
                    switch (namedParm.Name.ToLower())
                    {
                        case "field":
                            nFieldIdx = i;
                            break;
                        case "freq":
                            nFreqIdx = i;
                            break;
                        case "param":
                            nParamIdx = i;
                            break;
                        default:
                            throw new ELException("E1059", namedParm.LineNumber, namedParm.LinePosition, "GetField", i + 1, namedParm.Name);
                    }

                    // The named parameter is unwrapped in both lists so later type checks and
                    // TokenText reads see the value, not the wrapper.
                    args[i] = namedParm.Value;
                    Arguments[i] = namedParm.Value;
                }
            }

            // Field is mandatory and must be a string literal; it can be missing only when the
            // first argument is already named and none is called field.
            if (nFieldIdx != -1)
            {
                if (!(Arguments[nFieldIdx] is SEString))
                {
                    throw new ELException("E1037", Arguments[nFieldIdx].LineNumber, Arguments[nFieldIdx].LinePosition, NodeName, nFieldIdx + 1, ELType.String);
                }
            }
            else
            {
                throw new ELException("E1062", LineNumber, LinePosition, "GetField", "Field");
            }

            // Without a freq argument the call uses FREQ::None and frequency 0. A given freq must
            // be a string naming a defined constant; Freq keeps its translated text and nFreq its
            // integer value.
            Freq = "FREQ::None";
            nFreq = 0;
            if (nFreqIdx != -1)
            {
                if (!(Arguments[nFreqIdx] is SEString))
                {
                    throw new ELException("E1037", Arguments[nFreqIdx].LineNumber, Arguments[nFreqIdx].LinePosition, NodeName, nFreqIdx + 1, ELType.String);
                }

                if (!ConstantNameParser.IsDefined(Arguments[nFreqIdx].TokenText))
                {
                    throw new ELException("E0003", Arguments[nFreqIdx].LineNumber, Arguments[nFreqIdx].LinePosition, Arguments[nFreqIdx].TokenText.Trim(new char[] { '"' }));
                }

                Freq = ConstantNameParser.ParseToValue(Arguments[nFreqIdx].TokenText);
                nFreq = ConstantNameParser.ParseToObject<int>(Arguments[nFreqIdx].TokenText);
            }

            FieldType[] fieldType;
            // Sensor scripts may also read quote fields; other script types are limited to TA and
            // filter fields.
            if (scriptType.Is(ScriptType.Sensor))
            {
                fieldType = new FieldType[] { FieldType.TA, FieldType.Filter, FieldType.Quote };
            }
            else
            {
                fieldType = new FieldType[] { FieldType.TA, FieldType.Filter };
            }

            // FieldID is read only after InitField has been given the field name and the allowed
            // types.
            InitField(Arguments[nFieldIdx].TokenText, scriptType, fieldType);
            XQScriptParser.Object.XmlSerializable.FieldID.FieldParam paramList = FieldID.GetParam();
            // An explicit param must be a number, string or boolean literal, or an input. The
            // field must accept a parameter and the types must match. A literal must appear in the
            // field's allowed list once its quotes are trimmed, while inputs skip that list check.
            if (nParamIdx != -1)
            {
                // check param type
                if (!(Arguments[nParamIdx] is SENumber) && !(Arguments[nParamIdx] is SEString) && !(Arguments[nParamIdx] is SEBoolean) && !Arguments[nParamIdx].IsInput)
                {
                    throw new ELException("E1072", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition);
                }

                if (paramList.Type == ELType.None)
                {
                    throw new ELException("E1071", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition, Arguments[nFieldIdx].TokenText);
                }
                else if (!Arguments[nParamIdx].Type.Is(paramList.Type))
                {
                    throw new ELException("E1037", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition, NodeName, nParamIdx + 1, paramList.Type);
                }

                if (!paramList.GetParamListCollection().Contains(Arguments[nParamIdx].TokenText.Trim(new char[] { '"' })) && !Arguments[nParamIdx].IsInput)
                {
                    throw new ELException("E1052", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition, NodeName, nParamIdx + 1, Arguments[nParamIdx].TokenText);
                }

                Param = Arguments[nParamIdx];
            }
            else
            {
// Params의 초기값을 사용한다.
                switch (paramList.Type)
                {
                    // A field with no parameter type leaves Param null, so translation adds no
                    // parameter text.
                    case ELType.Numeric: Param = new SENumber(Parser, paramList.Default); break;
                    case ELType.String: Param = new SEString(Parser, paramList.Default); break;
                    case ELType.TrueFalse: Param = new SEBoolean(Parser, paramList.Default); break;
                    default: Param = null; break;
                }
            }

            // A field whose own frequency contains 999 overrides any requested frequency: Freq
            // becomes the translated "O" constant and nFreq becomes 999.
            if (FieldID.Freq != null && FieldID.Freq.Contains("999"))
            {
                Freq = ConstantNameParser.ParseToValue("\"O\"");
                nFreq = 999;
            }
        }

        public SEGetField(SEGetField node) : base(node)
        {
            Freq = node.Freq;
            nFreq = node.nFreq;
            // Param is shared with the source node, not cloned.
            Param = node.Param;
            varmap = node.varmap;
            nFieldIdx = node.nFieldIdx;
            nParamIdx = node.nParamIdx;
            nFreqIdx = node.nFreqIdx;
        }

        public override SENode Clone()
        {
            return new SEGetField(this);
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // The field is registered with the translator, using nFreq and Param, before the call
            // text is built.
            AddTranslatorField(translator, nFreq, Param, null);

            // With no subscript the bar offset is 0.
            string sBackRef = BackReference == null ? "0" : BackReference.NodeTranslate(translator, bBreak, nTab);

            // Add parameter
            string sAddParam = "";
            if (Param != null && Param.GetELCode() != "")
            {
                // An input variable passes its input index as a quoted name prefixed by an
                // underscore, then its type code, giving text such as , "_2", followed by the type
                // number.
                if (Param is SEVarRefNode)
                {
                    sAddParam = string.Format(", \"{0}\", {1}", "_" + varmap.GetInputIndex(Param.TokenText.Replace("\"", "")), (int)Param.Type);
                }
                else
                {
                    // Literal params are turned into strings for the call: numbers through an int
                    // cast and ToString, booleans through ToString, strings as translated; the
                    // numeric ELType code follows.
                    switch (Param.Type)
                    {
                        case ELType.Numeric:
                            sAddParam = string.Format(", ToString((int){0}), {1}", Param.NodeTranslate(translator, bBreak, nTab), (int)Param.Type);
                            break;
                        case ELType.String:
                            sAddParam = string.Format(", {0}, {1}", Param.NodeTranslate(translator, bBreak, nTab), (int)Param.Type);
                            break;
                        case ELType.TrueFalse:
                            sAddParam = string.Format(", ToString({0}), {1}", Param.NodeTranslate(translator, bBreak, nTab), (int)Param.Type);
                            break;
                        default:
                            sAddParam = "";
                            break;
                    }
                }
            }

            // Example: a numeric field with no subscript and no param yields F_DBL(field, 0,
            // freq); a type other than numeric, string or true/false yields null.
            if (Type == ELType.Numeric)
            {
                return string.Format("F_DBL({0}, {1}, {2}{3})", FieldID.XQField, sBackRef, Freq, sAddParam);
            }
            else if (Type == ELType.String)
            {
                return string.Format("F_STR({0}, {1}, {2}{3})", FieldID.XQField, sBackRef, Freq, sAddParam);
            }
            else if (Type == ELType.TrueFalse)
            {
                return string.Format("F_BOOL({0}, {1}, {2}{3})", FieldID.XQField, sBackRef, Freq, sAddParam);
            }

            return null;
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            // The first subscript is stored as is. A further one adds to it: two numbers fold into
            // one, so [1] then [2] gives 3, and anything else becomes a + expression. Returning
            // this keeps the same node in the tree.
            if (BackReference == null)
            {
                BackReference = nodeBB;
            }
            else
            {
                if (BackReference is SENumber && nodeBB is SENumber)
                {
                    SENumber me = BackReference as SENumber;
                    SENumber param = nodeBB as SENumber;
                    BackReference = new SENumber(Parser, (me.Value + param.Value).ToString());
                }
                else
                {
                    BackReference = new SEBinaryExpression(Parser, BackReference, "+", nodeBB);
                }
            }

            return this;
        }

        public override string GetELCode()
        {
            // Rebuilds the call with field and freq written positionally and param always written
            // as param:=, whatever form the script used; a subscript is appended in brackets.
            string sParam = nParamIdx != -1 ? ",param:=" + Arguments[nParamIdx].TokenText : "";
            if (nFreqIdx != -1)
            {
                if (BackReference == null)
                {
                    return "GetField(" + Arguments[nFieldIdx].TokenText + "," + Arguments[nFreqIdx].TokenText + sParam + ")";
                }
                else
                {
                    return "GetField(" + Arguments[nFieldIdx].TokenText + "," + Arguments[nFreqIdx].TokenText + sParam + ")[" + BackReference.GetELCode() + "]";
                }
            }
            else if (BackReference == null)
            {
                return "GetField(" + Arguments[nFieldIdx].TokenText + sParam + ")";
            }
            else
            {
                return "GetField(" + Arguments[nFieldIdx].TokenText + sParam + ")[" + BackReference.GetELCode() + "]";
            }
        }
    }
}
