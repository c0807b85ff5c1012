// Stand-in for DJLibrary.JQueue.DJQueue<T> (the maker's unpublished library), written from its callers:
// a thread-safe bounded queue whose Dequeue waits for an item.
using System.Collections.Concurrent;

namespace DJLibrary.JQueue
{
    public class DJQueue<T>
    {
        private readonly BlockingCollection<T> m_queue;

        public DJQueue(int nCapacity = 10000)
        {
            Capacity = nCapacity;
            m_queue = new BlockingCollection<T>(nCapacity);
        }

        public int Count
        {
            get { return m_queue.Count; }
        }

        public int Capacity { get; }

        public T Dequeue()
        {
            return m_queue.Take();
        }
    }
}
