/*
 * Defines two block behaviours. DefaultBlock is a full unit cube: it looks up per-face texture
 * coordinates, sets eight corners and emits six faces into the opaque index buffers. It lights
 * each face from its neighbour, and after deletion it clears torches and a door that rested on it.
 * DefaultCrossBillboard is drawn as two crossed diagonal quads, and Init must run before Pick
 * because it builds the collision triangles that Pick and DrawCollTriangles read. Block values
 * carry the type in their low 10 bits (mask 1023) and extra data, such as torch facing, above them
 * (shift 10).
 */
#region Using Statements
using System;
using System.Collections.Generic;
using Discovery;
using UnityEngine;
using Ray = Microsoft.Xna.Framework.Ray;

#endregion

namespace Discovery.SpecialBlocks
{
	public class DefaultBlock : BlockBase
	{
		
		/// <summary>
		/// Texture atlas coordinates per face, refreshed on every CreateCubeGeometry call before
		/// any face is emitted.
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
		/// Corner fields overwritten for each block: p0–p3 lie on the z+1 plane and p4–p7 on the z
		/// plane, even indices sit at x and odd ones at x+1, and p0, p1, p4 and p5 are at the top
		/// y.
		/// </summary>
		protected Vector3 p0 = Vector3.zero;
		protected Vector3 p1 = Vector3.zero;
		protected Vector3 p2 = Vector3.zero;
		protected Vector3 p3 = Vector3.zero;
		protected Vector3 p4 = Vector3.zero;
		protected Vector3 p5 = Vector3.zero;
		protected Vector3 p6 = Vector3.zero;
		protected Vector3 p7 = Vector3.zero;

		public DefaultBlock(int materialID)
			: base(materialID)
		{

		}

		public override void Init()
		{

		}

		internal override void PostDelete(Vector3 delCubePosInt)
		{
			// The casts truncate toward zero, so the deleted cell position is expected to already
			// hold whole numbers.
			int dx = (int)delCubePosInt.x;
			int dy = (int)delCubePosInt.y;
			int dz = (int)delCubePosInt.z;

			Terrain terrain = Game1.Instance.Terrain;
			// One default ray is reused for every SetTerrainType call below.
			Ray ray2 = new Ray();

			//Remove a torch on top of this block, if any
			int cube = terrain.GetCubeAt(dx, dy + 1, dz);
			// A torch depends on this block only when its facing points away from it. The low 10
			// bits select the type and the bits above hold the facing, for example an up-facing
			// torch in the cell above or a right-facing torch in the cell to the left.
			if ((cube & 1023) == CubeType.TORCH && cube >> 10 == (int)Torch.Data0.UpFacing)
			{
				terrain.SetTerrainType(delCubePosInt + Vector3.up, CubeType.AIR, Vector3.zero, ray2);
			}

			//Remove a door on top of this block, if any
			if ((cube & 1023) == CubeType.DOOR)
			{
				terrain.DeleteCube(delCubePosInt + Vector3.up);
			}

			//Remove a torch on left of this block, if any
			cube = terrain.GetCubeAt(dx - 1, dy, dz);
			if ((cube & 1023) == CubeType.TORCH && cube >> 10 == (int)Torch.Data0.RightFacing)
			{
				terrain.SetTerrainType(delCubePosInt + Vector3.left, CubeType.AIR, Vector3.zero, ray2);
			}

			//Remove a torch on right of this block, if any
			cube = terrain.GetCubeAt(dx + 1, dy, dz);
			if ((cube & 1023) == CubeType.TORCH && cube >> 10 == (int)Torch.Data0.LeftFacing)
			{
				terrain.SetTerrainType(delCubePosInt + Vector3.right, CubeType.AIR, Vector3.zero, ray2);
			}


			//Remove a torch on back side of this block, if any
			cube = terrain.GetCubeAt(dx, dy, dz + 1);
			if ((cube & 1023) == CubeType.TORCH && cube >> 10 == (int)Torch.Data0.FwdFacing)
			{
				terrain.SetTerrainType(delCubePosInt + Vector3.forward, CubeType.AIR, Vector3.zero, ray2);
			}

			//Remove a torch at the front side of this block, if any
			cube = terrain.GetCubeAt(dx, dy, dz - 1);
			if ((cube & 1023) == CubeType.TORCH && cube >> 10 == (int)Torch.Data0.BackFacing)
			{
				terrain.SetTerrainType(delCubePosInt + Vector3.back, CubeType.AIR, Vector3.zero, ray2);
			}
		}

