/*
 * Three translators turn a parsed script into C++ source, one each for filter, function and
 * indicator scripts. Each extends BaseTranslator. Init resets per-script state, and the parser's
 * callbacks add quote subscriptions, output fields, plot names or a return-value flag into shared
 * StringBuilders. ComposeCPP and then ComposeH pour those builders into the .cpp and .h templates
 * held in m_Template. Callbacks that a script type does not support throw ELException E1030,
 * naming the instruction and the script type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XQScriptParser;
using BrideVo.Script;
using BrideVo.Common;


namespace XQScriptTranslator
{
	/// <summary>
	/// 此類承接轉碼基底類別,實作共用的方法以及轉碼方法
	/// </summary>
	public class FilterTranslator : BaseTranslator
	{
		/// <summary>
		/// Segments already written to m_builderCPPSymbol, kept only so that duplicates can be
		/// skipped.
		/// </summary>
		private List<string> m_listQuoteSymbol;
		/// <summary>
		/// Output fields keyed by the script's field index; SetOutputName and SetOutputField each
		/// fill half of an entry, and they may be called in either order.
		/// </summary>
		private Dictionary<int, OutputField> m_dicOutputField;
 
    #region 轉碼主方法將資料內容組成 .h和.cpp的實作內容
    /// <summary>
    /// Constructs by config.
    /// </summary>
    /// <param name="config">The global config.</param>
    public FilterTranslator(GlobalConfig config)
        : base(config)
		{
		}

		public override ScriptType Type
		{
			get 
			{
				return ScriptType.Filter;
			}
			
		}
        #region Init
        /// <summary>
        /// 初始化: 清空所有資料
        /// </summary>
        public override void Init(
            string sScriptName, // FilterName
            string sRetType,    // not used
            string sScriptGuid, 
            string sXS, // ParamList
			string sHash)
        {
            base.Init(sScriptName, sRetType, sScriptGuid, sXS, sHash);

			m_bGetExtSvcPlot = false;
            // The filter's result lives in a header member _RetVal; each bar's generated code
            // starts by zeroing its current element, and the generated return statement reads
            // _RetVal[bb].
            m_builderHMember.Append("\t\t\t").Append("NumericSimpleVar _RetVal;").Append("\r\n");
            m_builderCPPEvalBar.Append("\t\t").Append("_RetVal[0] = 0;").Append("\r\n");

            // Created in Init rather than in the constructor, so every Init starts with no
            // recorded symbols and no output fields.
            m_listQuoteSymbol = new List<string>();
			m_dicOutputField  = new Dictionary<int, OutputField>();
		}

		public override int GetCurrentPlotDataIndex(bool bIncrement)
		{
			// Plot callbacks are rejected for filters: E1030 carries the instruction "plot" and
			// the filter type string, with line and position 0.
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Filter
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Filter));
		}

		public override string GetPlotName(int nIndex)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Filter
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Filter));
		}

		public override void SetOutputName(int nIndex, string strOutputName, int nLineNum, int nLinePos)
		{
			// An existing entry keeps its Field and only gets the name and source position;
			// otherwise a new entry is created with Field "", waiting for SetOutputField. A name
			// that never gets a matching field leaves Field empty, and ComposeCPP then throws
			// E1051 at this line and position.
			if (m_dicOutputField.ContainsKey(nIndex))
			{
				m_dicOutputField[nIndex].Name = strOutputName;
				m_dicOutputField[nIndex].LineNum = nLineNum;
				m_dicOutputField[nIndex].LinePos = nLinePos;
				return;
			}

			OutputField field = new OutputField(strOutputName, "", nLineNum, nLinePos);
			m_dicOutputField.Add(nIndex, field);
		}

		public override void SetOutputField(int nIndex, string strOutputField)
		{
			// Mirrors SetOutputName: it updates only Field, or it creates an entry with name ""
			// and position 0, which ComposeCPP later gives a default name.
			if (m_dicOutputField.ContainsKey(nIndex))
			{
				m_dicOutputField[nIndex].Field = strOutputField;
				return;
			}

			OutputField field = new OutputField("", strOutputField);
			m_dicOutputField.Add(nIndex, field);
		}

		public override int GetOutputFieldIndex(int nIndex)
		{
			// Returns the 1-based position of nIndex in the dictionary's enumeration order, or 0
			// when the index is absent. ComposeCPP numbers fields with the same walk, so both
			// agree; if enumeration yields keys 7 then 2, index 2 gives 2.
			int index = 1;
			foreach(KeyValuePair<int, OutputField> keyvalue in m_dicOutputField)
			{
				if (keyvalue.Key == nIndex)
				{
					return index;
				}
				++index;
			}

			return 0;
		}

		public override void SetPlotName(int nIndex, string strPlotName)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Filter
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Filter));
		}


		public override void SetVirtualPlotName(int nIndex, string strPlotName)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Filter
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Filter));
		}

		public override string GetVirtualPlotName(int nIndex)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Filter
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Filter));
		}

		public override void TranslateToRealPlotName(int nIndex)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Filter
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Filter));
		}

		public override bool IsGetExtSvcPlot
		{
			get
			{
				throw new ELException("E1030", 0, 0, //instruction: plot, type:Filter
					"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Filter));
			}
			set
			{
				throw new ELException("E1030", 0, 0, //instruction: plot, type:Filter
					"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Filter));
			}
		}


        public override void SetIsBackRefRetVal(bool bBackRefRetVal)
        {
            throw new ELException("E1030", 0, 0, //instruction: BackRef RetVal, type:Filter
                "BackRef RetVal", ScriptTypeStr.GetScriptTypeStr(ScriptType.Filter));
        }

		public override void AddSubcribeQuoteSymbol(int nXQField)
		{
			// The segment text is the dedupe key: two calls with 5 append "5;" only once, and a
			// call with ("A", 5) appends "A,5;". ComposeCPP trims the trailing semicolon.
			string sSegment = string.Format("{0};", @nXQField);
			if (!m_listQuoteSymbol.Contains(sSegment))
			{
				m_listQuoteSymbol.Add(sSegment);
				m_builderCPPSymbol.Append(sSegment);
			}
		}

		public override void AddSubcribeQuoteSymbol(string strSymbolID, int nXQField)
		{
			string sSegment = string.Format("{0},{1};", @strSymbolID, @nXQField);
			if (!m_listQuoteSymbol.Contains(sSegment))
			{
				m_listQuoteSymbol.Add(sSegment);
				m_builderCPPSymbol.Append(sSegment);
			}
		}
        #endregion Init

        #region ComposeCPP
        /// <summary>
        /// 建立檔案名稱<BR/>
        /// ex:
        /// .cpp ==> MACD.cpp
        /// </summary>
        /// <param name="bPreset">true : preset script</param>
        /// <returns></returns>
        public override string ComposeCPP(
            bool bPreset)
        {
            // Nothing is generated when the .cpp template did not load.
            if (string.IsNullOrEmpty(m_Template.CodeCPP))
                return "";


            // The generated return statement reads the filter value for the bar index bb.
            string sRetFunc = "return _RetVal[bb];";

            string sScriptName = @"return """";"; // ScriptName modify, sArgName modify.

            // The builders hold ';'-terminated segments; trimming the trailing semicolons and
            // adding quotes makes a C++ string literal, so "12;34;" becomes "12;34" in quotes, and
            // an empty builder becomes "".
            string sTAField = @"""" + m_builderCPPTAField.ToString().TrimEnd(new char[] { ';' }) + @"""";
			string sBSBroker = @"""" + m_builderCPPBSBroker.ToString().TrimEnd(new char[] { ';' }) + @"""";

			string sSymbol = @"""" + m_builderCPPSymbol.ToString().TrimEnd(new char[] { ';' }) + @"""";

            // Preset scripts include the header named from class and URI, so MACD with URI X gives
            // MACD_X.h; other scripts include X.h.
            string sInclude = bPreset ? string.Format(@"#include ""{0}_{1}.h""", @ClassName, @UniformResourceIdentifier)
                                      : string.Format(@"#include ""{0}.h""", @UniformResourceIdentifier);

			if (m_dicOutputField.Count > 0)
			{
				
				// Declares the field count once in the init code, then names fields by their
				// 1-based position in the walk, which is the same numbering GetOutputFieldIndex
				// returns.
				AddCPPEvalInitStatement(string.Format("m_extSvcFilterField->OnOutputFieldTotalCount({0});", m_dicOutputField.Count));
				int nIndex = 1;
				foreach (KeyValuePair<int, OutputField> keyvalue in m_dicOutputField)
				{
					if (keyvalue.Value.Name == "")
					{
						// A field without a name gets a quoted default that ends in its key, and
						// the naming call is emitted right away.
						keyvalue.Value.Name = string.Format("\"欄位{0}\"", @keyvalue.Key);
						AddCPPEvalBarStatement(string.Format("m_extSvcFilterField->OnOutputFieldName({0}, std::string({1}).c_str());", @nIndex, @keyvalue.Value.Name));
					}

					// This check runs after the default name is assigned, so an unnamed field is
					// still rejected when it has no Field.
					if (keyvalue.Value.Field == "")
					{
						throw new ELException("E1051", keyvalue.Value.LineNum, keyvalue.Value.LinePos, keyvalue.Key);
					}

					// A name that is exactly the empty C++ literal also gets a naming call here;
					// other given names get none in this loop.
					if (keyvalue.Value.Name.CompareTo("\"\"") == 0)
					{
						AddCPPEvalBarStatement(string.Format("m_extSvcFilterField->OnOutputFieldName({0}, std::string({1}).c_str());", @nIndex, @keyvalue.Value.Name));
					}
					
					++nIndex;

				}
			}

			// When broker subscriptions exist, the header gains an m_extSvcBS member, and the
			// constructor fetches the service, throws if it is NULL, and subscribes the joined
			// broker list. These lines go into shared builders, so ComposeH must run after
			// ComposeCPP to include the member, and a second ComposeCPP call adds them again.
			if (m_listBSBroker.Count > 0)
			{
				AddHMemberStatement("IScriptRuntimeExtSvcBS* m_extSvcBS;");
				AddCPPConstructorStatement("m_extSvcBS = (IScriptRuntimeExtSvcBS*)GetCtx()->GetExtService(EXTSVCTYPE::$BS);");
				AddCPPConstructorStatement("if(NULL == m_extSvcBS)");
				AddCPPConstructorStatement("\tthrow std::exception(); // m_extSvcBS is null");
				AddCPPConstructorStatement(string.Format("m_extSvcBS->SubscribeBS({0});", @sBSBroker));
			}

			// Template slots, in order: {0} include, {1} script type word, {2} class name, {3}
			// base class, {4} constructor, {5} destructor, {6} argument init, {7} eval init, {8}
			// pre-bar code, {9} bar code, {10} return statement, {11} script-name body, {12} TA
			// fields, {13} symbols, {14} member functions, {15} the catch block for the bar code.
			return string.Format(m_Template.CodeCPP,
					sInclude,
					@"Filter", @ClassName, @"ScriptBase",
					m_builderCPPConstructor.ToString(),
					m_builderCPPDestructor.ToString(),
					m_builderCPPArgInit.ToString(),
					m_builderCPPEvalInit.ToString(),
					m_builderCPPPreEvalBar.ToString(),
					m_builderCPPEvalBar.ToString(),
					sRetFunc,
					sScriptName,
					sTAField,
					sSymbol,
					m_builderCPPMemberFunc.ToString(),
					m_builderCPPEvalBar_Catch.ToString());
        }
        #endregion ComposeCPP

        #region ComposeH
        /// <summary>
        /// 建立檔案名稱<BR/>
        /// ex: MACD=>MACD.h
        /// </summary>
        /// <returns></returns>
        public override string ComposeH()
        {
            if (string.IsNullOrEmpty(m_Template.CodeCPP))
                return "";

            // The guard comes from the upper-cased class name, so MACD gives __MACD_H__. Header
            // slots: {0} guard, {1} type word, {2} class, {3} base, {4} members.
            string sIncludeGuard = "__" + ClassName.ToUpper() + "_H__";

            return string.Format(m_Template.CodeH,
                sIncludeGuard,
                @"Filter", @ClassName, @"ScriptBase",
                m_builderHMember.ToString());
        }
        #endregion ComposeH
		#endregion
	}

	/// <summary>
	/// 此類承接轉碼基底類別,實作共用的方法以及轉碼方法
	/// </summary>
	public class FunctionTranslator : BaseTranslator
	{
		/// <summary>
		/// Created in the constructor, unlike in the other two translators, so Init cannot reset it
		/// and duplicates are checked across every script this instance translates.
		/// </summary>
		private List<string> m_listQuoteSymbol;
		/// <summary>
		/// Set through SetIsBackRefRetVal and written as the generated IsBackRefRetVal result; it
		/// stays false until set.
		/// </summary>
		private bool m_bBackRefRetVal;
		#region 轉碼主方法將資料內容組成 .h和.cpp的實作內容
		/// <summary>
		/// Constructs by config.
		/// </summary>
		/// <param name="config">The global config.</param>
		public FunctionTranslator(GlobalConfig config)
			: base(config)
		{
			m_listQuoteSymbol = new List<string>();
		}

		public override ScriptType Type
		{
			get
			{
				return ScriptType.Function;
			}	
		}

		public override string ClassName
		{
			get
			{
				// The class name comes from the script GUID, not the script name, so GUID ABC
				// gives CABC, and the include guard becomes __CABC_H__.
				return "C" + m_sScriptGuid;
			}
		}

		public override int GetCurrentPlotDataIndex(bool bIncrement)
		{
			// Plot and output-field callbacks do not apply to functions and throw E1030.
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
		}

		public override string GetPlotName(int nIndex)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
		}

		public override void SetPlotName(int nIndex, string strPlotName)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
		}

		public override void SetVirtualPlotName(int nIndex, string strPlotName)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
		}

		public override string GetVirtualPlotName(int nIndex)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
		}

		public override void TranslateToRealPlotName(int nIndex)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
		}

		public override void SetOutputName(int nIndex, string strOutputName, int nLineNum, int nLinePos)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
				"SetOutputName", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
		}

		public override void SetOutputField(int nIndex, string strOutputField)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
				"OutputField", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
		}

		public override int GetOutputFieldIndex(int nIndex)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
				"SetOutputName", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
		}

		public override bool IsGetExtSvcPlot
		{
			get
			{
				throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
					"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
			}
			set
			{
				throw new ELException("E1030", 0, 0, //instruction: plot, type:Function
					"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Function));
			}
		}

		public override void AddSubcribeQuoteSymbol(int nXQField)
		{
			string sSegment = string.Format("{0};", @nXQField);
			if (!m_listQuoteSymbol.Contains(sSegment))
			{
				m_listQuoteSymbol.Add(sSegment);
				m_builderCPPSymbol.Append(sSegment);
			}
		}

		public override void AddSubcribeQuoteSymbol(string strSymbolID, int nXQField)
		{
			string sSegment = string.Format("{0},{1};", @strSymbolID, @nXQField);
			if (!m_listQuoteSymbol.Contains(sSegment))
			{
				m_listQuoteSymbol.Add(sSegment);
				m_builderCPPSymbol.Append(sSegment);
			}
		}

		public override void SetIsBackRefRetVal(bool bBackRefRetVal)
		{
		    m_bBackRefRetVal= bBackRefRetVal;
		}

		#region ComposeCPP
		/// <summary>
		/// 建立檔案名稱<BR/>
		/// ex:
		/// .cpp ==> MACD.cpp
		/// </summary>
		/// <param name="bPreset">true : preset script</param>
		/// <returns></returns>
		public override string ComposeCPP(
			bool bPreset)
		{
			if (string.IsNullOrEmpty(m_Template.CodeCPP))
				return "";

			string sRetFunc = @"return 0;";

			string sScriptName = @"return """";"; // ScriptName modify, sArgName modify.

			string sTAField = @"""" + m_builderCPPTAField.ToString().TrimEnd(new char[] { ';' }) + @"""";

			string sBSBroker = @"""" + m_builderCPPBSBroker.ToString().TrimEnd(new char[] { ';' }) + @"""";

			string sSymbol = @"""" + m_builderCPPSymbol.ToString().TrimEnd(new char[] { ';' }) + @"""";


			// The base class is the ScriptFnc template over the declared return type, so double
			// gives ScriptFnc<double>.
			string sRetType = @"ScriptFnc<" + this.m_sRetType + @">";		
			string sInclude = bPreset ? string.Format(@"#include ""{0}_{1}.h""", @ClassName, @UniformResourceIdentifier)
									  : string.Format(@"#include ""{0}.h""", @UniformResourceIdentifier);

			// Appends the body of the IsBackRefRetVal override. Each ComposeCPP call appends
			// another copy, as each ComposeH call does for the declaration, so each must run once
			// per translation.
			m_builderCPPMemberFunc.AppendFormat("bool {0}::IsBackRefRetVal()\n{{\n\treturn {1};\n}}", @ClassName, @m_bBackRefRetVal ? "true": "false");

			if (m_listBSBroker.Count > 0)
			{
				AddHMemberStatement("IScriptRuntimeExtSvcBS* m_extSvcBS;");
				AddCPPConstructorStatement("m_extSvcBS = (IScriptRuntimeExtSvcBS*)GetCtx()->GetExtService(EXTSVCTYPE::$BS);");
				AddCPPConstructorStatement("if(NULL == m_extSvcBS)");
				AddCPPConstructorStatement("\tthrow std::exception(); // m_extSvcBS is null");
				AddCPPConstructorStatement(string.Format("m_extSvcBS->SubscribeBS({0});", @sBSBroker));
			}

			return string.Format(m_Template.CodeCPP,
					sInclude,
					@"Function", @ClassName, sRetType,
					m_builderCPPConstructor.ToString(),
					m_builderCPPDestructor.ToString(),
					m_builderCPPArgInit.ToString(),
					m_builderCPPEvalInit.ToString(),
					m_builderCPPPreEvalBar.ToString(),
					m_builderCPPEvalBar.ToString(),
					sRetFunc,
					sScriptName,
					sTAField,
					sSymbol,
					m_builderCPPMemberFunc.ToString(),
					m_builderCPPEvalBar_Catch.ToString());
		}
		#endregion ComposeCPP

		#region ComposeH
		/// <summary>
		/// 建立檔案名稱<BR/>
		/// ex: MACD=>MACD.h
		/// </summary>
		/// <returns></returns>
		public override string ComposeH()
		{
			if (string.IsNullOrEmpty(m_Template.CodeCPP))
				return "";

			string sRetType = @"ScriptFnc<" + this.m_sRetType + @">";

			string sIncludeGuard = "__" + ClassName.ToUpper() + "_H__";

			// The declaration that matches the definition ComposeCPP appends.
			m_builderHMember.AppendLine("\t\tvirtual bool IsBackRefRetVal();");

			return string.Format(m_Template.CodeH,
				sIncludeGuard,
				@"Function", @ClassName, sRetType,
				m_builderHMember.ToString());		
		}
		#endregion ComposeH
		#endregion
	}

	/// <summary>
	/// 此類承接轉碼基底類別,實作共用的方法以及轉碼方法
	/// </summary>
	public class IndicatorTranslator : BaseTranslator
	{
		private List<string> m_listQuoteSymbol;
        /// <summary>
        /// Key: Bar number, Value: Real plot name
        /// </summary>
		private Dictionary<int, string> m_PlotMap;
		/// <summary>
		/// Key: Bar number, Value: Virtual plot name
		/// </summary>
		private Dictionary<int, string> m_VirtualPlotMap; // Key: Bar number, Value: Virtual plot name
		/// <summary>
		/// The next plot data index; Init sets it to 1.
		/// </summary>
		private int m_nCurrPlotDataIdx;
		#region 轉碼主方法將資料內容組成 .h和.cpp的實作內容
		/// <summary>
		/// Constructs by config.
		/// </summary>
		/// <param name="config">The global config.</param>
		public IndicatorTranslator(GlobalConfig config)
			: base(config)
		{
		}

		public override ScriptType Type
		{
			get
			{
				return ScriptType.Indicator;
			}
			
		}

		#region Init
		/// <summary>
		/// 初始化: 清空所有資料
		/// </summary>
		public override void Init(
			string sScriptName, // IndicatorName
			string sRetType, // not used
			string ScriptGuid, 
			string sXS, // ParamList
			string sHash)
		{
			base.Init(sScriptName, sRetType, ScriptGuid, sXS, sHash);

			m_PlotMap = new Dictionary<int, string>();
			m_VirtualPlotMap = new Dictionary<int, string>();
			m_nCurrPlotDataIdx = 1;
			m_bGetExtSvcPlot = false;
			m_listQuoteSymbol = new List<string>();
		}

		public override int GetCurrentPlotDataIndex(
			bool bIncrement)
		{
			// Without increment this returns the current index; with increment it returns the
			// index and then advances it. After Init, a call with true gives 1, and a following
			// call with false gives 2.
			if (!bIncrement)
				return m_nCurrPlotDataIdx;

			return m_nCurrPlotDataIdx++;
		}

		public override string GetPlotName(
			int nIndex)
		{
			if (m_PlotMap.ContainsKey(nIndex))
				return m_PlotMap[nIndex];
			return "";
		}

		public override void SetPlotName(
			int nIndex, 
			string strPlotName)
		{
			// Dictionary.Add throws on an index that is already set, so each bar number gets one
			// real plot name; GetPlotName returns "" when none is set.
			m_PlotMap.Add(nIndex, strPlotName);
		}

		public override void SetVirtualPlotName(
			int nIndex, 
			string strPlotName)
		{
			m_VirtualPlotMap.Add(nIndex, strPlotName);
		}

		public override string GetVirtualPlotName(
			int nIndex)
		{
			if (m_VirtualPlotMap.ContainsKey(nIndex))
				return m_VirtualPlotMap[nIndex];
			return "";
		}

		public override void TranslateToRealPlotName(
			int nIndex)
		{
			if (m_VirtualPlotMap.ContainsKey(nIndex))
            {
				// Replaces every "//name" in the bar-evaluation code with the bare name, so
				// //Plot1 becomes Plot1; an index without a virtual name changes nothing.
				string key = string.Format("//{0}", m_VirtualPlotMap[nIndex]);
				m_builderCPPEvalBar.Replace(key, m_VirtualPlotMap[nIndex]);
            }
		}

		public override void SetOutputName(int nIndex, string strOutputName, int nLineNum, int nLinePos)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Indicator
				"SetOutputName", ScriptTypeStr.GetScriptTypeStr(ScriptType.Indicator));
		}

		public override void SetOutputField(int nIndex, string strOutputField)
		{
			throw new ELException("E1030", 0, 0, //instruction: plot, type:Indicator
				"OutputField", ScriptTypeStr.GetScriptTypeStr(ScriptType.Indicator));
		}

		public override int GetOutputFieldIndex(int nIndex)
		{
			throw new Exception("Indicator can't use \"OutputField\"");
		}

		public override bool IsGetExtSvcPlot
		{
			get
			{
				// Indicators support this flag, and Init clears it to false.
				return m_bGetExtSvcPlot;
			}
			set
			{
				m_bGetExtSvcPlot = value;
			}
		}

		public override void SetIsBackRefRetVal(bool bBackRefRetVal)
		{
			throw new ELException("E1030", 0, 0, //instruction: RetVal, type:Indicator
				"RetVal", ScriptTypeStr.GetScriptTypeStr(ScriptType.Indicator));
		}

		public override void AddSubcribeQuoteSymbol(int nXQField)
		{
			string sSegment = string.Format("{0};", @nXQField);
			if (!m_listQuoteSymbol.Contains(sSegment))
			{
				m_listQuoteSymbol.Add(sSegment);
				m_builderCPPSymbol.Append(sSegment);
			}
		}

		public override void AddSubcribeQuoteSymbol(string strSymbolID, int nXQField)
		{
			string sSegment = string.Format("{0},{1};", @strSymbolID, @nXQField);
			if (!m_listQuoteSymbol.Contains(sSegment))
			{
				m_listQuoteSymbol.Add(sSegment);
				m_builderCPPSymbol.Append(sSegment);
			}
		}
		#endregion Init

		#region ComposeCPP
		/// <summary>
		/// 建立檔案名稱<BR/>
		/// ex:
		/// .cpp ==> MACD.cpp
		/// </summary>
		/// <param name="bPreset">true : preset script</param>
		/// <returns></returns>
		public override string ComposeCPP(
			bool bPreset)
		{
			if (string.IsNullOrEmpty(m_Template.CodeCPP))
				return "";


			string sRetFunc = @"return 0;";

			string sScriptName = @"return """";"; // ScriptName modify, sArgName modify.

			string sTAField = @"""" + m_builderCPPTAField.ToString().TrimEnd(new char[] { ';' }) + @"""";
			string sBSBroker = @"""" + m_builderCPPBSBroker.ToString().TrimEnd(new char[] { ';' }) + @"""";

			string sInclude = bPreset ? string.Format(@"#include ""{0}_{1}.h""", @ClassName, @UniformResourceIdentifier)
									  : string.Format(@"#include ""{0}.h""", @UniformResourceIdentifier);

			// Same broker setup as in the filter, with the same rule that ComposeCPP must run
			// before ComposeH.
			if (m_listBSBroker.Count > 0)
			{
				AddHMemberStatement("IScriptRuntimeExtSvcBS* m_extSvcBS;");
				AddCPPConstructorStatement("m_extSvcBS = (IScriptRuntimeExtSvcBS*)GetCtx()->GetExtService(EXTSVCTYPE::$BS);");
				AddCPPConstructorStatement("if(NULL == m_extSvcBS)");
				AddCPPConstructorStatement("\tthrow std::exception(); // m_extSvcBS is null");
				AddCPPConstructorStatement(string.Format("m_extSvcBS->SubscribeBS({0});", @sBSBroker));
			}

			// Uses the same slot layout as FilterTranslator.ComposeCPP, with Indicator as the type
			// word and ScriptBase as the base class.
			return string.Format(m_Template.CodeCPP,
					sInclude,
					@"Indicator", @ClassName, @"ScriptBase",
					m_builderCPPConstructor.ToString(),
					m_builderCPPDestructor.ToString(),
					m_builderCPPArgInit.ToString(),
					m_builderCPPEvalInit.ToString(),
					m_builderCPPPreEvalBar.ToString(),
					m_builderCPPEvalBar.ToString(),
					sRetFunc,
					sScriptName,
					sTAField,
					@"""""",
					m_builderCPPMemberFunc.ToString(),
					m_builderCPPEvalBar_Catch.ToString());
		}
		#endregion ComposeCPP

		#region ComposeH
		/// <summary>
		/// 建立檔案名稱<BR/>
		/// ex: MACD=>MACD.h
		/// </summary>
		/// <returns></returns>
		public override string ComposeH()
		{
			if (string.IsNullOrEmpty(m_Template.CodeCPP))
				return "";

			string sIncludeGuard = "__" + ClassName.ToUpper() + "_H__";

			return string.Format(m_Template.CodeH,
								sIncludeGuard,
								@"Indicator", @ClassName, @"ScriptBase",
								m_builderHMember.ToString());
		}
		#endregion ComposeH
		#endregion
	}
}
