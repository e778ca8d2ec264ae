// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2
    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7
    }

    public class Texture : Object
    {
        int mWidth;
        int mHeight;

        public virtual int width
        {
            get { return mWidth; }
            set { mWidth = value; }
        }

        public virtual int height
        {
            get { return mHeight; }
            set { mHeight = value; }
        }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        public int anisoLevel { get; set; } = 1;
    }

    /// <summary>
    /// A texture whose pixels are kept (row by row from the bottom left). New textures are white.
    /// ReadPixels cannot read a screen that is never drawn, so it leaves the pixels as they are.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        Color[] mPixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            base.width = width;
            base.height = height;
            this.format = format;
            mPixels = new Color[width * height];
            for (int i = 0; i < mPixels.Length; i++)
            {
                mPixels[i] = Color.white;
            }
        }

        internal override void OnCloned()
        {
            mPixels = (Color[])mPixels.Clone();
        }

        public TextureFormat format { get; private set; }

        public Color[] GetPixels()
        {
            return (Color[])mPixels.Clone();
        }

        public void SetPixels(Color[] colors)
        {
            if (colors == null || colors.Length < mPixels.Length)
            {
                Debug.LogError("Texture2D.SetPixels: size of data to be filled was larger than the size of data provided.");
                return;
            }
            System.Array.Copy(colors, mPixels, mPixels.Length);
        }

        /// <summary>Coordinates outside the texture are clamped to its edge.</summary>
        public Color GetPixel(int x, int y)
        {
            if (mPixels.Length == 0)
            {
                return Color.clear;
            }
            x = Mathf.Clamp(x, 0, width - 1);
            y = Mathf.Clamp(y, 0, height - 1);
            return mPixels[y * width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                mPixels[y * width + x] = color;
            }
        }

        /// <summary>
        /// Empty, as are the other Apply overloads. With no GPU copy there is nothing to upload,
        /// which is what Unity's Apply does with the pixels.
        /// </summary>
        public void Apply()
        {
        }

        public void Apply(bool updateMipmaps)
        {
        }

        /// <summary>
        /// The makeNoLongerReadable flag is ignored, so GetPixel and GetPixels keep working
        /// afterwards, where Unity would throw because the texture is no longer readable.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
        }
    }

    /// <summary>A render target that is never drawn into.</summary>
    public sealed class RenderTexture : Texture
    {
        static readonly List<RenderTexture> sTemporaryPool = new List<RenderTexture>();
        bool mCreated;

        public RenderTexture(int width, int height, int depth)
        {
            base.width = width;
            base.height = height;
            this.depth = depth;
        }

        public int depth { get; set; }

        public static RenderTexture active { get; set; }

        public static RenderTexture GetTemporary(int width, int height)
        {
            return GetTemporary(width, height, 0);
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer)
        {
            for (int i = 0; i < sTemporaryPool.Count; i++)
            {
                RenderTexture rt = sTemporaryPool[i];
                if (rt.width == width && rt.height == height && rt.depth == depthBuffer && !rt.mDestroyed)
                {
                    sTemporaryPool.RemoveAt(i);
                    return rt;
                }
            }
            return new RenderTexture(width, height, depthBuffer);
        }

        /// <summary>
        /// Released textures stay pooled until ResetAll, whereas Unity frees temporaries that are
        /// left unused for a few frames.
        /// </summary>
        public static void ReleaseTemporary(RenderTexture temp)
        {
            if ((object)temp != null && !sTemporaryPool.Contains(temp))
            {
                sTemporaryPool.Add(temp);
            }
        }

        internal static void ResetAll()
        {
            sTemporaryPool.Clear();
            active = null;
        }

        public bool Create()
        {
            // Only sets a flag and allocates nothing, unlike Unity's Create, which allocates the
            // texture on the GPU.
            mCreated = true;
            return true;
        }

        public void Release()
        {
            mCreated = false;
        }

        public bool IsCreated()
        {
            return mCreated;
        }

        public void DiscardContents()
        {
        }
    }
}
