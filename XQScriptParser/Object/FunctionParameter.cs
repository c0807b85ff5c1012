/*
 * Wraps a script variable passed as a function parameter, optionally with array indices. The
 * element type is copied from the variable once, at construction. NodeTranslate emits C++ setup
 * statements for any index variables through the translator.
 */
using System;
using XQScriptParser.Node;
using BrideVo.Common;
using XQScriptParser.Var;

namespace XQScriptParser.Object
{
    class FunctionParameter
    {
        /// <summary>
        /// Var type
        /// </summary>
        private ELType m_baseType;

        private IVarBase m_var;

        public IVarBase GetVar { get { return m_var; } }

        private SENodeList m_listIndices;

        public String Name { get { return m_var.Name; } }
        public ELType Type { get { return m_baseType; } }
        public bool IsArray { get { return m_var.IsArray; } }

        public FunctionParameter(IVarBase var)
        {
            m_var = var;
            m_baseType = m_var.BaseType;
        }

        /// <summary>
        /// Indices are accepted only for an array variable, and at most MAX_DIMENSION (9) of them;
        /// null indices leave the parameter unindexed.
        /// </summary>
        public FunctionParameter(IVarBase var, SENodeList listIndice)
        {
            m_var = var;
            m_baseType = m_var.BaseType;

            if (listIndice != null)
            {
                if (!m_var.IsArray) { throw new ELException("E1001"); }
                if (listIndice.Count > MAX_DIMENSION) { throw new ELException("E1009"); }
                m_listIndices = listIndice;
            }

        }

        private const int MAX_DIMENSION = 9;

        public SENodeList GetListIndices()
        {
            return m_listIndices;
        }



        /// <summary>
        /// For an indexed array, each index that is a variable node gets a constructor line, a
        /// header member, and an eval-bar line that sets that variable's element 0 to the array's
        /// maximum index for a dimension. The method returns null in every case.
        /// </summary>
        public string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            if (m_var.IsArray && m_listIndices != null)
            {
                int dimension = 0;

                foreach (SENode node in m_listIndices)
                {
                    if (node is SEVarNode)
                    {
                        SEVarNode var = node as SEVarNode;
                        translator.AddCPPConstructorStatement(UtilityTranslate.cppConstructor(var.GetVar, null));
                        translator.AddHMemberStatement(String.Format("NumericSimpleVar {1};", UtilityTranslate.ELTypeToCSType(var.Type), UtilityTranslate.cppName(var.GetVar)));

                        string tabSpace = string.Empty;
                        for (int i = 0; i < nTab; i++) { tabSpace += "\t"; }


                        // dimension advances only on variable nodes, so with indices (5, n) the
                        // variable n receives GetDimMaxIndex(0).
                        translator.AddCPPEvalBarStatement(tabSpace + UtilityTranslate.cppName(var.GetVar) + "[0] = " +
                            UtilityTranslate.cppName(m_var) + "->GetDesc().GetDimMaxIndex(" + (dimension++) + ");");
                    }
                }

                return null;
            }
            else
            {
                return null;
            }
        }

    }
}
