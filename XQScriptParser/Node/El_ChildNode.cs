/*
 * Turns each argument of a user function call into C++ text that builds a matching argument
 * object, picking a handler class by the kind of argument node: literal, constant, field, quote,
 * variable, array element or general expression. Static CreateInstance factories look at the
 * parameter declaration and the argument's back reference. They either build the text at once or
 * fall back to HandleExprArg, and each constructor stores the text in m_sNewExpr. Many texts keep
 * {0}/{1}/{2} placeholders that NodeTranslate fills later with the translator's class name and
 * expression names, so the translator must be present at translation time. Literal, constant,
 * expression, field and quote handlers reject array and ref parameters with E1037; variable
 * handlers accept ref parameters and flag the variable instead.
 */
using System;
using BrideVo.Common;
using XQScriptParser.Object;
using System.Collections.Generic;
using XQScriptParser.Var;
using XQScriptParser.Node;
using BrideVo.Script;
using BrideVo.Common.FieldType;
namespace XQScriptParser.Node
{
    #region SEUserFuncArg
    /// <summary>
    /// Numeric literal passed by value; its own translation is embedded directly, so the text has
    /// no placeholders left once the constructor finishes.
    /// </summary>
    internal class HandleLiteralArg_DBL : SEUserFuncArg
    {
        public HandleLiteralArg_DBL(ELParserImp Parser, SENumber arg, IVarBase para, int nIdx)
            : base(Parser, arg)
        {
            if (para.IsArray)
            {
                // The argument position is reported 1-based, so the first argument (nIdx 0)
                // appears as 1.
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Ref");
            }

            // The literal is translated with a null translator and no indentation, so its text is
            // fixed here rather than at translation time.
            m_sNewExpr = String.Format("new LiteralArgument_DBL(this, {0})", arg.NodeTranslate(null, false, 0));
        }
    }

    /// <summary>
    /// Boolean literal passed by value, following the same checks and direct embedding as the
    /// numeric literal.
    /// </summary>
    internal class HandleLiteralArg_BOOL : SEUserFuncArg
    {
        public HandleLiteralArg_BOOL(ELParserImp Parser, SEBoolean arg, IVarBase para, int nIdx)
            : base(Parser, arg)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Ref");
            }

