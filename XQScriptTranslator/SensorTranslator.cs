/*
 * Specializes the base translator for sensor scripts. Init adds a NumericSimpleVar _RetVal member
 * and its setup, reset and per-bar statements. The plot, output and back-reference members raise
 * ELException E1030, naming the feature and the sensor script type. Quote-symbol subscriptions are
 * de-duplicated into a packed symbol list, and ComposeCPP and ComposeH fill the loaded code
 * templates with the collected sections. ComposeCPP also adds the BS service header member when
 * any broker was registered, so it must run before ComposeH for that member to appear in the
 * header.
 */
using BrideVo.Common;
using BrideVo.Script;
using XQScriptParser;

namespace XQScriptTranslator
{
	public class SensorTranslator : BaseTranslator
	{
		/// <summary>
		/// Keys already subscribed; it sits alongside m_builderCPPSymbol so each key is appended
		/// once, and it is created in Init.
		/// </summary>
		private System.Collections.Generic.List<string> m_listQuoteSymbol;

		public SensorTranslator(GlobalConfig config)
			: base(config)
		{
		}

		public override ScriptType Type { get { return ScriptType.Sensor; } }

		/// <summary>
		/// Base Init runs first because the statements below append to builders it creates; they
		/// use the same indents as the matching Add methods.
		/// </summary>
		public override void Init(string sScriptName, string sRetType, string sGUID, string sXS, string sHash)
		{
			base.Init(sScriptName, sRetType, sGUID, sXS, sHash);
			m_bGetExtSvcPlot = false;

			// The constructor binds _RetVal to this script and eval init resets it. Each bar then
			// runs Init(0) and Restore() before its body, and the eval-bar section opens with
			// _RetVal[0] = 0, ahead of statements added during the tree walk.
			m_builderHMember.Append("\t\t\t").Append("NumericSimpleVar _RetVal;").Append("\r\n");

			m_builderCPPConstructor.Append("\t").Append("_RetVal.SetScriptBase(this);").Append("\r\n");
			m_builderCPPEvalInit.Append("\t").Append("_RetVal.Reset();").Append("\r\n");
			m_builderCPPPreEvalBar.Append("\t\t").Append("_RetVal.Init(0);").Append("\r\n");
			m_builderCPPPreEvalBar.Append("\t\t").Append("_RetVal.Restore();").Append("\r\n");
			m_builderCPPEvalBar.Append("\t\t").Append("_RetVal[0] = 0;").Append("\r\n");
			m_listQuoteSymbol = new System.Collections.Generic.List<string>();
		}

