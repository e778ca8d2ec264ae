// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A scene object: a Transform plus components, in the order they were added. Every GameObject
    /// made by a constructor or by Instantiate is in the scene until it is destroyed.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal Transform mTransform;
        internal bool mActiveSelf = true;
        internal bool mIsPrefab;
        string mObjectName;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            mObjectName = name;
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            Scene.GameObjects.Add(this);
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        // For Instantiate: no Transform yet; the copier adds the components.
        internal GameObject(string name, bool bare)
        {
            mObjectName = name;
            Scene.GameObjects.Add(this);
        }

        internal override string GetNameCore()
        {
            return mObjectName;
        }

        internal override void SetNameCore(string value)
        {
            mObjectName = value;
        }

        public Transform transform { get { return mTransform; } }
        public Renderer renderer { get { return (Renderer)GetComponent(typeof(Renderer)); } }
        public Camera camera { get { return (Camera)GetComponent(typeof(Camera)); } }
        public Animation animation { get { return (Animation)GetComponent(typeof(Animation)); } }
        public Collider collider { get { return (Collider)GetComponent(typeof(Collider)); } }
        public ParticleSystem particleSystem { get { return (ParticleSystem)GetComponent(typeof(ParticleSystem)); } }

        public bool activeSelf { get { return mActiveSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!mActiveSelf)
                {
                    return false;
                }
                Transform p = (object)mTransform == null ? null : mTransform.mParent;
                return (object)p == null || p.mGameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value)
            {
                return;
            }
            mActiveSelf = value;
            Scene.RefreshActivation(this);
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract)
            {
                Debug.LogError("AddComponent: '" + componentType + "' is not a component type that can be added.");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent: a GameObject has exactly one Transform.");
                return null;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (t != null && GetComponent(t) == null)
                    {
                        AddComponent(t);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.mGameObject = this;
            mComponents.Add(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if ((object)mb != null)
            {
                Scene.Behaviours.Add(mb);
                Scene.RefreshBehaviour(mb);
            }
            return c;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// Unity 4's string form: the class is looked up by its simple name, first among
        /// UnityEngine's types, then in every loaded assembly.
        /// </summary>
        public Component AddComponent(string className)
        {
            Type t = Scene.FindComponentType(className);
            if (t == null)
            {
                Debug.LogError("AddComponent asking for invalid class name '" + className + "'");
                return null;
            }
            return AddComponent(t);
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents)
            {
                if (type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike Unity 4, whose GetComponent&lt;T&gt; requires T to be a Component, this stub
        /// takes any T. An interface type therefore compiles here and returns the first component
        /// that implements it.
        /// </summary>
        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(string type)
        {
            foreach (Component c in mComponents)
            {
                for (Type t = c.GetType(); t != null; t = t.BaseType)
                {
                    if (t.Name == type)
                    {
                        return c;
                    }
                }
            }
            return null;
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            foreach (Component c in mComponents)
            {
                if (type.IsInstanceOfType(c))
                {
                    list.Add(c);
                }
            }
            return list.ToArray();
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in mComponents)
            {
                if (c is T)
                {
                    list.Add((T)(object)c);
                }
            }
            return list.ToArray();
        }

        /// <summary>The first matching component on this object or its descendants, active ones only.</summary>
        public Component GetComponentInChildren(Type type)
        {
            Component[] all = GetComponentsInChildren(type, false);
            return all.Length > 0 ? all[0] : null;
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T));
        }

        public Component[] GetComponentsInChildren(Type type)
        {
            return GetComponentsInChildren(type, false);
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            Component[] all = GetComponentsInChildren(typeof(T), includeInactive);
            T[] result = new T[all.Length];
            for (int i = 0; i < all.Length; i++)
            {
                result[i] = (T)(object)all[i];
            }
            return result;
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !activeInHierarchy)
            {
                return;
            }
            foreach (Component c in mComponents)
            {
                if (type.IsInstanceOfType(c))
                {
                    list.Add(c);
                }
            }
            foreach (Transform child in mTransform.mChildren)
            {
                child.mGameObject.CollectInChildren(type, includeInactive, list);
            }
        }

        /// <summary>Calls the named method on every MonoBehaviour of this object that has it.</summary>
        public void SendMessage(string methodName)
        {
            Scene.SendMessage(this, methodName, null, false);
        }

        public void SendMessage(string methodName, object value)
        {
            Scene.SendMessage(this, methodName, value, true);
        }

        /// <summary>
        /// An active scene object by name, or by a path "a/b/c" through the hierarchy (a leading
        /// "/" means the first name is a root object).
        /// </summary>
        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            bool rooted = name.StartsWith("/");
            string path = rooted ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            string rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (GameObject go in Scene.GameObjects.ToArray())
            {
                if (go.mDestroyed || go.mObjectName != first || !Scene.IsInScene(go))
                {
                    continue;
                }
                if (rooted && (object)go.mTransform.mParent != null)
                {
                    continue;
                }
                Transform found = rest == null ? go.mTransform : go.mTransform.Find(rest);
                if ((object)found != null && found.mGameObject.activeInHierarchy)
                {
                    return found.mGameObject;
                }
            }
            return null;
        }
    }
}
