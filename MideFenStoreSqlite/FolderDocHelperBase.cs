/*
 * Base class for folder storage helpers. Concrete stores must implement the find, insert, update
 * and remove operations keyed by app, user and group; lookup by script type is optional and throws
 * unless overridden. Dispose only raises IsDisposed, and subclasses override it to release their
 * own resources.
 */
using BrideVo.Script;
using System;

namespace XQScriptStore
{
    /// <summary>
    /// 資料夾存取的基類
    /// </summary>
    public abstract class FolderDocHelperBase : IFolderDocHelper
    {
        public bool IsDisposed { get; protected set; }

        public virtual void Dispose()
        {
            // Only the flag is set here; an override that frees resources should call this too so
            // IsDisposed reads true.
            IsDisposed = true;
        }

        public abstract FolderDocCollection FindAllFolderDoc(string sAppID, string sUserID, string sGroup);
        public abstract FolderDoc FindFolderDoc(string sAppID, string sUserID, string sGroup, string sName, ScriptType nScriptType, string sParentPath);
        public abstract int InsertFolder(string sAppID, string sUserID, string sGroup, FolderDoc folder);
        public abstract int UpdateFolder(string sAppID, string sUserID, string sGroup, FolderDoc newFolderDoc, FolderDoc oldFolderDoc);
        public abstract int RemoveFolder(string sAppID, string sUserID, string sGroup, FolderDoc folder);
        public abstract int RemoveFolderByType(string sAppID, string sUserID, string sGroup, ScriptType nScriptType);

        public virtual FolderDocCollection FindAllFolderDocByType(string sAppID, string sUserID, string sGroup, ScriptType nScriptType)
        {
            // The message names the concrete class, for example
            // "FolderDocHelperSqlite::FindAllFolderDocByType is not supported".
            throw new NotSupportedException(string.Format("{0}::FindAllFolderDocByType is not supported", GetType().Name));
        }
    }
}
