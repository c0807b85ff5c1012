/*
 * Builds a plot statement node for indicator scripts, accepting both the Plot(n, value, title) and
 * PlotN(value, title) forms plus the named options checkbox, axis, scalelabel and scaledecimal.
 * The constructor checks the script type and arguments, fixes the plot number and records argument
 * positions in an ArgIndex. Through HandlePlotList it then registers a Plot description in the
 * script's PlotList. NodeTranslate later writes C++ into the translator: a one-time service
 * lookup; a member declaration, construction, setup and release for each plot number; and
 * SetPoint, SetColor and attribute calls for each bar.
 */
using System;
using BrideVo.Common;
using BrideVo.Script;
using BrideVo.Script.Property.Plot;
using static BrideVo.Xml.XmlHelper;
using XQScriptParser.Object;
using XQScriptParser.Object.XmlSerializable;

namespace XQScriptParser.Node
{
    internal class SEPlot : SEStatement
    {
        SENode m_nodeIndex;
        string m_strFuncName;
        SENode m_nodeOffset;

        /// <summary>
        /// Plot number, from 1 to 999.
        /// </summary>
        int m_nNum;
        int m_nPositionArgCount;

        /// <summary>
        /// Plot description built by HandlePlotList and read for NumFormat and DecimalFormat during
        /// translation.
        /// </summary>
        Plot m_plot;
        string m_strPlotNum;
        /// <summary>
        /// True for the PlotN form, where the number is part of the function name.
        /// </summary>
        bool IsPlotN;
        ArgIndex m_ArgIndex;

