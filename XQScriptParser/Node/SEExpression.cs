/*
 * Holds the expression nodes of the syntax tree: boolean literals, unary and binary operators,
 * field references and variable references. Constructors check operand types, throw ELException
 * codes E1042 or E1044 on a mismatch, and set Type and IsInput; a composite node is IsInput only
 * when all of its parts are. NodeToBackRef pushes a bar offset down to the leaves, where fields
 * and variable references add it to their own offset with AddOffset. NodeTranslate then builds C++
 * expression text, and Index turns offsets and subscripts into integer positions. Copy
 * constructors share the child nodes rather than cloning them, so a clone and its source reach the
 * same child objects.
 */
using System;
using BrideVo.Common;
using BrideVo.Script;
using XQScriptParser.Object;
using XQScriptParser.Var;

namespace XQScriptParser.Node
{
    /// <summary>
    /// true / false
    /// </summary>
    class SEBoolean : SENode
    {
        public bool Value { get; protected set; }

        public SEBoolean(ELParserImp Parser, string strValue) : base(Parser)
        {
            Type = ELType.TrueFalse;
            // Only the word true, after trimming and ignoring case, gives true: "TRUE " is true
            // and "yes" is false.
            Value = strValue.Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
            // A literal counts as input, so an expression built only from literals keeps IsInput,
            // since binary nodes require it on both sides.
            IsInput = true;
        }

        public SEBoolean(SEBoolean node) : base(node)
        {
            Value = node.Value;
        }

        public override SENode Clone()
        {
            return new SEBoolean(this);
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            return Value ? "true" : "false";
        }

        /// <summary>
        /// A constant has the same value on every bar, so a back reference leaves it unchanged.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            return this;
        }

