/*
 * Parse-tree nodes for statements and control flow, each turning its part of a script into C++
 * text. NodeTranslate adds lines to the translator's per-bar evaluation body, indented with nTab
 * tabs, and returns null. Both loop kinds can go through TranslateLoop, which brackets the loop
 * with BeginLoop, OnLoop and EndLoop calls on a runtime loop service; the member that holds the
 * service is declared and initialised only once per translator. A switch becomes a braced block
 * that evaluates its value once into sVar[0], with its cases chained as if, else if and else
 * branches. Type checks on conditions and for ranges run in the constructors, so bad scripts fail
 * while the tree is being built.
 */
using System.Collections.Generic;
using BrideVo.Common;
using XQScriptParser.Object;
using XQScriptParser.Var;

namespace XQScriptParser.Node
{
    /// <summary>
    /// ;
    /// </summary>
    class SEEmptyStatement : SEStatement
    {
        public SEEmptyStatement(ELParserImp Parser)
            : base(Parser)
        {
        }
    }

    /// <summary>
    /// begin ... end
    /// </summary>
    class SEBlockStatement : SEStatement
    {
        public SEBlockStatement(ELParserImp Parser, SEStatement stmt)
            : base(Parser)
        {
            Add(stmt);
        }
    }

    /// <summary>
    /// break;
    /// </summary>
    class SEBreakStatement : SEStatement
    {
        public SEBreakStatement(ELParserImp Parser)
            : base(Parser)
        {
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // Emits a C++ break at the current indentation; bBreak does not change the output.
            translator.AddCPPEvalBarStatement(new string('\t', nTab) + "break;");
            return null;
        }
    }

    /// <summary>
    /// 函數呼叫作爲敘述
    /// </summary>
    class SEFuncExpStatement : SEStatement
    {
        private SENode m_nodeFunc;

        public SEFuncExpStatement(ELParserImp Parser, SENode nodeFunc)
            : base(Parser)
        {
            m_nodeFunc = nodeFunc;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // The call is translated as an expression and made into a statement with a trailing
            // semicolon; an empty translation emits nothing.
            string strExpr = m_nodeFunc.NodeTranslate(translator, bBreak, nTab);
            if (!string.IsNullOrEmpty(strExpr))
                translator.AddCPPEvalBarStatement(new string('\t', nTab) + strExpr + ";");
            return null;
        }
    }

    /// <summary>
    /// 迴圈共用：經由 IScriptRuntimeExtSvcLoop 通知執行端
    /// </summary>
    abstract class SELoopStatement : SEStatement
    {
        protected SELoopStatement(ELParserImp Parser)
            : base(Parser)
        {
        }

        //第一個迴圈取得 m_extSvcLoop
        protected static void InitExtSvcLoop(IELTranslator translator)
        {
            // The translator's flag makes the member declaration and its setup lines appear once,
            // however many loops the script has; at run time a missing service throws
            // std::exception during init.
            if (translator.IsGetExtSvcLoop == false)
            {
                translator.AddHMemberStatement("IScriptRuntimeExtSvcLoop* m_extSvcLoop;");
                translator.AddCPPEvalInitStatement("m_extSvcLoop = (IScriptRuntimeExtSvcLoop*)GetCtx()->GetExtService(EXTSVCTYPE::$Loop);");
                translator.AddCPPEvalInitStatement("if(NULL == m_extSvcLoop)");
                translator.AddCPPEvalInitStatement("\tthrow std::exception(); // m_extSvcLoop is null");
                translator.IsGetExtSvcLoop = true;
            }
        }

        protected void TranslateLoop(IELTranslator translator, int nTab, string strLoop, SEStatement stmt)
        {
            InitExtSvcLoop(translator);
            string tap = new string('\t', nTab);
            // Order matters: BeginLoop comes before the loop header, OnLoop runs first in every
            // iteration, and EndLoop runs after the loop ends. The body is translated one level
            // deeper with bBreak true.
            translator.AddCPPEvalBarStatement(tap + "m_extSvcLoop->BeginLoop();");
            translator.AddCPPEvalBarStatement(tap + strLoop);
            translator.AddCPPEvalBarStatement(tap + "{");
            translator.AddCPPEvalBarStatement(tap + "\tm_extSvcLoop->OnLoop();");
            stmt.NodeTranslate(translator, true, nTab + 1);
            translator.AddCPPEvalBarStatement(tap + "}");
            translator.AddCPPEvalBarStatement(tap + "m_extSvcLoop->EndLoop();");
        }
    }

    /// <summary>
    /// while 條件 敘述
    /// </summary>
    class SEWhileStatement : SELoopStatement
    {
        private SENode m_nodeCondition;
        private SEStatement m_stmt;

        public SEWhileStatement(ELParserImp Parser, SENode nodeCondition, SEStatement stmt)
            : base(Parser)
        {
            m_nodeCondition = nodeCondition;
            // A condition that is not TrueFalse is rejected with E1025 at the condition's own line
            // and column.
            if (m_nodeCondition.Type != ELType.TrueFalse)
                throw new ELException("E1025", m_nodeCondition.LineNumber, m_nodeCondition.LinePosition);
            m_stmt = stmt;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            TranslateLoop(translator, nTab, "while (" + m_nodeCondition.NodeTranslate(translator, bBreak, nTab) + ")", m_stmt);
            return null;
        }
    }

    /// <summary>
    /// for 變數 = 起 to/downto 迄 敘述
    /// </summary>
    class SEForStatement : SELoopStatement
    {
        private IVarBase m_var;
        private SEBinaryExpression_Case_For m_nodeRange;
        private SEStatement m_stmt;
        private bool m_bLoopService;

