/*
 * Carries one script error with the script's name, id, numeric type, and source line and position.
 * The message is taken from the wrapped inner exception. CompileExceptionGroup collects these
 * errors and reads their fields by list index.
 */
using System;
using BrideVo.Common;

namespace BrideVo.Script
{
    /// <summary>
    /// 一個腳本在解析、翻譯或編譯時發生的錯誤
    /// </summary>
    public class CompileException : Exception
    {
        public CompileException(string sScriptName, string sScriptID, int nScriptType, int nLineNumber, int nLinePos, Exception ex)
            : base(ex.Message, ex)
        {
            ScriptName = sScriptName;
            ScriptID = sScriptID;
            ScriptType = nScriptType;
            SrcLineNumber = nLineNumber;
            SrcPosition = nLinePos;
        }

        public string ScriptName { get; private set; }
        public string ScriptID { get; private set; }
        public int ScriptType { get; private set; }
        public int SrcLineNumber { get; private set; }
        public int SrcPosition { get; private set; }

        public string ExceptionMsg
        {
            get { return Message; }
        }
    }

    public class CompileExceptionGroup : ListTemp<CompileException>
    {
        /// <summary>
        /// Overload taking the raw fields: it builds the exception and passes it to the inherited
        /// virtual Add.
        /// </summary>
        public void Add(string sScriptName, string sScriptID, int nScriptType, int nLineNumber, int nLinePos, Exception ex)
        {
            Add(new CompileException(sScriptName, sScriptID, nScriptType, nLineNumber, nLinePos, ex));
        }

        public int GetLine(int index)
        {
            // Each getter indexes the list directly, so an index outside 0..Count-1 throws
            // ArgumentOutOfRangeException.
            return this[index].SrcLineNumber;
        }

        public int GetPos(int index)
        {
            return this[index].SrcPosition;
        }

        public string GetExceptionMsg(int index)
        {
            return this[index].ExceptionMsg;
        }

        public string GetScriptID(int index)
        {
            return this[index].ScriptID;
        }

        public int GetScriptType(int index)
        {
            return this[index].ScriptType;
        }
    }
}
