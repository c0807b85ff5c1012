/*
 * Parse-tree nodes for a scripting language that check their arguments when built and later emit
 * C++ source text through an IELTranslator. Constructors reject bad input by throwing ELException
 * with an error code and a source position. NodeToBackRef lets a caller attach a bar offset to a
 * node. NodeTranslate either returns an expression string or, for statements, hands lines to the
 * translator and returns null. Translator flags such as IsGetExtSvcField make sure each
 * service-lookup block is emitted only once, no matter how many nodes need it.
 */
using System;
using System.Reflection;
using XQScriptParser.Var;
using BrideVo.Common;
using XQScriptParser.Node;
using XQScriptParser.Object;
using BrideVo.Script;
using BrideVo.Script.Property.Plot;
using BrideVo.Common.FieldType;


namespace XQScriptParser.Node
{
    /// <summary>
    /// Reads a field of a given symbol. The constructor resolves positional and named arguments
    /// into index fields, checks each argument, and fixes the frequency and the parameter.
    /// NodeTranslate then builds an F_Symbol_DBL, F_Symbol_STR or F_Symbol_BOOL call from them.
    /// </summary>
    class SEGetSymbolField :  SEGetFieldBase
    {
        /// <summary>
        /// Parameter passed with the field. It is either the user's argument or a literal built
        /// from the field's FieldParam default. It is null when the field's parameter type is None
        /// or has no matching literal node.
        /// </summary>
        public SENode Param;
        /// <summary>
        /// Frequency text inserted into the generated call. It starts as "FREQ::None", is replaced
        /// by a freq argument, and is forced to the value of "O" when the field's own Freq contains
        /// "999".
        /// </summary>
        public string sFreq { get; protected set; }
        /// <summary>
        /// Numeric form of the frequency. It is 0 by default, is set from the freq argument, and
        /// becomes 999 in the same case that rewrites sFreq.
        /// </summary>
        public int nFreq { get; protected set; }
        public VarMap varmap { get; protected set; }

        /// <summary>
        /// Positions in Arguments of the symbol, field, freq and param values, or -1 when absent.
        /// Positional arguments fill 0..3 in order. Named arguments then overwrite an index with
        /// their own position.
        /// </summary>
        public int nSymbolIdx, nFieldIdx, nFreqIdx, nParamIdx;

