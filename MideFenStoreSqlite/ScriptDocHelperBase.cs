/*
 * Base class for script storage helpers. Core find, insert, update, remove and table-maintenance
 * operations are abstract and must be implemented by every concrete store. Folder-based lookups,
 * compile-info queries and the Sync operations are virtual and throw NotSupportedException until a
 * subclass overrides them, so callers of those methods must use a store that supports them.
 * NotSupported builds the exception with the concrete class name so the message shows which store
 * rejected the call. Dispose only raises IsDisposed.
 */
using BrideVo.Script;
using System;
using System.Collections.Generic;

namespace XQScriptStore
{
    public static class ScriptDocHelper
    {
        /// <summary>
        /// 查找腳本的範圍；使用者與共用的函數都在函數表
        /// </summary>
        public enum FindOption
        {
            /// <summary>
            /// The single member has ScriptType.Function's numeric value, so casting it to int
            /// gives the function type number that the int-typed lookups expect.
            /// </summary>
            BothUserCommon = (int)ScriptType.Function
        }
    }

    /// <summary>
    /// 腳本存取的基類：實作類別覆寫其存儲支援的方法
    /// </summary>
    public abstract class ScriptDocHelperBase : IScriptDocHelper
    {
        public bool IsDisposed { get; protected set; }

        public virtual void Dispose()
        {
            // Only the flag is set; overrides that release resources should still call this.
            IsDisposed = true;
        }

        public abstract ScriptDoc FindScriptDocByName(string sAppID, string sUserID, string sGroup, string sScriptName, int nScriptType);
        public abstract ScriptDoc FindScriptDocByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType);
        public abstract ScriptDocCollection FindAllScriptDoc(string sAppID, string sUserID, string sGroup, int nScriptType);
        /// <summary>
        /// Insert, update and remove come in single-item and batch forms, and a store has to
        /// implement both.
        /// </summary>
        public abstract int InsertScript(string sAppID, string sUserID, string sGroup, ScriptDoc script);
        public abstract int InsertScript(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts);
        public abstract int UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDoc script);
        public abstract int UpdateScript(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts);
        public abstract int RemoveScriptByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType);
        public abstract int RemoveScriptByGUID(string sAppID, string sUserID, string sGroup, List<string> sGUIDs, int nScriptType);
        public abstract int RemoveAllScript(string sAppID, string sUserID, string sGroup);
        public abstract void TruncateTable(string sAppID, string sUserID, string sGroup, ScriptType type);
        public abstract void AlterAddColumn(string sAppID, string sUserID, string sGroup, string sColumn, Type type);
        public abstract void AlterColumnType(string sAppID, string sUserID, string sGroup);

        /// <summary>
        /// Every optional method below throws until a subclass overrides it.
        /// </summary>
        public virtual ScriptDocCollection FindAllScriptDocByFolder(string sAppID, string sUserID, string sGroup, string sFolder, int nScriptType)
        {
            throw NotSupported("FindAllScriptDocByFolder");
        }

        public virtual ScriptDoc FindScriptDocByNameAndFolder(string sAppID, string sUserID, string sGroup, string sScriptName, string sFolder, int nScriptType)
        {
            throw NotSupported("FindScriptDocByNameAndFolder");
        }

        public virtual ScriptCompileInfoCollection FindScriptCompileInfo(int nType, string sAppID, string sUserID, string sScriptID, string sScriptName, string sFolder)
        {
            throw NotSupported("FindScriptCompileInfo");
        }

        public virtual int RemoveScriptByNameAndFolder(string sAppID, string sUserID, string sGroup, string sScriptName, string sFolder, int nScriptType)
        {
            throw NotSupported("RemoveScriptByNameAndFolder");
        }

        public virtual int RemoveScriptByFolder(string sAppID, string sUserID, string sGroup, string sFolder, int nScriptType)
        {
            throw NotSupported("RemoveScriptByFolder");
        }

        /// <summary>
        /// The Sync operations take no group argument, unlike the other methods.
        /// </summary>
        public virtual ScriptDoc SyncScriptQueryByGUID(string sAppID, string sUserID, string sGUID, int nScriptType)
        {
            throw NotSupported("SyncScriptQueryByGUID");
        }

        public virtual ScriptDocCollection SyncListAllScriptByType(string sAppID, string sUserID, int nScriptType)
        {
            throw NotSupported("SyncListAllScriptByType");
        }

        public virtual ScriptDoc SyncListScriptByGUID(string sAppID, string sUserID, string sGUID)
        {
            throw NotSupported("SyncListScriptByGUID");
        }

        public virtual int SyncScriptDeleteByGUID(string sAppID, string sUserID, string sGUID)
        {
            throw NotSupported("SyncScriptDeleteByGUID");
        }

        public virtual int SyncScriptUpdate(string sAppID, string sUserID, ScriptDoc script)
        {
            throw NotSupported("SyncScriptUpdate");
        }

        /// <summary>
        /// The exception is returned, not thrown, so each caller writes "throw NotSupported(...)"
        /// and the compiler sees that the method does not continue.
        /// </summary>
        protected Exception NotSupported(string sMethod)
        {
            // GetType gives the runtime subclass, for example
            // "ScriptDocHelperSqlite::SyncScriptUpdate is not supported".
            return new NotSupportedException(string.Format("{0}::{1} is not supported", GetType().Name, sMethod));
        }
    }
}