		public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
		{
			//cube type
			int cubeType = type & 1023;
			
			// Masking with 1023 drops the data bits so the texture tables are indexed by block
			// type alone; the unmasked type is still passed on to CreateCubeSide.
			leftX = mBlockTypeDefinitions.mLeft[cubeType].x; leftY = mBlockTypeDefinitions.mLeft[cubeType].y;
			rightX = mBlockTypeDefinitions.mRight[cubeType].x; rightY = mBlockTypeDefinitions.mRight[cubeType].y;
			frontX = mBlockTypeDefinitions.mFront[cubeType].x; frontY = mBlockTypeDefinitions.mFront[cubeType].y;
			backX = mBlockTypeDefinitions.mBack[cubeType].x; backY = mBlockTypeDefinitions.mBack[cubeType].y;
			topX = mBlockTypeDefinitions.mTop[cubeType].x; topY = mBlockTypeDefinitions.mTop[cubeType].y;
			bottomX = mBlockTypeDefinitions.mBottom[cubeType].x; bottomY = mBlockTypeDefinitions.mBottom[cubeType].y;
		

			//coordinates of face a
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

			// coordinates of face 2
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

			// Each face gets its own neighbour value (left, right and so on) and writes into the
			// opaque index buffers; the corner order in each quad decides which way the face
			// points, which is why the back face lists p5, p4, p7, p6.
			CreateCubeSide(ref p4, ref p0, ref p6, ref p2,  leftX, leftY, type, left, ref indexArrayToAdd, ref currIndex);
			CreateCubeSide(ref p1, ref p5, ref p3, ref p7, rightX, rightY, type, right, ref indexArrayToAdd, ref currIndex);

			CreateCubeSide(ref p2, ref p3, ref p6, ref p7, bottomX, bottomY, type, bottom, ref indexArrayToAdd, ref currIndex);
			CreateCubeSide(ref p4, ref p5, ref p0, ref p1, topX, topY, type, top, ref indexArrayToAdd, ref currIndex);

			CreateCubeSide(ref p0, ref p1, ref p2, ref p3, frontX, frontY, type, front, ref indexArrayToAdd, ref currIndex);
			CreateCubeSide(ref p5, ref p4, ref p7, ref p6, backX, backY, type, back, ref indexArrayToAdd, ref currIndex);
		}


		public override void LightCubeGeometry(ref Vector4 baseCol, int type, int index1D)
		{
			// Offsets name a cell in the 3x3x3 neighbourhood: 0, 1 and 2 mean minus one, same and
			// plus one along that axis, so X0Y1Z1 is the block at -x.
			int faceMinusXBlock = sChunkCubeArray[index1D + X0Y1Z1];
			int facePlusXBlock = sChunkCubeArray[index1D + X2Y1Z1];
			int faceMinusYBlock = sChunkCubeArray[index1D + X1Y0Z1];
			int facePlusYBlock = sChunkCubeArray[index1D + X1Y2Z1];
			int faceMinusZBlock = sChunkCubeArray[index1D + X1Y1Z2];
			int facePlusZBlock = sChunkCubeArray[index1D + X1Y1Z0];

			// Each call gets the face's shade factor, the neighbouring block, the face's own
			// offset, and then four edge and four corner offsets around that face.
			LightCubeSide(ref baseCol, leftFactor, darkFactor, type, faceMinusXBlock, index1D, X0Y1Z1,
								  X0Y2Z1, X0Y0Z1, X0Y1Z2, X0Y1Z0,
								  X0Y2Z2, X0Y2Z0, X0Y0Z2, X0Y0Z0);

			LightCubeSide(ref baseCol, rightFactor, darkFactor, type, facePlusXBlock, index1D, X2Y1Z1,
								  X2Y2Z1, X2Y0Z1, X2Y1Z0, X2Y1Z2,
								  X2Y2Z0, X2Y2Z2, X2Y0Z0, X2Y0Z2);

			LightCubeSide(ref baseCol, bottomFactor, darkFactor, type, faceMinusYBlock, index1D, X1Y0Z1,
								  X1Y0Z2, X1Y0Z0, X2Y0Z1, X0Y0Z1,
								  X2Y0Z2, X0Y0Z2, X2Y0Z0, X0Y0Z0);

			LightCubeSide(ref baseCol, topFactor, darkFactor, type, facePlusYBlock, index1D, X1Y2Z1,
								  X1Y2Z0, X1Y2Z2, X2Y2Z1, X0Y2Z1,
								  X2Y2Z0, X0Y2Z0, X2Y2Z2, X0Y2Z2);

			LightCubeSide(ref baseCol, frontFactor, darkFactor, type, faceMinusZBlock, index1D, X1Y1Z2,
								  X1Y2Z2, X1Y0Z2, X2Y1Z2, X0Y1Z2,
								  X2Y2Z2, X0Y2Z2, X2Y0Z2, X0Y0Z2);

			LightCubeSide(ref baseCol, backFactor, darkFactor, type, facePlusZBlock, index1D, X1Y1Z0,
								  X1Y2Z0, X1Y0Z0, X0Y1Z0, X2Y1Z0,
								  X0Y2Z0, X2Y2Z0, X0Y0Z0, X2Y0Z0);
		}

	
	}


	
	public class DefaultCrossBillboard : BlockBase
	{
		/// <summary>
		/// Texture fields like DefaultBlock's; only frontX and frontY reach the billboard geometry.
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
		/// Half-width and height of the collision cross; the constructor overwrites both defaults.
		/// </summary>
		private float mCollWidth = 0.5f;
		private float mCollHeight = 0.5f;
		/// <summary>
		/// Four collision triangles in cell-local space, built by Init.
		/// </summary>
		private List<global::SollaRio.Triangle> mCrossTriangles;

