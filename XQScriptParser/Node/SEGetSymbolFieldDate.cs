/*
 * Builds, checks and translates a GetSymbolFieldDate call that reads a named field for a given
 * symbol. The constructor maps two to four positional or named arguments onto the index fields and
 * checks the symbol, field, optional frequency and optional field parameter. It resolves the field
 * definition through InitField and takes Param from the argument or from the field's default.
 * NodeTranslate uses those indices, Param, sFreq and any accumulated BackReference to emit a
 * SymbolFieldDate or StringSymbolFieldDate call. GetELCode rebuilds script text from the same
 * indices. A bar offset only appears in the output if NodeToBackRef ran before translation;
 * otherwise the offset is emitted as "0".
 */
using System;
using System.Linq;
using XQScriptParser.Var;
using BrideVo.Common.FieldType;
using XQScriptParser.Object.XmlSerializable;
using BrideVo.Script;
using BrideVo.Common;
using XQScriptParser.Object;

namespace XQScriptParser.Node
{
    class SEGetSymbolFieldDate : SEGetFieldBase
    {
        /// <summary>
        /// Frequency text placed in the emitted call; "FREQ::None" unless a freq argument is given
        /// or the field's own Freq overrides it.
        /// </summary>
        public String sFreq { get; protected set; }
        /// <summary>
        /// Integer form of the frequency, passed to AddTranslatorField; 0 without a freq argument,
        /// 999 when the field's Freq contains "999".
        /// </summary>
        public int nFreq { get; protected set; }
        /// <summary>
        /// The parser's variable map, used to turn input variable references into "_&lt;index&gt;"
        /// names during translation.
        /// </summary>
        public VarMap varmap { get; protected set; }

        /// <summary>
        /// Field parameter node: the script argument, or a literal built from the field default;
        /// null when neither applies.
        /// </summary>
        public SENode Param;
        /// <summary>
        /// Positions into Arguments for symbol, field, freq and param; -1 means the argument was
        /// not supplied.
        /// </summary>
        public int nSymbolIdx;
        public int nFieldIdx;
        public int nFreqIdx;
        public int nParamIdx;

