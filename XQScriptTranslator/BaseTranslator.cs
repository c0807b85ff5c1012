/*
 * Builds the pieces of one generated C++ class for a translated script. After Init, callers
 * walking the tree append statements to separate StringBuilder sections: constructor, destructor,
 * argument init, per-bar evaluation, catch block, member functions and header members. They also
 * register field and broker subscriptions, which are de-duplicated, and take numbered indexes from
 * running counters. Derived translators add statements for their script type in their own Init and
 * fill a code template from these sections in ComposeCPP and ComposeH. Init must run before any
 * Add call because it creates every builder and list, and calling it again discards earlier
 * output.
 */
using BrideVo.Common;
using BrideVo.Script;
using System;
using System.Collections.Generic;
using System.Text;

namespace XQScriptTranslator
{
	public class BaseTranslator : IELTranslator
    {
        /// <summary>
        /// Created fresh in Init; derived classes format its CodeCPP and CodeH strings with the
        /// collected sections.
        /// </summary>
        protected CodeTemplate m_Template;
        /// <summary>
        /// Read by ClassName, so the generated C++ class is named C followed by this value.
        /// </summary>
        protected string m_sScriptGuid;
        protected string m_sScriptName;
        protected string m_sRetType;
        /// <summary>
        /// Counters handed out by the GetCurrent...Index methods; Init sets the function,
        /// expression and print counters to 1.
        /// </summary>
        protected int m_nCurrFuncIdx;
        protected int m_nCurrExprIdx;
        protected int m_nCurrPrintIdx;
        protected int m_nCurrTextIdx;

        /// <summary>
        /// Hold every entry already appended to m_builderCPPTAField and m_builderCPPBSBroker, so
        /// each entry string is appended at most once.
        /// </summary>
        protected List<string> m_listTAField;
        protected List<string> m_listBSBroker;
        protected string m_sXS;

        /// <summary>
        /// One buffer per section of the generated C++ source. Each Add method gives its section a
        /// fixed indent (one tab, two tabs, or three for header members) and ends every line with
        /// CRLF.
        /// </summary>
        protected StringBuilder m_builderCPPConstructor;
        protected StringBuilder m_builderCPPDestructor;
        protected StringBuilder m_builderCPPArgInit;
        protected StringBuilder m_builderCPPEvalInit;
        protected StringBuilder m_builderCPPPreEvalBar;
        protected StringBuilder m_builderCPPEvalBar;
        protected StringBuilder m_builderCPPEvalBar_Catch;
        protected StringBuilder m_builderCPPEvalEnd;
        /// <summary>
        /// These two buffers get no indent or line breaks: entries are packed back to back as
        /// semicolon-terminated records, e.g. AddTAField(5, 1) appends "5,1;".
        /// </summary>
        protected StringBuilder m_builderCPPTAField;
        protected StringBuilder m_builderCPPBSBroker;
        protected StringBuilder m_builderCPPSymbol;
        protected StringBuilder m_builderCPPMemberFunc;
        protected StringBuilder m_builderHMember;

        /// <summary>
        /// Backing fields for the IsGetExtSvc* properties; the base IsGetExtSvcPlot property does
        /// not use m_bGetExtSvcPlot and throws until overridden.
        /// </summary>
        protected bool m_bGetExtSvcField = false;
        protected bool m_bGetExtSvcFilterField = false;
        protected bool m_bGetExtSvcPlot = false;
        protected bool m_bGetExtSvcLoop = false;
        protected bool m_bGetExtSvcRank = false;

		protected GlobalConfig m_config;

		/// <summary>
		/// Protected, so only derived translators are constructed; the config is exposed unchanged
		/// through Config.
		/// </summary>
		protected BaseTranslator(GlobalConfig config)
		{
			m_config = config;
		}

		public virtual GlobalConfig Config { get { return m_config; } }
		public virtual ScriptType Type { get { throw new Exception("Derived class should implement."); } }
		/// <summary>
		/// For example, a GUID value ab12 yields Cab12; SensorTranslator uses this name for the
		/// class, the header include guard and the preset include file.
		/// </summary>
		public virtual string ClassName { get { return "C" + m_sScriptGuid; } }
		/// <summary>
		/// Set from the sHash argument of Init and used by derived classes to build #include file
		/// names.
		/// </summary>
		public virtual string UniformResourceIdentifier { get; protected set; }

