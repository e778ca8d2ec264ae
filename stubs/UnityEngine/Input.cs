// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public struct Touch
    {
        int mFingerId;
        Vector2 mPosition;
        Vector2 mDeltaPosition;
        float mDeltaTime;
        int mTapCount;
        TouchPhase mPhase;

        internal Touch(int fingerId, Vector2 position, Vector2 deltaPosition, float deltaTime, TouchPhase phase)
        {
            mFingerId = fingerId;
            mPosition = position;
            mDeltaPosition = deltaPosition;
            mDeltaTime = deltaTime;
            // Always 1 in this stub, whereas Unity's tapCount counts repeated quick taps by the
            // same finger.
            mTapCount = 1;
            mPhase = phase;
        }

        public int fingerId { get { return mFingerId; } }
        public Vector2 position { get { return mPosition; } }
        public Vector2 deltaPosition { get { return mDeltaPosition; } }
        public float deltaTime { get { return mDeltaTime; } }
        public int tapCount { get { return mTapCount; } }
        public TouchPhase phase { get { return mPhase; } }
    }

    /// <summary>
    /// Input as the host feeds it (UnityEngine.Hosting.HostInput), sampled at the start of each
    /// frame. Down/Up are edges between this frame and the previous one. Default axes follow
    /// Unity's default input settings: "Horizontal" D/RightArrow vs A/LeftArrow, "Vertical"
    /// W/UpArrow vs S/DownArrow, "Mouse X"/"Mouse Y" = this frame's mouse movement in pixels * 0.1,
    /// "Mouse ScrollWheel" = this frame's wheel steps * 0.1; buttons "Jump" (Space), "Fire1"
    /// (LeftControl, mouse 0), "Fire2" (LeftAlt, mouse 1), "Fire3" (LeftCommand, mouse 2),
    /// "Submit" (Return), "Cancel" (Escape). Values are immediate, without smoothing. An axis the
    /// host sets by name overrides the default; an unknown axis reads 0.
    /// </summary>
    public sealed class Input
    {
        sealed class HostTouch
        {
            public int Id;
            public Vector2 Position;
            public Vector2 LastPosition;
            public bool IsNew;
            public bool Released;
        }

        static readonly Dictionary<string, KeyCode[]> sDefaultButtons = new Dictionary<string, KeyCode[]>
        {
            { "Jump", new KeyCode[] { KeyCode.Space } },
            { "Fire1", new KeyCode[] { KeyCode.LeftControl, KeyCode.Mouse0 } },
            { "Fire2", new KeyCode[] { KeyCode.LeftAlt, KeyCode.Mouse1 } },
            { "Fire3", new KeyCode[] { KeyCode.LeftCommand, KeyCode.Mouse2 } },
            { "Submit", new KeyCode[] { KeyCode.Return } },
            { "Cancel", new KeyCode[] { KeyCode.Escape } }
        };

        // Fed by the host between frames.
        static readonly HashSet<KeyCode> sHostHeld = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> sPressedSinceFrame = new HashSet<KeyCode>();
        static Vector2 sHostMouse;
        static Vector2 sMouseDeltaAccum;
        static float sWheelAccum;
        static readonly List<HostTouch> sHostTouches = new List<HostTouch>();
        static readonly Dictionary<string, float> sAxisOverrides = new Dictionary<string, float>();
        static string[] sJoysticks = new string[0];
        static readonly HashSet<string> sKnownButtons = new HashSet<string> { "Horizontal", "Vertical" };

        // This frame's sample and the previous frame's.
        static HashSet<KeyCode> sKeys = new HashSet<KeyCode>();
        static HashSet<KeyCode> sPrevKeys = new HashSet<KeyCode>();
        static Dictionary<string, bool> sButtons = new Dictionary<string, bool>();
        static Dictionary<string, bool> sPrevButtons = new Dictionary<string, bool>();
        static HashSet<KeyCode> sLatchedKeys = new HashSet<KeyCode>();
        static Dictionary<string, bool> sLatchedButtons = new Dictionary<string, bool>();
        static Vector2 sMouse;
        static Vector2 sMouseDelta;
        static float sWheel;
        static Touch[] sTouches = new Touch[0];

        /// <summary>
        /// Only stored in this stub: setting it to false still reports every host touch, whereas
        /// Unity then tracks a single touch.
        /// </summary>
        public static bool multiTouchEnabled { get; set; } = true;
        /// <summary>
        /// Only stored in this stub: touches never move the mouse position or press mouse buttons
        /// here, whereas Unity, while this is true, reports the first touch as mouse input.
        /// </summary>
        public static bool simulateMouseWithTouches { get; set; } = true;

        public static bool GetKey(KeyCode key) { return sKeys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return sKeys.Contains(key) && !sPrevKeys.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return !sKeys.Contains(key) && sPrevKeys.Contains(key); }

        public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
        public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

        /// <summary>Pixels, origin bottom left.</summary>
        public static Vector3 mousePosition { get { return new Vector3(sMouse.x, sMouse.y, 0f); } }

        public static bool anyKey { get { return sKeys.Count > 0; } }

        public static bool anyKeyDown
        {
            get
            {
                foreach (KeyCode k in sKeys)
                {
                    if (!sPrevKeys.Contains(k))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public static float GetAxis(string axisName)
        {
            float v;
            if (axisName != null && sAxisOverrides.TryGetValue(axisName, out v))
            {
                return v;
            }
            switch (axisName)
            {
                case "Horizontal":
                    return KeyAxis(KeyCode.D, KeyCode.RightArrow, KeyCode.A, KeyCode.LeftArrow);
                case "Vertical":
                    return KeyAxis(KeyCode.W, KeyCode.UpArrow, KeyCode.S, KeyCode.DownArrow);
                case "Mouse X":
                    return sMouseDelta.x * 0.1f;
                case "Mouse Y":
                    return sMouseDelta.y * 0.1f;
                case "Mouse ScrollWheel":
                    return sWheel * 0.1f;
            }
            KeyCode[] keys;
            if (axisName != null && sDefaultButtons.TryGetValue(axisName, out keys))
            {
                return AnyHeld(keys) ? 1f : 0f;
            }
            // Unity throws for an axis name that is not set up in its input settings, where this
            // stub returns 0.
            return 0f;
        }

        public static float GetAxisRaw(string axisName)
        {
            return GetAxis(axisName);
        }

        public static bool GetButton(string buttonName)
        {
            if (buttonName == null)
            {
                return false;
            }
            bool b;
            // A name with no override, default button or axis meaning reads false here and is
            // sampled from then on, whereas Unity throws for a button that is not set up in its
            // input settings.
            if (!sButtons.TryGetValue(buttonName, out b))
            {
                // First asked for: sampled from now on, so that its edges work from the next frame.
                b = ButtonNow(buttonName);
                sButtons[buttonName] = b;
                sKnownButtons.Add(buttonName);
            }
            return b;
        }

        public static bool GetButtonDown(string buttonName)
        {
            bool prev;
            return GetButton(buttonName) && !(buttonName != null && sPrevButtons.TryGetValue(buttonName, out prev) && prev);
        }

        public static bool GetButtonUp(string buttonName)
        {
            bool prev;
            return !GetButton(buttonName) && buttonName != null && sPrevButtons.TryGetValue(buttonName, out prev) && prev;
        }

        public static int touchCount { get { return sTouches.Length; } }

        public static Touch[] touches { get { return (Touch[])sTouches.Clone(); } }

        public static Touch GetTouch(int index)
        {
            return sTouches[index];
        }

        public static string[] GetJoystickNames()
        {
            return (string[])sJoysticks.Clone();
        }

        static float KeyAxis(KeyCode pos, KeyCode altPos, KeyCode neg, KeyCode altNeg)
        {
            float v = 0f;
            if (GetKey(pos) || GetKey(altPos))
            {
                v += 1f;
            }
            if (GetKey(neg) || GetKey(altNeg))
            {
                v -= 1f;
            }
            return v;
        }

        static bool AnyHeld(KeyCode[] keys)
        {
            foreach (KeyCode k in keys)
            {
                if (sKeys.Contains(k))
                {
                    return true;
                }
            }
            return false;
        }

        static bool ButtonNow(string name)
        {
            return name != null && GetAxis(name) != 0f;
        }

        // ---- host side (used through UnityEngine.Hosting.HostInput) ----

        internal static void HostSetKey(KeyCode key, bool down)
        {
            if (down)
            {
                if (sHostHeld.Add(key))
                {
                    sPressedSinceFrame.Add(key);
                }
            }
            else
            {
                sHostHeld.Remove(key);
            }
        }

        /// <summary>
        /// A locked cursor does not move: setting its position is no motion, and motion leaves it
        /// where it is.
        /// </summary>
        internal static void HostSetMouse(Vector2 position)
        {
            if (!Screen.lockCursor)
                sMouseDeltaAccum += position - sHostMouse;
            sHostMouse = position;
        }

        internal static void HostMoveMouse(Vector2 delta)
        {
            sMouseDeltaAccum += delta;
            if (!Screen.lockCursor)
                sHostMouse += delta;
        }

        internal static void HostWheel(float steps)
        {
            sWheelAccum += steps;
        }

        internal static void HostTouchDown(int fingerId, Vector2 position)
        {
            HostTouch t = FindHostTouch(fingerId);
            if (t != null)
            {
                t.Position = position;
                return;
            }
            t = new HostTouch();
            t.Id = fingerId;
            t.Position = position;
            t.LastPosition = position;
            t.IsNew = true;
            sHostTouches.Add(t);
        }

        internal static void HostTouchMove(int fingerId, Vector2 position)
        {
            HostTouch t = FindHostTouch(fingerId);
            if (t != null)
            {
                t.Position = position;
            }
        }

        internal static void HostTouchUp(int fingerId)
        {
            HostTouch t = FindHostTouch(fingerId);
            if (t != null)
            {
                t.Released = true;
            }
        }

        static HostTouch FindHostTouch(int fingerId)
        {
            foreach (HostTouch t in sHostTouches)
            {
                if (t.Id == fingerId && !t.Released)
                {
                    return t;
                }
            }
            return null;
        }

        internal static void HostSetAxis(string name, float value)
        {
            sAxisOverrides[name] = value;
        }

        internal static void HostClearAxis(string name)
        {
            sAxisOverrides.Remove(name);
        }

        internal static void HostSetJoysticks(string[] names)
        {
            sJoysticks = names == null ? new string[0] : (string[])names.Clone();
        }

        internal static void HostReset()
        {
            sHostHeld.Clear();
            sPressedSinceFrame.Clear();
            sHostMouse = Vector2.zero;
            sMouseDeltaAccum = Vector2.zero;
            sWheelAccum = 0f;
            sHostTouches.Clear();
            sAxisOverrides.Clear();
            sJoysticks = new string[0];
            sKeys = new HashSet<KeyCode>();
            sPrevKeys = new HashSet<KeyCode>();
            sButtons = new Dictionary<string, bool>();
            sPrevButtons = new Dictionary<string, bool>();
            sLatchedKeys = new HashSet<KeyCode>();
            sLatchedButtons = new Dictionary<string, bool>();
            sKnownButtons.Clear();
            sKnownButtons.Add("Horizontal");
            sKnownButtons.Add("Vertical");
            sMouse = Vector2.zero;
            sMouseDelta = Vector2.zero;
            sWheel = 0f;
            sTouches = new Touch[0];
            multiTouchEnabled = true;
            simulateMouseWithTouches = true;
        }

        // ---- frame loop ----

        /// <summary>
        /// Samples the host's input for this frame. A key pressed and released between two frames
        /// still counts as held for this frame. A touch that went down since the last frame is
        /// Began (even if already released: it is Ended the next frame); a released touch is
        /// reported once as Ended; otherwise Moved if it moved, else Stationary.
        /// </summary>
        internal static void BeginFrame(float deltaTime)
        {
            sPrevKeys = sLatchedKeys;
            sPrevButtons = sLatchedButtons;
            sKeys = new HashSet<KeyCode>(sHostHeld);
            sKeys.UnionWith(sPressedSinceFrame);
            sPressedSinceFrame.Clear();
            sMouse = sHostMouse;
            sMouseDelta = sMouseDeltaAccum;
            sMouseDeltaAccum = Vector2.zero;
            sWheel = sWheelAccum;
            sWheelAccum = 0f;

            List<Touch> touches = new List<Touch>();
            for (int i = 0; i < sHostTouches.Count; i++)
            {
                HostTouch t = sHostTouches[i];
                if (t.IsNew)
                {
                    t.IsNew = false;
                    t.LastPosition = t.Position;
                    touches.Add(new Touch(t.Id, t.Position, Vector2.zero, deltaTime, TouchPhase.Began));
                }
                else if (t.Released)
                {
                    touches.Add(new Touch(t.Id, t.Position, t.Position - t.LastPosition, deltaTime, TouchPhase.Ended));
                    sHostTouches.RemoveAt(i);
                    i--;
                }
                else
                {
                    Vector2 delta = t.Position - t.LastPosition;
                    t.LastPosition = t.Position;
                    bool moved = delta.x != 0f || delta.y != 0f;
                    touches.Add(new Touch(t.Id, t.Position, delta, deltaTime, moved ? TouchPhase.Moved : TouchPhase.Stationary));
                }
            }
            sTouches = touches.ToArray();

            Dictionary<string, bool> buttons = new Dictionary<string, bool>();
            foreach (string name in sDefaultButtons.Keys)
            {
                buttons[name] = ButtonNow(name);
            }
            foreach (string name in sAxisOverrides.Keys)
            {
                buttons[name] = ButtonNow(name);
            }
            foreach (string name in sKnownButtons)
            {
                buttons[name] = ButtonNow(name);
            }
            sButtons = buttons;
        }

        /// <summary>
        /// End of frame: this frame's sample is latched as the reference for the next frame's
        /// edges. Until that frame starts, Input still answers as in the frame just run.
        /// </summary>
        internal static void EndFrame()
        {
            sLatchedKeys = sKeys;
            sLatchedButtons = sButtons;
        }
    }
}