        public SEGetSymbolField(ELParserImp Parser, SENodeList args, ScriptType scriptType):  base(Parser, args)
        {
            varmap = Parser.m_varmap;

            // The count includes named arguments, so between two and four values of any kind are
            // allowed.
            if (Arguments.Count < 2 || Arguments.Count > 4)
            {
                throw new ELException("E1035",LineNumber,LinePosition, "GetSymbolField", "2 ~ 4");
            }

            int iNamedParamStartIndex = GetNamedParamStartIndex(args);
            // GetNamedParamStartIndex gives -1 when there are no named arguments, so all arguments
            // count as positional. Example: ("2330", "Close", freq:"D") gives a start of 2 and a
            // positional length of 2. That yields symbol 0, field 1, and freq 2 once the loop
            // runs.
            int iParamListLen = iNamedParamStartIndex != -1 ? iNamedParamStartIndex : args.Count;
            nSymbolIdx = (iParamListLen >= 1) ? 0 : -1;
            nFieldIdx = (iParamListLen >= 2) ? 1 : -1;
            nFreqIdx = (iParamListLen >= 3) ? 2 : -1;
            nParamIdx = (iParamListLen >= 4) ? 3 : -1;

            if (iNamedParamStartIndex != -1)
            {
                for (int i = iNamedParamStartIndex; i < args.Count; i++)
                {
                    SENamedParam p = args[i] as SENamedParam;
                    // Names are matched case-insensitively. An unknown name throws E1059 with its
                    // 1-based position.
                    switch (p.Name.ToLower())
                    {
                        case "symbol":
                            nSymbolIdx = i;
                            break;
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
                            throw new ELException("E1059", p.LineNumber, p.LinePosition, "GetField", (i + 1), p.Name);
                    }
                    // Replaces the named wrapper with its bare value in both lists at the same
                    // index. The type checks below and NodeTranslate then see the value node
                    // itself.
                    args[i] = p.Value;
                    Arguments[i] = p.Value;
                }
            }

            if (nSymbolIdx != -1)
            {
                // The symbol must be a string literal or a variable reference.
                if (Arguments[nSymbolIdx] as SEString == null && Arguments[nSymbolIdx] as SEVarRefNode == null)
                {
                    throw new ELException("E1037", Arguments[nSymbolIdx].LineNumber, Arguments[nSymbolIdx].LinePosition, NodeName, (nSymbolIdx + 1), ELType.String);
                }

                if (Arguments[nSymbolIdx] as SEVarRefNode == null)
                {
                    // A literal symbol is accepted only if it is a legal exchange symbol ID or an
                    // entry in the exception SID table. Both tests use its EL code.
                    if (!ExchangeParser.IsLegalSymbolID(Arguments[nSymbolIdx].GetELCode())
                        && !ExceptionSIDParser.Global.IsDefined(Arguments[nSymbolIdx].GetELCode()))
                    {
                        throw new ELException("E1058", Arguments[nSymbolIdx].LineNumber, Arguments[nSymbolIdx].LinePosition, Arguments[nSymbolIdx].GetELCode());
                    }
                }
                else if (!Arguments[nSymbolIdx].IsInput)
                {
                    // A variable reference is accepted as the symbol only when it is an input.
                    throw new ELException("E1037", Arguments[nSymbolIdx].LineNumber, Arguments[nSymbolIdx].LinePosition, "GetSymbolField", (nSymbolIdx + 1), ELType.String + "/input");
                }
            }
            else
            {
                // Reached when all arguments are named and none is "symbol".
                throw new ELException("E1062", LineNumber, LinePosition, "GetSymbolField", "Symbol");
            }

            if (nFieldIdx != -1)
            {
                if (Arguments[nFieldIdx] as SEString == null)
                {
                    throw new ELException("E1037", Arguments[nFieldIdx].LineNumber, Arguments[nFieldIdx].LinePosition, NodeName, (nFieldIdx + 1), ELType.String);
                }
            }
            else
            {
                throw new ELException("E1062", LineNumber, LinePosition, "GetField", "Field");
            }

            // Defaults used when no freq argument is given. The "999" check after InitField can
            // still override them.
            sFreq = "FREQ::None";
            nFreq = 0;
            if (nFreqIdx != -1)
            {
                if (Arguments[nFreqIdx] as SEString == null)
                {
                    throw new ELException("E1037", Arguments[nFreqIdx].LineNumber, Arguments[nFreqIdx].LinePosition, NodeName, (nFreqIdx + 1), ELType.String);
                }
                // The freq text must be a defined constant name. It is then converted both to its
                // value text and to an Int32.
                if (!ConstantNameParser.IsDefined(Arguments[nFreqIdx].TokenText))
                {
                    throw new ELException("E0003", Arguments[nFreqIdx].LineNumber, Arguments[nFreqIdx].LinePosition, Arguments[nFreqIdx].TokenText.Trim('"'));
                }
                sFreq = ConstantNameParser.ParseToValue(Arguments[nFreqIdx].TokenText);
                nFreq = ConstantNameParser.ParseToObject<Int32>(Arguments[nFreqIdx].TokenText);
            }

            // Sensor scripts may also read Quote fields, while other script types are limited to
            // TA and Filter fields. InitField sets FieldID, which the parameter checks and the
            // translation rely on.
            InitField(Arguments[nFieldIdx].TokenText, scriptType, scriptType.Is(ScriptType.Sensor) ? new BrideVo.Common.FieldType.FieldType[] { FieldType.TA, FieldType.Filter, FieldType.Quote } : new BrideVo.Common.FieldType.FieldType[] { FieldType.TA, FieldType.Filter });

            // Describes the field's optional parameter: its type, default value and list of
            // allowed values.
            XQScriptParser.Object.XmlSerializable.FieldID.FieldParam fp = FieldID.GetParam();
            if (nParamIdx != -1)
            {
                // The parameter must be a number, string or boolean literal, or an input.
                if (Arguments[nParamIdx] as SENumber == null
                    && Arguments[nParamIdx] as SEString == null
                    && Arguments[nParamIdx] as SEBoolean == null
                    && !Arguments[nParamIdx].IsInput)
                {
                    throw new ELException("E1072", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition);
                }

                if (fp.Type == ELType.None)
                {
                    // The field takes no parameter, so any param argument is rejected.
                    throw new ELException("E1071", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition, Arguments[nFieldIdx].TokenText);
                }
                else if (!Arguments[nParamIdx].Type.Is(fp.Type))
                {
                    throw new ELException("E1037", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition, NodeName, (nParamIdx + 1), fp.Type);
                }
                else if (!fp.GetParamListCollection().Contains(Arguments[nParamIdx].TokenText.Trim('"')) && !Arguments[nParamIdx].IsInput)
                {
                    // A literal parameter must appear, quotes trimmed, in the field's allowed
                    // list. Inputs skip this list check and are only type-checked.
                    throw new ELException("E1052", Arguments[nParamIdx].LineNumber, Arguments[nParamIdx].LinePosition, NodeName, (nParamIdx + 1), Arguments[nParamIdx].TokenText);
                }
                else
                {
                    Param = Arguments[nParamIdx];
                }
            }
            else
            {
                // default parameter
                switch (fp.Type)
                {
                    case ELType.Numeric:
                        // With no param argument, the field's default is wrapped in a literal of
                        // the parameter's type so translation can emit it like a user value.
                        Param = new SENumber(Parser, fp.Default);
                        break;
                    case ELType.String:
                        Param = new SEString(Parser, fp.Default);
                        break;
                    case ELType.TrueFalse:
                        Param = new SEBoolean(Parser, fp.Default);
                        break;
                    default:
                        Param = null;
                        break;
                }
            }
            // A field whose own frequency contains "999" overrides any freq argument.
            if (FieldID.Freq != null && FieldID.Freq.Contains("999"))
            {
                sFreq = ConstantNameParser.ParseToValue("\"O\"");
                nFreq = 999;

            }
        }

