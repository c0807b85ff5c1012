/*
 * Holds one filter output field during translation: its display name, its field text, and the
 * source line and position used in error reports. Values that are never set stay "" or 0.
 */
using XQScriptParser;
using BrideVo.Script;
using BrideVo.Common;

namespace XQScriptTranslator
{
	class OutputField
	{
        private string m_strName = "";
        public string Name
        {
            get { return m_strName; }
            set { m_strName = value; }
        }

        private string m_strField = "";
        public string Field
        {
            get { return m_strField; }
            set { m_strField = value; }
        }

		private int m_nLineNum = 0;
		public int LineNum
		{
			get { return m_nLineNum; }
			set { m_nLineNum = value; }
		}

		private int m_nLinePos = 0;
		public int LinePos
		{
			get { return m_nLinePos; }
			set { m_nLinePos = value; }
		}

        public OutputField(string strName, string strField, int nLineNum = 0, int nLinePos = 0)
        {
            Name = strName;
            Field = strField;
			// A zero argument leaves the default of 0, so a position is recorded only when a
			// caller passes one.
			if (nLineNum != 0)
			{
				LineNum = nLineNum;
			}
			if (nLinePos != 0)
			{
				LinePos = nLinePos;
			}
        }
	}
}
