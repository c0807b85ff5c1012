/*
 * Defines the row classes that SQLiteHelper reads and writes for the Version, Folder and script
 * tables, plus the column-name constants the helpers use to build filters. Each COLUMN__ constant
 * holds the name of its matching property, so the two must stay in step.
 */
using BrideVo.Common;
using BrideVo.Data;
using BrideVo.Script;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace XQScriptStore
{
    [Serializable]
    [System.ComponentModel.Description("Version")]
    [DisplayName("Version")]
    public class VersionRow
    {
        public VersionRow()
        { }

        /// <summary>
        /// version must not be null; only its number is copied.
        /// </summary>
        public VersionRow(VersionDoc version)
        {
            Version = version.Version;
        }

        public int Version { get; set; }
    }

    [Serializable]
    [System.ComponentModel.Description("Folder")]
    [DisplayName("Folder")]
    public class FolderRow
    {
        public const string COLUMN__SCRIPT_TYPESTR = "ScriptType";
        /// <summary>
        /// The name filter targets the Folder column, which holds FolderDoc.Name, and ScriptType
        /// stores the enum as its int value.
        /// </summary>
        public const string COLUMN__NAME = "Folder";
        public const string COLUMN__PARENT_PATH = "ParentPath";

        /// <summary>
        /// Initial a root folder
        /// </summary>
        public FolderRow()
        {
            // The defaults make name and parent both "/" with type Function, so ToString gives
            // "Function,/".
            Folder = "/";
            ScriptType = (int)BrideVo.Script.ScriptType.Function;
            ParentPath = "/";
        }

        public FolderRow(FolderDoc folder)
        {
            Folder = folder.Name;
            ScriptType = (int)folder.ScriptType;
            ParentPath = folder.ParentPath;
        }
        public string Folder { get; set; }
        public int ScriptType { get; set; }
        public string ParentPath { get; set; }

        public override string ToString()
        {
            // The type name comes first, then the folder name: for example, a Sensor folder named
            // X gives "Sensor,X".
            return string.Format("{0},{1}", ((BrideVo.Script.ScriptType)ScriptType).ToString(), Folder);
        }
    }

    [Serializable]
    [System.ComponentModel.Description("ScriptDoc")]
    [DisplayName("ScriptDoc")]
    public class ScriptRow
    {
        public ScriptRow()
        {
            // CreateTime and UpdateTime share one reading of DbHelper.SQLite.Now, so they start
            // equal. Both compile times get DbHelper.SQLite.DateTimeDefault. Encrypt overwrites
            // all four from the ScriptDoc.
            CreateTime = DbHelper.SQLite.Now;
            UpdateTime = CreateTime;
            LastCompileOKTime = DbHelper.SQLite.DateTimeDefault;
            LastCompileTime = DbHelper.SQLite.DateTimeDefault;
        }


        /// <summary>
        /// Each column name equals its property name, including ParamList for COLUMN__ARG,
        /// CompileMsg for COLUMN__COMPILE_DESCRIPTION and PlotList for COLUMN__PLOTS.
        /// </summary>
        public const string COLUMN__ID = "ID";
        public const string COLUMN__NAME = "Name";
        public const string COLUMN__FOLDER = "Folder";
        public const string COLUMN__IDENTIFY = "Identify";
        public const string COLUMN__STATUS_MASK = "StatusMask";
        public const string COLUMN__COMPILE_STATUS = "CompileStatus";
        public const string COLUMN__COMPILE_DESCRIPTION = "CompileMsg";
        public const string COLUMN__CREATE_TIME = "CreateTime";
        public const string COLUMN__UPDATE_TIME = "UpdateTime";
        public const string COLUMN__LAST_COMPILE_TIME = "LastCompileTime";
        public const string COLUMN__LAST_COMPILE_OK_TIME = "LastCompileOKTime";
        public const string COLUMN__XS = "XS";
        public const string COLUMN__EXEC_TYPE = "ExecType";
        public const string COLUMN__RET_TYPE = "RetType";
        public const string COLUMN__DESCRIPTION = "Description";
        public const string COLUMN__CPPCODE = "CPPCode";
        public const string COLUMN__HCODE = "HCode";
        public const string COLUMN__ARG = "ParamList";
        public const string COLUMN__PRESETFUNCTION = "PresetFunctionList";
        public const string COLUMN__USERFUNCTION = "UserFunctionList";
        public const string COLUMN__PLOTS = "PlotList";
        public const string COLUMN__EXTRA = "Extra";
        public const string COLUMN__DUE_DATE = "DueDate";

        /// <summary>
        /// ID is the GUID string that the update and remove methods match on.
        /// </summary>
        public string ID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Holds the full folder path, which Decrypt splits at the last '/'.
        /// </summary>
        public string Folder { get; set; }
        public string Identify { get; set; }
        public string StatusMask { get; set; }
        public int CompileStatus { get; set; }
        public string CompileMsg { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime UpdateTime { get; set; }
        public DateTime LastCompileTime { get; set; }
        public DateTime LastCompileOKTime { get; set; }
        public string XS { get; set; }//mycode
        public int ExecType { get; set; }
        public int RetType { get; set; }
        public string Description { get; set; }
        public string CPPCode { get; set; }
        public string HCode { get; set; }
        public string ParamList { get; set; }
        public string UserFunctionList { get; set; }
        public string PresetFunctionList { get; set; }
        public string PlotList { get; set; }
        public string Extra { get; set; }//extra
        public string DueDate { get; set; }
    }

    /// <summary>
    /// List of ScriptRow
    /// </summary>
    class ScriptTable : ListTemp<ScriptRow>
    {
        /// <summary>
        /// FindAllScriptDoc fills one of these with rows before sorting and decoding them.
        /// </summary>
        public ScriptTable() : base() { }
        public ScriptTable(IEnumerable<ScriptRow> list) : base(list) { }
    }
}
