/*
 * Represents an if statement whose condition must be TrueFalse, and emits it as C++ if and else
 * blocks straight into the translator's eval-bar section, returning null.
 */
using System;

using BrideVo.Common;

namespace XQScriptParser.Node
{
    class SEIfStatement : SEStatement
    {
        private SENode m_nodeCondition;
        private SENode m_stmtIf;
        private SENode m_stmtElse;

        public SEIfStatement(ELParserImp Parser, SENode nodeCondition, SENode stmtIf, SENode stmtElse)
            : base(Parser)
        {
            m_nodeCondition = nodeCondition;
            // A non-boolean condition fails with E1025 at the condition's own position.
            if (m_nodeCondition.Type != ELType.TrueFalse)
                throw new ELException("E1025", m_nodeCondition.LineNumber, m_nodeCondition.LinePosition);

            m_stmtIf = stmtIf;
            m_stmtElse = stmtElse;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string tap = string.Empty;
            for (int i = 0; i < nTab; i++)
            {
                tap += "\t";
            }

            string strIf = "if (" + m_nodeCondition.NodeTranslate(translator, bBreak, nTab) + ")";
            translator.AddCPPEvalBarStatement(tap + strIf);
            translator.AddCPPEvalBarStatement(tap + "{");

            // A block is translated one tab deeper and emits its own lines; a single statement is
            // written as its returned text followed by a semicolon.
            if (m_stmtIf is SEStatement) // if문 뒤에 중괄호 있는 경우 {} 라는 의미
                m_stmtIf.NodeTranslate(translator, bBreak, nTab + 1);
            else
                translator.AddCPPEvalBarStatement(tap + "\t" + m_stmtIf.NodeTranslate(translator, bBreak, nTab) + ";");

            translator.AddCPPEvalBarStatement(tap + "}");


            // The else branch is always written as one line: the text the else node returns,
            // followed by a semicolon.
            if (m_stmtElse != null)
            {
                translator.AddCPPEvalBarStatement(tap + "else");
                translator.AddCPPEvalBarStatement(tap + "{");
                translator.AddCPPEvalBarStatement(tap + "\t" + m_stmtElse.NodeTranslate(translator, bBreak, nTab) + ";");
                translator.AddCPPEvalBarStatement(tap + "}");
            }

            return null;
        }        
    }
}
