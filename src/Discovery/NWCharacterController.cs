/*
 * Moves a box-shaped character through a block terrain reached through the Game1.Instance
 * singleton. SimpleMove splits the time step into passes of at most 1/30. Each pass adds the block
 * force or gravity to mVelocity and turns speed and velocity into a displacement. It then probes
 * the current chunk with short rays along z, x and y to zero blocked axes, set the jump flags and
 * snap onto floors or ceilings. Finally it applies the move, reverting it near the world edge.
 * SetToGround drops the character onto its terrain column, and
 * CheckRotationConstraintsAndUpdateMatrix turns mRotation into the facing vectors.
 */
using System;
using System.Linq;
using UnityEngine;
using Discovery.DebugCode;
using SollaRio;
using Ray = Microsoft.Xna.Framework.Ray;
using BoundingBox = Microsoft.Xna.Framework.BoundingBox;
namespace Discovery
{
	public class NWCharacterController
	{
		#region Extended Public Properties
		/// <summary>
		/// Set at the start of each pass of SimpleMove and restored when the move leaves the
		/// allowed world area.
		/// </summary>
		public Vector3 mLastPosition;
		public Vector3 mPosition;
		public Vector3 mDirection;
		public Vector3 mRight;
		public Vector3 mVelocity;
		public Vector3 mRotation;
		public Quaternion mDirQuat;
		#endregion

		#region Controller Constraints
		public float mSlopeLimit = 90.0f;
		/// <summary>
		/// Subtracted from half the height to place the low horizontal probes, so with defaults
		/// they start 0.7 below mPosition.
		/// </summary>
		public float mStepOffset = 0.3f;
		/// <summary>
		/// Full body height; OnGround and the probes measure half of it above and below mPosition.
		/// </summary>
		public float mHeight = 2.0f;
		public float mRadius = 0.30f;
		public float mSkinWidth = 0.08f;
		#endregion

		#region Jumping and Ground Detection
		public bool mAutoJumpEnabled = true;
		/// <summary>
		/// Both jump flags are reset once per SimpleMove call, before its passes, so a jump request
		/// made in any pass stays set.
		/// </summary>
		protected bool mJumpNeeded;
		protected bool mJumpPossible = true;
		public bool JumpPossible
		{
			get { return mJumpPossible; }
		}

		public bool JumpNeeded
		{
			get { return mJumpNeeded; }
		}
		#endregion

		#region Optimisation
		public bool mCheckCollision = true;
		#endregion

		#region Gravity
		public bool mEnableGravity = true;
		#endregion

		private float epsilon = 0.01f;

		public bool OnGround
		{
			get
			{
				// Tests the cell just below the lower half of the body: at y = 11 with height 2
				// this floors 11 − 1 − 0.01 = 9.99 to 9.
				return Game1.Instance.Terrain.IsWalkable((int)Math.Floor(mPosition.x), (int)Math.Floor(mPosition.y - mHeight / 2 - epsilon), (int)Math.Floor(mPosition.z));
			}
		}

		protected bool mInWater;
		public bool InWater
		{
			get
			{
				return mInWater;
			}
		}

		public NWCharacterController()
		{
			mPosition = new Vector3(); mVelocity = new Vector3(0, 0, 0); mRotation = Vector3.zero;
			mDirection = new Vector3(1, 0, 0); mRight = new Vector3(0, 0, 1);
			mDirQuat = Quaternion.identity;
		}

		public void SetToGround(Terrain terrain)
		{
			Vector3 from = mPosition;
			// The ray starts at MapHeight at the character's x and z and reaches straight down by
			// MapHeight.
			from.y = Terrain.MapHeight;
			Vector3 dir = Vector3.down * Terrain.MapHeight;
			
			Ray ray = new Ray();
			ray = new Ray(from, dir);

			bool success = terrain.Pick(ray, out ray, true, false);

			if(success)
			{
				Vector3 n = ray.Direction; n.Normalize(); //normalise to be able to adjust precision
				// The hit is pulled back 0.0003 along the ray, upward, so flooring lands in the
				// hit cube. A hit at exactly y = 12 floors to 11 and the character is placed at
				// 12; without the nudge it would be 13.
				Vector3 hitPos = ray.Position + ray.Direction + n * -0.0003f;
				Vector3 newPos = new Vector3( //round to int values
					(int)Math.Floor(hitPos.x), (int)Math.Floor(hitPos.y) + 1, (int)Math.Floor(hitPos.z));
				mPosition = newPos;
			}

			// Velocity is zeroed even when the pick misses and the position stays.
			mVelocity = Vector3.zero;
		}