        public override string GetELCode()
        {
            return Value ? "true" : "false";
        }
    }

    /// <summary>
    /// -x, +x, not x
    /// </summary>
    class SEUnaryExpression : SENode
    {
        private string m_strOP;
        private SENode m_nodeExpr;

        public SEUnaryExpression(ELParserImp Parser, string strOP, SENode nodeExpr)
            : base(Parser)
        {
            m_nodeExpr = nodeExpr;
            // Upper-casing makes "not" and "Not" match "NOT"; "-" and "+" are unaffected.
            m_strOP = strOP.ToUpper();
            // Rejects any string operand, NOT on a numeric operand, and - or + on a true/false
            // operand; the error reports the operator as written.
            if (m_nodeExpr.Type == ELType.String
                || (m_nodeExpr.Type == ELType.Numeric && m_strOP == "NOT")
                || (m_nodeExpr.Type == ELType.TrueFalse && m_strOP != "NOT"))
            {
                throw new ELException("E1044", m_nodeExpr.LineNumber, m_nodeExpr.LinePosition, strOP);
            }
            Type = m_nodeExpr.Type;
            IsInput = m_nodeExpr.IsInput;
        }

        public SEUnaryExpression(SEUnaryExpression node)
            : base(node)
        {
            m_nodeExpr = node.m_nodeExpr;
            m_strOP = node.m_strOP;
        }

        public override SENode Clone()
        {
            return new SEUnaryExpression(this);
        }

        public bool IsLiteral { get { return m_nodeExpr is SENumber; } }

        /// <summary>
        /// The casts hold only when IsLiteral is true. With operator "-" over 5 the value is -5,
        /// and with "+" it is 5.
        /// </summary>
        public double LiteralValue { get { return m_strOP == "-" ? -((SENumber)m_nodeExpr).Value : ((SENumber)m_nodeExpr).Value; } }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            m_nodeExpr = m_nodeExpr.NodeToBackRef(Parser, nodeBB);
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string strExpr = m_nodeExpr.NodeTranslate(translator, bBreak, nTab);
            // For an operand x, NOT gives "(!(x))" and "-" gives "(-(x))".
            return m_strOP == "NOT" ? "(!(" + strExpr + "))" : "(" + m_strOP + "(" + strExpr + "))";
        }

        public override string GetELCode()
        {
            // There is no space after "-" or "+", so negating 5 rebuilds "-5".
            return (m_strOP == "NOT" ? "NOT " : m_strOP) + m_nodeExpr.GetELCode();
        }
    }

    /// <summary>
    /// 二元運算：邏輯、比較、四則
    /// </summary>
    class SEBinaryExpression : SENode
    {
        private SENode m_nodeLeft;
        private SENode m_nodeRight;
        public string Operator { get; protected set; }

        public SEBinaryExpression(ELParserImp Parser, SENode nodeLeft, string strOP, SENode nodeRight)
            : base(Parser)
        {
            // The node takes its position from the left operand, so errors on the whole expression
            // point to its start.
            LineNumber = nodeLeft.LineNumber;
            LinePosition = nodeLeft.LinePosition;
            m_nodeLeft = nodeLeft;
            m_nodeRight = nodeRight;
            Operator = strOP.ToUpper();

            // Both sides must have the same type before any operator check; for example 1 + "a"
            // fails here, with the error placed at the right operand.
            if (m_nodeLeft.Type != m_nodeRight.Type)
            {
                throw new ELException("E1042", nodeRight.LineNumber, nodeRight.LinePosition, strOP);
            }

            // AND/OR/XOR need true/false operands. = and <> accept any type, and the ordering
            // comparisons accept anything except true/false; all of these yield true/false. The
            // default branch covers arithmetic: it rejects true/false, allows strings only with
            // "+", and keeps the operand type.
            switch (Operator)
            {
                case "AND":
                case "OR":
                case "XOR":
                    if (m_nodeLeft.Type != ELType.TrueFalse)
                        throw new ELException("E1044", nodeLeft.LineNumber, nodeLeft.LinePosition, strOP);
                    Type = ELType.TrueFalse;
                    break;
                case "=":
                case "<>":
                    Type = ELType.TrueFalse;
                    break;
                case "<":
                case ">":
                case "<=":
                case ">=":
                    if (m_nodeLeft.Type == ELType.TrueFalse)
                        throw new ELException("E1044", nodeLeft.LineNumber, nodeLeft.LinePosition, strOP);
                    Type = ELType.TrueFalse;
                    break;
                default:
                    if (m_nodeLeft.Type == ELType.TrueFalse || (m_nodeLeft.Type == ELType.String && Operator != "+"))
                        throw new ELException("E1044", nodeLeft.LineNumber, nodeLeft.LinePosition, strOP);
                    Type = m_nodeLeft.Type;
                    break;
            }
            // The result is input only if both sides are.
            IsInput = m_nodeLeft.IsInput && m_nodeRight.IsInput;
        }

        public SEBinaryExpression(SEBinaryExpression node)
            : base(node)
        {
            Operator = node.Operator;
            m_nodeLeft = node.m_nodeLeft;
            m_nodeRight = node.m_nodeRight;
        }

        public override SENode Clone()
        {
            return new SEBinaryExpression(this);
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            m_nodeLeft = m_nodeLeft.NodeToBackRef(Parser, nodeBB);
            m_nodeRight = m_nodeRight.NodeToBackRef(Parser, nodeBB);
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string strLeft = m_nodeLeft.NodeTranslate(translator, bBreak, nTab);
            string strRight = m_nodeRight.NodeTranslate(translator, bBreak, nTab);
            switch (Operator)
            {
                case "AND": return "(" + strLeft + " && " + strRight + ")";
                case "OR": return "(" + strLeft + " || " + strRight + ")";
                // On two booleans, != is true exactly when one side is true, which matches XOR.
                case "XOR": return "(" + strLeft + " != " + strRight + ")";
                // Comparisons go through the Eq, NotEq, Less, Greater, LessEq and GreaterEq
                // helpers instead of raw C++ operators.
                case "=": return "(Eq(" + strLeft + ", " + strRight + "))";
                case "<>": return "(NotEq(" + strLeft + ", " + strRight + "))";
                case "<": return "(Less(" + strLeft + ", " + strRight + "))";
                case ">": return "(Greater(" + strLeft + ", " + strRight + "))";
                case "<=": return "(LessEq(" + strLeft + ", " + strRight + "))";
                case ">=": return "(GreaterEq(" + strLeft + ", " + strRight + "))";
                case "+":
                    // Wrapping the left side in std::string makes + concatenate even when both
                    // sides are C string literals, which C++ cannot add directly.
                    if (Type == ELType.String)
                        return "(std::string(" + strLeft + ") + " + strRight + ")";
                    return "(" + strLeft + " + " + strRight + ")";
                default:
                    // Any other operator is inserted verbatim; for example a * b becomes "(a *
                    // b)".
                    return "(" + strLeft + " " + Operator + " " + strRight + ")";
            }
        }

        public override string GetELCode()
        {
            // Every binary node is parenthesized, so the rebuilt text keeps the tree's grouping.
            return "(" + m_nodeLeft.GetELCode() + " " + Operator + " " + m_nodeRight.GetELCode() + ")";
        }
    }

    /// <summary>
    /// 以縮寫引用的欄位，例如 Close、C
    /// </summary>
    class SEField : SEGetFieldBase
    {
        public SEField(ELParserImp Parser, string strAbbr, ScriptType scriptType)
            : base(Parser)
        {
            InitFieldByAbbr(strAbbr, scriptType);
        }

        public SEField(SEField node)
            : base(node)
        {
            FieldLiteral = node.FieldLiteral;
        }

        public override SENode Clone()
        {
            return new SEField(this);
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            // Repeated back references accumulate in BackReference; constants are folded, for
            // example 1 then 2 gives 3.
            BackReference = SEVarRefNode.AddOffset(Parser, BackReference, nodeBB);
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            AddTranslatorField(translator, 0);

            // With no back reference the offset is "0", meaning the current bar.
            string sBackRef = BackReference == null ? "0" : BackReference.NodeTranslate(translator, bBreak, nTab);
            // The field accessor follows the node type; numeric and any other type use F_DBL.
            switch (Type)
            {
                case ELType.String:
                    return string.Format("F_STR({0}, {1}, FREQ::None)", FieldID.XQField, sBackRef);
                case ELType.TrueFalse:
                    return string.Format("F_BOOL({0}, {1}, FREQ::None)", FieldID.XQField, sBackRef);
                default:
                    return string.Format("F_DBL({0}, {1}, FREQ::None)", FieldID.XQField, sBackRef);
            }
        }

        public override string GetELCode()
        {
            return FieldLiteral;
        }
    }

    /// <summary>
    /// 變數的引用：x、x[1]、arr[i]、arr[i][1]
    /// </summary>
    class SEVarRefNode : SENode
    {
        private IVarBase m_var;

        public IVarBase GetVar { get { return m_var; } }
        /// <summary>
        /// This is null for a plain variable or for a whole array passed without subscripts.
        /// </summary>
        public SENodeList GetListIndices { get; protected set; }
        /// <summary>
        /// BB is the bar offset accumulated by NodeToBackRef; null means the current bar.
        /// </summary>
        public SENode BB { get; protected set; }

        public SEVarRefNode(ELParserImp Parser, IVarBase var, SENodeList listIndices)
            : base(Parser)
        {
            m_var = var;
            GetListIndices = listIndices;
            Type = var.BaseType;
            IsInput = var.IsInput;
        }

        public SEVarRefNode(SEVarRefNode node)
            : base(node)
        {
            m_var = node.m_var;
            GetListIndices = node.GetListIndices;
            BB = node.BB;
        }

        public override SENode Clone()
        {
            return new SEVarRefNode(this);
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            // Referring to a past bar marks a non-array variable as serial; arrays are not marked.
            if (!m_var.IsArray)
                m_var.IsSerial = true;

            BB = AddOffset(Parser, BB, nodeBB);
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // A whole array is passed as the array object itself; an input array is reached
            // through a pointer, so it is dereferenced with "*".
            if (m_var.IsArray && GetListIndices == null) // 整個陣列（傳給內建函數）：陣列物件本身
                return (m_var.IsInput ? "*" : "") + UtilityTranslate.cppName(m_var);
            // An input variable is a pointer and uses ->Get; others use .Get. The first argument
            // is always the bar offset.
            string strGet = UtilityTranslate.cppName(m_var) + (m_var.IsInput ? "->Get(" : ".Get(") + Index(BB, translator, bBreak, nTab);
            if (m_var.IsArray && GetListIndices != null)
            {
                // For subscripted arrays, ArrayDim follows the offset, then each subscript. With
                // ArrayDim 2 and subscripts 3 and j at the current bar, the result is Get(0, 2, 3,
                // INT(<j>)).
                strGet += ", " + m_var.ArrayDim;
                foreach (SENode index in GetListIndices)
                    strGet += ", " + Index(index, translator, bBreak, nTab);
            }
            return strGet + ")";
        }

        /// <summary>
        /// 再往前引用 nodeBB 根時的位移：常數相加，其餘以 + 連接
        /// </summary>
        internal static SENode AddOffset(ELParserImp Parser, SENode nodeOffset, SENode nodeBB)
        {
            // Two constants are folded into a new number, for example 1 and 2 give 3.
            if (nodeOffset is SENumber && nodeBB is SENumber)
                return new SENumber(Parser, (((SENumber)nodeOffset).Value + ((SENumber)nodeBB).Value).ToString());
            // With no existing offset, nodeBB is returned as is. Otherwise a "+" node is built,
            // and that node's constructor throws E1042 if the two sides differ in type.
            return nodeOffset == null ? nodeBB : new SEBinaryExpression(Parser, nodeOffset, "+", nodeBB);
        }

        /// <summary>
        /// 整數位置：常數四捨五入，bb 原樣，其餘以 INT() 取整
        /// </summary>
        internal static string Index(SENode node, IELTranslator translator, bool bBreak, int nTab)
        {
            // A missing offset or subscript means position 0.
            if (node == null)
                return "0";
            // Constants are emitted as their rounded value through GetValRoundOff. A bar-offset
            // node is emitted without INT, and any other expression is wrapped in INT().
            if (node is SENumber)
                return ((SENumber)node).GetValRoundOff.ToString();
            if (node is SEBBOffset)
                return node.NodeTranslate(translator, bBreak, nTab);
            return "INT(" + node.NodeTranslate(translator, bBreak, nTab) + ")";
        }

        public override string GetELCode()
        {
            // Only the name is rebuilt; subscripts and offsets are left out.
            return m_var.Name;
        }
    }
}
