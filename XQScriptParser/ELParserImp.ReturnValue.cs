/*
 * Resolves references to a script's return value: its own name or "RetVal" maps to the current
 * scope's RetVal variable.
 */
using System;
using BrideVo.Script;
using XQScriptParser.Var;

namespace XQScriptParser
{
    public partial class ELParserImp
    {
        /// <summary>
        /// 腳本以自己的名稱（或 RetVal）引用回傳值時，傳回回傳值變數；其他情形傳回 null
        /// </summary>
        IVarBase HandleReturnValue(string strName, ScriptDoc script, ELTreeImp scriptTree)
        {
            // For a script named "MyAvg", both "myavg" and "retval" resolve to the RetVal
            // variable; any other name gives null, meaning it is not a return-value reference.
            if (!strName.Equals(script.Name, StringComparison.OrdinalIgnoreCase) && !strName.Equals("RetVal", StringComparison.OrdinalIgnoreCase))
                return null;
            return GetCurrentVarMap(scriptTree).GetVar("RetVal");
        }
    }
}
