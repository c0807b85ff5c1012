/*
 * Maps a script's return type to a C++ type name (double, bool, std::string), with an empty string
 * for a null script or any other type.
 */
using BrideVo.Common;
using BrideVo.Script;

namespace XQScriptTranslator
{
	static class ScriptDocExt
	{
		public static string GetRetTypeString(this ScriptDoc script)
		{
			if (script == null)
			{
				return string.Empty;
			}

			switch (script.RetType)
			{
				case ELType.Numeric:
					return "double";
				case ELType.TrueFalse:
					return "bool";
				case ELType.String:
					return "std::string";
				default:
					return string.Empty;
			}
		}
	}
}
