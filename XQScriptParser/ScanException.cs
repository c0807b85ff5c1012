/*
 * Carries the script's name, ID and type together with the line, position and message of a scan
 * error; the message also goes to the base Exception, so Message returns it.
 */
using System;

namespace XQScriptParser
{
    public class ScanException : Exception
    {
        public string ScriptName { get; set; }
        public string ScriptID { get; set; }
        public int ScriptType { get; set; }
        public int SrcLineNumber { get; set; }
        public int SrcPosition { get; set; }
        public string ErrorMsg { get; set; }

        public ScanException(string strScriptName, string strScriptID, int nScriptType, int nLineNumber, int nLinePos, string strErrorMsg)
            : base(strErrorMsg)
        {
            ScriptName = strScriptName;
            ScriptID = strScriptID;
            ScriptType = nScriptType;
            SrcLineNumber = nLineNumber;
            SrcPosition = nLinePos;
            ErrorMsg = strErrorMsg;
        }
    }
}
