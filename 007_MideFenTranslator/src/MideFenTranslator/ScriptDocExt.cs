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
				case ELType.NumeriConstant:
					return "double";
				case ELType.BooleanConstant:
					return "bool";
				case ELType.StringConstant:
					return "std::string";
				default:
					return string.Empty;
			}
		}
	}
}
