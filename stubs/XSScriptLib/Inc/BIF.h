// Stand-in for the script runtime's built-in functions (BIF::Name): one for each BIF of 003's Config/BIF.xml,
// under the name SEFunction emits (RGB, GetRValue, GetGValue, GetBValue as _RGB, ...), and each one 003's nodes
// emit themselves. They take any arguments ([this, ][count, ]args...) and return the BIF's rettype.
#ifndef __XS_BIF_H__
#define __XS_BIF_H__

namespace BIF
{
#define XS_BIF(R, N) template<class... A> inline R N(A&&...) { return R(); }
XS_BIF(double, AbsValue) XS_BIF(double, Array_Sum) XS_BIF(double, Average) XS_BIF(double, CurrentBar)
XS_BIF(double, CurrentDate) XS_BIF(double, CurrentTime) XS_BIF(double, GetBarOffset) XS_BIF(double, GetInfo)
XS_BIF(double, GetSymbolInfo_Double) XS_BIF(double, Highest) XS_BIF(double, IFF) XS_BIF(double, IntPortion)
XS_BIF(double, Log) XS_BIF(double, Lowest) XS_BIF(double, MaxList) XS_BIF(double, MinList) XS_BIF(double, Mod)
XS_BIF(double, Power) XS_BIF(double, Round) XS_BIF(double, SquareRoot) XS_BIF(double, StrLen) XS_BIF(double, StrToNum)
XS_BIF(double, Summation) XS_BIF(double, XAverage) XS_BIF(double, _GetBValue) XS_BIF(double, _GetGValue)
XS_BIF(double, _GetRValue) XS_BIF(double, _RGB)
XS_BIF(bool, CrossOver) XS_BIF(bool, CrossUnder) XS_BIF(bool, GetSymbolInfo_Bool)
XS_BIF(std::string, GetSymbolInfo_String) XS_BIF(std::string, NumToStr) XS_BIF(std::string, Text)
XS_BIF(void, Alert) XS_BIF(void, OnOutputField) XS_BIF(void, OnOutputFieldPrecise) XS_BIF(void, Print)
XS_BIF(void, SetAlign) XS_BIF(void, SetBackBar) XS_BIF(void, SetBarBack) XS_BIF(void, SetBarMode)
XS_BIF(void, SetFirstBarDate) XS_BIF(void, SetInputName) XS_BIF(void, SetRetMsg) XS_BIF(void, SetRetSound)
XS_BIF(void, SetTBMode) XS_BIF(void, SetTotalBar) XS_BIF(void, SetValueFunction)
#undef XS_BIF
}

#endif
