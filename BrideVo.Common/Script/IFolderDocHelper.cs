/*
 * Contract for folder records, with every query and change scoped by app ID, user ID and group. It
 * extends IDisposable and also exposes IsDisposed, so callers can check state before use.
 */
using System;

namespace BrideVo.Script
{
    public interface IFolderDocHelper : IDisposable
    {
        bool IsDisposed { get; }
        //Select methods
        FolderDocCollection FindAllFolderDoc(string sAppID, string sUserID, string sGroup);
        FolderDocCollection FindAllFolderDocByType(string sAppID, string sUserID, string sGroup, ScriptType nScriptType);
        FolderDoc FindFolderDoc(string sAppID, string sUserID, string sGroup, string sName, ScriptType nScriptType, string sParentPath);
        //Insert methods
        int InsertFolder(string sAppID, string sUserID, string sGroup, FolderDoc folder);

        //Update methods
        int UpdateFolder(string sAppID, string sUserID, string sGroup, FolderDoc newFolderDoc, FolderDoc oldFolderDoc);

        //Delete methods
        int RemoveFolder(string sAppID, string sUserID, string sGroup, FolderDoc folder);
        int RemoveFolderByType(string sAppID, string sUserID, string sGroup, ScriptType nScriptType);
    }
}
