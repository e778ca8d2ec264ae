/*
 * Base for block types: holds the static buffers that chunk meshing fills, and default behaviour
 * for placing, picking and lighting a block. CreateCubeSide and CreateCrossBillboard append
 * vertices, UVs and indices at shared counters, while LightCubeSide and LightCrossBillboard append
 * one color per such vertex, so a lighting pass over the same blocks in the same order lines up
 * with the geometry when currVertIndex starts from the same value. Neighbour lookups add
 * precomputed offsets to a flat cell index. SetToChunk writes a cell and keeps chunk lights in
 * step, packing a torch's facing above the low 10 type bits.
 */
using System.Collections.Generic;

using UnityEngine;

using Discovery;
using Discovery.DebugCode;
using SollaRio;

namespace Discovery.SpecialBlocks
{
    /// <summary>
    /// Subclasses must provide Init, CreateCubeGeometry and LightCubeGeometry; every other hook has
    /// a default here that accepts or does nothing, and the static members are shared by all block
    /// types rather than tied to an instance.
    /// </summary>
    public abstract class BlockBase
    {
        /// <summary>
        /// Must be assigned before CreateCubeSide or LightCubeSide run, since both read
        /// mHasTransparency from it with the type masked to its low 10 bits.
        /// </summary>
        internal static BlockTypeDefinitions mBlockTypeDefinitions = null;

        /// <summary>
        /// Sun light per cell, read at lightxyz plus one of the neighbour offsets below, so it must
        /// span every cell those offsets can reach.
        /// </summary>
        public static float[] LA_Sun_float;

        /// <summary>
        /// Block light per cell, read with the same indexing as LA_Sun_float and added on top of
        /// the sun term.
        /// </summary>
        public static float[] LA_Lights_float;

        public static int[] sChunkCubeArray;

        /// <summary>
        /// Shared vertex and UV output; currVertIndex is the next free slot and advances by four
        /// per emitted cube face and eight per cross billboard.
        /// </summary>
        internal static Vector3[] vertArrayToAdd;
        internal static Vector2[] texArrayToAdd;
        internal static int currVertIndex = 0;

        internal static int lightVertIndex;

        /// <summary>
        /// Opaque index list with currIndex as its fill count; CreateCubeSide is handed whichever
        /// index array and counter apply by ref, so the chosen static counter is the one that
        /// advances.
        /// </summary>
        internal static int[] indexArrayToAdd;
        internal static int currIndex = 0;

        internal static int lightTransVertIndex;

        /// <summary>
        /// Index list for transparent geometry; CreateCrossBillboard always writes here and moves
        /// currTransIndex by twelve.
        /// </summary>
        internal static int[] indexTransArrayToAdd;
        internal static int currTransIndex = 0;

        internal static int lightWaterVertIndex;

        /// <summary>
        /// Index list for water geometry, filled the same way when passed to CreateCubeSide.
        /// </summary>
        internal static int[] indexWaterArrayToAdd;
        internal static int currWaterIndex = 0;

        /// <summary>
        /// One color per vertex; the lighting methods write here at currVertIndex, so a lighting
        /// pass shares the counter with the geometry it colors.
        /// </summary>
        internal static Color[] vertArrayToLight;
        static internal Color empty = Color.white;
        /// <summary>
        /// Guards the color writes and counter increments in LightCubeSide and LightCrossBillboard.
        /// </summary>
        static internal object vertIndexLock = new object();

        

        
        // how much the neighbouring cube affects the current cube lighting
        protected float darkFactor = 0.35f;
        protected float leftFactor = 1f;
        protected float rightFactor = 1f;
        protected float frontFactor = 1f;
        protected float backFactor = 1f;
        protected float topFactor = 1f;
        protected float bottomFactor = 1f;

        /// <summary>
        /// Offsets into a flattened cell array for the 3x3x3 neighbourhood: in each name the digit
        /// 0, 1 or 2 means -1, 0 or +1 on that axis, with x stepping by Chunk.xoffset, z by
        /// Chunk.zoffset and y by 1. For example X0Y2Z0 = -xoffset - zoffset + 1 reaches the cell
        /// at x-1, y+1, z-1.
        /// </summary>
        protected static int X0Y1Z0 = -Chunk.xoffset - Chunk.zoffset;
        protected static int X0Y2Z0 = -Chunk.xoffset - Chunk.zoffset + 1;
        protected static int X0Y0Z0 = -Chunk.xoffset - Chunk.zoffset - 1;
        protected static int X0Y1Z1 = -Chunk.xoffset;
        protected static int X0Y2Z1 = -Chunk.xoffset + 1;
        protected static int X0Y0Z1 = -Chunk.xoffset - 1;
        protected static int X0Y1Z2 = -Chunk.xoffset + Chunk.zoffset;
        protected static int X0Y2Z2 = -Chunk.xoffset + Chunk.zoffset + 1;
        protected static int X0Y0Z2 = -Chunk.xoffset + Chunk.zoffset - 1;

