/*
 * Set built on a Dictionary whose keys are the members and whose short values are never read.
 */
namespace SollaRio.Container
{
    using System.Collections;
    using System.Collections.Generic;

    public class HashSet<T> : IEnumerable, ICollection<T>, IEnumerable<T>
    {
        Dictionary<T, short> _dict;

        public HashSet(int capacity)
        {
            _dict = new Dictionary<T, short>(capacity);
        }

        public HashSet() 
        {
            _dict = new Dictionary<T, short>();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _dict.Keys.GetEnumerator();
        }

        public void Add(T item)
        {
            // Dictionary.Add throws ArgumentException on a duplicate, so adding an existing member
            // fails instead of being ignored.
            _dict.Add(item, 0);
        }
        public void Clear()
        {
            _dict.Clear();
        }

        public bool Contains(T item)
        {
            return _dict.ContainsKey(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _dict.Keys.CopyTo(array, arrayIndex);
        }

        public bool Remove(T item)
        {
            return _dict.Remove(item);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _dict.Keys.GetEnumerator();
        }

        public int Count { get { return _dict.Keys.Count; } }
        public bool IsReadOnly { get { return false; } }

    }
}