		/// <summary>
		/// Every plot-related member throws the same ELException, with feature "plot", the sensor
		/// type string and position 0, 0.
		/// </summary>
		public override int GetCurrentPlotDataIndex(bool bIncrement)
		{
			throw new ELException("E1030", 0, 0,
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
		}

		public override string GetPlotName(int nIndex)
		{
			throw new ELException("E1030", 0, 0,
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
		}

		public override void SetPlotName(int nIndex, string strPlotName)
		{
			throw new ELException("E1030", 0, 0,
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
		}

		public override void SetVirtualPlotName(int nIndex, string strPlotName)
		{
			throw new ELException("E1030", 0, 0,
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
		}

		public override string GetVirtualPlotName(int nIndex)
		{
			throw new ELException("E1030", 0, 0,
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
		}

		public override void TranslateToRealPlotName(int nIndex)
		{
			throw new ELException("E1030", 0, 0,
				"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
		}

		/// <summary>
		/// The output members use their own feature labels in the error; GetOutputFieldIndex reuses
		/// the SetOutputName label.
		/// </summary>
		public override void SetOutputName(int nIndex, string strOutputName, int nLineNum, int nLinePos)
		{
			throw new ELException("E1030", 0, 0,
				"SetOutputName", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
		}

		public override void SetOutputField(int nIndex, string strOutputField)
		{
			throw new ELException("E1030", 0, 0,
				"OutputField", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
		}

		public override int GetOutputFieldIndex(int nIndex)
		{
			throw new ELException("E1030", 0, 0,
				"SetOutputName", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
		}

		public override bool IsGetExtSvcPlot
		{
			get
			{
				throw new ELException("E1030", 0, 0,
					"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
			}
			set
			{
				throw new ELException("E1030", 0, 0,
					"plot", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
			}
		}

		public override void SetIsBackRefRetVal(bool bBackRefRetVal)
		{
			throw new ELException("E1030", 0, 0,
				"BackRef RetVal", ScriptTypeStr.GetScriptTypeStr(ScriptType.Sensor));
		}

		/// <summary>
		/// The key is the field number plus a semicolon, e.g. field 12 gives "12;"; the symbol
		/// overload gives "S,12;" for symbol S.
		/// </summary>
		public override void AddSubcribeQuoteSymbol(int nXQField)
		{
			string strKey = string.Format("{0};", nXQField);
			if (!m_listQuoteSymbol.Contains(strKey))
			{
				m_listQuoteSymbol.Add(strKey);
				m_builderCPPSymbol.Append(strKey);
			}
		}

		public override void AddSubcribeQuoteSymbol(string strSymbolID, int nXQField)
		{
			string strKey = string.Format("{0},{1};", strSymbolID, nXQField);
			if (!m_listQuoteSymbol.Contains(strKey))
			{
				m_listQuoteSymbol.Add(strKey);
				m_builderCPPSymbol.Append(strKey);
			}
		}

		/// <summary>
		/// Returns empty when the template has no C++ text. The three packed lists lose their
		/// trailing semicolons and are quoted as C++ string literals, e.g. 12,1;3,1; becomes
		/// "12,1;3,1", and an empty list becomes "".
		/// </summary>
		public override string ComposeCPP(bool bPreset)
		{
			if (string.IsNullOrEmpty(m_Template.CodeCPP))
				return "";

			// Fixed return statements passed into the template: the sensor returns its _RetVal
			// entry indexed by bb, and the string-return slot always returns an empty string.
			string strRetVal = "return _RetVal[bb];";
			string strFieldRetVal = "return \"\";";
			string strTAField = "\"" + m_builderCPPTAField.ToString().TrimEnd(';') + "\"";
			string strBSField = "\"" + m_builderCPPBSBroker.ToString().TrimEnd(';') + "\"";
			string strSymbol = "\"" + m_builderCPPSymbol.ToString().TrimEnd(';') + "\"";

			// Preset builds include a header named from the class name and identifier, e.g.
			// Cab12_X.h for identifier X; other builds include X.h.
			string strHeaderFile =
			bPreset
				? string.Format("#include \"{0}_{1}.h\"", ClassName, UniformResourceIdentifier)
				: string.Format("#include \"{0}.h\"", UniformResourceIdentifier);

			// The BS service pointer is declared and fetched only when brokers were registered.
			// The constructor throws if the service is missing, then subscribes the packed broker
			// list, after any constructor statements from the tree walk.
			if (m_listBSBroker.Count > 0)
			{
				AddHMemberStatement("IScriptRuntimeExtSvcBS* m_extSvcBS;");
				AddCPPConstructorStatement("m_extSvcBS = (IScriptRuntimeExtSvcBS*)GetCtx()->GetExtService(EXTSVCTYPE::$BS);");
				AddCPPConstructorStatement("if(NULL == m_extSvcBS)");
				AddCPPConstructorStatement("\tthrow std::exception(); // m_extSvcBS is null");
				AddCPPConstructorStatement(string.Format("m_extSvcBS->SubscribeBS({0});", strBSField));
			}

			// Argument order must match the template's numbered placeholders: 0 include, 1 type
			// label, 2 class, 3 base class, 4 to 9 constructor through eval bar, 10 and 11 the
			// return statements, 12 TA fields, 13 symbols, 14 member functions, 15 catch block.
			return string.Format(m_Template.CodeCPP, strHeaderFile, "Sensor", ClassName, "ScriptBase",
				m_builderCPPConstructor.ToString(), m_builderCPPDestructor.ToString(), m_builderCPPArgInit.ToString(),
				m_builderCPPEvalInit.ToString(), m_builderCPPPreEvalBar.ToString(), m_builderCPPEvalBar.ToString(),
				strRetVal, strFieldRetVal, strTAField, strSymbol, m_builderCPPMemberFunc.ToString(), m_builderCPPEvalBar_Catch.ToString());
		}

		public override string ComposeH()
		{
			if (string.IsNullOrEmpty(m_Template.CodeCPP))
				return "";

			// For example, class Cab12 gives the guard __CAB12_H__; the header sections are placed
			// with the same type label and base class as the .cpp.
			string strIncludeGuard = "__" + ClassName.ToUpper() + "_H__";
			return string.Format(m_Template.CodeH, strIncludeGuard, "Sensor", ClassName, "ScriptBase", m_builderHMember.ToString());
		}
	}
}
