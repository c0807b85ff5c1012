/*
 * Wraps an argument passed to a user function so it can be translated as a parameter.
 * CreateUserFncArgNode picks a handler subclass from the argument's runtime type name and records
 * the function name in a static field shared by every instance. NodeTranslate registers field
 * reads for field wrappers and returns m_sNewExpr, while GetELCode returns the wrapped argument's
 * source.
 */
using System;
using BrideVo.Common;
using XQScriptParser.Var;

namespace XQScriptParser.Node
{
    internal class SEUserFuncArg : SENode
    {
        protected string m_sNewExpr;
        protected SENode m_arg;
        /// <summary>
        /// Static, so each CreateUserFncArgNode call overwrites it for all nodes.
        /// </summary>
        protected static string m_fncName;

        public SEUserFuncArg(ELParserImp Parser, SENode arg)
            : base(Parser)
        {
            Type = arg.Type;
            m_arg = arg;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // GetField wrappers register the field with the wrapper's own Freq rather than the
            // GetField node's, while keeping its Param; plain field wrappers register with
            // frequency 0 and no param.
            if (this is HandleGetFieldArg)
            {
                HandleGetFieldArg thisNode = this as HandleGetFieldArg;
                SEGetField arg = m_arg as SEGetField;

                arg.AddTranslatorField(translator, thisNode.Freq, arg.Param, null);
            }

            if (this is HandleFieldArg)
            {
                SEField arg = m_arg as SEField;
                arg.AddTranslatorField(translator, 0, null, null);
            }
            
            return m_sNewExpr;
        }

        public override string GetELCode()
        {
            return m_arg.GetELCode();
        }

        public static SEUserFuncArg CreateUserFncArgNode(ELParserImp Parser, SENode arg, IVarBase para, int nIdx, string strFncName)
        {
            m_fncName = strFncName;
            // Matching is on the exact runtime type name, so subclasses of these types fall
            // through to the expression handler; array variables and scalar variables get
            // different handlers.
            switch (arg.GetType().Name)
            {
                case "SENumber":
                    return new HandleLiteralArg_DBL(Parser, (SENumber)arg, para, nIdx);
                case "SEBoolean":
                    return new HandleLiteralArg_BOOL(Parser, (SEBoolean)arg, para, nIdx);
                case "SEString":
                    return new HandleLiteralArg_STR(Parser, (SEString)arg, para, nIdx);
                case "SEConstant":
                    return new HandleConstantArg_DBL(Parser, (SEConstant)arg, para, nIdx);
                case "SEField":
                    return HandleFieldArg.CreateInstance(Parser, (SEField)arg, para, nIdx);
                case "SEGetField":
                    return HandleGetFieldArg.CreateInstance(Parser, (SEGetField)arg, para, nIdx);
                case "SEGetQuote":
                    return HandleGetQuoteArg.CreateInstance(Parser, (SEGetQuote)arg, para, nIdx);
                case "SEGetSymbolQuote":
                    return HandleGetSymbolQuoteArg.CreateInstance(Parser, (SEGetSymbolQuote)arg, para, nIdx);
                case "SEVarRefNode":
                    if (((SEVarRefNode)arg).GetVar.IsArray)
                        return HandleVarArrayArg.CreateInstance(Parser, (SEVarRefNode)arg, para, nIdx);
                    else
                        return HandleVarArg.CreateInstance(Parser, (SEVarRefNode)arg, para, nIdx);
                default:
                    return new HandleExprArg(Parser, arg, para, nIdx);
            }
        }
    }
}
