/*
 * Maps a language code, ignoring case, to a charset name. Null, empty or unrecognised codes yield
 * utf-8.
 */
using System;
using BrideVo.Common;

namespace BrideVo.Common
{
	//语言环境中的参数辅助功能类
	public class CultureSpecialization
	{
		public static String GetCharSet(String sLang)
		{
			if (String.IsNullOrEmpty(sLang)) return "utf-8";

			switch (sLang.ToLower())
			{
				case "tw":
					return "big5";
				case "cn":
					return "gb2312";
				default:
					return "utf-8";
			}
		}//END
	}//END
}
