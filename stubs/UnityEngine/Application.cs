// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        OSXWebPlayer = 3,
        OSXDashboardPlayer = 4,
        WindowsWebPlayer = 5,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        PS3 = 9,
        XBOX360 = 10,
        Android = 11,
        NaCl = 12,
        LinuxPlayer = 13,
        FlashPlayer = 15
    }

    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }
    }

    /// <summary>A Linux player: the data folder is the one the host names (HostApplication).</summary>
    public sealed class Application
    {
        public static string persistentDataPath
        {
            get
            {
                string dir = HostApplication.PersistentDataPath;
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>
        /// Gives the program's own base folder with any trailing slash removed; a Unity Linux
        /// player gives its separate data folder next to the executable instead.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        /// <summary>
        /// isEditor, isPlaying and platform are fixed values in this stub, whereas Unity reports
        /// whether the editor is running, whether play mode is on, and the real platform.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; }

        /// <summary>Prints "OpenURL: url" on standard output and records it in HostApplication.OpenedUrls.</summary>
        public static void OpenURL(string url)
        {
            // Nothing is opened here; Unity hands the URL to the system, which opens it in a
            // browser or the matching program.
            Console.Out.WriteLine("OpenURL: " + url);
            HostApplication.OpenedUrls.Add(url);
        }

        /// <summary>Asks the host to end its loop (EngineLoop.QuitRequested).</summary>
        public static void Quit()
        {
            // Only raises the flag; Unity closes the player application itself.
            EngineLoop.QuitRequested = true;
        }
    }

    /// <summary>Game time as the host steps it.</summary>
    public sealed class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Equal to deltaTime in this stub, whereas Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        /// <summary>The unscaled time the host has stepped since the start.</summary>
        public static float realtimeSinceStartup { get; internal set; }

        internal static void ResetAll()
        {
            deltaTime = 0f;
            fixedDeltaTime = 0.02f;
            time = 0f;
            timeScale = 1f;
            frameCount = 0;
            realtimeSinceStartup = 0f;
        }
    }

    /// <summary>The window; 1280x800 unless the host says otherwise (HostScreen).</summary>
    public sealed class Screen
    {
        internal static int sNativeWidth = 1280;
        internal static int sNativeHeight = 800;

        public static int width { get; private set; } = 1280;
        public static int height { get; private set; } = 800;
        public static bool fullScreen { get; set; }
        public static bool lockCursor { get; set; }
        public static bool showCursor { get; set; } = true;
        /// <summary>
        /// Fixed at 96 here; Unity reports the device's own value, or 0 when it is unknown.
        /// </summary>
        public static float dpi { get { return 96f; } }

        public static Resolution currentResolution
        {
            get
            {
                Resolution r = new Resolution();
                r.width = sNativeWidth;
                r.height = sNativeHeight;
                // The refresh rate is fixed at 60 here, where Unity reports the display's actual
                // rate.
                r.refreshRate = 60;
                return r;
            }
        }

        public static Resolution[] resolutions
        {
            // Holds only the current resolution, whereas Unity lists every full-screen mode the
            // display supports.
            get { return new Resolution[] { currentResolution }; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetResolution(width, height, fullscreen, 0);
        }

        /// <summary>
        /// preferredRefreshRate is ignored here, whereas Unity passes it on when it changes the
        /// display mode.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }

        internal static void SetNative(int w, int h)
        {
            sNativeWidth = w;
            sNativeHeight = h;
            width = w;
            height = h;
        }

        internal static void ResetAll()
        {
            SetNative(1280, 800);
            fullScreen = false;
            lockCursor = false;
            showCursor = true;
        }
    }

    /// <summary>Writes to standard error: "Log: ", "Warning: ", "Error: ", "Exception: " and the message.</summary>
    public sealed class Debug
    {
        /// <summary>
        /// Fixed true in this stub, whereas Unity gives false in a player that is not a development
        /// build.
        /// </summary>
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { Write("Log: ", message); }
        public static void Log(object message, Object context) { Write("Log: ", message); }
        public static void LogWarning(object message) { Write("Warning: ", message); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message); }
        public static void LogError(object message) { Write("Error: ", message); }
        public static void LogError(object message, Object context) { Write("Error: ", message); }
        public static void LogException(Exception exception) { Write("Exception: ", exception); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void Break() { }

        static void Write(string prefix, object message)
        {
            Console.Error.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
        }
    }

    /// <summary>Assets the host registered (HostResources.Register); null for any other path.</summary>
    public sealed class Resources
    {
        public static Object Load(string path)
        {
            return HostResources.Find(path, typeof(Object));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            return HostResources.Find(path, systemTypeInstance);
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)HostResources.Find(path, typeof(T));
        }
    }

    public sealed class SystemInfo
    {
        /// <summary>A SHA-1 hex string of the machine name: stable on one machine.</summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using (SHA1 sha = SHA1.Create())
                {
                    byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
                    StringBuilder sb = new StringBuilder();
                    foreach (byte b in hash)
                    {
                        sb.Append(b.ToString("x2"));
                    }
                    return sb.ToString();
                }
            }
        }

        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        /// <summary>
        /// deviceModel and graphicsMemorySize are fixed values here, whereas Unity reports the
        /// machine's own model and video memory.
        /// </summary>
        public static string deviceModel { get { return "PC"; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static int graphicsMemorySize { get { return 0; } }
    }

    public sealed class WWW
    {
        /// <summary>
        /// Letters, digits and "-", "_", "." stay; a space becomes "+"; every other character
        /// becomes %XX (upper-case hex) for each of its UTF-8 bytes.
        /// </summary>
        public static string EscapeURL(string s)
        {
            if (s == null)
            {
                return null;
            }
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.')
                {
                    sb.Append(c);
                }
                else if (c == ' ')
                {
                    sb.Append('+');
                }
                else
                {
                    sb.Append('%').Append(b.ToString("X2"));
                }
            }
            return sb.ToString();
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type m_Type0;
        public Type m_Type1;
        public Type m_Type2;

        public RequireComponent(Type requiredComponent)
        {
            m_Type0 = requiredComponent;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
        }

        public RequireComponent(Type requiredComponent, Type requiredComponent2, Type requiredComponent3)
        {
            m_Type0 = requiredComponent;
            m_Type1 = requiredComponent2;
            m_Type2 = requiredComponent3;
        }
    }
}
