/*
 * Represents a call to a user-defined script function. The constructor checks the argument count
 * and each argument's type against the callee's parameter list, then wraps each argument in an
 * SEUserFuncArg. On the first translation the node claims a call index from the translator and
 * registers the member, constructor, destructor, argument setup and eval-init statements for that
 * index. Later translations reuse the index, so this setup is emitted only once per node. Each
 * translation returns the eval-bar call text, with the accumulated bar offset or 0.
 */
using System.Collections.Generic;
using System.Linq;
using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Script.Property.Arg;
using XQScriptParser.Object;

namespace XQScriptParser.Node
{
    /// <summary>
    /// 呼叫使用者函數：以 FncCallCtx 成員 fnc_N 執行被呼叫的函數
    /// </summary>
    class SEUserFuncCall : SENode
    {
        private ScriptDoc m_callee;
        private List<SEUserFuncArg> m_listArgs = new List<SEUserFuncArg>();
        private SENode m_nodeBB;
        /// <summary>
        /// A value of -1 means the node has not been translated yet.
        /// </summary>
        private int m_nFuncIndex = -1;

        public SEUserFuncCall(ELParserImp Parser, ScriptDoc callee, SENodeList args, ScriptDoc caller, int nLine, int nPos)
            : base(Parser)
        {
            m_callee = callee;
            Type = callee.RetType;
            LineNumber = nLine;
            LinePosition = nPos;

            List<Param> listParams = callee.ParamList.GetChilds<Param>();
            // A count mismatch raises E1035, which reports the number of parameters the callee
            // expects.
            if (args.Count != listParams.Count)
                throw new ELException("E1035", nLine, nPos, callee.Name, listParams.Count);

            for (int i = 0; i < args.Count; i++)
            {
                // Types are matched by position; the error reports a 1-based argument number, for
                // example the first argument as 1.
                if (args[i].Type != listParams[i].type)
                    throw new ELException("E1037", args[i].LineNumber, args[i].LinePosition, callee.Name, i + 1, listParams[i].type);
                m_listArgs.Add(SEUserFuncArg.CreateUserFncArgNode(Parser, args[i], ParseHelper.InputParamToIVarBase(listParams[i]), i, callee.Name));
            }
        }

        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            // Offsets are chained as "+" nodes without constant folding, so 1 then 2 gives 1 + 2.
            m_nodeBB = m_nodeBB == null ? nodeBB : new SEBinaryExpression(Parser, m_nodeBB, "+", nodeBB);
            return this;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            if (m_nFuncIndex < 0)
            {
                m_nFuncIndex = translator.GetCurrentFuncCallIndex(true);
                translator.AddHMemberStatement(UtilityTranslate.cppFuncMember(m_callee, m_nFuncIndex, translator));
                translator.AddCPPConstructorStatement(UtilityTranslate.cppFuncConstructor(m_callee, m_nFuncIndex, translator));
                translator.AddCPPDestructorStatement(UtilityTranslate.cppFuncDelete(m_nFuncIndex));
                // The argument count is added before the individual arguments, and cppFuncArgInit
                // is added after them.
                translator.AddCPPArgInitStatement(UtilityTranslate.cppFuncSetArgumentCount(m_nFuncIndex, m_listArgs.Count));
                for (int i = 0; i < m_listArgs.Count; i++)
                    translator.AddCPPArgInitStatement(UtilityTranslate.cppFuncSetArgument(m_nFuncIndex, i, m_listArgs[i], translator));
                translator.AddCPPArgInitStatement(UtilityTranslate.cppFuncArgInit(m_nFuncIndex));
                translator.AddCPPEvalInitStatement(UtilityTranslate.cppFuncEvalInit(m_nFuncIndex));
            }

            // With no back reference the call is evaluated at offset 0.
            if (m_nodeBB == null)
                return UtilityTranslate.cppFuncEvalBar(m_nFuncIndex, 0);
            return UtilityTranslate.cppFuncEvalBar(m_nFuncIndex, m_nodeBB, translator);
        }

        public override string GetELCode()
        {
            // Arguments are joined with "," and no space.
            return m_callee.Name + "(" + string.Join(",", m_listArgs.Select(x => x.GetELCode()).ToArray()) + ")";
        }
    }
}
