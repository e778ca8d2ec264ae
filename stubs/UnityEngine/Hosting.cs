// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
// Namespace UnityEngine.Hosting is not Unity's: it is what a host program uses to do Unity's
// part (step frames, feed input, read the GUI, register assets). Game code never imports it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Hosting
{
    /// <summary>The frame loop.</summary>
    public static class EngineLoop
    {
        static float sFixedAccumulator;

        /// <summary>Frames run so far; Time.frameCount during a frame.</summary>
        public static int FrameCount { get; private set; }

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; set; }

        /// <summary>
        /// One frame: time; input; Start (behaviours not yet started, in the order they were
        /// added) then FixedUpdate (per 0.02 s of game time) and Update; LateUpdate; the OnGUI
        /// phase; camera callbacks; coroutines; end-of-frame destroys; input edges latched.
        /// Only active, enabled scene behaviours are called; one added during a frame starts in
        /// the next. An exception in a callback is logged and the frame goes on.
        /// </summary>
        public static void Step(float deltaTime)
        {
            FrameCount++;
            Time.frameCount = FrameCount;
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            Input.BeginFrame(Time.deltaTime);

            MonoBehaviour[] behaviours = Scene.Behaviours.ToArray();
            foreach (MonoBehaviour mb in behaviours)
            {
                if (!mb.mStarted && mb.mAwoken && Scene.IsLive(mb) && mb.enabled)
                {
                    mb.mStarted = true;
                    Scene.Invoke(mb, "Start");
                }
            }
            sFixedAccumulator += Time.deltaTime;
            float frameDelta = Time.deltaTime;
            while (Time.fixedDeltaTime > 0f && sFixedAccumulator >= Time.fixedDeltaTime)
            {
                sFixedAccumulator -= Time.fixedDeltaTime;
                // As in Unity, Time.deltaTime reads the fixed step inside FixedUpdate.
                Time.deltaTime = Time.fixedDeltaTime;
                CallAll(behaviours, "FixedUpdate");
            }
            Time.deltaTime = frameDelta;
            CallAll(behaviours, "Update");
            CallAll(behaviours, "LateUpdate");

            GUIRecorder.BeginFrame();
            CallAll(behaviours, "OnGUI");
            GUIRecorder.EndFrame();

            RenderCameras();
            Scene.AdvanceCoroutines();
            Scene.ProcessPendingDestroys();
            Input.EndFrame();
        }

        static void CallAll(MonoBehaviour[] behaviours, string callback)
        {
            foreach (MonoBehaviour mb in behaviours)
            {
                if (mb.mStarted && mb.enabled && Scene.IsLive(mb))
                {
                    Scene.Invoke(mb, callback);
                }
            }
        }

        // By camera depth, then scene order: OnPreRender, OnPostRender, then the OnRenderImage
        // chain (screen-sized source; the last one writes to the camera's target, null for the screen).
        static void RenderCameras()
        {
            List<Camera> cameras = Camera.Enabled();
            List<Camera> sorted = new List<Camera>(cameras);
            sorted.Sort((a, b) => a.depth != b.depth ? a.depth.CompareTo(b.depth) : cameras.IndexOf(a).CompareTo(cameras.IndexOf(b)));
            foreach (Camera cam in sorted)
            {
                if (cam.mDestroyed || !cam.enabled)
                {
                    continue;
                }
                Camera.current = cam;
                List<MonoBehaviour> scripts = new List<MonoBehaviour>();
                foreach (Component c in cam.mGameObject.mComponents.ToArray())
                {
                    MonoBehaviour mb = c as MonoBehaviour;
                    if ((object)mb != null && mb.mStarted && mb.enabled && Scene.IsLive(mb))
                    {
                        scripts.Add(mb);
                    }
                }
                foreach (MonoBehaviour mb in scripts)
                {
                    Scene.Invoke(mb, "OnPreRender");
                }
                foreach (MonoBehaviour mb in scripts)
                {
                    Scene.Invoke(mb, "OnPostRender");
                }
                List<MonoBehaviour> effects = scripts.FindAll(Scene.HasRenderImage);
                if (effects.Count > 0)
                {
                    int w = cam.pixelWidth;
                    int h = cam.pixelHeight;
                    RenderTexture source = RenderTexture.GetTemporary(w, h, 24);
                    for (int i = 0; i < effects.Count; i++)
                    {
                        bool last = i == effects.Count - 1;
                        RenderTexture dest = last ? cam.targetTexture : RenderTexture.GetTemporary(w, h, 0);
                        Scene.InvokeRenderImage(effects[i], source, dest);
                        RenderTexture.ReleaseTemporary(source);
                        source = dest;
                    }
                }
                Camera.current = null;
            }
        }

        /// <summary>
        /// A fresh start: every object is destroyed (OnDisable/OnDestroy called), and input, time,
        /// GUI state and records, registered resources, the screen size (1280x800), opened URLs,
        /// render settings and the quit request are cleared. The persistent data path is kept.
        /// </summary>
        public static void Reset()
        {
            Scene.Clear();
            FrameCount = 0;
            QuitRequested = false;
            sFixedAccumulator = 0f;
            Time.ResetAll();
            Input.HostReset();
            GUI.ResetAll();
            GUIRecorder.Clear();
            HostResources.Clear();
            Screen.ResetAll();
            HostApplication.OpenedUrls.Clear();
            RenderSettings.ResetAll();
            RenderTexture.ResetAll();
            Camera.current = null;
            Application.targetFrameRate = -1;
        }
    }

    public sealed class GUILabelRecord
    {
        internal GUILabelRecord(string text, Rect screenRect, Color color)
        {
            Text = text;
            ScreenRect = screenRect;
            Color = color;
        }

        public string Text { get; private set; }

        /// <summary>Screen pixels, origin top left, y down (GUI coordinates after GUI.matrix).</summary>
        public Rect ScreenRect { get; private set; }

        /// <summary>The style's normal text colour (white without a style) times GUI.color.</summary>
        public Color Color { get; private set; }

        public override string ToString()
        {
            return "Label \"" + Text + "\" " + ScreenRect;
        }
    }

    public sealed class GUITextureRecord
    {
        internal GUITextureRecord(Texture texture, Rect screenRect, Rect texCoords, Color color)
        {
            Texture = texture;
            ScreenRect = screenRect;
            TexCoords = texCoords;
            Color = color;
        }

        public Texture Texture { get; private set; }

        /// <summary>Screen pixels, origin top left, y down (GUI coordinates after GUI.matrix).</summary>
        public Rect ScreenRect { get; private set; }

        /// <summary>(0, 0, 1, 1) for DrawTexture.</summary>
        public Rect TexCoords { get; private set; }

        /// <summary>GUI.color at the call.</summary>
        public Color Color { get; private set; }
    }

    /// <summary>What the GUI drew in the last completed frame's OnGUI phase, in call order.</summary>
    public static class GUIRecorder
    {
        static List<GUILabelRecord> sLabels = new List<GUILabelRecord>();
        static List<GUITextureRecord> sTextures = new List<GUITextureRecord>();
        static List<GUILabelRecord> sNextLabels = new List<GUILabelRecord>();
        static List<GUITextureRecord> sNextTextures = new List<GUITextureRecord>();

        public static IReadOnlyList<GUILabelRecord> Labels { get { return sLabels.AsReadOnly(); } }
        public static IReadOnlyList<GUITextureRecord> Textures { get { return sTextures.AsReadOnly(); } }

        internal static bool Recording { get; private set; }

        internal static void BeginFrame()
        {
            GUI.ResetState();
            sNextLabels = new List<GUILabelRecord>();
            sNextTextures = new List<GUITextureRecord>();
            Recording = true;
        }

        internal static void EndFrame()
        {
            Recording = false;
            sLabels = sNextLabels;
            sTextures = sNextTextures;
        }

        internal static void AddLabel(string text, Rect screen, Color color)
        {
            sNextLabels.Add(new GUILabelRecord(text, screen, color));
        }

        internal static void AddTexture(Texture texture, Rect screen, Rect texCoords, Color color)
        {
            sNextTextures.Add(new GUITextureRecord(texture, screen, texCoords, color));
        }

        internal static void Clear()
        {
            Recording = false;
            sLabels = new List<GUILabelRecord>();
            sTextures = new List<GUITextureRecord>();
            sNextLabels = new List<GUILabelRecord>();
            sNextTextures = new List<GUITextureRecord>();
        }
    }

    /// <summary>
    /// Feeds Input. Changes made between two frames are sampled at the start of the next one;
    /// mouse movement and wheel steps accumulate until then.
    /// </summary>
    public static class HostInput
    {
        public static void SetKey(KeyCode key, bool down) { Input.HostSetKey(key, down); }

        /// <summary>0 left, 1 right, 2 middle (the keys Mouse0..Mouse6).</summary>
        public static void SetMouseButton(int button, bool down) { Input.HostSetKey(KeyCode.Mouse0 + button, down); }

        /// <summary>Pixels, origin bottom left, as Input.mousePosition; the move counts as mouse movement.</summary>
        public static void SetMousePosition(Vector2 pixels) { Input.HostSetMouse(pixels); }

        public static void MoveMouse(Vector2 deltaPixels) { Input.HostMoveMouse(deltaPixels); }

        public static void AddWheel(float steps) { Input.HostWheel(steps); }

        /// <summary>Pixels, origin bottom left, as Touch.position.</summary>
        public static void TouchDown(int fingerId, Vector2 pixels) { Input.HostTouchDown(fingerId, pixels); }

        public static void TouchMove(int fingerId, Vector2 pixels) { Input.HostTouchMove(fingerId, pixels); }

        public static void TouchUp(int fingerId) { Input.HostTouchUp(fingerId); }

        /// <summary>Binds or overrides an axis (and the button of that name: pressed when not 0).</summary>
        public static void SetAxis(string name, float value) { Input.HostSetAxis(name, value); }

        public static void ClearAxis(string name) { Input.HostClearAxis(name); }

        public static void SetJoysticks(params string[] names) { Input.HostSetJoysticks(names); }

        /// <summary>Releases everything and forgets all input state.</summary>
        public static void Reset() { Input.HostReset(); }
    }

    public static class HostScreen
    {
        /// <summary>The display's size: Screen.currentResolution, and the current Screen.width/height.</summary>
        public static void SetNativeSize(int width, int height) { Screen.SetNative(width, height); }
    }

    public static class HostApplication
    {
        static string sPersistentDataPath;

        /// <summary>Application.persistentDataPath; default "data" under the current directory. Created when read.</summary>
        public static string PersistentDataPath
        {
            get { return sPersistentDataPath ?? Path.Combine(Directory.GetCurrentDirectory(), "data"); }
            set { sPersistentDataPath = value; }
        }

        /// <summary>Every URL given to Application.OpenURL, in order.</summary>
        public static List<string> OpenedUrls { get; } = new List<string>();
    }

    /// <summary>The assets Resources.Load finds.</summary>
    public static class HostResources
    {
        static readonly Dictionary<string, Object> sAssets = new Dictionary<string, Object>();

        /// <summary>Makes the asset loadable under the path (as Resources.Load takes it: no extension).</summary>
        public static void Register(string path, Object asset)
        {
            sAssets[path] = asset;
        }

        /// <summary>
        /// A GameObject outside the scene, to register as a prefab: neither it nor anything
        /// parented under it is updated or found; copies made by Instantiate are in the scene.
        /// Add scripts after parenting children under it, so that they are not awoken.
        /// </summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name, true);
            go.mIsPrefab = true;
            Transform t = new Transform();
            t.mGameObject = go;
            go.mTransform = t;
            go.mComponents.Add(t);
            return go;
        }

        /// <summary>An AnimationClip with a name and length, for Animation.AddClip.</summary>
        public static AnimationClip CreateAnimationClip(string name, float length)
        {
            AnimationClip clip = new AnimationClip();
            clip.name = name;
            clip.length = length;
            return clip;
        }

        internal static Object Find(string path, Type type)
        {
            Object asset;
            if (path != null && sAssets.TryGetValue(path, out asset) && asset != null && type.IsInstanceOfType(asset))
            {
                return asset;
            }
            return null;
        }

        internal static void Clear()
        {
            sAssets.Clear();
        }
    }
}
