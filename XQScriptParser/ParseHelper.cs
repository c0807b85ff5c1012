/*
 * Drives script parsing. Each path normalizes the script text with UnityWord, gets a grammar from
 * GrammarFactory, and then runs a full, dependency-only or syntax-only parser. The full path also
 * compares the plot and parameter lists with snapshots taken before parsing. It copies plot styles
 * back from the snapshot and replaces a list's seed when that list changed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using XQScriptParser.Var;
using GoldParser;
using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Script.Property.Arg;
using static BrideVo.Util.Utils;
using BrideVo.Script.Property.Plot;
using System.Reflection;

namespace XQScriptParser
{
    public class ParseHelper
    {
        private GlobalConfig m_config;
        /// <summary>
        /// Returns false when parsing throws, and the exception is discarded. This path does not
        /// normalize the script text first.
        /// </summary>
        public static bool InitParser(ScriptDoc script, Grammar grammar, FuncDocMap fncMap, GlobalConfig config)
        {
            using (new TimeMeasureLogger(MethodBase.GetCurrentMethod().Name))
            {
                try
                {
                    ELParserImp parser = new ELParserImp(grammar, fncMap, config);
                    parser.Parse(script);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        public ParseHelper(GlobalConfig config)
        {
            m_config = config;
        }

        public IELTree ParseScript(ScriptDoc script, FuncDocMap fncMap, bool bUseShareGrammar)
        {
            using (new TimeMeasureLogger("Clean EL Script code", script))
            {
                // Rewrites script.XS in place, so the caller's script keeps the normalized text
                // after this call.
                UnityWord.Global.transfer(ref script.XS);
            }

            Grammar grammar = null;
            using (new TimeMeasureLogger("Init grammar", script))
            {
                grammar = GrammarFactory.GetGrammar(bUseShareGrammar);
                if (null == grammar)
                {
                    // FATAL: Cannot create the grammar
                    return null;
                }
            }

            ELParserImp parser = null;
            Plots plots = null;
            Arg InputParams = null;
            using (new TimeMeasureLogger("Init parser", script))
            {
                parser = new ELParserImp(grammar, fncMap, m_config);
                // The plot and parameter lists are copied here so they can be compared with the
                // script's lists after Parse has run.
                plots = new Plots(script.PlotList);// 这里需要对比解析前后参数列表，如果不一样则重置seed，强制函数重新初始化参数设置
                InputParams = new Arg(script.ParamList);
            }
            // 解析script内容、解析成为IELTree树结构并返回
            IELTree tree = parser.Parse(script);
            using (new TimeMeasureLogger("Update plot list", script))
            {
                // For each plot in the script, the first equal plot in the snapshot passes on its
                // style. Plots with no match keep their own style.
                for (int i = 0; i < script.PlotList.GetPlotCollection().Count; i++)
                {
                    for (int j = 0; j < plots.GetPlotCollection().Count; j++)
                    {
                        if ( script.PlotList.GetPlotCollection()[i].Equals(plots.GetPlotCollection()[j]))
                        {
                            script.PlotList.GetPlotCollection()[i].CopyStyle(plots.GetPlotCollection()[j]);
                            break;
                        }
                    }
                }
                // A new random seed is set only when the plot list as a whole differs from the
                // snapshot.
                if (!plots.Equals(script.PlotList))
                {
                    script.PlotList.seed = Guid.NewGuid().ToString();// 设置seed强制重新初始化策略
                }
            }
            using (new TimeMeasureLogger("Update param list", script))
            {
                if (!script.ParamList.Equals(InputParams))
                {
                    script.ParamList.seed = Guid.NewGuid().ToString();// 设置seed强制重新初始化策略
                }
            }

            return tree;
        }
        /// <summary>
        /// Fetches the grammar before normalizing, so a missing grammar returns null and leaves
        /// script.XS unchanged. Otherwise it returns the collection that DependencyParser filled.
        /// </summary>
        public ScriptDocCollection ParseToGetFuncList(ScriptDoc script, FuncDocMap fncMap, bool bUseShareGrammar)
        {
            Grammar grammar = GrammarFactory.GetGrammar(bUseShareGrammar);
            if (null == grammar)
            {
                // "FATAL: Cannot create the grammar";
                return null;
            }
            UnityWord.Global.transfer(ref script.XS);

            DependencyParser parser = new DependencyParser(grammar, fncMap, m_config);
            ScriptDocCollection FuncList = new ScriptDocCollection();
            parser.ParseToGetFuncList(script, ref FuncList);
            return FuncList;
        }

        /// <summary>
        /// Returns false only when no grammar is available; no result from SyntaxCheck is
        /// inspected.
        /// </summary>
        public static bool SyntaxParse(ScriptDoc script, bool bUseShareGrammar)
        {
            using (new TimeMeasureLogger(MethodBase.GetCurrentMethod().Name, script))
            {
                Grammar grammar = GrammarFactory.GetGrammar(bUseShareGrammar);
                // "FATAL: Cannot create the grammar";
                if (null == grammar)
                {
                    return false;
                }
                UnityWord.Global.transfer(ref script.XS);

                SyntaxParser parser = new SyntaxParser(grammar);
                parser.SyntaxCheck(script.XS);
                return true;
            }
        }
        
        //将input参数转为IVarBase结构，用来生成CPPInputCreate代码
        public static IVarBase InputParamToIVarBase(Param param)
        {
            // Builds a variable from the parameter's name, type and flags, marked as not an input,
            // with dimension 0 and no intrabarpersist.
            return new VarBase(param.name, param.type, param.isSerial, param.isArray, param.isRef, false, 0, false);
        }
        //将IVarBase结构转为input参数
        public static Param IVarBaseToInputParam(IVarBase var)
        {
            // Passes the variable name as both name arguments, along with ArgSubType.None and an
            // empty string. The input, dimension and intrabarpersist values are dropped.
            return new Param(var.Name, var.Name, var.BaseType, ArgSubType.None, "", var.IsSerial, var.IsArray, var.IsRef);
        }
    }
    public class UnityWord : Dictionary<string, string>
    {
        private System.Text.RegularExpressions.Regex m_declared;

        public UnityWord() : base(StringComparer.CurrentCultureIgnoreCase)
        {
            Add("cross", "crosses");
            Add("bars", "bar");
            Add("days", "day");

            // The pattern is built before the declaration words are added, so Keys then holds only
            // cross, bars and days. Those three need a non-word, non-quote character on both
            // sides, so they are missed at the very start or end of the text. The declaration
            // words match only before an optional-space colon, and not right after a word
            // character or a quote.
            m_declared = new System.Text.RegularExpressions.Regex(@"(?<![""\w])variables[\s]*:|(?<![""\w])var[\s]*:|(?<![""\w])vars[\s]*:|(?<![""\w])inputs[\s]*:|(?<![""\w])arrays[\s]*:|" + string.Join("|", Keys.Select(key => string.Format(@"[^""\w]{0}[^""\w]", key)).ToArray()), System.Text.RegularExpressions.RegexOptions.Compiled | System.Text.RegularExpressions.RegexOptions.IgnoreCase);

            Add("variables", "variable");
            Add("var", "variable");
            Add("vars", "variable");
            Add("inputs", "input");
            Add("arrays", "array");
        }
        // return 1, complete the op:  ref strText(if it is not null), NOTE the op may return a empty string
        public int transfer(ref string strText)
        {
            if (null == strText)
            {
                return 0;
            }
            try
            {
                // Each pass finds the word inside the first match, which skips the leading
                // delimiter. It replaces that word with its mapped form and then rescans from the
                // start. The loop ends because no mapped form matches again. Example: "inputs: x"
                // becomes "input: x", and " bars " becomes " bar ".
                System.Text.RegularExpressions.Match mat = m_declared.Match(strText);
                while (System.Text.RegularExpressions.Match.Empty != mat)
                {
                    System.Text.RegularExpressions.Match word = System.Text.RegularExpressions.Regex.Match(mat.Value, @"[\w]+");
                    int offset = mat.Index + word.Index;
                    strText = strText.Remove(offset, word.Value.Length).Insert(offset, this[word.Value]);
                    mat = m_declared.Match(strText);
                }
            }
            catch (Exception e)
            {
                throw new Exception("UnityWord.transfer Error", e);
            }

            return 1;
        }

        public static UnityWord Global = new UnityWord();
    }

}
