// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System.Collections.Generic;
using UnityEngine.Hosting;

namespace UnityEngine
{
    public class GUIStyleState
    {
        /// <summary>Black until set, as on a new GUIStyle.</summary>
        public Color textColor { get; set; } = Color.black;

        public Texture2D background { get; set; }
    }

    public class GUIContent
    {
        public GUIContent()
        {
            text = "";
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public class GUIStyle
    {
        public GUIStyle()
        {
            normal = new GUIStyleState();
        }

        public GUIStyle(GUIStyle other)
        {
            normal = new GUIStyleState();
            normal.textColor = other.normal.textColor;
            normal.background = other.normal.background;
            fontSize = other.fontSize;
            name = other.name;
        }

        public string name { get; set; } = "";
        public GUIStyleState normal { get; set; }

        /// <summary>0 means the font's own size; the stand-in takes that as 16.</summary>
        public int fontSize { get; set; }

        /// <summary>
        /// The stand-in has no fonts, so the size is an estimate: height = round(size * 1.2) and
        /// width = characters * size * 0.55, where size is fontSize or 16 when fontSize is 0.
        /// </summary>
        public Vector2 CalcSize(GUIContent content)
        {
            float size = fontSize > 0 ? fontSize : 16f;
            int chars = content == null || content.text == null ? 0 : content.text.Length;
            return new Vector2(chars * size * 0.55f, Mathf.Round(size * 1.2f));
        }
    }

    public sealed class GUISkin : Object
    {
        public GUISkin()
        {
            label = new GUIStyle();
            label.name = "label";
            label.normal.textColor = Color.white;
            box = new GUIStyle();
            box.name = "box";
            box.normal.textColor = Color.white;
        }

        public GUIStyle label { get; set; }
        public GUIStyle box { get; set; }
    }

    /// <summary>
    /// Immediate-mode GUI. Nothing is drawn: during the frame's OnGUI phase each Label and each
    /// texture draw is recorded in screen pixels (GUI.matrix applied) for UnityEngine.Hosting.GUIRecorder.
    /// </summary>
    public sealed class GUI
    {
        static GUISkin sSkin;
        static readonly Stack<Rect> sScrollViews = new Stack<Rect>();
        static readonly Stack<Vector2> sOffsets = new Stack<Vector2>();

        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        public static int depth { get; set; }
        public static bool enabled { get; set; } = true;

        public static GUISkin skin
        {
            get
            {
                if ((object)sSkin == null)
                {
                    sSkin = new GUISkin();
                }
                return sSkin;
            }
            set { sSkin = value; }
        }

        internal static void ResetState()
        {
            color = Color.white;
            matrix = Matrix4x4.identity;
            depth = 0;
            enabled = true;
            sScrollViews.Clear();
            sOffsets.Clear();
        }

        internal static void ResetAll()
        {
            ResetState();
            sSkin = null;
        }

        public static void Label(Rect position, string text)
        {
            Label(position, text, skin.label);
        }

        public static void Label(Rect position, string text, GUIStyle style)
        {
            Rect screen;
            if (!ToScreen(position, out screen))
            {
                return;
            }
            Color textColor = style == null ? Color.white : style.normal.textColor;
            GUIRecorder.AddLabel(text, screen, textColor * color);
        }

        public static void DrawTexture(Rect position, Texture image)
        {
            DrawTextureWithTexCoords(position, image, new Rect(0f, 0f, 1f, 1f), true);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords)
        {
            DrawTextureWithTexCoords(position, image, texCoords, true);
        }

        public static void DrawTextureWithTexCoords(Rect position, Texture image, Rect texCoords, bool alphaBlend)
        {
            Rect screen;
            if (!ToScreen(position, out screen))
            {
                return;
            }
            GUIRecorder.AddTexture(image, screen, texCoords, color);
        }

        /// <summary>
        /// Contents are placed in viewRect's coordinates, scrolled by scrollPosition and shown in
        /// position; nothing can be dragged, so the scroll position comes back unchanged.
        /// </summary>
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect viewRect)
        {
            Vector2 outer = sOffsets.Count > 0 ? sOffsets.Peek() : Vector2.zero;
            sScrollViews.Push(new Rect(position.x + outer.x, position.y + outer.y, position.width, position.height));
            sOffsets.Push(new Vector2(outer.x + position.x - viewRect.x - scrollPosition.x, outer.y + position.y - viewRect.y - scrollPosition.y));
            return scrollPosition;
        }

        public static void EndScrollView()
        {
            EndScrollView(true);
        }

        public static void EndScrollView(bool handleScrollWheel)
        {
            if (sScrollViews.Count > 0)
            {
                sScrollViews.Pop();
                sOffsets.Pop();
            }
        }

        // GUI rectangle -> screen pixels (top left origin). Inside a scroll view the rectangle is
        // offset first, and one lying wholly outside the view is clipped away.
        static bool ToScreen(Rect r, out Rect screen)
        {
            screen = r;
            if (!GUIRecorder.Recording)
            {
                return false;
            }
            if (sOffsets.Count > 0)
            {
                Vector2 o = sOffsets.Peek();
                r = new Rect(r.x + o.x, r.y + o.y, r.width, r.height);
                Rect clip = sScrollViews.Peek();
                if (r.xMax <= clip.xMin || r.xMin >= clip.xMax || r.yMax <= clip.yMin || r.yMin >= clip.yMax)
                {
                    return false;
                }
            }
            Matrix4x4 m = matrix;
            Vector3[] corners =
            {
                m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMin, 0f)),
                m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMin, 0f)),
                m.MultiplyPoint3x4(new Vector3(r.xMin, r.yMax, 0f)),
                m.MultiplyPoint3x4(new Vector3(r.xMax, r.yMax, 0f))
            };
            float x0 = corners[0].x, x1 = corners[0].x, y0 = corners[0].y, y1 = corners[0].y;
            foreach (Vector3 c in corners)
            {
                x0 = Mathf.Min(x0, c.x);
                x1 = Mathf.Max(x1, c.x);
                y0 = Mathf.Min(y0, c.y);
                y1 = Mathf.Max(y1, c.y);
            }
            screen = Rect.MinMaxRect(x0, y0, x1, y1);
            return true;
        }
    }
}
