// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System;

namespace UnityEngine
{
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSave = 4,
        NotEditable = 8,
        HideAndDontSave = 13
    }

    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null and converts
    /// to false, as Unity's objects do, although the C# reference stays valid.
    /// </summary>
    public class Object
    {
        static int sNextInstanceId;

        int mInstanceId;
        string mName = "";
        internal bool mDestroyed;

        public Object()
        {
            mInstanceId = ++sNextInstanceId;
        }

        public string name
        {
            get { return GetNameCore(); }
            set { SetNameCore(value); }
        }

        internal virtual string GetNameCore()
        {
            return mName;
        }

        internal virtual void SetNameCore(string value)
        {
            mName = value;
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return mInstanceId;
        }

        internal static bool IsNull(Object o)
        {
            return (object)o == null || o.mDestroyed;
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNull(exists);
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xNull = IsNull(x);
            bool yNull = IsNull(y);
            if (xNull || yNull)
            {
                return xNull && yNull;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if ((object)o == null && other != null)
            {
                return false;
            }
            return this == o;
        }

        public override int GetHashCode()
        {
            return mInstanceId;
        }

        public override string ToString()
        {
            if (mDestroyed)
            {
                return "null";
            }
            return name + " (" + GetType().FullName + ")";
        }

        /// <summary>Removes the object at the end of the frame (after t seconds of game time).</summary>
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj))
            {
                return;
            }
            Scene.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj)
        {
            Scene.DestroyNow(obj);
        }

        /// <summary>
        /// allowDestroyingAssets is ignored, so the object is destroyed either way. Unity refuses
        /// to destroy an asset unless this flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            Scene.DestroyNow(obj);
        }

        public static Object Instantiate(Object original)
        {
            if ((object)original == null)
            {
                throw new ArgumentException("The thing you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            if ((object)go != null)
            {
                return Scene.CloneGameObject(go, false, Vector3.zero, Quaternion.identity);
            }
            Component c = original as Component;
            if ((object)c != null)
            {
                int index = c.mGameObject.mComponents.IndexOf(c);
                GameObject copy = Scene.CloneGameObject(c.mGameObject, false, Vector3.zero, Quaternion.identity);
                return copy.mComponents[index];
            }
            Object clone = (Object)original.MemberwiseClone();
            clone.mInstanceId = ++sNextInstanceId;
            clone.mDestroyed = false;
            clone.OnCloned();
            clone.name = original.name + "(Clone)";
            return clone;
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if ((object)original == null)
            {
                throw new ArgumentException("The thing you want to instantiate is null.");
            }
            GameObject go = original as GameObject;
            Component c = original as Component;
            if ((object)go == null && (object)c == null)
            {
                return Instantiate(original);
            }
            GameObject source = (object)go != null ? go : c.mGameObject;
            GameObject copy = Scene.CloneGameObject(source, true, position, rotation);
            if ((object)go != null)
            {
                return copy;
            }
            return copy.mComponents[source.mComponents.IndexOf(c)];
        }

        // Copies made by Instantiate share nothing mutable with the original.
        internal Object CloneRaw()
        {
            Object clone = (Object)MemberwiseClone();
            clone.mInstanceId = ++sNextInstanceId;
            clone.mDestroyed = false;
            clone.OnCloned();
            return clone;
        }

        internal virtual void OnCloned()
        {
        }

        /// <summary>The first active object of the type in the scene (a GameObject or a component).</summary>
        public static Object FindObjectOfType(Type type)
        {
            Object[] all = Scene.FindObjects(type, true);
            return all.Length > 0 ? all[0] : null;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return Scene.FindObjects(type, false);
        }

        /// <summary>
        /// This does nothing in this stub. In Unity, the target survives the loading of a new scene
        /// instead of being destroyed with the old one.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
        }
    }
}
