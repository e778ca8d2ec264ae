/*
 * Pools instances of T under one parent GameObject so they can be handed out and returned instead
 * of being created again. Every instance lives in a growing array, and idle ones wait in a FIFO
 * queue. Get takes from the queue and grows the array when the queue is empty; Free marks an
 * instance inactive and queues it again. The active count is kept by Get and Free and corrected
 * where the constructor and ReAllocate reuse Free. Dispose destroys the parent along with any
 * instance GameObjects attached to it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Discovery
{
    public class CachedInstanceManager<T> : IDisposable where T : ICachedInstance, new()
    {
        /// <summary>
        /// Idle instances in release order; Get takes the one that has waited longest.
        /// </summary>
        Queue<T> mFreeInstances ;
        /// <summary>
        /// Every instance ever created, active or not; FreeAll and ActiveList scan it and filter on
        /// Active.
        /// </summary>
        T[] mInstanceArray ;
        int mReallocationCount ;

        int mActiveCount ;

        GameObject mParentGO ;

        public CachedInstanceManager(int initialInstances, string name)
        {
            mParentGO = new GameObject("InstanceManager_" + name) ;
            mFreeInstances = new Queue<T>(initialInstances) ;
            mInstanceArray = new T[initialInstances];

            for (int i = 0; i < initialInstances; ++i)
            {
                mInstanceArray[i] = new T() ;

                // Instances with no GameObject are still pooled, just not parented.
                if ((mInstanceArray[i].GO) != null)
                {
                    mInstanceArray[i].GO.transform.parent = mParentGO.transform ;
                }
                Free(mInstanceArray[i]);
            }
            // Each Free call above decremented the count, so it is reset here to zero active
            // instances.
            mActiveCount = 0 ;
        }

        /// <summary>
        /// ReAllocate replaces this array, so a reference obtained earlier won't include instances
        /// added later.
        /// </summary>
        public T[] InstanceArray
        {
            get
            {
                return mInstanceArray;
            }
        }

        public int ReallocationCount
        {
            get
            {
                return mReallocationCount;
            }
        }

        public int FreeInstances
        {
            get
            {
                return mFreeInstances.Count;
            }
        }

        public int ActiveCount
        {
            get
            {
                return mActiveCount ;
            }
        }

        public GameObject ParentGO
        {
            get
            {
                return mParentGO ;
            }
        }

        public void Dispose()
        {
            GameObject.DestroyImmediate(mParentGO);
        }

        public T Get()
        {
            // ReAllocate always adds at least one free instance, so the Dequeue below never meets
            // an empty queue.
            if (mFreeInstances.Count == 0)
            {
                ReAllocate();
            }
            T firstFreeInstance = mFreeInstances.Dequeue();

            // Reset runs on every hand-out, after Active is set to true.
            firstFreeInstance.Active = true;
            firstFreeInstance.Reset();

            mActiveCount ++ ;

            return firstFreeInstance;
        }

        public void Free(T releasedInstance)
        {
            releasedInstance.Active = false;
            mFreeInstances.Enqueue(releasedInstance);
            mActiveCount --;
        }

        public void FreeAll()
        {
            foreach (var instance in InstanceArray)
            {
                if (instance.Active)
                {
                    Free(instance) ;
                }
            }
        }

        public List<T> ActiveList
        {
            get
            {
                // Builds a new list on each read by scanning the whole array.
                List<T> activeList = new List<T>();
                foreach (var instance in InstanceArray)
                {
                    if (instance.Active)
                    {
                        activeList.Add(instance);
                    }
                }

                return activeList ;
            }
        }

        void ReAllocate()
        {
            var curSize = mInstanceArray.Length;
            // Grows by 10%, truncated, with a minimum of one: 20 becomes 22, while 5 gives
            // (int)5.5 = 5 and so becomes 6.
            var newSize = (int)(curSize * 1.1f);
            if (newSize <= curSize)
            {
                newSize = curSize + 1;
            }
            var aNewArray = new T[newSize];
            // Existing instances keep their slots; only the tail is new.
            Array.Copy(mInstanceArray, aNewArray, curSize);
            mInstanceArray = aNewArray;

            for (int i = curSize; i < newSize; ++i)
            {
                mInstanceArray[i] = new T();

                if ((mInstanceArray[i].GO) != null)
                {
                    mInstanceArray[i].GO.transform.parent = mParentGO.transform;
                }
                Free(mInstanceArray[i]);

                // Cancels the decrement inside Free, since these new instances were never active.
                mActiveCount ++ ;
            }

            mReallocationCount++;
        }
    }
}