		#region Public Functions
		/// <summary>
		/// Overrides call this first and then append their own opening statements, which needs the
		/// builders created here to already exist.
		/// </summary>
		public virtual void Init(string sScriptName, string sRetType, string sGUID, string sXS, string sHash)
		{
            m_Template = new CodeTemplate();
            m_Template.Init();
            m_sScriptGuid = sGUID;
            m_sScriptName = sScriptName;
            UniformResourceIdentifier = sHash;
            m_sRetType = sRetType;
            m_sXS = sXS;
            
            m_builderCPPConstructor = new StringBuilder();
            m_builderCPPDestructor = new StringBuilder();
            m_builderCPPArgInit = new StringBuilder();
            m_builderCPPEvalInit = new StringBuilder();
            m_builderCPPPreEvalBar = new StringBuilder();
            m_builderCPPEvalBar = new StringBuilder();
            m_builderCPPEvalBar_Catch = new StringBuilder();
            m_builderCPPEvalEnd = new StringBuilder();
            m_builderCPPTAField = new StringBuilder();
            m_builderCPPBSBroker = new StringBuilder();
            m_builderCPPSymbol = new StringBuilder();
            m_builderCPPMemberFunc = new StringBuilder();
            m_builderHMember = new StringBuilder();
            m_listTAField = new List<string>();
            m_listBSBroker = new List<string>();
            m_nCurrExprIdx = 1;
            m_nCurrFuncIdx = 1;
            m_nCurrPrintIdx = 1;
            m_bGetExtSvcField = false;
            m_bGetExtSvcFilterField = false;
        }

        /// <summary>
        /// Both header adders write into the same buffer with the same three-tab indent, so data
        /// members and function declarations come out interleaved in call order.
        /// </summary>
        public void AddHMemberStatement(string sStatement)
        {
            m_builderHMember.Append("\t\t\t").Append(sStatement).Append("\r\n");
        }

        public void AddHMemberFunctionStatement(string sStatement)
        {
            m_builderHMember.Append("\t\t\t").Append(sStatement).Append("\r\n");
        }

        /// <summary>
        /// Member function text is appended without indent, one line per call.
        /// </summary>
        public void AddCPPMemberFunctionStatement(string sStatement)
        {
            m_builderCPPMemberFunc.Append(sStatement).Append("\r\n");
        }

        public void AddCPPConstructorStatement(string sStatement)
        {
            m_builderCPPConstructor.Append('\t').Append(sStatement).Append("\r\n");
        }

        public void AddCPPDestructorStatement(string sStatement)
        {
            m_builderCPPDestructor.Append('\t').Append(sStatement).Append("\r\n");
        }

        public void AddCPPArgInitStatement(string sStatement)
        {
            m_builderCPPArgInit.Append('\t').Append(sStatement).Append("\r\n");
        }

        public void AddCPPEvalInitStatement(string sStatement)
        {
            m_builderCPPEvalInit.Append('\t').Append(sStatement).Append("\r\n");
        }

        /// <summary>
        /// The pre-eval and eval bar sections are indented two tabs, one deeper than the
        /// constructor, init and end sections.
        /// </summary>
        public void AddCPPPreEvalBarStatement(String sStatement)
        {
            m_builderCPPPreEvalBar.Append("\t\t").Append(sStatement).Append("\r\n");
        }

        public void AddCPPEvalBarStatement(String sStatement)
        {
            m_builderCPPEvalBar.Append("\t\t").Append(sStatement).Append("\r\n");
        }

        public void AddCPPEvalEndStatement(string sStatement)
        {
            m_builderCPPEvalEnd.Append('\t').Append(sStatement).Append("\r\n");
        }

        /// <summary>
        /// The catch section uses the same two-tab indent as the eval bar section.
        /// </summary>
        public void AddCppEvalBarStatement_Catch(string sStatement)
        {
            m_builderCPPEvalBar_Catch.Append("\t\t").Append(sStatement).Append("\r\n");
        }

        /// <summary>
        /// Builds a key such as "12,1;" for field 12 at frequency 1, and appends it only when that
        /// exact key is not yet in the list, so repeated requests collapse to one entry.
        /// </summary>
        public void AddTAField(int nXQField, int nFreq)
        {
            var strNew = String.Format("{0},{1};", nXQField, nFreq);
            if (!m_listTAField.Contains(strNew))
            {
                m_listTAField.Add(strNew);
                m_builderCPPTAField.Append(strNew);
            }
        }

        /// <summary>
        /// With a symbol ID the key gets that ID as a prefix, e.g. symbol S, field 12, frequency 1
        /// gives "S,12,1;", so the same field on different symbols stays distinct.
        /// </summary>
        public void AddTAField(int nXQField, int nFreq, String strSymbolID=null)
        {
            String strNew = String.Format("{0},{1};", nXQField, nFreq);
            if (strSymbolID != null)
                strNew = strSymbolID + "," + strNew;
            if (!m_listTAField.Contains(strNew))
            {
                m_listTAField.Add(strNew);
                m_builderCPPTAField.Append(strNew);
            }
        }

