// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace UnityEngine
{
    /// <summary>A shader by name. Every shader is supported; nothing is compiled.</summary>
    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> sByName = new Dictionary<string, Shader>();

        internal Shader(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Always true in this stub; Unity gives false when the shader cannot run on the hardware.
        /// </summary>
        public bool isSupported { get { return true; } }

        /// <summary>
        /// Fixed at 2000 in this stub, unlike Unity, which gives the queue the shader declares,
        /// such as 3000 for transparent shaders.
        /// </summary>
        public int renderQueue { get { return 2000; } }

        /// <summary>Always finds one: the same Shader object for the same name.</summary>
        public static Shader Find(string name)
        {
            Shader s;
            // Unlike Unity's Shader.Find, which gives null for an unknown name, this stub makes
            // and caches a new shader.
            if (!sByName.TryGetValue(name ?? "", out s) || s.mDestroyed)
            {
                s = new Shader(name ?? "");
                sByName[name ?? ""] = s;
            }
            return s;
        }
    }

    /// <summary>A shader and its property values, kept for whoever reads them back.</summary>
    public class Material : Object
    {
        Shader mShader;
        Dictionary<string, Color> mColors = new Dictionary<string, Color>();
        Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();
        Dictionary<string, float> mFloats = new Dictionary<string, float>();
        Dictionary<string, Vector4> mVectors = new Dictionary<string, Vector4>();
        int mRenderQueue = -1;

        /// <summary>Unity 4: a material from shader source; the shader takes the name the source declares.</summary>
        public Material(string contents)
        {
            string shaderName = "";
            if (contents != null)
            {
                Match m = Regex.Match(contents, "Shader\\s*\"([^\"]*)\"");
                if (m.Success)
                {
                    shaderName = m.Groups[1].Value;
                }
            }
            mShader = Shader.Find(shaderName);
        }

        public Material(Shader shader)
        {
            mShader = shader;
        }

        public Material(Material source)
        {
            CopyFrom(source);
            name = source.name;
        }

        void CopyFrom(Material source)
        {
            mShader = source.mShader;
            mColors = new Dictionary<string, Color>(source.mColors);
            mTextures = new Dictionary<string, Texture>(source.mTextures);
            mFloats = new Dictionary<string, float>(source.mFloats);
            mVectors = new Dictionary<string, Vector4>(source.mVectors);
            mRenderQueue = source.mRenderQueue;
        }

        internal override void OnCloned()
        {
            CopyFrom(this);
        }

        public Shader shader
        {
            get { return mShader; }
            set { mShader = value; }
        }

        /// <summary>"_Color"; white until set, like the usual default of a shader's main colour.</summary>
        public Color color
        {
            get
            {
                Color c;
                return mColors.TryGetValue("_Color", out c) ? c : Color.white;
            }
            set { mColors["_Color"] = value; }
        }

        public Texture mainTexture
        {
            get { return GetTexture("_MainTex"); }
            set { SetTexture("_MainTex", value); }
        }

        public int renderQueue
        {
            get { return mRenderQueue >= 0 ? mRenderQueue : ((object)mShader != null ? mShader.renderQueue : 2000); }
            set { mRenderQueue = value; }
        }

        public int passCount { get { return 1; } }

        /// <summary>
        /// True only for names set through the setters here; Unity instead checks the properties
        /// the shader declares.
        /// </summary>
        public bool HasProperty(string propertyName)
        {
            return mColors.ContainsKey(propertyName) || mTextures.ContainsKey(propertyName) || mFloats.ContainsKey(propertyName) || mVectors.ContainsKey(propertyName);
        }

        public void SetColor(string propertyName, Color color)
        {
            mColors[propertyName] = color;
        }

        /// <summary>The colour set under that name; black with alpha 0 if none was.</summary>
        public Color GetColor(string propertyName)
        {
            if (propertyName == "_Color")
            {
                return color;
            }
            Color c;
            return mColors.TryGetValue(propertyName, out c) ? c : new Color(0f, 0f, 0f, 0f);
        }

        public void SetTexture(string propertyName, Texture texture)
        {
            mTextures[propertyName] = texture;
        }

        public Texture GetTexture(string propertyName)
        {
            Texture t;
            return mTextures.TryGetValue(propertyName, out t) ? t : null;
        }

        public void SetFloat(string propertyName, float value)
        {
            mFloats[propertyName] = value;
        }

        public float GetFloat(string propertyName)
        {
            float f;
            return mFloats.TryGetValue(propertyName, out f) ? f : 0f;
        }

        public void SetVector(string propertyName, Vector4 vector)
        {
            mVectors[propertyName] = vector;
        }

        public Vector4 GetVector(string propertyName)
        {
            Vector4 v;
            return mVectors.TryGetValue(propertyName, out v) ? v : Vector4.zero;
        }

        /// <summary>Nothing is drawn; the pass is always accepted.</summary>
        public bool SetPass(int pass)
        {
            return true;
        }
    }
}