		protected Vector3 p0 = Vector3.zero;
		protected Vector3 p1 = Vector3.zero;
		protected Vector3 p2 = Vector3.zero;
		protected Vector3 p3 = Vector3.zero;
		protected Vector3 p4 = Vector3.zero;
		protected Vector3 p5 = Vector3.zero;
		protected Vector3 p6 = Vector3.zero;
		protected Vector3 p7 = Vector3.zero;

		public DefaultCrossBillboard(int materialID, float alpha, float collWidth, float collHeight) : base(materialID)
		{
			mAlphaValue = alpha;
			mCollWidth = collWidth;
			mCollHeight = collHeight;
		}

		public override void Init()
		{
			// The two planes join opposite corners of a box of half-width mCollWidth and height
			// mCollHeight centred on the origin: tt5, tt2, tt7 and tt4 form the x = z diagonal,
			// and tt1, tt6, tt3 and tt8 form the x = -z one.
			mCrossTriangles = new List<global::SollaRio.Triangle>();
			Vector3 tt1 = Vector3.zero, tt2 = Vector3.zero, tt3 = Vector3.zero, tt4 = Vector3.zero, tt5 = Vector3.zero, tt6 = Vector3.zero, tt7 = Vector3.zero, tt8 = Vector3.zero;

			tt1.x = -mCollWidth; tt1.y = mCollHeight; tt1.z = mCollWidth;
			tt2.x = mCollWidth; tt2.y = mCollHeight; tt2.z = mCollWidth;
			tt3.x = -mCollWidth; tt3.y = 0; tt3.z = mCollWidth;
			tt4.x = mCollWidth; tt4.y = 0; tt4.z = mCollWidth;

			tt5.x = -mCollWidth; tt5.y = mCollHeight; tt5.z = -mCollWidth;
			tt6.x = mCollWidth; tt6.y = mCollHeight; tt6.z = -mCollWidth;
			tt7.x = -mCollWidth; tt7.y = 0; tt7.z = -mCollWidth;
			tt8.x = mCollWidth; tt8.y = 0; tt8.z = -mCollWidth;

			//First diagonal plane
			mCrossTriangles.Add(new global::SollaRio.Triangle(tt5, tt2, tt7));
			mCrossTriangles.Add(new global::SollaRio.Triangle(tt2, tt4, tt7));

			//Second diagonal plane
			mCrossTriangles.Add(new global::SollaRio.Triangle(tt1, tt6, tt3));
			mCrossTriangles.Add(new global::SollaRio.Triangle(tt6, tt8, tt3));

			//translate it to match its position in the world
			Vector3 tr = new Vector3(0.5f, 0f, 0.5f);
			// Shifting by (0.5, 0, 0.5) centres the cross in its cell; with collWidth 0.5 it then
			// spans 0..1 in x and z.
			Matrix4x4 transRotScale = Matrix4x4.TRS(tr, Quaternion.identity, Vector3.one);
			// The triangles are copied out first because GetTranslatedCopy writes its results into
			// mCrossTriangles, which is cleared to receive them.
			List<global::SollaRio.Triangle> tcopy = new List<global::SollaRio.Triangle>(mCrossTriangles);

			mCrossTriangles.Clear();
			GetTranslatedCopy(tcopy, transRotScale, mCrossTriangles);


		}

