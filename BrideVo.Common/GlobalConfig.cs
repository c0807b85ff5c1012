/*
 * Keeps one reference-counted configuration object per application/user pair, plus process-wide
 * settings read from an application config file. Static setup runs first: the field initializer
 * builds a ConfigBase, which fills the static properties (store implementations, versions, work
 * mode, events, SQL info) either from the process config or from a named file. GetConfig then
 * finds or creates the instance for a caller under a static reader/writer lock; creation picks the
 * store helpers for the user level and loads the preset list. Each instance maps threads to
 * WorkInfo stages under its own lock. Each GetConfig must be matched by a Dispose, and the last
 * Dispose removes the instance from the registry.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Configuration;
using System.Threading;

using DJLibrary.Log;
using DJLibrary.Utility;

using BrideVo.Data;
using BrideVo.Util;
using BrideVo.Script;

using BrideVo.Common.Event;


namespace BrideVo.Common
{
    public class GlobalConfig : IDisposable
    {
        #region #region Singleton Factory Method
        /// <summary>
        /// Every lock wait in this class uses this 30-second limit, on both the static registry and
        /// the per-instance work map; a ReaderWriterLock that times out throws
        /// ApplicationException.
        /// </summary>
        protected static TimeSpan LoginTimeout = new TimeSpan(0, 0, 30);

        /// <summary>
        /// Runs as part of static initialization, before any static setting is read;
        /// m_ConfigFileName is still null here, so the settings come from the process's own config
        /// file.
        /// </summary>
        private static ConfigBase m_inst = new ConfigBase(m_ConfigFileName);

        /// <summary>
        /// Guards s_managed_configs; the Dispose method also takes its writer lock so that
        /// Eradicate can run while the instance's LifeMutex is held.
        /// </summary>
        private static ReaderWriterLock s_rw_lock = new ReaderWriterLock();
        /// <summary>
        /// Registry of live instances keyed by application and user id, ignoring case.
        /// </summary>
        private static ConfigCollection s_managed_configs = new ConfigCollection();

        /// <summary>
        /// Registry key; both ids are upper-cased on construction and compared ignoring case, so
        /// "app"/"bob" and "APP"/"BOB" are the same key.
        /// </summary>
        protected class UserUri : IEquatable<UserUri>
        {
            public string AppID { get; set; }
            public string UserID { get; set; }

            /// <summary>
            /// Both arguments must be non-null because ToUpper is called on each; an empty app id
            /// is allowed and marks a preset login.
            /// </summary>
            public UserUri(string app_id, string user_id)
            {
                AppID = app_id.ToUpper();
                UserID = user_id.ToUpper();
            }

            public bool Equals(UserUri user)
            {
                if (user == null) return false;
                return AppID.Equals(user.AppID, StringComparison.OrdinalIgnoreCase)
                    && UserID.Equals(user.UserID, StringComparison.OrdinalIgnoreCase);
            }
            public override bool Equals(object obj)
            {
                return Equals(obj as UserUri);
            }
            /// <summary>
            /// Agrees with Equals because both ids were already upper-cased in the constructor.
            /// </summary>
            public override int GetHashCode()
            {
                return Utils.GenerateHashCode(AppID ?? string.Empty, UserID ?? string.Empty);
            }
            public override string ToString()
            {
                return string.Format("{0}.{1}", AppID, UserID);
            }
        }

        /// <summary>
        /// Lookups through Query count each handed-out reference, which Dispose later counts down.
        /// </summary>
        protected class ConfigCollection : DictionaryTemp<UserUri, GlobalConfig>
        {
            /// <summary>
            /// Increments ReferenceCount under the instance's LifeMutex so that it cannot race a
            /// concurrent Dispose decrementing it; the key must already be present.
            /// </summary>
            public GlobalConfig Query(UserUri user)
            {
                var kRtn = this[user];
                lock (kRtn.LifeMutex)
                    ++kRtn.ReferenceCount;
                return kRtn;
            }
        }

        /// <summary>
        /// A non-empty file name first replaces the static settings by building a new ConfigBase
        /// from that file, and it does so even when the user is already registered. A registered
        /// user gets the existing instance with its count raised by one. Otherwise the reader lock
        /// is upgraded and a new instance is created with a count of 1. Any failure, including a
        /// lock timeout, is logged and rethrown.
        /// </summary>
        public static GlobalConfig GetConfig(string sAppId, string sUserId, string sConfigFileName = null)
        {
            try
            {

                s_rw_lock.AcquireReaderLock(LoginTimeout);

                try
                {
                    if (!string.IsNullOrEmpty(sConfigFileName))
                    {
                        SetConfigFileName(sConfigFileName);
                        m_inst = new ConfigBase(sConfigFileName);
                    }

                    // Ids are upper-cased here, so InitUser and InitPreset receive upper-case
                    // values.
                    var kUser = new UserUri(sAppId, sUserId);
                    if (s_managed_configs.ContainsKey(kUser))
                    {
                        return s_managed_configs.Query(kUser);
                    }

                    var cookie = s_rw_lock.UpgradeToWriterLock(LoginTimeout);
                    try
                    {
                        // the upgrade let go of the reader lock: another login may have added the user meanwhile
                        if (s_managed_configs.ContainsKey(kUser))
                            return s_managed_configs.Query(kUser);

                        // An empty app id means a preset login: for example, GetConfig("", "p1")
                        // calls InitPreset("P1"), while GetConfig("a", "u") calls InitUser("A",
                        // "U").
                        var kRtn = string.IsNullOrEmpty(kUser.AppID) ? GlobalConfig.InitPreset(kUser.UserID) : InitUser(kUser.AppID, kUser.UserID);

                        // The new instance keeps its initial ReferenceCount of 1, which stands for
                        // this caller's reference.
                        s_managed_configs[kUser] = kRtn;

                        return kRtn;
                    }
                    finally
                    {
                        s_rw_lock.DowngradeFromWriterLock(ref cookie);
                    }
                }
                finally
                {
                    s_rw_lock.ReleaseReaderLock();
                }

            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                throw;
            }
        }
        /// <summary>
        /// The constructor already chose the helpers from the ids; InitConfig runs only when both
        /// ids are non-empty, so an instance at level None has no preset list or preset databases.
        /// </summary>
        protected static GlobalConfig InitUser(string sAppID, string sUserID)
        {
            GlobalConfig config = new GlobalConfig(sAppID, sUserID);
            // When either id is empty the instance is returned without Preset, so its Preset
            // property stays null.
            if (string.IsNullOrEmpty(sAppID) || string.IsNullOrEmpty(sUserID)) return config;
            config.AppID = sAppID.ToUpper();
            config.UserID = sUserID.ToUpper();

            config.InitConfig();

            return config;
        }
        /// <summary>
        /// The preset name becomes UserID with an empty AppID, which gives level Preset, so the
        /// data directory is the preset's bin directory.
        /// </summary>
        protected static GlobalConfig InitPreset(string PresetName)
        {
            GlobalConfig config = new GlobalConfig(string.Empty, PresetName);
            if (string.IsNullOrEmpty(PresetName)) return config;

            config.InitConfig();

            return config;
        }
        /// <summary>
        /// Removes the registry entry without touching the instance's count or helpers; Dispose
        /// calls this once the count reaches zero, while still holding the writer lock.
        /// </summary>
        public static void Eradicate(string app_id, string user_id)
        {
            try
            {
                var kUser = new UserUri(app_id, user_id);
                s_rw_lock.AcquireReaderLock(LoginTimeout);
                try
                {
                    // A missing key is not an error; the method simply returns.
                    if (!s_managed_configs.ContainsKey(kUser)) return;

                    var cookie = s_rw_lock.UpgradeToWriterLock(LoginTimeout);
                    try
                    {
                        s_managed_configs.Remove(kUser);
                    }
                    finally
                    {
                        s_rw_lock.DowngradeFromWriterLock(ref cookie);
                    }
                }
                finally
                {
                    s_rw_lock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                throw;
            }
        }
        #endregion

        #region Common
        /// <summary>
        /// These directory paths are built from the assembly's folder with fixed backslash
        /// separators, and they are shared by every user.
        /// </summary>
        public static string TempDir
        {
            get { return string.Format("{0}\\XS\\Tmp", StartingDirectory); }
        }

        public static string IncDir
        {
            get { return string.Format("{0}\\System\\XSSystem\\Inc", StartingDirectory); }
        }

        public static string LibDir
        {
            get { return string.Format("{0}\\System\\XSSystem\\Lib", StartingDirectory); }
        }

        public static string Newline
        {
            get { return "\r\n"; }
        }

        static public string ErrMsgCulture { get; protected set; }

        static public string ScriptStoreImpAssembly { get; protected set; }
        static public string ScriptStoreImpClassName { get; protected set; }

        static public string FolderStoreImpAssembly { get; protected set; }
        static public string FolderStoreImpClassName { get; protected set; }

        static public string VersionStoreImpAssembly { get; protected set; }
        static public string VersionStoreImpClassName { get; protected set; }

        static public string DependentGraphImpAssembly { get; protected set; }
        static public string DependentGraphImpClassName { get; protected set; }

        /// <summary>
        /// Loads the assembly by name and looks up the type by its full name. An unknown type
        /// leaves kType null, which makes Activator.CreateInstance throw ArgumentNullException. A
        /// type that does not implement T throws InvalidCastException. args must match a
        /// constructor of the type.
        /// </summary>
        static public T CreateInstance<T>(string AssemblyName, string ClassName, params object[] args)
        {
            var asmLoaded = Assembly.Load(AssemblyName);
            var kType = asmLoaded.GetType(ClassName);
            return (T)Activator.CreateInstance(kType, args);
        }

        static public int ScriptVersion { get; protected set; }
        static public int SqliteVersion { get; protected set; }
        /// <summary>
        /// This is a fixed count and is not read from configuration.
        /// </summary>
        static public int SqlRetryTimes { get { return 5; } }
        static public int ScriptRunVersion { get; protected set; }

        static public BrideVo.Data.DbHelper.SqlInfo SqlConnectionInfo { get; protected set; }

        /// <summary>
        /// This is the folder of the assembly that holds this code, which every path property
        /// builds on.
        /// </summary>
        public static string StartingDirectory
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        static public bool IsDeleteTmpFile { get; protected set; }

        static public CompileEvents CompileEvents { get; protected set; }
        static public ScriptEvents ScriptEvents { get; protected set; }

        static public WORKMODE WorkMode { get; protected set; }

        /// <summary>
        /// A value that does not parse as an integer, including an empty string for a missing key,
        /// leaves the previous value unchanged (0 if it was never set).
        /// </summary>
        private static void SetScriptVersion(string sConfig)
        {
            int iVersion;
            if (Int32.TryParse(sConfig, out iVersion))
                ScriptVersion = iVersion;
        }

        private static void SetSqliteVersion(string sConfig)
        {
            int iVersion;
            if (Int32.TryParse(sConfig, out iVersion))
                SqliteVersion = iVersion;
        }

        /// <summary>
        /// The value must be exactly "AssemblyName;ClassName"; any other number of parts leaves
        /// both properties unchanged. For example, "Store;Ns.Impl" sets the assembly to "Store" and
        /// the class to "Ns.Impl". The three methods below follow the same rule.
        /// </summary>
        private static void SetScriptStoreImp(string sConfig)
        {
            var kConfig = sConfig.Split(';');
            if (kConfig.Length != 2) return;
            ScriptStoreImpAssembly = kConfig[0];
            ScriptStoreImpClassName = kConfig[1];
        }
        private static void SetFolderScriptStoreImp(string sConfig)
        {
            var kConfig = sConfig.Split(';');
            if (kConfig.Length != 2) return;
            FolderStoreImpAssembly = kConfig[0];
            FolderStoreImpClassName = kConfig[1];
        }
        private static void SetVersionScriptStoreImp(string sConfig)
        {
            var kConfig = sConfig.Split(';');
            if (kConfig.Length != 2) return;
            VersionStoreImpAssembly = kConfig[0];
            VersionStoreImpClassName = kConfig[1];
        }
        private static void SetScriptRunVersion(string sConfig)
        {
            int iVersion;
            if (Int32.TryParse(sConfig, out iVersion))
                ScriptRunVersion = iVersion;
        }
        private static void SetDependentGraphImp(string sConfig)
        {
            var kConfig = sConfig.Split(';');
            if (kConfig.Length != 2) return;
            DependentGraphImpAssembly = kConfig[0];
            DependentGraphImpClassName = kConfig[1];
        }
        #endregion

        #region Preset database
        /// <summary>
        /// Maps a preset group id to its SQLite script database path; keys are compared ignoring
        /// case under the current culture.
        /// </summary>
        Dictionary<string, string> m_PresetDB = new Dictionary<string, string>(StringComparer.CurrentCultureIgnoreCase);

        /// <summary>
        /// Runs after the constructor has set up the store helpers. The dependent-graph helper
        /// receives this instance as its constructor argument. A failure to create it, including
        /// unset assembly or class names, is swallowed and leaves DependentGraphHelper null. Preset
        /// reads Preset.xml from UserDataDir, so that file must exist by now.
        /// </summary>
        private void InitConfig()
        {
            try
            {
                DependentGraphHelper = CreateInstance<IDependentGraph>(DependentGraphImpAssembly, DependentGraphImpClassName, this);
            }
            catch (Exception)
            {
                // allow running w/o the implication
                ;
            }
            // 預設檔
            Preset = new Preset(this);
            // Example: with StartingDirectory C:\App and preset id P1, the path stored is
            // C:\App\System\XSSystem\Bin\P1\P1_Script.sqlite.
            foreach (string sKey in Preset.GetIDList)
            {
                AddPresetDB(sKey,
                    string.Format("{0}\\System\\XSSystem\\Bin\\{1}\\{1}_Script.sqlite",
                            StartingDirectory, sKey));
            }
        }
        #endregion

        #region #region Dispose Pattern

        public bool IsDisposed { get; protected set; }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Counts down one reference taken through GetConfig or creation. Only when the count
        /// reaches zero does it mark the instance disposed, dispose the three store helpers and
        /// remove the registry entry, timing this as "logout". Earlier calls only decrement, and
        /// the writer lock is still released in finally. Once IsDisposed is set, later calls return
        /// at once.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed) return;

            // the registry's lock before LifeMutex, as GetConfig takes them: Eradicate needs its writer lock
            s_rw_lock.AcquireWriterLock(LoginTimeout);
            try
            {
                lock (LifeMutex)
                {
                    // If a reference remains, for example a count that goes from 2 to 1, nothing
                    // is released.
                    if (--ReferenceCount > 0) return;

                    IsDisposed = true;
                    using (new Utils.TimeMeasureLogger("logout", AppID, UserID))
                    {
                        if (disposing)
                        {
                            ScriptDocHelper?.Dispose();
                            FolderDocHelper?.Dispose();
                            VersionDocHelper?.Dispose();
                            // Calls Eradicate while this thread holds the registry writer lock;
                            // ReaderWriterLock lets the writer thread take the reader lock and
                            // upgrade again without blocking.
                            GlobalConfig.Eradicate(this.AppID, this.UserID);
                        }
                    }
                }
            }
            finally
            {
                s_rw_lock.ReleaseWriterLock();
            }
        }
        #endregion #region Dispose Pattern

        #region Login user

        /// <summary>
        /// Private, so instances come only from InitUser or InitPreset. Instance field initializers
        /// have run by now, so LifeMutex exists. The helpers are chosen by UserLevel, which is
        /// derived from the ids just assigned; level None creates no helpers. Then the version is
        /// read through the version helper.
        /// </summary>
        private GlobalConfig(string sAppId, string sUserId)
        {
            // init 3 helpers
            lock (LifeMutex)
            using (new Utils.TimeMeasureLogger("login", sAppId, sUserId))
            {
                IsDisposed = false;
                AppID = sAppId;
                UserID = sUserId;

                // Init 3 helpers 後再做下一步
                if (UserLevel == USERLEVEL.Preset)
                    InitAsPreset();
                else if (UserLevel == USERLEVEL.User)
                    InitAsUser();

                // 取得版本資訊
                var version_doc = VersionDocHelper?.FindVersionDoc(AppID, UserID, string.Empty);
                // The version falls back to the global SqliteVersion when there is no version
                // helper (level None) or no version document is found.
                if (version_doc == null)
                    this.UserSqliteVersion = GlobalConfig.SqliteVersion;
                else
                    this.UserSqliteVersion = version_doc.Version;

            }
        }

        /// <summary>
        /// The first login for a user creates the data directory and writes the embedded default
        /// Preset.xml into it, which InitConfig later reads. An existing directory is left as it
        /// is, even if Preset.xml is missing from it. The helpers come from the assembly and class
        /// names set by ConfigBase.
        /// </summary>
        protected void InitAsUser()
        {
            var target_path = UserDataDir;
            // init the preset file
            if (!Directory.Exists(target_path))
            {
                Utils.CreateDir(target_path);
                string res_name = "BrideVo.Common.Resources.Default.Preset.xml";

                Logger.LogInfo(string.Format("InitAsUser() Path:{0}\\Preset.xml", target_path));

                // The resource is read and written with code page 950 on both sides;
                // Preset.LoadXml reads the file with the same encoding.
                using (StreamWriter fs_obj = new StreamWriter(string.Format("{0}\\Preset.xml", target_path), false, Encoding.GetEncoding(950)))
                {
                    using (StreamReader sr = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(res_name), Encoding.GetEncoding(950)))
                    {
                        fs_obj.Write(sr.ReadToEnd());
                    }

                }
            }

            // login three helpers - default is SQLITE, these values can be set from "App.Config"
            ScriptDocHelper = CreateInstance<IScriptDocHelper>(ScriptStoreImpAssembly, ScriptStoreImpClassName);
            FolderDocHelper = CreateInstance<IFolderDocHelper>(FolderStoreImpAssembly, FolderStoreImpClassName);
            VersionDocHelper = CreateInstance<IVersionDocHelper>(VersionStoreImpAssembly, VersionStoreImpClassName);
        }
        /// <summary>
        /// Preset logins always use the fixed SQLite store classes and ignore the configured
        /// implementations.
        /// </summary>
        protected void InitAsPreset()
        {
            // login three helpers
            ScriptDocHelper = CreateInstance<IScriptDocHelper>("MideFenStoreSqlite", "XQScriptStore.ScriptDocHelperSqlite");
            FolderDocHelper = CreateInstance<IFolderDocHelper>("MideFenStoreSqlite", "XQScriptStore.FolderDocHelperSqlite");
            VersionDocHelper = CreateInstance<IVersionDocHelper>("MideFenStoreSqlite", "XQScriptStore.VersionDocHelperSqlite");
        }
        #endregion  Login user

        #region #region Instance variable
        /// <summary>
        /// In Single work mode this is entered by CreateWorkStage and not exited there.
        /// </summary>
        internal object WorkMutex = new object();
        internal object LifeMutex = new object();
        /// <summary>
        /// Starts at 1 for the reference handed out by creation; it is raised by Query and lowered
        /// by Dispose under LifeMutex.
        /// </summary>
        internal UInt16 ReferenceCount = 1;

        /// <summary>
        /// Holds one WorkInfo per thread; guarded by m_rw_lock.
        /// </summary>
        Dictionary<Thread, WorkInfo> m_work_map = new Dictionary<Thread, WorkInfo>();
        ReaderWriterLock m_rw_lock = new ReaderWriterLock();

        public Preset Preset { get; protected set; }
        public string AppID { get; protected set; }
        public string UserID { get; protected set; }


        public enum USERLEVEL : UInt16 { None = 0, Preset = 1, User = 2 };
        /// <summary>
        /// Derived on each read: both ids set gives User, only UserID gives Preset, and every other
        /// case (including AppID set with no UserID) gives None.
        /// </summary>
        public USERLEVEL UserLevel
        {
            get
            {
                // 除了登入 v0 DLL 的情境, 所有情境 User/Preset AppID, UserID 均不爲空.
                if (!string.IsNullOrEmpty(AppID) && !string.IsNullOrEmpty(UserID))
                    return USERLEVEL.User;
                else if (string.IsNullOrEmpty(AppID) && !string.IsNullOrEmpty(UserID))
                    return USERLEVEL.Preset;
                else
                    return USERLEVEL.None;
            }
        }

        /// <summary>
        /// Preset data shares the preset's bin directory; level None gives null.
        /// </summary>
        public string UserDataDir
        {
            get
            {
                if (UserLevel == USERLEVEL.Preset)
                {
                    return UserBinDir;
                }
                else if (UserLevel == USERLEVEL.User)
                {
                    return string.Format("{0}\\XS\\Data\\{1}\\{2}", StartingDirectory, AppID, UserID);
                }
                // this is v0 dll
                return null;
            }
        }

        public string UserBinDir
        {
            get
            {
                if (UserLevel == USERLEVEL.Preset)
                {
                    return string.Format("{0}\\System\\XSSystem\\Bin\\{1}",
                                StartingDirectory, UserID);
                }
                else if (UserLevel == USERLEVEL.User)
                {
                    return string.Format("{0}\\XS\\Bin\\User\\{1}\\{2}",
                                StartingDirectory, AppID, UserID);
                }
                // this is v0 dll
                return null;
            }
        }

        /// <summary>
        /// When UserBinDir is null (level None), string.Format renders it as empty and this yields
        /// "\DLL".
        /// </summary>
        public string UserDllDir
        {
            get
            {
                return string.Format("{0}\\DLL", UserBinDir);
            }
        }


        /// <summary>
        /// Every user shares the global temporary directory.
        /// </summary>
        public string UserTempDir
        {
            get
            {
                return TempDir;
            }
        }

        /// <summary>
        /// Example: the user APP1/U1 gives {start}\XS\Data\APP1\U1\APP1_U1_Script.sqlite, and
        /// preset P1 gives {start}\System\XSSystem\Bin\P1\P1_Script.sqlite, which is the same path
        /// InitConfig records for P1.
        /// </summary>
        public string UserDbPath
        {
            get
            {
                if (UserLevel == USERLEVEL.Preset)
                {
                    return string.Format("{0}\\{1}_Script.sqlite",
                            UserDataDir, UserID);
                }
                else if (UserLevel == USERLEVEL.User)
                {
                    return string.Format("{0}\\{1}_{2}_Script.sqlite",
                            UserDataDir, AppID, UserID);
                }
                // this is v0 dll
                return null;
            }
        }

        public IScriptDocHelper ScriptDocHelper { get; protected set; }
        public IFolderDocHelper FolderDocHelper { get; protected set; }
        public IVersionDocHelper VersionDocHelper { get; protected set; }
        public IDependentGraph DependentGraphHelper { get; protected set; }

        public int UserSqliteVersion { get; protected set; }

        #endregion

        #region # Functions

        /// <summary>
        /// Throws KeyNotFoundException when the group id was not in Preset.xml.
        /// </summary>
        public string GetPresetDbPath(string sGroupName)
        {
            return m_PresetDB[sGroupName];
        }

        /// <summary>
        /// When an id repeats, the first path is kept.
        /// </summary>
        private void AddPresetDB(string sGroupName, string sPath)
        {
            if (!m_PresetDB.ContainsKey(sGroupName))
                m_PresetDB.Add(sGroupName, sPath);
        }

        // since the config object is a singleton,
        // the WorkInfo needs to be Thread-bound.
        public WorkInfo CreateWorkStage()
        {
            try
            {
                // Only in Single mode, this waits up to LoginTimeout for WorkMutex and keeps it
                // after returning. Monitor is re-entrant, so repeated calls from the same thread
                // succeed, and each one adds a level that needs its own Exit. On timeout it throws
                // with the thread id in the message.
                if (WorkMode == WORKMODE.Single
                    && !Monitor.TryEnter(this.WorkMutex, LoginTimeout))
                    throw new ApplicationException(string.Format("{0} 建立工作逾時。",
                                                        System.Threading.Thread.CurrentThread.ManagedThreadId));

                m_rw_lock.AcquireReaderLock(LoginTimeout);
                try
                {
                    // A thread that already has a stage gets the same object back, and its working
                    // directory is left unchanged.
                    if (m_work_map.ContainsKey(Thread.CurrentThread))
                    {
                        return m_work_map[Thread.CurrentThread];
                    }
                    var lockObj = m_rw_lock.UpgradeToWriterLock(LoginTimeout);
                    try
                    {
                        // A new stage starts in the shared temporary directory.
                        var PageStep = new WorkInfo(this);
                        PageStep.WorkingDirectory = UserTempDir;
                        m_work_map[Thread.CurrentThread] = PageStep;
                        return PageStep;
                    }
                    finally
                    {
                        m_rw_lock.DowngradeFromWriterLock(ref lockObj);
                    }
                }
                finally
                {
                    m_rw_lock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                throw;
            }
        }

        /// <summary>
        /// This overrides the working directory even on a stage the thread already had, and creates
        /// that directory.
        /// </summary>
        public WorkInfo CreateWorkStage(string sWorkDirectory)
        {
            var PageStep = CreateWorkStage();
            PageStep.WorkingDirectory = sWorkDirectory;

            Utils.CreateDir(PageStep.WorkingDirectory);
            return PageStep;
        }

        /// <summary>
        /// Removes only the calling thread's stage and leaves WorkMutex as it is; a thread without
        /// a stage returns quietly.
        /// </summary>
        public void EradicateWorkStage()
        {
            try
            {
                m_rw_lock.AcquireReaderLock(LoginTimeout);
                try
                {
                    if (!m_work_map.ContainsKey(Thread.CurrentThread))
                        return;
                    var lockObj = m_rw_lock.UpgradeToWriterLock(LoginTimeout);
                    try
                    {
                        m_work_map.Remove(Thread.CurrentThread);
                    }
                    finally
                    {
                        m_rw_lock.DowngradeFromWriterLock(ref lockObj);
                    }
                }
                finally
                {
                    m_rw_lock.ReleaseReaderLock();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex);
                throw;
            }
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2}", AppID, UserID, ReferenceCount);
        }
        #endregion #region Functions

        #region Thread <-> PageStep

        /// <summary>
        /// A thread without a stage gets null: the KeyNotFoundException is logged and swallowed, as
        /// is a lock timeout.
        /// </summary>
        public WorkInfo CurrentWork
        {
            get
            {
                try
                {
                    m_rw_lock.AcquireReaderLock(LoginTimeout);
                    try
                    {
                        return m_work_map[Thread.CurrentThread];
                    }
                    finally
                    {
                        m_rw_lock.ReleaseReaderLock();
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    return null;
                }
            }
        }
        #endregion //#region Thread <-> PageStep

        public enum WORKMODE : UInt16 { Multi = 0, Single = 1 };

        #region ConfigBase 參數區

        /// <summary>
        /// 取出連結字串時使用此屬性名稱
        /// </summary>
        private static string m_ConfigFileName { get; set; }

        /// <summary>
        /// This only stores the name; GetConfig builds a new ConfigBase right after calling it.
        /// </summary>
        protected static void SetConfigFileName(string sConfigFileName)
        {
            m_ConfigFileName = sConfigFileName;
        }
        #endregion ConfigBase 參數區

        #region ConfigBase Class
        /// <summary>
        /// Its constructor does the work: it writes GlobalConfig's static settings and stores
        /// nothing in itself.
        /// </summary>
        private class ConfigBase : IDisposable
        {
            protected bool disposed;
            /// <summary>
            /// A non-empty name is resolved against the folder of this assembly's CodeBase and read
            /// as a mapped config file. If that file does not exist, no setting changes and earlier
            /// values stay. An empty name reads the process config instead. Missing keys fall back
            /// to defaults: empty strings, DeleteTmpFile true, Multi work mode, empty events, and
            /// SQL info left unset.
            /// </summary>
            public ConfigBase(string m_ConfigFileName = null)
            {
                try
                {
                    if (!string.IsNullOrEmpty(m_ConfigFileName))
                    {
                        // 擴充參數
                        Uri pathUri = new Uri(Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath));
                        // 建立 ExeConfigurationFileMap
                        ExeConfigurationFileMap ecf = new ExeConfigurationFileMap();
                        // 指定設定檔路徑
                        ecf.ExeConfigFilename = Path.Combine(pathUri.LocalPath, m_ConfigFileName);
                        // 從 ExeConfigurationFileMap 開啟你要讀取的設定檔
                        Configuration config = System.Configuration.ConfigurationManager.OpenMappedExeConfiguration(ecf, ConfigurationUserLevel.None);

                        // From here on this branch reads the named file, using the same keys and
                        // defaults as the else branch below.
                        if (config.HasFile)
                        {
                            // 取出 appSettings Section
                            AppSettingsSection appSetting = config.GetSection("appSettings") as AppSettingsSection;

                            // 取出參數值
                            GlobalConfig.ErrMsgCulture = appSetting.Settings["ErrorMsg"] == null ? "" : appSetting.Settings["ErrorMsg"].Value;
                            // Only the exact lower-case value "true" enables deletion; "True" or
                            // "1" turn it off.
                            GlobalConfig.IsDeleteTmpFile = (appSetting.Settings["DeleteTmpFile"] == null ? "true" : appSetting.Settings["DeleteTmpFile"].Value).Equals("true");
                            SetScriptStoreImp(appSetting.Settings["StoreImp"] == null ? "" : appSetting.Settings["StoreImp"].Value);
                            SetFolderScriptStoreImp(appSetting.Settings["FolderStoreImp"] == null ? "" : appSetting.Settings["FolderStoreImp"].Value);
                            SetVersionScriptStoreImp(appSetting.Settings["VersionStoreImp"] == null ? "" : appSetting.Settings["VersionStoreImp"].Value);
                            SetScriptVersion(appSetting.Settings["ScriptVersion"] == null ? "" : appSetting.Settings["ScriptVersion"].Value);
                            SetSqliteVersion(appSetting.Settings["SqliteVersion"] == null ? "" : appSetting.Settings["SqliteVersion"].Value);
                            SetDependentGraphImp(appSetting.Settings["DependentGraphImp"] == null ? "" : appSetting.Settings["DependentGraphImp"].Value);
                            SetScriptRunVersion(appSetting.Settings["ScriptRunVersion"] == null ? "" : appSetting.Settings["ScriptRunVersion"].Value);

                            // xs_config.xml 如果未特別註記即是採用 Multi(正常) 的模式，
                            // 如果指定爲 Single 特別模式設計在 WorkInfo.Dispose 裏面執行 
                            WORKMODE kWorkMode = WORKMODE.Multi;
                            if (appSetting.Settings["WorkMode"] != null)
                            {
                                // Enum.Parse accepts the name ("Single") or the number ("1") and
                                // is case-sensitive; any other value throws out of the
                                // constructor.
                                kWorkMode = (WORKMODE)Enum.Parse(
                                    typeof(WORKMODE), appSetting.Settings["WorkMode"].Value);
                            }
                            GlobalConfig.WorkMode = kWorkMode;

                            // compile event 規劃
                            var kSections = new System.Xml.XmlDocument();
                            // The event sections are read as raw XML from the mapped file, because
                            // this branch cannot read them through
                            // ConfigurationManager.GetSection.
                            kSections.Load(config.FilePath);
                            var kCompileEvents = kSections.SelectSingleNode("/configuration/CompileEvents");
                            GlobalConfig.CompileEvents = kCompileEvents == null ? EventBase<CompileEvents>.Empty
                                : (CompileEvents)new CompileEvents().Create(null, null, kCompileEvents);

                            var kScriptEvents = kSections.SelectSingleNode("/configuration/ScriptEvents");
                            GlobalConfig.ScriptEvents = kScriptEvents == null ? EventBase<ScriptEvents>.Empty
                                : (ScriptEvents)new ScriptEvents().Create(null, null, kScriptEvents);

                            // sql database info
                            string[] strSqlDBs = (appSetting.Settings["SqlDB"] == null ? "" : appSetting.Settings["SqlDB"].Value).Split(';');
                            // The value needs exactly four ';'-separated "key=value" parts, taken
                            // by position (server, database, user, password); the keys themselves
                            // are not checked. Any other count leaves SqlConnectionInfo as it was.
                            if (strSqlDBs.Length == 4)
                            {
                                BrideVo.Data.DbHelper.SqlInfo SqlConnInfo = new BrideVo.Data.DbHelper.SqlInfo();
                                // Only the text between the first and second '=' is kept, so a
                                // server, database or user value that contains '=' is cut short.
                                SqlConnInfo.Server = strSqlDBs[0].Split('=')[1];
                                SqlConnInfo.DbName = strSqlDBs[1].Split('=')[1];
                                SqlConnInfo.UserID = strSqlDBs[2].Split('=')[1];
                                // A split limited to 2 keeps every '=' after the first, so a
                                // password such as "a=b" stays whole.
                                SqlConnInfo.Password = strSqlDBs[3].Split(new[] { '=' }, 2)[1];
                                // The default is 5; a value that is not a number throws
                                // FormatException.
                                SqlConnInfo.Timeout = int.Parse(appSetting.Settings["SqlTimeOut"] == null ? "5" : appSetting.Settings["SqlTimeOut"].Value);
                                GlobalConfig.SqlConnectionInfo = SqlConnInfo;
                            }

                        }
                    }
                    else
                    {
                        // ConfigUtil reads the same keys from the running application's own config
                        // file.
                        GlobalConfig.ErrMsgCulture = ConfigUtil.GetValue("ErrorMsg");
                        GlobalConfig.IsDeleteTmpFile = ConfigUtil.GetValue("DeleteTmpFile", "true").Equals("true");
                        SetScriptStoreImp(ConfigUtil.GetValue("StoreImp"));
                        SetFolderScriptStoreImp(ConfigUtil.GetValue("FolderStoreImp"));
                        SetVersionScriptStoreImp(ConfigUtil.GetValue("VersionStoreImp"));
                        SetScriptVersion(ConfigUtil.GetValue("ScriptVersion"));
                        SetSqliteVersion(ConfigUtil.GetValue("SqliteVersion"));
                        SetDependentGraphImp(ConfigUtil.GetValue("DependentGraphImp"));
                        SetScriptRunVersion(ConfigUtil.GetValue("ScriptRunVersion"));

                        // xs_config.xml 如果未特別註記即是採用 Multi(正常) 的模式，
                        // 如果指定爲 Single 特別模式設計在 WorkInfo.Dispose 裏面執行 
                        WORKMODE kWorkMode = WORKMODE.Multi;
                        // The work mode is read straight from ConfigurationManager.AppSettings and
                        // parsed the same way as in the file branch.
                        if (System.Configuration.ConfigurationManager.AppSettings["WorkMode"] != null)
                        {
                            kWorkMode = (WORKMODE)Enum.Parse(
                                typeof(WORKMODE), System.Configuration.ConfigurationManager.AppSettings["WorkMode"]);
                        }
                        GlobalConfig.WorkMode = kWorkMode;

                        // compile event 規劃
                        GlobalConfig.CompileEvents =
                            System.Configuration.ConfigurationManager.GetSection("CompileEvents") as CompileEvents
                            ?? EventBase<CompileEvents>.Empty;

                        GlobalConfig.ScriptEvents =
                            System.Configuration.ConfigurationManager.GetSection("ScriptEvents") as ScriptEvents
                            ?? EventBase<ScriptEvents>.Empty;

                        // sql database info
                        string[] strSqlDBs = ConfigUtil.GetValue("SqlDB").Split(';');
                        if (strSqlDBs.Length == 4)
                        {
                            BrideVo.Data.DbHelper.SqlInfo SqlConnInfo = new BrideVo.Data.DbHelper.SqlInfo();
                            SqlConnInfo.Server = strSqlDBs[0].Split('=')[1];
                            SqlConnInfo.DbName = strSqlDBs[1].Split('=')[1];
                            SqlConnInfo.UserID = strSqlDBs[2].Split('=')[1];
                            SqlConnInfo.Password = strSqlDBs[3].Split(new[] { '=' }, 2)[1];
                            SqlConnInfo.Timeout = ConfigUtil.GetIntValue("SqlTimeOut", 5);
                            GlobalConfig.SqlConnectionInfo = SqlConnInfo;
                        }

                    }

                }
                catch (System.Exception)
                {
                    throw;
                }
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            /// <summary>
            /// Only sets the flag; the class holds no resources of its own.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (disposed)
                    return;

                disposed = true;

            }
        }
        #endregion ConfigBase Class
    }
}
