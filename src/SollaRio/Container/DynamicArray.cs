/*
 * Growable array that exposes its backing store. Add doubles capacity when the array is full, the
 * Capacity setter never goes below four slots or the current count, and Array returns the whole
 * buffer, including slots past Count.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace SollaRio.Container
{
    public class DynamicArray<T>
    {

        public DynamicArray() : this(0) { }
        public DynamicArray(int capacity)
        {
            Capacity = capacity;
        }
        public DynamicArray(IEnumerable<T> items) {
            Capacity = items.Count();
            foreach (var item in items)
                Add(item);
        }


        public int Capacity
        {
            get
            {
                return m_array.Length;
            }

            set
            {
                // Because of this clamp, DynamicArray(0) still allocates four slots, and a request
                // for fewer slots than Count cannot cut off stored items.
                value = Math.Max(value, Math.Max(MinCapacity, m_count));
                if (m_array != null && value == Capacity)
                    return;

                T[] newArray = new T[value];
                if (m_array != null)
                    System.Array.Copy(m_array, 0, newArray, 0, m_count);

                m_array = newArray;
            }
        }

        public int Count
        {
            get { return m_count; }
        }

        public T[] Array
        {
            get { return m_array; }
        }

        public void Add(T item)
        {
            if (m_count >= Capacity)
                Capacity = Capacity * 2;

            m_array[m_count++] = item;
        }

        public void AddRange(IEnumerable<T> items)
        {
            var col = items as ICollection;
            if (col != null)
            {
                // The buffer is sized once to fit the collection's count, and then items are
                // copied straight in without a capacity check for each one.
                Capacity = Count + col.Count;
                foreach (var item in items)
                    m_array[m_count++] = item;
            }
            else
            {
                foreach (var item in items)
                    Add(item);
            }
        }

        public void RemoveAtEnd()
        {
            if (m_count <= 0)
                throw new IndexOutOfRangeException();

            // RemoveAtEnd and Clear only move the count; the old items stay in the buffer and are
            // still visible through Array.
            --m_count;
        }

        public void Clear() 
        {
            m_count = 0;
        }

        public List<T> ToList()
        {
            var result = new List<T>(Count);
            for (int i = 0; i < Count; ++i)
                result.Add(Array[i]);
            return result;
        }



        const int MinCapacity = 4;

        T[] m_array;
        int m_count;
    }

}
