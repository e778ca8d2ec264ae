/*
 * Builds a cactus block: a column inset by a tenth of a block on its four vertical sides, with top
 * and bottom caps, written into the transparent index buffers. It also builds a flat icon mesh.
 * CreateCubeGeometry fills the shared corner fields p0–p15 and the texture fields, then hands each
 * quad to CreateCubeSide, and LightCubeGeometry lights the same six faces in the same order.
 * CreateItem builds the icon once from the model given to the constructor and copies it into any
 * mesh it receives.
 */
using Discovery;
using UnityEngine;

namespace Discovery.SpecialBlocks
{
	public class Cactus : DefaultTransparentBlock
	{
		/// <summary>
		/// Model transform given to the constructor; CreateItem turns it into mIconMesh the first
		/// time an icon is requested.
		/// </summary>
		protected Transform mIconModel;
		/// <summary>
		/// Cached icon mesh; it stays null until the first CreateItem call, and every later call
		/// reuses it.
		/// </summary>
		public Mesh mIconMesh;

		/// <summary>
		/// Extra corners for the inset left and right faces: p8–p11 lie on the z+1 edge and p12–p15
		/// on the z edge, at x offsets margin and twoBlockFacesEnd.
		/// </summary>
		protected Vector3 p8 = Vector3.zero;
		protected Vector3 p9 = Vector3.zero;
		protected Vector3 p10 = Vector3.zero;
		protected Vector3 p11 = Vector3.zero;
		protected Vector3 p12 = Vector3.zero;
		protected Vector3 p13 = Vector3.zero;
		protected Vector3 p14 = Vector3.zero;
		protected Vector3 p15 = Vector3.zero;

		/// <summary>
		/// Passes CubeType.CACTUS and 0.0f to the base constructor.
		/// </summary>
		public Cactus(Transform iconMesh)
		 : base(CubeType.CACTUS, 0.0f)
		{
			mIconModel = iconMesh;
		}


		public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
		{
			#region UV
			// Fills the inherited per-face texture coordinate fields for this type before any face
			// is emitted.
			Game1.Instance.mBlockDefinitions.GetTexCoordsForBlockType(type, out leftX, out leftY, out rightX, out rightY, out frontX, out frontY, out backX, out backY, out topX, out topY, out bottomX, out bottomY);
			

			#endregion
			#region P TeX Stuff

			// With thickness 0.8 the margin is (1 - 0.8) / 2 = 0.1, so the inset faces sit at 0.1
			// and 0.9 inside the cell; changing fThickness moves all four side faces together.
			float fThickness = 0.8f;
			float margin = (1.0f - fThickness) / 2.0f;
			float twoBlockFacesEnd = 1.0f - margin;
			// p0–p3 lie on the plane z + 0.9 and p4–p7 on the plane z + 0.1, each spanning the
			// full x width; y is the top and y - 1 the bottom.
			p0.x = xChunk;
			p0.y = y;
			p0.z = zChunk + twoBlockFacesEnd;

			p1.x = xChunk + 1;
			p1.y = y;
			p1.z = zChunk + twoBlockFacesEnd;

			p2.x = xChunk;
			p2.y = y - 1;
			p2.z = zChunk + twoBlockFacesEnd;

			p3.x = xChunk + 1;
			p3.y = y - 1;
			p3.z = zChunk + twoBlockFacesEnd;

			p4.x = xChunk;
			p4.y = y;
			p4.z = zChunk + margin;

			p5.x = xChunk + 1;
			p5.y = y;
			p5.z = zChunk + margin;

			p6.x = xChunk;
			p6.y = y - 1;
			p6.z = zChunk + margin;

			p7.x = xChunk + 1;
			p7.y = y - 1;
			p7.z = zChunk + margin;

			p8.x = xChunk + margin;
			p8.y = y;
			p8.z = zChunk + 1;

			p9.x = xChunk + twoBlockFacesEnd;
			p9.y = y;
			p9.z = zChunk + 1;

			p10.x = xChunk + margin;
			p10.y = y - 1;
			p10.z = zChunk + 1;

			p11.x = xChunk + twoBlockFacesEnd;
			p11.y = y - 1;
			p11.z = zChunk + 1;
			
			p12.x = xChunk + margin;
			p12.y = y;
			p12.z = zChunk;

			p13.x = xChunk + twoBlockFacesEnd;
			p13.y = y;
			p13.z = zChunk;

			p14.x = xChunk + margin;
			p14.y = y - 1;
			p14.z = zChunk;

			p15.x = xChunk + twoBlockFacesEnd;
			p15.y = y - 1;
			p15.z = zChunk;
			#endregion

			// The left face is the plane x + 0.1 and the right face the plane x + 0.9, each
			// spanning the full depth; passing 0 as the neighbour value instead of left or right
			// keeps the inset sides independent of adjacent blocks.
			CreateCubeSide(ref p12, ref p8, ref p14, ref p10, leftX, leftY, type, 0, ref indexTransArrayToAdd, ref currTransIndex);
			CreateCubeSide(ref p9, ref p13, ref p11, ref p15, rightX, rightY, type, 0, ref indexTransArrayToAdd, ref currTransIndex);

			

			// Top and bottom reuse p0–p7, so the caps cover x 0..1 and z 0.1..0.9, and they
			// receive the real top and bottom neighbour values.
			CreateCubeSide(ref  p2, ref  p3, ref p6, ref p7, bottomX, bottomY, type, bottom, ref indexTransArrayToAdd, ref currTransIndex);
			CreateCubeSide(ref p4, ref  p5, ref p0, ref p1, topX, topY, type, top, ref indexTransArrayToAdd, ref currTransIndex);

			// Front and back faces sit on the inset z planes; the back face lists its corners
			// mirrored (p5, p4, p7, p6) so it faces the opposite way.
			CreateCubeSide(ref p0, ref p1, ref p2, ref p3, frontX, frontY, type, 0, ref indexTransArrayToAdd, ref currTransIndex);
			CreateCubeSide(ref p5, ref p4, ref p7, ref p6, backX, backY, type, 0, ref indexTransArrayToAdd, ref currTransIndex);
		}