        public SEForStatement(ELParserImp Parser, IVarBase var, SENode nodeRange, SEStatement stmt, bool bLoopService)
            : base(Parser)
        {
            m_var = var;
            // The range must be a for-range node (from to/downto to); anything else raises E1029
            // with "for" at the range's position.
            m_nodeRange = nodeRange as SEBinaryExpression_Case_For;
            if (m_nodeRange == null)
                throw new ELException("E1029", nodeRange.LineNumber, nodeRange.LinePosition, "for");
            m_stmt = stmt;
            m_bLoopService = bLoopService;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // Input variables are accessed through a pointer ("->") and others as objects (".").
            string strVar = UtilityTranslate.cppName(m_var) + (m_var.IsInput ? "->" : ".");
            string strRange = m_nodeRange.NodeTranslatefor(translator);
            // Only the operator "TO" counts up; any other value counts down. With prefix "v." and
            // range R, counting up gives "for (v.Set(0, ForFrom(R)); LessEq(v.Get(0), ForTo(R));
            // v.Set(0, v.Get(0) + 1))", so both ends are included.
            bool bUp = m_nodeRange.Operator == "TO";
            string strLoop = string.Format("for ({0}Set(0, ForFrom({1})); {2}({0}Get(0), ForTo({1})); {0}Set(0, {0}Get(0) {3} 1))",
                strVar, strRange, bUp ? "LessEq" : "GreaterEq", bUp ? "+" : "-");

            // With the loop service the loop is bracketed by the service calls; without it a plain
            // for loop with the same header is emitted.
            if (m_bLoopService)
            {
                TranslateLoop(translator, nTab, strLoop, m_stmt);
                return null;
            }

            string tap = new string('\t', nTab);
            translator.AddCPPEvalBarStatement(tap + strLoop);
            translator.AddCPPEvalBarStatement(tap + "{");
            m_stmt.NodeTranslate(translator, true, nTab + 1);
            translator.AddCPPEvalBarStatement(tap + "}");
            return null;
        }
    }

    /// <summary>
    /// switch (值) begin case ...: ... default: ... end
    /// </summary>
    class SESwitchStatement : SEStatement
    {
        private SENode m_nodeCondition;
        private SEStatement m_stmtCases;

        public SESwitchStatement(ELParserImp Parser, SENode nodeCondition, SEStatement stmtCases)
            : base(Parser)
        {
            m_nodeCondition = nodeCondition;
            m_stmtCases = stmtCases;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string tap = new string('\t', nTab);
            // A lone case is not wrapped in a list, so it is used directly; otherwise the cases
            // are the statement's Arguments, and each one must be an SECaseStatement because the
            // foreach casts it.
            IEnumerable<SENode> cases = m_stmtCases is SECaseStatement ? new SENode[] { m_stmtCases } : (IEnumerable<SENode>)m_stmtCases.Arguments;

            translator.AddCPPEvalBarStatement(tap + "{");
            // The value is evaluated once into sVar[0], and the surrounding braces keep sVar local
            // to this switch, so nested switches each get their own.
            translator.AddCPPEvalBarStatement(tap + "\t" + UtilityTranslate.ELTypeToCSType(m_nodeCondition.Type) + " sVar[1] = { "
                + m_nodeCondition.NodeTranslate(translator, bBreak, nTab) + " };");
            // Only the first case opens with "if"; each later one continues the chain.
            bool bFirst = true;
            foreach (SECaseStatement caseStmt in cases)
            {
                caseStmt.TranslateCase(translator, bBreak, nTab + 1, bFirst);
                bFirst = false;
            }
            translator.AddCPPEvalBarStatement(tap + "}");
            return null;
        }
    }

    /// <summary>
    /// case 值[, 值...]: 敘述 / default: 敘述
    /// </summary>
    class SECaseStatement : SEStatement
    {
        public enum CASETYPE { isDefault, argu }

        private CASETYPE m_type;
        private SENodeList m_listValues;
        private SEStatement m_stmt;

        public SECaseStatement(ELParserImp Parser, CASETYPE type, SENodeList listValues, SEStatement stmt)
            : base(Parser)
        {
            m_type = type;
            m_listValues = listValues;
            m_stmt = stmt;
        }

        /// <summary>
        /// 以 if / else if / else 串接各 case，值放在 sVar[0]
        /// </summary>
        public void TranslateCase(IELTranslator translator, bool bBreak, int nTab, bool bFirst)
        {
            string tap = new string('\t', nTab);
            if (m_type == CASETYPE.isDefault)
            {
                // A default that comes after other cases becomes "else"; as the first case it is
                // emitted as a bare block that always runs.
                if (!bFirst)
                    translator.AddCPPEvalBarStatement(tap + "else");
            }
            else
            {
                List<string> conditions = new List<string>();
                foreach (SENode value in m_listValues)
                {
                    // Range and unary case values already translate to full conditions; plain
                    // values are compared with Eq against sVar[0]. "case 1, 3:" gives "if
                    // (Eq(sVar[0], 1) || Eq(sVar[0], 3))".
                    if (value is SEUnaryExpression_Case || value is SEBinaryExpression_Case_For)
                        conditions.Add("(" + value.NodeTranslate(translator, bBreak, nTab) + ")");
                    else
                        conditions.Add("Eq(sVar[0], " + value.NodeTranslate(translator, bBreak, nTab) + ")");
                }
                translator.AddCPPEvalBarStatement(tap + (bFirst ? "if (" : "else if (") + string.Join(" || ", conditions.ToArray()) + ")");
            }
            translator.AddCPPEvalBarStatement(tap + "{");
            // bBreak is passed on unchanged here, while the loops always give their bodies true.
            m_stmt.NodeTranslate(translator, bBreak, nTab + 1);
            translator.AddCPPEvalBarStatement(tap + "}");
        }
    }
}
