// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System;
using System.Collections;

namespace UnityEngine
{
    /// <summary>Something attached to a GameObject; most members forward to that object.</summary>
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject { get { return mGameObject; } }
        public Transform transform { get { return mGameObject.mTransform; } }
        public Renderer renderer { get { return mGameObject.renderer; } }
        public Camera camera { get { return mGameObject.camera; } }
        public Animation animation { get { return mGameObject.animation; } }
        public Collider collider { get { return mGameObject.collider; } }
        public ParticleSystem particleSystem { get { return mGameObject.particleSystem; } }

        internal override string GetNameCore()
        {
            return (object)mGameObject == null ? "" : mGameObject.name;
        }

        internal override void SetNameCore(string value)
        {
            if ((object)mGameObject != null)
            {
                mGameObject.name = value;
            }
        }

        public Component GetComponent(Type type) { return mGameObject.GetComponent(type); }
        public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }
        public Component GetComponent(string type) { return mGameObject.GetComponent(type); }
        public Component[] GetComponents(Type type) { return mGameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }
        public Component GetComponentInChildren(Type type) { return mGameObject.GetComponentInChildren(type); }
        public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }
        public Component[] GetComponentsInChildren(Type type) { return mGameObject.GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return mGameObject.GetComponentsInChildren(type, includeInactive); }
        public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return mGameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { mGameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { mGameObject.SendMessage(methodName, value); }
    }

    /// <summary>A component that can be switched on and off.</summary>
    public class Behaviour : Component
    {
        bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value)
                {
                    return;
                }
                mEnabled = value;
                MonoBehaviour mb = this as MonoBehaviour;
                if ((object)mb != null && (object)mGameObject != null)
                {
                    Scene.RefreshBehaviour(mb);
                }
            }
        }
    }

    /// <summary>
    /// Base of the game's scripts. The frame loop (UnityEngine.Hosting.EngineLoop) finds the
    /// callbacks Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnPreRender,
    /// OnPostRender, OnRenderImage, OnDisable and OnDestroy by name.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken;
        internal bool mStarted;
        internal bool mOnEnableCalled;

        internal override void OnCloned()
        {
            mAwoken = false;
            mStarted = false;
            mOnEnableCalled = false;
        }

        /// <summary>Runs the routine to its first yield now; the rest advances once a frame.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                return null;
            }
            if ((object)mGameObject == null || !mGameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine(this, routine);
            Scene.Coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Scene.Coroutines)
            {
                if (ReferenceEquals(c.mOwner, this))
                {
                    c.mDone = true;
                }
            }
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.mDone = true;
            }
        }

        public static void print(object message)
        {
            Debug.Log(message);
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>Handle of a running coroutine; yielding it waits until that coroutine ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour mOwner;
        internal readonly IEnumerator mRoutine;
        internal bool mDone;
        internal int mStepFrame = -1;
        internal bool mEndOfFrame;
        internal float mResumeTime = -1f;
        internal Coroutine mWaitingOn;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            mOwner = owner;
            mRoutine = routine;
        }

        internal void Step()
        {
            mStepFrame = Time.frameCount;
            mEndOfFrame = false;
            mResumeTime = -1f;
            mWaitingOn = null;
            bool more;
            try
            {
                more = mRoutine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e, mOwner);
                mDone = true;
                return;
            }
            if (!more)
            {
                mDone = true;
                return;
            }
            object y = mRoutine.Current;
            if (y is WaitForSeconds)
            {
                mResumeTime = Time.time + ((WaitForSeconds)y).mSeconds;
            }
            else if (y is WaitForEndOfFrame)
            {
                mEndOfFrame = true;
            }
            else if (y is Coroutine)
            {
                mWaitingOn = (Coroutine)y;
            }
            else if (y is IEnumerator)
            {
                mWaitingOn = mOwner.StartCoroutine((IEnumerator)y);
            }
        }
    }

    /// <summary>Resumes the coroutine after the frame's rendering and GUI.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Resumes the coroutine once the given seconds of game time have passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float mSeconds;

        public WaitForSeconds(float seconds)
        {
            mSeconds = seconds;
        }
    }
}