        /// <summary>
        /// Middle x plane; X1Y1Z1 is 0, the cell itself.
        /// </summary>
        protected static int X1Y1Z0 = -Chunk.zoffset;
        protected static int X1Y2Z0 = -Chunk.zoffset + 1;
        protected static int X1Y0Z0 = -Chunk.zoffset - 1;
        protected static int X1Y1Z1 = 0;
        protected static int X1Y2Z1 = 1;
        protected static int X1Y0Z1 = -1;
        protected static int X1Y1Z2 = Chunk.zoffset;
        protected static int X1Y2Z2 = Chunk.zoffset + 1;
        protected static int X1Y0Z2 = Chunk.zoffset - 1;

        /// <summary>
        /// The x+1 plane, mirroring the x-1 plane with +Chunk.xoffset.
        /// </summary>
        protected static int X2Y1Z0 = Chunk.xoffset - Chunk.zoffset;
        protected static int X2Y2Z0 = Chunk.xoffset - Chunk.zoffset + 1;
        protected static int X2Y0Z0 = Chunk.xoffset - Chunk.zoffset - 1;
        protected static int X2Y1Z1 = Chunk.xoffset;
        protected static int X2Y2Z1 = Chunk.xoffset + 1;
        protected static int X2Y0Z1 = Chunk.xoffset - 1;
        protected static int X2Y1Z2 = Chunk.xoffset + Chunk.zoffset;
        protected static int X2Y2Z2 = Chunk.xoffset + Chunk.zoffset + 1;
        protected static int X2Y0Z2 = Chunk.xoffset + Chunk.zoffset - 1;

        /// <summary>
        /// Width and height of one atlas tile in UV units, both set to 0.0625, so tile index 3 maps
        /// to U from 0.1875 to 0.25.
        /// </summary>
        protected static float mDTX;
        protected static float mDTY;
        /// <summary>
        /// Overwritten by the constructor argument.
        /// </summary>
        public int mMaterialID = -1;
        public float mAlphaValue = 0f;
        public float AlphaValue
        {
            get
            {
                return mAlphaValue;
            }
            set
            {
                mAlphaValue = value;
            }
        }
        /// <summary>
        /// Returned by Force unless a subclass overrides it.
        /// </summary>
        protected Vector3 mGravity;

        /// <summary>
        /// mDTX and mDTY are static, so constructing any block rewrites them for all block types;
        /// gravity defaults to (0, -20, 0).
        /// </summary>
        public BlockBase(int materialID)
        {
            mMaterialID = materialID;
            mDTX = 0.0625f;// dTextureX
            mDTY = 0.0625f;
            mGravity = new Vector3(0f, -20f, 0f);
        }

        /// <summary>
        /// Called at the beginning of program
        /// defined in mBlocksIDs
        /// </summary>
        public abstract void Init();

        /// <summary>
        /// Called at CreateChunkforRendering() when creating chunk triangles
        /// </summary>
        public abstract void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back);

        /// <summary>
        /// Called at CreateChunkforRendering() when creating chunk triangles
        /// </summary>
        public abstract void LightCubeGeometry(ref Vector4 baseCol, int type, int index1D);

        /// <summary>
        /// Rotates the four horizontal neighbour types to the block's facing; top and bottom never
        /// change. Orientation 1 shifts left&lt;-front&lt;-right&lt;-back&lt;-left, 2 shifts the
        /// other way, 4 swaps both opposite pairs, and any other value leaves all six as passed.
        /// Example with left=A, right=B, front=C, back=D and orientation 1: left=C, front=B,
        /// right=D, back=A.
        /// </summary>
        internal static void SwapTypeOrientation(int orientation, 
            ref int left, ref int right, ref int bottom, ref int top, ref int front, ref int back)
        {
            int temp = 0;
            if (orientation == 1)
            {
                temp = left; left = front; front = right; right = back; back = temp;
            }
            if (orientation == 2)
            {
                temp = left; left = back; back = right; right = front; front = temp;
            }
            if (orientation == 4)
            {
                temp = left; left = right; right = temp;
                temp = front; front = back; back = temp;
            }
        }