		public void SimpleMove(Vector3 speed, float msec) 
		{
			if(Game1.Instance == null) 
			{ 
				return; 
			}

			// The block a quarter of the height below mPosition decides mInWater; y = 11 with
			// height 2 gives floor(10.51) = 10.
			int blockXInt = (int)Math.Floor(mPosition.x), blockYInt = (int)Math.Floor(mPosition.y - mHeight * 0.25f + epsilon), blockZInt = (int)Math.Floor(mPosition.z);
			int id = Game1.Instance.Terrain.GetCubeAt(blockXInt, blockYInt, blockZInt);
			mInWater = id == CubeType.Water;
			BoundingBox shrinker = new BoundingBox(Vector3.one * -.05f, Vector3.one * .05f);

			#region Timility and framerate dependency
			int passes = 1;
			mJumpNeeded = false;
			mJumpPossible = true;
			float intervalMaxMsec = 1.0f / 30.0f;
			float originalMsec = msec;
			Vector3 originalSpeed = speed;
			if(msec > intervalMaxMsec)
			{
				// Long steps are split into 1/30 slices plus a remainder: 0.05 gives two passes,
				// of 1/30 and about 0.0167.
				passes = (int)Math.Ceiling(msec / intervalMaxMsec);
			}

			for(var i = 0; i < passes; i++)
			{
				if(originalMsec > intervalMaxMsec)
				{
					msec = intervalMaxMsec;
					originalMsec -= intervalMaxMsec;
				}
				else
				{
					msec = originalMsec;
				}
			#endregion
				Terrain currentTerrain = Game1.Instance.Terrain;

				// With no chunk at the position the call returns at once, skipping the remaining
				// passes and the move.
				Chunk ch = currentTerrain.GetChunkByPosition(mPosition); if(ch == null) { return; }

				Vector3 newPosInt = this.GetPositionInt();
				int x = (int)newPosInt.x, y = (int)newPosInt.y, z = (int)newPosInt.z;
				int blockID = currentTerrain.GetCubeAt(x, y, z);
				Discovery.SpecialBlocks.BlockBase blockInfo = Game1.Instance.mBlockDefinitions.GetBlockInfo(blockID);
				// The global gravity is used only when the block definitions have no entry for the
				// cube at the character's cell.
				Vector3 greaterForce = Game1.Instance.GravityDir;
				if(blockInfo != null)
				{
					greaterForce = blockInfo.Force; //in normal block no force
				}

				#region Apply Gravity

				if(mEnableGravity)
				{
					mVelocity += greaterForce * msec;
				}
				#endregion

				// Speed is rebuilt from the original value each pass so the scaling by msec does
				// not compound.
				speed = originalSpeed; speed *= msec;

				#region Move player, check collisions, handle jump, etc.
				mLastPosition = mPosition;
				speed += mVelocity * msec;

				// overlap is the move direction scaled to mRadius and used as the probe offset; a
				// zero move stays zero because it cannot be normalised. dirX, dirY and dirZ keep
				// only the sign of each axis, −1, 0 or 1.
				Vector3 overlap = speed; if(overlap != Vector3.zero) { overlap.Normalize(); }
				overlap *= mRadius;

				Vector3 dirX = Vector3.zero; dirX.x = Math.Sign(overlap.x);
				Vector3 dirZ = Vector3.zero; dirZ.z = Math.Sign(overlap.z);

				Vector3 dirY = Vector3.zero; 
				dirY.y = Math.Sign(overlap.y);

				float halfHeight = mHeight * .5f, collHalfHeight = halfHeight - mStepOffset;

				Vector3 futurePos = mPosition + overlap;
				int xx = (int)Math.Floor(futurePos.x), yy = (int)Math.Floor(futurePos.y), zz = (int)Math.Floor(futurePos.z);

				#region Check Collision
				if(mCheckCollision)
				{
					// No jump while either of the two cells above the character's cell is
					// walkable.
					if(currentTerrain.IsWalkable(x, y + 1, z) || currentTerrain.IsWalkable(x, y + 2, z))
					{
						mJumpPossible = false;
					}

					#region Horizontal Collision
					dirZ *= mRadius; Ray rLimitZ = new Ray(mPosition, dirZ);
					Ray rPickedZ = new Ray();
					Ray rPickedZ2 = new Ray();
					Ray rPickedZ4 = new Ray();
					// Besides the ray from mPosition, a one-unit upward ray from a point mRadius
					// ahead tests the body's side above the step height.
					Ray rPlayerZPicked = new Ray(mPosition + dirZ, Vector3.up); rPlayerZPicked.Position.y -= collHalfHeight;

					// The code reads the out ray's Position plus Direction as the hit point.
					bool horzLimit = ch.Pick(rLimitZ, out rPickedZ, true, true);
					bool horzPlayer = ch.Pick(rPlayerZPicked, out rPickedZ2, true, true);

					if(SingletonMonoBehaviour<AppSettings>.Instance.DebugMode)
					{
						Game1.Instance.mDebugBBs.Add(new DebugBox(mPosition + shrinker.Min, mPosition + shrinker.Max, ColorExt.Turquoise));
						Game1.Instance.mDebugLines.Add(new DebugLine(rLimitZ.Position, rLimitZ.Position + rLimitZ.Direction, ColorExt.Turquoise));
						Game1.Instance.mDebugLines.Add(new DebugLine(rPlayerZPicked.Position, rPlayerZPicked.Position + rPlayerZPicked.Direction, ColorExt.Turquoise));

						if(horzLimit) { Game1.Instance.mDebugBBs.Add(new DebugBox(rPickedZ.Position + rPickedZ.Direction + shrinker.Min, rPickedZ.Position + rPickedZ.Direction + shrinker.Max, ColorExt.Orange)); }
						if(horzPlayer) { Game1.Instance.mDebugBBs.Add(new DebugBox(rPickedZ2.Position + rPickedZ2.Direction + shrinker.Min, rPickedZ2.Position + rPickedZ2.Direction + shrinker.Max, ColorExt.Orange)); }
					}
					if(horzLimit || horzPlayer)
					{
						speed.z = 0; //cancel speed in z direction, player should not move towards the collision
						// dirZ is reset to a unit sign here, so later rays along it are one unit
						// long and z + dirZ.z names the neighbour cell.
						dirZ.z = Math.Sign(overlap.z); //adjust direction: we hit in that direction, so let's cut the movement in that dimension only
						rLimitZ.Position = mPosition; rLimitZ.Position.y += 1 + epsilon;
						horzLimit = ch.Pick(rLimitZ, out rPickedZ, true, true);
						bool horzJump = currentTerrain.IsWalkable(x, y + 1, (int)(z + dirZ.z));
						// A jump is requested only when the probe one unit above mPosition is
						// clear, z is the main move axis, jumping is possible and the cell above
						// the neighbour is not walkable.
						if(mJumpPossible && !horzLimit && Math.Abs(overlap.z) > Math.Abs(overlap.x) && !horzJump) { mJumpNeeded = true; }
					}

					//handle up/down paths for interactable objects
					if(dirZ != Vector3.zero)
					{
						Ray rouPicker = new Ray(mPosition, dirZ); rouPicker.Position.y = rouPicker.Position.y - halfHeight + 0.1f;
						bool interactableObjXZ = ch.Pick(rouPicker, out rPickedZ4, true, true);

						if(interactableObjXZ)
						{
							Vector3 touchP = rPickedZ4.Position + rPickedZ4.Direction;
							Vector3 touchBlockV = NWMathHelper.GetFloorVector(touchP);
							int tY = currentTerrain.GetTerrainType((int)touchBlockV.x, (int)touchBlockV.y, (int)touchBlockV.z);
							// A low hit on a cube of terrain type 85 blocks this axis.
							if(tY == 85)
							{
								speed.z = 0;
							}
						}
					}

					// A ray just under the top of the body also blocks z.
					rLimitZ.Position = mPosition; rLimitZ.Position.y += halfHeight - epsilon; if(ch.Pick(rLimitZ, out rPickedZ, true, true))
					{
						speed.z = 0;
					}

					//under a floor?
					if(!horzLimit && overlap.z != 0)
					{
						rPickedZ2.Position = mPosition + dirZ; rPickedZ2.Direction = Vector3.down * mHeight + new Vector3(0, 0, 0);
						horzLimit = ch.Pick(rPickedZ2, out rPickedZ2, true, true);

						if(horzLimit)
						{
							rPickedZ2.Position = rPickedZ2.Position + rPickedZ2.Direction;
							rPickedZ2.Position.y += epsilon;
							rPickedZ2.Direction = Vector3.up * (mHeight - mRadius * .5f);

							horzLimit = ch.Pick(rPickedZ2, out rPickedZ2, true, true);
							if(horzLimit)
							{
								speed.z = 0;
							}
						}
					}

					dirX *= mRadius; rLimitZ = new Ray(mPosition, dirX);
					// Unlike the first z probe, the first x probe starts collHalfHeight below
					// mPosition.
					rLimitZ.Position.y -= collHalfHeight;
					horzLimit = ch.Pick(rLimitZ, out rPickedZ, true, true);
					rPlayerZPicked = new Ray(mPosition + dirX, Vector3.up); rPlayerZPicked.Position.y -= collHalfHeight;
					horzPlayer = ch.Pick(rPlayerZPicked, out rPickedZ2, true, true);

					if(horzLimit || horzPlayer)
					{
						speed.x = 0; dirX.x = Math.Sign(overlap.x);
						rLimitZ.Position = mPosition; rLimitZ.Position.y += 1 + epsilon;
						horzLimit = ch.Pick(rLimitZ, out rPickedZ, true, true);
						if(mJumpPossible && !horzLimit && Math.Abs(overlap.x) > Math.Abs(overlap.z) && !currentTerrain.IsWalkable((int)(x + dirX.x), y + 1, z)) { mJumpNeeded = true; }
					}

					if(dirX != Vector3.zero)
					{
						Ray rouPicker = new Ray(mPosition, dirX); rouPicker.Position.y = rouPicker.Position.y - halfHeight + 0.1f;
						bool interactableObjXZ = ch.Pick(rouPicker, out rPickedZ4, true, true);

						if(interactableObjXZ)
						{
							Vector3 touchP = rPickedZ4.Position + rPickedZ4.Direction;
							Vector3 touchBlockV = NWMathHelper.GetFloorVector(touchP);
							int tY = currentTerrain.GetTerrainType((int)touchBlockV.x, (int)touchBlockV.y, (int)touchBlockV.z);
							if(tY == 85)
							{
								speed.x = 0;
							}
						}
					}

					rLimitZ.Position = mPosition; rLimitZ.Position.y += halfHeight - epsilon; if(ch.Pick(rLimitZ, out rPickedZ, true, true))
					{
						speed.x = 0;
					}

					//under a floor?
					if(!horzLimit && overlap.x != 0)
					{
						rPickedZ2.Position = mPosition + dirX; rPickedZ2.Direction = Vector3.down * mHeight;
						horzLimit = ch.Pick(rPickedZ2, out rPickedZ2, true, true);

						if(horzLimit)
						{
							rPickedZ2.Position = rPickedZ2.Position + rPickedZ2.Direction;
							rPickedZ2.Position.y += epsilon;
							rPickedZ2.Direction = Vector3.up * (mHeight - mRadius * .5f);

							horzLimit = ch.Pick(rPickedZ2, out rPickedZ2, true, true);
							if(horzLimit)
							{
								speed.x = 0;
							}
						}
					}
					#endregion

					#region Vertical Collision
					if(dirY.y < 0)
					{
						// A downward hit stops vertical motion and puts mPosition halfHeight −
						// epsilon above the hit point: a hit at y = 10 with height 2 gives 10.99.
						Ray vert = new Ray(mPosition, dirY * halfHeight);
						bool pickVert = ch.Pick(vert, out vert, true, true);

						if(pickVert)
						{
							mVelocity.y = 0;
							speed.y = 0;
							if(vert.Direction.magnitude < .95f) { speed.y = 0; }
							Vector3 newPlayerPos = vert.Position + vert.Direction; newPlayerPos.y += halfHeight - epsilon;

							Ray checkUpVert = new Ray(newPlayerPos, Vector3.up * halfHeight);
							bool checkUpVertPicked = ch.Pick(checkUpVert, out rPickedZ2, true, true);

							mPosition = newPlayerPos;
						}
					}

					if(dirY.y > 0)
					{
						Ray vert = new Ray(mPosition, dirY * halfHeight);
						bool hit = ch.Pick(vert, out vert, true, true);

						if(hit)
						{
							mVelocity.y = 0; speed.y = 0;
							// An upward hit moves the character to the Position of the returned
							// ray.
							mPosition = vert.Position;
						}
					}
					#endregion
				} //mCheckCollision
				#endregion
				mPosition += speed;

				// The int cast truncates toward zero, so negative positions off a chunk border are
				// moved down a chunk. For example, x = -0.5 gives chunk 0, and the decrement makes
				// it -1, while x = -16 already gives -1.
				int xChunk = (int)(mPosition.x / Terrain.ChunkSize), zChunk = (int)(mPosition.z / Terrain.ChunkSize);
				if(mPosition.x < 0 && mPosition.x % Terrain.ChunkSize != 0) { xChunk--; }
				if(mPosition.z < 0 && mPosition.z % Terrain.ChunkSize != 0) { zChunk--; }
				int dist = Game1.Instance.DrawRange;

				int worldMax = Game1.Instance.Terrain.MaxWorldChunkCountPerDimensionHalf;
				// With worldMax 16 and DrawRange 4, only chunk indices −12 through 11 pass on each
				// axis.
				if(xChunk - dist < -worldMax || xChunk + dist >= worldMax ||
					zChunk - dist < -worldMax || zChunk + dist >= worldMax)
				{
					// This undoes the whole pass, its snapping and its move.
					mPosition = mLastPosition;
				}
				#endregion
			}
		}

