// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Mesh data, kept but never drawn. As in Unity, the array getters return copies, the setters
    /// copy, and arrays that do not fit the vertices are refused with an error.
    /// </summary>
    public sealed class Mesh : Object
    {
        Vector3[] mVertices = new Vector3[0];
        Vector3[] mNormals = new Vector3[0];
        Vector2[] mUv = new Vector2[0];
        Vector2[] mUv2 = new Vector2[0];
        Color[] mColors = new Color[0];
        List<int[]> mSubMeshes = new List<int[]> { new int[0] };

        public Mesh()
        {
        }

        internal override void OnCloned()
        {
            mVertices = (Vector3[])mVertices.Clone();
            mNormals = (Vector3[])mNormals.Clone();
            mUv = (Vector2[])mUv.Clone();
            mUv2 = (Vector2[])mUv2.Clone();
            mColors = (Color[])mColors.Clone();
            List<int[]> subs = new List<int[]>();
            foreach (int[] s in mSubMeshes)
            {
                subs.Add((int[])s.Clone());
            }
            mSubMeshes = subs;
        }

        public int vertexCount { get { return mVertices.Length; } }

        public Vector3[] vertices
        {
            get { return (Vector3[])mVertices.Clone(); }
            set
            {
                Vector3[] v = value ?? new Vector3[0];
                if (v.Length < mVertices.Length && MaxIndex() >= v.Length)
                {
                    Debug.LogError("Mesh.vertices is too small. The supplied vertex array has less vertices than are referenced by the triangles array.");
                    return;
                }
                mVertices = (Vector3[])v.Clone();
                // Per-vertex channels already set follow the new vertex count.
                Fit(ref mNormals);
                Fit(ref mUv);
                Fit(ref mUv2);
                Fit(ref mColors);
            }
        }

        public Vector3[] normals
        {
            get { return (Vector3[])mNormals.Clone(); }
            set { mNormals = CheckSize(value, mNormals, "normals"); }
        }

        public Vector2[] uv
        {
            get { return (Vector2[])mUv.Clone(); }
            set { mUv = CheckSize(value, mUv, "uv"); }
        }

        public Vector2[] uv2
        {
            get { return (Vector2[])mUv2.Clone(); }
            set { mUv2 = CheckSize(value, mUv2, "uv2"); }
        }

        public Color[] colors
        {
            get { return (Color[])mColors.Clone(); }
            set { mColors = CheckSize(value, mColors, "colors"); }
        }

        void Fit<T>(ref T[] channel)
        {
            if (channel.Length != 0 && channel.Length != mVertices.Length)
            {
                Array.Resize(ref channel, mVertices.Length);
            }
        }

        // A channel must be empty or have one entry per vertex; otherwise the old one stays.
        T[] CheckSize<T>(T[] value, T[] old, string what)
        {
            if (value == null || value.Length == 0)
            {
                return new T[0];
            }
            if (value.Length != mVertices.Length)
            {
                Debug.LogError("Mesh." + what + " is out of bounds. The supplied array needs to be the same size as the Mesh.vertices array.");
                return old;
            }
            return (T[])value.Clone();
        }

        /// <summary>Get: the indices of all submeshes in order. Set: one submesh with these indices.</summary>
        public int[] triangles
        {
            get
            {
                List<int> all = new List<int>();
                foreach (int[] s in mSubMeshes)
                {
                    all.AddRange(s);
                }
                return all.ToArray();
            }
            set
            {
                int[] t = value ?? new int[0];
                if (!CheckIndices(t))
                {
                    return;
                }
                mSubMeshes = new List<int[]> { (int[])t.Clone() };
            }
        }

        public int subMeshCount
        {
            get { return mSubMeshes.Count; }
            set
            {
                int count = Math.Max(value, 0);
                while (mSubMeshes.Count > count)
                {
                    mSubMeshes.RemoveAt(mSubMeshes.Count - 1);
                }
                while (mSubMeshes.Count < count)
                {
                    mSubMeshes.Add(new int[0]);
                }
            }
        }

        public void SetTriangles(int[] triangles, int submesh)
        {
            if (submesh < 0 || submesh >= mSubMeshes.Count)
            {
                Debug.LogError("Failed setting triangles. Submesh index is out of bounds.");
                return;
            }
            int[] t = triangles ?? new int[0];
            if (!CheckIndices(t))
            {
                return;
            }
            mSubMeshes[submesh] = (int[])t.Clone();
        }

        public int[] GetTriangles(int submesh)
        {
            if (submesh < 0 || submesh >= mSubMeshes.Count)
            {
                Debug.LogError("Failed getting triangles. Submesh index is out of bounds.");
                return new int[0];
            }
            return (int[])mSubMeshes[submesh].Clone();
        }

        bool CheckIndices(int[] t)
        {
            if (t.Length % 3 != 0)
            {
                Debug.LogError("Failed setting triangles. The number of supplied triangle indices must be a multiple of 3.");
                return false;
            }
            foreach (int i in t)
            {
                if (i < 0 || i >= mVertices.Length)
                {
                    Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                    return false;
                }
            }
            return true;
        }

        int MaxIndex()
        {
            int max = -1;
            foreach (int[] s in mSubMeshes)
            {
                foreach (int i in s)
                {
                    if (i > max)
                    {
                        max = i;
                    }
                }
            }
            return max;
        }

        /// <summary>Removes all vertex data and triangle indices; the submesh count stays.</summary>
        public void Clear()
        {
            mVertices = new Vector3[0];
            mNormals = new Vector3[0];
            mUv = new Vector2[0];
            mUv2 = new Vector2[0];
            mColors = new Color[0];
            for (int i = 0; i < mSubMeshes.Count; i++)
            {
                mSubMeshes[i] = new int[0];
            }
        }

        /// <summary>
        /// Each vertex gets the normalised sum of the face normals of the triangles using it. A
        /// front face winds clockwise seen from the front, so its normal is (b - a) x (c - a).
        /// </summary>
        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[mVertices.Length];
            foreach (int[] s in mSubMeshes)
            {
                for (int i = 0; i + 2 < s.Length; i += 3)
                {
                    Vector3 a = mVertices[s[i]];
                    Vector3 b = mVertices[s[i + 1]];
                    Vector3 c = mVertices[s[i + 2]];
                    Vector3 face = Vector3.Cross(b - a, c - a).normalized;
                    n[s[i]] += face;
                    n[s[i + 1]] += face;
                    n[s[i + 2]] += face;
                }
            }
            for (int i = 0; i < n.Length; i++)
            {
                n[i] = n[i].normalized;
            }
            mNormals = n;
        }

        /// <summary>
        /// Unity computes the mesh's bounding volume from its vertices here. This stub keeps no
        /// bounds, so the call does nothing.
        /// </summary>
        public void RecalculateBounds()
        {
        }

        /// <summary>
        /// In Unity this reorders the mesh data for faster rendering. Here the vertices and
        /// triangle indices stay exactly as they were.
        /// </summary>
        public void Optimize()
        {
        }
    }
}
