/*
 * Static helpers that build fragments of C++ source text for a translated script: member names,
 * variable class names, SetScriptBase and Init calls, and the fnc_N call-context members for
 * called script functions. Most helpers return strings for the caller to place, while ExprDefine
 * writes into the IELTranslator directly. Names are built the same way in every helper: "_" plus
 * the variable name, "fnc_" plus the function index, and "expr_" plus the expression index. This
 * is how separately emitted fragments refer to the same member.
 */
using System;
using System.Text.RegularExpressions;
using System.Globalization;
using BrideVo.Common;
using BrideVo.Script;
using XQScriptParser.Node;
using XQScriptParser.Var;

namespace XQScriptParser.Object
{
    class UtilityTranslate
    {
        // prefix all vars with "_" so it can be used as a language element
        public static string cppName(IVarBase var)
        {
            // For example, a variable named x becomes _x.
            return "_" + var.Name;
        }

        // from var to CPP variable class like: NumericSimpleVar
        static string csType(IVarBase var)
        {
            string base_t;
            string array = "", series;

            // Concatenates the base name, an optional "Array", "Series" or "Simple", and "Var". A
            // serial numeric array gives NumericArraySeriesVar and a plain TrueFalse variable
            // gives BoolSimpleVar; any other base type throws.
            switch (var.BaseType)
            {
                case ELType.Numeric: base_t = "Numeric"; break;
                case ELType.TrueFalse: base_t = "Bool"; break;
                case ELType.String: base_t = "String"; break;
                default:
                    throw new Exception("csType:typeTranslate: var isn't a ELType");
            }

            if (var.IsArray) array = "Array";

            if (var.IsSerial) series = "Series";
            else series = "Simple";

            return base_t + array + series + "Var";
        }


        public static string ELTypeToCSType(ELType type)
        {
            switch (type)
            {
                case ELType.Numeric: return "double";
                case ELType.TrueFalse: return "bool";
                case ELType.String: return "std::string";
                default:
                    throw new Exception("ELTypeTranslate: not a ELType");
            }
        }

        /// <summary>
        /// Names are lowercased before matching. value and condition accept 1 to 999 with no
        /// leading zero, so value0 and value1000 fail; plot also accepts the bare word.
        /// </summary>
        private static Regex m_objPreDeclaredNumPat = new Regex("^value[1-9][0-9]?[0-9]?$");
        private static Regex m_objPreDeclaredCondPat = new Regex("^condition[1-9][0-9]?[0-9]?$");
        private static Regex m_objPlotPat = new Regex("^plot[1-9][0-9]?[0-9]?$|^plot$");
        /// <summary>
        /// Both digits are optional here, so setoutputname, setoutputname7 and setoutputname10 all
        /// match.
        /// </summary>
        private static Regex m_objSetOutputNamePat = new Regex("^setoutputname[1-9]?[0-9]?$");
        private static Regex m_objOutputFieldPat = new Regex("^outputfield[1-9]?[0-9]?$");
        public static bool isPreDeclNum(String strVar)
        {

            return m_objPreDeclaredNumPat.IsMatch(strVar.ToLower());
        }
        public static bool isPreDeclCond(String strVar)
        {
            return m_objPreDeclaredCondPat.IsMatch(strVar.ToLower());
        }

        public static bool isPlot(String strVar)
        {
            return m_objPlotPat.IsMatch(strVar.ToLower());
        }
        public static bool isSetOutputName(String strVar)
        {
            return m_objSetOutputNamePat.IsMatch(strVar.ToLower());
        }

        public static bool isOutputField(String strVar)
        {
            return m_objOutputFieldPat.IsMatch(strVar.ToLower());
        }

        static public string cppConstructor(IVarBase var, SENodeList arrayIndices)
        {
            // With indices, emits the dimension count followed by each translated index, as in
            // _a.SetScriptBase(this, 2, 10, 20);. Index nodes are translated without a translator,
            // and null entries add no argument.
            if (var.IsArray && arrayIndices != null)
            {
                string arrayConstructor = cppName(var) + ".SetScriptBase(this, " + arrayIndices.Count;

                foreach (SENode node in arrayIndices)
                {
                    if (node != null)
                    {
                        arrayConstructor = arrayConstructor + ", " + node.NodeTranslate(null, false, 0);
                    }
                }

                arrayConstructor += ");";
                return arrayConstructor;
            }
            else if (var.IsArray && (arrayIndices == null))
            {
                return cppName(var) + ".SetScriptBase(this, 0);";
            }
            else
            {
                return cppName(var) + ".SetScriptBase(this);";
            }
        }

        static public string cppVarIntrabarpersist(IVarBase var)
        {
            if (var.IsIntrabarpersist)
            {
                return cppName(var) + ".EnableIntrabarpersist();";
            }

            // Returns an empty string rather than null when the variable is not intrabarpersist,
            // so callers can append the result directly.
            return "";
        }

        // Initialization on the 1 EvalBar
        static public string cppEvalBar(IVarBase var, SENode defaultVal, IELTranslator translator = null)
        {
            // Without a default value, only predeclared value and condition names get one (0 and
            // false respectively); any other variable throws.
            if (defaultVal == null)
            {
                if (isPreDeclNum(var.Name))
                {
                    return cppName(var) + ".Init(0);";
                }
                else if (isPreDeclCond(var.Name))
                {
                    return cppName(var) + ".Init(false);";
                }
                else
                {
                    throw new Exception("Translate EvalInit: have no default value");
                }
            }
            else
            {
                return cppName(var) + ".Init(" + defaultVal.NodeTranslate(translator, false, 0) + ");";
            }
        }


        // declare private implemtation at .h file
        static public string hMember(IVarBase var)
        {
            return csType(var) + " " + cppName(var) + ";";
        }