        /// <summary>
        /// Appends a transformed copy of each source triangle to dstTriangles without clearing it;
        /// MultiplyPoint3x4 applies the matrix as an affine transform, so rotation and scale take
        /// effect as well as translation.
        /// </summary>
        internal static void GetTranslatedCopy(List<Triangle> srcTriangles, Matrix4x4 translationMatrix, List<Triangle> dstTriangles)
        {
            foreach (Triangle tri in srcTriangles)
            {
                Vector3 v0 = tri.mA;
                Vector3 v1 = tri.mB;
                Vector3 v2 = tri.mC;

                v0 = translationMatrix.MultiplyPoint3x4(v0);
                v1 = translationMatrix.MultiplyPoint3x4(v1);
                v2 = translationMatrix.MultiplyPoint3x4(v2);

                dstTriangles.Add(new Triangle(v0, v1, v2));
            }
        }

        /// <summary>
        /// Defaults to the gravity vector set in the constructor.
        /// </summary>
        public virtual Vector3 Force
        {
            get
            {
                return mGravity;
            }
        }

        /// <summary>
        /// Writes type at posInChunk plus one on each axis, the offset between chunk-local
        /// coordinates and the cube array index, marks the chunk dirty and always returns true. The
        /// old value is masked with 1023 so facing info packed above bit 10 does not hide a torch
        /// or lamp whose light must be removed.
        /// </summary>
        public virtual bool SetToChunk(Chunk targetChunk, int type, Vector3 posInChunk, Vector3 addpos, Vector3 hitpos, Microsoft.Xna.Framework.Ray pickRay)
        {
            int thisX = (int)posInChunk.x;
            int thisY = (int)posInChunk.y;
            int thisZ = (int)posInChunk.z;

            int origType = targetChunk.mChunkCubeArray[Chunk.get1DIndex(thisX+1,thisY+1,thisZ+1)]&1023;
            targetChunk.mChunkCubeArray[Chunk.get1DIndex(thisX + 1, thisY + 1, thisZ + 1)] = type;
            targetChunk.Dirty = true;
            if (origType == (int)BlockType.BLOCK_TYPE_TORCH || origType == (int)BlockType.BLOCK_TYPE_ART_LAMP)
                targetChunk.RemoveLight(thisX, thisY, thisZ);

            if (type == (int)BlockType.BLOCK_TYPE_TORCH || type == (int)BlockType.BLOCK_TYPE_ART_LAMP)
            {
                targetChunk.AddLight(thisX, thisY, thisZ);
                // The vector from the added cell to the hit point gives the clicked face; later
                // checks override earlier ones, so a nonzero z component wins over x, and a zero
                // vector leaves 0.
                Vector3 blockNormal = hitpos - addpos;
                int blockInfo = 0;
                
                if (blockNormal.x < 0.0f)
                    blockInfo = 1;
                if (blockNormal.x > 0.0f)
                    blockInfo = 2;
                if (blockNormal.z < 0.0f)
                    blockInfo = 3;
                if (blockNormal.z > 0.0f)
                    blockInfo = 4;

                // Moves the facing above the low 10 type bits: a positive z normal gives 4 << 10 =
                // 4096, stored as type + 4096 for a torch, while a lamp keeps the bare type.
                blockInfo <<= 10;

                if (type == (int)BlockType.BLOCK_TYPE_TORCH)
                    targetChunk.mChunkCubeArray[Chunk.get1DIndex(thisX + 1, thisY + 1, thisZ + 1)] = type+blockInfo;
                else
                    targetChunk.mChunkCubeArray[Chunk.get1DIndex(thisX + 1, thisY + 1, thisZ + 1)] = type;
            }

            return true;
        }

