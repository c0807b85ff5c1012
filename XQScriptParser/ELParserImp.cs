/*
 * Turns EL script text into a syntax tree by driving a GOLD parser engine and building one node
 * for each grammar reduction it reports. Parse binds and resets per-script state, declares the
 * implicit RetVal for function, sensor and filter scripts, then pulls parser messages in a loop;
 * each reduction goes to ProcessRule, whose node is stored on the parser so the parent reduction
 * can read it back through GetSENode and the token helpers. While nodes are built, the handlers
 * write metadata into the ScriptDoc: input parameters, called functions and serial flags. Fin then
 * folds the collected frequencies, align modes and plot order into it. Init must run before
 * parsing and Fin after, because Fin reads collections that Init creates.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

using GoldParser;

using BrideVo.Script;
using BrideVo.Script.Property;
using BrideVo.Script.Property.Arg;
using BrideVo.Script.Property.Extra;
using BrideVo.Common;
using BrideVo.Script.Property.Plot;
using BrideVo.Xml;
using static BrideVo.Util.Utils;

using XQScriptParser.Node;
using XQScriptParser.Object;
using XQScriptParser.Var;

namespace XQScriptParser
{
	/// <summary>
	/// Parses EL scripts into syntax trees.
	/// </summary>
	public partial class ELParserImp
    {
        /// <summary>
        /// Initializes parser.
        /// </summary>
        /// <param name="grammar">Grammar.</param>
        /// <param name="funcMap">User-defined function list(or null)</param>
        /// <param name="config">Configuration.</param>

        #region constructor

        public ELParserImp(Grammar grammar, FuncDocMap funcMap, GlobalConfig config)
        {
            // The grammar is kept as given and handed to a new Parser on every Parse call, so one
            // instance can parse several scripts in turn.
            m_grammar = grammar;
            // A null map is replaced by an empty one, so later user-function lookups simply find
            // nothing instead of failing on a null map.
            if (funcMap == null)
                m_fncMap = new FuncDocMap();
            else
                m_fncMap = funcMap;

            // Only the Preset part of the configuration is read in this file, to tell preset
            // functions and namespaces apart from user-owned ones.
            m_config = config;
        }

        #endregion

        #region Properties

        /// <summary>
        /// 使⽤しているバー周期群
        /// </summary>
        public XSFreqCollection UsedFreqs { get; internal set; }

        /// <summary>
        /// スクリプト上で優先されるバー周期群 
        /// </summary>
        public XSFreqCollection PreferFreqs { get; internal set; }

        /// <summary>
        /// 現在処理中のスクリプト
        /// </summary>
        public ScriptDoc CurrentScript { get; protected set; }

        /// <summary>
        /// SetAlign标记，记录每个图表所对应的对齐方式
        /// </summary>
        public AlignModeCollection UsedAlignMode { get; internal set; }

        #endregion

        /// <summary>
        /// Binds the script and calls Clear on it before any rule handler writes to it. The three
        /// collections are replaced rather than emptied, so frequencies or align modes gathered by
        /// a previous parse cannot reach this script's Fin.
        /// </summary>
        protected void Init(ScriptDoc script)
        {
            this.CurrentScript = script;
            this.CurrentScript.Clear();

            UsedFreqs = new XSFreqCollection();
            PreferFreqs = new XSFreqCollection();
            UsedAlignMode = new AlignModeCollection();
            // The run version from the global configuration is stored in Extra as text; because it
            // is set before parsing starts, it is present on the script even when parsing later
            // throws and Fin never runs.
            ScriptRunVer scriptRunVersion = new ScriptRunVer();
            scriptRunVersion.val = GlobalConfig.ScriptRunVersion.ToString();
            script.Extra.Set(scriptRunVersion);
        }

        #region public methods

        /// <summary>
        /// Finishes a successful parse by turning the state collected during reductions into
        /// ScriptDoc extras. Preferred frequencies win outright whenever any exist and keep their
        /// own order; otherwise the used frequencies are sorted ascending by their enum value.
        /// </summary>
        protected void Fin()
        {
            XSFreqCollection targetFreqs = null;
            if (PreferFreqs.Count > 0)
                targetFreqs = new XSFreqCollection(PreferFreqs);
            else
                targetFreqs = new XSFreqCollection(UsedFreqs.OrderBy(x => x));

            // 周期をextraに追加
            if (targetFreqs.Count > 0)
            {
                // 日線対応
                if (targetFreqs.Contains(XSFreq.Freq_1Min))
                {
                    // Each of the three minute frequencies pulls in a companion frequency directly
                    // after itself. Example: used frequencies {5Min, 1Min} sort to [1Min, 5Min],
                    // which becomes [1Min, 2Min, 5Min, 6Min]. IndexOf is evaluated at each check,
                    // so the positions already reflect earlier insertions.
                    targetFreqs.Insert(targetFreqs.IndexOf(XSFreq.Freq_1Min) + 1, XSFreq.Freq_2Min);
                }
                if (targetFreqs.Contains(XSFreq.Freq_5Min))
                {
                    targetFreqs.Insert(targetFreqs.IndexOf(XSFreq.Freq_5Min) + 1, XSFreq.Freq_6Min);
                }
                if (targetFreqs.Contains(XSFreq.Freq_10Min))
                {
                    targetFreqs.Insert(targetFreqs.IndexOf(XSFreq.Freq_10Min) + 1, XSFreq.Freq_11Min);
                }

                // Frequencies are written under the freq child of a new script element as their
                // integer enum values joined with semicolons, in the order built above.
                script freqList = new script();

                freqList.Query<freq>().support = String.Join(";", targetFreqs.Select(x => ((int)x).ToString()).ToArray());

                // Extra.Set is called only when at least one frequency exists, so a script that
                // uses no frequency gets no frequency extra at all.
                CurrentScript.Extra.Set(freqList);
            }

            // plot 排序
            CurrentScript.PlotList.Sort((x, y) =>
                {
                    // Plot entries are ordered by their number; anything that is not a Plot
                    // compares as larger than its partner, so such entries end up after the plots.
                    if (!(x is Plot))
                        return 1;

                    if (!(y is Plot))
                        return -1;

                    return ((x as Plot).number.CompareTo((y as Plot).number));

                });

            //记录SetAlign
            if (UsedAlignMode.Count > 0)
            {
                // Each align-mode entry becomes "key,value" and the entries are joined with
                // semicolons, so two entries give "k1,v1;k2,v2". Nothing is written when no
                // SetAlign call was recorded.
                SetAlign setAlign = new SetAlign();
                setAlign.val = String.Join(";",
                    UsedAlignMode.Select(p => String.Format("{0},{1}", p.Key, p.Value)).ToArray());
                CurrentScript.Extra.Set(setAlign);
            }
            // The parser lets go of the finished script here; CurrentScript stays null until the
            // next Init.
            CurrentScript = null;

            return;
        }

        /// <summary>
        /// Returns the tree only after the engine accepts the whole input. Any lexical, syntax or
        /// rule-level problem leaves through an ELException, in which case Fin is skipped and the
        /// ScriptDoc keeps whatever the handlers had already written into it.
        /// </summary>
        public IELTree Parse(ScriptDoc script)
        {
            // The whole parse runs inside a TimeMeasureLogger scope named after this method; the
            // using block disposes it on every exit, including thrown errors.
            using (new TimeMeasureLogger(MethodBase.GetCurrentMethod().Name, script))
            {
                // Init has to come first: the RetVal setup and every handler below write into
                // CurrentScript and the collections it creates.
                Init(script);

                // Prepare EL Tree.
                ELTreeImp scriptTree = new ELTreeImp((ScriptType)script.Scripttype);

                // Function scripts get an implicit RetVal typed by the declared return type, while
                // sensor and filter scripts get a numeric one. Other script types declare none
                // here, so a RetVal reference there goes through the identifier lookups instead.
                if ((ScriptType)script.Scripttype == ScriptType.Function)
                {
                    GetCurrentVarMap(scriptTree).CreateVar("RetVal", script.RetType, true, false, true, false, 0, false);
                }
                else if ((ScriptType)script.Scripttype == ScriptType.Sensor)
                {
                    GetCurrentVarMap(scriptTree).CreateVar("RetVal", ELType.Numeric, false, false, true, false, 0, false);
                }
                else if ((ScriptType)script.Scripttype == ScriptType.Filter)
                {
                    GetCurrentVarMap(scriptTree).CreateVar("RetVal", ELType.Numeric, false, false, true, false, 0, false);
                }
                // State is reset after RetVal exists but before the engine starts, so the function
                // input counter starts at 0 and the indicator counter at -1 for every parse.
                ResetGrammarState();

                // A fresh engine is built per call over the script text XS. GetSENode and the
                // token helpers read through this field, so their results only make sense while
                // this loop is running a reduction.
                m_parser = new Parser(new StringReader(script.XS), m_grammar);
                // With trimming on, the GOLD engine does not report reductions of rules that only
                // wrap a single nonterminal, which is why ProcessRule treats those pass-through
                // rules as unexpected.
                m_parser.TrimReductions = true;

                // The loop ends only on Accept; every error message throws, and the token and
                // comment notifications just continue to the next message.
                bool bContinue = false;

                while (!bContinue)
                {
                    switch (m_parser.Parse())
                    {
                        case ParseMessage.NotLoadedError:
                            // Engine-level failures report the position of the current token; the
                            // lexical error also passes the offending token text.
                            throw new ELException("E0001", m_parser.TokenLineNumber, m_parser.TokenLinePosition);

                        case ParseMessage.InternalError:
                            throw new ELException("E0002", m_parser.TokenLineNumber, m_parser.TokenLinePosition);

                        case ParseMessage.LexicalError:
                            throw new ELException("E0003", m_parser.TokenLineNumber, m_parser.TokenLinePosition, m_parser.TokenText);

                        case ParseMessage.SyntaxError:
                            {
                                // Expected symbol names are collected upper-cased, so the message
                                // lists grammar keywords in one consistent case.
                                Symbol[] arrSymbol = m_parser.GetExpectedTokens();
                                List<string> expectSymbols = new List<string>();
                                for (int i = 0; i < arrSymbol.Length; i++)
                                {
                                    expectSymbols.Add(arrSymbol[i].Name.ToUpper());
                                }
                                // When DOWNTO is among the expected tokens, the list is widened
                                // with the logical, comparison, crossing and arithmetic operators,
                                // added in the spelling shown here after the engine's own names.
                                if (expectSymbols.Contains("DOWNTO"))
                                {
                                    expectSymbols.Add("OR");
                                    expectSymbols.Add("XOR");
                                    expectSymbols.Add("AND");
                                    expectSymbols.Add("=");
                                    expectSymbols.Add("<>");
                                    expectSymbols.Add("<");
                                    expectSymbols.Add(">");
                                    expectSymbols.Add("<=");
                                    expectSymbols.Add(">=");
                                    expectSymbols.Add("Crosses Above");
                                    expectSymbols.Add("Crosses Over");
                                    expectSymbols.Add("Crosses Below");
                                    expectSymbols.Add("Crosses Under");
                                    expectSymbols.Add("+");
                                    expectSymbols.Add("-");
                                    expectSymbols.Add("*");
                                    expectSymbols.Add("/");
                                }

                                // THEN is moved to the end of the list so it appears last in the
                                // message. Example: [THEN, AND] becomes [AND, THEN]. Remove drops
                                // only the first occurrence, and the single Add puts it back once.
                                if (expectSymbols.Contains("THEN"))
                                {
                                    expectSymbols.Remove("THEN");
                                    expectSymbols.Add("THEN");
                                }

                                // At end of input the position comes from CharIndex plus one
                                // instead of the token's line position, and the code E1041 is used
                                // in place of E0004.
                                if(m_parser.TokenString == "(EOF)")
                                {
                                    throw new ELException("E1041", m_parser.TokenString , expectSymbols.ToArray() , m_parser.TokenLineNumber, m_parser.CharIndex+1);
                                }
                                else
                                {
                                    throw new ELException("E0004", m_parser.TokenString, expectSymbols.ToArray() , m_parser.TokenLineNumber, m_parser.TokenLinePosition);
                                }
                            }
                        case ParseMessage.CommentError:
                            // An unterminated comment is reported at the character index plus one,
                            // like the end-of-input syntax error.
                            throw new ELException("E0005", m_parser.TokenLineNumber, m_parser.CharIndex + 1);

                        case ParseMessage.Reduction:
                            {
                                int nRule = m_parser.ReductionRule.Index;
                                int nLine = 0, nPos = 0;
                                if (m_parser.ReductionCount > 0)
                                {
                                    nLine = GetTokenLineNumber(0);
                                    nPos = GetTokenLinePosition(0);
                                }
                                try
                                {
                                    SENode newnode = ProcessRule(nRule, script, scriptTree);
                                    // Storing the node on the parser is what lets the parent
                                    // reduction fetch it later with GetSENode; a null result is
                                    // stored as well, for rules that yield no node.
                                    m_parser.TokenSyntaxNode = newnode;
                                }
                                catch (ELException ex)
                                {
                                    // Don't overwrite error position when setted.
                                    if (ex.SrcLineNumber > 0)
                                        throw;

                                    // Set error position.
                                    ex.SrcLineNumber = nLine;
                                    // An ELException thrown without a line number gets the
                                    // reduction's first-token position here; one that already
                                    // carries a line is rethrown untouched, so deeper and more
                                    // precise positions win.
                                    ex.SrcPosition = nPos;
                                    throw;
                                }
                                catch (Exception ex)
                                {
                                    // Any other exception becomes E1001 at the reduction's
                                    // position, with the original exception passed along to the
                                    // new one.
                                    throw new ELException("E1001", nLine, nPos, ex);
                                }
                            }
                            break;

                        case ParseMessage.Accept:
                            // The top reduction's node becomes the tree root; the as-cast leaves
                            // it null if that node is not a statement. Both input counters are set
                            // back to their starting values once parsing is complete.
                            m_rootStmt = m_parser.TokenSyntaxNode as SEStatement;
                            scriptTree.Root = m_rootStmt;
                            m_functionInputNo = 0;
                            m_indicatorInputNo = -1;
                            bContinue = true;
                            break;

                        // Token and comment notifications need no work; returning to the loop asks
                        // the engine for its next message.
                        case ParseMessage.TokenRead:
                            break;

                        case ParseMessage.CommentBlockRead:
                            break;

                        case ParseMessage.CommentLineRead:
                            break;
                    }
                }

                // Fin runs only after acceptance, once every reduction has had its chance to
                // record inputs, frequencies and align modes.
                Fin();

                return scriptTree;
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// 規則に対応する構文ノードを作成する
        /// </summary>
        /// <param name="rule">規則番号</param>
        /// <param name="script">スクリプト</param>
        /// <param name="scriptTree">構文木</param>
        /// <returns>構文ノード</returns>
        private SENode ProcessRule(int rule, ScriptDoc script, ELTreeImp scriptTree)
        {
            // Every reduction reported by the engine is mapped here to a node. Children come from
            // GetSENode or GetSEStatement for nonterminals and from GetTokenText or the position
            // helpers for terminals, indexed by the symbol's 0-based place in the rule's
            // right-hand side.
            switch ((RuleConstants)rule)
            {
                case RuleConstants.RULE_LITERAL_TRUE:
                case RuleConstants.RULE_LITERAL_FALSE:
                    // The raw token text is passed unchanged; for strings it still includes the
                    // surrounding quote characters, which later code removes with Substring(1,
                    // Length - 2).
                    return new SEBoolean(this, GetTokenText(0));

                case RuleConstants.RULE_LITERAL_DECLITERAL:
                case RuleConstants.RULE_LITERAL_REALLITERAL:
                    return new SENumber(this, GetTokenText(0));

                case RuleConstants.RULE_LITERAL_STRINGLITERAL:
                    return new SEString(this, GetTokenText(0));

                case RuleConstants.RULE_PROGRAM2:
                    // This rule yields no node, so its parent sees null at that position.
                    return null;

                case RuleConstants.RULE_INPUTDECLSTMT_INPUT_COLON_SEMI:
                    // The declaration statement wraps the node at symbol 2, which is either one
                    // declaration or an SENodeList built by the list rule below.
                    return new SEVarStatement(this, new SENode[] { GetSENode(2) });

                case RuleConstants.RULE_INPUTDECLARATIONLIST_COMMA:
                    // Declaration lists are built left-recursively: the list so far sits at symbol
                    // 0, the comma at 1 and the new item at 2.
                    return new SENodeList(this, new SENode[] { GetSENode(0), GetSENode(2) });

                case RuleConstants.RULE_INPUTDECLARATION_IDENTIFIER_LPAREN_RPAREN:
                case RuleConstants.RULE_INPUTDECLARATION_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_RPAREN:
                case RuleConstants.RULE_INPUTDECLARATION_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_COMMA_RPAREN:
                    {
                        // Token 2 separates the input forms: "(" is a scalar input whose contents
                        // sit at symbol 3, while the bracket form has dimensions at 3, the default
                        // at 6 and, when token 7 is a comma, extra arguments at 8. Token 1 is the
                        // declared name.
                        string strOpen = GetTokenText(2);
                        SEInitType initType = null;
                        SENodeList dimList = null;
                        SENodeList argList = null;
                        SENode nameNode = null;
                        SENode defaultNode = null;
                        SENamedParam namedParam = null;
                        SENode defaultValue;
                        int nLine, nPos;
                        bool bQuickEdit = false;
                        bool bIsInputkind = false;
                        int nInputkind = 0;
                        SENode initValue = null;
                        SENodeList funcKindList = null;
                        ArgSubType subType = default(ArgSubType);
                        string inputName = "";
                        string varName = GetTokenText(1);
                        IVarBase inputVar;
                        SENodeList kindList;
                        string sInitValue;

                        if (strOpen == "(")
                        {
                            // In the parenthesised form a lone type keyword is the whole content
                            // and becomes the function input's declared type.
                            defaultValue = GetSENode(3);
                            if (defaultValue is SEInitType)
                                initType = defaultValue as SEInitType;

                            // Several comma-separated items arrive as one SENodeList. The first
                            // one counts as the default only when CheckType accepts its node kind,
                            // and a unary default must then be a literal (E1028); scanning of the
                            // remaining items starts right after it.
                            if (GetSENode(3) is SENodeList)
                            {
                                argList = GetSENode(3) as SENodeList;
                                int i = 0;
                                if (CheckType(argList[0]))
                                {
                                    defaultNode = argList[0];
                                    if (argList[0] is SEUnaryExpression && !(argList[0] as SEUnaryExpression).IsLiteral)
                                        throw new ELException("E1028", argList[0].LineNumber, argList[0].LinePosition);
                                    i = 1;
                                }

                                for (; i < argList.Count; i++)
                                {
                                    // After the default, at most one type keyword and at most one
                                    // quoted name are allowed, in any order; named parameters may
                                    // repeat and the last one is kept. A second type or name, or
                                    // any other node, throws E1052 with the item's 1-based
                                    // position, so a bad third item reports 3.
                                    if (argList[i] is SEInitType)
                                    {
                                        if (initType != null)
                                            throw new ELException("E1052", argList[i].LineNumber, argList[i].LinePosition, varName, i + 1, argList[i].TokenText);
                                        initType = argList[i] as SEInitType;
                                    }
                                    else if (argList[i] is SEString)
                                    {
                                        if (nameNode != null)
                                            throw new ELException("E1052", argList[i].LineNumber, argList[i].LinePosition, varName, i + 1, argList[i].TokenText);
                                        nameNode = argList[i] as SEString;
                                    }
                                    else if (argList[i] is SENamedParam)
                                    {
                                        namedParam = argList[i] as SENamedParam;
                                    }
                                    else
                                    {
                                        throw new ELException("E1052", argList[i].LineNumber, argList[i].LinePosition, varName, i + 1, argList[i].TokenText);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // In the bracket form the part after the comma is either a list or a
                            // single node; a single node is taken as the display name and must
                            // then pass the string check below.
                            dimList = GetSENode(3) as SENodeList;
                            defaultValue = GetSENode(6);
                            if (defaultValue is SEInitType)
                                initType = defaultValue as SEInitType;

                            if (GetTokenText(7) == ",")
                            {
                                argList = GetSENode(8) as SENodeList;
                                if (argList == null)
                                    nameNode = GetSENode(8);
                            }
                        }

                        // More than four items are refused; the two checks report different
                        // allowed ranges in their message depending on whether a type keyword was
                        // given.
                        if (argList != null && argList.Count > 4 && initType != null)
                            throw new ELException("E1035", argList[1].LineNumber, argList[1].LinePosition, "input", "1 ~ 3");

                        // A display name that is not a quoted string is refused with E1037 as
                        // argument 3 of Input.
                        if (nameNode != null && !(nameNode is SEString))
                            throw new ELException("E1037", nameNode.LineNumber, nameNode.LinePosition, "Input", 3, ELType.String);

                        if (argList != null && argList.Count > 4)
                            throw new ELException("E1035", argList[1].LineNumber, argList[1].LinePosition, "input", "1 ~ 4");

                        // Function scripts must give a type for every input (E1023), and every
                        // other script type may not give one (E1022).
                        if (scriptTree.ScriptType == ScriptType.Function && initType == null)
                            throw new ELException("E1023", 0, 0);

                        if (scriptTree.ScriptType != ScriptType.Function && initType != null)
                            throw new ELException("E1022", initType.LineNumber, initType.LinePosition);

                        // Inputs that reuse a predeclared numeric or condition name are dropped:
                        // no variable, parameter or node is produced, and the parent list sees
                        // null.
                        if (UtilityTranslate.isPreDeclNum(varName) || UtilityTranslate.isPreDeclCond(varName))
                            return null;

                        // The name check runs against the current scope before either branch
                        // creates the variable, so a duplicate or reserved name fails before
                        // anything is registered.
                        VariableCheck(scriptTree.GetCurrentVarMap(), varName, GetTokenLineNumber(2), GetTokenLinePosition(2), (ScriptType)script.Scripttype);

                        // 関数の入力
                        if (scriptTree.ScriptType == ScriptType.Function)
                        {
                            // Errors in the function branch point at the type keyword. The keyword
                            // is lowercased so the cases below match however it was written, and
                            // CheckArrayDim ties array keywords to the presence of dimensions.
                            nLine = initType.LineNumber;
                            nPos = initType.LinePosition;
                            string strInitType = initType.GetELCode().ToLower();
                            CheckArrayDim(strInitType, dimList, nLine, nPos);

                            FunctionParameter funcParam = null;
                            // Each keyword maps to a fixed CreateVar flag pattern: plain and
                            // simple keywords share one, ref keywords set the third flag, series
                            // keywords the first, and array and arrayref keywords share a pattern
                            // that also passes the dimension count. All of them set the fourth
                            // flag, which ordinary variables elsewhere in this file leave false.
                            switch (strInitType)
                            {
                                case "numeric":
                                case "numericsimple":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.Numeric, false, false, false, true, 0, false);
                                    funcParam = new FunctionParameter(inputVar);
                                    break;
                                case "numericref":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.Numeric, false, false, true, true, 0, false);
                                    funcParam = new FunctionParameter(inputVar);
                                    break;
                                case "numericarray":
                                case "numericarrayref":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.Numeric, false, true, true, true, dimList.Count, false);
                                    funcParam = new FunctionParameter(inputVar, dimList);
                                    break;
                                case "numericseries":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.Numeric, true, false, false, true, 0, false);
                                    funcParam = new FunctionParameter(inputVar);
                                    break;
                                case "string":
                                case "stringsimple":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.String, false, false, false, true, 0, false);
                                    funcParam = new FunctionParameter(inputVar);
                                    break;
                                case "stringref":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.String, false, false, true, true, 0, false);
                                    funcParam = new FunctionParameter(inputVar);
                                    break;
                                case "stringarray":
                                case "stringarrayref":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.String, false, true, true, true, dimList.Count, false);
                                    funcParam = new FunctionParameter(inputVar, dimList);
                                    break;
                                case "stringseries":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.String, true, false, false, true, 0, false);
                                    funcParam = new FunctionParameter(inputVar);
                                    break;
                                case "truefalse":
                                case "truefalsesimple":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.TrueFalse, false, false, false, true, 0, false);
                                    funcParam = new FunctionParameter(inputVar);
                                    break;
                                case "truefalseref":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.TrueFalse, false, false, true, true, 0, false);
                                    funcParam = new FunctionParameter(inputVar);
                                    break;
                                case "truefalsearray":
                                case "truefalsearrayref":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.TrueFalse, false, true, true, true, dimList.Count, false);
                                    funcParam = new FunctionParameter(inputVar, dimList);
                                    break;
                                case "truefalseseries":
                                    inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, ELType.TrueFalse, true, false, false, true, 0, false);
                                    funcParam = new FunctionParameter(inputVar);
                                    break;
                                default:
                                    throw new ELException("E1001");
                            }

                            // CreateVar returning null is turned into E1001 at the type keyword's
                            // position.
                            if (inputVar == null)
                                throw new ELException("E1001", nLine, nPos);

                            // When the declaration adds a default, a display name or a named
                            // parameter, the Param record is built here field by field; otherwise
                            // it is derived from the variable alone by IVarBaseToInputParam.
                            if (defaultNode != null || nameNode != null || namedParam != null)
                            {
                                string sDefault = "";
                                if (defaultNode != null)
                                {
                                    sDefault = defaultNode.GetELCode();
                                    // The default node's NodeName picks the argument subtype:
                                    // Field, Expression or Date, with every other node kind
                                    // keeping the enum's default value.
                                    switch (defaultNode.NodeName)
                                    {
                                        case "Field":
                                            subType = ArgSubType.Field;
                                            break;
                                        case "Expression":
                                            subType = ArgSubType.Expression;
                                            break;
                                        case "Date":
                                            subType = ArgSubType.Date;
                                            break;
                                        default:
                                            subType = default(ArgSubType);
                                            break;
                                    }
                                }

                                // The display name is the quoted string without its first and last
                                // character, so a token "Period" in quotes becomes Period; without
                                // a name the variable's own name is used.
                                if (nameNode != null)
                                    inputName = nameNode.TokenText.Substring(1, nameNode.TokenText.Length - 2);
                                else
                                    inputName = inputVar.Name;

                                // Only a named parameter whose Name equals "inputkind" exactly is
                                // honoured here; any other named parameter falls through to a
                                // plain Param.
                                if (namedParam != null && namedParam.Name == "inputkind")
                                {
                                    setInputkind(namedParam, ref funcKindList, ref nInputkind, ref bIsInputkind);
                                    SetInputkindNode(script, funcKindList, inputName, varName, defaultNode, sDefault, subType, bQuickEdit, nInputkind);
                                }
                                else
                                {
                                    // The plain Param copies the variable's type and its series,
                                    // array and ref flags, together with the subtype and default
                                    // text worked out above.
                                    script.ParamList.Add(new Param(inputName, inputVar.Name, inputVar.BaseType, subType, sDefault, inputVar.IsSerial, inputVar.IsArray, inputVar.IsRef));
                                }
                            }
                            else
                            {
                                script.ParamList.Add(ParseHelper.IVarBaseToInputParam(funcParam.GetVar));
                            }

                            // Function inputs are numbered 0, 1, 2 in declaration order within one
                            // parse; the counter is reset by ResetGrammarState and again on
                            // Accept.
                            SEFunctionInput funcInput = new SEFunctionInput(this, funcParam, m_functionInputNo);
                            m_functionInputNo++;
                            return funcInput;
                        }

                        // 指標の入力
                        kindList = null;
                        // Indicator inputs: a list at symbol 3 means a default followed by extras.
                        // For the bracket form the list is read from symbol 6 instead. The default
                        // must be a number, boolean, string, unary, field or constant node,
                        // otherwise E1037 is thrown.
                        if (GetSENode(3) is SENodeList)
                        {
                            SENodeList valueList;
                            if (dimList != null)
                                valueList = GetSENode(6) as SENodeList;
                            else
                                valueList = GetSENode(3) as SENodeList;

                            initValue = valueList[0];
                            if (!(initValue is SENumber) && !(initValue is SEBoolean) && !(initValue is SEString) &&
                                !(initValue is SEUnaryExpression) && !(initValue is SEField) && !(initValue is SEConstant))
                                throw new ELException("E1037", initValue.LineNumber, initValue.LinePosition, "Input", 1, "Numeric/String/TrueFalse");

                            // Each extra must be a quoted name or a named parameter; a later
                            // string replaces an earlier one as the name. quickedit accepts true
                            // or false in any letter case and anything else is E1064, while
                            // inputkind is resolved by setInputkind, which also switches
                            // bIsInputkind on.
                            for (int i = 1; i < valueList.Count; i++)
                            {
                                if (!(valueList[1] is SEString) && !(valueList[1] is SENamedParam))
                                    throw new ELException("E1037", initValue.LineNumber, initValue.LinePosition, "Input", 2, ELType.String + "/NamedParam");

                                if (!(valueList[i] is SEString) && !(valueList[i] is SENamedParam))
                                    throw new ELException("E1037", initValue.LineNumber, initValue.LinePosition, "Input", i + 1, "NamedParam");

                                if (valueList[i] is SEString)
                                    nameNode = valueList[i];

                                if (valueList[i] is SENamedParam)
                                {
                                    SENamedParam param = valueList[i] as SENamedParam;
                                    string strValue = param.Value.TokenText;
                                    if (param.TokenText.ToLower() == "quickedit")
                                    {
                                        if (strValue.ToLower() == "true")
                                            bQuickEdit = true;
                                        else if (strValue.ToLower() == "false")
                                            bQuickEdit = false;
                                        else
                                            throw new ELException("E1064", param.LineNumber, param.LinePosition, "quickedit", ELType.TrueFalse);
                                    }
                                    if (param.TokenText.ToLower() == "inputkind")
                                    {
                                        setInputkind(param, ref kindList, ref nInputkind, ref bIsInputkind);
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Without extras the single value at symbol 3 or 6 is the default.
                            initValue = defaultValue;
                        }

                        // From here on, errors are reported at the default value's position.
                        nLine = initValue.LineNumber;
                        nPos = initValue.LinePosition;
                        // A unary default must be a literal, such as a negative number; every
                        // other default must pass CheckType, otherwise E1028 is thrown.
                        if (initValue is SEUnaryExpression)
                        {
                            if (!(initValue as SEUnaryExpression).IsLiteral)
                                throw new ELException("E1028", nLine, nPos);
                        }
                        else if (!CheckType(initValue))
                        {
                            throw new ELException("E1028", nLine, nPos);
                        }

                        // The input variable takes its type from the default, so a default of 10
                        // gives a numeric input and a default of true a true/false one.
                        inputVar = GetCurrentVarMap(scriptTree).CreateVar(varName, initValue.Type, false, false, false, true, 0, false);
                        // The counter starts at -1 and is incremented before use, so the first
                        // indicator input gets number 0, the second 1.
                        m_indicatorInputNo++;

                        // The subtype is Field for a field default and Expression for a binary
                        // expression; every other default keeps the enum's default.
                        subType = default(ArgSubType);
                        if (initValue is SEField)
                            subType = ArgSubType.Field;
                        else if (initValue is SEBinaryExpression)
                            subType = ArgSubType.Expression;

                        sInitValue = initValue.GetELCode();
                        // True/false defaults are stored as 1 or 0, compared case-insensitively;
                        // any other text of a true/false expression is kept as written.
                        if (initValue.Type == ELType.TrueFalse)
                        {
                            if (sInitValue.ToUpper() == "TRUE")
                                sInitValue = "1";
                            else if (sInitValue.ToUpper() == "FALSE")
                                sInitValue = "0";
                        }

                        // Unlike the function branch, the fallback display name here is the
                        // declared identifier text.
                        if (nameNode != null)
                            inputName = nameNode.TokenText.Substring(1, nameNode.TokenText.Length - 2);
                        else
                            inputName = varName;

                        // With an inputkind the parameter is registered by SetInputkindNode, which
                        // also validates the default against the kind's list; otherwise a plain
                        // Param with kind 0 is added.
                        if (bIsInputkind)
                            SetInputkindNode(script, kindList, inputName, varName, initValue, sInitValue, subType, bQuickEdit, nInputkind);
                        else
                            script.ParamList.Add(new Param(inputName, varName, initValue.Type, subType, sInitValue, false, false, false, bQuickEdit, 0));

                        // The node carries the input variable, its default node and its indicator
                        // input number.
                        return new SEInputArgument(this, inputVar, initValue, m_indicatorInputNo);
                    }

                // Rank names of an array input are created as plain numeric variables on first
                // sight, so the function body can read them; a name that already exists adds
                // nothing. Example: ranks N, M with N new and M existing give a list holding only
                // the node for N.
                case RuleConstants.RULE_INPUTARRAYRANKLIST_COMMA_IDENTIFIER:
                    {
                        string strRankName = GetTokenText(2);
                        if (!GetCurrentVarMap(scriptTree).ContainsKey(strRankName))
                        {
                            GetCurrentVarMap(scriptTree).CreateVar(strRankName, ELType.Numeric, false, false, false, false, 0, false);
                            IVarBase rankVar = GetCurrentVarMap(scriptTree).GetVar(strRankName);
                            return new SENodeList(this, new SENode[] { GetSENode(0), new SEVarNode(this, rankVar, (SENode)null) });
                        }
                        return new SENodeList(this, new SENode[] { GetSENode(0) });
                    }

                case RuleConstants.RULE_INPUTARRAYRANKLIST_IDENTIFIER:
                    {
                        string strRankName = GetTokenText(0);
                        if (!GetCurrentVarMap(scriptTree).ContainsKey(strRankName))
                        {
                            GetCurrentVarMap(scriptTree).CreateVar(strRankName, ELType.Numeric, false, false, false, false, 0, false);
                            IVarBase rankVar = GetCurrentVarMap(scriptTree).GetVar(strRankName);
                            return new SENodeList(this, new SENode[] { new SEVarNode(this, rankVar, (SENode)null) });
                        }
                        // An existing name yields an empty list, so a dimension count taken from
                        // this list counts only newly created rank variables.
                        return new SENodeList(this);
                    }

                case RuleConstants.RULE_INITTYPE_NUMERIC:
                case RuleConstants.RULE_INITTYPE_NUMERICARRAY:
                case RuleConstants.RULE_INITTYPE_NUMERICARRAYREF:
                case RuleConstants.RULE_INITTYPE_NUMERICREF:
                case RuleConstants.RULE_INITTYPE_NUMERICSERIES:
                case RuleConstants.RULE_INITTYPE_NUMERICSIMPLE:
                case RuleConstants.RULE_INITTYPE_STRING:
                case RuleConstants.RULE_INITTYPE_STRINGARRAY:
                case RuleConstants.RULE_INITTYPE_STRINGARRAYREF:
                case RuleConstants.RULE_INITTYPE_STRINGREF:
                case RuleConstants.RULE_INITTYPE_STRINGSERIES:
                case RuleConstants.RULE_INITTYPE_STRINGSIMPLE:
                case RuleConstants.RULE_INITTYPE_TRUEFALSE:
                case RuleConstants.RULE_INITTYPE_TRUEFALSEARRAY:
                case RuleConstants.RULE_INITTYPE_TRUEFALSEARRAYREF:
                case RuleConstants.RULE_INITTYPE_TRUEFALSEREF:
                case RuleConstants.RULE_INITTYPE_TRUEFALSESERIES:
                case RuleConstants.RULE_INITTYPE_TRUEFALSESIMPLE:
                    // The type keyword's text is kept so the function branch can lowercase and
                    // match it.
                    return new SEInitType(this, GetTokenText(0));

                case RuleConstants.RULE_VARDECLSTMT_VARIABLE_COLON_SEMI:
                    // Variable declarations are wrapped the same way as input declarations, around
                    // the node at symbol 2.
                    return new SEVarStatement(this, new SENode[] { GetSENode(2) });

                case RuleConstants.RULE_VARDECLARATIONLIST_COMMA:
                    return new SENodeList(this, new SENode[] { GetSENode(0), GetSENode(2) });

                case RuleConstants.RULE_VARDECLARATION_IDENTIFIER_LPAREN_RPAREN:
                    {
                        // Symbol 0 is the optional intrabarpersist marker and symbol 1 the
                        // optional type keyword; both come from rules that return null when
                        // absent, so a missing marker reads as false and a missing type as null.
                        SENode declType = GetSENode(1);
                        string strVarName = GetTokenText(2);
                        int nLine = GetTokenLineNumber(2);
                        int nPos = GetTokenLinePosition(2);
                        bool bIsIntrabarpersist = GetSENode(0) is SEIntrabarpersist;

                        SENode valueNode = GetSENode(4);
                        // The initial value must be an ordinary expression; a to/downto range or a
                        // comparison-prefix case value is refused with E1029 naming its operator.
                        if (!IsValidExpression(valueNode))
                            throw new ELException("E1029", valueNode.LineNumber, valueNode.LinePosition, GetInvalidExpressionOP(valueNode));

                        ELType type = valueNode.Type;
                        // Without a type keyword the value's type decides, and a value whose type
                        // is the enum default is refused with E1001.
                        if (declType == null)
                        {
                            if (ELTypeExtension.Is(type, default(ELType)))
                                throw new ELException("E1001", nLine, nPos);
                            return CreatVariable(scriptTree, strVarName, type, valueNode, bIsIntrabarpersist, nLine, nPos, (ScriptType)script.Scripttype);
                        }

                        // With a type keyword, its type must equal the value's type (E1016); the
                        // three type checks below all lead to the same creation call.
                        if (declType.Type != type)
                            throw new ELException("E1016", nLine, nPos);

                        if (ELTypeExtension.Is(declType.Type, ELType.Numeric))
                            return CreatVariable(scriptTree, strVarName, type, valueNode, bIsIntrabarpersist, nLine, nPos, (ScriptType)script.Scripttype);
                        if (ELTypeExtension.Is(declType.Type, ELType.String))
                            return CreatVariable(scriptTree, strVarName, type, valueNode, bIsIntrabarpersist, nLine, nPos, (ScriptType)script.Scripttype);
                        if (ELTypeExtension.Is(declType.Type, ELType.TrueFalse))
                            return CreatVariable(scriptTree, strVarName, type, valueNode, bIsIntrabarpersist, nLine, nPos, (ScriptType)script.Scripttype);

                        throw new ELException("E1001", nLine, nPos);
                    }

                case RuleConstants.RULE_ARRAYDECLSTMT_ARRAY_COLON_SEMI:
                    return new SEVarStatement(this, new SENode[] { GetSENode(2) });

                case RuleConstants.RULE_ARRAYDECLARATIONLIST_COMMA:
                    return new SENodeList(this, new SENode[] { GetSENode(0), GetSENode(2) });

                case RuleConstants.RULE_ARRAYDECLARATION_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_RPAREN:
                    {
                        // Unlike the variable rule, the array's type keyword is read as token text
                        // and compared by name.
                        string strDeclType = GetTokenText(1);
                        string strVarName = GetTokenText(2);
                        int nLine = GetTokenLineNumber(2);
                        int nPos = GetTokenLinePosition(2);
                        SENodeList dimNodelist = GetSENode(4) as SENodeList;
                        bool bIsIntrabarpersist = GetSENode(0) is SEIntrabarpersist;

                        // The default value sits at symbol 7 and the dimension list at symbol 4;
                        // the default is checked like any other expression.
                        SENode defaultValue = GetSENode(7);
                        if (!IsValidExpression(defaultValue))
                            throw new ELException("E1029", defaultValue.LineNumber, defaultValue.LinePosition, GetInvalidExpressionOP(defaultValue));

                        ELType type = defaultValue.Type;
                        if (strDeclType == null)
                        {
                            if (type == default(ELType))
                                throw new ELException("E1001", nLine, nPos);
                            return CreateArray(scriptTree, strVarName, type, defaultValue, dimNodelist, bIsIntrabarpersist, nLine, nPos, (ScriptType)script.Scripttype);
                        }

                        // The keyword and the value type must agree: double, float and int accept
                        // only numeric defaults, string only strings and bool only true/false.
                        // Example: a double array with a quoted default fails with E1016.
                        string strType = strDeclType.ToLower();
                        if ((strType == "double" || strType == "float" || strType == "int") && type == ELType.Numeric)
                            return CreateArray(scriptTree, strVarName, type, defaultValue, dimNodelist, bIsIntrabarpersist, nLine, nPos, (ScriptType)script.Scripttype);
                        if (strType == "string" && type == ELType.String)
                            return CreateArray(scriptTree, strVarName, type, defaultValue, dimNodelist, bIsIntrabarpersist, nLine, nPos, (ScriptType)script.Scripttype);
                        if (strType == "bool" && type == ELType.TrueFalse)
                            return CreateArray(scriptTree, strVarName, type, defaultValue, dimNodelist, bIsIntrabarpersist, nLine, nPos, (ScriptType)script.Scripttype);

                        throw new ELException("E1016", nLine, nPos);
                    }

                case RuleConstants.RULE_ARRAYRANKLIST_COMMA_DECLITERAL:
                    // Array dimensions are decimal literals, each kept as an SENumber in the rank
                    // list, left-recursively like other lists.
                    return new SENodeList(this, new SENode[] { GetSENode(0), new SENumber(this, GetTokenText(2)) });

                case RuleConstants.RULE_ARRAYRANKLIST_DECLITERAL:
                    return new SENodeList(this, new SENode[] { new SENumber(this, GetTokenText(0)) });

                case RuleConstants.RULE_ARRAYRANKLIST:
                    // An empty rank list is allowed; CreateArray then treats the array as
                    // one-dimensional.
                    return new SENodeList(this);

                case RuleConstants.RULE_DECLTYPE_INT:
                case RuleConstants.RULE_DECLTYPE_FLOAT:
                case RuleConstants.RULE_DECLTYPE_DOUBLE:
                case RuleConstants.RULE_DECLTYPE_STRING:
                case RuleConstants.RULE_DECLTYPE_BOOL:
                    // Variable type keywords all map to SEDeclType; the specific type is read from
                    // the node's Type when the declaration is checked.
                    return new SEDeclType(this);

                case RuleConstants.RULE_DECLTYPE:
                case RuleConstants.RULE_INTRABARPERSIST:
                    // Absent optional parts produce null, which callers test with type checks such
                    // as "is SEIntrabarpersist".
                    return null;

                case RuleConstants.RULE_INTRABARPERSIST_INTRABARPERSIST:
                    return new SEIntrabarpersist(this);

                case RuleConstants.RULE_STATEMENTS:
                    // Statement lists combine the list so far with the next statement, both read
                    // as statements.
                    return new SEStatementList(this, GetSEStatement(0), GetSEStatement(1));

                case RuleConstants.RULE_EMPTYSTATEMENT_SEMI:
                    return new SEEmptyStatement(this);

                case RuleConstants.RULE_RETURNELEMENT_RETURN:
                case RuleConstants.RULE_RETURNSTATEMENT_RETURN_SEMI:
                    return new SEReturnStatement(this);

                case RuleConstants.RULE_BLOCK_BEGIN_END:
                case RuleConstants.RULE_BLOCKSEMI_BEGIN_END:
                    // A begin/end block with nothing inside gets a null body.
                    return new SEBlockStatement(this, null);

                case RuleConstants.RULE_BLOCK_BEGIN_END2:
                case RuleConstants.RULE_BLOCKSEMI_BEGIN_END_SEMI:
                    return new SEBlockStatement(this, GetSEStatement(1));

                case RuleConstants.RULE_IFELEMENT_IF_THEN:
                case RuleConstants.RULE_IFSTATEMENT_IF_THEN_SEMI:
                    {
                        // The condition is symbol 1 and the then-branch symbol 3; the if forms
                        // pass null as the else-branch.
                        SENode condition = GetSENode(1);
                        if (!IsValidExpression(condition))
                            throw new ELException("E1029", condition.LineNumber, condition.LinePosition, GetInvalidExpressionOP(condition));
                        return new SEIfStatement(this, condition, GetSENode(3), null);
                    }

                case RuleConstants.RULE_IFELEMENT_IF_THEN_ELSE:
                case RuleConstants.RULE_IFELSESTATEMENT_IF_THEN_ELSE_SEMI:
                    {
                        SENode condition = GetSENode(1);
                        if (!IsValidExpression(condition))
                            throw new ELException("E1029", condition.LineNumber, condition.LinePosition, GetInvalidExpressionOP(condition));
                        // The else-branch is symbol 5, after the condition at 1 and the
                        // then-branch at 3.
                        return new SEIfStatement(this, condition, GetSENode(3), GetSENode(5));
                    }

                case RuleConstants.RULE_ONCESTATEMENT_ONCE:
                    {
                        // A once statement with a condition checks it like any other expression,
                        // and its body at symbol 2 must not be an empty statement (E1046).
                        SENode condition = GetSENode(1);
                        if (!IsValidExpression(condition))
                            throw new ELException("E1029", condition.LineNumber, condition.LinePosition, GetInvalidExpressionOP(condition));
                        SEStatement statement = GetSEStatement(2);
                        if (!IsValidControlFlowStatement(statement))
                            throw new ELException("E1046", statement.LineNumber, statement.LinePosition);
                        return new SEOnceStatement(this, condition, statement);
                    }

                case RuleConstants.RULE_ONCESTATEMENT_ONCE2:
                    {
                        // The unconditional once form passes null as its condition.
                        SEStatement statement = GetSEStatement(1);
                        if (!IsValidControlFlowStatement(statement))
                            throw new ELException("E1046", statement.LineNumber, statement.LinePosition);
                        return new SEOnceStatement(this, null, statement);
                    }

                case RuleConstants.RULE_SWITCHSTATEMENT_SWITCH_BEGIN_END_SEMI:
                    {
                        // The switch value at symbol 1 is checked like any other expression; the
                        // case list is symbol 3.
                        SENode condition = GetSENode(1);
                        if (!IsValidExpression(condition))
                            throw new ELException("E1029", condition.LineNumber, condition.LinePosition, GetInvalidExpressionOP(condition));
                        return new SESwitchStatement(this, condition, GetSEStatement(3));
                    }

                case RuleConstants.RULE_CASESTATEMENTS:
                    return new SEStatementList(this, GetSEStatement(0), GetSEStatement(1));

                case RuleConstants.RULE_CASESTATEMENT_DEFAULT_COLON:
                    {
                        SEStatement statement = GetSEStatement(2);
                        if (!IsValidControlFlowStatement(statement))
                            throw new ELException("E1046", statement.LineNumber, statement.LinePosition);
                        // The default label carries no values, only its body.
                        return new SECaseStatement(this, SECaseStatement.CASETYPE.isDefault, null, statement);
                    }

                case RuleConstants.RULE_CASESTATEMENT_CASE_COLON:
                    {
                        // Case values are not put through IsValidExpression, so the
                        // comparison-prefix and to/downto forms refused elsewhere are accepted
                        // here.
                        SENodeList caseValues = new SENodeList(this, new SENode[] { GetSENode(1) });
                        SEStatement statement = GetSEStatement(3);
                        if (!IsValidControlFlowStatement(statement))
                            throw new ELException("E1046", statement.LineNumber, statement.LinePosition);
                        return new SECaseStatement(this, SECaseStatement.CASETYPE.argu, caseValues, statement);
                    }

                case RuleConstants.RULE_ASSIGNMENTSTATEMENT_IDENTIFIER:
                case RuleConstants.RULE_ASSIGNMENTSTATEMENTSEMI_IDENTIFIER_SEMI:
                    {
                        // The scope map is read once up front because the own-name check below
                        // must look at the current scope alone.
                        VarMap currVarMap = scriptTree.GetCurrentVarMap();
                        string strName = GetTokenText(0);
                        int nLine = GetTokenLineNumber(0);
                        int nPos = GetTokenLinePosition(0);

                        // RetMsg and RetSound assignments become calls rather than variable
                        // writes, except inside a function script named RetMsg or RetSound itself,
                        // where the name falls through to normal lookup. Names are compared
                        // lowercased.
                        if (strName.ToLower() == "retmsg")
                        {
                            if ((ScriptType)script.Scripttype != ScriptType.Function || script.Name.ToLower() != "retmsg")
                                return new SEFuncExpStatement(this, new SERetMsg(this, GetSENode(2), script));
                        }
                        if (strName.ToLower() == "retsound")
                        {
                            if ((ScriptType)script.Scripttype != ScriptType.Function || script.Name.ToLower() != "retsound")
                                return new SEFuncExpStatement(this, new SERetSound(this, GetSENode(2), script));
                        }

                        // Target lookup order: a predeclared name (created on first use), then a
                        // declared variable, then the script's return value; otherwise E1008. The
                        // predeclared step runs first so that such a variable exists before GetVar
                        // is asked for it.
                        IVarBase targetVar = HandlePreDeclaredVar(strName, script, scriptTree);
                        if (targetVar == null)
                            targetVar = GetCurrentVarMap(scriptTree).GetVar(strName);
                        if (targetVar == null)
                            targetVar = HandleReturnValue(strName, script, scriptTree);
                        if (targetVar == null)
                            throw new ELException("E1008", nLine, nPos, strName);

                        // An indicator may not assign to its own name unless the current scope
                        // declares a variable of that name (E1030); the position comes from the
                        // engine instead of the token.
                        if (targetVar.Name == script.Name && (ScriptType)script.Scripttype == ScriptType.Indicator && currVarMap.GetVar(targetVar.Name) == null)
                            throw new ELException("E1030", m_parser.LineNumber, m_parser.LinePosition, script.Name, ScriptTypeStr.GetScriptTypeStr((ScriptType)script.Scripttype));

                        SENode valueNode = GetSENode(2);
                        if (!IsValidExpression(valueNode))
                            throw new ELException("E1029", valueNode.LineNumber, valueNode.LinePosition, GetInvalidExpressionOP(valueNode));

                        // Symbol 1 is the assignment operator node; a null index list marks a
                        // whole-variable assignment.
                        return new SEAssignmentStatement(this, targetVar, GetSENode(1), valueNode, (SENodeList)null, (ScriptType)script.Scripttype);
                    }

                case RuleConstants.RULE_ASSIGNMENTSTATEMENT_IDENTIFIER_LBRACKET_RBRACKET:
                case RuleConstants.RULE_ASSIGNMENTSTATEMENTSEMI_IDENTIFIER_LBRACKET_RBRACKET_SEMI:
                    {
                        int nLine = GetTokenLineNumber(0);
                        int nPos = GetTokenLinePosition(0);
                        string strName = GetTokenText(0);

                        // Element assignments resolve the target like plain assignments but skip
                        // the return-value step.
                        IVarBase targetVar = HandlePreDeclaredVar(strName, script, scriptTree);
                        if (targetVar == null)
                            targetVar = GetCurrentVarMap(scriptTree).GetVar(strName);
                        if (targetVar == null)
                            throw new ELException("E1008", nLine, nPos, strName);

                        SENode indexNode = GetSENode(2);
                        // A series that is not an array gets E1032 and any other non-array E1033;
                        // the series test comes first so series get the more specific error.
                        if (targetVar.IsSerial && !targetVar.IsArray)
                            throw new ELException("E1032", indexNode.LineNumber, indexNode.LinePosition);
                        if (!targetVar.IsArray)
                            throw new ELException("E1033", indexNode.LineNumber, indexNode.LinePosition, strName);

                        SENode valueNode = GetSENode(5);
                        if (!IsValidExpression(valueNode))
                            throw new ELException("E1029", valueNode.LineNumber, valueNode.LinePosition, GetInvalidExpressionOP(valueNode));

                        // The indices at symbol 2 are wrapped in a list and each one is checked
                        // like an ordinary expression.
                        SENodeList indices = new SENodeList(this, new SENode[] { GetSENode(2) });
                        foreach (SENode index in indices)
                        {
                            if (!IsValidExpression(index))
                                throw new ELException("E1029", index.LineNumber, index.LinePosition, GetInvalidExpressionOP(index));
                        }

                        return new SEAssignmentStatement(this, targetVar, GetSENode(4), valueNode, indices, (ScriptType)script.Scripttype);
                    }

                case RuleConstants.RULE_ASSIGNMETHOD_EQ:
                case RuleConstants.RULE_ASSIGNMETHOD_PLUSEQ:
                case RuleConstants.RULE_ASSIGNMETHOD_MINUSEQ:
                case RuleConstants.RULE_ASSIGNMETHOD_TIMESEQ:
                case RuleConstants.RULE_ASSIGNMETHOD_DIVEQ:
                    // The operator's token text, such as += or -=, is kept so the statement node
                    // can tell the assignment methods apart.
                    return new SEAssignMethod(this, GetTokenText(0));

                case RuleConstants.RULE_WHILESTATEMENT_WHILE:
                    {
                        // The loop condition is checked like any other expression, and the body
                        // may not be an empty statement.
                        SENode condition = GetSENode(1);
                        if (!IsValidExpression(condition))
                            throw new ELException("E1029", condition.LineNumber, condition.LinePosition, GetInvalidExpressionOP(condition));
                        SEStatement statement = GetSEStatement(2);
                        if (!IsValidControlFlowStatement(statement))
                            throw new ELException("E1046", statement.LineNumber, statement.LinePosition);
                        return new SEWhileStatement(this, condition, statement);
                    }

                case RuleConstants.RULE_REPEATSTATEMENT_REPEAT_UNTIL_SEMI:
                    {
                        // In repeat ... until, the body is symbol 1 and the condition symbol 3,
                        // the reverse order of while.
                        SENode condition = GetSENode(3);
                        if (!IsValidExpression(condition))
                            throw new ELException("E1029", condition.LineNumber, condition.LinePosition, GetInvalidExpressionOP(condition));
                        SEStatement statement = GetSEStatement(1);
                        if (!IsValidControlFlowStatement(statement))
                            throw new ELException("E1046", statement.LineNumber, statement.LinePosition);
                        return new SERepeatStatement(this, condition, statement);
                    }

                case RuleConstants.RULE_FORELEMENT_FOR_IDENTIFIER_EQ:
                case RuleConstants.RULE_FORSTATEMENT_FOR_IDENTIFIER_EQ_SEMI:
                    {
                        // The loop variable resolves through the predeclared names and then the
                        // current scope, without the return-value step used by plain assignments.
                        string strName = GetTokenText(1);
                        int nLine = GetTokenLineNumber(1);
                        int nPos = GetTokenLinePosition(1);

                        IVarBase loopVar = HandlePreDeclaredVar(strName, script, scriptTree);
                        if (loopVar == null)
                            loopVar = GetCurrentVarMap(scriptTree).GetVar(strName);
                        if (loopVar == null)
                            throw new ELException("E1008", nLine, nPos, strName);

                        SEStatement statement = GetSEStatement(4);
                        if (!IsValidControlFlowStatement(statement))
                            throw new ELException("E1046", statement.LineNumber, statement.LinePosition);
                        // The range at symbol 3 is the to/downto expression; it is passed without
                        // IsValidExpression, since that check would refuse exactly this node kind.
                        return new SEForStatement(this, loopVar, GetSENode(3), statement, true);
                    }

                case RuleConstants.RULE_BREAKELEMENT_BREAK:
                case RuleConstants.RULE_BREAKSTATEMENT_SEMI:
                    return new SEBreakStatement(this);

                case RuleConstants.RULE_EXPRESSION_TO:
                case RuleConstants.RULE_EXPRESSION_DOWNTO:
                    // To/downto ranges get their own node kind so that IsValidExpression can
                    // refuse them wherever an ordinary value is expected.
                    return new SEBinaryExpression_Case_For(this, GetSENode(0), GetTokenText(1), GetSENode(2));

                case RuleConstants.RULE_OREXP_OR:
                case RuleConstants.RULE_XOREXP_XOR:
                case RuleConstants.RULE_ANDEXP_AND:
                case RuleConstants.RULE_EQUALITYEXP_EQ:
                case RuleConstants.RULE_EQUALITYEXP_LTGT:
                case RuleConstants.RULE_COMPAREEXP_LT:
                case RuleConstants.RULE_COMPAREEXP_GT:
                case RuleConstants.RULE_COMPAREEXP_LTEQ:
                case RuleConstants.RULE_COMPAREEXP_GTEQ:
                case RuleConstants.RULE_ADDEXP_PLUS:
                case RuleConstants.RULE_ADDEXP_MINUS:
                case RuleConstants.RULE_MULTIEXP_TIMES:
                case RuleConstants.RULE_MULTIEXP_DIV:
                    {
                        // Both operands are validated before the node is built, so a range or
                        // case-prefix form nested inside arithmetic or logic is refused with
                        // E1029.
                        SENode operand = GetSENode(0);
                        if (!IsValidExpression(operand))
                            throw new ELException("E1029", operand.LineNumber, operand.LinePosition, GetInvalidExpressionOP(operand));
                        operand = GetSENode(2);
                        if (!IsValidExpression(operand))
                            throw new ELException("E1029", operand.LineNumber, operand.LinePosition, GetInvalidExpressionOP(operand));
                        return new SEBinaryExpression(this, GetSENode(0), GetTokenText(1), GetSENode(2));
                    }

                case RuleConstants.RULE_COMPAREEXP_CROSSESABOVE:
                case RuleConstants.RULE_COMPAREEXP_CROSSESOVER:
                    {
                        // Crossing operators are rewritten as calls to CrossOver with the left and
                        // right operands, so a crosses above b becomes CrossOver(a, b); lookup
                        // goes through HandleFuncReference, so a user function with that name is
                        // tried first.
                        SENodeList crossArgs = new SENodeList(this, new SENode[] { GetSENode(0), GetSENode(2) });
                        return HandleFuncReference("CrossOver", script, crossArgs, GetTokenLineNumber(1), GetTokenLinePosition(1));
                    }

                case RuleConstants.RULE_COMPAREEXP_CROSSESBELOW:
                case RuleConstants.RULE_COMPAREEXP_CROSSESUNDER:
                    {
                        SENodeList crossArgs = new SENodeList(this, new SENode[] { GetSENode(0), GetSENode(2) });
                        // Crosses below and crosses under both become CrossUnder with the same two
                        // operands in the same order.
                        return HandleFuncReference("CrossUnder", script, crossArgs, GetTokenLineNumber(1), GetTokenLinePosition(1));
                    }

                case RuleConstants.RULE_UNARYEXP_MINUS:
                case RuleConstants.RULE_UNARYEXP_PLUS:
                case RuleConstants.RULE_UNARYEXP_NOT:
                    // Plain unary operators keep the operator text and the operand at symbol 1.
                    return new SEUnaryExpression(this, GetTokenText(0), GetSENode(1));

                case RuleConstants.RULE_UNARYEXP_LT:
                case RuleConstants.RULE_UNARYEXP_GT:
                case RuleConstants.RULE_UNARYEXP_LTEQ:
                case RuleConstants.RULE_UNARYEXP_GTEQ:
                case RuleConstants.RULE_UNARYEXP_LTGT:
                case RuleConstants.RULE_UNARYEXP_EQ:
                    // Comparison-prefix unary forms become SEUnaryExpression_Case, which is
                    // refused wherever IsValidExpression is applied.
                    return new SEUnaryExpression_Case(this, GetTokenText(0), GetSENode(1));

                case RuleConstants.RULE_FUNCTIONEXP_IDENTIFIER_LPAREN_RPAREN:
                    {
                        // Every argument is validated before the call is resolved.
                        string strName = GetTokenText(0);
                        SENodeList args = new SENodeList(this, new SENode[] { GetSENode(2) });
                        foreach (SENode arg in args)
                        {
                            if (!IsValidExpression(arg))
                                throw new ELException("E1029", arg.LineNumber, arg.LinePosition, GetInvalidExpressionOP(arg));
                        }

                        // Plot, output-field and set-output-name names are caught by name before
                        // function lookup, so they never reach user functions or built-ins.
                        if (UtilityTranslate.isPlot(strName))
                            return new SEPlot(this, strName, args, (SENode)null);
                        if (UtilityTranslate.isOutputField(strName))
                            return new SEOutputField(this, strName, args);
                        if (UtilityTranslate.isSetOutputName(strName))
                            return new SESetOutputName(this, strName, args);

                        // These names build the helper nodes used as inputkind values; SymbolPrice
                        // yields its argument list as it is instead of a dedicated node.
                        string strUpperName = strName.ToUpper();
                        if (strUpperName == "DICT")
                            return new SEDictNode(this, args);
                        if (strUpperName == "SYMBOLPRICE")
                            return args;
                        if (strUpperName == "NUMRANGE")
                            return new SENumRangeNode(this, args);
                        if (strUpperName == "DATERANGE")
                            return new SEDateRangeNode(this, args);
                        if (strUpperName == "EXCHANGERANGE")
                            return new SEExchangeRangeNode(this, args);

                        return HandleFuncReference(strName, script, args, GetTokenLineNumber(0), GetTokenLinePosition(0));
                    }

                case RuleConstants.RULE_FUNCTIONEXPSEMI_IDENTIFIER_LBRACKET_RBRACKET_SEMI:
                    {
                        // Exactly one look-back index is allowed (E1034 otherwise); the call is
                        // resolved with an empty argument list and then turned into a
                        // back-reference node.
                        string strName = GetTokenText(0);
                        SENodeList backRefs = new SENodeList(this, new SENode[] { GetSENode(2) });
                        if (backRefs.Count != 1)
                            throw new ELException("E1034", GetTokenLineNumber(0), GetTokenLinePosition(0));

                        SENode func = HandleFuncReference(strName, script, new SENodeList(this), GetTokenLineNumber(0), GetTokenLinePosition(0));
                        return new SEFuncExpStatement(this, func.NodeToBackRef(this, backRefs[0]));
                    }

                case RuleConstants.RULE_FUNCTIONEXPSEMI_IDENTIFIER_LPAREN_RPAREN_LBRACKET_RBRACKET_SEMI:
                    {
                        string strName = GetTokenText(0);
                        // Here the look-back index list is symbol 5, after the argument list at
                        // symbol 2.
                        SENodeList backRefs = new SENodeList(this, new SENode[] { GetSENode(5) });
                        if (backRefs.Count != 1)
                            throw new ELException("E1034", GetTokenLineNumber(0), GetTokenLinePosition(0));

                        SENodeList args = new SENodeList(this, new SENode[] { GetSENode(2) });
                        foreach (SENode arg in args)
                        {
                            if (!IsValidExpression(arg))
                                throw new ELException("E1029", arg.LineNumber, arg.LinePosition, GetInvalidExpressionOP(arg));
                        }

                        if (UtilityTranslate.isPlot(strName))
                            return new SEPlot(this, strName, args, backRefs[0]);
                        if (UtilityTranslate.isOutputField(strName))
                            return new SEOutputField(this, strName, args);
                        if (UtilityTranslate.isSetOutputName(strName))
                            return new SESetOutputName(this, strName, args);
                        // NoPlot with an index is handled here by name, before the general
                        // function lookup; its index is kept as the node's back-reference.
                        if (strName.ToUpper().Equals("NOPLOT"))
                            return new SENoPlot(this, args, backRefs[0]);

                        SENode func = HandleFuncReference(strName, script, args, GetTokenLineNumber(0), GetTokenLinePosition(0));
                        return new SEFuncExpStatement(this, func.NodeToBackRef(this, backRefs[0]));
                    }

                case RuleConstants.RULE_FUNCTIONEXPSEMI_IDENTIFIER_LBRACKET_RBRACKET_LPAREN_RPAREN_SEMI:
                    {
                        string strName = GetTokenText(0);
                        // In this form the look-back index comes before the arguments, at symbol
                        // 2, and is checked like an ordinary expression.
                        SENode backRef = GetSENode(2);
                        if (!IsValidExpression(backRef))
                            throw new ELException("E1029", backRef.LineNumber, backRef.LinePosition, GetInvalidExpressionOP(backRef));

                        SENodeList args = new SENodeList(this, new SENode[] { GetSENode(5) });
                        foreach (SENode arg in args)
                        {
                            if (!IsValidExpression(arg))
                                throw new ELException("E1029", arg.LineNumber, arg.LinePosition, GetInvalidExpressionOP(arg));
                        }

                        if (UtilityTranslate.isPlot(strName))
                            return new SEPlot(this, strName, args, backRef);
                        if (UtilityTranslate.isOutputField(strName))
                            return new SEOutputField(this, strName, args);
                        if (UtilityTranslate.isSetOutputName(strName))
                            return new SESetOutputName(this, strName, args);
                        if (strName.ToUpper().Equals("NOPLOT"))
                            return new SENoPlot(this, args, backRef);

                        SENode func = HandleFuncReference(strName, script, args, GetTokenLineNumber(0), GetTokenLinePosition(0));
                        return new SEFuncExpStatement(this, func.NodeToBackRef(this, backRef));
                    }

                case RuleConstants.RULE_VALUE_IDENTIFIER:
                    // Identifier resolution differs between function scripts and the rest, so it
                    // is handed to the dispatcher.
                    return HandleIdentifierReference(GetTokenText(0), script, scriptTree, GetTokenLineNumber(0), GetTokenLinePosition(0));

                case RuleConstants.RULE_VALUE_DEFAULT:
                    return new SEDefault(this);

                case RuleConstants.RULE_VALUE_LPAREN_RPAREN:
                    {
                        // Parentheses add no node of their own; the inner expression is returned,
                        // and the grouping is already fixed by the tree's shape.
                        SENode inner = GetSENode(1);
                        if (!IsValidExpression(inner))
                            throw new ELException("E1029", inner.LineNumber, inner.LinePosition, GetInvalidExpressionOP(inner));
                        return inner;
                    }

                case RuleConstants.RULE_VALUE_LBRACKET_RBRACKET:
                    {
                        SENode inner = GetSENode(1);
                        if (!IsValidExpression(inner))
                            throw new ELException("E1029", inner.LineNumber, inner.LinePosition, GetInvalidExpressionOP(inner));
                        // Square brackets around a value produce a bracket list holding that
                        // single value.
                        return new SEBracketNodeList(this, new SENode[] { inner });
                    }

                case RuleConstants.RULE_ARGUMENTS4:
                    // An empty argument list yields null; callers wrap it in an SENodeList and
                    // HandleUserFuncCall turns a null list into an empty one.
                    return null;

                case RuleConstants.RULE_ARGUMENTS_COMMA:
                case RuleConstants.RULE_ARGUMENTS_COMMA2:
                case RuleConstants.RULE_ARGUMENTS_COMMA3:
                    return new SENodeList(this, new SENode[] { GetSENode(0), GetSENode(2) });

                case RuleConstants.RULE_NAMEDPARAMETER_IDENTIFIER_COLONEQ:
                    {
                        // A named parameter is wrapped in a one-item list so the argument-list
                        // rules can join it with other arguments.
                        SENamedParam namedParam = new SENamedParam(this, GetTokenText(0), GetSENode(2));
                        return new SENodeList(this, new SENode[] { namedParam });
                    }

                case RuleConstants.RULE_FUNCTIONEXPSEMI_IDENTIFIER_LPAREN_RPAREN_SEMI:
                    {
                        string strName = GetTokenText(0);
                        SENodeList args = new SENodeList(this, new SENode[] { GetSENode(2) });
                        foreach (SENode arg in args)
                        {
                            if (!IsValidExpression(arg))
                                throw new ELException("E1029", arg.LineNumber, arg.LinePosition, GetInvalidExpressionOP(arg));
                        }

                        // As a statement, plot and output names bypass the helper-node names such
                        // as Dict; everything else goes through HandleFuncReference and is wrapped
                        // as an expression statement.
                        SENode func;
                        if (UtilityTranslate.isPlot(strName))
                            func = new SEPlot(this, strName, args, (SENode)null);
                        else if (UtilityTranslate.isOutputField(strName))
                            func = new SEOutputField(this, strName, args);
                        else if (UtilityTranslate.isSetOutputName(strName))
                            func = new SESetOutputName(this, strName, args);
                        else
                            func = HandleFuncReference(strName, script, args, GetTokenLineNumber(0), GetTokenLinePosition(0));

                        return new SEFuncExpStatement(this, func);
                    }

                case RuleConstants.RULE_ELEMENT_IDENTIFIER:
                case RuleConstants.RULE_FUNCTIONEXPSEMI_IDENTIFIER_SEMI:
                    {
                        // A bare name used as a statement is resolved as a function call with no
                        // arguments.
                        SENode func = HandleFuncReference(GetTokenText(0), script, null, GetTokenLineNumber(0), GetTokenLinePosition(0));
                        return new SEFuncExpStatement(this, func);
                    }

                case RuleConstants.RULE_VALUE_LBRACKET_RBRACKET2:
                    {
                        // A reference followed by brackets is either an array element access or a
                        // look-back to an earlier value.
                        SENode node = GetSENode(0);
                        if (node is SEVarRefNode)
                        {
                            SEVarRefNode varRef = node as SEVarRefNode;
                            IVarBase refVar = varRef.GetVar;
                            if (refVar == null)
                                throw new ELException("E1008", node.LineNumber, node.LinePosition, node.GetELCode());

                            // Bracketing an input turns it into a series input: its Param entry,
                            // found by variable name, and the variable itself are both flagged
                            // serial.
                            if (refVar.IsInput)
                            {
                                script.ParamList.GetChilds<Param>().Find(s => s.varname.Equals(refVar.Name)).isSerial = true;
                                refVar.IsSerial = true;
                            }

                            // Bracketing a non-array ref variable marks the whole script serial.
                            if (refVar.IsRef && !refVar.IsArray)
                                script.IsSerial = true;

                            // An array referenced without indices takes the bracket contents as
                            // indices, each checked as an expression; the result is a new
                            // reference node, not a back-reference.
                            if (refVar.IsArray && varRef.GetListIndices == null)
                            {
                                SENodeList indices = new SENodeList(this, new SENode[] { GetSENode(2) });
                                foreach (SENode index in indices)
                                {
                                    if (!IsValidExpression(index))
                                        throw new ELException("E1029", index.LineNumber, index.LinePosition, GetInvalidExpressionOP(index));
                                }
                                return new SEVarRefNode(this, refVar, indices);
                            }

                            // A non-serial input referenced with brackets is refused with E1020.
                            if (!refVar.IsSerial && refVar.IsInput)
                                throw new ELException("E1020", node.LineNumber, node.LinePosition);

                            // A look-back on the script's own name, compared case-insensitively,
                            // flags that the return value is read from earlier bars.
                            if (node.TokenText.ToUpper() == script.Name.ToUpper())
                                script.IsBackRefRetVal = true;

                            return node.NodeToBackRef(this, GetSENode(2));
                        }
                        // Anything other than a variable reference is turned into a back-reference
                        // on the node itself.
                        return node.NodeToBackRef(this, GetSENode(2));
                    }

                case RuleConstants.RULE_PROGRAM:
                case RuleConstants.RULE_INPUTDECLARATIONLIST:
                case RuleConstants.RULE_VARDECLARATIONLIST:
                case RuleConstants.RULE_ARRAYDECLARATIONLIST:
                case RuleConstants.RULE_STATEMENTS2:
                case RuleConstants.RULE_STATEMENT:
                case RuleConstants.RULE_STATEMENT2:
                case RuleConstants.RULE_STATEMENT3:
                case RuleConstants.RULE_STATEMENT4:
                case RuleConstants.RULE_STATEMENT5:
                case RuleConstants.RULE_STATEMENT6:
                case RuleConstants.RULE_STATEMENT7:
                case RuleConstants.RULE_STATEMENT8:
                case RuleConstants.RULE_STATEMENT9:
                case RuleConstants.RULE_STATEMENT10:
                case RuleConstants.RULE_STATEMENT11:
                case RuleConstants.RULE_STATEMENT12:
                case RuleConstants.RULE_STATEMENT13:
                case RuleConstants.RULE_STATEMENT14:
                case RuleConstants.RULE_STATEMENT15:
                case RuleConstants.RULE_ELEMENT:
                case RuleConstants.RULE_ELEMENT2:
                case RuleConstants.RULE_ELEMENT3:
                case RuleConstants.RULE_ELEMENT4:
                case RuleConstants.RULE_ELEMENT5:
                case RuleConstants.RULE_ELEMENT6:
                case RuleConstants.RULE_CASESTATEMENTS2:
                case RuleConstants.RULE_EXPRESSION:
                case RuleConstants.RULE_OREXP:
                case RuleConstants.RULE_XOREXP:
                case RuleConstants.RULE_ANDEXP:
                case RuleConstants.RULE_EQUALITYEXP:
                case RuleConstants.RULE_COMPAREEXP:
                case RuleConstants.RULE_ADDEXP:
                case RuleConstants.RULE_MULTIEXP:
                case RuleConstants.RULE_UNARYEXP:
                case RuleConstants.RULE_ARGUMENTS:
                case RuleConstants.RULE_ARGUMENTS2:
                case RuleConstants.RULE_ARGUMENTS3:
                case RuleConstants.RULE_VALUE:
                case RuleConstants.RULE_VALUE2:
                    // Pass-through rules are expected to be trimmed by the engine, so reaching one
                    // means the grammar and this switch disagree; rule values not listed at all
                    // fall to the default case.
                    throw new Exception(string.Format("Unexpected Rule:{0}", rule));

                default:
                    throw new Exception("Missing rule definition");
            }
        }

        /// <summary>
        /// 入力型と配列次元の整合性を調べる
        /// </summary>
        private void CheckArrayDim(string strInitType, SENodeList dim, int nLine, int nPos)
        {
            // The test is a substring match on the lowercased keyword, so numericarray and
            // numericarrayref both count as arrays. Example: numericarray without dimensions gives
            // E1048, numeric with dimensions gives E1049.
            if (strInitType.Contains("array") && dim == null)
                throw new ELException("E1048", nLine, nPos);

            if (!strInitType.Contains("array") && dim != null)
                throw new ELException("E1049", nLine, nPos);
        }

        /// <summary>
        /// inputkind指定を解釈する
        /// </summary>
        private void setInputkind(SENamedParam _namedParamNode, ref SENodeList nodeList, ref int nInputkind, ref bool bIsInputkind)
        {
            // The flag is set before the switch, so it is already true even when the kind name is
            // refused with E1069.
            bIsInputkind = true;
            // The kind is picked from the upper-cased token text of the value, so letter case does
            // not matter. Dict maps to 1, NumRange to 2, SymbolPrice to 3 with no list, DateRange
            // to 4 and ExchangeRange to 5; all but SymbolPrice take their allowed values from the
            // matching helper node.
            switch (_namedParamNode.Value.TokenText.ToUpper())
            {
                case "DICT":
                    nodeList = (_namedParamNode.Value as SEDictNode).getList();
                    nInputkind = 1;
                    return;
                case "NUMRANGE":
                    nodeList = (_namedParamNode.Value as SENumRangeNode).getList();
                    nInputkind = 2;
                    return;
                case "SYMBOLPRICE":
                    nInputkind = 3;
                    return;
                case "DATERANGE":
                    nodeList = (_namedParamNode.Value as SEDateRangeNode).getList();
                    nInputkind = 4;
                    return;
                case "EXCHANGERANGE":
                    nodeList = (_namedParamNode.Value as SEExchangeRangeNode).getList();
                    nInputkind = 5;
                    return;
                default:
                    throw new ELException("E1069", _namedParamNode.LineNumber, _namedParamNode.LinePosition, _namedParamNode.Value, "Dict/NumRange/Symbolprice/DateRange/Exchange");
            }
        }

        /// <summary>
        /// inputkind指定付きの入力パラメータを登録する
        /// </summary>
        private void SetInputkindNode(ScriptDoc _script, SENodeList _nodeList, string _sInputName, string _sVarname, SENode _initValue, string _sInitValue, ArgSubType _Subtype, bool _bQuickEdit, int _nInputkind)
        {
            int nLine = 0;
            int nPos = 0;
            if (_nodeList != null)
            {
                nLine = _nodeList.LineNumber;
                nPos = _nodeList.LinePosition;
            }

            // Every inputkind needs a default value; without one E0004 is thrown.
            if (_initValue == null)
                throw new ELException("E0004", nLine, nPos, "inputkind", "Default Value");

            switch (_nInputkind)
            {
                case 1:
                    {
                        // Dict: every entry must be a two-item list of key and value. The Param's
                        // key type comes from the first pair's key, so a non-empty list is
                        // required here.
                        SENodeList pair = _nodeList[0] as SENodeList;
                        Param param = new Param(_sInputName, _sVarname, _initValue.Type, _Subtype, _sInitValue, false, false, false, _bQuickEdit, _nInputkind, pair[0].Type);
                        bool bFound = false;
                        for (int i = 0; i < _nodeList.Count; i++)
                        {
                            pair = _nodeList[i] as SENodeList;
                            // Every value must have the default's type; one mismatch refuses the
                            // whole Dict with E1070.
                            if (pair[1].Type != _initValue.Type)
                                throw new ELException("E1070", nLine, nPos, "inputkind := Dict([Key,Value])", _initValue.Type);

                            // Keys and values are normalised before comparison: quotes are
                            // removed, true/false become 1/0 and unary values use their EL code.
                            // Example: Dict(["Fast",5],["Slow",20]) with default 20 stores Fast=5
                            // and Slow=20 and finds the default.
                            string sKey = pair[0].TokenText;
                            string sValue = pair[1].TokenText;
                            if (pair[1] is SEUnaryExpression)
                                sValue = pair[1].GetELCode();

                            if (pair[0] is SEString)
                                sKey = sKey.Substring(1, sKey.Length - 2);

                            if (pair[1] is SEString)
                            {
                                sValue = sValue.Substring(1, sValue.Length - 2);
                            }
                            else if (pair[1] is SEBoolean)
                            {
                                if (sValue.ToLower() == "true")
                                    sValue = "1";
                                else if (sValue.ToLower() == "false")
                                    sValue = "0";
                            }

                            if (sValue == _sInitValue)
                                bFound = true;

                            param.Add(new Pair(sKey, sValue));
                        }

                        // The default has to equal one of the normalised values, compared as text;
                        // otherwise E1075 is thrown and nothing is added to ParamList.
                        if (!bFound)
                            throw new ELException("E1075", nLine, nPos, _sVarname, 1);

                        _script.ParamList.Add(param);
                        return;
                    }
                case 2:
                    {
                        // NumRange accepts only a plain number or a unary literal such as a
                        // negative number as its default.
                        if (!(_initValue is SENumber) && !(_initValue is SEUnaryExpression))
                            throw new ELException("E1037", nLine, nPos, _sVarname, 1, ELType.Numeric);

                        // Bounds and default are parsed with the invariant culture, so the decimal
                        // separator is a dot, and both ends are inclusive. Example: NumRange(1,
                        // 100, 1) with default 150 gives E1074. The third item is parsed and
                        // passed as the last Param argument, so three items are required.
                        double dMin = double.Parse(_nodeList[0].GetELCode(), CultureInfo.InvariantCulture);
                        double dMax = double.Parse(_nodeList[1].GetELCode(), CultureInfo.InvariantCulture);
                        if (double.Parse(_sInitValue, CultureInfo.InvariantCulture) > dMax || double.Parse(_sInitValue, CultureInfo.InvariantCulture) < dMin)
                            throw new ELException("E1074", nLine, nPos, "input", 1, dMin, dMax);

                        _script.ParamList.Add(new Param(_sInputName, _sVarname, _initValue.Type, _Subtype, _sInitValue, _bQuickEdit, _nInputkind, dMin, dMax, double.Parse(_nodeList[2].TokenText, CultureInfo.InvariantCulture)));
                        return;
                    }
                case 3:
                    _script.ParamList.Add(new Param(_sInputName, _sVarname, _initValue.Type, _Subtype, _sInitValue, false, false, false, _bQuickEdit, _nInputkind));
                    return;
                case 4:
                    {
                        // DateRange requires a number default that UtilityTranslate.IsDate
                        // accepts, and the default must lie within the inclusive bounds.
                        if (!(_initValue is SENumber))
                            throw new ELException("E1037", nLine, nPos, _sVarname, 1, ELType.Numeric);

                        if (!UtilityTranslate.IsDate(_sInitValue))
                            throw new ELException("E1052", nLine, nPos, _sInputName, 1, _sInitValue);

                        double dMin = double.Parse(_nodeList[0].GetELCode());
                        double dMax = double.Parse(_nodeList[1].GetELCode());
                        if (double.Parse(_sInitValue) > dMax || double.Parse(_sInitValue) < dMin)
                            throw new ELException("E1074", nLine, nPos, "input", 1, dMin, dMax);

                        // The last Param argument starts at 8 and is replaced by the constant
                        // named by the third item when one is present; both bounds are truncated
                        // toward zero before they are stored.
                        double dDateType = 8;
                        if (_nodeList.Count >= 3)
                            dDateType = ConstantNameParser.ParseToObject<int>(_nodeList[2].TokenText);

                        _script.ParamList.Add(new Param(_sInputName, _sVarname, _initValue.Type, _Subtype, _sInitValue, _bQuickEdit, _nInputkind, Math.Truncate(dMin), Math.Truncate(dMax), dDateType));
                        return;
                    }
                case 5:
                    {
                        // The exchange is the first item's text without its quotes, or an empty
                        // string when the list has no items.
                        string sExchange = "";
                        if (_nodeList.Count > 0)
                            sExchange = _nodeList[0].TokenText.Substring(1, _nodeList[0].TokenText.Length - 2);

                        _script.ParamList.Add(new Param(_sInputName, _sVarname, _initValue.Type, _Subtype, _sInitValue, _bQuickEdit, _nInputkind, sExchange));
                        return;
                    }
                default:
                    // Any other kind number registers a plain Param with kind 0.
                    _script.ParamList.Add(new Param(_sInputName, _sVarname, _initValue.Type, _Subtype, _sInitValue, false, false, false, _bQuickEdit, 0));
                    return;
            }
        }

        /// <summary>
        /// 既定値として使用できるノードか調べる
        /// </summary>
        private bool CheckType(SENode node)
        {
            // Only literal-like nodes are accepted as defaults: unary expressions, fields,
            // constants, numbers, booleans and strings; binary expressions and variable references
            // fail.
            return node is SEUnaryExpression || node is SEField || node is SEConstant ||
                node is SENumber || node is SEBoolean || node is SEString;
        }

        /// <summary>
        /// 現在のVarMapを返す
        /// </summary>
        /// <param name="scriptTree">構文木</param>
        /// <returns>現在のVarMap</returns>
        internal VarMap GetCurrentVarMap(ELTreeImp scriptTree)
        {
            // Each lookup asks the tree, so it always sees the scope the tree currently has open.
            return scriptTree.GetCurrentVarMap();
        }

        /// <summary>
        /// 文法状態を初期化する
        /// </summary>
        void ResetGrammarState()
        {
            // Clears the sequence counter, root, cached map and both input counters; Parse calls
            // this once before the engine starts.
            m_seqNo = 0;
            m_rootStmt = null;
            m_varmap = null;
            m_functionInputNo = 0;
            m_indicatorInputNo = -1;
        }

        /// <summary>
        /// 次のシーケンス番号を返す
        /// </summary>
        /// <returns>シーケンス番号</returns>
        internal int GetNextSeqNo()
        {
            // Pre-increment: after a reset the first number handed out is 1, then 2, and so on
            // within the current parse.
            return ++m_seqNo;
        }

        /// <summary>
        /// 還元された構文ノードを返す
        /// </summary>
        /// <returns>構文ノード</returns>
        internal SENode GetSENode(int nIndex)
        {
            // Returns the node attached to the symbol at this position of the reduction being
            // processed, or null when what is attached there is not an SENode.
            return m_parser.GetReductionSyntaxNode(nIndex) as SENode;
        }

        /// <summary>
        /// 還元されたステートメントを返す
        /// </summary>
        /// <returns>ステートメント</returns>
        internal SEStatement GetSEStatement(int nIndex)
        {
            // Same as GetSENode but typed as a statement; any non-statement at that position also
            // reads as null.
            return m_parser.GetReductionSyntaxNode(nIndex) as SEStatement;
        }

        /// <summary>
        /// The token helpers read text, line and position of the symbol at the given position of
        /// the current reduction, and only make sense while ProcessRule runs.
        /// </summary>
        internal string GetTokenText(int nIndex)
        {
            return m_parser.GetReductionTokenText(nIndex);
        }
        internal int GetTokenLineNumber(int nIndex)
        {
            return m_parser.GetReductionTokenLineNumber(nIndex);
        }
        internal int GetTokenLinePosition(int nIndex)
        {
            return m_parser.GetReductionTokenLinePosition(nIndex);
        }

        /// <summary>
        /// Creates an ordinary variable in the current scope after the name checks and wraps it
        /// with its initial value node.
        /// </summary>
        SEVarNode CreatVariable(ELTreeImp scriptTree, string strVarName, ELType type, SENode valueNode, bool bIsIntrabarpersist, int nLine, int nPos, ScriptType script_type)
        {
            VarMap varMap = GetCurrentVarMap(scriptTree);
            this.VariableCheck(varMap, strVarName, nLine, nPos, script_type);

            IVarBase varbase = varMap.CreateVar(strVarName, type, false, false, true, false, 0, bIsIntrabarpersist);

            // Thrown without a position; Parse's reduction handler adds the reduction's position
            // when the exception carries no line number.
            if (varbase == null)
                throw new ELException("E1001");



            return new SEVarNode(this, varbase, valueNode);
        }

        SEVarNode CreateArray(ELTreeImp scriptTree, string strVarName, ELType type, SENode defaultValue, SENodeList dimNodelist, bool bIsIntrabarpersist, int nLine, int nPos, ScriptType script_type)
        {
            VarMap varMap = GetCurrentVarMap(scriptTree);
            this.VariableCheck(varMap, strVarName, nLine, nPos, script_type);

            IVarBase varbase = null;    // 配列

            // An array declared with an empty rank list is created as one-dimensional; otherwise
            // the dimension count equals the number of listed sizes.
            if (dimNodelist.Count == 0)
            {
                // なしの場合にはdefaultは1次元配列
                varbase = varMap.CreateVar(strVarName, type, false, true, true, false, 1, bIsIntrabarpersist);
            }
            else
            {
                varbase = varMap.CreateVar(strVarName, type, false, true, true, false, dimNodelist.Count, bIsIntrabarpersist);
            }
            if (varbase == null)
                throw new ELException("E1001");

            // The node keeps both the default value and the dimension sizes for the array.
            return new SEVarNode(this, varbase, defaultValue, dimNodelist);
        }

        /// <summary>
        /// 変数が作成可能か調べる
        /// </summary>
        /// <param name="varMap">varMap</param>
        /// <param name="strVarName">変数名</param>
        /// <param name="nLine">エラー発⽣位置</param>
        /// <param name="nPos">エラー発⽣位置</param>
        /// <param name="script_type">create function type</param>
        internal void VariableCheck(VarMap varMap, string strVarName, int nLine, int nPos, ScriptType script_type)
        {
            // 識別子名が有効かどうか調べる
            if (!this.IsValidVariableName(strVarName, script_type))
                throw new ELException("E1005", nLine, nPos, strVarName);

            // 変数の重複定義をチェックする
            if (varMap.ContainsKey(strVarName))
                throw new ELException("E1006", nLine, nPos, strVarName);

            // Names containing a dot are refused with E1050; this runs after the validity and
            // duplicate checks, so a dotted duplicate reports E1006 instead.
            if (strVarName.Contains("."))
            {
                throw new ELException("E1050", nLine, nPos, strVarName);
            }
        }

        /// <summary>
        /// 関数名として無効な文字列か調べる
        /// </summary>
        /// <param name="strName">文字列</param>
        /// <returns>
        /// false:　無効
        /// true:   有効
        /// </returns>
        private bool IsValidVariableName(string strName, ScriptType script_type)
        {
            // A name is refused when it matches a field abbreviation for the script type, a
            // built-in function, a reserved word, a constant, a keyword, a predeclared variable or
            // an unsupported word, checked in that order.
            if (FieldIDParser.QueryByAbbr(strName, script_type) != null)
                return false;
            if (BIFNameParser.Global.IsDefined(strName))
                return false;
            if (ReservedWord.Global.IsDefined(strName))
                return false;
            if (ConstantNameParser.IsDefined(strName))
                return false;
            if (KeywordParser.Global.IsDefined(strName))
                return false;
            if (UtilityTranslate.isPreDeclCond(strName))
                return false;
            if (UtilityTranslate.isPreDeclNum(strName))
                return false;
            if (NotSupportWordParser.Global.IsDefined(strName))
                return false;
            // Names that merely start with a reserved prefix are refused too; the prefix found is
            // not needed here.
            string prefix = "";
            if (NotSupportWordParser.Global.IsBeginWithReserve(strName, ref prefix))
                return false;

            return true;
        }

        /// <summary>
        /// 式が解釈可能な三項式であるかどうか調べます。
        /// </summary>
        /// <param name="expr">チェックする対象のSENode</param>
        /// <returns>
        /// 式が解釈可能な場合はtrue、解釈不可能であればfalseを返す。
        /// </returns>
        private bool IsValidExpression(SENode expr)
        {
            // Returns false for to/downto ranges and comparison-prefix values, which only case
            // labels and for headers accept; every other node counts as valid.
            if (expr is SEBinaryExpression_Case_For)
                return false;

            if (expr is SEUnaryExpression_Case)
                return false;
            // 将来、追加する場合はここにelse文を追加する
            return true;
        }

        /// <summary>
        /// Only meant for nodes that IsValidExpression has refused; for any other node it throws
        /// E1001 at that node.
        /// </summary>
        private string GetInvalidExpressionOP(SENode expr)
        {
            if (expr is SEBinaryExpression_Case_For)
                return (expr as SEBinaryExpression_Case_For).Operator;
            if (expr is SEUnaryExpression_Case)
                return (expr as SEUnaryExpression_Case).GetOP;

            throw new ELException("E1001", expr.LineNumber, expr.LinePosition);
        }

        /// <summary>
        /// 識別子参照の処理
        /// </summary>
        /// <param name="strText">識別子</param>
        /// <returns></returns>
        SENode HandleIdentifierReference(string strText, ScriptDoc script, ELTreeImp scriptTree, int nLine, int nPos)
        {
            
            // Function scripts and all other script types resolve names in different orders, so
            // the work is split between two methods.
            if (ScriptTypeExtension.Is((ScriptType)script.Scripttype, ScriptType.Function))
                return this.HandleIdentifierReferenceFunction(strText, script, scriptTree, nLine, nPos);

            return this.HandleIdentifierReference_NotFunction(strText, script, scriptTree, nLine, nPos);
        }
        /// <summary>
        /// 識別子参照の処理
        /// </summary>
        /// <param name="strText">識別子</param>
        /// <returns></returns>
        SENode HandleIdentifierReferenceFunction(string strText, ScriptDoc script, ELTreeImp scriptTree, int nLine, int nPos)
        {
            VarMap currVarMap = scriptTree.GetCurrentVarMap();
            // The current map is also stored in m_varmap; ResetGrammarState clears it again.
            m_varmap = currVarMap;

            // A result of 0 means the name is a field that this script type does not support
            // (E1030), 1 means a supported field; any other result continues with the variable
            // lookups.
            switch (FieldIDParser.IsSupportedByAbbrAndScriptType(strText, (ScriptType)script.Scripttype))
            {
                case 0:
                    throw new ELException("E1030", nLine, nPos, strText, ScriptTypeStr.GetScriptTypeStr((ScriptType)script.Scripttype));
                case 1:
                    return new SEField(this, strText, (ScriptType)script.Scripttype);
                default:
                    // 現在の変数マップから識別子名で変数を検索する
                    IVarBase varBase = currVarMap.GetVar(strText);

                    // A declared variable in the current scope wins over every other meaning of
                    // the name.
                    if (varBase != null)
                        return new SEVarRefNode(this, varBase, null);


                    // pre定義された変数（変数がなければ変数の作成)
                    varBase = HandlePreDeclaredVar(strText, script, scriptTree);
                    if (varBase != null)
                        return new SEVarRefNode(this, varBase, null);


                    // リターン値　处理
                    varBase = HandleReturnValue(strText, script, scriptTree);
                    // In function scripts the return value is tried before user functions and
                    // built-ins.
                    if (varBase != null)
                        return new SEVarRefNode(this, varBase, null);

                    // userfunction
                    SENode res = HandleUserFuncCall(strText, script, null, nLine, nPos);
                    // A user function named by a bare identifier is called with an empty argument
                    // list.
                    if (res != null)
                        return res;

                    // error if plot referense is in wrong script
                    if (strText.IndexOf("plot", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        // Any identifier containing "plot" in any letter case is refused in a
                        // function script.
                        throw new ELException("E1030", nLine, nPos, strText, ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
                    }

                    // BIF参照
                    if (BIFNameParser.Global.IsDefined(strText))
                        return new SEFunction(this, strText, null, (ScriptType)script.Scripttype, script);

                    // 定数表現
                    if (ConstantNameParser.ParseToValue(strText) != null)
                        return new SEConstant(this, strText);

                    // 定義されていない識別子
                    if (NotSupportWordParser.Global.IsDefined(strText))
                        throw new ELException("E1031", nLine, nPos, strText);

                    // An unknown name is reported with its reserved prefix when it has one
                    // (E1054), otherwise as undefined (E1013).
                    string prefix = "";
                    if (NotSupportWordParser.Global.IsBeginWithReserve(strText, ref prefix))
                        throw new ELException("E1054", nLine, nPos, prefix, strText);

                    throw new ELException("E1013", nLine, nPos, strText);
            }

        }

        /// <summary>
        /// 識別子参照の処理
        /// </summary>
        /// <param name="strText">識別子</param>
        /// <returns></returns>
        SENode HandleIdentifierReference_NotFunction(string strText, ScriptDoc script, ELTreeImp scriptTree, int nLine, int nPos)
        {
            // The lookup steps mirror the function version, but plot references are allowed in
            // indicators and the return value is tried later.
            VarMap currVarMap = scriptTree.GetCurrentVarMap();
            m_varmap = currVarMap;

            switch (FieldIDParser.IsSupportedByAbbrAndScriptType(strText, (ScriptType)script.Scripttype))
            {
                case 0:
                    throw new ELException("E1030", nLine, nPos, strText, ScriptTypeStr.GetScriptTypeStr((ScriptType)script.Scripttype));
                case 1:
                    return new SEField(this, strText, (ScriptType)script.Scripttype);
                default:
                    // 現在の変数マップから識別子名で変数を検索する
                    IVarBase varBase = currVarMap.GetVar(strText);

                    if (varBase != null)
                        return new SEVarRefNode(this, varBase, null);


                    // pre定義された変数（変数がなければ変数の作成)
                    varBase = HandlePreDeclaredVar(strText, script, scriptTree);
                    if (varBase != null)
                        return new SEVarRefNode(this, varBase, null);

                    // userfunction
                    SENode res = HandleUserFuncCall(strText, script, null, nLine, nPos);
                    if (res != null)
                        return res;
                    // error if plot referense is in wrong script
                    if (strText.IndexOf("plot", StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        // Plot references work only in indicators. The number is the text after
                        // the first "plot", trimmed, so Plot2 gives 2; text that is not a number
                        // leaves 0.
                        if ((ScriptType)script.Scripttype != ScriptType.Indicator)
                        {
                            throw new ELException("E1030", nLine, nPos, strText, ScriptTypeStr.GetScriptTypeStr((ScriptType)script.Scripttype));
                        }
                        int nPlotNo;
                        int.TryParse(strText.Substring(strText.ToLower().IndexOf("plot", StringComparison.OrdinalIgnoreCase) + 4).Trim(), out nPlotNo);
                        return new SEPlotReference(this, nPlotNo);
                    }


                    // BIF参照
                    if (BIFNameParser.Global.IsDefined(strText))
                        return new SEFunction(this, strText, null, (ScriptType)script.Scripttype, script);

                    // 定数表現
                    if (ConstantNameParser.ParseToValue(strText) != null)
                        return new SEConstant(this, strText);

                    // リターン値
                    varBase = HandleReturnValue(strText, script, scriptTree);
                    // Here the return value is tried only after built-ins and constants, the
                    // reverse of the function-script order.
                    if (varBase != null)
                        return new SEVarRefNode(this, varBase, null);

                    // 定義されていない識別子
                    if (NotSupportWordParser.Global.IsDefined(strText))
                        throw new ELException("E1031", nLine, nPos, strText);

                    string prefix = "";
                    if (NotSupportWordParser.Global.IsBeginWithReserve(strText, ref prefix))
                        throw new ELException("E1054", nLine, nPos, prefix, strText);

                    throw new ELException("E1013", nLine, nPos, strText);
            }

        }


        /// <summary>
        /// pre定義変数
        /// </summary>
        /// <param name="strText"></param>
        /// <param name="script"></param>
        /// <param name="scriptTree"></param>
        /// <returns></returns>
        IVarBase HandlePreDeclaredVar(string strText, ScriptDoc script, ELTreeImp scriptTree)
        {
            // Creates predeclared numeric or true/false variables in the current scope on first
            // mention. It returns null both for other names and for predeclared names already
            // created, so callers follow up with GetVar.
            VarMap currVarMap = scriptTree.GetCurrentVarMap();
            string strScriptName = script.Name.ToLower();
            string strVarName = strText.ToLower();

            // PreDeclNum
            if (UtilityTranslate.isPreDeclNum(strText))
            {
                if (currVarMap.GetVar(strText) == null)
                    return currVarMap.CreateVar(strText, ELType.Numeric, false, false, true, false, 0, false);
            }
            // PreDeclCond
            else if (UtilityTranslate.isPreDeclCond(strText))
            {
                if (currVarMap.GetVar(strText) == null)
                    return currVarMap.CreateVar(strText, ELType.TrueFalse, false, false, true, false, 0, false);
            }
            return null;
        }

        /// <summary>
        /// 関数参照の処理
        /// </summary>
        /// <param name="strIdentifier">識別子</param>
        /// <param name="args">引数</param>
        /// <returns></returns>
        SENode HandleFuncReference(string strIdentifier, ScriptDoc script, SENodeList args, int nLine, int nPos)
        {
            // User functions are tried first, so a user function can take over a name also handled
            // below.
            SENode ret = HandleUserFuncCall(strIdentifier, script, args, nLine, nPos);
            if (ret != null)
                return ret;


            switch (strIdentifier.ToUpper())
            {
                case "GETQUOTE":
                    // Plain GetQuote is allowed only in function, sensor and indicator scripts;
                    // the error uses the engine's current position.
                    if ((ScriptType)script.Scripttype != ScriptType.Function && (ScriptType)script.Scripttype != ScriptType.Sensor &&
                        (ScriptType)script.Scripttype != ScriptType.Indicator
                        )
                        throw new ELException("E1030", m_parser.LineNumber, m_parser.LinePosition, "GetQuote", ScriptTypeStr.GetScriptTypeStr((ScriptType)script.Scripttype));
                    return new SEGetQuote(this, args, (ScriptType)script.Scripttype);
                case "GETFIELD":
                    return new SEGetField(this, args, (ScriptType)script.Scripttype);
                case "GETSYMBOLFIELD":
                    return new SEGetSymbolField(this, args, (ScriptType)script.Scripttype);
                case "SETBARFREQ":
                    return new SESetBarFreq(this, args, script);
                case "GETFIELDDATE":
                    return new SEGetFieldDate(this, args, (ScriptType)script.Scripttype);
                case "FILE":
                    return new SEFile(this, args);
                case "NOPLOT":
                    // NoPlot without an index is allowed only in indicator scripts.
                    if ((ScriptType)script.Scripttype != ScriptType.Indicator)
                        throw new ELException("E1030", nLine, nPos, strIdentifier, ScriptTypeStr.GetScriptTypeStr((ScriptType)script.Scripttype));
                    return new SENoPlot(this, args, null);
                case "SETALIGN":
                    return new SESetAlign(this, args, script);
                case "GETSYMBOLINFO":
                    return new SEGetSymbolInfo(this, args, (ScriptType)script.Scripttype);
                case "GETSYMBOLFIELDDATE":
                    return new SEGetSymbolFieldDate(this, args, (ScriptType)script.Scripttype);
                case "GETFIELDOK":
                    return new SEGetFieldOK(this, args, (ScriptType)script.Scripttype);
                case "GETQUOTEOK":
                    return new SEGetQuoteOK(this, args, (ScriptType)script.Scripttype);
                case "GETBS":
                    return new SEGetBS(this, args, (ScriptType)script.Scripttype);
                case "GETSYMBOLBS":
                    return new SEGetSymbolBS(this, args, (ScriptType)script.Scripttype);
                default:

                    if (BIFNameParser.Global.IsDefined(strIdentifier))
                    {
                        // SetInputName renames an earlier input while parsing and is still emitted
                        // as an ordinary function node.
                        if (strIdentifier.Equals("SetInputName",StringComparison.OrdinalIgnoreCase) )
                            this.HandleSetInputName(script, args, nLine, nPos);
                        return new SEFunction(this, strIdentifier, args, (ScriptType)script.Scripttype,script);
                    }

                    //userFuncction
                    if (strIdentifier.Equals("CallFunction", System.StringComparison.OrdinalIgnoreCase))
                    {
                        // CallFunction needs at least one argument, and the first must be a string
                        // literal naming the function.
                        if (args == null || args.Count < 1)
                            throw new ELException("E1036", nLine, nPos, "CallFunction", 1);

                        if (!(args[0] is SEString))
                            throw new ELException("E1037", nLine, nPos, "CallFunction", 1, ELType.String);

                        SENodeList argList = new SENodeList(this);
                        // 2引数以降をセットする
                        if (args.Count >= 1)
                        {
                            for (int i = 1; i < args.Count; i++)
                                argList.Add(args[i]);
                        }

                        // Example: CallFunction("MyAvg", Close, 10) resolves MyAvg with the
                        // arguments (Close, 10); an unknown name gives E1013 naming MyAvg.
                        string userFunction = (args[0] as SEString).Value;

                        ret = HandleUserFuncCall(userFunction, script, argList, nLine, nPos);
                        if (ret != null)
                            return ret;

                        throw new ELException("E1013", nLine, nPos, userFunction);
                    }

                    // The unsupported-word error uses the engine's current position, while the
                    // remaining errors use the call's own position.
                    if (NotSupportWordParser.Global.IsDefined(strIdentifier))
                        throw new ELException("E1031", m_parser.LineNumber, m_parser.LinePosition, strIdentifier);

                    string prefix = "";
                    if (NotSupportWordParser.Global.IsBeginWithReserve(strIdentifier, ref prefix))
                        throw new ELException("E1054", nLine, nPos, prefix, strIdentifier);

                    throw new ELException("E1013", nLine, nPos, strIdentifier);
            }
        }

        void HandleSetInputName(ScriptDoc script, SENodeList args, int nLine, int nPos)
        {
            // Exactly two arguments are required: a number literal, then a string literal.
            if (args == null || args.Count != 2)
                throw new ELException("E1035", nLine, nPos, "SetInputName", 2);

            if (!(args[0] is SENumber))
                throw new ELException("E1037", nLine, nPos, "SetInputName", 1, "number");

            if (!(args[1] is SEString))
                throw new ELException("E1037", nLine, nPos, "SetInputName", 2, "string");

            SENumber inputIndex = args[0] as SENumber;
            SEString name = args[1] as SEString;

            // The input number is 1-based and rounded, so SetInputName(2, "Len") addresses
            // ParamList[1]. Only inputs declared before the call are counted; 0 or a number past
            // the list is refused, reported at the reduction's first token.
            int index = inputIndex.GetValRoundOff - 1;

            string sInputName = name.GetELCode();


            if (index < 0 || index >= script.ParamList.Count)
                throw new ELException("E1035", GetTokenLineNumber(0), GetTokenLinePosition(0), "SetInputName", String.Format("{0} ~ {1}", 1, script.ParamList.Count));

            Param param = script.ParamList[index] as Param;
            // The Param is renamed only when the new name differs ignoring letter case.
            if (!param.name.Equals(sInputName, System.StringComparison.OrdinalIgnoreCase))
            {
                param.name = sInputName;
            }
            
        }


        /// <summary>
        /// UserFunction处理
        /// </summary>
        /// <param name="strIdentifier">识别子</param>
        /// <param name="script"></param>
        /// <param name="args"></param>
        /// <param name="nLine"></param>
        /// <param name="nPos"></param>
        /// <returns></returns>
        SENode HandleUserFuncCall(string strIdentifier, ScriptDoc script, SENodeList args, int nLine, int nPos)
        {
            // A null argument list is replaced by an empty one, so the nodes built below always
            // receive a list.
            if (args == null)
                args = new SENodeList(this);

            // function name split
            string[] func = strIdentifier.Split(new char[] { '.' }, 3);

            // namespace.func
            if (func.Length == 2)
            {
                // The name is split on dots into at most three parts, so a.b.c.d gives a, b and
                // c.d. With two parts, a first part that is a known namespace word returns null so
                // the caller falls back to built-ins; otherwise it must be a preset name (E1017)
                // and the call is looked up in that namespace.
                if (NamespaceParser.Global.IsDefined(func[0]))
                {
                    return null;
                }
                // namespace in preset namespace
                if (!this.m_config.Preset.IsPreset(func[0]))
                    throw new ELException("E1017");

                // namespace call
                return HandleNamespaceFuncCall(func[0], func[1], script, args, nLine, nPos);
            }
            // symbol.$DAILY.func
            else if (func.Length == 3)
            {
                // With three parts only GetQuote is accepted, compared case-insensitively, and
                // only in sensor and filter scripts; any other third part gives E1040.
                if (string.Compare(func[2], "GetQuote", true) == 0)
                {
                    if ((ScriptType)script.Scripttype != ScriptType.Sensor && (ScriptType)script.Scripttype != ScriptType.Filter)
                        throw new ELException("E1030", m_parser.LineNumber, m_parser.LinePosition, "GetQuote", ScriptTypeStr.GetScriptTypeStr((ScriptType)script.Scripttype));

                    // The first argument is a string of the first two parts with leading $ removed
                    // from the first part only, so $AB.D.GetQuote gives "AB.D"; the call's own
                    // argument list follows as the second item.
                    SENodeList dupargs = new SENodeList(this, new SENode[] {
          new SEString(this, func[0].TrimStart(new char[]{'$'}) +"." + func[1] ),
            args});
                    return new SEGetSymbolQuote(this, dupargs, "GetQuote", (ScriptType)script.Scripttype);
                }

                throw new ELException("E1040", nLine, nPos, func[0] + "." + func[1] + "." + func[2]);
            }

            // An undotted name is looked up for the script's own user ID; null means it is not a
            // user function and the caller keeps looking.
            ScriptDoc doc = m_fncMap.GetFunc(strIdentifier, script.UserID);
            if (doc == null)
                return null;

            // The check applies only in function scripts and compares names exactly, case
            // included.
            if ((ScriptType)script.Scripttype == ScriptType.Function && script.Name == doc.Name)
            {
                // 将不允许函数自己递归调用自己
                throw new ELException("E1021");
            }

            // プリセット関数の場合、プリセットとして登録
            if (!this.m_config.Preset.IsPreset(doc.UserID))
            {
                // Functions not owned by a preset are listed once each by name.
                if (!script.UserFunctionList.Contains(doc.Name))
                    script.UserFunctionList.Add(doc.Name);
            }
            else
            {
                // Preset-owned functions are recorded with the owner's preset ID next to the
                // function name.
                if (!script.PresetFunctionList.Contains(doc.Name))
                    script.PresetFunctionList.Add(new PresetFunction(this.m_config.Preset.ParseToID(doc.UserID), doc.Name));
            }
            // Calling a serial function makes the calling script serial too.
            if (doc.IsSerial)
                script.IsSerial = true;
            return new SEUserFuncCall(this, doc, args, script, nLine, nPos);
        }

        SENode HandleNamespaceFuncCall(string strNamespace, string strIdentifier, ScriptDoc script, SENodeList args, int nLine, int nPos)
        {
            if (args == null)
                args = new SENodeList(this);

            // The namespace is passed where the single-name lookup passes the user ID.
            ScriptDoc doc = m_fncMap.GetFunc(strIdentifier, strNamespace);
            if (doc == null)
            {
                return null;
            }

            // Each resolved namespaced call appends a PresetFunction entry with the namespace's
            // preset ID.
            script.PresetFunctionList.Add(new PresetFunction(this.m_config.Preset.ParseToID(strNamespace), strIdentifier));

            if (doc.IsSerial)
                script.IsSerial = true;
            return new SEUserFuncCall(this, doc, args, script, nLine, nPos);
        }

        /// <summary>
        /// 制御ステートメントが有効であるか調べます。
        /// </summary>
        /// <param name="statement">チェックする対象のSEStatement</param>
        /// <returns>
        /// 制御ステートメントが有効な場合はtrue、無効であればfalseを返す。
        /// </returns>
        private bool IsValidControlFlowStatement(SEStatement statement)
        {
            // 将来、追加する場合はここにelse文を追加する
            if (statement is SEEmptyStatement)
                return false;

            // Only an empty statement body, a lone semicolon, is refused; any other statement is
            // accepted.
            return true;
        }

        #endregion

        #region private members

        /// <summary>
        /// 文法
        /// </summary>
        internal Grammar m_grammar;

        /// <summary>
        /// 構文解析器
        /// </summary>
        internal Parser m_parser;

        /// <summary>
        /// シーケンス番号
        /// </summary>
        internal int m_seqNo;

        /// <summary>
        /// 構文木のルート
        /// </summary>
        internal SEStatement m_rootStmt;

        /// <summary>
        /// 変数マップ
        /// </summary>
        internal VarMap m_varmap;

        /// <summary>
        /// 解釈対象スクリプト
        /// </summary>
        internal string m_scriptext;

        /// <summary>
        /// ユーザー関数リスト
        /// </summary>
        internal FuncDocMap m_fncMap;

        /// <summary>
        /// 関数型入力の番号
        /// </summary>
        internal int m_functionInputNo;

        /// <summary>
        /// 全体設定
        /// </summary>
        internal GlobalConfig m_config;

        /// <summary>
        /// Starts at -1 and is incremented before use, so the first indicator input gets number 0;
        /// ResetGrammarState and Accept set it back to -1.
        /// </summary>
        internal int m_indicatorInputNo = -1;

        #endregion
    }
}
