/*
 * Holds the store configuration behind an instance lock and makes sure its data directory exists
 * once a configuration is loaded.
 */
using DJLibrary.Log;
using System.IO;
using XJYDevDataLib.Store;

namespace XQScriptStore
{
    partial class StoreSqlite
    {
        public StoreConfig Config
        {
            get
            {
                lock (m_lock)
                {
                    return m_Config;
                }
            }
        }
        /// <summary>
        /// Passing null keeps the configuration already held. Returns false only when no
        /// configuration has ever been set; otherwise it creates BaseSSTDataFileDirectory if needed
        /// and returns true. Initialize depends on this having succeeded.
        /// </summary>
        public bool LoadConfig(StoreConfig config = null)
        {
            lock (m_lock)
            {
                if (config != null)
                    m_Config = config;
                
                if (m_Config == null)
                {
                    return false;
                }

                if (!Directory.Exists(m_Config.BaseSSTDataFileDirectory))
                    Directory.CreateDirectory(m_Config.BaseSSTDataFileDirectory);

                return true;
            }
        }

        /// <summary>
        /// 返回式计算结果存储配置.只读查询，线程安全.
        /// </summary>
        /// <remarks>配置的内存对象，在外部修改不会生效</remarks>
        private StoreConfig m_Config = null;
        private readonly object m_lock = new object();
    }
}
