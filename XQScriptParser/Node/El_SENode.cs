/*
 * Defines statement and helper nodes that turn script constructs into generated C++ lines handed
 * to the translator. SEBBOffset stands for the bar offset and renders as " bb "; it is the node
 * passed to NodeToBackRef for serial parameters. SEAssignmentStatement checks an assignment when
 * it is built. On translation it emits a Set call, first reading the old value with Get for
 * compound operators. SEFunctionInput declares a header member and an argument-initialising line
 * for one function parameter, SEReturnStatement emits an early-return block, and these three
 * NodeTranslate methods return null instead of text.
 */
using System;
using BrideVo.Common;
using XQScriptParser.Object;
using XQScriptParser.Var;
using XQScriptParser.Node;
using BrideVo.Script;
using BrideVo.Common.FieldType;
namespace XQScriptParser.Node
{
    #region Basic Collection Node
    // The BB of the execution
    internal class SEBBOffset : SENode
    {
        /// <summary>
        /// Fixed offset text; the spaces around it keep it apart from neighbouring tokens when it
        /// is spliced into expressions.
        /// </summary>
        private static string m_strBB = " bb ";
        public static String GetBB
        {
            get
            {
                return m_strBB;
            }
        }
        public SEBBOffset(ELParserImp Parser) 
            : base(Parser)
        {
            // Typed Numeric so that it fits where a numeric offset expression is expected.
            this.Type = ELType.Numeric;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak,int nTab) 
        {
            return m_strBB;
        }
    }
    #endregion Basic Collection Node

    #region Statements
    internal class SEAssignmentStatement : SEStatement
    {
        /// <summary>
        /// All checks run at parse time, so invalid assignments fail before any C++ is produced;
        /// the array indices are handed to the base and read back as Arguments.
        /// </summary>
        public SEAssignmentStatement(ELParserImp Parser, IVarBase var, SENode nodeAssign,
                                     SENode nodeExpr, SENodeList nodeArrayRef, ScriptType scriptType)
            : base(Parser, nodeArrayRef)
        {
            m_var = var;
            m_nodeAssign = nodeAssign as SEAssignMethod;
            m_nodeExpr = nodeExpr;

            if (!var.IsRef)
            {
                //this var has to be defined through the option parameter
                throw new ELException("E1018");
            }
            // A type mismatch is allowed only when a Sensor script assigns a numeric value to
            // RETVAL; any other mismatch is E1042, reported at the expression's position.
            if (var.BaseType != nodeExpr.Type)
            {
                if (scriptType.Is(ScriptType.Sensor,ScriptType.Sensor) && var.Name.Equals("RETVAL", StringComparison.OrdinalIgnoreCase)
                    && nodeExpr.Type == ELType.Numeric)
                {
                    //we do not care the return type for Live Alert
                }
                else
                {
                    throw new ELException("E1042", nodeExpr.LineNumber, nodeExpr.LinePosition, m_nodeAssign.Assign);
                }
            }
            // An array target must carry exactly ArrayDim indices, otherwise E1010.
            if (m_var.IsArray)
            {
                if (nodeArrayRef == null)
                {
                    throw new ELException("E1010");
                }
                if (m_var.ArrayDim != this.Arguments.Count)
                {
                    throw new ELException("E1010");
                }
            }

            // A whole array may not appear on the right-hand side; it must be indexed.
            if (m_nodeExpr is SEVarRefNode)
            {
                SEVarRefNode NodeRef = m_nodeExpr as SEVarRefNode;
                if (NodeRef.GetVar.IsArray && NodeRef.GetListIndices == null)
                {
                    throw new ELException("E1010");
                }
            }
        }

        /// <summary>
        /// The copy shares the variable, operator and expression objects with the original instead
        /// of duplicating them.
        /// </summary>
        public SEAssignmentStatement(SEAssignmentStatement node)
            : base(node)
        {
            m_var = node.m_var;
            m_nodeAssign = node.m_nodeAssign;
            m_nodeExpr = node.m_nodeExpr;
        }