		public override void LightCubeGeometry(ref Vector4 baseCol, int type, int index1D)
		{
			#region Light Stuff
			int faceMinusXBlock = sChunkCubeArray[index1D + X0Y1Z1];
			int facePlusXBlock = sChunkCubeArray[index1D + X2Y1Z1];
			int faceMinusYBlock = sChunkCubeArray[index1D + X1Y0Z1];
			int facePlusYBlock = sChunkCubeArray[index1D + X1Y2Z1];
			int faceMinusZBlock = sChunkCubeArray[index1D + X1Y1Z2];
			int facePlusZBlock = sChunkCubeArray[index1D + X1Y1Z0];
			#endregion

			// Face order and neighbour arguments mirror CreateCubeGeometry: the sides get 0, and
			// only bottom and top get their neighbouring block values.
			LightCubeSide(ref baseCol, leftFactor, darkFactor, type, 0, index1D, X0Y1Z1,
								  X0Y2Z1, X0Y0Z1, X0Y1Z2, X0Y1Z0,
								  X0Y2Z2, X0Y2Z0, X0Y0Z2, X0Y0Z0);

			LightCubeSide(ref baseCol, rightFactor, darkFactor, type, 0, index1D, X2Y1Z1,
								  X2Y2Z1, X2Y0Z1, X2Y1Z0, X2Y1Z2,
								  X2Y2Z0, X2Y2Z2, X2Y0Z0, X2Y0Z2);

			LightCubeSide(ref baseCol, bottomFactor, darkFactor, type, faceMinusYBlock, index1D, X1Y0Z1,
								  X1Y0Z2, X1Y0Z0, X2Y0Z1, X0Y0Z1,
								  X2Y0Z2, X0Y0Z2, X2Y0Z0, X0Y0Z0);

			LightCubeSide(ref baseCol, topFactor, darkFactor, type, facePlusYBlock, index1D, X1Y2Z1,
								  X1Y2Z0, X1Y2Z2, X2Y2Z1, X0Y2Z1,
								  X2Y2Z0, X0Y2Z0, X2Y2Z2, X0Y2Z2);

			LightCubeSide(ref baseCol, frontFactor, darkFactor, type, 0, index1D, X1Y1Z2,
								  X1Y2Z2, X1Y0Z2, X2Y1Z2, X0Y1Z2,
								  X2Y2Z2, X0Y2Z2, X2Y0Z2, X0Y0Z2);

			LightCubeSide(ref baseCol, backFactor, darkFactor, type, 0, index1D, X1Y1Z0,
								  X1Y2Z0, X1Y0Z0, X0Y1Z0, X2Y1Z0,
								  X0Y2Z0, X2Y2Z0, X0Y0Z0, X2Y0Z0);
		}

		internal override void CreateItem(Mesh mesh, Color col1, Color col2, Color col3,
		float frontX, float frontY,
		float topX, float topY,
		float dTX, float dTY,
		float zDepth,
		float iconWidth, float iconHeight, float iconHeightMinusPerspectiveAmount, float iconHeightPerspectiveAmount)
		{
			
			// The icon is generated only once; later calls skip this block and only copy.
			if (mIconMesh == null)
			{
				float scalar = 0.9f;
				float xyRatio = iconHeight / iconWidth;

				// The transform moves the model to zDepth, turns it 180 degrees about the up axis,
				// and scales x by 0.9, y by 0.9 * height/width and z by 0, which flattens it; for
				// a 32x64 icon xyRatio is 2, giving the scale (0.9, 1.8, 0).
				Matrix4x4 TRS = Matrix4x4.TRS(new Vector3(0f, 0f, zDepth), Quaternion.AngleAxis(180f, Vector3.up),
												new Vector3(1f, xyRatio, 0f) * scalar);

				MeshBlock.GenerateIcon(out mIconMesh, mIconModel, TRS);
			}

			// The copy replaces the target's vertices, UVs, colours and triangles with the cached
			// ones and recomputes normals; with a null target the call only fills the cache.
			if(mesh != null)
			{
				mesh.Clear();
				mesh.vertices = mIconMesh.vertices;
				mesh.uv = mIconMesh.uv;
				mesh.colors = mIconMesh.colors;
				mesh.triangles = mIconMesh.triangles;
				mesh.RecalculateNormals();
			}

		}
	}
}
