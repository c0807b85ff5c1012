/*
 * Declares the shared state of StoreSqlite: the command queue and its worker thread, the base
 * folder, the static database configuration, and the table names every helper uses.
 */
using BrideVo.Script;
using DJLibrary.Collector.Unilities;
using DJLibrary.JQueue;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace XQScriptStore
{
    partial class StoreSqlite
    {
        #region Attribute
        Thread<StoreCommand> m_CmdProcessor = null;
        DJQueue<StoreCommand> m_CmdQueue = null;
        string m_sBaseFolder = string.Empty;

        /// <summary>
        /// Static, so all StoreSqlite instances share one configuration, and the most recently
        /// constructed instance sets its path.
        /// </summary>
        static SQLDBLib.SQLDBConfig m_sqldbConfig = null;
        #endregion

        #region Table Name
        /// <summary>
        /// Names of the tables; Rank and ValueFunction are handled only in bulk and schema
        /// operations.
        /// </summary>
        public const string TABLE_FOLDER = "Folder";
        public const string TABLE_FUNCTION = "Function";
        public const string TABLE_INDICATOR = "Indicator";
        public const string TABLE_SENSOR = "Sensor";
        public const string TABLE_FILTER = "Filter";
        public const string TABLE_RANK = "Rank";
        public const string TABLE_VALUEFUNCTION = "ValueFunction";
        public const string TABLE_VERSION = "Version";
        #endregion

        private IDictionary<string, object> m_mapSqlitedb = new Dictionary<string, object>();

        private SQLiteConnection m_sqliteConnection = null;

        private readonly object m_GlobalLock = new object();
    }
}