        /// <summary>
        /// Forwards every argument except iconHeight to MaterialButton2D.CreateStandardBlockItem,
        /// which builds the icon mesh from the colors and tile positions.
        /// </summary>
        internal virtual void CreateItem(Mesh mesh, Color col1, Color col2, Color col3, float frontX, float frontY, float topX, float topY, float dTX, float dTY, float zDepth, float iconWidth, float iconHeight, float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
        {
            MaterialButton2D.CreateStandardBlockItem(mesh, col1, col2, col3, frontX, frontY, topX, topY, dTX, dTY, zDepth, iconWidth, iconHeightMinusPerspectiveAmount, iconHeightPerspectiveAmount);
        }

        /// <summary>
        /// Draws immediately with the given transform, using whichever material pass is currently
        /// set.
        /// </summary>
        internal virtual void DrawMaterialButton(Mesh mesh, Matrix4x4 matrix)
        {
            Graphics.DrawMeshNow(mesh, matrix);
        }

        /// <summary>
        /// Gives a new ray when the block has a rotation
        /// </summary>
        public virtual bool Pick(Microsoft.Xna.Framework.Ray ray, out Microsoft.Xna.Framework.Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
        {
            // Default hands back the input ray with its direction zeroed and reports true.
            rs = ray;
            rs.Direction = Vector3.zero;
            return true;
        }

        /// <summary>
        /// Rejects placements that would enclose the player. When the target is the player's own
        /// cell it fails in fly mode or when either of the two cells above holds terrain; the cell
        /// directly above the player's position always fails. For types 1 to 255, at least one of
        /// the hit cell or the cell under the target must be walkable.
        /// </summary>
        public virtual bool IsValidPlacement(Vector3 addCubePosInt, int type, Vector3 hitCubePosInt)
        {
            Vector3 playerPos = Game1.Instance.Player.GetPositionInt();
            Terrain t = Game1.Instance.Terrain;

            if ((playerPos - addCubePosInt).sqrMagnitude == 0)
            {
                if (Game1.Instance.FlyMode)
                    return false;
                if (t.GetTerrainType((int)playerPos.x, (int)(playerPos.y + 1), (int)playerPos.z) > 0 ||
                    t.GetTerrainType((int)playerPos.x, (int)(playerPos.y + 2), (int)playerPos.z) > 0)
                    return false;
            }

            // Moves to the cell above the player's integer position so the next comparison tests
            // that cell.
            playerPos.y++;
            if ((playerPos - addCubePosInt).sqrMagnitude == 0)
                return false;

            // Types of 256 and above, and 0 or below, skip the support test.
            if (type > 0 && type < 256) // not model addition
            {
                if (!t.IsWalkable((int)hitCubePosInt.x, (int)hitCubePosInt.y, (int)hitCubePosInt.z) &&
                    !t.IsWalkable((int)addCubePosInt.x, (int)(addCubePosInt.y - 1), (int)addCubePosInt.z))
                    return false;
            }
            
            return true;
        }

        /// <summary>
        /// Default hooks: adding and deleting are allowed, and nothing runs after a delete.
        /// </summary>
        internal virtual bool PreAdd(Vector3 addCubePosInt, int matType, Vector3 hitCubePosInt)
        {
            return true;
        }

        internal virtual bool PreDelete(Vector3 hitCubePosInt)
        {
            return true;
        }

        internal virtual void PostDelete(Vector3 hitCubePosInt)
        {
        }

        /// <summary>
        /// Default reports no block type as navigable for any step dx, dy, dz.
        /// </summary>
        internal virtual bool IsNavigatable(int type, int dx, int dy, int dz)
        {
            return false;
        }

        /// <summary>
        /// Convenience overload that discards the barycentric coordinates; pickDistance is only
        /// written on a hit.
        /// </summary>
        protected bool RayIntersectTriangle(ref Microsoft.Xna.Framework.Ray ray, Triangle tri, ref float pickDistance)
        {
            float barycentricU = 0.0f, barycentricV = 0.0f;
            return RayIntersectTriangle(ray.Position, ray.Direction, tri.mA, tri.mB, tri.mC, ref pickDistance, ref barycentricU, ref barycentricV);
        }

        /// <summary>
        /// Solves rayPosition + t*rayDirection = tri0 + u*(tri1-tri0) + v*(tri2-tri0) for t, u and
        /// v with two cross products and one inverse determinant, in the Möller–Trumbore manner.
        /// </summary>
        protected bool RayIntersectTriangle(Vector3 rayPosition, Vector3 rayDirection,
                                        Vector3 tri0,
                                        Vector3 tri1,
                                        Vector3 tri2,
                                        ref float pickDistance,
                                        ref float barycentricU,
                                        ref float barycentricV)
        {
            Vector3 tri1MinusTri0 = tri1 - tri0;
            Vector3 tri2MinusTri0 = tri2 - tri0;

            // r = p_0 + t(p_1 - p_0) (ray equation for a point -- parametric)
            // u(p_1 - p_0) + v(p_2 - p_0) - t(p_1 - p_0) + (1-u-v)(p_2 - p_0) = p_0 - x
            // (-d)t + u(p_1 - p_0) + v(p_2 - p_0) = (x - p_0)

            Vector3 p = Vector3.Cross(rayDirection, tri2MinusTri0);
            float det = Vector3.Dot(tri1MinusTri0, p);
            // A determinant within ±0.0001 means the ray is nearly parallel to the triangle plane;
            // it is reported as a miss before 1/det is taken.
            if ((det > -0.0001f) && (det < 0.0001f))
            {
                return false;
            }

            float invDet = 1.0f / det;
            Vector3 tMinusTri0 = rayPosition - tri0;
            barycentricU = Vector3.Dot(tMinusTri0, p);
            barycentricU *= invDet;
            if (barycentricU < 0.0f || barycentricU > 1.0f)
            {
                return false;
            }

            Vector3 q = Vector3.Cross(tMinusTri0, tri1MinusTri0);
            barycentricV = Vector3.Dot(rayDirection, q);
            barycentricV *= invDet;
            // Together with the u test this keeps u >= 0, v >= 0 and u + v <= 1, the inside of the
            // triangle.
            if (barycentricV < 0.0f || barycentricU + barycentricV > 1.0f)
            {
                return false;
            }

            // t is measured in multiples of rayDirection's length and its sign is not checked, so
            // a triangle behind the origin still returns true with a negative distance.
            pickDistance = Vector3.Dot(tri2MinusTri0, q);
            pickDistance = pickDistance * invDet;

            return true;
        }

        /// <summary>
        /// Emits one quad only when the neighbour type differs from this one and the neighbour's
        /// type, masked to 10 bits, is marked transparent, so faces between identical or opaque
        /// blocks are culled. With currVertIndex at n it stores a, b, c, d at n to n+3 and writes
        /// triangles (n, n+2, n+1) and (n+1, n+2, n+3), that is a-c-b and b-c-d, into the array and
        /// counter passed by ref.
        /// </summary>
        internal static void CreateCubeSide(ref Vector3 a, ref Vector3 b, ref Vector3 c, ref Vector3 d, float texX, float texY, 
            int selfType, int adjacentType,
            ref int[] activeIndexArrayToAdd, ref int activeIndex)
        {
            if (adjacentType != selfType)
                if (mBlockTypeDefinitions.mHasTransparency[adjacentType&1023])
                {
                    // texX and texY are atlas tile indices; tex2 is the tile's far edge and tex1
                    // the near one, so tile (3, 5) gives U 0.1875 to 0.25 and V 0.3125 to 0.375.
                    float tex2X = texX * mDTX + mDTX;
                    float tex2Y = texY * mDTY + mDTY;
                    float tex1X = tex2X - mDTX;
                    float tex1Y = tex2Y - mDTY;
                    vertArrayToAdd[currVertIndex] = a;
                    texArrayToAdd[currVertIndex].x = tex2X;
                    texArrayToAdd[currVertIndex].y = tex2Y;
                    activeIndexArrayToAdd[activeIndex] = currVertIndex; activeIndex++;
                    currVertIndex++;
                    vertArrayToAdd[currVertIndex] = b;
                    texArrayToAdd[currVertIndex].x = tex1X;
                    texArrayToAdd[currVertIndex].y = tex2Y;
                    // Written ahead of its vertex: it refers to c, stored next, giving a-c-b as
                    // the first triangle.
                    activeIndexArrayToAdd[activeIndex] = currVertIndex + 1; activeIndex++;
                    currVertIndex++;
                    vertArrayToAdd[currVertIndex] = c;
                    texArrayToAdd[currVertIndex].x = tex2X;
                    texArrayToAdd[currVertIndex].y = tex1Y;
                    // Refers back to b.
                    activeIndexArrayToAdd[activeIndex] = currVertIndex - 1; activeIndex++;
                    currVertIndex++;
                    vertArrayToAdd[currVertIndex] = d;
                    texArrayToAdd[currVertIndex].x = tex1X;
                    texArrayToAdd[currVertIndex].y = tex1Y;
                    currVertIndex++;
                    activeIndexArrayToAdd[activeIndex] = currVertIndex - 3; activeIndex++;
                    activeIndexArrayToAdd[activeIndex] = currVertIndex - 2; activeIndex++;
                    activeIndexArrayToAdd[activeIndex] = currVertIndex - 1; activeIndex++;
                }
        }

        /// <summary>
        /// Emits two crossed quads as eight vertices and twelve indices into the transparent list,
        /// with no neighbour test. With currVertIndex at n it writes triangles (n, n+1, n+2) and
        /// (n+1, n+3, n+2) for p4, p1, p6, p3, then (n+4, n+5, n+6) and (n+5, n+7, n+6) for p0, p5,
        /// p2, p7.
        /// </summary>
        internal static void CreateCrossBillboard(
            ref Vector3 p0,
            ref Vector3 p1,
            ref Vector3 p2,
            ref Vector3 p3,
            ref Vector3 p4,
            ref Vector3 p5,
            ref Vector3 p6,
            ref Vector3 p7,
            float texX, float texY)
        {
            // Here tex2 is the tile's near edge and tex1 the far edge, the reverse of the naming
            // in CreateCubeSide.
            float tex2X = texX * mDTX;
            float tex2Y = texY * mDTY;
            float tex1X = tex2X + mDTX;
            float tex1Y = tex2Y + mDTY;

            // 0-1-2-3-4-5-6-7
            //          4       p4
            // 0       5        p5
            //  1     6         p6
            //   2   7          p7
            //    3 0           p0
            //    3             p3
            //    2             p2
            //    1             p1
            vertArrayToAdd[currVertIndex] = p4;
            texArrayToAdd[currVertIndex].x = tex2X;
            texArrayToAdd[currVertIndex].y = tex1Y;
            indexTransArrayToAdd[currTransIndex] = currVertIndex;
            currVertIndex++;
            currTransIndex++;
            vertArrayToAdd[currVertIndex] = p1;
            texArrayToAdd[currVertIndex].x = tex1X;
            texArrayToAdd[currVertIndex].y = tex1Y;
            indexTransArrayToAdd[currTransIndex] = currVertIndex;
            currVertIndex++;
            currTransIndex++;
            vertArrayToAdd[currVertIndex] = p6;
            texArrayToAdd[currVertIndex].x = tex2X;
            texArrayToAdd[currVertIndex].y = tex2Y;
            indexTransArrayToAdd[currTransIndex] = currVertIndex;
            currVertIndex++;
            currTransIndex++;
            // The second triangle of each quad reuses the vertex two behind the new count, here
            // p1.
            indexTransArrayToAdd[currTransIndex] = currVertIndex - 2;
            currTransIndex++;
            vertArrayToAdd[currVertIndex] = p3;
            texArrayToAdd[currVertIndex].x = tex1X;
            texArrayToAdd[currVertIndex].y = tex2Y;
            indexTransArrayToAdd[currTransIndex] = currVertIndex;
            currVertIndex++;
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = currVertIndex - 2;
            currTransIndex++;
            vertArrayToAdd[currVertIndex] = p0;
            texArrayToAdd[currVertIndex].x = tex2X;
            texArrayToAdd[currVertIndex].y = tex1Y;
            indexTransArrayToAdd[currTransIndex] = currVertIndex;
            currVertIndex++;
            currTransIndex++;
            vertArrayToAdd[currVertIndex] = p5;
            texArrayToAdd[currVertIndex].x = tex1X;
            texArrayToAdd[currVertIndex].y = tex1Y;
            indexTransArrayToAdd[currTransIndex] = currVertIndex;
            currVertIndex++;
            currTransIndex++;
            vertArrayToAdd[currVertIndex] = p2;
            texArrayToAdd[currVertIndex].x = tex2X;
            texArrayToAdd[currVertIndex].y = tex2Y;
            indexTransArrayToAdd[currTransIndex] = currVertIndex;
            currVertIndex++;
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = currVertIndex - 2;
            currTransIndex++;
            vertArrayToAdd[currVertIndex] = p7;
            texArrayToAdd[currVertIndex].x = tex1X;
            texArrayToAdd[currVertIndex].y = tex2Y;
            indexTransArrayToAdd[currTransIndex] = currVertIndex;
            currVertIndex++;
            currTransIndex++;
            indexTransArrayToAdd[currTransIndex] = currVertIndex - 2;
            currTransIndex++;
        }

        /// <summary>
        /// Computes four corner colors for a face under the same visibility test as CreateCubeSide
        /// and appends them as p0, p2, p3, p4, so a face gets colors exactly when it got vertices.
        /// lightxyz is the cell index into the light arrays, adjacentLight the offset to the facing
        /// neighbour, and adjN to adjSW the offsets to the eight cells around it in the face plane.
        /// </summary>
        internal static void LightCubeSide(ref Vector4 baseCol, float lightFactor, float darkFactor,
            int selfType, int adjacentType, int lightxyz, int adjacentLight, 
            int adjN, int adjS, int adjE, int adjW, int adjNE, int adjNW, int adjSE, int adjSW)
        {
            if (adjacentType != selfType)
                if (mBlockTypeDefinitions.mHasTransparency[adjacentType & 1023])
                {
                    // The value used is 0.35 whatever darkFactor is passed, so each sun sample
                    // maps to sun*0.35 + 0.65; a sun value of 0.4 gives 0.79.
                    darkFactor = 0.35f;
                    float negDarkFactor = 1f - darkFactor;
                    float p1c = LA_Sun_float[lightxyz + adjacentLight] * darkFactor + negDarkFactor;

                    // The facing neighbour sets the base for all four corners; each corner is then
                    // scaled by its two edge neighbours and one diagonal: p0 by N, W, NW; p2 by N,
                    // E, NE; p3 by S, W, SW; p4 by S, E, SE.
                    Vector4 p0 = baseCol * (lightFactor * p1c);
                    Vector4 p2 = p0;
                    Vector4 p3 = p0;
                    Vector4 p4 = p0;

                    p1c = LA_Sun_float[lightxyz + adjN] * darkFactor + negDarkFactor;
                    p0 *= p1c;
                    p2 *= p1c;

                    p1c = LA_Sun_float[lightxyz + adjS] * darkFactor + negDarkFactor;
                    p3 *= p1c;
                    p4 *= p1c;

                    p1c = LA_Sun_float[lightxyz + adjE] * darkFactor + negDarkFactor;
                    p2 *= p1c;
                    p4 *= p1c;

                    p1c = LA_Sun_float[lightxyz + adjW] * darkFactor + negDarkFactor;
                    p0 *= p1c;
                    p3 *= p1c;

                    p1c = LA_Sun_float[lightxyz + adjNW] * darkFactor + negDarkFactor;
                    p0 *= p1c;

                    p1c = LA_Sun_float[lightxyz + adjNE] * darkFactor + negDarkFactor;
                    p2 *= p1c;

                    p1c = LA_Sun_float[lightxyz + adjSW] * darkFactor + negDarkFactor;
                    p3 *= p1c;

                    p1c = LA_Sun_float[lightxyz + adjSE] * darkFactor + negDarkFactor;
                    p4 *= p1c;

                    //block lighting
                    p1c = (LA_Lights_float[lightxyz + adjN] +
                            LA_Lights_float[lightxyz + adjW] +
                            LA_Lights_float[lightxyz + adjNW]) * 0.3333f*0.75f + LA_Lights_float[lightxyz + adjacentLight] * 0.25f;
                    Vector4 o1 = new Vector4(p1c, p1c, p1c, 0f);
                    p1c = (LA_Lights_float[lightxyz + adjN] +
                            LA_Lights_float[lightxyz + adjE] +
                            LA_Lights_float[lightxyz + adjNE]) * 0.3333f * 0.75f + LA_Lights_float[lightxyz + adjacentLight] * 0.25f;
                    Vector4 o2 = new Vector4(p1c, p1c, p1c, 0f);
                    p1c = (LA_Lights_float[lightxyz + adjS] +
                            LA_Lights_float[lightxyz + adjW] +
                            LA_Lights_float[lightxyz + adjSW]) *  0.3333f * 0.75f + LA_Lights_float[lightxyz + adjacentLight] * 0.25f;
                    Vector4 o3 = new Vector4(p1c, p1c, p1c, 0f);
                    p1c = (LA_Lights_float[lightxyz + adjS] +
                            LA_Lights_float[lightxyz + adjE] +
                            LA_Lights_float[lightxyz + adjSE]) *  0.3333f * 0.75f + LA_Lights_float[lightxyz + adjacentLight] * 0.25f;
                    Vector4 o4 = new Vector4(p1c, p1c, p1c, 0f);

                    p0 += o1;
                    p2 += o2;
                    p3 += o3;
                    p4 += o4;

                    // Sun and block terms together can exceed 1, so RGB is clamped from above; no
                    // lower clamp is applied.
                    if (p0.x > 1) p0.x = 1;
                    if (p0.y > 1) p0.y = 1;
                    if (p0.z > 1) p0.z = 1;

                    if (p2.x > 1) p2.x = 1;
                    if (p2.y > 1) p2.y = 1;
                    if (p2.z > 1) p2.z = 1;

                    if (p3.x > 1) p3.x = 1;
                    if (p3.y > 1) p3.y = 1;
                    if (p3.z > 1) p3.z = 1;

                    if (p4.x > 1) p4.x = 1;
                    if (p4.y > 1) p4.y = 1;
                    if (p4.z > 1) p4.z = 1;

                    // Alpha is set to 1 after the sums, which left the base alpha scaled by the
                    // sun factors.
                    p0.w = 1;
                    p2.w = 1;
                    p3.w = 1;
                    p4.w = 1;
                    // Each Vector4 converts implicitly to Color on store, and the counter advances
                    // by four, matching one face.
                    lock (vertIndexLock)
                    {
                        vertArrayToLight[currVertIndex] = p0;
                        currVertIndex++;
                        vertArrayToLight[currVertIndex] = p2;
                        currVertIndex++;
                        vertArrayToLight[currVertIndex] = p3;
                        currVertIndex++;
                        vertArrayToLight[currVertIndex] = p4;
                        currVertIndex++;
                    }
                }
        }

        /// <summary>
        /// Colors a cross billboard uniformly: baseCol scaled by sunLight plus blockLight on every
        /// channel, clamped to 1, then written for eight vertices to match CreateCrossBillboard.
        /// The three-argument Color constructor sets alpha to 1 whatever col1.w holds.
        /// </summary>
        internal static void LightCrossBillboard(ref Vector4 baseCol, float sunLight, float blockLight)
        {
            Vector4 col1 = baseCol * sunLight;
            Vector4 col2 = Vector4.one * blockLight;
            col1 += col2;

            if (col1.x > 1) col1.x = 1;
            if (col1.y > 1) col1.y = 1;
            if (col1.z > 1) col1.z = 1;
            if (col1.w > 1) col1.w = 1;

            Color vertColor = new Color(col1.x, col1.y, col1.z);
            lock (vertIndexLock)
            {
                vertArrayToLight[currVertIndex] = vertColor;
                currVertIndex++;
                vertArrayToLight[currVertIndex] = vertColor;
                currVertIndex++;
                vertArrayToLight[currVertIndex] = vertColor;
                currVertIndex++;
                vertArrayToLight[currVertIndex] = vertColor;
                currVertIndex++;
                vertArrayToLight[currVertIndex] = vertColor;
                currVertIndex++;
                vertArrayToLight[currVertIndex] = vertColor;
                currVertIndex++;
                vertArrayToLight[currVertIndex] = vertColor;
                currVertIndex++;
                vertArrayToLight[currVertIndex] = vertColor;
                currVertIndex++;
            }
        }

        private static Microsoft.Xna.Framework.Graphics.VertexPositionColorTexture vpc;
        private static bool onetimeReport = true;
        /// <summary>
        /// Draws the triangle's three edges shifted by offset: with no Game1 instance they go
        /// straight through Gizmos, otherwise three DebugLine entries are added to
        /// Game1.Instance.mDebugLines.
        /// </summary>
        public static void DrawTriangle(Triangle tri, Vector3 offset, UnityEngine.Color col)
        {
            if (Game1.Instance == null)
            {
                Gizmos.color = col;
                Gizmos.DrawLine(tri.mA + offset, tri.mB + offset);
                Gizmos.DrawLine(tri.mB + offset, tri.mC + offset);
                Gizmos.DrawLine(tri.mC + offset, tri.mA + offset);
            }
            else
            {
                Game1.Instance.mDebugLines.Add(
                    new DebugLine(tri.mA + offset, tri.mB + offset, col)
                    );
                Game1.Instance.mDebugLines.Add(
                    new DebugLine(tri.mB + offset, tri.mC + offset, col)
                    );
                Game1.Instance.mDebugLines.Add(
                    new DebugLine(tri.mC + offset, tri.mA + offset, col)
                    );
            }

        }

        /// <summary>
        /// Default draws nothing.
        /// </summary>
        public virtual void DrawCollTriangles(Vector3 offset)
        {
        }

        /// <summary>
        /// Default returns the type unchanged.
        /// </summary>
        public virtual int MirrorZ(int type)
        {
            return type;
        }
    }
}