		public Vector3 GetPositionInt()
		{
			// Floors each component, so (−0.5, 3.2, 7.9) becomes (−1, 3, 7).
			return new Vector3((int)Math.Floor(mPosition.x), (int)Math.Floor(mPosition.y), (int)Math.Floor(mPosition.z));
		}

		#region Update Matrices
		protected void CheckRotationConstraintsAndUpdateMatrix()
		{
			float yLimit = .1f;
			// mRotation.y is kept 0.1 radians short of ±π/2, about ±1.47, and feeds the x rotation
			// of mDirQuat; the angles are in radians.
			if(mRotation.y > Mathf.PI * 0.5f - yLimit) { mRotation.y = Mathf.PI * 0.5f - yLimit; }
			if(mRotation.y < -Mathf.PI * 0.5f + yLimit) { mRotation.y = -Mathf.PI * 0.5f + yLimit; }
			mDirQuat = Quaternion.EulerRotation(-mRotation.y, -mRotation.x, -mRotation.z);

			mDirection = mDirQuat * Vector3.forward;
			mRight = mDirQuat * Vector3.right;
		}
		#endregion

		#region Drawing
		public void Draw()
		{
			Vector3 size = new Vector3(mRadius, mHeight * .5f, mRadius); size *= 1;
		}
		#endregion
	}
}
