/*
 * Contract for script records, disposable and with its own IsDisposed check. Most methods are
 * scoped by app ID, user ID and group. Script type mostly travels as an int, although
 * TruncateTable takes the ScriptType enum. The Sync methods take only app ID and user ID. Writes
 * return an int.
 */
using System;
using System.Collections.Generic;

namespace BrideVo.Script
{
    public interface IScriptDocHelper : IDisposable
    {
        bool IsDisposed { get; }
        //Select methods
        ScriptDoc FindScriptDocByName(string sAppID, string sUserID, string sGroup, string sScriptName, int nScriptType);
        ScriptDoc FindScriptDocByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType);
        ScriptDocCollection FindAllScriptDoc(string sAppID, string sUserID, string sGroup, int nScriptType);
        ScriptDocCollection FindAllScriptDocByFolder(string sAppID, string sUserID, string sGroup, string sFolder, int nScriptType);
        ScriptDoc FindScriptDocByNameAndFolder(string sAppID, string sUserID, string sGroup, string sScriptName, string sFolder, int nScriptType);
        /// <summary>
        /// Unlike the other lookups, this one takes a leading nType and no group.
        /// </summary>
        ScriptCompileInfoCollection FindScriptCompileInfo(int nType, string sAppID, string sUserID, string sScriptID, string sScriptName, string sFolder);

        //Insert methods
        int InsertScript(string sAppID, string sUserID, string sGroup, ScriptDoc script);
        /// <summary>
        /// Insert and update each come as one-script and collection overloads.
        /// </summary>
        int InsertScript(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts);

        //Update methods
        int UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDoc script);
        int UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts);

        //Delete methods
        int RemoveScriptByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType);
        /// <summary>
        /// This overload removes by a list of GUIDs rather than one string.
        /// </summary>
        int RemoveScriptByGUID(string sAppID, string sUserID, string sGroup, List<string> sGUIDs, int nScriptType);
        int RemoveScriptByNameAndFolder(string sAppID, string sUserID, string sGroup, string sScriptName, string sFolder, int nScriptType);
        int RemoveScriptByFolder(string sAppID, string sUserID, string sGroup, string sFolder, int nScriptType);
        /// <summary>
        /// Takes no script type, unlike the other removal methods.
        /// </summary>
        int RemoveAllScript(string sAppID, string sUserID, string sGroup);

        //Ohter methods
        void TruncateTable(string sAppID, string sUserID, string sGroup, ScriptType type);

        //Used For Cloud Synchronization
        ScriptDoc SyncScriptQueryByGUID(string sAppID, string sUserID, string sGUID,int nScriptType);
        ScriptDocCollection SyncListAllScriptByType(string sAppID, string sUserID, int nScriptType);
        /// <summary>
        /// Unlike SyncScriptQueryByGUID, this takes no script type.
        /// </summary>
        ScriptDoc SyncListScriptByGUID(string sAppID, string sUserID, string sGUID);
        int SyncScriptDeleteByGUID(string sAppID, string sUserID, string sGUID);
        int SyncScriptUpdate(string sAppID, string sUserID, ScriptDoc script);

        //alter method
        void AlterAddColumn(string sAppID, string sUserID, string sGroup, string sColumn, Type type);
        /// <summary>
        /// Takes only scope arguments, with no column name or type, unlike AlterAddColumn.
        /// </summary>
        void AlterColumnType(string sAppID, string sUserID, string sGroup);
    }
}