        public override SENode Clone()
        {
            return new SEAssignmentStatement(this);
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            // Compound operators need the current value, so a Get call is built first; for a plain
            // = it stays empty.
            String m_strGet = String.Empty;
            if (m_nodeAssign.Assign != "=")
            {
                if (m_var.IsArray)
                {
                    if (this.Arguments == null)
                    {
                        throw new System.Exception("SEAssignmentStatement.NodeTranslate: array has no indices");
                    }
                    // Input variables use -> and others use ., matching the Set call built below.
                    if (m_var.IsInput)
                    {
                        m_strGet = UtilityTranslate.cppName(m_var) + "->Get(0," + m_var.ArrayDim + ",";
                    }
                    else
                    {
                        m_strGet = UtilityTranslate.cppName(m_var) + ".Get(0," + m_var.ArrayDim + ",";
                    }
                    bool first = true;
                    // Null indices are skipped; numeric ones are written as rounded ints and all
                    // others are wrapped in INT(...).
                    foreach (SENode indexExpr in this.Arguments)
                    {
                        if (indexExpr != null)
                        {
                            if (first)
                            {
                                first = false;
                            }
                            else
                            {
                                m_strGet += ", ";
                            }
                            if (indexExpr is SENumber)
                            {//Expr3 = Var1[2] => VarObj1.Get(0, 5, 2)
                                SENumber num = indexExpr as SENumber;
                                m_strGet += num.GetValRoundOff;
                            }
                            else
                            {
                                m_strGet += ("INT(" + indexExpr.NodeTranslate(translator, bBreak, nTab) + ")");
                            }
                        }
                    }
                    m_strGet += ")";
                }
                else
                {
                    if (m_var.IsInput)
                    {
                        m_strGet = UtilityTranslate.cppName(m_var) + "->Get(0)";
                    }
                    else
                    {
                        m_strGet = UtilityTranslate.cppName(m_var) + ".Get(0)";
                    }
                }
            }

            // For a non-input scalar whose cppName is v and expression text e, += gives the param
            // v.Get(0)+e and finally v.Set(0, v.Get(0)+e);.
            String param = String.Empty, newExpr = null;
            switch (m_nodeAssign.Assign)
            {
                case "=":
                    param = m_nodeExpr.NodeTranslate(translator, bBreak, nTab);
                    break;
                case "+=":
                    param = m_strGet + "+" + m_nodeExpr.NodeTranslate(translator, bBreak, nTab);
                    break;
                case "-=":
                    param = m_strGet + "-" + m_nodeExpr.NodeTranslate(translator, bBreak, nTab);
                    break;
                case "*=":
                    param = m_strGet + "*" + m_nodeExpr.NodeTranslate(translator, bBreak, nTab);
                    break;
                case "/=":
                    param = m_strGet + "/" + m_nodeExpr.NodeTranslate(translator, bBreak, nTab);
                    break;
                // Any other operator text is rejected with E1001.
                default:
                    throw new ELException("E1001");
            }

            if (m_var.IsArray)
            {
                if (this.Arguments == null)
                {
                    throw new System.Exception("SEAssignmentStatement.NodeTranslate: array has no indices");
                }
                if (m_var.IsInput)
                {
                    // Set takes the value before the dimension and indices; for example, a
                    // one-dimensional v[2] = e gives v.Set(0,e,1,2);.
                    newExpr = UtilityTranslate.cppName(m_var) + "->Set(0," + param + "," + m_var.ArrayDim + ",";
                }
                else
                {
                    newExpr = UtilityTranslate.cppName(m_var) + ".Set(0," + param + "," + m_var.ArrayDim + ",";
                }
                bool first = true;
                foreach (SENode indexExpr in this.Arguments)
                {
                    if (indexExpr != null)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            newExpr += ", ";
                        }
                        if (indexExpr is SENumber)
                        {//Expr3 = Var1[2] => VarObj1.Get(0, 5, 2)
                            SENumber num = indexExpr as SENumber;
                            newExpr += num.GetValRoundOff;
                        }
                        else
                        {
                            newExpr += ("INT(" + indexExpr.NodeTranslate(translator, bBreak, nTab) + ")");
                        }
                    }
                }
                newExpr += ");";
            }
            else
            {
                if (m_var.IsInput)
                {
                    newExpr = UtilityTranslate.cppName(m_var) + "->Set(0, " + param + ");";
                }
                else
                {
                    newExpr = UtilityTranslate.cppName(m_var) + ".Set(0, " + param + ");";
                }
            }

