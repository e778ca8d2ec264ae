/*
 * A water block type built on the transparent-block base: it reports an upward force of (0, 3, 0),
 * returns false from PreDelete, does nothing in PostDelete, and supplies its own geometry and
 * lighting. CreateCubeGeometry emits the six faces of a unit cube with texture coordinates (0, 0)
 * and a full 1×1 texture span, then sets the span back to 0.0625. LightCubeGeometry reads each
 * face's neighbour type from the chunk cube array and shades that face from the 3×3 layer of cells
 * on its side.
 */
using Discovery;
using UnityEngine;

namespace Discovery.SpecialBlocks
{
    public class Water : DefaultTransparentBlock
    {
        public Water(float alpha)
            : base(CubeType.Water, alpha)
        {
            // Same upward vector that Force returns; Force builds a new one on each read rather
            // than reading this field.
            mGravity = new Vector3(0, 3f, 0);
        }

        public override Vector3 Force
        {
            get
            {
                return new Vector3(0, 3f, 0);
            }
        }

        internal override bool PreDelete(Vector3 hitCubePosInt)
        {
            return false;
        }

        internal override void PostDelete(Vector3 hitCubePosInt)
        {
        }

        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
        {
            // Every face uses texture coordinates (0, 0), whatever its side.
            leftX = 0;
            leftY = 0;
            rightX = 0;
            rightY = 0;
            frontX = 0;
            frontY = 0;
            backX = 0;
            backY = 0;
            topX = 0;
            topY = 0;
            bottomX = 0;
            bottomY = 0;

            // For the six sides below, the texture step covers the whole 1×1 range; the 0.0625
            // step is restored only after all of them are built.
            mDTX = 1f;
            mDTY = 1f;
            // Corners p0–p3 lie on z = zChunk+1 and p4–p7 on z = zChunk; even indices sit at x =
            // xChunk, odd ones at xChunk+1; p0, p1, p4 and p5 are at height y and the rest at y-1,
            // so the cube spans y-1 to y. For block (2, 5, 3), p0 = (2, 5, 4) and p7 = (3, 4, 3).
            p0.x = xChunk;
            p0.y = y;
            p0.z = zChunk + 1;
            p1.x = xChunk + 1;
            p1.y = y;
            p1.z = zChunk + 1;
            p2.x = xChunk;
            p2.y = y - 1;
            p2.z = zChunk + 1;
            p3.x = xChunk + 1;
            p3.y = y - 1;
            p3.z = zChunk + 1;
            p4.x = xChunk;
            p4.y = y;
            p4.z = zChunk;
            p5.x = xChunk + 1;
            p5.y = y;
            p5.z = zChunk;
            p6.x = xChunk;
            p6.y = y - 1;
            p6.z = zChunk;
            p7.x = xChunk + 1;
            p7.y = y - 1;
            p7.z = zChunk;
            // Each side gets the four corners of its face (left x = xChunk, right xChunk+1, bottom
            // y-1, top y, front zChunk+1, back zChunk), its neighbour value, and the two water
            // index counters by ref, so each side can advance them for the next.
            CreateCubeSide(ref p4, ref p0, ref p6, ref p2, leftX, leftY, type, left, ref indexWaterArrayToAdd, ref currWaterIndex);
            CreateCubeSide(ref p1, ref p5, ref p3, ref p7, rightX, rightY, type, right, ref indexWaterArrayToAdd, ref currWaterIndex);
            CreateCubeSide(ref p2, ref p3, ref p6, ref p7, bottomX, bottomY, type, bottom, ref indexWaterArrayToAdd, ref currWaterIndex);
            CreateCubeSide(ref p4, ref p5, ref p0, ref p1, topX, topY, type, top, ref indexWaterArrayToAdd, ref currWaterIndex);
            CreateCubeSide(ref p0, ref p1, ref p2, ref p3, frontX, frontY, type, front, ref indexWaterArrayToAdd, ref currWaterIndex);
            CreateCubeSide(ref p5, ref p4, ref p7, ref p6, backX, backY, type, back, ref indexWaterArrayToAdd, ref currWaterIndex);

            mDTX = 0.0625f;
            mDTY = 0.0625f;
        }

        public override void LightCubeGeometry(ref Vector4 baseCol, int type, int index1D)
        {
            // Neighbour types come from fixed offsets added to the flat index; each face uses the
            // offset whose digit on its axis is 0 or 2: left X0 and right X2, bottom Y0 and top
            // Y2, back Z0 and front Z2.
            int leftType = sChunkCubeArray[index1D + X0Y1Z1];
            int rightType = sChunkCubeArray[index1D + X2Y1Z1];
            int bottomType = sChunkCubeArray[index1D + X1Y0Z1];
            int topType = sChunkCubeArray[index1D + X1Y2Z1];
            int frontType = sChunkCubeArray[index1D + X1Y1Z2];
            int backType = sChunkCubeArray[index1D + X1Y1Z0];

            // Each face passes its own factor, darkFactor, its neighbour type and nine offsets
            // that share the face's axis digit: the face neighbour first, then the four edge
            // cells, then the four corner cells of that 3×3 layer.
            LightCubeSide(ref baseCol, leftFactor, darkFactor, type, leftType, index1D, X0Y1Z1, X0Y2Z1, X0Y0Z1, X0Y1Z2, X0Y1Z0, X0Y2Z2, X0Y2Z0, X0Y0Z2, X0Y0Z0);
            LightCubeSide(ref baseCol, rightFactor, darkFactor, type, rightType, index1D, X2Y1Z1, X2Y2Z1, X2Y0Z1, X2Y1Z0, X2Y1Z2, X2Y2Z0, X2Y2Z2, X2Y0Z0, X2Y0Z2);
            LightCubeSide(ref baseCol, bottomFactor, darkFactor, type, bottomType, index1D, X1Y0Z1, X1Y0Z2, X1Y0Z0, X2Y0Z1, X0Y0Z1, X2Y0Z2, X0Y0Z2, X2Y0Z0, X0Y0Z0);
            LightCubeSide(ref baseCol, topFactor, darkFactor, type, topType, index1D, X1Y2Z1, X1Y2Z0, X1Y2Z2, X2Y2Z1, X0Y2Z1, X2Y2Z0, X0Y2Z0, X2Y2Z2, X0Y2Z2);
            LightCubeSide(ref baseCol, frontFactor, darkFactor, type, frontType, index1D, X1Y1Z2, X1Y2Z2, X1Y0Z2, X2Y1Z2, X0Y1Z2, X2Y2Z2, X0Y2Z2, X2Y0Z2, X0Y0Z2);
            LightCubeSide(ref baseCol, backFactor, darkFactor, type, backType, index1D, X1Y1Z0, X1Y2Z0, X1Y0Z0, X0Y1Z0, X2Y1Z0, X0Y2Z0, X2Y2Z0, X0Y0Z0, X2Y0Z0);
        }
    }
}