        /// <summary>
        /// Resolves the symbol text, registers the field with the translator, then formats a call.
        /// The call carries the symbol, XQField id, back-reference offset, frequency and optional
        /// parameter pair. It returns null when the node's Type is not numeric, string or boolean.
        /// </summary>
        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string strSymbol = string.Empty;
            if (Arguments[nSymbolIdx] as SEVarRefNode != null)
            {
                // An input variable becomes "_" plus its input index; for example, the input at
                // index 3 gives "_3".
                strSymbol = "_" + varmap.GetInputIndex(Arguments[nSymbolIdx].TokenText.Replace("\"", ""));
            }
            else if (ExceptionSIDParser.Global.IsDefined(Arguments[nSymbolIdx].GetELCode()))
            {
                // Exception symbols are replaced by their attribute from the exception SID table.
                strSymbol = ExceptionSIDParser.Global.GetAttr(Arguments[nSymbolIdx].GetELCode());
            }
            else
            {
                // Ordinary literal symbols are upper-cased.
                strSymbol = Arguments[nSymbolIdx].GetELCode().ToUpper();
            }

            AddTranslatorField(translator, nFreq, Param, strSymbol);
            // With no offset attached, the generated call gets "0".
            string refNode = (BackReference == null) ? "0" : BackReference.NodeTranslate(translator, bBreak, nTab);
            string param_str = "";
            // The parameter pair is appended only when a parameter exists and its EL code is not
            // empty.
            if ((Param != null) && (Param.GetELCode()!=""))
            {
                if (Param as SEVarRefNode == null)
                {
                    switch (Param.Type)
                    {
                        case ELType.Numeric:
                            // Numeric parameters are cast to int and wrapped in ToString. Each
                            // pair ends with the integer code of the parameter's ELType.
                            param_str = string.Format(", ToString((int){0}), {1}", Param.NodeTranslate(translator, bBreak, nTab), (int)Param.Type);
                            break;
                        case ELType.String:
                            param_str = string.Format(", {0}, {1}", Param.NodeTranslate(translator, bBreak, nTab), (int)Param.Type);
                            break;
                        case ELType.TrueFalse:
                            param_str = string.Format(", ToString({0}), {1}", Param.NodeTranslate(translator, bBreak, nTab), (int)Param.Type);
                            break;
                        default:
                            param_str = "";
                            break;
                    }

                }
                else
                {
                    // An input parameter is passed as the quoted name "_" plus its input index,
                    // again followed by its type code.
                    param_str = string.Format(", \"{0}\", {1}", "_" + varmap.GetInputIndex(Param.TokenText.Replace("\"", "")), (int)Param.Type);
                }
            }
            if (Type==ELType.Numeric)
            {
                return string.Format("F_Symbol_DBL(\"{0}\", {1}, {2}, {3}{4})", strSymbol, FieldID.XQField, refNode, sFreq, param_str);
            }
            else if (Type == ELType.String)
            {
                return string.Format("F_Symbol_STR(\"{0}\", {1}, {2}, {3}{4})", strSymbol, FieldID.XQField, refNode, sFreq, param_str);
            }
            else if (Type == ELType.TrueFalse)
            {
                return string.Format("F_Symbol_BOOL(\"{0}\", {1}, {2}, {3}{4})", strSymbol, FieldID.XQField, refNode, sFreq, param_str);
            }
            else
            { 
                return null;
            }

        }