        /// <summary>
        /// Field and parameter are joined with a caret, e.g. field 12, parameter 20, frequency 1
        /// gives "12^20,1;", with the same optional symbol prefix and duplicate check.
        /// </summary>
        public void AddTAField(int nXQField, string sParam, int nFreq, String strSymbolID=null)
        {
            String strNew = String.Format("{0}^{1},{2};", nXQField, sParam, nFreq);
            if (strSymbolID != null)
                strNew = strSymbolID + "," + strNew;
            if (!m_listTAField.Contains(strNew))
            {
                m_listTAField.Add(strNew);
                m_builderCPPTAField.Append(strNew);
            }
        }

        /// <summary>
        /// Broker keys hold type, name and field ID, e.g. 2, "X", 7 gives "2,X,7;", optionally
        /// prefixed by the symbol ID; a repeated key is skipped as with TA fields.
        /// </summary>
        public void AddBSBroker(int nBSType, String strName, int nFieldID, String strSymbolID = null)
        {
            String strNew = String.Format("{0},{1},{2};", nBSType, strName, nFieldID);
            if (strSymbolID != null)
                strNew = strSymbolID + "," + strNew;
            if (!m_listBSBroker.Contains(strNew))
            {
                m_listBSBroker.Add(strNew);
                m_builderCPPBSBroker.Append(strNew);
            }
        }

        public virtual void AddSubcribeQuoteSymbol(int nXQField)
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual void AddSubcribeQuoteSymbol(string strSymbolID, int nXQField)
        {
            throw new Exception("Derived class should implement.");
        }

        /// <summary>
        /// With bIncrement set, the post-increment returns the current value and then advances it.
        /// After Init, calls with false, true, false return 1, 1, 2.
        /// </summary>
        public int GetCurrentFuncCallIndex(Boolean bIncrement)
        {
            if (!bIncrement)
                return m_nCurrFuncIdx;
            else
                return m_nCurrFuncIdx++;
        }

        public int GetCurrentExpressionIndex(Boolean bIncrement)
        {
            if (!bIncrement)
                return m_nCurrExprIdx;
            else
                return m_nCurrExprIdx++;
        }

        public virtual int GetCurrentPlotDataIndex(Boolean bIncrement)
        {
            throw new Exception("Derived class should implement.");
        }

        public int GetCurrentPrintIndex(Boolean bIncrement)
        {
            if (!bIncrement)
                return m_nCurrPrintIdx;
            else
                return m_nCurrPrintIdx++;
        }

        /// <summary>
        /// Uses the same get-then-advance pattern; Init does not assign this counter, so on a new
        /// instance it starts from the field default of 0.
        /// </summary>
        public int GetCurrentTextIndex(Boolean bIncrement)
        {
            if (!bIncrement)
                return m_nCurrTextIdx;
            else
                return m_nCurrTextIdx++;
        }

        /// <summary>
        /// The plot naming and output members have no shared behaviour and throw until a derived
        /// translator overrides them.
        /// </summary>
        public virtual String GetPlotName(int nIndex)
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual void SetPlotName(int nIndex, String strPlotName)
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual void SetVirtualPlotName(int nIndex, String strPlotName)
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual String GetVirtualPlotName(int nIndex)
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual void TranslateToRealPlotName(int nIndex)
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual void SetOutputName(int nIndex, String strOutputName, int nLineNum, int nLinePos)
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual void SetOutputField(int nIndex, string strOutputField)
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual int GetOutputFieldIndex(int nIndex)
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual Boolean IsGetExtSvcPlot
        {
            get { throw new Exception("Derived class should implement."); }
            set { throw new Exception("Derived class should implement."); }
        }

        public virtual Boolean IsGetExtSvcField
        {
            get { return m_bGetExtSvcField; }
            set { m_bGetExtSvcField = value; }
        }

        public virtual Boolean IsGetExtSvcFilterField
        {
            get { return m_bGetExtSvcFilterField; }
            set { m_bGetExtSvcFilterField = value; }
        }

        public virtual Boolean IsGetExtSvcLoop
        {
            get { return m_bGetExtSvcLoop; }
            set { m_bGetExtSvcLoop = value; }
        }

        public virtual Boolean IsGetExtSvcRank
        {
            get { return m_bGetExtSvcRank; }
            set { m_bGetExtSvcRank = value; }
        }

        /// <summary>
        /// Final .cpp and .h assembly depends on the script type; in overrides such as
        /// SensorTranslator, bPreset selects the preset include file naming.
        /// </summary>
        public virtual String ComposeCPP(bool bPreset)
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual String ComposeH()
        {
            throw new Exception("Derived class should implement.");
        }

        public virtual void SetIsBackRefRetVal(bool bBackRefRetVal)
        {
            throw new Exception("Derived class should implement.");
        }
        #endregion Public Functions
    }
}
