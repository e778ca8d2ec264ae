/*
 * Fixed-size pool of objects created up front. New hands out the instance in the first free slot,
 * and Delete frees a slot by reference. When every slot is taken, New returns one shared spare
 * instance that belongs to no slot and that Delete ignores. New and Delete both raise a version
 * counter that the enumerator checks, so the pool cannot change during enumeration, which yields
 * only instances in use.
 */
using System;
namespace SollaRio.Container
{

    using System.Collections;
    using System.Collections.Generic;

    public class InstancesPool<T> : IEnumerable<T> where T : class, new()
    {
        private T[] m_instances;
        private bool[] m_used;
        private int m_version;
        /// <summary>
        /// Spare object that New returns when the pool is full; the same object comes back each
        /// time, so those callers share it.
        /// </summary>
        private T m_dummyInstance = new T();

        public InstancesPool(int capacity)
        {
            m_instances = new T[capacity];
            m_used = new bool[capacity];

            for (int i = 0; i < capacity; ++i)
                m_instances[i] = new T();
        }


        // explicit interface IEnumerable implementations
        IEnumerator<T> IEnumerable<T>.GetEnumerator() { return new Enumerator(this); }
        IEnumerator IEnumerable.GetEnumerator() { return new Enumerator(this); }

        public int Capacity
        {
            get { return m_instances.Length; }
        }

        public T this[int index]
        {
            get
            {
                // A free slot reads as null even though an instance is stored there.
                if (!m_used[index])
                    return null;
                return m_instances[index];
            }
        }

        public T New()
        {
            // The version changes even when nothing is handed out, so any call to New invalidates
            // open enumerators.
            ++m_version;

            for (int i = 0; i < m_instances.Length; ++i)
                if (!m_used[i])
                {
                    m_used[i] = true;
                    return m_instances[i];
                }

            return m_dummyInstance;
        }

        public void Delete(T instance)
        {
            ++m_version;

            if (instance == m_dummyInstance)
                return;

            // Matching is by reference; an instance that is not in the pool, or whose slot is
            // already free, falls through to the exception.
            for (int i = 0; i < m_instances.Length; ++i)
                if (m_instances[i] == instance)
                    if (m_used[i])
                    {
                        m_used[i] = false;
                        return;
                    }

            throw new Exception("Instance not found.");
        }

        public Enumerator GetEnumerator() { return new Enumerator(this); }

        #region Enumerator
        public struct Enumerator : IEnumerator<T>
        {
            private InstancesPool<T> m_collection;
            private T m_current;
            private int m_index;
            private int m_version;

            internal Enumerator(InstancesPool<T> collection)
            {
                m_collection = collection;
                m_current = null;
                m_index = 0;
                // Snapshot of the pool version, compared on every MoveNext and Reset.
                m_version = collection.m_version;
            }

            //IEnumerator
            object IEnumerator.Current { get { return m_current; } }

            // IEnumerator<T>
            public T Current
            {
                get { return m_current; }
            }

            // IDispossible
            public void Dispose()
            {
            }

            public bool MoveNext()
            {
                if (m_collection.m_version != m_version)
                    throw new System.InvalidOperationException("InstancesPool was modified, enumeration cannot continue.");

                // Free slots are skipped; m_index is left past the returned slot so the next call
                // resumes after it.
                while (m_index < m_collection.m_instances.Length)
                {
                    if (m_collection.m_used[m_index])
                    {
                        m_current = m_collection.m_instances[m_index];
                        ++m_index;
                        return true;
                    }
                    ++m_index;
                }
                m_current = null;
                return false;
            }

            public void Reset()
            {
                if (m_collection.m_version != m_version)
                    throw new System.InvalidOperationException("InstancesPool was modified, enumeration cannot continue.");

                m_index = 0;
                m_current = null;
            }

        }
        #endregion

    }
}