        /// <summary>
        /// Attaches a bar offset. A first call stores nodeBB as is. Two numeric literals are
        /// folded, so an existing 1 plus 2 becomes the literal 3. Any other combination becomes a
        /// "+" expression. Returns this node.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            if (BackReference == null)
            {
                BackReference = nodeBB;
            }
            else
            {
                if (BackReference as SENumber != null && nodeBB as SENumber != null)
                {
                    SENumber node1 = (SENumber)BackReference;
                    SENumber node2 = (SENumber)nodeBB;
                    BackReference = new SENumber(Parser, (node1.Value + node2.Value).ToString());
                }
                else
                {
                    BackReference = new SEBinaryExpression(Parser, BackReference, "+", nodeBB);
                }
            }
            return this;
        }

        /// <summary>
        /// This node produces no EL code text.
        /// </summary>
        public override string GetELCode()
        {
            return null;
        }
    }
    /// <summary>
    /// GetSymbolQuote(symbol, field), or its GetQuote form: reads a Quote field of a symbol through
    /// the runtime field service. It also subscribes the symbol's quote data.
    /// </summary>
    class SEGetSymbolQuote : SEGetFieldBase
    {
        /// <summary>
        /// The symbol is always the first argument.
        /// </summary>
        public SENode SESymbolNode { get { return Arguments[0]; } }

        public SEGetSymbolQuote(ELParserImp Parser, SENodeList args, string strFncName, ScriptType scriptType)
            : base(Parser, args)
        {
            // Exactly two arguments are required. The error text reports the count that matches
            // the function name used.
            if (Arguments.Count != 2)
            {
                if (strFncName.Equals("GetQuote", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ELException("E1035", LineNumber, LinePosition,
                        "GetSymbolQuote", "1");
                }
                else if (strFncName.Equals("GetSymbolQuote", StringComparison.OrdinalIgnoreCase))
                {
                    throw new ELException("E1035", LineNumber, LinePosition,
                        "GetSymbolQuote", "2");
                }
            }
            // The second argument names the field, and it must be of Quote type.
            InitField(Arguments[1].TokenText, scriptType, FieldType.Quote);
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string sSymbolID = Arguments[0].NodeTranslate(translator, bBreak, nTab);
            // The member declaration and the service lookup go into the generated class only once
            // per translator. Setting the flag tells later GetSymbolQuote nodes that m_extSvcField
            // already exists.
            if (translator.IsGetExtSvcField == false)
            {
                translator.AddHMemberStatement("IScriptRuntimeExtSvcField* m_extSvcField;");
                translator.AddCPPEvalInitStatement("m_extSvcField = (IScriptRuntimeExtSvcField*)GetCtx()->GetExtService(EXTSVCTYPE::$Field);");
                translator.AddCPPEvalInitStatement("if(NULL == m_extSvcField)");
                translator.AddCPPEvalInitStatement("\tthrow std::exception(); // m_extSvcField is null");
                translator.IsGetExtSvcField = true;
            }

            // The subscription uses the raw EL code of the symbol and the TA data id of the field.
            // The call itself uses the translated symbol.
            string strSymbol = Arguments[0].GetELCode();
            int nXQTADataId = FieldID.XQTAId;

            translator.AddSubcribeQuoteSymbol(strSymbol, nXQTADataId);

            return string.Format("m_extSvcField->GetSymbolQuote({0}, {1})",
                sSymbolID, FieldID.XQField);
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            // An offset cannot be applied to a quote, so attaching one throws E1024 at the
            // offset's position.
            throw new ELException("E1024", nodeBB.LineNumber, nodeBB.LinePosition);
        }

        public override string GetELCode()
        {
            // Only the symbol argument appears in the EL code text.
            return "GetSymbolQuote(" + Arguments[0].TokenText + ")";
        }
    }
    /// <summary>
    /// Placeholder for the word "default". It is typed Numeric so it passes type checks while
    /// parsing. It cannot be translated.
    /// </summary>
    class SEDefault : SENode
    {
        private int m_nLine;
        private int m_nPos;

        public SEDefault(ELParserImp Parser) :
            base(Parser)
        {
            // The position is taken from the parser when the node is built, because translation
            // happens later and needs it for the error.
            m_nLine = Parser.m_parser.LineNumber;
            m_nPos = Parser.m_parser.LinePosition;

            Type = ELType.Numeric;
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // Reaching translation means "default" was used where it is not allowed, so E1040 is
            // raised at the recorded position.
            throw new ELException("E1040", m_nLine, m_nPos, "default");
        }

    }
    /// <summary>
    /// OutputField statement for filter scripts. It sends a value, with an optional precision and
    /// column name, to a numbered output column through the runtime filter-field service.
    /// </summary>
    class SEOutputField : SEStatement
    {
        private int nOutputFieldNum;              //Number f OutputField
        private SENode nodeValue;                  //Value 
        private SENode nodePrecise;                //Precise
        private SENode nodeOutputName;             //Outputname

        public SEOutputField(ELParserImp Parser, string strFuncName, SENodeList args) : base(Parser)
        {
            // Only Filter scripts may use this statement.
            if ((ScriptType)Parser.CurrentScript.Scripttype != ScriptType.Filter)
                throw new ELException("E1030", Parser.GetTokenLineNumber(0), Parser.GetTokenLinePosition(0), strFuncName, ScriptTypeStr.GetScriptTypeStr((ScriptType)Parser.CurrentScript.Scripttype));

            int nFirst = 0;
            // The column number comes either from the function name's suffix, as in "outputfield3"
            // giving 3, or, for a bare "outputfield", from a rounded first argument. In the second
            // case the remaining arguments shift right by one.
            string strNum = strFuncName.Substring("outputfield".Length);
            if (strNum.Length == 0)
            {
                if (args.Count < 2 || !(args[0] is SENumber))
                    throw new ELException("E1037", Parser.GetTokenLineNumber(0), Parser.GetTokenLinePosition(0), strFuncName, 1, "number");
                nOutputFieldNum = (args[0] as SENumber).GetValRoundOff;
                nFirst = 1;
            }
            else
                nOutputFieldNum = int.Parse(strNum);

            // After the number, one to three arguments follow: the value, then an optional
            // precision and name.
            if (args.Count <= nFirst || args.Count > nFirst + 3)
                throw new ELException("E1035", Parser.GetTokenLineNumber(0), Parser.GetTokenLinePosition(0), strFuncName, string.Format("{0} ~ {1}", nFirst + 1, nFirst + 3));
            // Column numbers outside 1..99 are rejected.
            if (nOutputFieldNum < 1 || nOutputFieldNum > 99)
                throw new ELException("E1037", args[0].LineNumber, args[0].LinePosition, strFuncName, 1, "1 ~ 99");

            nodeValue = args[nFirst];
            // Extra arguments are sorted by type, not position: strings become the name and
            // anything else the precision. For example, (1, close, 2, "Close") sets precision 2
            // and name "Close". A later argument of the same kind replaces an earlier one.
            for (int i = nFirst + 1; i < args.Count; i++)
            {
                if (args[i].Type == ELType.String)
                    nodeOutputName = args[i];
                else
                    nodePrecise = args[i];
            }
            // The statement takes the value's type.
            Type = nodeValue.Type;
        }

        public SEOutputField(SEOutputField node) : base(node)
        {
            // The copy shares the child nodes with the source instead of cloning them.
            this.nOutputFieldNum = node.nOutputFieldNum;
            this.nodeValue = node.nodeValue;
            this.nodePrecise = node.nodePrecise;
            this.nodeOutputName = node.nodeOutputName;
        }

        public override SENode Clone()
        {
            return new SEOutputField(this);
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            // Offsets are ignored for this statement.
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // Declares and fetches m_extSvcFilterField once per translator. The shared flag stops
            // repeats across several OutputField statements.
            if (translator.IsGetExtSvcFilterField == false)
            {
                translator.AddHMemberStatement("IScriptRuntimeExtSvcFilterField* m_extSvcFilterField;");
                translator.AddCPPEvalInitStatement("m_extSvcFilterField = (IScriptRuntimeExtSvcFilterField*)GetCtx()->GetExtService(EXTSVCTYPE::$FilterField);");
                translator.AddCPPEvalInitStatement("if(NULL == m_extSvcFilterField)");
                translator.AddCPPEvalInitStatement("\tthrow std::exception(); // m_extSvcFilterField is null");
                translator.IsGetExtSvcFilterField = true;
            }

            string strTab = string.Empty;
            // Builds the indentation prefix from the nesting depth.
            for (int iT = 0; iT < nTab; iT++)
            {
                strTab += "\t";
            }

            // The value is translated twice. One copy is recorded with the translator for this
            // column, and the other goes into the per-bar OnOutputField call. The column index
            // comes from the translator, not the raw number.
            translator.SetOutputField(nOutputFieldNum, nodeValue.NodeTranslate(translator, bBreak, nTab));
            translator.AddCPPEvalBarStatement(strTab +
                string.Format("BIF::OnOutputField(this, {0}, {1});", translator.GetOutputFieldIndex(nOutputFieldNum), nodeValue.NodeTranslate(translator, bBreak, nTab++)));
            if (nodePrecise != null)
            {
                // A precision call is emitted only when a non-string extra argument was given.
                translator.AddCPPEvalBarStatement(strTab +
                    string.Format("BIF::OnOutputFieldPrecise(this, {0}, {1});", translator.GetOutputFieldIndex(nOutputFieldNum), nodePrecise.NodeTranslate(translator, bBreak, nTab++)));
            }             
            if (nodeOutputName != null)
            {
                // The name is always recorded with its source position. A per-bar
                // OnOutputFieldName call is emitted only when the name is not the empty literal
                // "".
                translator.SetOutputName(nOutputFieldNum, nodeOutputName.NodeTranslate(translator, bBreak, nTab), nodeOutputName.LineNumber, nodeOutputName.LinePosition);
                if (nodeOutputName.TokenText.CompareTo("\"\"") != 0)
                    translator.AddCPPEvalBarStatement(string.Format("m_extSvcFilterField->OnOutputFieldName({0}, std::string({1}).c_str());", translator.GetOutputFieldIndex(nOutputFieldNum), nodeOutputName.NodeTranslate(translator, bBreak, nTab++)));
            }
            
            // As a statement it adds lines to the translator and yields no expression text.
            return null;
        }
    }
    /// <summary>
    /// Reads the value of a numbered plot at the current bar, optionally shifted back by an offset.
    /// </summary>
    class SEPlotReference : SENode
    {
        /// <summary>
        /// Offset expression; null means no offset.
        /// </summary>
        private SENode m_nodeIndex;
        private int m_nPlotNumber;

        public SEPlotReference(ELParserImp Parser, int nPlotNumber):
            base(Parser)
        {
            Type = ELType.Numeric;
            m_nodeIndex = null;
            m_nPlotNumber = nPlotNumber;
        }

        public SEPlotReference(SEPlotReference node):
            base(node)
        {
            m_nodeIndex = node.m_nodeIndex;
            m_nPlotNumber = node.m_nPlotNumber;
        }

        public override SENode Clone()
        {
            return new SEPlotReference(this);
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            // Same accumulation as SEGetSymbolField: a first offset is stored, two numeric
            // literals are added into one, and anything else becomes a "+" expression.
            if (m_nodeIndex == null)
            {
                m_nodeIndex = nodeBB;
            }
            else
            {
                if (m_nodeIndex as SENumber != null && nodeBB as SENumber != null)
                {
                    SENumber node1 = (SENumber)m_nodeIndex;
                    SENumber node2 = (SENumber)nodeBB;
                    m_nodeIndex = new SENumber(Parser, (node1.Value + node2.Value).ToString());
                }
                else
                {
                    m_nodeIndex = new SEBinaryExpression(Parser, m_nodeIndex, "+", nodeBB);
                }
            }
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string strPlotName = translator.GetPlotName(m_nPlotNumber);

            // The plot must already have a name in the translator. If it has none, translation
            // stops with an exception.
            if (strPlotName=="")
            {
                throw new Exception("Wrong expression.");
            }            

            // Without an offset the index is CurrentBar - 1. With an offset of 2 it becomes
            // "BIF::CurrentBar(this) - 2 - 1".
            string strIndex = " - 1";
            if (m_nodeIndex != null)
            {
                strIndex = string.Format(" - {0} - 1", m_nodeIndex.NodeTranslate(translator, bBreak, nTab));
            }
            return string.Format("{0}->GetValue(BIF::CurrentBar(this){1})", strPlotName, strIndex);
        }
    }
    /// <summary>
    /// Range operand "a TO b" or "a DOWNTO b". It is used as a case label test and, through
    /// NodeTranslatefor, as a pair of bounds.
    /// </summary>
    class SEBinaryExpression_Case_For : SENode
    {
        private SENode m_nodeLeft;
        private SENode m_nodeRight;
        public string Operator { get; protected set; }

        public SEBinaryExpression_Case_For(ELParserImp Parser, SENode nodeLeft, string strOP, SENode nodeRight)
            : base(Parser)
        {
            LineNumber = nodeLeft.LineNumber;
            LinePosition = nodeLeft.LinePosition;
            m_nodeLeft = nodeLeft;
            m_nodeRight = nodeRight;

            // Both ends must have the same type, which also becomes the node's type.
            if (m_nodeLeft.Type != m_nodeRight.Type)
            {
                throw new ELException("E1042", nodeRight.LineNumber, nodeRight.LinePosition, strOP);
            }

            // Stored upper-cased so "to" and "TO" match in translation.
            Operator = strOP.ToUpper();
            Type = m_nodeLeft.Type;
        }

        public SEBinaryExpression_Case_For(SEBinaryExpression_Case_For node)
            : base(node)
        {
		Operator = node.Operator;
		m_nodeLeft = node.m_nodeLeft;
		m_nodeRight = node.m_nodeRight;
        }

        public override SENode Clone()
        {
            return new SEBinaryExpression_Case_For(this);
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            // An offset is passed down to both ends, and each may return a replacement node.
            m_nodeLeft = m_nodeLeft.NodeToBackRef(Parser, nodeBB);
            m_nodeRight = m_nodeRight.NodeToBackRef(Parser, nodeBB);
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
          string strLeft = m_nodeLeft.NodeTranslate(translator, bBreak, nTab);
          string strRight = m_nodeRight.NodeTranslate(translator, bBreak, nTab);
          switch (Operator.ToUpper())
          {
            case "TO":
                // TO tests sVar[0] against an inclusive rising range; for example, 1 TO 5 gives
                // "GreaterEq(sVar[0], 1)&&LessEq(sVar[0], 5)". DOWNTO swaps the two tests.
                return "GreaterEq(sVar[0], " + strLeft + ")&&LessEq(sVar[0], " + strRight + ")";
            case "DOWNTO":
                return "LessEq(sVar[0], " + strLeft + ")&&GreaterEq(sVar[0], " + strRight + ")";
            default:
              throw new ELException("E1001");
          }
        }

        /// <summary>
        /// Returns just "left,right", for example "1,5", for either direction. It translates
        /// without a break flag and at depth zero.
        /// </summary>
        public string NodeTranslatefor(IELTranslator translator)
        {
          string strLeft = m_nodeLeft.NodeTranslate(translator, false, 0);
          string strRight = m_nodeRight.NodeTranslate(translator, false, 0);
          switch (Operator.ToUpper())
          {
            case "TO":
            case "DOWNTO":
                return (strLeft + "," + strRight);
            default:
              throw new ELException("E1001");
          }
        }

        public override string GetELCode()
        {
            // The parts are joined without spaces, so 1 TO 5 prints as "(1TO5)".
            return "(" + m_nodeLeft.GetELCode() + Operator + m_nodeRight.GetELCode() + ")";
        }
    }
    /// <summary>
    /// Case label with a leading operator, such as "&gt; 5". It is translated into a comparison
    /// against sVar[0].
    /// </summary>
    class SEUnaryExpression_Case : SENode
    {
        private string m_strOP;
        private SENode m_nodeExpr;

        public SEUnaryExpression_Case(ELParserImp Parser, string strOP, SENode nodeExpr)
            : base(Parser)
        {
            m_nodeExpr = nodeExpr;
            m_strOP = strOP.ToUpper();
            if (m_nodeExpr.Type == ELType.String)
            {
                // Operators are checked by operand type. String operands accept only the six
                // comparisons, numeric operands reject NOT, and boolean operands reject + and -.
                if ((m_strOP != "=") && (m_strOP != "<>") && (m_strOP != ">") && (m_strOP != "<") && (m_strOP != ">=") && (m_strOP != "<="))
                {
                    throw new ELException("E1044", m_nodeExpr.LineNumber, m_nodeExpr.LinePosition, strOP);
                }
            }
            else
            {
                if (m_nodeExpr.Type == ELType.Numeric)
                {
                    if (m_strOP == "NOT")
                    {
                        throw new ELException("E1044", m_nodeExpr.LineNumber, m_nodeExpr.LinePosition, strOP);
                    }
                }
                else if (m_nodeExpr.Type == ELType.TrueFalse)
                {
                    if ((m_strOP == "-") || (m_strOP == "+"))
                    {
                        throw new ELException("E1044", m_nodeExpr.LineNumber, m_nodeExpr.LinePosition, strOP);
                    }
                }
            }
            // The label keeps its operand's type.
            Type = m_nodeExpr.Type;
        }

        public SEUnaryExpression_Case(SEUnaryExpression_Case node)
            : base(node)
        {
            m_nodeExpr = node.m_nodeExpr;
            m_strOP = node.m_strOP;
        }

        public override SENode Clone()
        {
            return new SEUnaryExpression_Case(this);
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            m_nodeExpr = m_nodeExpr.NodeToBackRef(Parser, nodeBB);
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // Only the six comparison operators have a translation. Any other operator that passed
            // the constructor checks throws here.
            switch (m_strOP.ToUpper())
            {
                case "<>":
                    return "(NotEq(sVar[0]," + m_nodeExpr.NodeTranslate(translator, bBreak, nTab) + "))";
                case "=":
                    return "(Eq(sVar[0]," + m_nodeExpr.NodeTranslate(translator, bBreak, nTab) + "))";
                case ">":
                    return "(Greater(sVar[0]," + m_nodeExpr.NodeTranslate(translator, bBreak, nTab) + "))";
                case ">=":
                    return "(GreaterEq(sVar[0]," + m_nodeExpr.NodeTranslate(translator, bBreak, nTab) + "))";
                case "<":
                    return "(Less(sVar[0]," + m_nodeExpr.NodeTranslate(translator, bBreak, nTab) + "))";
                case "<=":
                    return "(LessEq(sVar[0]," + m_nodeExpr.NodeTranslate(translator, bBreak, nTab) + "))";
                default:
                    throw new Exception("SEUnaryExpression:NodeTranslate: wrong OP");
            }
        }

        /// <summary>
        /// True when the operand is a number literal.
        /// </summary>
        public bool IsLiteral { get { return (m_nodeExpr as SENumber) != null; } }
        public string GetOP { get { return m_strOP; } }

        public override string GetELCode()
        {
            // Operator and operand are joined without spaces, for example ">=5".
            return m_strOP + m_nodeExpr.GetELCode();
        }
    }
    /// <summary>
    /// NoPlot(n) statement. It registers plot n in the script's plot list when parsed and, when
    /// translated, sets the plot's point for the current bar through a PlotLine member.
    /// </summary>
    class SENoPlot : SEStatement
    {
        protected SENodeList m_args;
        private SENode m_nodeOffset;

        private string m_strFuncName;
        private Plot m_plot;
        private int m_nNum;
              

        public SENoPlot(ELParserImp Parser, SENodeList args, SENode offset)
			: base(Parser)
        {
            // Exactly one argument is required.
            if ((args == null) || (args.Count != 1))
            {
                throw new ELException("E1035", Parser.m_parser.LineNumber, Parser.m_parser.LinePosition, "NoPlot", 1);
            }

            Type = ELType.Numeric;
            m_args = args;
            m_nodeOffset = offset;
            // The plot number must be a number literal, and no offset may be attached.
            if (!(m_args[0] is SENumber))
            {
                throw new ELException("E1004", m_args[0].LineNumber, m_args[0].LinePosition, "NoPlot", m_args[0].GetELCode());
            }
            if (m_nodeOffset != null)
            {
                throw new ELException("E1077", m_nodeOffset.LineNumber, m_nodeOffset.LinePosition);
            }

            // The number literal's text is parsed as an int, so it must be written as a whole
            // number.
            m_nNum = int.Parse(m_args[0].GetELCode());
            
            // The plot is named "plot" plus its number, for example "plot3". The same name is used
            // for the color lookup.
            m_strFuncName = string.Format("plot{0}", m_nNum);
            HandlePlotList(Parser.CurrentScript);
        }

        protected void HandlePlotList(ScriptDoc script)
        {
            ushort i = (ushort)m_nNum;
            uint color = 0;
            uint spanclr = 0;
            string strColorSection = string.Empty;

            // The same color is looked up for both the line color and the span color, and the
            // color section is fixed at "-1,-1".
            color = PlotColorParser.Global.GetColor(m_strFuncName);
            spanclr = PlotColorParser.Global.GetColor(m_strFuncName);
            strColorSection = "-1,-1";

            // True for a positive numeric offset or a variable offset. When called from the
            // constructor the offset is null, so it is false.
            bool bvisible = ((m_nodeOffset as SENumber) != null && int.Parse(m_nodeOffset.GetELCode()) > 0)
                          || (m_nodeOffset as SEVarRefNode) != null;
            m_plot = new Plot(m_strFuncName, i, (ushort)0, color, spanclr, (ushort)0, 0, 0, 0, 0, -1, strColorSection, bvisible);

            // If the plot list already holds this plot, the existing entry is kept and its offset
            // flag is OR-ed with the new one. A set flag is therefore never cleared by a later
            // NoPlot.
            Plot old = script.PlotList.Find(m_plot) as Plot;
            if (old != null)
            {
                old.offset = old.offset || m_plot.offset;
                script.PlotList.Set(old);    
            }
            else
                script.PlotList.Set(m_plot);
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            // override. do nothing
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // Emits the extSvcPlot lookup once per translator, shared with other plot nodes
            // through the same flag.
            if (translator.IsGetExtSvcPlot == false)
            {
                translator.AddCPPEvalInitStatement("IScriptRuntimeExtSvcPlot* extSvcPlot = (IScriptRuntimeExtSvcPlot*)GetCtx()->GetExtService(EXTSVCTYPE::$Plot);");
                translator.AddCPPEvalInitStatement("if(NULL == extSvcPlot)");
                translator.AddCPPEvalInitStatement("\tthrow std::exception(); // extSvcPlot is null");
                translator.IsGetExtSvcPlot = true;
            }

            int i=0;
            // If the translated argument is not an integer, i stays 0.
            int.TryParse(m_args[0].NodeTranslate(translator, bBreak, nTab), out i);

            string strPlotName = translator.GetPlotName(i);
            if (strPlotName == "")
            {
                // On first use of plot i, a PlotLine member named plotData{i} is declared, created
                // in the constructor, numbered and attached to the plot service, and released in
                // the destructor. The service slot is the translator's plot data index minus one.
                int iPlotIndex = translator.GetCurrentPlotDataIndex(true); 
                strPlotName = string.Format("plotData{0}", i);
                translator.SetPlotName(i, strPlotName);
                translator.AddHMemberStatement(string.Format("PlotLine* {0};", strPlotName));
                translator.AddCPPConstructorStatement(string.Format("{0} = new PlotLine(this);", strPlotName));
                translator.AddCPPEvalInitStatement(string.Format("{0}->SetNumber({1});", strPlotName, i));
                translator.AddCPPEvalInitStatement(string.Format("extSvcPlot->SetPlotLine({0}, {1});", iPlotIndex-1, strPlotName));
                translator.AddCPPDestructorStatement(string.Format("{0}->Release();", strPlotName));
                // A name that was only reserved as virtual is turned into the real one.
                if (translator.GetVirtualPlotName(i) != "") { translator.TranslateToRealPlotName(i); }
            }

            string strTab = string.Empty;
            for (int iT = 0; iT < nTab; iT++)
            {
                strTab += "\t";
            }

            string strOffset = "0";
            if (m_nodeOffset != null)
            {
                strOffset = m_nodeOffset.NodeTranslate(translator, bBreak, nTab);
            }
            // Sets the current bar's point with the offset text, which is "0" here because the
            // constructor rejects offsets.
            if(strPlotName != "") translator.AddCPPEvalBarStatement(strTab + string.Format("{0}->SetPoint(BIF::CurrentBar(this), 0, 0, {1}, 0);",
                    strPlotName, strOffset));
            else
            {
                strPlotName = translator.GetVirtualPlotName(i);
                if (strPlotName == "")
                {
                    strPlotName = string.Format("plotData{0}", i);
                    translator.SetVirtualPlotName(i, strPlotName);
                }
                translator.AddCPPEvalBarStatement(strTab + string.Format("//{0}->SetPoint(BIF::CurrentBar(this), 0, 0, 0, 0);",
                        strPlotName));
            }

            // As a statement it adds lines to the translator and yields no expression text.
            return null;
        }
    }
    /// <summary>
    /// Numeric constant node that names a field EL id. It keeps its text for EL code and cannot be
    /// translated.
    /// </summary>
    class SEFieldELID : SENode
    {
        private string m_strFieldELID;
        private int m_nLine;
        private int m_nPos;

        public SEFieldELID(ELParserImp Parser, string strConstant)
            : base(Parser)
        {
            Type = ELType.Numeric;
            m_strFieldELID = strConstant;
            // The position is taken from the parser when the node is built, for the error thrown
            // at translation.
            m_nLine = Parser.m_parser.LineNumber;
            m_nPos = Parser.m_parser.LinePosition;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // Reaching translation raises E1039 with the constant's name at the recorded position.
            throw new ELException("E1039", m_nLine, m_nPos, m_strFieldELID);
        }

        public override string GetELCode()
        {
            // Returns the constant text exactly as it was given to the constructor.
            return m_strFieldELID;
        }
    }
}
