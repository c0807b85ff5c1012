/*
 * Maps ScriptType values to text: short prefixes for DLL file names and plain names for messages.
 * Also adds an Is test that compares a type against several candidates, and a typed list of script
 * types.
 */
using System.Collections.Generic;
using System.Linq;
using BrideVo.Common;

namespace BrideVo.Script
{
    /// <summary>
    /// 腳本類型的文字
    /// </summary>
    public static class ScriptTypeStr
    {
        /// <summary>
        /// 檔名用的縮寫
        /// </summary>
        public static string GetScriptTypeAbbr(ScriptType type)
        {
            switch (type)
            {
                // These prefixes form the start of ScriptDoc.DLLName, so changing one changes the
                // file name every script of that type expects.
                case ScriptType.Function: return "FNC";
                case ScriptType.Indicator: return "IND";
                case ScriptType.Sensor: return "SEN";
                case ScriptType.Filter: return "FLT";
                // Any other type falls back to its enum name, so the result is never empty.
                default: return type.ToString();
            }
        }

        /// <summary>
        /// 訊息中顯示的名稱
        /// </summary>
        public static string GetScriptTypeStr(ScriptType type)
        {
            return type.ToString();
        }
    }

    public static class ScriptTypeExtension
    {
        public static bool Is(this ScriptType type, params ScriptType[] types)
        {
            // True if type equals any of the candidates; with no candidates it is false.
            return types.Any(t => t.Equals(type));
        }
    }

    public class ScriptTypeCollection : ListTemp<ScriptType>
    {
        public ScriptTypeCollection()
        {
        }

        public ScriptTypeCollection(IEnumerable<ScriptType> types)
            : base(types)
        {
        }
    }
}
