// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A camera that renders nothing. The frame loop still calls OnPreRender, OnPostRender and
    /// OnRenderImage on the scripts of every enabled camera's object.
    /// </summary>
    public sealed class Camera : Behaviour
    {
        float mAspect = -1f;

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; } = new Color(0.192156866f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }

        /// <summary>Screen.width / Screen.height unless set.</summary>
        public float aspect
        {
            get { return mAspect > 0f ? mAspect : (float)Screen.width / Screen.height; }
            set { mAspect = value; }
        }

        public void ResetAspect()
        {
            mAspect = -1f;
        }

        /// <summary>
        /// This stub has no viewport rect, so the size is always the whole target's, whereas Unity
        /// scales it by the camera's rect.
        /// </summary>
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        /// <summary>The camera being rendered during camera callbacks, else null.</summary>
        public static Camera current { get; internal set; }

        /// <summary>Unity picks the camera tagged MainCamera; without tags, the first enabled camera in the scene.</summary>
        public static Camera main
        {
            get
            {
                List<Camera> all = Enabled();
                return all.Count > 0 ? all[0] : null;
            }
        }

        internal static List<Camera> Enabled()
        {
            List<Camera> list = new List<Camera>();
            foreach (GameObject go in Scene.GameObjects)
            {
                if (go.mDestroyed || !go.activeInHierarchy || !Scene.IsInScene(go))
                {
                    continue;
                }
                foreach (Component c in go.mComponents)
                {
                    Camera cam = c as Camera;
                    if ((object)cam != null && cam.enabled)
                    {
                        list.Add(cam);
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Does nothing here, whereas Unity renders the camera's view immediately.
        /// </summary>
        public void Render()
        {
        }
    }

    /// <summary>Accepts every drawing call and draws nothing.</summary>
    public sealed class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { }
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, Material mat, int pass) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix) { }
        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation) { }
        public static void DrawMeshNow(Mesh mesh, Vector3 position, Quaternion rotation, int materialIndex) { }
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
    }

    /// <summary>Immediate-mode drawing; every call is accepted and draws nothing.</summary>
    public sealed class GL
    {
        public const int LINES = 1;
        public const int TRIANGLES = 4;
        public const int TRIANGLE_STRIP = 5;
        public const int QUADS = 7;

        public static void Begin(int mode) { }
        public static void End() { }
        public static void Vertex3(float x, float y, float z) { }
        public static void Vertex(Vector3 v) { }
        public static void TexCoord2(float x, float y) { }
        public static void TexCoord(Vector3 v) { }
        public static void MultiTexCoord2(int unit, float x, float y) { }
        public static void MultiTexCoord(int unit, Vector3 v) { }
        public static void Color(Color c) { }
        public static void Clear(bool clearDepth, bool clearColor, Color backgroundColor) { }
        public static void LoadOrtho() { }
        public static void LoadIdentity() { }
        public static void LoadPixelMatrix() { }
        public static void MultMatrix(Matrix4x4 mat) { }
        public static void PushMatrix() { }
        public static void PopMatrix() { }
    }

    /// <summary>Editor gizmos; the colour is kept, nothing is drawn.</summary>
    public sealed class Gizmos
    {
        public static Color color { get; set; } = UnityEngine.Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawRay(Vector3 from, Vector3 direction) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }

    /// <summary>Scene render settings, kept as plain values.</summary>
    public sealed class RenderSettings
    {
        /// <summary>
        /// These values change nothing in this stub, whereas in Unity they drive the scene's fog
        /// and ambient light.
        /// </summary>
        public static bool fog { get; set; }
        public static Color fogColor { get; set; }
        public static float fogDensity { get; set; }
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
        public static Color ambientLight { get; set; }

        static RenderSettings()
        {
            ResetAll();
        }

        internal static void ResetAll()
        {
            fog = false;
            fogColor = new Color(0.5f, 0.5f, 0.5f, 1f);
            fogDensity = 0.01f;
            fogStartDistance = 0f;
            fogEndDistance = 300f;
            ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        }
    }
}
