/*
 * Translates a repeat-until loop into a C++ do-while with a negated condition, so the body always
 * runs once and the loop ends when the TrueFalse condition becomes true. The loop is bracketed by
 * BeginLoop, OnLoop and EndLoop calls on m_extSvcLoop.
 */
using System;

using BrideVo.Common;

namespace XQScriptParser.Node
{
    class SERepeatStatement : SELoopStatement
    {
        private SENode m_nodeCondition;
        private SEStatement m_stmtBlock;

        public SERepeatStatement(ELParserImp Parser, SENode nodeCondition, SEStatement stmtBlock)
            : base(Parser)
        {
            m_nodeCondition = nodeCondition;
            // E1025 is thrown when the condition is not TrueFalse.
            if (m_nodeCondition.Type != ELType.TrueFalse)
                throw new ELException("E1025", m_nodeCondition.LineNumber, m_nodeCondition.LinePosition);

            m_stmtBlock = stmtBlock;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // The base loop class sets this up before any loop statement is emitted.
            InitExtSvcLoop(translator);
            

            string tap = string.Empty;
            for (int i = 0; i < nTab; i++)
            {
                tap += "\t";
            }

            translator.AddCPPEvalBarStatement(tap + "m_extSvcLoop->BeginLoop();"); // IScriptRuntimeExtSvcLoop::BeginLoop 호출
            translator.AddCPPEvalBarStatement(tap + "do{");
            translator.AddCPPEvalBarStatement(tap + "\tm_extSvcLoop->OnLoop();"); // IScriptRuntimeExtSvcLoop::OnLoop 호출

            // The body is translated with bBreak set to true, while the condition keeps the
            // caller's value.
            m_stmtBlock.NodeTranslate(translator, true, nTab + 1);
            translator.AddCPPEvalBarStatement(tap + "}while(!" + m_nodeCondition.NodeTranslate(translator, bBreak, nTab) + ");");
            translator.AddCPPEvalBarStatement(tap + "m_extSvcLoop->EndLoop();"); // IScriptRuntimeExtSvcLoop::EndLoop 호출
            return null;
        }      
    }
}
