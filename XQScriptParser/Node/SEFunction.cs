/*
 * Represents a call to a built-in function in the script tree. The constructor looks the name up
 * in BIFNameParser.Global. It rejects unsupported script types, wrong argument counts, wrong
 * argument types and wrong array dimensions with ELException codes, and works out whether the call
 * depends only on inputs. NodeTranslate turns the validated call into a C++ expression of the form
 * BIF::Name(...), streaming Print and Text arguments through ostringstream statements that it adds
 * to the translator. Some setup functions instead emit code into the init or constructor sections,
 * record settings in the ScriptDoc's Extra store or ExecType, and return an empty string.
 * NodeToBackRef pushes a bar offset into the arguments and keeps a summed BackReference that
 * GetBarOffset passes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Script.Property.Extra;
using XQScriptParser.Object;
using XQScriptParser.Var;

namespace XQScriptParser.Node
{
    /// <summary>
    /// Summary description for SEFunction.
    /// </summary>
    class SEFunction : SENode
    {
        /// <summary>
        /// Argument nodes; never null after either constructor, since a null args list is replaced
        /// by an empty SENodeList.
        /// </summary>
        protected SENodeList         m_args;
        /// <summary>
        /// Name after BIFNameParser normalisation; NodeTranslate may later prefix it with an
        /// underscore, and GetELCode prints whatever it holds at that time.
        /// </summary>
        protected string             m_strFncName = null;
        /// <summary>
        /// When true the emitted call gets this as its first argument, e.g. BIF::Name(this, a)
        /// instead of BIF::Name(a).
        /// </summary>
        protected bool               m_bneedCtx   = false;
        /// <summary>
        /// Set in the constructor when the registered count is not -1; while it is false,
        /// NodeTranslate passes the actual argument count ahead of the arguments.
        /// </summary>
        protected bool               m_bArgCountFixed = false; // 함수 인자값의 갯수가 정해져 있는지??

        /// <summary>
        /// Document that receives the Extra flags and the ExecType written by the setup functions
        /// during translation.
        /// </summary>
        protected ScriptDoc m_scriptDoc;

        /// <summary>
        /// Bar offset accumulated by NodeToBackRef; null until the first offset is applied, and
        /// read only when translating GetBarOffset.
        /// </summary>
        public SENode BackReference
        {
            get;
            protected set;
        }

        /// <summary>
        /// Validates the call against the registry and throws ELException at this node's line and
        /// position on the first rule broken, so any node that exists has passed every check below.
        /// </summary>
        public SEFunction(ELParserImp Parser, string strFuncName, SENodeList args, ScriptType scType, ScriptDoc scriptDoc) : base(Parser)
        {
            m_strFncName = BIFNameParser.Global.ParseToString(strFuncName);
            m_args = args ?? new SENodeList(Parser);
            Type = BIFNameParser.Global.GetRetType(m_strFncName);
            m_bneedCtx = BIFNameParser.Global.GetIsNeedCtx(m_strFncName);

            if (BIFNameParser.Global.IsSupportScriptType(m_strFncName, scType) == false)
                throw new ELException("E1030", LineNumber, LinePosition, m_strFncName, ScriptTypeStr.GetScriptTypeStr(scType));

            // nArgCount is the fixed count, or -1 for a variable count whose minimum is
            // nArgCountBiggerThan.
            int nArgCount = BIFNameParser.Global.GetArgCount(m_strFncName);
            int nArgCountBiggerThan = BIFNameParser.Global.GetArgCountBiggerThan(m_strFncName);
            // A fixed-count function called with no arguments fails with E1035, which reports the
            // expected count.
            if (nArgCount > 0)
            {
                if (args == null || args.Count == 0)
                    throw new ELException("E1035", LineNumber, LinePosition, strFuncName, nArgCount);
            }

            // A variable-count function with no arguments is accepted only when its minimum is
            // zero.
            if (nArgCount == -1)
            {
                if (args == null || args.Count == 0)
                {
                    if (nArgCountBiggerThan != 0)
                        throw new ELException("E1036", LineNumber, LinePosition, strFuncName, nArgCountBiggerThan);
                }
            }

            // Exact count check: a function registered with 2 arguments and called with 3 gives
            // E1035, and a zero-count function called with any argument also fails here.
            if (args != null && nArgCount != -1 && nArgCount != args.Count)
                throw new ELException("E1035", LineNumber, LinePosition, strFuncName, nArgCount);


            if (nArgCount != -1) // -1은 인자 개수가 정해져 있지 않은 경우를의미 => CreateKeyTrend 등
            {
                m_bArgCountFixed = true;

                for (int i = 0; i < nArgCount; i++)
                {
                    string strSupportArgType = BIFNameParser.Global.GetSupportArgType(m_strFncName, i);

                    bool bArray = false;
                    // bArray is true only for a whole array passed by name, such as arr, and not
                    // for an element such as arr[1], because an indexed reference has
                    // GetListIndices set.
                    if (m_args[i] is SEVarRefNode)
                    {
                        SEVarRefNode node = m_args[i] as SEVarRefNode;
                        bArray = node.GetVar.IsArray && node.GetListIndices == null;
                    }

                    if (BIFNameParser.Global.IsArgTypeCorrect(m_strFncName, i, m_args, bArray) == false)
                    {
                        throw new ELException("E1037", LineNumber, LinePosition, m_strFncName, i+1, strSupportArgType);
                    }

                    // A non-null result carries the error code in Value and the text for the
                    // message in Key.
                    var header = BIFNameParser.Global.IsArgTypeRelationshipCorrect(m_strFncName, i, m_args);
                    if (header != null)
                    {
                        throw new ELException(header.Value.Value, LineNumber, LinePosition, m_strFncName, i+1, header.Value.Key);
                    }

                    // For names containing Array (a case-sensitive match), an array variable
                    // argument must have the matching dimension: 2 for Array_Sort2d and 1 for
                    // every other such function.
                    if (m_strFncName.IndexOf("Array") > -1 && m_args[i] is SEVarRefNode)
                    {
                        IVarBase varArray = (m_args[i] as SEVarRefNode).GetVar;
                        if (varArray.IsArray)
                        {
                            if (m_strFncName == "Array_Sort2d")
                            {
                                if (2 != varArray.ArrayDim)
                                    throw new ELException("E1037", LineNumber, LinePosition, m_strFncName, i + 1, "2D array");
                            }
                            else
                            {
                                if (1 != varArray.ArrayDim)
                                    throw new ELException("E1037", LineNumber, LinePosition, m_strFncName, i + 1, "1D array");
                            }
                        }
                    }
                }
            }
            else  // -1
            {
                // 첫번째 파라미터 타입 검사
                if (m_args != null && m_args.Count != 0)
                {
                    // For variable-count functions, only the first argument's type is checked
                    // against the registry.
                    string strSupportArgType = BIFNameParser.Global.GetSupportArgType(m_strFncName, 0);

                    bool bArray = false;
                    if (m_args[0] is SEVarRefNode)
                    {
                        SEVarRefNode node = m_args[0] as SEVarRefNode;
                        bArray = node.GetVar.IsArray && node.GetListIndices == null;
                    }

                    if (BIFNameParser.Global.IsArgTypeCorrect(m_strFncName, 0, m_args, bArray) == false)
                        throw new ELException("E1037", LineNumber, LinePosition, m_strFncName, 1, strSupportArgType);

                    // Apart from Print, Text and StrCompare, each later argument must have exactly
                    // the first argument's Type; a numeric first argument followed by a string
                    // fails with E1037, which carries the 1-based index of the string.
                    if (!m_strFncName.Equals("print", StringComparison.OrdinalIgnoreCase) && // Print 함수는 여러형식을 입력받을 수 있으므로 무조건 통과시킴
                        !m_strFncName.Equals("text", StringComparison.OrdinalIgnoreCase) &&
                        !m_strFncName.Equals("strcompare", StringComparison.OrdinalIgnoreCase)
                        )
                    {
                        for (int i = 1; i < m_args.Count; i++)
                        {
                            if (m_args[i].Type != m_args[0].Type)
                                throw new ELException("E1037", LineNumber, LinePosition, m_strFncName, i+1, m_args[0].Type);
                        }
                    }
                }

                // Fewer arguments than the registered minimum gives E1038.
                if (m_args != null && m_args.Count < nArgCountBiggerThan)
                    throw new ELException("E1038", LineNumber, LinePosition);
            }
            

            // The call counts as input only if all of its arguments are inputs, and it stays true
            // when there are none; the bar setup functions check this flag on their first argument
            // during translation.
            IsInput = true;
            if (args != null)
            {
                foreach (SENode node in args)
                {
                    if (node.IsInput == false)
                    {
                        IsInput = node.IsInput;
                        break;
                    }
                }
            }

            m_scriptDoc = scriptDoc;
        }
        /// <summary>
        /// Copy used by Clone: the argument list is rebuilt through SENodeList's copy constructor,
        /// while BackReference and the ScriptDoc are the same objects as in the source node.
        /// </summary>
        public SEFunction(SEFunction node) : base(node)
        {
            m_args = new SENodeList(node.m_args);
            m_strFncName = node.m_strFncName;
            m_bneedCtx = node.m_bneedCtx;
            m_bArgCountFixed = node.m_bArgCountFixed;
            BackReference = node.BackReference;

            m_scriptDoc = node.m_scriptDoc;
        }
        public override SENode Clone()
        {
            return new SEFunction(this);
        }

        /// <summary>
        /// Produces the C++ text for the call and may add statements to the translator; an empty
        /// string means the call leaves nothing at its place in the expression.
        /// </summary>
        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // tap holds nTab tab characters and indents every statement added to the eval-bar
            // section.
            string tap = string.Empty;
            for (int i = 0; i < nTab; i++)
            {
                tap += "\t";
            }

            // 함수가 아니라, 정의 부분이므로 아무 코드도 만들지 않는다
            if (this.m_strFncName.ToUpper() == "SETINPUTNAME")
                return "";

            if(this.m_strFncName.ToUpper() == "ALERT" && m_args == null)
                return string.Format("{0}::{1}(this, \"\")", "BIF", m_strFncName);

            // These four are emitted with an underscore prefix, e.g. BIF::_RGB. The rename is
            // stored in m_strFncName, and the uppercase comparison no longer matches afterwards,
            // so the prefix is added only once.
            if (this.m_strFncName.ToUpper() == "RGB" ||
                this.m_strFncName.ToUpper() == "GETRVALUE" ||
                this.m_strFncName.ToUpper() == "GETGVALUE" ||
                this.m_strFncName.ToUpper() == "GETBVALUE")
            {
                m_strFncName = "_" + m_strFncName;
            }

            // For variable-count functions the actual count goes first; three arguments give "3,"
            // and a call such as BIF::Name(3,a,b,c).
            string strArgCount = null;
            if (m_bArgCountFixed == false)
            {
                strArgCount = string.Format("{0},", m_args.Count);
            }

            // Numbers from the translator that name this call's ossPrint or ossText stream, so
            // that several Print or Text calls in one script get separate C++ variables.
            int hValPrint = 0;
            int hValText = 0;

            string strArgs = null;
            if (m_args != null && m_args.Count != 0)
            {
                // Print and Text first declare an ostringstream with precision 15 as separate
                // statements, so the stream exists before the call expression that reads it.
                if (m_strFncName.Equals("Print", StringComparison.OrdinalIgnoreCase))
                {
                    hValPrint = translator.GetCurrentPrintIndex(true);
                    translator.AddCPPEvalBarStatement(string.Format(tap + "std::ostringstream ossPrint{0};", hValPrint));
                    translator.AddCPPEvalBarStatement(string.Format(tap + "ossPrint{0}.precision(15);", hValPrint));
                }
                else if (m_strFncName.ToUpper() == "TEXT")
                {
                    hValText = translator.GetCurrentTextIndex(true);
                    translator.AddCPPEvalBarStatement(string.Format(tap + "std::ostringstream ossText{0};", hValText));
                    translator.AddCPPEvalBarStatement(string.Format(tap + "ossText{0}.precision(15);", hValText));
                }

                for (int i = 0; i < m_args.Count; i++)
                {
                    // Print streams each argument followed by a space. Numbers go through
                    // BIF::NumToStr with 6 and booleans through BoolToString, while arguments of
                    // any other type, such as a File target, are not streamed.
                    if (m_strFncName.Equals("Print", StringComparison.OrdinalIgnoreCase))
                    {
                        if (m_args[i].Type == ELType.Numeric)
                        {
                            translator.AddCPPEvalBarStatement(string.Format(tap + "ossPrint{0} << BIF::NumToStr({1}, 6) << \" \";", hValPrint, m_args[i].NodeTranslate(translator, bBreak, nTab)));
                        }
                        else if (m_args[i].Type == ELType.String)
                        {
                            translator.AddCPPEvalBarStatement(string.Format(tap + "ossPrint{0} << {1} << \" \";", hValPrint, m_args[i].NodeTranslate(translator, bBreak, nTab)));
                        }
                        else if (m_args[i].Type == ELType.TrueFalse)
                        {                            
                            translator.AddCPPEvalBarStatement(string.Format(tap + "ossPrint{0} << BoolToString({1}) << \" \";", hValPrint, m_args[i].NodeTranslate(translator, bBreak, nTab)));
                        }
                    }
                    else if (m_strFncName.ToUpper() == "TEXT")
                    {
                        // Text streams the same way but puts no separator between the pieces.
                        if (m_args[i].Type == ELType.Numeric)
                        {
                            translator.AddCPPEvalBarStatement(string.Format(tap + "ossText{0} << BIF::NumToStr({1}, 6);", hValText, m_args[i].NodeTranslate(translator, bBreak, nTab)));
                        }
                        else if (m_args[i].Type == ELType.String)
                        {
                            translator.AddCPPEvalBarStatement(string.Format(tap + "ossText{0} << {1};", hValText, m_args[i].NodeTranslate(translator, bBreak, nTab)));
                        }
                        else if (m_args[i].Type == ELType.TrueFalse)
                        {
                            translator.AddCPPEvalBarStatement(string.Format(tap + "ossText{0} << BoolToString({1});", hValText, m_args[i].NodeTranslate(translator, bBreak, nTab)));
                        }
                    }
                    else
                    {
                        // Other functions get a comma-separated argument list. Numeric scalar
                        // variables, number literals and unary or binary expressions are cast to
                        // double, and array variables are not; the literal 1 becomes "(double)1,".
                        if (m_args[i].Type == ELType.Numeric)
                        {
                            if (m_args[i] is SEVarRefNode)
                            {
                                if (!((SEVarRefNode)m_args[i]).GetVar.IsArray)
                                    strArgs += "(double)";
                            }

                            if (m_args[i].Type == ELType.Numeric)
                            {
                                if (m_args[i] is SENumber || m_args[i] is SEUnaryExpression || m_args[i] is SEBinaryExpression)
                                    strArgs += "(double)";
                            }
                        }
                        // Each argument ends in a comma; the trailing one is trimmed when the call
                        // text is built.
                        strArgs += m_args[i].NodeTranslate(translator, bBreak, nTab) + ",";
                    }                    
                }
            }

            string strResult = null;
            if (m_strFncName.Equals("Print", StringComparison.OrdinalIgnoreCase))
            {
                // A File first argument is passed as the output target; otherwise NULL is passed
                // in its place.
                if (m_args[0].Type.Is(ELType.File))
                    strResult = string.Format("BIF::Print(this, {0}, ossPrint{1}.str().c_str())", m_args[0].NodeTranslate(translator, bBreak, nTab), hValPrint);
                else
                    strResult = string.Format("BIF::Print(this, {0}, ossPrint{1}.str().c_str())", "NULL", hValPrint);
            }
            else if (m_strFncName.ToUpper() == "TEXT")
            {
                strResult = string.Format("BIF::Text(ossText{0}.str())", hValText);
            }
            else if (m_strFncName.ToUpper() == "STRCOMPARE")
            {
                // StrCompare gets neither this nor an argument count, whatever the registry says
                // about context.
                strResult = string.Format("BIF::StrCompare({0})", strArgs.TrimEnd(new char[] { ',' }));
            }
            else if (m_args == null || m_args.Count == 0)
            {
                if (m_bneedCtx == false)
                    strResult = string.Format("{0}::{1}()", "BIF", m_strFncName);
                else
                    strResult = string.Format("{0}::{1}(this)", "BIF", m_strFncName);
            }
            else if (m_bneedCtx == false)
            {
                // Without context the result is, e.g., BIF::Name(a,b) for a fixed count or
                // BIF::Name(2,a,b) for a variable count; the branch below adds this, as in
                // BIF::Name(this, 2,a,b).
                strResult = string.Format("{0}::{1}({2}{3})", "BIF", m_strFncName, strArgCount, strArgs.TrimEnd(new char[] { ',' }));
            }
            else
            {
                strResult = string.Format("{0}::{1}(this, {2}{3})", "BIF", m_strFncName, strArgCount, strArgs.TrimEnd(new char[] { ',' }));
            }

            // The bar setup functions require a numeric first argument that is input. Their call
            // goes into the eval-init section, and they leave nothing at the call site.
            if (m_strFncName.Equals("SetTotalBar", StringComparison.OrdinalIgnoreCase) ||
                m_strFncName.Equals("SetBarBack", StringComparison.OrdinalIgnoreCase) ||
                m_strFncName.Equals("SetBackBar", StringComparison.OrdinalIgnoreCase) ||
                m_strFncName.Equals("SetFirstBarDate", StringComparison.OrdinalIgnoreCase))
            {
                if (m_args[0].Type != ELType.Numeric)
                    throw new ELException("E1037", LineNumber, LinePosition, m_strFncName, 1, "number");

                if (m_args[0].IsInput == false)
                    throw new ELException("E1037", LineNumber, LinePosition, m_strFncName, 1, "input");

                if (m_strFncName.Equals("SetTotalBar", StringComparison.OrdinalIgnoreCase))
                {
                    // SetTotalBar marks the script as setting total bars and stores either the
                    // literal count or "-1" for a computed one. It then drops the first-bar-date
                    // flag, so whichever of SetTotalBar and SetFirstBarDate is translated last is
                    // the one recorded.
                    IsScriptSetTB flag = new IsScriptSetTB();
                    flag.val = "1";
                    m_scriptDoc.Extra.Set(flag);

                    TotalBar tb = new TotalBar();
                    if (m_args[0] is SENumber)
                        tb.val = m_args[0].TokenText;
                    else
                        tb.val = "-1";
                    m_scriptDoc.Extra.Remove(typeof(TotalBar));
                    m_scriptDoc.Extra.Set(tb);

                    m_scriptDoc.Extra.Remove(typeof(IsScriptSetFBD));
                }
                else if (m_strFncName.Equals("SetBarBack", StringComparison.OrdinalIgnoreCase) ||
                         m_strFncName.Equals("SetBackBar", StringComparison.OrdinalIgnoreCase))
                {
                    // Both spellings set the same flag.
                    IsScriptSetBB flag = new IsScriptSetBB();
                    flag.val = "1";
                    m_scriptDoc.Extra.Set(flag);
                }
                else if (m_strFncName.Equals("SetFirstBarDate", StringComparison.OrdinalIgnoreCase))
                {
                    IsScriptSetFBD flag = new IsScriptSetFBD();
                    flag.val = "1";
                    m_scriptDoc.Extra.Set(flag);

                    // FirstBarDate mirrors TotalBar, taking the literal text or "-1". Any argument
                    // other than a variable reference must read as a date to
                    // UtilityTranslate.IsDate, or E1052 is thrown.
                    FirstBarDate fbd = new FirstBarDate();
                    if (m_args[0] is SENumber)
                        fbd.val = m_args[0].TokenText;
                    else
                        fbd.val = "-1";

                    if (m_args[0] is SEVarRefNode == false && UtilityTranslate.IsDate(m_args[0].GetELCode()) == false)
                        throw new ELException("E1052", LineNumber, LinePosition, "SetFirstBarDate", 1, m_args[0].GetELCode().ToString());

                    m_scriptDoc.Extra.Remove(typeof(FirstBarDate));
                    m_scriptDoc.Extra.Set(fbd);

                    // Removing the total-bar flag keeps the two settings exclusive.
                    m_scriptDoc.Extra.Remove(typeof(IsScriptSetTB));
                }

                translator.AddCPPEvalInitStatement(strResult + ";");
                return "";
            }
            else if (m_strFncName.Equals("SetValueFunction", StringComparison.OrdinalIgnoreCase))
            {
                // The name must be a string literal. The call is placed in the C++ constructor,
                // and the unquoted name is recorded as the ValueFunction.
                if (m_args[0] is SEString == false)
                    throw new ELException("E1037", LineNumber, LinePosition, m_strFncName, 1, "string");

                translator.AddCPPConstructorStatement(strResult + ";");

                ValueFunction v = new ValueFunction();
                v.name = m_args[0].GetELCode();
                    
                m_scriptDoc.Extra.Set(v);
                return "";
            }
            else if (m_strFncName.Equals("GetInfo", StringComparison.OrdinalIgnoreCase))
            {
                if (m_args.Count != 1)
                    throw new ELException("E1035", LineNumber, LinePosition, "GetInfo", 1);

                if (!(m_args[0] is SEString))
                    throw new ELException("E1037", LineNumber, LinePosition, m_strFncName, 1, "string");

                // The quoted constant name must be defined, and it is replaced by its integer
                // value, giving BIF::GetInfo(this, n); E0003 points at the argument and shows the
                // name without quotes.
                if (ConstantNameParser.IsDefined(m_args[0].TokenText) == false)
                    throw new ELException("E0003", m_args[0].LineNumber, m_args[0].LinePosition, m_args[0].TokenText.Trim(new char[] { '"' }));

                int nConstantValue = ConstantNameParser.ParseToObject<int>(m_args[0].TokenText);

                strResult = string.Format("{0}::{1}(this, {2})", "BIF", m_strFncName, nConstantValue);
            }
            else if (m_strFncName.Equals("SetTBMode", StringComparison.OrdinalIgnoreCase))
            {
                if (m_args.Count != 1)
                    throw new ELException("E1035", LineNumber, LinePosition, "SetTBMode", 1);

                // SetTBMode goes into eval-init like the bar setup functions, but without their
                // type and input checks.
                translator.AddCPPEvalInitStatement(strResult + ";");
                return "";
            }
            else if (m_strFncName.Equals("SetBarMode", StringComparison.OrdinalIgnoreCase))
            {
                // SetBarMode only changes the document's execution type and emits no code: a
                // literal 2 selects Simple and any other number selects Auto, so 1 gives Auto.
                if (!(m_args[0] is SENumber))
                    throw new ELException("E1037", LineNumber, LinePosition, m_strFncName, 1, "number");

                if (((SENumber)m_args[0]).Value == 2)
                    m_scriptDoc.ExecType = ELExecType.Simple;
                else
                    m_scriptDoc.ExecType = ELExecType.Auto;
                
                return "";
            }
            else if (m_strFncName.Equals("GetBarOffset", StringComparison.OrdinalIgnoreCase))
            {
                // GetBarOffset passes the accumulated BackReference as its last argument, or 0
                // when no offset was applied, and returns before the string wrap below.
                if (BackReference != null)
                    return string.Format("{0}::{1}(this, {2}, {3})", "BIF", m_strFncName, m_args[0].NodeTranslate(translator, bBreak, nTab), BackReference.NodeTranslate(translator, bBreak, nTab));
                else
                    return string.Format("{0}::{1}(this, {2}, 0)", "BIF", m_strFncName, m_args[0].NodeTranslate(translator, bBreak, nTab));
            }
            else if (m_strFncName.Equals("CurrentDate", StringComparison.OrdinalIgnoreCase) ||
                     m_strFncName.Equals("CurrentTime", StringComparison.OrdinalIgnoreCase))
            {
                // These two are always emitted with only this, regardless of the argument list.
                strResult = string.Format("{0}::{1}(this)", "BIF", m_strFncName);
            }

            // String-returning calls are wrapped in std::string(...).
            if (Type == ELType.String)
                return "std::string(" + strResult + ")";
            return strResult;
        }

        /// <summary>
        /// Applies a bar offset. Each argument is replaced by its own offset form, and the offset
        /// is added to BackReference: two numeric offsets fold into one SENumber (1 then 2 gives
        /// 3), and any other pair builds a "+" SEBinaryExpression. The node itself is modified and
        /// returned.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            for (int i = 0; i < m_args.Count; i++)
            {
                m_args[i] = m_args[i].NodeToBackRef(Parser, nodeBB);
            }

            if (BackReference == null)
            {
                BackReference = nodeBB;
            }
            else
            {
                if (BackReference is SENumber && nodeBB is SENumber)
                {
                    SENumber n1 = BackReference as SENumber;
                    SENumber n2 = nodeBB as SENumber;

                    BackReference = new SENumber(Parser, (n1.Value + n2.Value).ToString());
                }
                else
                {
                    BackReference = new SEBinaryExpression(Parser, BackReference, "+", nodeBB);
                }

            }

            return this;
        }

        /// <summary>
        /// Rebuilds the script source as Name(arg,arg); string arguments appear without quotes
        /// because SEString.GetELCode returns the unquoted value.
        /// </summary>
        public override string GetELCode()
        {
            string str = string.Empty;
            if (m_args != null && m_args.Count != 0)
            {
                for (int i = 0; i < m_args.Count; i++)
                {
                    str += m_args[i].GetELCode() + ",";
                }
            }

            return m_strFncName + "(" + str.TrimEnd(new char[] { ',' }) + ")";
        }
    }
}
