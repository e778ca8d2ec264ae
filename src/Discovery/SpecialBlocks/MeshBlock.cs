/*
 * Builds a block whose shape comes from a Unity model hierarchy instead of a unit cube. Init walks
 * the model, collects every mesh by GameObject name, and stores two things for orientation slot 0:
 * collision triangles and vertex/UV/index sets. CreateCubeGeometry appends those sets to the
 * shared chunk buffers at the block's position. LightCubeGeometry then writes one color per vertex
 * from light-probe offsets sampled in the light arrays. Pick ray-tests the collision triangles,
 * and CreateItem builds a flattened icon mesh once and caches it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SollaRio;
using SollaRio.Container;
using UnityEngine;
using Ray = Microsoft.Xna.Framework.Ray;
using Object = UnityEngine.Object;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

namespace Discovery.SpecialBlocks
{
    /// <summary>
    /// Every per-orientation array is indexed by the value in bits 10 and up of a block's type or
    /// info word.
    /// </summary>
    public class MeshBlock : BlockBase
    {
        #region fields
        /// <summary>
        /// Root of the model hierarchy; Init walks it and every descendant to collect meshes.
        /// </summary>
        protected Transform mModel;
        /// <summary>
        /// Only this transform's own MeshFilter becomes the icon; its children are not used.
        /// </summary>
        protected Transform mIconModel;
        /// <summary>
        /// Cached icon mesh; CreateItem builds it on the first call while null and reuses it
        /// afterwards.
        /// </summary>
        public Mesh mIconMesh;
        // data collected when initializing
        protected Dictionary<string, MeshFilter> mSourceMeshes;
        public List<List<Vector3>>[] mLightProbesSource; // orientations x lightprobegroups x lightprobepositions
        public List<List<int>>[] mLightProbesIndeces; // orientations x lightprobegroups x light probe chunk indeces

        // lighting stuff
        protected Dictionary<string, List<Color>>[] mLightData; // orientation, probe group, precalculated colors

        //   pre-transformed geometry per orientation
        protected Dictionary<string, Triple<Vector3[], Vector2[], int[]>>[] mTriangleData;
        /// <summary>
        /// Collision triangles per orientation, one list per source mesh name; Pick and
        /// DrawCollTriangles read them.
        /// </summary>
        protected Dictionary<string, List<Triangle>>[] mColliders;
        /// <summary>
        /// Debug colors cycled per collider list in DrawCollTriangles; with five entries, the sixth
        /// list reuses red.
        /// </summary>
        protected Color[] mColorArray = new []
        {
            ColorExt.Red, ColorExt.YellowGreen, ColorExt.Blue, ColorExt.Yellow, ColorExt.Violet
        };
        #endregion fields

        public MeshBlock(int materialID, Transform model, Transform iconMesh)
            : base(materialID)
        {
            mModel = model;
            mIconModel = iconMesh;
        }

        /// <summary>
        /// Returns the stored arrays themselves, so writes by callers change what
        /// CreateCubeGeometry emits.
        /// </summary>
        public Dictionary<string, Triple<Vector3[], Vector2[], int[]>>[] TriangleData { get { return mTriangleData; } }
        #region privates
        /// <summary>
        /// Bakes matrix * root.localToWorldMatrix into the vertices of the root's own mesh.
        /// iconmesh is assigned before any check, so after either logged error the caller gets an
        /// empty mesh.
        /// </summary>
        internal static void GenerateIcon(out Mesh iconmesh, Transform root, Matrix4x4 matrix)
        {
            iconmesh = new Mesh();
            GameObject go = root.gameObject;
            MeshFilter meshfilter = go.GetComponent<MeshFilter>();
            if (meshfilter != null)
            {
                Mesh mesh = meshfilter.sharedMesh;
                if (mesh != null)
                {
                    Matrix4x4 tmpmatrix = root.localToWorldMatrix;
                    tmpmatrix = matrix * tmpmatrix;
                    // Unity returns copies from triangles and vertices, so transforming verts in
                    // place leaves the shared mesh untouched.
                    int[] tri = mesh.triangles; //triangle index array
                    Vector3[] verts = mesh.vertices;
                    for (int i = 0; i < verts.Length; ++i)
                    {
                        verts[i] = tmpmatrix.MultiplyPoint3x4(verts[i]);
                    }

                    iconmesh.vertices = verts;
                    iconmesh.uv = mesh.uv;
                    iconmesh.colors = mesh.colors;
                    iconmesh.triangles = tri;
                }
                else { Debug.LogError("No mesh in " + go.name); }
            }
            else { Debug.LogError("No Meshfilter component attached to " + go.name); }
        }

        /// <summary>
        /// Depth-first walk that adds each GameObject with a MeshFilter and mesh, keyed by
        /// GameObject name; a later object with the same name replaces an earlier one. The
        /// dictionary is created on first use and passed by ref, so the whole recursion fills one
        /// instance and entries from earlier calls remain.
        /// </summary>
        internal void ExtractMeshesFromTransform(Transform root, ref Dictionary<string, MeshFilter> meshStorage)
        {
            if (meshStorage == null) { meshStorage = new Dictionary<string, MeshFilter>(); }
            GameObject go = root.gameObject;
            MeshFilter meshfilter = go.GetComponent<MeshFilter>();
            if (meshfilter != null)
            {
                Mesh mesh = meshfilter.sharedMesh;
                if (mesh != null)
                {
                    meshStorage[go.name] = meshfilter;
                }
            }

            for (int i = 0; i < root.childCount; ++i)
            {
                ExtractMeshesFromTransform(root.GetChild(i), ref meshStorage);
            }
        }
        #endregion privates

        /// <summary>
        /// Allocates a single orientation slot, so only orientation 0 is filled here; higher
        /// orientation indices need these arrays replaced or enlarged first.
        /// </summary>
        public override void Init()
        {
            mColliders = new Dictionary<string, List<Triangle>>[1];
            mTriangleData = new Dictionary<string, Triple<Vector3[], Vector2[], int[]>>[1];
            mLightData = new Dictionary<string, List<Color>>[1];
            ExtractMeshesFromTransform(mModel, ref mSourceMeshes);
            // Translation by +0.5 on every axis. PreTransformGeometry applies it after a -0.5
            // shift, so the two cancel: a vertex placed by the local transform at (0.5, 0, 0.5)
            // stays there.
            var customTransformation = Matrix4x4.TRS(Vector3.one * 0.5f, Quaternion.identity, Vector3.one);
            mColliders[0] = CreateColliders(mSourceMeshes, customTransformation);
            mTriangleData[0] = PreTransformGeometry(mSourceMeshes, customTransformation);
        }

        /// <summary>
        /// Turns each index triple into a Triangle, with vertices moved by the object's full
        /// localToWorldMatrix and then by -0.5 per axis. GetTranslatedCopy fills a second list from
        /// those triangles using customTransformation, and that second list is stored under the
        /// mesh's name.
        /// </summary>
        public virtual Dictionary<string, List<Triangle>> CreateColliders(Dictionary<string, MeshFilter> sourceMeshes, Matrix4x4 customTransformation)
        {
            Dictionary<string, List<Triangle>> cols = new Dictionary<string, List<Triangle>>();

            foreach (KeyValuePair<string, MeshFilter> pair in mSourceMeshes)
            {
                MeshFilter mf = pair.Value;
                Mesh m = mf.sharedMesh;
                Matrix4x4 mat = mf.transform.localToWorldMatrix;
                mat = Matrix4x4.TRS(Vector3.one * -0.5f, Quaternion.identity, Vector3.one) * mat;
                List<Triangle> triangles = new List<Triangle>();
                int[] tri = m.triangles; //triangle index array
                Vector3[] verts = m.vertices;
                // Each step of three reads one face: indices i, i+1 and i+2.
                for (int i = 0; i < tri.Length; i += 3)
                {
                    Vector3 A = mat.MultiplyPoint3x4(verts[tri[i]]);
                    Vector3 B = mat.MultiplyPoint3x4(verts[tri[i + 1]]);
                    Vector3 C = mat.MultiplyPoint3x4(verts[tri[i + 2]]);
                    Triangle newTriangle = new Triangle(A, B, C);
                    triangles.Add(newTriangle);
                }
                List<Triangle> translatedEleCopy = new List<Triangle>();
                GetTranslatedCopy(triangles, customTransformation, translatedEleCopy);
                cols[pair.Key] = translatedEleCopy;
            }

            return cols;
        }

        /// <summary>
        /// Uses only each object's position, rotation and scale relative to its parent, not its
        /// world matrix. Vertices are multiplied by customTransformation * shift(-0.5) * local TRS.
        /// UVs and indices are kept as the mesh returns them, so indices still refer to this set's
        /// own vertex array.
        /// </summary>
        public static Dictionary<string, Triple<Vector3[], Vector2[], int[]>> PreTransformGeometry(Dictionary<string, MeshFilter> sourceMeshes, Matrix4x4 customTransformation)
        {
            Dictionary<string, Triple<Vector3[], Vector2[], int[]>> triangles = new Dictionary<string, Triple<Vector3[], Vector2[], int[]>>();

            foreach (KeyValuePair<string, MeshFilter> pair in sourceMeshes)
            {
                MeshFilter mf = pair.Value;
                Mesh m = mf.sharedMesh;
                Matrix4x4 mat = Matrix4x4.TRS(mf.transform.localPosition, mf.transform.localRotation, mf.transform.localScale);
                mat = Matrix4x4.TRS(Vector3.one * -0.5f, Quaternion.identity, Vector3.one) * mat;
                mat = customTransformation * mat;
                var verts = m.vertices;
                for (int i = 0; i < verts.Length; i++)
                {
                    verts[i] = mat.MultiplyPoint3x4(verts[i]);
                }
                var triple = new Triple<Vector3[], Vector2[], int[]>(verts, m.uv, m.triangles);
                triangles[pair.Key] = triple;
            }

            return triangles;
        }

        /// <summary>
        /// Turns each probe position into a 1D offset: rounded x times Chunk.xoffset, plus rounded
        /// z times Chunk.zoffset, plus rounded y, keeping the group structure. Example: (1.4, 3.6,
        /// -0.2) gives xoffset + 4. LightCubeGeometry adds these offsets to a block's index1D.
        /// </summary>
        public static List<List<int>> ConvertLightProbes(List<List<Vector3>> sourceLightProbes)
        {
            List<List<int>> ret = new List<List<int>>();
            foreach (var list in sourceLightProbes)
            {
                List<int> newList = new List<int>();
                foreach (var vec in list)
                {
                    //The following code expects positive y-Axis. Make sure: chunksize + 2*yInnerOffset + overground-space (= chunkIndex.mY * 16) is always positive
                    int x = (int)(Mathf.Round(vec.x) * Chunk.xoffset);
                    int z = (int)(Mathf.Round(vec.z) * Chunk.zoffset);
                    int y = (int)(Mathf.Round(vec.y));
                    int light1dIndex = (x + z + y);
                    newList.Add(light1dIndex);
                }
                ret.Add(newList);
            }
            return ret;
        }

        /// <summary>
        /// MultiplyVector applies only the rotation and scale part of matrix and ignores
        /// translation. New lists with the same group shape are returned, and the source lists are
        /// not changed.
        /// </summary>
        public static List<List<Vector3>> GetTranslatedLightProbeCopy(List<List<Vector3>> sourceLightProbes, Matrix4x4 matrix)
        {
            List<List<Vector3>> ret = new List<List<Vector3>>();
            foreach (var list in sourceLightProbes)
            {
                List<Vector3> newList = new List<Vector3>();
                foreach (var vec in list)
                {
                    Vector3 newVec = matrix.MultiplyVector(vec);
                    newList.Add(newVec);
                }
                ret.Add(newList);
            }
            return ret;
        }

        // we want to create a value that is between 1 (light proof) and 0 (darkest) from the given triangle data
        public static Dictionary<string, List<Color>> UpdateDirectionalLight(Dictionary<string, Triple<Vector3[], Vector2[], int[]>> triangleContainer, Vector3 lightDir, float ambientLight)
        {
            // Produces one color per vertex for each named geometry set, so each list's Count
            // equals that set's vertex count.
            Dictionary<string, List<Color>> newData = new Dictionary<string, List<Color>>();
            foreach (KeyValuePair<string, Triple<Vector3[], Vector2[], int[]>> pair in triangleContainer)
            {
                var verts = pair.Value.mA;
                var texCoords = pair.Value.mB; var tri = pair.Value.mC;
                // Vertices used by no triangle keep the default Color of all zeros. A vertex
                // shared by several triangles keeps the color of the last triangle that touches
                // it.
                var newData_ = new Color[verts.Length];

                for (int i = 0; i < tri.Length; i += 3)
                {
                    Vector3 A = verts[tri[i]];
                    Vector3 B = verts[tri[i + 1]];
                    Vector3 C = verts[tri[i + 2]];
                    var triangle = new Triangle(A, B, C);
                    float factor = Mathf.Clamp((Vector3.Dot(triangle.mNormal, lightDir) * 1) , 0, 1) + Mathf.Clamp((Vector3.Dot(triangle.mNormal, -lightDir) * 0.5f), 0, 1);
                    factor = 1;
                    Color colorToSet = new Color(factor, factor, factor);
                    newData_[tri[i]] = colorToSet;
                    newData_[tri[i + 1]] = colorToSet;
                    newData_[tri[i + 2]] = colorToSet;
                }
                newData[pair.Key] = new List<Color>(newData_);
            }
            return newData;
        }

        /// <summary>
        /// Shifts all UVs in place so their lowest x and y land on newTexStart, keeping the
        /// relative layout. Example: (0.2, 0.3) and (0.5, 0.9) with start (0.25, 0) become (0.25,
        /// 0) and (0.55, 0.6). An empty array is left as is.
        /// </summary>
        public static void ChangeTextureCoordinates(Vector2[] uvs, Vector2 newTexStart)
        {
            float minX = float.MaxValue;
            float minY = float.MaxValue;
            for (int i = 0; i < uvs.Length; ++i)
            {
                minX = Mathf.Min(minX, uvs[i].x);
                minY = Mathf.Min(minY, uvs[i].y);
            }
            Vector2 start = new Vector2(minX, minY);
            for (int i = 0; i < uvs.Length; ++i)
            {
                uvs[i] = uvs[i] - start + newTexStart;
            }
        }

        /// <summary>
        /// Each set's vertices are moved to (xChunk, y - 1, zChunk) and its UVs copied alongside.
        /// Its indices are offset by the vertex cursor so they point into the combined buffer.
        /// Example: a set of 4 vertices and 6 indices written at currVertIndex 10 stores 10 +
        /// tri[i], then the cursors advance by 4 and 6. The buffers need room past the cursors.
        /// </summary>
        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
        {
            // Type 2048 gives orientation 2; the result must be a slot that has been filled.
            int orientation = type >> 10;

            Matrix4x4 translate = Matrix4x4.TRS(new Vector3(xChunk, y - 1, zChunk), Quaternion.identity, Vector3.one);
            foreach (var entry in mTriangleData[orientation].Values)
            {
                var verts = entry.mA;
                var uv = entry.mB; var tri = entry.mC;
                for (int i = 0; i < verts.Length; ++i)
                {
                    vertArrayToAdd[currVertIndex + i] = translate.MultiplyPoint3x4(verts[i]);
                }
                Array.Copy(uv, 0, texArrayToAdd, currVertIndex, uv.Length);
                for (int i = 0; i < tri.Length; ++i)
                {
                    indexArrayToAdd[currIndex + i] = currVertIndex + tri[i];
                }
                currVertIndex += verts.Length;
                currIndex += tri.Length;
            }
        }

        /// <summary>
        /// Writes one color per light-data entry into vertArrayToLight, advancing currVertIndex
        /// once per entry. The colors line up with the vertices CreateCubeGeometry wrote only when
        /// counts and set order match.
        /// </summary>
        public override void LightCubeGeometry(ref Vector4 baseCol, int type, int index1D)
        {
            Color col = baseCol;
            int orientation = type >> 10;

            var lightProbeGroupCount = 0;
            // Each probe contributes clamp01(sun + lights) * darkFactor + (1 - darkFactor), so
            // even a fully dark probe gives 1 - darkFactor. With darkFactor 0.8, a sum of 0.25
            // gives 0.4 and a sum of 1 gives 1.
            float singleLightProofness = 1 - darkFactor;
            var indeces = mLightProbesIndeces[orientation];
            foreach (var list in mLightData[orientation].Values)
            {
                int currentIndex = index1D;
                for (int i = 0; i < list.Count; ++i) // for each probe in a probe group do:
                {
                    // lightProbeGroupCount runs across all sets, so the n-th entry overall uses
                    // the n-th probe group of this orientation.
                    var probeGroup = indeces[lightProbeGroupCount];
                    // Lightness is the product over the group's probes: an empty group leaves 1,
                    // and two probes at 0.4 give 0.16.
                    float probeGroupLightness = 1;
                    for (int j = 0; j < probeGroup.Count; ++j)
                    {
                        // probeGroup holds offsets from ConvertLightProbes, added to the block's
                        // own 1D index.
                        currentIndex = index1D + probeGroup[j];

                        probeGroupLightness *= Mathf.Clamp01(LA_Sun_float[currentIndex] + LA_Lights_float[currentIndex]) * darkFactor + singleLightProofness;
                    }
                    vertArrayToLight[currVertIndex] = baseCol * probeGroupLightness;
                    ++currVertIndex;
                    ++lightProbeGroupCount;
                }
            }
        }

        internal override void CreateItem(Mesh mesh, Color col1, Color col2, Color col3, float frontX, float frontY, float topX, float topY, float dTX, float dTY, float zDepth, float iconWidth, float iconHeight, float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
        {
            if (mIconMesh == null)
            {
                float scale = 0.9f;
                var factor = (iconHeight / iconWidth);
                // Translates by zDepth, turns 180 degrees about Y, and scales by 0.9 in x and 0.9
                // * iconHeight / iconWidth in y, with zero in z to flatten the model. Height 64
                // and width 32 give a y scale of 1.8.
                Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(0, 0, zDepth), Quaternion.AngleAxis(180, Vector3.up), 
                    new Vector3(1, factor, 0) * scale);
                MeshBlock.GenerateIcon(out mIconMesh, mIconModel, matrix);
                var texs1 = mIconMesh.uv;
                float tmpFloat3 = 0;
                float tmpFrontX = 0, tmpFrontY = 0;
                mBlockTypeDefinitions.GetTexCoordsForBlockType(mMaterialID,
                    out tmpFloat3, out tmpFloat3, out tmpFloat3, out tmpFloat3,
                    out tmpFrontX, out tmpFrontY, // indeces of Mesh block front
                    out tmpFloat3, out tmpFloat3, out tmpFloat3,
                    out tmpFloat3, out tmpFloat3, out tmpFloat3);


                // The icon UVs are shifted so their lowest corner sits at frontX * mDTX, frontY *
                // mDTY.
                var start = new Vector2(frontX * mDTX, (frontY) * mDTY);
                MeshBlock.ChangeTextureCoordinates(texs1, start);
                // Reading uv yields a copy, so the shifted array must be assigned back.
                mIconMesh.uv = texs1;
            }

            if (mesh != null)
            {
                // Clearing first lets a smaller vertex array be assigned while old triangles still
                // reference higher indices, which Unity would otherwise reject.
                mesh.Clear();
                mesh.vertices = mIconMesh.vertices;
                mesh.uv = mIconMesh.uv;
                mesh.colors = mIconMesh.colors;
                mesh.triangles = mIconMesh.triangles;
                // GenerateIcon copies no normals, so they are computed here.
                mesh.RecalculateNormals();
            }
        }

        /// <summary>
        /// Takes the orientation from bits 10 and up of blockinfo and tests that orientation's
        /// collision triangles.
        /// </summary>
        public override bool Pick(Microsoft.Xna.Framework.Ray ray, out Microsoft.Xna.Framework.Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
        {
            int orientation = blockinfo >> 10;
            return Pick(orientation, ray, out rs, maxDistance, blockinfo, ignoreNonWalkable);
        }

        /// <summary>
        /// Keeps the nearest hit with a distance from 0 up to, but not including, maxDistance. rs
        /// keeps the ray's origin, with its direction scaled by the chosen distance. For a unit
        /// direction, rs.Position + rs.Direction is the hit point; with no hit, the scale is
        /// maxDistance and false is returned. Example: maxDistance 5 with hits at 3.2 and 1.7 gives
        /// 1.7.
        /// </summary>
        protected virtual bool Pick(int orientation, Microsoft.Xna.Framework.Ray ray, out Microsoft.Xna.Framework.Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
        {
            float selectedDistance = maxDistance;
            bool returnedResult = false;

            foreach (List<Triangle> eleList in mColliders[orientation].Values) // there can be more collision meshes (subsets of the visible geometry)
            {
                foreach (Triangle ele in eleList)
                {
                    float distance = 0;
                    
                    bool hit = RayIntersectTriangle(ref ray, ele, ref distance); 
                    if(hit && distance >= 0 && distance < selectedDistance)
                    {
                        selectedDistance = distance;
                        returnedResult = true;
                    }
                }
            }


            // XNA's Ray is a struct, so scaling rs leaves ray unchanged.
            rs = ray;
            rs.Direction *= (selectedDistance);

            return returnedResult;
        }


        /// <summary>
        /// Draws the colliders of orientation 0.
        /// </summary>
        public override void DrawCollTriangles(UnityEngine.Vector3 offset)
        {
            DrawCollTriangles(offset, 0);
        }

        /// <summary>
        /// Colors change per collider list, not per triangle, so each source mesh's collision shape
        /// stands apart; offset is passed on to DrawTriangle.
        /// </summary>
        public virtual void DrawCollTriangles(UnityEngine.Vector3 offset, int orientation)
        {
            int index = 0;
            foreach (List<Triangle> eleList in mColliders[orientation].Values)
            {
                foreach (Triangle ele in eleList)
                {
                    DrawTriangle(ele, offset, mColorArray[index % mColorArray.Length]);
                }
                ++index;
            }
        }

    }
}
