/*
 * Exposes the IStoreEngine operations for scripts, folders and versions, each delegating to a
 * helper that HelperFactory builds for the given app, user and group. Data writes run
 * synchronously on the caller's thread and then raise StoreChanged. The event carries the command
 * queue's current count and capacity, the operation name, its arguments and the affected count.
 * Reads and the two schema changes raise nothing. The constructor also starts a worker thread that
 * runs queued StoreCommand objects and raises StoreChanged after each one. LoadConfig must succeed
 * before Initialize can return true.
 */
using BrideVo.Script;
using DJLibrary.Collector.Unilities;
using DJLibrary.JQueue;
using System;
using System.Collections.Generic;
using System.IO;
using XJYDevDataLib.Store;
using System.Data.SQLite;
using System.Linq;
using DJLibrary.Log;
using SQLDBLib;
using BrideVo.Util;

namespace XQScriptStore
{
    /// <summary>
    /// 基于Sqlite的持久化存储引擎.
    /// </summary>
    /// <remarks>为降低并发数据库操作，使用全局数据库对象</remarks>
    public partial class StoreSqlite : IStoreEngine
    {
        /// <summary>
        /// Raised by SendStoreChanged on the caller's thread for direct operations and on the
        /// processor thread for queued commands.
        /// </summary>
        public event StoreEventHandler StoreChanged;

        /// <summary>
        /// 持久化存储引擎.
        /// </summary>
        /// <param name="sBaseFolder">持久化基础文件夹路径</param>
        public StoreSqlite(string sBaseFolder)
        {
            m_sBaseFolder = sBaseFolder;

            // The worker thread starts as soon as the object is constructed, before Initialize
            // runs, and hands each dequeued command to StoreCommandProcessor.
            m_CmdQueue = new DJQueue<StoreCommand>();
            m_CmdProcessor = new Thread<StoreCommand>(m_CmdQueue, StoreCommandProcessor, "Store_Command_Processor");
            m_CmdProcessor.Start();

            // Replaces the static configuration shared by every instance. The database file is
            // SQLDBDefine.FILE_NAME under the base folder.
            m_sqldbConfig = new SQLDBLib.SQLDBConfig(SQLDBDefine.TYPE__SQLITE, SQLDBDefine.STORE_ENGINE_NAME)
            {
                Path = Path.Combine(m_sBaseFolder, SQLDBDefine.FILE_NAME),
                Password = SQLDBDefine.PASSWORD_DATABASE,
                Name = SQLDBDefine.STORE_ENGINE_NAME
            };
        }

        /// <summary>
        /// 初始化引擎.
        /// </summary>
        public bool Initialize()
        {
            // The base folder is created before the configuration check, so it exists even when
            // Initialize returns false.
            if (!Directory.Exists(m_sBaseFolder))
                Directory.CreateDirectory(m_sBaseFolder);

            if (Config == null)
                return false;

            // The result is whatever SQLiteHelper.IntelBuildDB reports for the static
            // configuration.
            return SQLiteHelper.IntelBuildDB(m_sqldbConfig);
        }

        #region Insert/Update/Delete
        /// <summary>
        /// 添加/更新一个脚本文件.
        /// </summary>
        /// <param name="sAppID">目标AppID</param>
        /// <param name="sUserID">目标用户ID</param>
        /// <param name="sGroup">目标用户组ID</param>
        /// <param name="script">脚本文件</param>
        public void InsertScriptDoc(string sAppID, string sUserID, string sGroup, ScriptDoc script, string sParentPath)
        {
            // The operation runs here, not through m_CmdQueue; the queue figures in the event only
            // report its current load.
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            int num = helper.InsertScript(sAppID, sUserID, sGroup, script);
            // The event arguments are the operation name, the script name, its type string and the
            // affected count as a string.
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, "InsertScriptDoc", script.Name, script.ScriptTypeString, num.ToString(), string.Empty);
        }

