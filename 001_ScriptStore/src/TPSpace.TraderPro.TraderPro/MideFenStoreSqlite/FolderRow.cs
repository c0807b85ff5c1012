using BrideVo.Script;
using BrideVo.Util;


//----- FOLDER 資料 -----//
namespace XQScriptStore
{
    internal class FolderRow
    {
        public string Folder { get; set; }

        public int ScriptType { get; set; }

        public string ParentPath { get; set; }

        public override string ToString()
        {
            return string.Format("{0},{1}", ((BrideVo.Script.ScriptType)ScriptType).ToString(), Folder);
        }

        /// <summary>
        /// Initial a root folder
        /// </summary>
        public FolderRow()
        {
            Folder = "/";
            ScriptType = (int)BrideVo.Script.ScriptType.Function;
            ParentPath = "/";
        }

        public FolderRow(FolderDoc doc)
        {
            Folder = doc.Name;
            ScriptType = (int)doc.ScriptType;
            ParentPath = doc.ParentPath;
        }
    }
}
