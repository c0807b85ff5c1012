/*
 * Describes a script folder by name, script type and parent path, and builds its slash-separated
 * full path; a collection type and a database version holder sit alongside it.
 */
using System.Collections.Generic;
using BrideVo.Common;

namespace BrideVo.Script
{
    /// <summary>
    /// 腳本資料夾
    /// </summary>
    public class FolderDoc
    {
        public FolderDoc()
        {
        }

        /// <summary>
        /// Copies the three stored fields; FullPath and ScriptTypeString are derived from them.
        /// </summary>
        public FolderDoc(FolderDoc folder)
        {
            Name = folder.Name;
            ScriptType = folder.ScriptType;
            ParentPath = folder.ParentPath;
        }

        public string Name { get; set; }
        public ScriptType ScriptType { get; set; }
        public string ParentPath { get; set; }

        public string ScriptTypeString
        {
            get { return ScriptType.ToString(); }
        }

        /// <summary>
        /// 含上層路徑的名稱；在根目錄下即爲名稱本身
        /// </summary>
        public string FullPath
        {
            get
            {
                // A null, empty or "/" parent yields the name alone; otherwise trailing slashes
                // are trimmed, e.g. parent "a/b/" and name "c" give "a/b/c".
                if (string.IsNullOrEmpty(ParentPath) || ParentPath == "/")
                    return Name;
                return ParentPath.TrimEnd('/') + "/" + Name;
            }
        }

        /// <summary>
        /// 腳本直接放在根目錄（沒有資料夾）
        /// </summary>
        public bool IsRoot()
        {
            // A null or empty Name marks the root whatever ParentPath holds.
            return string.IsNullOrEmpty(Name);
        }
    }

    public class FolderDocCollection : ListTemp<FolderDoc>
    {
        public FolderDocCollection()
        {
        }

        public FolderDocCollection(IEnumerable<FolderDoc> folders)
            : base(folders)
        {
        }
    }

    /// <summary>
    /// 使用者資料庫的版本
    /// </summary>
    public class VersionDoc
    {
        public int Version { get; set; }
    }
}