        public SEPlot(ELParserImp Parser, string strFuncName, SENodeList args, SENode offset)
            : base(Parser, args)
        {
            // Plots are allowed only in indicator scripts and take 1 to 6 arguments.
            if (Parser.CurrentScript.Scripttype != (int)(ScriptType.Indicator))
            {
                throw new ELException("E1030", LineNumber, LinePosition, "plot", ScriptTypeStr.GetScriptTypeStr((ScriptType)Parser.CurrentScript.Scripttype));
            }
            else if (args.Count < 1)
            {
                throw new ELException("E1038", Parser.GetTokenLineNumber(0), Parser.GetTokenLinePosition(0));
            }
            else if (args.Count > 6)
            {
                throw new ELException("E1035", Parser.GetTokenLineNumber(0), Parser.GetTokenLinePosition(0), "Plot", "1 ~ 6");
            }

            Type = ELType.Numeric;
            m_nodeIndex = null;
            m_strFuncName = strFuncName.Trim();
            m_nodeOffset = offset;

            // An offset is rejected outright. The first argument must be numeric or true/false,
            // and an array variable used without indices is refused.
            if (m_nodeOffset != null)
            {
                throw new ELException("E1077", m_nodeOffset.LineNumber, m_nodeOffset.LinePosition);
            }
            else if (args[0].Type != ELType.Numeric && args[0].Type != ELType.TrueFalse)
            {
                throw new ELException("E1004", args[0].LineNumber, args[0].LinePosition, strFuncName, args[0].GetELCode());
            }
            else if ((args[0] as SEVarRefNode) != null)
            {
                SEVarRefNode nodeVarRef = args[0] as SEVarRefNode;
                if (nodeVarRef.GetVar.IsArray == true && nodeVarRef.GetListIndices == null)
                {
                    throw new ELException("E1004", args[0].LineNumber, args[0].LinePosition, strFuncName, args[0].TokenText);
                }
            }

            // For Plot(n, ...) the number is the first argument's code and is appended to the
            // name, so Plot(2, v) becomes Plot2. For PlotN the text after "plot" is used, so
            // Plot15 gives 15.
            if (m_strFuncName.ToUpper().Equals("PLOT"))
            {
                IsPlotN = false;
                m_strPlotNum = args[0].GetELCode();
                m_strFuncName += m_strPlotNum;
            }
            else
            {
                IsPlotN = true;
                m_strPlotNum = m_strFuncName.Substring(m_strFuncName.ToLower().IndexOf("plot") + 4).Trim();
            }

            // A number that does not parse leaves m_nNum at 0, which fails the 1 to 999 range
            // check, as 1000 and above do.
            int.TryParse(m_strPlotNum, out m_nNum);
            if (m_nNum <= 0 || m_nNum >= 1000)
            {
                throw new ELException("E1074", args[0].LineNumber, args[0].LinePosition, m_strFuncName, 1, 999);
            }

            // ArgIndex must exist before GetNamedParamStartIndex runs, since that method reads
            // MaxPositionalCount: three positional slots for Plot (number, value, title) and two
            // for PlotN (value, title).
            m_ArgIndex = new ArgIndex();
            if (!IsPlotN)
            {
                m_ArgIndex.MaxPositionalCount = 3;
            }
            else
            {
                m_ArgIndex.MaxPositionalCount = 2;
            }

            int nStartIndex = GetNamedParamStartIndex(args);
            m_nPositionArgCount = nStartIndex != -1 ? nStartIndex : args.Count;
            // The Plot form needs both a number and a value; a positional argument after those is
            // the title, which must be a string literal. Example: Plot1(v, "Up") puts the title at
            // index 1, while Plot(1, v) has none and falls back to the function name.
            if (!IsPlotN)
            {
                if (m_nPositionArgCount < 2)
                {
                    throw new ELException("E1038", Parser.GetTokenLineNumber(0), Parser.GetTokenLinePosition(0));
                }
                else if (m_nPositionArgCount > 2)
                {
                    m_ArgIndex.Title = 2;    // Title
                }
                else
                {
                    m_ArgIndex.Title = -1;   // Title
                }
            }
            else
            {
                if (m_nPositionArgCount > 1)
                {
                    m_ArgIndex.Title = 1;    // Title
                }
                else
                {
                    m_ArgIndex.Title = -1;   // Title
                }
            }

            if (m_ArgIndex.Title != -1 && !(Arguments[m_ArgIndex.Title] is SEString))
            {
                throw new ELException("E1004", args[m_ArgIndex.Title].LineNumber, args[m_ArgIndex.Title].LinePosition, strFuncName, args[m_ArgIndex.Title].GetELCode());
            }

            // Named options record their positions and are unwrapped in both lists so
            // HandlePlotList reads their values; an unknown name throws E1059 with its 1-based
            // position.
            if (nStartIndex != -1)
            {
                for (int i = nStartIndex; i < args.Count; ++i)
                {
                    SENamedParam namedParm = args[i] as SENamedParam;
                    switch (namedParm.Name.ToLower())
                    {
                        case "checkbox":
                            m_ArgIndex.CheckBox = i;
                            break;
                        case "axis":
                            m_ArgIndex.Axis = i;
                            break;
                        case "scalelabel":
                            m_ArgIndex.ScaleLabel = i;
                            break;
                        case "scaledecimal":
                            m_ArgIndex.ScaleDecimal = i;
                            break;
                        default:
                            throw new ELException("E1059", LineNumber, LinePosition, strFuncName, i + 1, namedParm.Name);
                    }
                    args[i] = namedParm.Value;
                    Arguments[i] = namedParm.Value;
                }
            }

            // Registration into PlotList happens at parse time, once for each constructed node.
            HandlePlotList(Parser.CurrentScript);
        }

        public SEPlot(SEPlot plot) : base(plot)
        {
            m_nodeIndex = plot.m_nodeIndex;
            m_strFuncName = plot.m_strFuncName;
            m_nodeOffset = plot.m_nodeOffset;
            m_nNum = plot.m_nNum;
            m_nPositionArgCount = plot.m_nPositionArgCount;
            // The Plot and ArgIndex objects are shared with the source, not copied.
            m_plot = plot.m_plot;
            m_strPlotNum = plot.m_strPlotNum;
            IsPlotN = plot.IsPlotN;
            m_ArgIndex = plot.m_ArgIndex;
        }

        /// <summary>
        /// Returns the index of the first named argument, or -1 if there is none. A positional
        /// argument at or past MaxPositionalCount throws E1052; that check comes before the order
        /// check, so a positional after a named one at such an index reports E1052 rather than
        /// E1061. Example: Plot1(v, "t", axis:=2) returns 2.
        /// </summary>
        public int GetNamedParamStartIndex(SENodeList args)
        {
            int nStart = -1;
            bool bFlag = false;
            for (int i = 0; i < args.Count; ++i)
            {
                if (args[i] is SENamedParam)
                {
                    if (!bFlag)
                    {
                        nStart = i;
                        bFlag = true;
                    }
                }
                else
                {
                    if (i >= m_ArgIndex.MaxPositionalCount)
                    {
                        throw new ELException("E1052", LineNumber, LinePosition, m_strFuncName, i + 1, args[i].Type);
                    }
                    else if (bFlag)
                    {
                        throw new ELException("E1061", LineNumber, LinePosition);
                    }
                }
            }
            return nStart;
        }
        