        /// <summary>
        /// 添加/更新多个脚本文件.
        /// </summary>
        /// <param name="sAppID">目标AppID</param>
        /// <param name="sUserID">目标用户ID</param>
        /// <param name="sGroup">目标用户组ID</param>
        /// <param name="scripts">脚本文件集合</param>
        public void InsertScriptDoc(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts, string sParentPath)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            int num = helper.InsertScript(sAppID, sUserID, sGroup, scripts);
            // For batches, the second argument is the number of scripts supplied, an int, and the
            // fourth is the count the helper reported. The two need not match.
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, "InsertScriptDoc", scripts.Count, string.Empty, num.ToString(), string.Empty);
        }

        /// <summary>
        /// 更新一个脚本文件.
        /// </summary>
        /// <param name="sAppID">目标AppID</param>
        /// <param name="sUserID">目标用户ID</param>
        /// <param name="sGroup">目标用户组ID</param>
        /// <param name="script">脚本文件</param>
        public void UpdateScriptDoc(string sAppID, string sUserID, string sGroup, ScriptDoc script)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            int num = helper.UpdateScript(sAppID, sUserID, sGroup, script);
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, "UpdateScriptDoc", script.Name, script.ScriptTypeString, num.ToString(), string.Empty);
        }

        /// <summary>
        /// 更新多个脚本文件.
        /// </summary>
        /// <param name="sAppID">目标AppID</param>
        /// <param name="sUserID">目标用户ID</param>
        /// <param name="sGroup">目标用户组ID</param>
        /// <param name="scripts">脚本文件集合</param>
        public void UpdateScriptDoc(string sAppID, string sUserID, string sGroup, ScriptDocCollection scripts)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            int num = helper.UpdateScript(sAppID, sUserID, sGroup, scripts);
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, "UpdateScriptDoc", scripts.Count, string.Empty, num.ToString(), string.Empty);
        }

        /// <summary>
        /// 删除脚本文件.
        /// </summary>
        /// <param name="sAppID">目标AppID</param>
        /// <param name="sUserID">目标用户ID</param>
        /// <param name="sGroup">目标用户组ID</param>
        /// <param name="sGUID">脚本文件的GUID标识</param>
        /// <param name="nScriptType">脚本类型</param>
        public void RemoveScriptDocByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            int num = helper.RemoveScriptByGUID(sAppID, sUserID, sGroup, sGUID, nScriptType);
            // The type number is turned into its enum description text for the event.
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, "RemoveScriptDocByGUID", sGUID, EnumHelper.GetDescriptionValue((ScriptType)nScriptType), num.ToString(), string.Empty);
        }

        /// <summary>
        /// 删除脚本文件，按GUID方式.
        /// </summary>
        /// <param name="sAppID">目标AppID</param>
        /// <param name="sUserID">目标用户ID</param>
        /// <param name="sGroup">目标用户组ID</param>
        /// <param name="sGUIDs">需要删除的脚本的GUID列表</param>
        /// <param name="nScriptType">脚本类型</param>
        public void RemoveScriptDocByGUID(string sAppID, string sUserID, string sGroup, List<string> sGUIDs, int nScriptType)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            int num = helper.RemoveScriptByGUID(sAppID, sUserID, sGroup, sGUIDs, nScriptType);
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, "RemoveScriptDocByGUID", sGUIDs.Count, EnumHelper.GetDescriptionValue((ScriptType)nScriptType), num.ToString(), string.Empty);
        }
        #endregion

        #region Find
        /// <summary>
        /// 查找脚本文件.
        /// </summary>
        /// <param name="sAppID">目标AppID</param>
        /// <param name="sUserID">目标用户ID</param>
        /// <param name="sGroup">目标用户组ID</param>
        /// <param name="sScriptName">脚本名称</param>
        /// <param name="nScriptType">脚本类型</param>
        /// <returns>符合要求的脚本文件.</returns>
        /// <remarks>当UserID == Empty, 则AppID，UserID全部为空时，为全局数据库</remarks>
        public ScriptDoc FindScriptDocByName(string sAppID, string sUserID, string sGroup, string sScriptName, int nScriptType)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            return helper.FindScriptDocByName(sAppID, sUserID, sGroup, sScriptName, nScriptType);
        }

        /// <summary>
        /// 查找脚本文件.
        /// </summary>
        /// <param name="sAppID">目标AppID</param>
        /// <param name="sUserID">目标用户ID</param>
        /// <param name="sGroup">目标用户组ID</param>
        /// <param name="sGUID">脚本GUID</param>
        /// <param name="nScriptType">脚本类型</param>
        /// <returns>符合要求的脚本文件.</returns>
        /// <remarks>当UserID == Empty, 则AppID，UserID全部为空时，为全局数据库</remarks>
        public ScriptDoc FindScriptDocByGUID(string sAppID, string sUserID, string sGroup, string sGUID, int nScriptType)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            return helper.FindScriptDocByGUID(sAppID, sUserID, sGroup, sGUID, nScriptType);
        }

        /// <summary>
        /// 查找所有脚本文件.
        /// </summary>
        /// <param name="sAppID">目标AppID</param>
        /// <param name="sUserID">目标用户ID</param>
        /// <param name="sGroup">目标用户组ID</param>
        /// <param name="sParentPath">脚本所属目录</param>
        /// <param name="nScriptType">脚本类型</param>
        /// <returns>符合要求的脚本文件.,若sParentPath为空，则返回所有脚本</returns>
        /// <remarks>当UserID == Empty, 则AppID，UserID全部为空时，为全局数据库</remarks>
        public ScriptDocCollection FindAllScriptDoc(string sAppID, string sUserID, string sGroup, string sParentPath, int nScriptType)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            // The helper returns every script of the type, and folder filtering happens here in
            // memory.
            ScriptDocCollection scripts = helper.FindAllScriptDoc(sAppID, sUserID, sGroup, nScriptType);
            if (string.IsNullOrEmpty(sParentPath))
                return scripts;
            // Uses an exact match on Folder.FullPath, so scripts in subfolders are not included.
            // Example: with sParentPath "/A", a script in "/A" matches and one in "/A/B" does not.
            return new ScriptDocCollection(scripts.Where(x => x.Folder.FullPath == sParentPath));
        }
        #endregion

        #region Remove
        /// <summary>
        /// 无条件删除所有脚本文件.
        /// </summary>
        /// <param name="sAppID">目标AppID</param>
        /// <param name="sUserID">目标用户ID</param>
        /// <param name="sGroup">目标用户组ID</param>
        /// <remarks>当UserID == Empty, 则AppID，UserID全部为空时，为全局数据库</remarks>
        public void RemoveAllScriptDoc(string sAppID, string sUserID, string sGroup)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            // RemoveAllScript also clears the Folder, Rank and ValueFunction tables, and the
            // reported number is the total across all of them.
            int num = helper.RemoveAllScript(sAppID, sUserID, sGroup);
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, "RemoveAllScriptDoc", string.Empty, string.Empty, num.ToString(), string.Empty);
        }
        #endregion

        #region Truncate

        public void TruncateScriptDoc(string sAppID, string sUserID, string sGroup, ScriptType type)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            helper.TruncateTable(sAppID, sUserID, sGroup, type);
            // Truncate returns nothing, so the event carries a fixed status string in place of a
            // count.
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, "TruncateScriptDoc", string.Empty, string.Empty, "sucess", string.Empty);
        }

        #endregion

        /// <summary>
        /// Schema changes raise no StoreChanged event.
        /// </summary>
        public void AlterAddColumn(string sAppID, string sUserID, string sGroup, string sColumn, Type type)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            helper.AlterAddColumn(sAppID, sUserID, sGroup, sColumn, type);
        }

        public void AlterColumnType(string sAppID, string sUserID, string sGroup)
        {
            var helper = HelperFactory.CreateScriptDocHelper(sAppID, sUserID, sGroup);
            helper.AlterColumnType(sAppID, sUserID, sGroup);
        }

        #region Folder

        public void InsertFolderDoc(string AppID, string UserID, string GroupID, FolderDoc folder)
        {
            var helper = HelperFactory.CreateFolderDocHelper(AppID, UserID, GroupID);
            int num = helper.InsertFolder(AppID, UserID, GroupID, folder);
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, StoreCommandDefine.CMD__INSERT_FOLDER, folder.Name, folder.ScriptTypeString, num.ToString(), string.Empty);
        }

        public void UpdateFolderDoc(string AppID, string UserID, string GroupID, FolderDoc newFolderDoc, FolderDoc oldFolderDoc)
        {
            var helper = HelperFactory.CreateFolderDocHelper(AppID, UserID, GroupID);
            // The event reports the new folder's name and type.
            int num = helper.UpdateFolder(AppID, UserID, GroupID, newFolderDoc, oldFolderDoc);
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, StoreCommandDefine.CMD__UPDATE_FOLDER, newFolderDoc.Name, newFolderDoc.ScriptTypeString, num.ToString(), string.Empty);
        }

        public void RemoveFolderDoc(string AppID, string UserID, string GroupID, FolderDoc folder)
        {
            var helper = HelperFactory.CreateFolderDocHelper(AppID, UserID, GroupID);
            int num = helper.RemoveFolder(AppID, UserID, GroupID, folder);
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, StoreCommandDefine.CMD__REMOVE_FOLDER, folder.Name, folder.ScriptTypeString, num.ToString(), string.Empty);
        }

        public FolderDocCollection FindAllFolderDoc(string AppID, string UserID, string GroupID)
        {
            var helper = HelperFactory.CreateFolderDocHelper(AppID, UserID, GroupID);
            return helper.FindAllFolderDoc(AppID, UserID, GroupID);
        }

        public FolderDoc FindFolderDoc(string AppID, string UserID, string GroupID, string sName, ScriptType type, string ParentPath)
        {
            var helper = HelperFactory.CreateFolderDocHelper(AppID, UserID, GroupID);
            return helper.FindFolderDoc(AppID, UserID, GroupID, sName, type, ParentPath);
        }

        public void RemoveFolderByType(string AppID, string UserID, string GroupID, ScriptType nScriptType)
        {
            var helper = HelperFactory.CreateFolderDocHelper(AppID, UserID, GroupID);
            // The deleted count is discarded, and the event reports a fixed status string.
            helper.RemoveFolderByType(AppID, UserID, GroupID, nScriptType);
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, "RemoveFolderByType", string.Empty, string.Empty, "sucess", string.Empty);
        }

        #endregion

        #region Version
        public VersionDoc FindVersionDoc(string AppID, string UserID, string GroupID)
        {
            var helper = HelperFactory.CreateVersionDocHelper(AppID, UserID, GroupID);
            return helper.FindVersionDoc(AppID, UserID, GroupID);
        }

        public void InsertVersionDoc(string AppID, string UserID, string GroupID, VersionDoc version)
        {
            var helper = HelperFactory.CreateVersionDocHelper(AppID, UserID, GroupID);
            // The version helper returns nothing, so the event carries only the command name.
            helper.InsertVersion(AppID, UserID, GroupID, version);
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, StoreCommandDefine.CMD__INSERT_VERSION, string.Empty, string.Empty, string.Empty, string.Empty);
        }

        public void UpdateVersionDoc(string AppID, string UserID, string GroupID, VersionDoc version)
        {
            var helper = HelperFactory.CreateVersionDocHelper(AppID, UserID, GroupID);
            helper.UpdateVersion(AppID, UserID, GroupID, version);
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, StoreCommandDefine.CMD__UPDATE_VERSION, string.Empty, string.Empty, string.Empty, string.Empty);
        }
        #endregion

        #region IDisposable Support
        #endregion
    }


    partial class StoreSqlite
    {
        /// <summary>
        /// Packs the queue load, the command name and up to four free-form values into
        /// StoreChangedEventArgs. With no subscribers, nothing happens.
        /// </summary>
        protected void SendStoreChanged(int queueCount, int queueCapacity, object commandRet, object param1 = null, object param2 = null, object param3 = null, object param4 = null)
        {
            StoreChanged?.Invoke(this, new StoreChangedEventArgs(queueCount, queueCapacity, commandRet, param1, param2, param3, param4));
        }

        /// <summary>
        /// 命令处理线程: 执行一个排入队列的存储命令并通知.
        /// </summary>
        void StoreCommandProcessor(StoreCommand command)
        {
            // Runs on the processor thread. The event is raised after Execute returns, with the
            // queue count as it stands at that moment. If Execute throws, no event follows.
            command.Execute();
            SendStoreChanged(m_CmdQueue.Count, m_CmdQueue.Capacity, command.Command);
        }
    }
}