        /// <summary>
        /// Order matters: the field must be resolved by InitField before the param checks, because
        /// the accepted param type, allowed values and default all come from that field definition.
        /// </summary>
        public SEGetSymbolFieldDate(ELParserImp Parser, SENodeList args, ScriptType scriptType)
            : base(Parser, args)
        {
            this.varmap = Parser.m_varmap;

            // The count includes named arguments, so 2 to 4 arguments in total are accepted.
            if (Arguments.Count < 2 || Arguments.Count > 4) throw new ELException("E1035", this.LineNumber, this.LinePosition, "GetSymbolField", "2 ~ 4");

            //Get named parameter's start position
            int nStartPos1 = GetNamedParamStartIndex(args);

            //Set parameter's position
            int nStartPos2 = nStartPos1 == -1 ? args.Count : nStartPos1;

            // Only arguments before the first named one get fixed slots 0..3. For example, (sym,
            // field, then a named freq) gives nStartPos2 = 2: symbol 0, field 1, freq -1 until the
            // loop below sets it to 2.
            this.nSymbolIdx = nStartPos2 >= 1 ? 0 : -1;
            this.nFieldIdx = nStartPos2 >= 2 ? 1 : -1;
            this.nFreqIdx = nStartPos2 >= 3 ? 2 : -1;
            this.nParamIdx = nStartPos2 >= 4 ? 3 : -1;

            if (nStartPos1 != -1)
            {
                //Set named parameter's position
                string namedParam;
                // From the first named argument on, each name is matched case-insensitively and
                // its index recorded; an unknown name throws E1059, and a repeated name keeps the
                // later index.
                for (int i = nStartPos1; i < args.Count; i++)
                {
                    SENamedParam item = args[i] as SENamedParam;
                    namedParam = item.Name.ToLower();
                    switch (namedParam)
                    {
                        case "symbol":
                            this.nSymbolIdx = i;
                            break;
                        case "field":
                            this.nFieldIdx = i;
                            break;
                        case "freq":
                            this.nFreqIdx = i;
                            break;
                        case "param":
                            this.nParamIdx = i;
                            break;
                        default:
                            throw new ELException("E1059", item.LineNumber, item.LinePosition, "GetField", i + 1, item.Name);
                    }
                    // The wrapper is replaced by its value in both lists, so later checks,
                    // translation and GetELCode see the value node at index i.
                    args[i] = item.Value;
                    Arguments[i] = item.Value;
                }
            }

            // The symbol is required. It must be a string literal that passes the exchange
            // symbol-ID check, or a variable reference that is an input.
            if (this.nSymbolIdx != -1)
            {
                if (!(Arguments[nSymbolIdx] is SEString) &&
                    !(Arguments[nSymbolIdx] is SEVarRefNode))
                {
                    throw new ELException("E1037", Arguments[nSymbolIdx].LineNumber, Arguments[nSymbolIdx].LinePosition,
                        NodeName, nSymbolIdx + 1, ELType.String);
                }

                if (!(Arguments[nSymbolIdx] is SEVarRefNode))
                {
                    if (!ExchangeParser.IsLegalSymbolID(Arguments[nSymbolIdx].GetELCode()))
                        throw new ELException("E1058", Arguments[nSymbolIdx].LineNumber, Arguments[nSymbolIdx].LinePosition, Arguments[nSymbolIdx].GetELCode());
                }
                else
                {
                    if (!Arguments[nSymbolIdx].IsInput)
                        throw new ELException("E1037", Arguments[nSymbolIdx].LineNumber, Arguments[nSymbolIdx].LinePosition
                            , "GetSymbolField", nSymbolIdx + 1, ELType.String + "/input");
                }
            }
            else
            {
                throw new ELException("E1062", this.LineNumber, this.LinePosition, "GetSymbolField", "Symbol");
            }

            // The field is required and must be a string literal, since its token text is looked
            // up by name below.
            if (this.nFieldIdx != -1)
            {
                if (!(Arguments[nFieldIdx] is SEString))
                {
                    throw new ELException("E1037", Arguments[this.nFieldIdx].LineNumber, Arguments[this.nFieldIdx].LinePosition
                        , NodeName, nFieldIdx + 1, ELType.String);
                }
            }
            else
            {
                throw new ELException("E1062", this.LineNumber, this.LinePosition, "GetField", "Field");
            }

            // Defaults used when no freq argument is given; they may still be overridden by the
            // field's Freq at the end.
            this.sFreq = "FREQ::None";
            this.nFreq = 0;
            // A freq argument must be a string literal naming a defined constant; sFreq gets the
            // constant's value text and nFreq its integer form.
            if (this.nFreqIdx != -1)
            {
                if (!(Arguments[nFreqIdx] is SEString))
                {
                    throw new ELException("E1037", Arguments[this.nFreqIdx].LineNumber, Arguments[this.nFreqIdx].LinePosition
                        , NodeName, nFreqIdx + 1, ELType.String);
                }

                //DataAccess & type validation
                if (!XQScriptParser.Object.ConstantNameParser.IsDefined(Arguments[nFreqIdx].TokenText))
                    throw new ELException("E0003", Arguments[nFreqIdx].LineNumber, Arguments[nFreqIdx].LinePosition, Arguments[nFreqIdx].TokenText.Trim('"'));

                this.sFreq = XQScriptParser.Object.ConstantNameParser.ParseToValue(Arguments[nFreqIdx].TokenText);
                this.nFreq = XQScriptParser.Object.ConstantNameParser.ParseToObject<int>(Arguments[nFreqIdx].TokenText);
            }

            // Sets FieldID from the field name; the parameter checks, the Freq override and
            // translation all read it.
            this.InitField(Arguments[nFieldIdx].TokenText, scriptType, FieldType.Hist, FieldType.Hist);

            // Describes the field's parameter: its type, allowed values and default.
            XQScriptParser.Object.XmlSerializable.FieldID.FieldParam fieldParam = (this.FieldID as XQScriptParser.Object.XmlSerializable.FieldID.Field).GetParam();
            // A given param must be a number, string or boolean literal, or an input. The field
            // must accept a parameter, and the type must match. A literal's unquoted text must be
            // in the allowed list; inputs skip that list check.
            if (this.nParamIdx != -1)
            {
                if (!(Arguments[nParamIdx] is SENumber) &&
                    !(Arguments[nParamIdx] is SEString) &&
                    !(Arguments[nParamIdx] is SEBoolean) &&
                    !Arguments[nParamIdx].IsInput)
                {
                    throw new ELException("E1072", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition);
                }

                if (fieldParam.Type == ELType.None)
                {
                    throw new ELException("E1071", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition, Arguments[nFieldIdx].TokenText);
                }

                if (!Arguments[nParamIdx].Type.Is(fieldParam.Type))
                {
                    throw new ELException("E1037", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition
                        , NodeName, nParamIdx + 1, fieldParam.Type);
                }

                if (!fieldParam.GetParamListCollection().Contains(Arguments[nParamIdx].TokenText.Trim('"')) &&
                    !Arguments[nParamIdx].IsInput)
                {
                    throw new ELException("E1052", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition
                        , NodeName, nParamIdx + 1, Arguments[nParamIdx].TokenText);
                }
                this.Param = Arguments[nParamIdx];
            }
            else
            {
                // Without a param argument, a literal of the field's parameter type is built from
                // its default; any other type leaves Param null, so no parameter is emitted.
                switch (fieldParam.Type)
                {
                    case ELType.Numeric:
                        Param = new SENumber(Parser, fieldParam.Default);
                        break;
                    case ELType.String:
                        Param = new SEString(Parser, fieldParam.Default);
                        break;
                    case ELType.TrueFalse:
                        Param = new SEBoolean(Parser, fieldParam.Default);
                        break;
                    default:
                        Param = null;
                        break;
                }
            }

            // A field whose Freq contains "999" forces the "O" constant and 999, replacing even an
            // explicit freq argument.
            if (FieldID.Freq != null)
            {
                if (FieldID.Freq.Contains("999"))
                {
                    this.sFreq = XQScriptParser.Object.ConstantNameParser.ParseToValue(@"""O""");
                    this.nFreq = 999;
                }
            }
        }

