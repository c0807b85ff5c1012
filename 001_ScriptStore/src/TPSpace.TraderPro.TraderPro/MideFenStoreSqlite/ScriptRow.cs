using System;
using System.Collections.Generic;
using BrideVo.Common;
using BrideVo.Data;

//----- XS 腳本資料 -----//
namespace XQScriptStore
{
    /// <summary>
    /// SQLite row for a script
    /// </summary>
    class ScriptRow
    {
        public string ID { get; set; }

        public string Name { get; set; }

        public string Folder { get; set; }

        public string StatusMask { get; set; }

        public int CompileStatus { get; set; }

        public string CompileMsg { get; set; }

        public DateTime CreateTime { get; set; }

        public DateTime UpdateTime { get; set; }

        public DateTime LastCompileTime { get; set; }

        public DateTime LastCompileOKTime { get; set; }

        public string XS { get; set; }

        public int ExecType { get; set; }

        public int RetType { get; set; }

        public string Description { get; set; }

        public string CPPCode { get; set; }

        public string HCode { get; set; }

        public string ParamList { get; set; }

        public string PresetFunctionList { get; set; }

        public string UserFunctionList { get; set; }

        public string PlotList { get; set; }

        public string Extra { get; set; }

        public string Identify { get; set; }

        public string DueDate { get; set; }

        public ScriptRow()
        {
            CreateTime = DbHelper.SQLite.Now;
            UpdateTime = CreateTime;
            LastCompileOKTime = DbHelper.SQLite.DateTimeDefault;
            LastCompileTime = DbHelper.SQLite.DateTimeDefault;
        }
    }

    /// <summary>
    /// List of ScriptRow
    /// </summary>
    class ScriptTable : ListTemp<ScriptRow>
    {
        public ScriptTable() : base() { }
        public ScriptTable(IEnumerable<ScriptRow> list) : base(list) { }
    }
}
