/*
 * Builds and lights a cube block that keeps an alpha value and writes its faces through
 * indexTransArrayToAdd and currTransIndex. CreateCubeGeometry sets eight corner points held in
 * fields, then emits one side per face. LightCubeGeometry reads the six face-adjacent cells from
 * the shared chunk array and lights each face from those cells and the offsets around it.
 */
using UnityEngine;

namespace Discovery.SpecialBlocks
{
	using Discovery;
	
	public class DefaultTransparentBlock : DefaultBlock
	{
		/// <summary>
		/// The material ID goes to the base constructor, and the alpha is kept in mAlphaValue.
		/// </summary>
		public DefaultTransparentBlock(int materialID, float alpha) : base(materialID)
		{
			mAlphaValue = alpha;
		}
		
		public override void  CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
		{
			
			
			// Each face's atlas coordinates come from the definition tables indexed by type. Type
			// is passed by ref but is not changed here.
			leftX    = mBlockTypeDefinitions.mLeft[type].x;
			leftY    = mBlockTypeDefinitions.mLeft[type].y;
			rightX   = mBlockTypeDefinitions.mRight[type].x;
			rightY   = mBlockTypeDefinitions.mRight[type].y;
			frontX   = mBlockTypeDefinitions.mFront[type].x;
			frontY   = mBlockTypeDefinitions.mFront[type].y;
			backX    = mBlockTypeDefinitions.mBack[type].x;
			backY    = mBlockTypeDefinitions.mBack[type].y;
			topX     = mBlockTypeDefinitions.mTop[type].x;
			topY     = mBlockTypeDefinitions.mTop[type].y;
			bottomX  = mBlockTypeDefinitions.mBottom[type].x;
			bottomY  = mBlockTypeDefinitions.mBottom[type].y;

			// Corners p0 to p3 lie on z = zChunk+1 and p4 to p7 on z = zChunk. Even-numbered
			// points sit at xChunk and odd-numbered at xChunk+1. p0, p1, p4 and p5 sit at y and
			// the rest at y-1. For example, xChunk=2, y=5, zChunk=3 gives p0=(2,5,4) and
			// p7=(3,4,3).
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
			
			// Each face takes four corners in a fixed order, its atlas coordinates and its
			// matching neighbour argument. All six share one index array and counter, so each call
			// advances currTransIndex after the previous one.
			CreateCubeSide(ref p4, ref p0, ref p6, ref p2, leftX, leftY, type, left, ref indexTransArrayToAdd, ref currTransIndex);
			CreateCubeSide(ref p1, ref p5, ref p3, ref p7, rightX, rightY, type, right, ref indexTransArrayToAdd, ref currTransIndex);
			CreateCubeSide(ref p2, ref p3, ref p6, ref p7, bottomX, bottomY, type, bottom, ref indexTransArrayToAdd, ref currTransIndex);
			CreateCubeSide(ref p4, ref p5, ref p0, ref p1, topX, topY, type, top, ref indexTransArrayToAdd, ref currTransIndex);
			CreateCubeSide(ref p0, ref p1, ref p2, ref p3, frontX, frontY, type, front, ref indexTransArrayToAdd, ref currTransIndex);
			CreateCubeSide(ref p5, ref p4, ref p7, ref p6, backX, backY, type, back, ref indexTransArrayToAdd, ref currTransIndex);
		}
		
		public override void  LightCubeGeometry(ref Vector4 baseCol, int type, int index1D)
		{
			// The six cells follow the face order used below: left, right, bottom, top, front,
			// back.
			int c0 = BlockBase.sChunkCubeArray[index1D + X0Y1Z1];
			int c1 = BlockBase.sChunkCubeArray[index1D + X2Y1Z1];
			int c2 = BlockBase.sChunkCubeArray[index1D + X1Y0Z1];
			int c3 = BlockBase.sChunkCubeArray[index1D + X1Y2Z1];
			int c4 = BlockBase.sChunkCubeArray[index1D + X1Y1Z2];
			int c5 = BlockBase.sChunkCubeArray[index1D + X1Y1Z0];
			
			// Each call passes that face's factor, the shared darkFactor, its adjacent cell, and
			// eight more offsets around that face.
			LightCubeSide(ref baseCol, leftFactor, darkFactor, type, c0, index1D, X0Y1Z1, X0Y2Z1, X0Y0Z1, X0Y1Z2, X0Y1Z0, X0Y2Z2, X0Y2Z0, X0Y0Z2, X0Y0Z0);
			
			LightCubeSide(ref baseCol, rightFactor, darkFactor, type, c1, index1D, X2Y1Z1, X2Y2Z1, X2Y0Z1, X2Y1Z0, X2Y1Z2, X2Y2Z0, X2Y2Z2, X2Y0Z0, X2Y0Z2);
			
			LightCubeSide(ref baseCol, bottomFactor, darkFactor, type, c2, index1D, X1Y0Z1, X1Y0Z2, X1Y0Z0, X2Y0Z1, X0Y0Z1, X2Y0Z2, X0Y0Z2, X2Y0Z0, X0Y0Z0);
			
			LightCubeSide(ref baseCol, topFactor, darkFactor, type, c3, index1D, X1Y2Z1, X1Y2Z0, X1Y2Z2, X2Y2Z1, X0Y2Z1, X2Y2Z0, X0Y2Z0, X2Y2Z2, X0Y2Z2);
			
			LightCubeSide(ref baseCol, frontFactor, darkFactor, type, c4, index1D, X1Y1Z2, X1Y2Z2, X1Y0Z2, X2Y1Z2, X0Y1Z2, X2Y2Z2, X0Y2Z2, X2Y0Z2, X0Y0Z2);
			
			LightCubeSide(ref baseCol, backFactor, darkFactor, type, c5, index1D, X1Y1Z0, X1Y2Z0, X1Y0Z0, X0Y1Z0, X2Y1Z0, X0Y2Z0, X2Y2Z0, X0Y0Z0, X2Y0Z0);
		}
	}
}
