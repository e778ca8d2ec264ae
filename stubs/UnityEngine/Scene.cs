// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
// Internal bookkeeping of the scene: live objects, pending destroys, coroutines, callbacks.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Scene
    {
        internal static readonly List<GameObject> GameObjects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        static readonly List<KeyValuePair<Object, float>> sPendingDestroy = new List<KeyValuePair<Object, float>>();
        static readonly Dictionary<string, MethodInfo> sCallbacks = new Dictionary<string, MethodInfo>();

        /// <summary>In the scene: not destroyed and not under a prefab made by HostResources.</summary>
        internal static bool IsInScene(GameObject go)
        {
            if (go.mDestroyed)
            {
                return false;
            }
            Transform t = go.mTransform;
            if ((object)t == null)
            {
                return !go.mIsPrefab;
            }
            return !t.root.mGameObject.mIsPrefab;
        }

        internal static bool IsLive(MonoBehaviour mb)
        {
            GameObject go = mb.mGameObject;
            return !mb.mDestroyed && (object)go != null && go.activeInHierarchy && IsInScene(go);
        }

        // ---- callbacks ----

        static MethodInfo FindCallback(Type type, string name, Type[] parameters)
        {
            string key = type.AssemblyQualifiedName + "|" + name + "|" + parameters.Length;
            MethodInfo m;
            if (sCallbacks.TryGetValue(key, out m))
            {
                return m;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, parameters, null);
                if (m != null)
                {
                    break;
                }
            }
            sCallbacks[key] = m;
            return m;
        }

        internal static bool HasCallback(MonoBehaviour mb, string name)
        {
            return FindCallback(mb.GetType(), name, Type.EmptyTypes) != null;
        }

        /// <summary>Calls the parameterless callback if the script has it; exceptions are logged.</summary>
        internal static void Invoke(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindCallback(mb.GetType(), name, Type.EmptyTypes);
            if (m == null)
            {
                return;
            }
            object result = Call(m, mb, null);
            // Unity runs these two as coroutines when they return IEnumerator.
            if ((name == "Start" || name == "OnPostRender") && result is IEnumerator)
            {
                mb.StartCoroutine((IEnumerator)result);
            }
        }

        internal static void InvokeRenderImage(MonoBehaviour mb, RenderTexture src, RenderTexture dst)
        {
            MethodInfo m = FindCallback(mb.GetType(), "OnRenderImage", new Type[] { typeof(RenderTexture), typeof(RenderTexture) });
            if (m != null)
            {
                Call(m, mb, new object[] { src, dst });
            }
        }

        internal static bool HasRenderImage(MonoBehaviour mb)
        {
            return FindCallback(mb.GetType(), "OnRenderImage", new Type[] { typeof(RenderTexture), typeof(RenderTexture) }) != null;
        }

        static object Call(MethodInfo m, object target, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }
            return null;
        }

        internal static void SendMessage(GameObject go, string methodName, object value, bool hasValue)
        {
            bool anyReceiver = false;
            foreach (Component c in go.mComponents.ToArray())
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb == null || mb.mDestroyed)
                {
                    continue;
                }
                MethodInfo m = FindMessageMethod(mb.GetType(), methodName, value, hasValue);
                if (m != null)
                {
                    Call(m, mb, m.GetParameters().Length == 0 ? null : new object[] { value });
                    anyReceiver = true;
                }
            }
            if (!anyReceiver)
            {
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
            }
        }

        // A method taking the value if one was given and the method takes it, else one without parameters.
        static MethodInfo FindMessageMethod(Type type, string methodName, object value, bool hasValue)
        {
            MethodInfo noArgs = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != methodName)
                    {
                        continue;
                    }
                    ParameterInfo[] ps = m.GetParameters();
                    if (ps.Length == 0 && noArgs == null)
                    {
                        noArgs = m;
                    }
                    else if (ps.Length == 1 && hasValue && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                    {
                        return m;
                    }
                }
            }
            return noArgs;
        }

        // ---- activation: Awake, OnEnable, OnDisable ----

        internal static void RefreshBehaviour(MonoBehaviour mb)
        {
            bool live = IsLive(mb);
            if (live && !mb.mAwoken)
            {
                mb.mAwoken = true;
                Invoke(mb, "Awake");
                live = IsLive(mb);
            }
            bool shouldBeEnabled = live && mb.enabled;
            if (shouldBeEnabled != mb.mOnEnableCalled)
            {
                mb.mOnEnableCalled = shouldBeEnabled;
                Invoke(mb, shouldBeEnabled ? "OnEnable" : "OnDisable");
            }
        }

        internal static void RefreshActivation(GameObject root)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            CollectBehaviours(root, list);
            foreach (MonoBehaviour mb in list)
            {
                RefreshBehaviour(mb);
            }
        }

        static void CollectBehaviours(GameObject go, List<MonoBehaviour> list)
        {
            foreach (Component c in go.mComponents)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null && !mb.mDestroyed)
                {
                    list.Add(mb);
                }
            }
            if ((object)go.mTransform != null)
            {
                foreach (Transform child in go.mTransform.mChildren.ToArray())
                {
                    CollectBehaviours(child.mGameObject, list);
                }
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float time)
        {
            sPendingDestroy.Add(new KeyValuePair<Object, float>(obj, time));
        }

        /// <summary>End of frame: destroys what Destroy marked and whose delay has passed.</summary>
        internal static void ProcessPendingDestroys()
        {
            List<KeyValuePair<Object, float>> due = new List<KeyValuePair<Object, float>>();
            for (int i = 0; i < sPendingDestroy.Count; i++)
            {
                if (sPendingDestroy[i].Value <= Time.time)
                {
                    due.Add(sPendingDestroy[i]);
                    sPendingDestroy.RemoveAt(i);
                    i--;
                }
            }
            foreach (KeyValuePair<Object, float> p in due)
            {
                DestroyNow(p.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (Object.IsNull(obj))
            {
                return;
            }
            GameObject go = obj as GameObject;
            if ((object)go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if ((object)c != null)
            {
                if (c is Transform)
                {
                    Debug.LogError("Destroying the Transform component is not permitted. Destroy the GameObject instead.");
                    return;
                }
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null)
                {
                    if (mb.mOnEnableCalled)
                    {
                        mb.mOnEnableCalled = false;
                        Invoke(mb, "OnDisable");
                    }
                    if (mb.mAwoken)
                    {
                        Invoke(mb, "OnDestroy");
                    }
                    Behaviours.Remove(mb);
                }
                if ((object)c.mGameObject != null)
                {
                    c.mGameObject.mComponents.Remove(c);
                }
                c.mDestroyed = true;
                return;
            }
            obj.mDestroyed = true;
        }

        static void DestroyGameObject(GameObject root)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            CollectBehaviours(root, list);
            foreach (MonoBehaviour mb in list)
            {
                if (mb.mOnEnableCalled)
                {
                    mb.mOnEnableCalled = false;
                    Invoke(mb, "OnDisable");
                }
            }
            foreach (MonoBehaviour mb in list)
            {
                if (mb.mAwoken && !mb.mDestroyed)
                {
                    Invoke(mb, "OnDestroy");
                }
            }
            if ((object)root.mTransform != null && (object)root.mTransform.mParent != null)
            {
                root.mTransform.mParent.mChildren.Remove(root.mTransform);
                root.mTransform.mParent = null;
            }
            MarkDestroyed(root);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.mDestroyed = true;
            GameObjects.Remove(go);
            foreach (Component c in go.mComponents)
            {
                c.mDestroyed = true;
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null)
                {
                    Behaviours.Remove(mb);
                }
            }
            if ((object)go.mTransform != null)
            {
                foreach (Transform child in go.mTransform.mChildren)
                {
                    MarkDestroyed(child.mGameObject);
                }
            }
        }

        /// <summary>Destroys every object (scene and prefabs) at once, for EngineLoop.Reset.</summary>
        internal static void Clear()
        {
            foreach (GameObject go in GameObjects.ToArray())
            {
                if (!go.mDestroyed && ((object)go.mTransform == null || (object)go.mTransform.mParent == null))
                {
                    DestroyNow(go);
                }
            }
            GameObjects.Clear();
            Behaviours.Clear();
            Coroutines.Clear();
            sPendingDestroy.Clear();
        }

        // ---- find ----

        internal static Object[] FindObjects(Type type, bool firstOnly)
        {
            List<Object> found = new List<Object>();
            bool wantGameObject = type.IsAssignableFrom(typeof(GameObject));
            foreach (GameObject go in GameObjects)
            {
                if (go.mDestroyed || !go.activeInHierarchy || !IsInScene(go))
                {
                    continue;
                }
                // Asking for Object itself goes to the component branch, so the result holds
                // components only and no GameObjects, whereas Unity's
                // FindObjectsOfType(typeof(Object)) also returns GameObjects and loaded assets.
                if (wantGameObject && type != typeof(Object))
                {
                    found.Add(go);
                }
                else
                {
                    foreach (Component c in go.mComponents)
                    {
                        if (type.IsInstanceOfType(c))
                        {
                            found.Add(c);
                        }
                    }
                }
                if (firstOnly && found.Count > 0)
                {
                    break;
                }
            }
            return found.ToArray();
        }

        internal static Type FindComponentType(string className)
        {
            foreach (Type t in typeof(Object).Assembly.GetTypes())
            {
                if (t.Name == className && typeof(Component).IsAssignableFrom(t))
                {
                    return t;
                }
            }
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = a.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types;
                }
                foreach (Type t in types)
                {
                    if (t != null && t.Name == className && typeof(Component).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        // ---- Instantiate ----

        internal static GameObject CloneGameObject(GameObject source, bool placed, Vector3 position, Quaternion rotation)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            List<Component> copies = new List<Component>();
            GameObject root = CloneNode(source, null, map, copies);
            root.name = source.name + "(Clone)";
            if (placed)
            {
                root.mTransform.mLocalPosition = position;
                root.mTransform.mLocalRotation = rotation;
            }
            else
            {
                root.mTransform.mLocalPosition = source.mTransform.position;
                root.mTransform.mLocalRotation = source.mTransform.rotation;
            }
            foreach (Component c in copies)
            {
                RemapFields(c, map);
            }
            foreach (Component c in copies)
            {
                MonoBehaviour mb = c as MonoBehaviour;
                if ((object)mb != null)
                {
                    RefreshBehaviour(mb);
                }
            }
            return root;
        }

        static GameObject CloneNode(GameObject src, Transform parent, Dictionary<Object, Object> map, List<Component> copies)
        {
            GameObject dst = new GameObject(src.name, true);
            dst.mActiveSelf = src.mActiveSelf;
            dst.hideFlags = src.hideFlags;
            map[src] = dst;
            foreach (Component c in src.mComponents)
            {
                Component copy;
                Transform t = c as Transform;
                if ((object)t != null)
                {
                    Transform tc = new Transform();
                    tc.mLocalPosition = t.mLocalPosition;
                    tc.mLocalRotation = t.mLocalRotation;
                    tc.mLocalScale = t.mLocalScale;
                    tc.hideFlags = t.hideFlags;
                    dst.mTransform = tc;
                    copy = tc;
                }
                else
                {
                    copy = (Component)c.CloneRaw();
                }
                copy.mGameObject = dst;
                dst.mComponents.Add(copy);
                map[c] = copy;
                copies.Add(copy);
                MonoBehaviour mb = copy as MonoBehaviour;
                if ((object)mb != null)
                {
                    Behaviours.Add(mb);
                }
            }
            if ((object)parent != null)
            {
                dst.mTransform.mParent = parent;
                parent.mChildren.Add(dst.mTransform);
            }
            foreach (Transform child in src.mTransform.mChildren)
            {
                CloneNode(child.mGameObject, dst.mTransform, map, copies);
            }
            return dst;
        }

        /// <summary>
        /// Fields of the game's own component classes that point into the copied hierarchy are
        /// pointed at the copies; arrays and lists get their own copies (remapped the same way).
        /// </summary>
        static void RemapFields(Component copy, Dictionary<Object, Object> map)
        {
            Assembly engine = typeof(Object).Assembly;
            // Only fields that hold an engine Object, a one-dimensional array or a List<> are
            // remapped. A reference kept inside any other object, such as an instance of a nested
            // serializable class, is not remapped here, unlike Unity's Instantiate, which remaps
            // references in nested serializable classes too.
            for (Type t = copy.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(copy);
                    if (value == null)
                    {
                        continue;
                    }
                    Object o = value as Object;
                    if ((object)o != null)
                    {
                        Object replacement;
                        if (map.TryGetValue(o, out replacement))
                        {
                            f.SetValue(copy, replacement);
                        }
                        continue;
                    }
                    Array array = value as Array;
                    if (array != null && array.Rank == 1)
                    {
                        Array arrayCopy = (Array)array.Clone();
                        for (int i = 0; i < arrayCopy.Length; i++)
                        {
                            Object e = arrayCopy.GetValue(i) as Object;
                            Object replacement;
                            if ((object)e != null && map.TryGetValue(e, out replacement))
                            {
                                arrayCopy.SetValue(replacement, i);
                            }
                        }
                        f.SetValue(copy, arrayCopy);
                        continue;
                    }
                    Type vt = value.GetType();
                    if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        IList source = (IList)value;
                        IList listCopy = (IList)Activator.CreateInstance(vt);
                        foreach (object item in source)
                        {
                            Object e = item as Object;
                            Object replacement;
                            listCopy.Add((object)e != null && map.TryGetValue(e, out replacement) ? replacement : item);
                        }
                        f.SetValue(copy, listCopy);
                    }
                }
            }
        }

        // ---- coroutines ----

        internal static void AdvanceCoroutines()
        {
            int frame = Time.frameCount;
            foreach (Coroutine c in Coroutines.ToArray())
            {
                if (c.mDone)
                {
                    continue;
                }
                MonoBehaviour owner = c.mOwner;
                if (owner.mDestroyed || (object)owner.mGameObject == null || !owner.mGameObject.activeInHierarchy)
                {
                    c.mDone = true;
                    continue;
                }
                if (c.mStepFrame == frame && !c.mEndOfFrame)
                {
                    continue;
                }
                if (c.mWaitingOn != null && !c.mWaitingOn.mDone)
                {
                    continue;
                }
                if (c.mResumeTime >= 0f && Time.time < c.mResumeTime)
                {
                    continue;
                }
                c.Step();
            }
            Coroutines.RemoveAll(IsDone);
        }

        static bool IsDone(Coroutine c)
        {
            return c.mDone;
        }
    }
}
