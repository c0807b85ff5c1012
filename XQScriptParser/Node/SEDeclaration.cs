/*
 * Builds the declaration nodes of the syntax tree and turns them into pieces of generated C++.
 * SEVarNode spreads one declared variable or array over several sections through the translator:
 * constructor statements, a Reset at eval-init, an evaluation of the initial value followed by
 * Restore before each bar, and a header member. SEInputArgument emits a header pointer member and
 * an argument-init line that fetches the input by its index, using the translated default value.
 * Both translate methods return null because all of their output goes through the translator's Add
 * calls.
 */
using BrideVo.Common;
using XQScriptParser.Object;
using XQScriptParser.Var;

namespace XQScriptParser.Node
{
    /// <summary>
    /// input: / variable: / array: 宣告敘述
    /// </summary>
    class SEVarStatement : SEStatement
    {
        public SEVarStatement(ELParserImp Parser, SENode[] nodes)
            : base(Parser, nodes)
        {
        }
    }

    /// <summary>
    /// 變數或陣列的宣告與初始值
    /// </summary>
    class SEVarNode : SENode
    {
        private IVarBase m_var;
        private SENode m_nodeInit;
        private SENodeList m_listDims;

        public IVarBase GetVar { get { return m_var; } }

        public SEVarNode(ELParserImp Parser, IVarBase var, SENode nodeInit)
            : base(Parser)
        {
            m_var = var;
            m_nodeInit = nodeInit;
            Type = var.BaseType;
        }

        /// <summary>
        /// listDims holds the declared array dimensions and is handed to cppConstructor; the
        /// three-argument constructor leaves it null.
        /// </summary>
        public SEVarNode(ELParserImp Parser, IVarBase var, SENode nodeInit, SENodeList listDims)
            : this(Parser, var, nodeInit)
        {
            m_listDims = listDims;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // The constructor statement and the intrabarpersist statement are added in this order.
            translator.AddCPPConstructorStatement(UtilityTranslate.cppConstructor(m_var, m_listDims));
            translator.AddCPPConstructorStatement(UtilityTranslate.cppVarIntrabarpersist(m_var));
            translator.AddCPPEvalInitStatement(string.Format("{0}.Reset();", UtilityTranslate.cppName(m_var)));
            // The initial-value evaluation is added before the Restore call, so Restore follows it
            // in the pre-bar list.
            translator.AddCPPPreEvalBarStatement(UtilityTranslate.cppEvalBar(m_var, m_nodeInit, translator));
            translator.AddCPPPreEvalBarStatement(UtilityTranslate.cppName(m_var) + ".Restore();");
            translator.AddHMemberStatement(UtilityTranslate.hMember(m_var));
            return null;
        }
    }

    /// <summary>
    /// 指標、警示、選股腳本的輸入參數
    /// </summary>
    class SEInputArgument : SENode
    {
        private IVarBase m_var;
        private SENode m_nodeInit;
        private int m_nIndex;

        public SEInputArgument(ELParserImp Parser, IVarBase var, SENode nodeInit, int index)
            : base(Parser)
        {
            m_var = var;
            m_nodeInit = nodeInit;
            m_nIndex = index;
            Type = var.BaseType;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            translator.AddHMemberStatement("IVarPrimitive<" + UtilityTranslate.ELTypeToCSType(Type) + ">* " + UtilityTranslate.cppName(m_var) + ";");
            // m_nIndex is the input's position and is passed as the first argument of
            // GetInput_<type>; the default expression is translated inline as the second argument.
            translator.AddCPPArgInitStatement(UtilityTranslate.cppName(m_var) + " = GetInput_" + UtilityTranslate.ELTypeToString(Type)
                + "(" + m_nIndex + ", " + m_nodeInit.NodeTranslate(translator, bBreak, nTab) + ");");
            return null;
        }
    }
}
