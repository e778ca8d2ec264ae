using System.Collections.Generic;

namespace Discovery.AI
{
    /// <summary>
    /// Min-queue of key/value pairs ordered by key; pairs with equal keys leave in the order they
    /// were added. Declared here so that inside Discovery.AI it is found before
    /// System.Collections.Generic.PriorityQueue.
    /// </summary>
    public class PriorityQueue<TKey, TValue>
    {
        // One FIFO list of values per distinct key.
        private SortedDictionary<TKey, List<TValue>> mBuckets;
        private int mCount;

        public PriorityQueue()
        {
            mBuckets = new SortedDictionary<TKey, List<TValue>>(Comparer<TKey>.Default);
            mCount = 0;
        }

        public int Count
        {
            get { return mCount; }
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            List<TValue> bucket;
            if (!mBuckets.TryGetValue(item.Key, out bucket))
            {
                bucket = new List<TValue>();
                mBuckets.Add(item.Key, bucket);
            }
            bucket.Add(item.Value);
            mCount++;
        }

        /// <summary>
        /// Removes the earliest added pair with this key and an equal value; false if there is
        /// none.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            List<TValue> bucket;
            if (!mBuckets.TryGetValue(item.Key, out bucket))
            {
                return false;
            }

            EqualityComparer<TValue> comparer = EqualityComparer<TValue>.Default;
            for (int i = 0; i < bucket.Count; i++)
            {
                if (comparer.Equals(bucket[i], item.Value))
                {
                    bucket.RemoveAt(i);
                    if (bucket.Count == 0)
                    {
                        mBuckets.Remove(item.Key);
                    }
                    mCount--;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes and returns the value with the lowest key. Throws InvalidOperationException
        /// when the queue is empty.
        /// </summary>
        public TValue DequeueValue()
        {
            if (mCount == 0)
            {
                throw new System.InvalidOperationException("The priority queue is empty.");
            }

            KeyValuePair<TKey, List<TValue>> lowest = default(KeyValuePair<TKey, List<TValue>>);
            foreach (KeyValuePair<TKey, List<TValue>> entry in mBuckets)
            {
                lowest = entry;
                break;
            }

            List<TValue> bucket = lowest.Value;
            TValue value = bucket[0];
            bucket.RemoveAt(0);
            if (bucket.Count == 0)
            {
                mBuckets.Remove(lowest.Key);
            }
            mCount--;
            return value;
        }
    }
}
