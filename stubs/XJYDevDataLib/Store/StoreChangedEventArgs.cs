// Stand-in for XJYDevDataLib.Store.StoreEventHandler and StoreChangedEventArgs (unpublished), written from their caller
// (XQScriptStore.StoreSqlite.SendStoreChanged): the queue state, the command that changed the store, and up to four parameters.
using System;

namespace XJYDevDataLib.Store
{
    public delegate void StoreEventHandler(object sender, StoreChangedEventArgs e);

    public class StoreChangedEventArgs : EventArgs
    {
        public StoreChangedEventArgs(int queueCount, int queueCapacity, object command, object param1, object param2, object param3, object param4)
        {
            QueueCount = queueCount;
            QueueCapacity = queueCapacity;
            Command = command;
            Params = new[] { param1, param2, param3, param4 };
        }

        public int QueueCount { get; }
        public int QueueCapacity { get; }
        public object Command { get; }
        public object[] Params { get; }
    }
}