            m_sNewExpr = String.Format("new LiteralArgument_BOOL(this, {0})", arg.NodeTranslate(null, false, 0));
        }
    }

    /// <summary>
    /// String literal passed by value; the literal's translated text goes straight into a
    /// LiteralArgument_STR.
    /// </summary>
    internal class HandleLiteralArg_STR : SEUserFuncArg
    {
        public HandleLiteralArg_STR(ELParserImp Parser, SEString arg, IVarBase para, int nIdx)
            : base(Parser, arg)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Ref");
            }

            m_sNewExpr = String.Format("new LiteralArgument_STR(this, {0})", arg.NodeTranslate(null, false, 0));
        }
    }

    /// <summary>
    /// A named constant is emitted as a LiteralArgument_DBL, exactly like a numeric literal, using
    /// the constant's translated text.
    /// </summary>
    internal class HandleConstantArg_DBL : SEUserFuncArg
    {
        public HandleConstantArg_DBL(ELParserImp Parser, SEConstant arg, IVarBase para, int nIdx)
            : base(Parser, arg)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Ref");
            }

            m_sNewExpr = String.Format("new LiteralArgument_DBL(this, {0})", arg.NodeTranslate(null, false, 0));
        }
    }


    /// <summary>
    /// General fallback: the argument is compiled as its own expression and passed through a
    /// pointer to an expr_ member of the generated class.
    /// </summary>
    internal class HandleExprArg : SEUserFuncArg
    {
        /// <summary>
        /// The node whose expression is defined: for serial parameters a back-referenced copy of
        /// the argument, otherwise the argument itself.
        /// </summary>
        private SENode m_ExprNode;
        public HandleExprArg(ELParserImp Parser, SENode arg, IVarBase para, int nIdx)
            : base(Parser, arg)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Ref");
            }
            // Inserting the literal strings {0}, {1} and {2} leaves a second format template, e.g.
            // new ExprArgument_T<{0}>(this, &{1}::expr_{2}), which NodeTranslate completes.
            m_sNewExpr = String.Format("new ExprArgument_{0}<{1}>(this, &{2}::expr_{3})",
                UtilityTranslate.ELTypeToString(arg.Type), "{0}","{1}","{2}");
            // For a serial parameter the expression is rewritten through NodeToBackRef against an
            // SEBBOffset node, whose text is " bb ".
            if (para.IsSerial )
            {
                m_ExprNode=arg.NodeToBackRef(Parser, new SEBBOffset(Parser));
            }
            else
            {
                m_ExprNode = arg;
            }
        }

        /// <summary>
        /// Both class-name slots take translator.ClassName and the expr_ suffix takes the name
        /// ExprDefine returns for m_ExprNode; a null translator fails here because ClassName is
        /// read.
        /// </summary>
        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            return String.Format(m_sNewExpr, translator.ClassName,translator.ClassName
                , UtilityTranslate.ExprDefine(translator,m_ExprNode));
        }
    }
    
    /// <summary>
    /// Field passed by value with no offset or a constant one; the full text arrives from
    /// CreateInstance, and the field type and XQTAID are kept for callers to read.
    /// </summary>
    internal class HandleFieldArg : SEUserFuncArg
    {
        private FieldType m_fieldType;
        private int m_nXQTAID;
        public FieldType Fieldtype
        {
            get
            {
                return m_fieldType;
            }
        }

        public int XQTAID
        {
            get
            {
                return m_nXQTAID;
            }
        }

        public HandleFieldArg(ELParserImp Parser, SEField arg, IVarBase para, String sNewExpr, int nIdx)
            : base(Parser, arg)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Ref");
            }

            m_fieldType = arg.FieldID.FieldType;
            m_nXQTAID = arg.FieldID.XQTAId;
            m_sNewExpr = sNewExpr;
        }

        /// <summary>
        /// The field's back reference picks the form: none gives a plain FieldArgument, a numeric
        /// one adds 0 and the rounded offset, and any other expression goes to HandleExprArg.
        /// Errors use the parser's current position because no instance exists yet.
        /// </summary>
        public static SEUserFuncArg CreateInstance(ELParserImp Parser, SEField arg, IVarBase para, int nIdx)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", Parser.m_parser.LineNumber, Parser.m_parser.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", Parser.m_parser.LineNumber, Parser.m_parser.LinePosition, m_fncName, nIdx + 1, "Ref");
            }
            SENode n = arg.BackReference;
            if (n != null)
            {
                if (n is SENumber)
                {
                    // For example, a back reference that rounds to 3 ends the text with ", 0, 3)";
                    // the field type enum is written as its integer value.
                    String expr = String.Format("new FieldArgument_{0}(this, \"\", {1}, {2}, 0, {3})"
                        , UtilityTranslate.ELTypeToString(arg.Type), arg.FieldID.XQField, (int)arg.FieldID.FieldType
                        , (n as SENumber).GetValRoundOff);
                    return new HandleFieldArg(Parser, arg, para, expr, nIdx);
                }
                else
                {
                    return new HandleExprArg(Parser, arg, para, nIdx);
                }
            }
            String expr1 = String.Format("new FieldArgument_{0}(this, \"\", {1}, {2})",
            UtilityTranslate.ELTypeToString(arg.Type), arg.FieldID.XQField, (int)arg.FieldID.FieldType);
            return new HandleFieldArg(Parser, arg, para, expr1, nIdx);
        }
    }

    /// <summary>
    /// Like HandleFieldArg, but for field lookups that carry a frequency and an optional parameter;
    /// the text is built only in NodeTranslate, from the stored back-reference node.
    /// </summary>
    internal class HandleGetFieldArg : SEUserFuncArg
    {
        private FieldType m_fieldType;
        private int m_nXQTAID;
        private int m_nFreq;
        /// <summary>
        /// Numeric back-reference node or null; its rounded value becomes the round-off argument.
        /// </summary>
        private SENode m_BB;
        public FieldType Fieldtype
        {
            get
            {
                return m_fieldType;
            }
        }

        public int XQTAID
        {
            get
            {
                return m_nXQTAID;
            }
        }

        public int Freq
        {
            get
            {
                return m_nFreq;
            }
        }

        public HandleGetFieldArg(ELParserImp Parser, SEGetField arg, IVarBase para, String sNewExpr, int nIdx, SENode bb)
            : base(Parser, arg)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Ref");
            }

            m_fieldType = arg.FieldID.FieldType;
            m_nXQTAID = arg.FieldID.XQTAId;
            m_nFreq = arg.nFreq;
            m_sNewExpr = sNewExpr;
            m_BB = bb;
        }

        /// <summary>
        /// Passes an empty text. A numeric or absent back reference is kept as m_BB, and any other
        /// back reference sends the argument to HandleExprArg.
        /// </summary>
        public static SEUserFuncArg CreateInstance(ELParserImp Parser, SEGetField arg, IVarBase para, int nIdx)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", Parser.m_parser.LineNumber, Parser.m_parser.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", Parser.m_parser.LineNumber, Parser.m_parser.LinePosition, m_fncName, nIdx + 1, "Ref");
            }
            SENode n = arg.BackReference;
            if (n != null)
            {
                if (n is SENumber)
                {
                    return new HandleGetFieldArg(Parser, arg, para, "", nIdx,n);
                }
                else
                {
                    return new HandleExprArg(Parser, arg, para, nIdx);
                }
            }
            // Here n is null, so the round-off later defaults to 0.
            return new HandleGetFieldArg(Parser, arg, para, "", nIdx,n);
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // The base result is discarded; only the text built below is returned.
            base.NodeTranslate(translator, bBreak, nTab);
            SEGetField node = (SEGetField)m_arg;
            int m_nRoundOff=0;
            if(m_BB!=null)
            {
                // The cast holds because CreateInstance stores only an SENumber or null in m_BB.
                m_nRoundOff=((SENumber)m_BB).GetValRoundOff;
            }
            string strNewParams="";
            // The optional parameter is appended as its text plus its ELType as an integer.
            // Numbers are cast to int and stringified, booleans are stringified, strings pass as
            // they are, and any other type adds nothing.
            if(node.Param!=null)
            {
                switch(node.Param.Type)
                {
                    case ELType.Numeric:
                        strNewParams=String.Format(", ToString((int){0}), {1}",node.Param.NodeTranslate(translator,bBreak,nTab),(int)node.Param.Type);
                        break;
                    case ELType.String:
                        strNewParams=String.Format(", {0}, {1}",node.Param.NodeTranslate(translator,bBreak,nTab),(int)node.Param.Type);
                        break;
                    case ELType.TrueFalse:
                        strNewParams=String.Format(", ToString({0}), {1}",node.Param.NodeTranslate(translator,bBreak,nTab),(int)node.Param.Type);
                        break;
                    default:
                        strNewParams = "";
                        break;
                }
            }
            // For example, frequency 1, round-off 0 and no parameter give (this, "", field, type,
            // 1, 0); the result is also cached in m_sNewExpr.
            String strNewExpr = String.Format("new FieldArgument_{0}(this, \"\", {1}, {2}, {3}, {4}{5})",
                UtilityTranslate.ELTypeToString(node.Type), node.FieldID.XQField, (int)node.FieldID.FieldType, node.Freq, m_nRoundOff,strNewParams);
            m_sNewExpr = strNewExpr;
            return m_sNewExpr;
        }
    }

    /// <summary>
    /// Quote of the current symbol: a FieldArgument with an empty symbol string, built entirely in
    /// CreateInstance.
    /// </summary>
    internal class HandleGetQuoteArg : SEUserFuncArg
    {
        public HandleGetQuoteArg(ELParserImp Parser, SEGetQuote arg, IVarBase para, String sNewExpr, int nIdx)
            : base(Parser, arg)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Ref");
            }
            m_sNewExpr = sNewExpr;
        }

        public static SEUserFuncArg CreateInstance(ELParserImp Parser, SEGetQuote arg, IVarBase para, int nIdx)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", Parser.m_parser.LineNumber, Parser.m_parser.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", Parser.m_parser.LineNumber, Parser.m_parser.LinePosition, m_fncName, nIdx + 1, "Ref");
            }

            String expr = String.Format("new FieldArgument_{0}(this, \"\", {1}, {2})",
                UtilityTranslate.ELTypeToString(arg.Type),
                arg.FieldID.XQField, (int)arg.FieldID.FieldType);
            return new HandleGetQuoteArg(Parser, arg, para, expr, nIdx);
        }
    }

    /// <summary>
    /// Quote of a named symbol: the symbol node's translation takes the place of the empty symbol
    /// string that HandleGetQuoteArg uses.
    /// </summary>
    internal class HandleGetSymbolQuoteArg : SEUserFuncArg
    {
        public HandleGetSymbolQuoteArg(ELParserImp Parser, SEGetSymbolQuote arg, IVarBase para, String sNewExpr, int nIdx)
            : base(Parser, arg)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", this.LineNumber, this.LinePosition, m_fncName, nIdx + 1, "Ref");
            }
            m_sNewExpr = sNewExpr;
        }

        public static SEUserFuncArg CreateInstance(ELParserImp Parser, SEGetSymbolQuote arg, IVarBase para, int nIdx)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", Parser.m_parser.LineNumber, Parser.m_parser.LinePosition, m_fncName, nIdx + 1, "Array");
            }

            if (para.IsRef)
            {
                throw new ELException("E1037", Parser.m_parser.LineNumber, Parser.m_parser.LinePosition, m_fncName, nIdx + 1, "Ref");
            }

            String expr = String.Format("new FieldArgument_{0}(this, {1}, {2}, {3})",
                UtilityTranslate.ELTypeToString(arg.Type),
                arg.SESymbolNode.NodeTranslate(null, false, 0),
                arg.FieldID.XQField, (int)arg.FieldID.FieldType);
            return new HandleGetSymbolQuoteArg(Parser, arg, para, expr, nIdx);
        }
    }

    /// <summary>
    /// Scalar variable passed directly; the text keeps {0} for an optional dereference star and {1}
    /// for the class name until NodeTranslate.
    /// </summary>
    internal class HandleVarArg : SEUserFuncArg
    {
        /// <summary>
        /// Whether the variable is an input; this decides the dereference star and the
        /// ref-parameter check.
        /// </summary>
        private bool m_isInput;
        /// <summary>
        /// Taken from the parameter so that NodeTranslate can reject passing an input to a ref
        /// parameter.
        /// </summary>
        private bool m_bParaRef;
        /// <summary>
        /// Argument position kept for the E1004 error raised during translation.
        /// </summary>
        private int nLine, nPos;
        public HandleVarArg(ELParserImp Parser, SEVarRefNode arg, String sNewExpr, IVarBase para, bool isInput, int nIdx)
            : base(Parser, arg)
        {
            nLine = arg.LineNumber;
            nPos = arg.LinePosition;
            m_sNewExpr = sNewExpr;
            m_isInput = isInput;
            m_bParaRef = para.IsRef;
        }

        /// <summary>
        /// Only array parameters are rejected here. Serial and ref parameters instead set
        /// IsSerial/IsRef on the variable object returned by GetVar, not just on this argument.
        /// </summary>
        public static SEUserFuncArg CreateInstance(ELParserImp Parser, SEVarRefNode arg, IVarBase para, int nIdx)
        {
            if (para.IsArray)
            {
                throw new ELException("E1037", Parser.m_parser.LineNumber, Parser.m_parser.LinePosition, m_fncName, nIdx + 1, "Array");
            }
            if (para.IsSerial)
            {
                arg.GetVar.IsSerial = true;
            }

            if (para.IsRef)
            {
                arg.GetVar.IsRef = true;
            }

            // The variable's BB decides the form: none, a numeric offset appended as a rounded
            // int, or an expression. The expression case goes through HandleExprArg and so throws
            // E1037 when the parameter is ref.
            SENode n = arg.BB;
            if (n == null)
            {
                // With no BB the template is new VarArgument_T(this, {0}{1}::name), where name is
                // the variable's cppName.
                String expr = String.Format("new VarArgument_{0}(this, {1}{2}::{3})",
                    UtilityTranslate.ELTypeToString(arg.Type), "{0}", "{1}", UtilityTranslate.cppName(arg.GetVar));
                return new HandleVarArg(Parser, arg, expr, para, arg.GetVar.IsInput, nIdx);
            }
            else if (n is SENumber)
            {
                String expr = String.Format("new VarArgument_{0}(this, {1}{2}::{3}, {4})",
                    UtilityTranslate.ELTypeToString(arg.Type), "{0}", "{1}", UtilityTranslate.cppName(arg.GetVar), (n as SENumber).GetValRoundOff);
                return new HandleVarArg(Parser, arg, expr, para, arg.GetVar.IsInput, nIdx);
            }
            else
            {
                return new HandleExprArg(Parser, arg, para, nIdx);
            }
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string strRef_Star = string.Empty;
            // Input variables are used through a pointer elsewhere (->), so in Filter scripts the
            // member is dereferenced with *.
            if (m_isInput && translator.Type == ScriptType.Filter)
            {
                strRef_Star = "*";// Addition for the UIManager
            }
            // Passing an input variable to a ref parameter is an E1004 error in Function and
            // Sensor scripts; other script types let it through.
            if (m_isInput && m_bParaRef)
            {
                if (translator.Type == ScriptType.Function ||
                    translator.Type == ScriptType.Sensor ||
                    translator.Type == ScriptType.Sensor)
                {
                    throw new ELException("E1004", nLine, nPos, m_fncName, m_arg.TokenText);
                }
            }
            // For example, a Filter input yields new VarArgument_T(this, *Class::name), and a
            // non-Filter input has no star.
            return String.Format(m_sNewExpr, strRef_Star, translator.ClassName);
        }
    }

    /// <summary>
    /// Array variable argument; its text is complete at creation. When one element rather than the
    /// whole array is passed, CreateInstance hands off to the element or expression handlers.
    /// </summary>
    internal class HandleVarArrayArg : SEUserFuncArg
    {
        public HandleVarArrayArg(ELParserImp Parser, SEVarRefNode arg, String sNewExpr, 
                                 int nIdx)
            : base(Parser, arg)
        {
            m_sNewExpr = sNewExpr;
        }

        public static SEUserFuncArg CreateInstance(ELParserImp Parser, SEVarRefNode arg, 
                                                   IVarBase para, int nIdx)
        {
            if (para.IsSerial)
            {
                arg.GetVar.IsSerial = true;
            }

            if (para.IsRef)
            {
                arg.GetVar.IsRef = true;
            }

            // Input arrays are always dereferenced here, whatever the script type, unlike
            // HandleVarArg, which adds the star only in Filter scripts.
            string strRef_Star = string.Empty;
            if (arg.GetVar.IsInput)
            {
                strRef_Star = "*";
            }

            // The whole array goes to an array parameter; as with scalars, the BB is absent, a
            // numeric offset, or an expression.
            if (para.IsArray)
            {
                SENode n = arg.BB;
                if (n == null)
                {
                    String expr = String.Format("new VarArrayArgument_{0}(this, {1}{2})",
                    UtilityTranslate.ELTypeToString(arg.Type), strRef_Star,
                    UtilityTranslate.cppName(arg.GetVar));
                    return new HandleVarArrayArg(Parser, arg, expr, nIdx);
                }
                else if (n is SENumber)
                {
                    String expr = String.Format("new VarArrayArgument_{0}(this, {1}{2}, {3})",
                        UtilityTranslate.ELTypeToString(arg.Type), strRef_Star,
                        UtilityTranslate.cppName(arg.GetVar), (n as SENumber).GetValRoundOff);
                    return new HandleVarArrayArg(Parser, arg, expr, nIdx);
                }
                else
                {
                    // HandleExprArg rejects array parameters, so this path ends in E1037.
                    return new HandleExprArg(Parser, arg, para, nIdx);
                }
            }
            else
            {
                // Scalar parameter: the array argument must be indexed, otherwise E1004.
                if (arg.GetListIndices == null)
                {
                    throw new ELException("E1004", arg.LineNumber, arg.LinePosition, m_fncName, arg.TokenText);
                }

                // A ref parameter needs an element reference. If every index is a numeric literal,
                // the indices are written into the text; otherwise each index becomes its own
                // expression.
                if (para.IsRef)
                {
                    SENodeList l = arg.GetListIndices;
                    bool bConstantIndices = true;
                    List<int> constantidxs = new List<int>();
                    foreach (SENode n in l)
                    {
                        if (!(n is SENumber))
                        {
                            bConstantIndices = false;
                            break;
                        }
                        SENumber num = n as SENumber;
                        constantidxs.Add(num.GetValRoundOff);
                    }
                    if (bConstantIndices)
                    {
                        string constConstants = "";
                        foreach (int intConstant in constantidxs)
                        {
                            constConstants += (", " + intConstant.ToString());
                        }
                        // For example, indices [2][5] give new
                        // VarArrayElementArgument_T<{0}>(this, name, 2, 2, 5), where the first 2
                        // is the index count.
                        String expr = String.Format("new VarArrayElementArgument_{0}<{1}>(this, {2}, {3}{4})",
                            UtilityTranslate.ELTypeToString(arg.Type),
                            "{0}", UtilityTranslate.cppName(arg.GetVar), constantidxs.Count, constConstants);
                        return new HandleVarArrayElementConstant(Parser, arg, expr, nIdx);
                    }
                    else
                    {
                        return new HandleVarArrayElement(Parser, arg, para, nIdx);
                    }
                }
                else
                {
                    // By-value scalar parameter: the element is simply evaluated as an expression.
                    return new HandleExprArg(Parser, arg, para, nIdx);
                }
            }
        }
    }

    /// <summary>
    /// Array element with constant indices; only the class-name placeholder is left to fill.
    /// </summary>
    internal class HandleVarArrayElementConstant : SEUserFuncArg
    {
        public HandleVarArrayElementConstant(ELParserImp Parser, SEVarRefNode arg, String sNewExpr, int nIdx)
            : base(Parser, arg)
        {
            m_sNewExpr = sNewExpr;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            return String.Format(m_sNewExpr, translator.ClassName);
        }
    }

    /// <summary>
    /// Array element with at least one computed index; each index becomes a separate expr_ member.
    /// </summary>
    internal class HandleVarArrayElement : SEUserFuncArg
    {
        private SENodeList m_listExpr;
        public HandleVarArrayElement(ELParserImp Parser, SEVarRefNode arg, IVarBase para, int nIdx)
            : base(Parser, arg)
        {
            // For serial parameters each index is rewritten against the bb offset into a new list;
            // otherwise the variable's own index list is used.
            if (para.IsSerial)
            {
                m_listExpr = new SENodeList(Parser);
                foreach (SENode n in arg.GetListIndices)
                {
                    m_listExpr.Add(n.NodeToBackRef(Parser, new SEBBOffset(Parser)));
                }
            }
            else
            {
                m_listExpr = arg.GetListIndices;
            }
            // {0} becomes the class name and {1} the list of per-index expression pointers; the
            // index count is fixed now.
            m_sNewExpr = String.Format("new VarArrayElementArgument_{0}<{1}>(this, {2}, {3}{4})",
                UtilityTranslate.ELTypeToString(arg.Type),
                "{0}", UtilityTranslate.cppName(arg.GetVar), m_listExpr.Count,"{1}");
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string strIdxPara = "";
            foreach (SENode n in m_listExpr)
            {
                // For example, two indices give ", &Class::expr_A, &Class::expr_B", where A and B
                // are the names ExprDefine returns.
                strIdxPara += (String.Format(", &{0}::expr_{1}", translator.ClassName, UtilityTranslate.ExprDefine(translator, n)));
            }
            return String.Format(m_sNewExpr, translator.ClassName,strIdxPara);
        }
    }
    #endregion SEUserFuncArg
}
