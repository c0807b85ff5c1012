// Stand-in for XSScriptLib, the vendor's script runtime library that g++ links every script DLL against
// (-lXSScriptLib): the out-of-line members declared in Inc/ScriptXS. They do nothing; nothing runs the scripts here.
#include "ScriptXS"

ScriptBase::ScriptBase(IScriptRuntimeCtx* ctx) : m_ctx(ctx) {}
ScriptBase::~ScriptBase() {}
void ScriptBase::ArgInit() {}
void ScriptBase::EvalInit() {}
SCRIPTEXCEPTION ScriptBase::EvalBar() { return SCRIPTEXCEPTION::OK; }
double ScriptBase::GetRetVal(int bb) { return 0; }
const char* ScriptBase::GetScriptName() { return ""; }
const char* ScriptBase::GetTAField() { return ""; }
const char* ScriptBase::GetSymbol() { return ""; }
void ScriptBase::Release() { delete this; }
IScriptRuntimeCtx* ScriptBase::GetCtx() { return m_ctx; }

double ScriptBase::SeqDate(int bb) { return 0; }
double ScriptBase::Time(int bb) { return 0; }

IVarPrimitive<double>* ScriptBase::GetInput_DBL(int nIndex, double vDefault) { return NULL; }
IVarPrimitive<bool>* ScriptBase::GetInput_BOOL(int nIndex, bool vDefault) { return NULL; }
IVarPrimitive<std::string>* ScriptBase::GetInput_STR(int nIndex, const std::string& vDefault) { return NULL; }
IVarPrimitive<double>* ScriptBase::GetArgument_DBL(int nIndex) { return NULL; }
IVarPrimitive<bool>* ScriptBase::GetArgument_BOOL(int nIndex) { return NULL; }
IVarPrimitive<std::string>* ScriptBase::GetArgument_STR(int nIndex) { return NULL; }
IVarArray<double>* ScriptBase::GetArrayArgument_DBL(int nIndex) { return NULL; }
IVarArray<bool>* ScriptBase::GetArrayArgument_BOOL(int nIndex) { return NULL; }
IVarArray<std::string>* ScriptBase::GetArrayArgument_STR(int nIndex) { return NULL; }

double ScriptBase::GetField_DBL(const char* szField, int bb, int nFreq, const std::string& sParam, int nParamType) { return 0; }
std::string ScriptBase::GetField_STR(const char* szField, int bb, int nFreq, const std::string& sParam, int nParamType) { return ""; }
bool ScriptBase::GetField_BOOL(const char* szField, int bb, int nFreq, const std::string& sParam, int nParamType) { return false; }
double ScriptBase::GetSymbolField_DBL(const std::string& sSymbol, const char* szField, int bb, int nFreq, const std::string& sParam, int nParamType) { return 0; }
std::string ScriptBase::GetSymbolField_STR(const std::string& sSymbol, const char* szField, int bb, int nFreq, const std::string& sParam, int nParamType) { return ""; }
bool ScriptBase::GetSymbolField_BOOL(const std::string& sSymbol, const char* szField, int bb, int nFreq, const std::string& sParam, int nParamType) { return false; }
bool ScriptBase::GetFieldOK(const char* szField, int bb, int nFreq) { return false; }
double ScriptBase::GetQuote_DBL(const char* szField) { return 0; }
std::string ScriptBase::GetQuote_STR(const char* szField) { return ""; }
bool ScriptBase::GetQuote_BOOL(const char* szField) { return false; }
bool ScriptBase::GetQuoteOK(const char* szField) { return false; }
double ScriptBase::GetBS_DBL(const std::string& sSymbol, int nBSType, const char* szBSName, const char* szField, int bb) { return 0; }
double ScriptBase::GetFieldDate_DBL(const std::string& sSymbol, const char* szField, int nDate, int nFreq, const std::string& sParam, int nParamType) { return 0; }
std::string ScriptBase::GetFieldDate_STR(const std::string& sSymbol, const char* szField, int nDate, int nFreq, const std::string& sParam, int nParamType) { return ""; }

PlotLine::PlotLine(ScriptBase* pScript) {}
void PlotLine::SetNumber(int nNumber) {}
void PlotLine::SetName(const std::string& sName) {}
void PlotLine::SetPoint(int nBar, double dDate, double dTime, double dOffset, double dValue) {}
void PlotLine::SetColor(int nBar, unsigned int nColor) {}
void PlotLine::SetAttr(const char* szName, int nValue) {}
void PlotLine::ErasePoint(int nBar) {}
double PlotLine::GetValue(int nBar) { return 0; }
void PlotLine::Release() { delete this; }