		public override bool IsValidPlacement(Vector3 addCubePosInt, int type, Vector3 hitCubePosInt)
		{
			if (!base.IsValidPlacement(addCubePosInt, type, hitCubePosInt))
			{
				return false;
			}

			Terrain terrain = Game1.Instance.Terrain;

			// Placement needs a walkable cell directly below the target position.
			if (!terrain.IsWalkable((int)addCubePosInt.x, (int)(addCubePosInt.y - 1), (int)addCubePosInt.z))
			{
				return false;
			}

			//Only place if there's empty space (there isn't another in-game terrain block)
			int currentCube = terrain.GetTerrainType((int)addCubePosInt.x, (int)addCubePosInt.y, (int)addCubePosInt.z);
			// Placement is refused onto a cell that already holds PLANT_BLOCK; any other value
			// there passes this check.
			if (currentCube == CubeType.PLANT_BLOCK)
			{
				return false;
			}

			return true;
		}

		#region Navigation Functions
		/// <summary>
		/// Every type and position reports as passable, whatever dx, dy and dz hold.
		/// </summary>
		internal override bool IsNavigatable(int type, int dx, int dy, int dz)
		{
			return true;
		}
		#endregion

		public override void CreateCubeGeometry(int xChunk, int y, int zChunk, ref int type, int left, int right, int bottom, int top, int front, int back)
		{
			// Unlike DefaultBlock, this method indexes the tables by type as given, without
			// masking off the upper bits.
			leftX = mBlockTypeDefinitions.mLeft[type].x; leftY = mBlockTypeDefinitions.mLeft[type].y;
			rightX = mBlockTypeDefinitions.mRight[type].x; rightY = mBlockTypeDefinitions.mRight[type].y;
			frontX = mBlockTypeDefinitions.mFront[type].x; frontY = mBlockTypeDefinitions.mFront[type].y;
			backX = mBlockTypeDefinitions.mBack[type].x; backY = mBlockTypeDefinitions.mBack[type].y;
			topX = mBlockTypeDefinitions.mTop[type].x; topY = mBlockTypeDefinitions.mTop[type].y;
			bottomX = mBlockTypeDefinitions.mBottom[type].x; bottomY = mBlockTypeDefinitions.mBottom[type].y;


			//coordinates of face a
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

			// coordinates of face 2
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

			// All eight full-cell corners go to CreateCrossBillboard together with only the front
			// texture.
			CreateCrossBillboard(ref p0, ref p1, ref p2, ref p3, ref p4, ref p5, ref p6, ref p7, frontX, frontY);
		}

		public override void LightCubeGeometry(ref Vector4 baseCol, int type, int lightxyz)
		{
			// Sunlight is the brighter of this cell and the cell above; the point light comes from
			// this cell only.
			float maxLight = Math.Max(LA_Sun_float[lightxyz + X1Y1Z1], LA_Sun_float[lightxyz + X1Y2Z1]);
			LightCrossBillboard(ref baseCol, maxLight, LA_Lights_float[lightxyz + X1Y1Z1]);
		}

		public override bool Pick(Ray ray, out Ray rs, float maxDistance, int blockinfo, bool ignoreNonWalkable)
		{
			// The search starts at maxDistance so only nearer hits count; hits behind the ray
			// origin (negative distance) are ignored.
			float shortestDist = maxDistance;
			bool isHit = false;

			foreach (global::SollaRio.Triangle tri in mCrossTriangles)
			{
				float distance = 0f;
				bool hit = RayIntersectTriangle(ref ray, tri, ref distance);
				if (hit)
				{
					if (distance >= 0f && distance < shortestDist)
					{
						shortestDist = distance;
						isHit = true;
					}
				}
			}

			// rs keeps the ray's position with Direction scaled by the nearest distance; with no
			// hit it is scaled by maxDistance and the method returns false.
			rs = ray;
			rs.Direction *= shortestDist;

			return isHit;
		}

		/// <summary>
		/// Runs the same nearest-hit search as Pick over a given list, but shortestDist and isHit
		/// carry over from the caller, so several lists can be tested in turn.
		/// </summary>
		private void PickLoop(List<global::SollaRio.Triangle> checkTriangles, Ray ray, ref float shortestDist, ref bool isHit, out Ray rs)
		{
			foreach (global::SollaRio.Triangle tri in checkTriangles)
			{
				float distance = 0f;
				bool hit = RayIntersectTriangle(ref ray, tri, ref distance);
				if (hit)
				{
					if (distance >= 0f && distance < shortestDist)
					{
						shortestDist = distance;
						isHit = true;
					}
				}
			}

			rs = ray;
			rs.Direction *= shortestDist;
		}

		/// <summary>
		/// Draws each collision triangle in yellow, shifted by offset.
		/// </summary>
		public void DrawCollTriangles(Vector3 offset)
		{
			List<global::SollaRio.Triangle> checkTriangles = mCrossTriangles;
			foreach (global::SollaRio.Triangle t in checkTriangles)
			{
				DrawTriangle(t, offset, Color.yellow);
			}
		}
	}

}
