/*
 * Builds a full-cell cube textured per face from the block type definitions, lights it plain white
 * regardless of surrounding light, and registers it as a light source when placed.
 * CreateCubeGeometry fills the shared corner and texture fields and passes them to CreateCubeSide
 * six times. LightCubeGeometry advances the shared currVertIndex by 24, which must stay in step
 * with what CreateCubeGeometry emits. SetToChunk writes the block value and updates the chunk's
 * lights.
 */
using Discovery;

using UnityEngine;

namespace Discovery.SpecialBlocks
{
    public class GlowStone : BlockBase
    {
        /// <summary>
        /// Per-face texture coordinates, overwritten from the definition tables on every
        /// CreateCubeGeometry call.
        /// </summary>
        protected float leftX;
        protected float leftY;
        protected float rightX;
        protected float rightY;
        protected float frontX;
        protected float frontY;
        protected float backX;
        protected float backY;
        protected float topX;
        protected float topY;
        protected float bottomX;
        protected float bottomY;
        /// <summary>
        /// The eight cube corners, reused across calls: p0 to p3 lie at z + 1 and p4 to p7 at z,
        /// even indices at x and odd ones at x + 1, and p0, p1, p4 and p5 at y with the rest at y -
        /// 1.
        /// </summary>
        protected Vector3 p0 = Vector3.zero;
        protected Vector3 p1 = Vector3.zero;
        protected Vector3 p2 = Vector3.zero;
        protected Vector3 p3 = Vector3.zero;
        protected Vector3 p4 = Vector3.zero;
        protected Vector3 p5 = Vector3.zero;
        protected Vector3 p6 = Vector3.zero;
        protected Vector3 p7 = Vector3.zero;

        /// <summary>
        /// Registers the block under the BLOCK_TYPE_ART_LAMP id with an alpha value of 0.75.
        /// </summary>
        public GlowStone() : base((int)BlockType.BLOCK_TYPE_ART_LAMP)
        {
            mAlphaValue = 0.75f;
        }

        public override void Init()
        {
        }


        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type,int left,int right, int bottom, int top, int front, int back)
        {
            // The alpha value is reset on every call, undoing any change made to it since
            // construction.
            mAlphaValue = 0.75f;
            // type indexes the definition tables directly, so it must lie within their range.
            leftX = mBlockTypeDefinitions.mLeft[type].x;
            leftY = mBlockTypeDefinitions.mLeft[type].y;
            rightX = mBlockTypeDefinitions.mRight[type].x;
            rightY = mBlockTypeDefinitions.mRight[type].y;
            frontX = mBlockTypeDefinitions.mFront[type].x;
            frontY = mBlockTypeDefinitions.mFront[type].y;
            backX = mBlockTypeDefinitions.mBack[type].x;
            backY = mBlockTypeDefinitions.mBack[type].y;
            topX = mBlockTypeDefinitions.mTop[type].x;
            topY = mBlockTypeDefinitions.mTop[type].y;
            bottomX = mBlockTypeDefinitions.mBottom[type].x;
            bottomY = mBlockTypeDefinitions.mBottom[type].y;

            p0.x = xChunk; p0.y = y; p0.z = zChunk+1;
            p1.x = xChunk+1; p1.y = y; p1.z = zChunk+1;
            p2.x = xChunk; p2.y = y-1; p2.z = zChunk+1;
            p3.x = xChunk+1; p3.y = y-1; p3.z = zChunk+1;
            p4.x = xChunk; p4.y = y; p4.z = zChunk; 
            p5.x = xChunk+1; p5.y = y; p5.z = zChunk; 
            p6.x = xChunk; p6.y = y-1; p6.z = zChunk;
            p7.x = xChunk+1; p7.y = y-1; p7.z = zChunk;

            // Each call gets the four corners of one face in the order left, right, bottom, top,
            // front, back; back lists its corners mirrored relative to front.
            CreateCubeSide(ref p4, ref p0, ref p6, ref p2, leftX, leftY, type, 0, ref indexArrayToAdd, ref currIndex);
            CreateCubeSide(ref p1, ref p5, ref p3, ref p7, rightX, rightY, type, 0, ref indexArrayToAdd, ref currIndex);
            CreateCubeSide(ref p2, ref p3, ref p6, ref p7, bottomX, bottomY, type, 0, ref indexArrayToAdd, ref currIndex);
            CreateCubeSide(ref p4, ref p5, ref p0, ref p1, topX, topY, type, 0, ref indexArrayToAdd, ref currIndex);
            CreateCubeSide(ref p0, ref p1, ref p2, ref p3, frontX, frontY, type, 0, ref indexArrayToAdd, ref currIndex);
            CreateCubeSide(ref p5, ref p4, ref p7, ref p6, backX, backY, type, 0, ref indexArrayToAdd, ref currIndex);
        }


        public override void LightCubeGeometry(ref Vector4 baseCol, int type, int index1D)
        {
            // White is used regardless of baseCol and the light arrays, so the lamp looks
            // self-lit.
            Color col = Color.white;

            lock (vertIndexLock)
            {
            // Writes 24 entries in six groups of four, advancing currVertIndex under
            // vertIndexLock.
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;

            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;
            vertArrayToLight[currVertIndex] = col;
            currVertIndex++;

            }
        }

        public override bool SetToChunk(Chunk targetChunk, int type, Vector3 posInChunk, Vector3 addpos,
                              Vector3 hitpos, Microsoft.Xna.Framework.Ray pickRay)
        {
            // Fractions are truncated; for example, (3.7, 10.2, 0.9) becomes (3, 10, 0).
            int posinChunkX = (int)(posInChunk.x);
            int posinChunkY = (int)(posInChunk.y);
            int posinChunkZ = (int)(posInChunk.z);

            // The cube array is addressed with a +1 offset on each axis, so the example above
            // writes cell (4, 11, 1), while the light calls below take the un-offset coordinates.
            int oldType = targetChunk.mChunkCubeArray[Chunk.get1DIndex(posinChunkX + 1, posinChunkY + 1, posinChunkZ + 1)];
            targetChunk.mChunkCubeArray[Chunk.get1DIndex(posinChunkX + 1, posinChunkY + 1, posinChunkZ + 1)] = type;
            // Marks the chunk so its mesh is rebuilt.
            targetChunk.Dirty = true;

            // Removing the old light before adding one keeps a lamp from being counted twice when
            // replaced.
            if (oldType == (int)BlockType.BLOCK_TYPE_ART_LAMP)
            {
                targetChunk.RemoveLight(posinChunkX, posinChunkY, posinChunkZ);
            }
            // A light is added for whatever value was written, and the method returns true in
            // every case.
            targetChunk.AddLight(posinChunkX, posinChunkY, posinChunkZ);

            return true;
        }
    }
}
