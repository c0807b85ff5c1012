// Stand-in for DJLibrary.Collector.Unilities.Thread<T> (the maker's unpublished library), written from its callers:
// a named background thread that takes each item of a DJQueue<T> and hands it to a handler; a failing item is logged.
using System;
using DJLibrary.JQueue;
using DJLibrary.Log;

namespace DJLibrary.Collector.Unilities
{
    public class Thread<T>
    {
        private readonly DJQueue<T> m_queue;
        private readonly Action<T> m_handler;
        private readonly System.Threading.Thread m_thread;

        public Thread(DJQueue<T> queue, Action<T> handler, string sName)
        {
            m_queue = queue;
            m_handler = handler;
            m_thread = new System.Threading.Thread(Run) { Name = sName, IsBackground = true };
        }

        public void Start()
        {
            m_thread.Start();
        }

        private void Run()
        {
            while (true)
            {
                var item = m_queue.Dequeue();
                try
                {
                    m_handler(item);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                }
            }
        }
    }
}