        protected void HandlePlotList(ScriptDoc script)
        {
            // Construct Plot object
            string TitleStr = string.Empty;
            ushort wNum = (ushort)m_nNum;
            ushort wOffset = 0;
            uint wWidth = 0;
            uint wColor = 0;
            ushort wPoint = 0;
            short wPipPoint = -1;
            ushort wAxis = 0;
            short wScaleDecimal = 0;
            short wScaleLabel = 0;
            string strNumFormat = string.Empty;
            bool bOutBand = ((m_nodeOffset is SENumber && int.Parse(m_nodeOffset.GetELCode()) > 0) || m_nodeOffset is SEVarRefNode);
            
            // Without a title argument the function name, such as Plot3, becomes the title.
            if (m_ArgIndex.Title == -1)
            {
                TitleStr = m_strFuncName;
            }
            else
            {
                if (!(Arguments[m_ArgIndex.Title] is SEString))
                {
                    throw new ELException("E1037", Arguments[m_ArgIndex.Title].LineNumber, Arguments[m_ArgIndex.Title].LinePosition, m_strFuncName, m_ArgIndex.Title + 1, "string");
                }
                TitleStr = Arguments[m_ArgIndex.Title].GetELCode();
            }

            // The color is looked up by function name, and the number format starts as -1,-1.
            wColor = PlotColorParser.Global.GetColor(m_strFuncName);
            strNumFormat = "-1,-1";
            // checkbox must be a number or a literal unary expression such as -1; its Int16 value
            // goes into wPipPoint, which stays -1 when the option is absent.
            if (m_ArgIndex.CheckBox != -1)
            {
                if (!(Arguments[m_ArgIndex.CheckBox] is SENumber) && !(Arguments[m_ArgIndex.CheckBox] is SEUnaryExpression))
                {
                    throw new ELException("E1037", Arguments[m_ArgIndex.CheckBox].LineNumber, Arguments[m_ArgIndex.CheckBox].LinePosition, m_strFuncName, m_ArgIndex.CheckBox + 1, "numeric");
                }

                if (Arguments[m_ArgIndex.CheckBox] is SEUnaryExpression)
                {
                    if (((SEUnaryExpression)Arguments[m_ArgIndex.CheckBox]).IsLiteral != true)
                    {
                        throw new ELException("E1037", Arguments[m_ArgIndex.CheckBox].LineNumber, Arguments[m_ArgIndex.CheckBox].LinePosition, m_strFuncName, m_ArgIndex.CheckBox + 1, "numeric");
                    }
                    else
                    {
                        wPipPoint = Convert.ToInt16((((SEUnaryExpression)Arguments[m_ArgIndex.CheckBox])).LiteralValue);
                    }
                }
                else
                {
                    wPipPoint = Convert.ToInt16(Arguments[m_ArgIndex.CheckBox].TokenText);
                }              
            }

            // axis must be a number and is given 1-based: axis:=2 stores 1, while 0 stays 0.
            if (m_ArgIndex.Axis != -1)
            {
                if (!(Arguments[m_ArgIndex.Axis] is SENumber))
                {
                    throw new ELException("E1037", Arguments[m_ArgIndex.Axis].LineNumber, Arguments[m_ArgIndex.Axis].LinePosition, m_strFuncName, m_ArgIndex.Axis + 1, "numeric");
                }
                ushort n = Convert.ToUInt16(Arguments[m_ArgIndex.Axis].TokenText);
                if (n > 0)
                {
                    n--;
                }

                wAxis = n;
            }

            // scalelabel and scaledecimal each take either a defined constant name, translated to
            // its value, or a number; anything else throws E0003. Convert.ToInt16 throws on values
            // outside the Int16 range.
            if (m_ArgIndex.ScaleLabel != -1)
            {
                if (ConstantNameParser.IsDefined(Arguments[m_ArgIndex.ScaleLabel].TokenText))
                {
                    wScaleLabel = Convert.ToInt16(ConstantNameParser.ParseToValue(Arguments[m_ArgIndex.ScaleLabel].TokenText));
                }                    
                else if (Arguments[m_ArgIndex.ScaleLabel] is SENumber)
                {
                    wScaleLabel = Convert.ToInt16(Arguments[m_ArgIndex.ScaleLabel].TokenText);
                }                    
                else
                {
                    throw new ELException("E0003", Arguments[m_ArgIndex.ScaleLabel].LineNumber, Arguments[m_ArgIndex.ScaleLabel].LinePosition, Arguments[m_ArgIndex.ScaleLabel].TokenText.Trim(new char[] { '"' }));
                }                    
            }

            if (m_ArgIndex.ScaleDecimal != -1)
            {
                if (ConstantNameParser.IsDefined(Arguments[m_ArgIndex.ScaleDecimal].TokenText))
                {
                    wScaleDecimal = Convert.ToInt16(ConstantNameParser.ParseToValue(Arguments[m_ArgIndex.ScaleDecimal].TokenText));
                }
                else if (Arguments[m_ArgIndex.ScaleDecimal] is SENumber)
                {
                    wScaleDecimal = Convert.ToInt16(Arguments[m_ArgIndex.ScaleDecimal].TokenText);
                }
                else
                {
                    throw new ELException("E0003", Arguments[m_ArgIndex.ScaleDecimal].LineNumber, Arguments[m_ArgIndex.ScaleDecimal].LinePosition, Arguments[m_ArgIndex.ScaleDecimal].TokenText.Trim(new char[] { '"' }));
                }
            }

            m_plot = new Plot(TitleStr, wNum, wOffset, wWidth, wColor, wPoint, (short)0, wAxis, wScaleDecimal, wScaleLabel, wPipPoint, strNumFormat, bOutBand);
            // IsSetAxis marks that the axis came from the script rather than the default 0.
            if (m_ArgIndex.Axis != -1)
            {
                m_plot.IsSetAxis = true;
            }

            // If PlotList already holds a matching entry, its offset flag is OR-ed into the new
            // one so a set flag is kept; Set then stores the new description.
            Plot plot = script.PlotList.Find(m_plot) as Plot;
            if (plot != null)
            {
                m_plot.offset = plot.offset || m_plot.offset;   // in SV7.x, Offset field of s-file is unified
            }

            script.PlotList.Set(m_plot);
        }

