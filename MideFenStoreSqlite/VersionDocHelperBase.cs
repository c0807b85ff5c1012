/*
 * Base class for version storage helpers: subclasses implement find, insert and update of a
 * VersionDoc, and Dispose only raises IsDisposed.
 */
using BrideVo.Script;

namespace XQScriptStore
{
    /// <summary>
    /// 版本存取的基類
    /// </summary>
    public abstract class VersionDocHelperBase : IVersionDocHelper
    {
        public bool IsDisposed { get; protected set; }

        public virtual void Dispose()
        {
            // Overrides that free resources should call this so IsDisposed reads true.
            IsDisposed = true;
        }

        public abstract VersionDoc FindVersionDoc(string sAppID, string sUserID, string sGroup);
        public abstract void InsertVersion(string sAppID, string sUserID, string sGroup, VersionDoc version);
        public abstract void UpdateVersion(string sAppID, string sUserID, string sGroup, VersionDoc version);
    }
}
