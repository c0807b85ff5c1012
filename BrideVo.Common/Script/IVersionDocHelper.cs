/*
 * Disposable contract to find, insert and update one VersionDoc per app ID, user ID and group
 * scope.
 */
using System;

namespace BrideVo.Script
{
    public interface IVersionDocHelper : IDisposable
    {
        bool IsDisposed { get; }
        //Select methods
        VersionDoc FindVersionDoc(string sAppID, string sUserID, string sGroup);

        //Insert methods
        void InsertVersion(string sAppID, string sUserID, string sGroup, VersionDoc folder);

        //Update methods
        void UpdateVersion(string sAppID, string sUserID, string sGroup, VersionDoc version);
    }
}