        /// <summary>
        /// An input symbol becomes "_" plus its input index; a literal symbol is upper-cased.
        /// </summary>
        public override String NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            String sSym = string.Empty;
            if (Arguments[nSymbolIdx] is SEVarRefNode)
            {
                sSym = "_" + varmap.GetInputIndex(Arguments[nSymbolIdx].TokenText.Replace("\"", ""));
            }
            else
            {
                sSym = Arguments[nSymbolIdx].GetELCode().ToUpper();
            }

            // 回填 Table 使用到的欄位
            this.AddTranslatorField(translator, this.nFreq, this.Param, sSym);

            // With no bar offset, the emitted offset is "0".
            String backRef = BackReference == null ? "0" : BackReference.NodeTranslate(translator, bBreak, nTab);

            String sParam = "";

            // A parameter is appended only when Param has non-empty EL code. Numbers are wrapped
            // as ToString((int)x) and booleans as ToString(x), while strings pass as-is; each is
            // followed by the ELType as an integer. An input reference becomes a quoted
            // "_<index>".
            if (this.Param != null && this.Param.GetELCode() != "")
            {
                if (!(Param is SEVarRefNode))
                {
                    switch (Param.Type)
                    {
                        case ELType.Numeric:
                            sParam = String.Format(", ToString((int){0}), {1}", this.Param.NodeTranslate(translator, bBreak, nTab), (int)this.Param.Type);
                            break;

                        case ELType.String:
                            sParam = String.Format(", {0}, {1}", this.Param.NodeTranslate(translator, bBreak, nTab), (int)this.Param.Type);
                            break;

                        case ELType.TrueFalse:
                            sParam = String.Format(", ToString({0}), {1}", this.Param.NodeTranslate(translator, bBreak, nTab), (int)this.Param.Type);
                            break;

                        default:
                            sParam = "";
                            break;
                    }
                }
                else
                {
                    sParam = String.Format(", \"{0}\", {1}", "_" + varmap.GetInputIndex(Param.TokenText.Replace("\"", "")), (int)Param.Type);
                }
            }

            // Example: literal symbol "abc", no freq, no offset, no param gives
            // SymbolFieldDate("ABC", <XQField>, 0, FREQ::None). Types other than Numeric and
            // String fall through to the throw.
            if (Type == ELType.Numeric)
            {
                return String.Format("SymbolFieldDate(\"{0}\", {1}, {2}, {3}{4})", sSym, FieldID.XQField, backRef, sFreq, sParam);
            }
            else if (Type == ELType.String)
            {
                return String.Format("StringSymbolFieldDate(\"{0}\", {1}, {2}, {3}{4})", sSym, FieldID.XQField, backRef, sFreq, sParam);
            }
            throw new Exception("");
        }

        /// <summary>
        /// Offsets accumulate: two number offsets fold into one, e.g. [1] then [2] gives SENumber
        /// "3". Any other mix builds a "+" expression. Returns this, so the node itself stays in
        /// the tree.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            if (BackReference == null)
            {
                BackReference = nodeBB;
            }
            else if ((BackReference is SENumber) && ((nodeBB is SENumber)))
            {
                SENumber nod1 = BackReference as SENumber;
                SENumber nod2 = nodeBB as SENumber;
                BackReference = new SENumber(Parser, (nod1.Value + nod2.Value).ToString());
            }
            else
            {
                BackReference = new SEBinaryExpression(Parser, BackReference, "+", nodeBB);
            }

            return this;
        }

        /// <summary>
        /// Rebuilds the call from token text. A named freq comes out positionally after the field;
        /// only param keeps its ":=" name. An offset is appended in brackets, e.g.
        /// GetSymbolFieldDate("ABC","Close")[1].
        /// </summary>
        public override string GetELCode()
        {
            string sCall = "GetSymbolFieldDate(" + Arguments[nSymbolIdx].TokenText + ",";
            string sParam = nParamIdx != -1 ? ",param:=" + Arguments[nParamIdx].TokenText : "";
            if (nFreqIdx != -1)
            {
                if (BackReference == null)
                    return sCall + Arguments[nFieldIdx].TokenText + "," + Arguments[nFreqIdx].TokenText + sParam + ")";
                else
                    return sCall + Arguments[nFieldIdx].TokenText + "," + Arguments[nFreqIdx].TokenText + sParam + ")[" + BackReference.GetELCode() + "]";
            }
            else
            {
                if (BackReference == null)
                    return sCall + Arguments[nFieldIdx].TokenText + sParam + ")";
                else
                    return sCall + Arguments[nFieldIdx].TokenText + sParam + ")[" + BackReference.GetELCode() + "]";
            }
        }
    }
}
