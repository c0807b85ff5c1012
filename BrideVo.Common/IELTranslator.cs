/*
 * Pairs two contracts: an IELTree accepts an IELTranslator through Translate. The translator takes
 * statement strings for named header and C++ sections, hands out indexes through counters, and
 * keeps plot and output names keyed by int index. ComposeH and ComposeCPP return the composed text
 * as strings, with only the C++ form taking a flag.
 */
using System;
using BrideVo.Script;
using BrideVo.Common.FieldType;

namespace BrideVo.Common
{
    public interface IELTranslator
    {
        GlobalConfig        Config { get; }
        ScriptType          Type { get; }
        string              ClassName { get; }
        string              UniformResourceIdentifier { get; }

        void    Init(string sScriptName, string sRetType, string ScriptGuid, string sXS, string sHash);
        void    AddHMemberStatement(string sStatement);
        void    AddHMemberFunctionStatement(string sStatement);
        void    AddCPPMemberFunctionStatement(string sStatement);
        void    AddCPPConstructorStatement(string sStatement);
        void    AddCPPDestructorStatement(string sStatement);
        void    AddCPPArgInitStatement(string sStatement);
        void    AddCPPEvalInitStatement(string sStatement);
        void    AddCPPPreEvalBarStatement(string sStatement);
        void    AddCPPEvalBarStatement(string sStatement);
        void    AddCppEvalBarStatement_Catch(string sStatement);
        void    AddCPPEvalEndStatement(string sStatement);
        /// <summary>
        /// The two AddTAField overloads differ by a string sParam placed before nFreq, and
        /// strSymbolID defaults to null in both, so callers may omit it.
        /// </summary>
        void    AddTAField(int nXQField,int nFreq, string strSymbolID = null);
        void    AddTAField(int nXQField, string sParam, int nFreq, string strSymbolID = null);
        void    AddBSBroker(int nBSType, string strBSName,int nFieldID, string strSymbolID = null);
        void    AddSubcribeQuoteSymbol(int nXQField);
        /// <summary>
        /// This overload puts the symbol ID first, while the other form takes only the field
        /// number.
        /// </summary>
        void    AddSubcribeQuoteSymbol(string strSymbolID, int nXQField);

        /// <summary>
        /// Each counter getter takes a bIncrement flag and returns an int index for its own kind:
        /// function calls, expressions, plot data, prints or texts.
        /// </summary>
        int     GetCurrentFuncCallIndex(bool bIncrement);
        int     GetCurrentExpressionIndex(bool bIncrement);
        int     GetCurrentPlotDataIndex(bool bIncrement);
        int     GetCurrentPrintIndex(bool bIncrement);
        int     GetCurrentTextIndex(bool bIncrement);

        string  GetPlotName(int nIndex);
        void    SetPlotName(int nIndex, string strPlotName);
        /// <summary>
        /// Plot names come in two sets keyed by index, real and virtual, and
        /// TranslateToRealPlotName takes only the index.
        /// </summary>
        void    SetVirtualPlotName(int nIndex, string strPlotName);
        string  GetVirtualPlotName(int nIndex);
        void    TranslateToRealPlotName(int nIndex);

        /// <summary>
        /// Besides the name, SetOutputName carries a line number and line position as ints.
        /// </summary>
        void    SetOutputName(int nIndex, string strOutputName,int nLineNum,int nLinePos);
        void    SetOutputField(int nIndex, string strOutputField);

        int     GetOutputFieldIndex(int nIndex);

        /// <summary>
        /// Five independent read-write flags, each settable by callers.
        /// </summary>
        bool    IsGetExtSvcPlot { get; set; }
        bool    IsGetExtSvcField { get; set; }
        bool    IsGetExtSvcFilterField { get; set; }
        bool    IsGetExtSvcLoop { get; set; }
        bool    IsGetExtSvcRank { get; set; }

        string  ComposeCPP(bool bPreset);
        string  ComposeH();

        void    SetIsBackRefRetVal(bool bBackRefRetVal);
    }

    /// <summary>
    /// A tree exposes just one operation, receiving the translator to work on.
    /// </summary>
    public interface IELTree
    {
        void    Translate(IELTranslator translator);
    }
}
