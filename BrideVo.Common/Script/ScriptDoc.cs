/*
 * Holds everything about one script: its source, identity, metadata, compile state and parse
 * results, plus its dependency links in both directions (UsedFunctions and RefByFunctions).
 * Parsing fills ParamList, PlotList, Extra, the two function lists and the two flags, and Clear
 * resets exactly those before a reparse. IsDirty combines this script's own timestamps with a
 * recursive check over every script it uses, so a change deep in a call chain marks all callers
 * above it dirty. Equality and hashing use only type, ID and UserID, ignoring case, so two
 * instances loaded separately count as the same script in collections and lookups.
 */
using System;
using System.Linq;
using BrideVo.Common;
using BrideVo.Script.Property.Arg;
using BrideVo.Script.Property.Extra;
using BrideVo.Script.Property.Plot;
using BrideVo.Util;

namespace BrideVo.Script
{
    /// <summary>
    /// 一個腳本（函數、指標、警示、選股）的全部資料
    /// </summary>
    public class ScriptDoc : IEquatable<ScriptDoc>
    {
        /// <summary>
        /// 腳本原始碼（以 ref 傳給清理程式，故為欄位）
        /// </summary>
        public string XS;

        public string ID { get; set; }
        public string Name { get; set; }
        public string AppID { get; set; }
        public string UserID { get; set; }
        public int Scripttype { get; set; }
        /// <summary>
        /// The sub-object collections below all start non-null, so Clear and callers can use them
        /// without null checks.
        /// </summary>
        public FolderDoc Folder { get; set; } = new FolderDoc();
        public string StatusMask { get; set; }
        public CompileStatus CompileStatus { get; set; }
        public string CompileMsg { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
        public DateTime LastCompileTime { get; set; }
        public DateTime LastCompileOKTime { get; set; }
        public ELExecType ExecType { get; set; }
        public ELType RetType { get; set; }
        public string Description { get; set; }
        public string CPPCode { get; set; }
        public string HCode { get; set; }
        public string Identify { get; set; }
        public string DueDate { get; set; }
        public Arg ParamList { get; set; } = new Arg();
        public Plots PlotList { get; set; } = new Plots();
        public Extra Extra { get; set; } = new Extra();
        public PresetFunctionCollection PresetFunctionList { get; set; } = new PresetFunctionCollection();
        public UserFuncCollection UserFunctionList { get; set; } = new UserFuncCollection();
        public bool IsSerial { get; set; }
        public bool IsBackRefRetVal { get; set; }

        /// <summary>
        /// 此腳本呼叫的使用者函數
        /// </summary>
        public ScriptDocCollection UsedFunctions { get; set; } = new ScriptDocCollection();

        /// <summary>
        /// 呼叫此腳本的腳本
        /// </summary>
        public ScriptDocCollection RefByFunctions { get; } = new ScriptDocCollection();

        public string ScriptTypeString
        {
            // Scripttype is stored as an int; casting a number with no named ScriptType member
            // still works, and ToString then gives the number as text.
            get { return ((ScriptType)Scripttype).ToString(); }
        }

        /// <summary>
        /// C++ 類別名稱
        /// </summary>
        public string ClassName
        {
            // An ID of "123" gives the class name "C123".
            get { return "C" + ID; }
        }

        /// <summary>
        /// 腳本 DLL 的檔名（函數以名稱，其他以 ID）
        /// </summary>
        public string DLLName
        {
            get
            {
                var type = (ScriptType)Scripttype;
                // A Function named "MyAvg" gives "FNC_MyAvg.dll"; an Indicator with ID "A1" gives
                // "IND_A1.dll". Types without an abbreviation use their enum name as the prefix.
                return string.Format("{0}_{1}.dll", ScriptTypeStr.GetScriptTypeAbbr(type), type.Is(ScriptType.Function) ? Name : ID);
            }
        }

        /// <summary>
        /// 重新解析前清除由解析產生的資料
        /// </summary>
        public void Clear()
        {
            // Only parse output is reset; XS, identity, timestamps, compile status and the
            // UsedFunctions/RefByFunctions links keep their values.
            ParamList.Clear();
            PlotList.Clear();
            Extra.Clear();
            PresetFunctionList.Clear();
            UserFunctionList.Clear();
            IsSerial = false;
            IsBackRefRetVal = false;
        }

        /// <summary>
        /// 最後一次編譯成功後有更新，或依賴的腳本需要重編
        /// </summary>
        public bool IsDirty()
        {
            // Short-circuits: if this script changed after its last good compile, dependencies are
            // not checked; otherwise each used function is checked recursively through its own
            // UsedFunctions.
            return UpdateTime > LastCompileOKTime || UsedFunctions.Any(f => f.IsDirty());
        }

        public bool Equals(ScriptDoc other)
        {
            if (other == null) return false;
            // Name is not part of identity, so renaming a script does not change equality; ID "ab"
            // equals "AB".
            return Scripttype == other.Scripttype
                && string.Equals(ID, other.ID, StringComparison.OrdinalIgnoreCase)
                && string.Equals(UserID, other.UserID, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ScriptDoc);
        }

        public override int GetHashCode()
        {
            // Upper-casing matches the case-insensitive Equals, so equal documents hash alike; a
            // null ID or UserID adds 0 to the hash.
            return Utils.GenerateHashCode(Scripttype, ID?.ToUpperInvariant(), UserID?.ToUpperInvariant());
        }

        public override string ToString()
        {
            // Gives "Name(ID)", for example "MyAvg(123)", for log and message text.
            return string.Format("{0}({1})", Name, ID);
        }
    }
}
