using UnityEngine;

namespace Discovery
{
    /// <summary>
    /// Base of a behaviour that exists once in the scene. Instance is the instance that woke last;
    /// read before any Awake has run, it is looked up in the scene.
    /// </summary>
    public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T mInstance;

        public static T Instance
        {
            get
            {
                if (mInstance == null)
                {
                    mInstance = Object.FindObjectOfType<T>();
                }
                return mInstance;
            }
        }

        protected virtual void Awake()
        {
            mInstance = this as T;
        }
    }
}