        public override SENode Clone()
        {
            return new SEPlot(this);
        }

        /// <summary>
        /// Subscripts accumulate as in GetField: the first is kept, two numbers fold into their
        /// sum, and anything else becomes a + expression. Returns this.
        /// </summary>
        public override SENode NodeToBackRef(ELParserImp Parser, SENode nodeBB)
        {
            if (m_nodeIndex == null)
            {
                m_nodeIndex = nodeBB;
            }
            else
            {
                if (m_nodeIndex is SENumber && nodeBB is SENumber)
                {
                    SENumber me = m_nodeIndex as SENumber;
                    SENumber param = nodeBB as SENumber;
                    m_nodeIndex = new SENumber(Parser, (me.Value + param.Value).ToString());
                }
                else
                {
                    // Plot_2(Price1, "Price1")[20]; 이런 형태가 올 수 없으므로 아래 라인은 있을 수 없는 부분이다.
                    m_nodeIndex = new SEBinaryExpression(Parser, m_nodeIndex, "+", nodeBB);
                }
            }

            return this;
        }

        public override string NodeTranslate(BrideVo.Common.IELTranslator translator, bool bBreak, int nTab)
        {
            // The extension service lookup and its null check are emitted once per translator; the
            // IsGetExtSvcPlot flag stops repeats across plots.
            if (!translator.IsGetExtSvcPlot)
            {
                translator.AddCPPEvalInitStatement("IScriptRuntimeExtSvcPlot* extSvcPlot = (IScriptRuntimeExtSvcPlot*)GetCtx()->GetExtService(EXTSVCTYPE::$Plot);");
                translator.AddCPPEvalInitStatement("if(NULL == extSvcPlot)");
                translator.AddCPPEvalInitStatement("\tthrow std::exception(); // extSvcPlot is null");
                translator.IsGetExtSvcPlot = true;
            }
            // The first translation of a plot number declares plotData<N> as a member, creates it
            // in the constructor, sets its number, attaches it to the service at slot count - 1
            // and releases it in the destructor. Later plots with the same number reuse that name.
            string plotName = translator.GetPlotName(m_nNum);
            if (plotName == "")
            {
                int count = translator.GetCurrentPlotDataIndex(true);
                plotName = string.Format("plotData{0}", m_nNum);
                translator.SetPlotName(m_nNum, plotName);
                translator.AddHMemberStatement(string.Format("PlotLine* {0};", plotName));
                translator.AddCPPConstructorStatement(string.Format("{0} = new PlotLine(this);", plotName));

                translator.AddCPPEvalInitStatement(string.Format("{0}->SetNumber({1});", plotName, m_nNum));
                translator.AddCPPEvalInitStatement(string.Format("extSvcPlot->SetPlotLine({0}, {1});", count - 1, plotName));
                translator.AddCPPDestructorStatement(string.Format("{0}->Release();", plotName));

                // If a virtual name was registered for this number, the translator is told to map
                // it to the real name now that one exists.
                if(translator.GetVirtualPlotName(m_nNum) != "")
                {
                    translator.TranslateToRealPlotName(m_nNum);
                }
            }

            string sTab = string.Empty;
            for (int i = 0; i < nTab; ++i)
            {
                sTab += "\t";
            }

            // SetName is added on each translation, using the title expression when one is given
            // and the function name otherwise.
            if (m_ArgIndex.Title == -1)
            {
                translator.AddCPPEvalInitStatement(string.Format("{0}->SetName(\"{1}\");", plotName, m_strFuncName));
            }
            else
            {
                translator.AddCPPEvalInitStatement(string.Format("{0}->SetName({1});", plotName, Arguments[m_ArgIndex.Title].NodeTranslate(translator, bBreak, nTab)));
            }

            string offset = "0";
            if (m_nodeOffset != null)
            {
                offset = m_nodeOffset.NodeTranslate(translator, bBreak, nTab);
            }

            // The plotted value is argument 0 for PlotN and argument 1 for Plot, since Plot's
            // first argument is the number.
            if (IsPlotN)
            {
                translator.AddCPPEvalBarStatement(sTab + string.Format("{0}->SetPoint(BIF::CurrentBar(this), SeqDate(0), Time(0), {1}, {2});", plotName, offset, Arguments[0].NodeTranslate(translator, bBreak, nTab)));
            }
            else
            {
                translator.AddCPPEvalBarStatement(sTab + string.Format("{0}->SetPoint(BIF::CurrentBar(this), SeqDate(0), Time(0), {1}, {2});", plotName, offset, Arguments[1].NodeTranslate(translator, bBreak, nTab)));
            }
            
            if (!m_strFuncName.ToUpper().Equals("PLOT"))
            {
                translator.AddCPPEvalBarStatement(sTab + string.Format("{0}->SetColor(BIF::CurrentBar(this), {1});", plotName, PlotColorParser.Global.GetColor(m_strFuncName).ToString()));
            }
            else
            {
                translator.AddCPPEvalBarStatement(sTab + string.Format("{0}->SetColor(BIF::CurrentBar(this), {1});", plotName, PlotColorParser.Global.GetColor(m_strFuncName + m_nNum).ToString()));
            }

            // The NumFormat and DecimalFormat attributes are written only when the matching named
            // option was given.
            if (m_ArgIndex.ScaleLabel != -1)
            {
                translator.AddCPPEvalBarStatement(sTab + string.Format("{0}->SetAttr(\"NumFormat\", {1});", plotName, m_plot.NumFormat));
            }

            if(m_ArgIndex.ScaleDecimal != -1)
            {
                translator.AddCPPEvalBarStatement(sTab + string.Format("{0}->SetAttr(\"DecimalFormat\", {1});", plotName, m_plot.DecimalFormat));
            }
            // When evaluation of a bar fails, the catch code erases this bar's point.
            translator.AddCppEvalBarStatement_Catch(string.Format("{0}->ErasePoint(BIF::CurrentBar(this));", plotName));

            // Returns null because all output goes into the translator's statement lists.
            return null;
        }

        /// <summary>
        /// Argument positions of the title and the named options, -1 when absent;
        /// MaxPositionalCount is reset by the constructor.
        /// </summary>
        private class ArgIndex
        {
            public int Title { get; set; }
            public int CheckBox { get; set; }
            public int Axis { get; set; }
            public int ScaleLabel { get; set; }
            public int ScaleDecimal { get; set; }
            public int MaxPositionalCount = 3;
            public ArgIndex()
            {
                Title = -1;
                CheckBox = -1;
                Axis = -1;
                ScaleLabel = -1;
                ScaleDecimal = -1;
            }
        }
    }
}