            // The line is indented with nTab tabs and appended to the eval-bar statements; null is
            // returned because the output goes to the translator.
            String strTab = String.Empty;
            for (int i = 0; i < nTab; i++)
            {
                strTab += "\t";
            }
            translator.AddCPPEvalBarStatement(strTab + newExpr);
            return null;
        }

        private IVarBase m_var;
        private SEAssignMethod m_nodeAssign;
        private SENode m_nodeExpr;
    }

    internal class SEFunctionInput : SENode
    {
        /// <summary>
        /// Binds one declared function parameter to its position; the node takes the parameter's
        /// type.
        /// </summary>
        public SEFunctionInput(ELParserImp Parser, FunctionParameter functionParameter, int index) 
            : base(Parser)
        {
            m_functionParameter = functionParameter;
            m_nIndex = index;

            this.Type = m_functionParameter.Type;
        }

        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            string strHMemberStatement = null;
            string strCPPArgInitStatement = null;
            string strType = UtilityTranslate.ELTypeToCSType(m_functionParameter.Type);
            string strELType = "_" + UtilityTranslate.ELTypeToString(m_functionParameter.Type);
            string strArray = null;
            // Arrays become IVarArray<T>* members fetched with GetArrayArgument_, and scalars
            // become IVarPrimitive<T>* members fetched with GetArgument_, both by position
            // m_nIndex.
            if (m_functionParameter.IsArray)
            {
                strArray = "Array";
                strHMemberStatement = "IVarArray<" + strType + ">* _" + m_functionParameter.Name + ";";
                m_functionParameter.NodeTranslate(translator, bBreak, nTab);
                // The argument of each indice has been add in functionParameter
            }
            else
            {
                strHMemberStatement = "IVarPrimitive<" + strType + ">* _" + m_functionParameter.Name + ";";
            }
            // For example, scalar parameter Len at index 0 gives _Len = GetArgument_ followed by
            // the type string and (0);.
            strCPPArgInitStatement = "_" + m_functionParameter.Name + " = Get" + strArray + "Argument" + strELType + "(" + m_nIndex + ");";
            translator.AddHMemberStatement(strHMemberStatement);
            translator.AddCPPArgInitStatement(strCPPArgInitStatement);
            return null;
        }

        private FunctionParameter m_functionParameter;
        /// <summary>
        /// Zero-based position in the argument list, passed to the generated getter.
        /// </summary>
        private int m_nIndex;
    }

    ///This statement will return to the Init. This is mainly for the BreakPoint GetLeft
    internal class SEReturnStatement : SEStatement
    {
        public SEReturnStatement(ELParserImp Parser)
            : base(Parser)
        {
        }

        /// <summary>
        /// Emits {, return SCRIPTEXCEPTION::OK; and } as three lines at the current indentation,
        /// and returns null like the other statements.
        /// </summary>
        public override string NodeTranslate(IELTranslator translator, bool bBreak, int nTab)
        {
            String strTab = String.Empty;
            for (int i = 0; i < nTab; i++)
            {
                strTab += "\t";
            }
            translator.AddCPPEvalBarStatement(strTab + "{");
            translator.AddCPPEvalBarStatement(strTab + "return  SCRIPTEXCEPTION::OK;");
            translator.AddCPPEvalBarStatement(strTab + "}");
            return null;
        }
    }
    #endregion Statements
}
