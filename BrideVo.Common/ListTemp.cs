/*
 * Wraps a List or an IDictionary in base classes whose add, lookup and indexer members are
 * virtual, so derived collections can change those rules while counting, removing, clearing and
 * enumerating go straight to the inner container. The list's item indexer finds an item by default
 * equality; on set it replaces the match in place or appends through Add, so a derived Add also
 * governs that path. AddRange also routes every item through Add. The dictionary base can take a
 * key comparer; its Add throws on a duplicate key, while its indexer set overwrites.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BrideVo.Common
{
    /// <summary>
    /// 列表基類：子類以 virtual 成員改寫加入、查找與索引
    /// </summary>
    public class ListTemp<T> : IEnumerable<T>
    {
        protected List<T> m_container;

        public ListTemp()
        {
            m_container = new List<T>();
        }

        public ListTemp(IEnumerable<T> collection)
        {
            m_container = new List<T>(collection);
        }

        public int Count
        {
            get { return m_container.Count; }
        }

        public virtual T this[int index]
        {
            get { return m_container[index]; }
            set { m_container[index] = value; }
        }

        public virtual T this[T item]
        {
            // Find is virtual, so a derived class can change this lookup; in the base class it
            // returns default(T) when nothing matches.
            get { return Find(x => EqualityComparer<T>.Default.Equals(x, item)); }
            set
            {
                // If the item is missing, value goes through Add so any override applies; if it is
                // found, value replaces it at the same index without calling Add.
                var index = IndexOf(item);
                if (index < 0)
                    Add(value);
                else
                    m_container[index] = value;
            }
        }

        public virtual void Add(T item)
        {
            m_container.Add(item);
        }

        public virtual void AddRange(IEnumerable<T> collection)
        {
            foreach (var item in collection)
                Add(item);
        }

        /// <summary>
        /// Insert writes straight to the container and does not call Add, so an override of Add is
        /// not applied here.
        /// </summary>
        public void Insert(int index, T item)
        {
            m_container.Insert(index, item);
        }

        public virtual T Find(Predicate<T> match)
        {
            return m_container.Find(match);
        }

        public int IndexOf(T item)
        {
            return m_container.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return m_container.Contains(item);
        }

        public bool Remove(T item)
        {
            return m_container.Remove(item);
        }

        public void Clear()
        {
            m_container.Clear();
        }

        public void Sort(Comparison<T> comparison)
        {
            m_container.Sort(comparison);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return m_container.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// 字典基類：子類以 virtual Add 改寫加入規則
    /// </summary>
    public class DictionaryTemp<K, V> : IEnumerable<KeyValuePair<K, V>>
    {
        /// <summary>
        /// Protected and typed as the interface, so a derived class can assign another dictionary
        /// implementation.
        /// </summary>
        protected IDictionary<K, V> m_container;

        public DictionaryTemp()
        {
            m_container = new Dictionary<K, V>();
        }

        public DictionaryTemp(IEqualityComparer<K> comparer)
        {
            m_container = new Dictionary<K, V>(comparer);
        }

        public int Count
        {
            get { return m_container.Count; }
        }

        public ICollection<K> Keys
        {
            get { return m_container.Keys; }
        }

        public virtual V this[K key]
        {
            get { return m_container[key]; }
            // Setting an existing key overwrites it, whereas Add throws on a duplicate; the setter
            // does not go through the virtual Add.
            set { m_container[key] = value; }
        }

        public virtual void Add(K key, V value)
        {
            m_container.Add(key, value);
        }

        public bool ContainsKey(K key)
        {
            return m_container.ContainsKey(key);
        }

        public bool Remove(K key)
        {
            return m_container.Remove(key);
        }

        public void Clear()
        {
            m_container.Clear();
        }

        public IEnumerator<KeyValuePair<K, V>> GetEnumerator()
        {
            return m_container.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
