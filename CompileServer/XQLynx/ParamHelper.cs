/*
 * Converts a script type name into the integer value of the matching ScriptType enum member.
 */
using System;
using BrideVo.Common;
using BrideVo.Script;

namespace XQLynx
{
    public class ParamHelper
    {
        public static int ConvertToScriptType(String strScriptType)
        {
            int nScriptType = 0;
            // Matching is case-insensitive through ToUpper, so "sensor" and "Sensor" both map to
            // ScriptType.Sensor. Any unrecognised name yields ScriptType.None, which
            // XQLynxParam.ToParam later rejects.
            switch (strScriptType.ToUpper())
            {
                case "INDICATOR":
                    nScriptType = (int)ScriptType.Indicator;
                    break;
                case "FUNCTION":
                    nScriptType = (int)ScriptType.Function;
                    break;
                case "SENSOR":
                    nScriptType = (int)ScriptType.Sensor;
                    break;
                case "FILTER":
                    nScriptType = (int)ScriptType.Filter;
                    break;
                default:
                    nScriptType = (int)ScriptType.None;
                    break;
            }
            return nScriptType;
        }
    }
}
