/*
 * Maps sorted keys to values for floor lookups. Add keeps parallel key and value lists in
 * ascending key order, Build copies them into arrays, and GetFloorIndex binary-searches those
 * arrays, so a lookup sees only what was added before the last Build. The int and float subclasses
 * take the floor index and the index after it to return two neighbouring values and an
 * interpolation fraction.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SollaRio.Container
{
    public class BinaryArray<K, T> where K : System.IComparable
    {
        private List<K> mKeyList;
        private List<T> mValueList;
        
        private K[] mKeyArray;
        private T[] mValueArray;
        
        private int mCurrIndex;
        private int mCurrSize;

       
        public BinaryArray()
        {
            mKeyList = new List<K>();
            mValueList = new List<T>();
        }

        public K[] KeyArray { get { return mKeyArray; } }
        public T[] ValueArray { get { return mValueArray; } }


        /// <summary>
        /// A linear scan inserts before the first key that compares as 1 (greater), so equal keys
        /// keep their insertion order: adding 20, 10, 20 gives keys 10, 20, 20.
        /// </summary>
        public void Add(K key, T val)
        {
            int index = 0;
            foreach (K tmpKey in mKeyList)
            {
                if (tmpKey.CompareTo(key) == 1)
                    break;
                else
                    index++;
            }

            mKeyList.Insert(index, key);
            mValueList.Insert(index, val);              
        }

        public void Build()
        {
            mKeyArray = mKeyList.ToArray();
            mValueArray = mValueList.ToArray();
            mCurrSize = mKeyArray.Length;
        }

        /// <summary>
        /// Returns the index of the last key not above key; a key below every key also gets 0, and
        /// -1 comes back only when nothing was built. For keys 10, 20, 30, 40 and key 25, the
        /// midpoint 2 (30) is higher so max becomes 2, index 1 (20) is lower so min becomes 1, the
        /// range closes, and 1 is returned.
        /// </summary>
        public int GetFloorIndex(K key) //inlcude
        {
            if (mCurrSize == 0)
                return -1;

            // out of range check
            if (key.CompareTo(mKeyArray[mCurrSize-1]) >= 0)
                return mCurrSize - 1;

            mCurrIndex = mCurrSize / 2;
            int min = 0;
            int max = mCurrSize-1;
            while (max - min > 1)
            {
                int result = key.CompareTo(mKeyArray[mCurrIndex]);
                if (result == -1)
                {
                    max = mCurrIndex;
                    mCurrIndex = max - (max - min)/2;
                }
                else if (result == 1)
                {
                    min = mCurrIndex;
                    mCurrIndex = min + (max - min) / 2;
                }
                else
                {
                    return mCurrIndex;
                }
            }
            return min;
        }

        public T Search(K key)
        {
            int index = GetFloorIndex(key);
            if (index == -1)
                return default(T);

            return mValueArray[index];
        }

    }


    public class BinaryIntArray<T> : BinaryArray<int, T> where T : new()
    {
        public BinaryIntArray()
        {
        }

        // this one does not check boundaries
        // returns an interval near the prefered times
        public void GetInterpolatorsByKey(int key, out T a, out T b, out float t)
        {
            // At or past the last key both values are the last one and t is 1. Keys 10 and 20 with
            // key 15 give t 0.5, and key 5 gives t -0.5 because the lower end is not clamped.
            int i0 = GetFloorIndex(key);

            int i1 = i0 + 1;
            int count = KeyArray.Length;
            if (i1 == count)
                i1 = count - 1;

            a = ValueArray[i0];
            b = ValueArray[i1];

            int k0 = KeyArray[i0];
            int k1 = KeyArray[i1];

            if (k0.CompareTo(k1) == 0)
                t = 1.0f;
            else
                t = (float)(key - k0) / (float)(k1 - k0);
        }

    }

    public class BinaryFloatArray<T> : BinaryArray<float, T> where T : new()
    {
        public BinaryFloatArray() 
        {
        }

        // this one does not check boundaries
        // returns an interval near the prefered times
        public void GetInterpolatorsByKey(float key, out T a, out T b, out float t)
        {
            // The selection is the same as in the int version, but the fraction is computed in
            // float arithmetic.
            int i0 = GetFloorIndex(key);

            int i1 = i0 + 1;
            int count = KeyArray.Length;
            if (i1 == count)
                i1 = count - 1;

            a = ValueArray[i0];
            b = ValueArray[i1];

            float k0 = KeyArray[i0];
            float k1 = KeyArray[i1];

            if (k0.CompareTo(k1) == 0)
                t = 1.0f;
            else
                t = (key - k0) / (k1 - k0);
        }

    }


}