        // from function index to function member name
        static private string cppFuncName(int nFuncIdx)
        {
            return "fnc_" + nFuncIdx;
        }



        // from script function to FuncCallCtx
        static private String GetFuncDecl(ELType rettype, IELTranslator translator)
        {
            switch (rettype)
            {
                case ELType.Numeric:
                    return "FncCallCtx<double, " + translator.ClassName + ">";
                case ELType.TrueFalse:
                    return "FncCallCtx<bool, " + translator.ClassName + ">";
                case ELType.String:
                    return "FncCallCtx<string, " + translator.ClassName + ">";
                default:
                    throw new Exception("GetFuncRetType: func return type error!");
            }
        }

        static public string cppFuncConstructor(ScriptDoc fnc, int nFuncIndex, IELTranslator translator)
        {
            String AddrStr = String.Empty;
            if (!translator.Config.Preset.IsPreset(fnc.UserID)) { AddrStr = "\"\""; }
            else { AddrStr = "\"" + translator.Config.Preset.ParseToID(fnc.UserID) + "\""; }
            // The address argument is an empty C++ string literal unless the function's user ID is
            // a preset, in which case the preset's ID is quoted. IsSerial is lowercased to true or
            // false for C++.
            return cppFuncName(nFuncIndex) + " = new " + GetFuncDecl(fnc.RetType, translator) + "(this, " + fnc.IsSerial.ToString().ToLower() + ", " + AddrStr + ", \"" + fnc.ID + "\");";
        }

        static public string cppFuncDelete(int nFuncIndex)
        {
            return "delete " + cppFuncName(nFuncIndex) + ";";
        }

        static public string cppFuncSetArgumentCount(int nFuncIndex, int nArguCount)
        {
            return cppFuncName(nFuncIndex) + "->SetArgumentCount(" + nArguCount + ");";
        }

        static public string cppFuncSetArgument(int nFuncIndex, int nArguIndex, SENode node, IELTranslator translator)
        {
            return cppFuncName(nFuncIndex) + "->SetArgument(" + nArguIndex + ", " + node.NodeTranslate(translator, false, 0) + ");";
        }

        static public string cppFuncArgInit(int nFuncIndex)
        {
            return cppFuncName(nFuncIndex) + "->ArgInit();";
        }

        static public string cppFuncEvalInit(int nFuncIndex)
        {
            return cppFuncName(nFuncIndex) + "->EvalInit();";
        }

        static public string cppFuncMember(ScriptDoc fnc, int nFuncIndex, IELTranslator translator)
        {
            return GetFuncDecl(fnc.RetType, translator) + "* " + cppFuncName(nFuncIndex) + ";";
        }

        static public string cppFuncEvalBar(int nFuncIndex, int bb)
        {
            return cppFuncName(nFuncIndex) + "->Get(" + bb + ")";
        }

        /// <summary>
        /// A numeric literal uses its rounded value, and a bar offset node is translated without a
        /// translator. Any other expression is translated and wrapped in INT(...) so that it
        /// becomes an integer bar index.
        /// </summary>
        static public string cppFuncEvalBar(int nFuncIndex, SENode bb, IELTranslator translator)
        {
            if (bb is SENumber)
            {
                SENumber num = bb as SENumber;
                return cppFuncName(nFuncIndex) + "->Get(" + num.GetValRoundOff + ")";
            }
            else if (bb is SEBBOffset)
            {
                return cppFuncName(nFuncIndex) + "->Get(" + bb.NodeTranslate(null, false, 0) + ")";
            }
            else
            {
                return cppFuncName(nFuncIndex) + "->Get(INT(" + bb.NodeTranslate(translator, false, 0) + "))";
            }
        }

        /// <summary>
        /// Takes a new index from the translator and writes the member function expr_N into the C++
        /// member function statements and its declaration into the header; the parameter is named
        /// by SEBBOffset.GetBB. The returned N lets the caller emit the call. For a numeric
        /// expression in class C with index 4, the definition begins double C::expr_4(int.
        /// </summary>
        public static int ExprDefine(IELTranslator translator, SENode expr)
        {
            int exprIndex = translator.GetCurrentExpressionIndex(true);
            string FuncHeader = ELTypeToCSType(expr.Type) + " " + translator.ClassName + "::expr_" + exprIndex + "(int " + SEBBOffset.GetBB + ")";
            string FuncBody = "\treturn " + expr.NodeTranslate(translator, false, 0) + ";";
            translator.AddCPPMemberFunctionStatement(FuncHeader);
            translator.AddCPPMemberFunctionStatement("{");
            translator.AddCPPMemberFunctionStatement(FuncBody);
            translator.AddCPPMemberFunctionStatement("}");

            string hFuncDecl = ELTypeToCSType(expr.Type) + " expr_" + exprIndex + "(int " + SEBBOffset.GetBB + ");";
            translator.AddHMemberFunctionStatement(hFuncDecl);
            return exprIndex;
        }


        static public string ELTypeToString(ELType type)
        {
            switch (type)
            {
                case ELType.Numeric: return "DBL";
                case ELType.TrueFalse: return "BOOL";
                case ELType.String: return "STR";
                default:
                    throw new Exception("GetFuncArguType: Function Argument Type isn't ELType");
            }
        }
        /// <summary>
        /// Accepts only an exact eight-digit yyyyMMdd string, parsed with the invariant culture.
        /// The parsed date must also be strictly after the DateTime built here, so that date itself
        /// returns false.
        /// </summary>
        public static bool IsDate(string sDate)
        {
            DateTime resultDate;
            bool bRetval = DateTime.TryParseExact(sDate, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out resultDate);
            return bRetval && resultDate > new DateTime(1970, 1, 1);
        }
    }
}
