using Discovery;
using UnityEngine;

namespace Discovery.SpecialBlocks
{
    /// <summary>
    /// Torch (id 50): a thin stick that stands on the floor of its cell or, when fixed to a wall,
    /// starts low on that wall and leans away from it. The facing lives in the bits above the 10
    /// type bits, as BlockBase.SetToChunk stores it. Drawn into the transparent index list and
    /// always at full brightness, since the torch is a light source itself.
    /// </summary>
    public class Torch : BlockBase
    {
        /// <summary>
        /// The side of the cell the supporting block is on, from hitpos - addpos in SetToChunk:
        /// LeftFacing -x, RightFacing +x, FwdFacing -z, BackFacing +z; UpFacing stands on the
        /// block below. DefaultBlock.PostDelete tests the same values.
        /// </summary>
        public enum Data0
        {
            UpFacing = 0,
            LeftFacing = 1,
            RightFacing = 2,
            FwdFacing = 3,
            BackFacing = 4
        }

        // Six faces of four vertices, written by CreateCubeGeometry and coloured by
        // LightCubeGeometry; the two counts must stay equal.
        private const int mVertexCount = 24;

        private const float mHalfWidth = 0.0625f;
        private const float mHeight = 0.625f;
        private const float mWallLift = 0.2f;
        // Horizontal move of the stick's top away from the wall per unit of height.
        private const float mWallLean = 0.4f;

        // Texel columns 7 and 8 and the lowest 10 texel rows of the 16x16 tile, where a torch
        // tile draws its stick; the cut ends take two rows of that column.
        private const float mStickU1 = 7f / 16f;
        private const float mStickU2 = 9f / 16f;
        private const float mSideV2 = 10f / 16f;
        private const float mTopV1 = 8f / 16f;
        private const float mBottomV2 = 2f / 16f;

        protected Vector3 p0 = Vector3.zero;
        protected Vector3 p1 = Vector3.zero;
        protected Vector3 p2 = Vector3.zero;
        protected Vector3 p3 = Vector3.zero;
        protected Vector3 p4 = Vector3.zero;
        protected Vector3 p5 = Vector3.zero;
        protected Vector3 p6 = Vector3.zero;
        protected Vector3 p7 = Vector3.zero;

        public Torch()
            : base(CubeType.TORCH)
        {
            // The stick hardly shades, so sunlight passes its cell unchanged.
            mAlphaValue = 1f;
        }

        public override void Init()
        {
        }

        public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
        {
            int cubeType = type & 1023;

            Vector3 wall = Vector3.zero;
            switch ((Data0)(type >> 10))
            {
                case Data0.LeftFacing:
                    wall = Vector3.left;
                    break;
                case Data0.RightFacing:
                    wall = Vector3.right;
                    break;
                case Data0.FwdFacing:
                    wall = Vector3.back;
                    break;
                case Data0.BackFacing:
                    wall = Vector3.forward;
                    break;
            }

            // The cell spans y - 1 to y (padded row y).
            Vector3 baseCentre = new Vector3(xChunk + 0.5f, y - 1, zChunk + 0.5f);
            Vector3 lean = Vector3.zero;
            if (wall != Vector3.zero)
            {
                baseCentre += wall * (0.5f - mHalfWidth) + Vector3.up * mWallLift;
                lean = -wall * (mWallLean * mHeight);
            }
            Vector3 topCentre = baseCentre + Vector3.up * mHeight + lean;

            // Same corner naming as DefaultBlock: 0 to 3 on the +z side, 4 to 7 on the -z side;
            // even numbers at -x, odd at +x; 0, 1, 4, 5 at the top.
            p0 = topCentre + new Vector3(-mHalfWidth, 0, mHalfWidth);
            p1 = topCentre + new Vector3(mHalfWidth, 0, mHalfWidth);
            p2 = baseCentre + new Vector3(-mHalfWidth, 0, mHalfWidth);
            p3 = baseCentre + new Vector3(mHalfWidth, 0, mHalfWidth);
            p4 = topCentre + new Vector3(-mHalfWidth, 0, -mHalfWidth);
            p5 = topCentre + new Vector3(mHalfWidth, 0, -mHalfWidth);
            p6 = baseCentre + new Vector3(-mHalfWidth, 0, -mHalfWidth);
            p7 = baseCentre + new Vector3(mHalfWidth, 0, -mHalfWidth);

            // Faces in DefaultBlock's order: left, right, bottom, top, front, back.
            AddStickFace(ref p4, ref p0, ref p6, ref p2, mBlockTypeDefinitions.mLeft[cubeType], 0f, mSideV2);
            AddStickFace(ref p1, ref p5, ref p3, ref p7, mBlockTypeDefinitions.mRight[cubeType], 0f, mSideV2);
            AddStickFace(ref p2, ref p3, ref p6, ref p7, mBlockTypeDefinitions.mBottom[cubeType], 0f, mBottomV2);
            AddStickFace(ref p4, ref p5, ref p0, ref p1, mBlockTypeDefinitions.mTop[cubeType], mTopV1, mSideV2);
            AddStickFace(ref p0, ref p1, ref p2, ref p3, mBlockTypeDefinitions.mFront[cubeType], 0f, mSideV2);
            AddStickFace(ref p5, ref p4, ref p7, ref p6, mBlockTypeDefinitions.mBack[cubeType], 0f, mSideV2);
        }

        /// <summary>
        /// Writes one quad like CreateCubeSide (corners a, b on top, c, d below; triangles a-c-b
        /// and b-c-d) but unconditionally, into the transparent list, and textured with the stick
        /// column of the tile between the fractions v1 and v2 of its height.
        /// </summary>
        private static void AddStickFace(ref Vector3 a, ref Vector3 b, ref Vector3 c, ref Vector3 d, Vector2 tile, float v1, float v2)
        {
            float u1 = (tile.x + mStickU1) * mDTX;
            float u2 = (tile.x + mStickU2) * mDTX;
            float tv1 = (tile.y + v1) * mDTY;
            float tv2 = (tile.y + v2) * mDTY;

            int first = currVertIndex;

            vertArrayToAdd[currVertIndex] = a;
            texArrayToAdd[currVertIndex].x = u2;
            texArrayToAdd[currVertIndex].y = tv2;
            currVertIndex++;
            vertArrayToAdd[currVertIndex] = b;
            texArrayToAdd[currVertIndex].x = u1;
            texArrayToAdd[currVertIndex].y = tv2;
            currVertIndex++;
            vertArrayToAdd[currVertIndex] = c;
            texArrayToAdd[currVertIndex].x = u2;
            texArrayToAdd[currVertIndex].y = tv1;
            currVertIndex++;
            vertArrayToAdd[currVertIndex] = d;
            texArrayToAdd[currVertIndex].x = u1;
            texArrayToAdd[currVertIndex].y = tv1;
            currVertIndex++;

            indexTransArrayToAdd[currTransIndex++] = first;
            indexTransArrayToAdd[currTransIndex++] = first + 2;
            indexTransArrayToAdd[currTransIndex++] = first + 1;
            indexTransArrayToAdd[currTransIndex++] = first + 1;
            indexTransArrayToAdd[currTransIndex++] = first + 2;
            indexTransArrayToAdd[currTransIndex++] = first + 3;
        }

        public override void LightCubeGeometry(ref Vector4 baseCol, int type, int index1D)
        {
            Color col = Color.white;

            lock (vertIndexLock)
            {
                for (int i = 0; i < mVertexCount; i++)
                {
                    vertArrayToLight[currVertIndex] = col;
                    currVertIndex++;
                }
            }
        }
    }
}
