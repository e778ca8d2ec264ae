/*
 * Drives a first-person player each frame. It turns mouse, look-joypad and touch input into
 * rotation, builds a speed-scaled movement vector from keys and the move joypad, and hands that
 * vector to SimpleMove. It then handles jumping, water-entry sounds, head bob with alternating
 * footstep sounds, and keeping the player inside the world's chunk limits. UpdatePlayer is the
 * per-frame entry and calls ProcessPlayerInput only after rotation is settled. Reset restores the
 * spawn state and runs one zero-time update. The jump, water and step timers all compare against
 * mMSec, which accumulates the elapsed-time argument that the code treats as seconds.
 */
using System;
using UnityEngine;
using SollaRio;
using Discovery;

namespace Discovery
{


	#region Class: Player
	public class Player : NWCharacterController
	{                
		#region Members
		/// <summary>
		/// Movement input after scaling by mSpeed; mProcessedInputVector is set equal to it at the
		/// end of ProcessPlayerInput.
		/// </summary>
		public Vector3 mInputVector;
		/// <summary>
		/// Movement handed to SimpleMove; it is also read early in the next update to tell whether
		/// the player was moving.
		/// </summary>
		public Vector3 mProcessedInputVector;
		/// <summary>
		/// Summed movement direction before scaling by mSpeed.
		/// </summary>
		public Vector3 mMoveInputVector;
		public float mTorsoHeight;
		public float mEyeToTorso;
		/// <summary>
		/// Eye height above the torso including head bob; it equals mEyeToTorso whenever flying or
		/// paused.
		/// </summary>
		public float mEyeToTorsoReal;
		public float mHeadBobAmount, mSpeed;
		private bool mHeadBobActive;
		private float mHeadBobAngle;
		/// <summary>
		/// Sign of the bob sine at the previous update; a change to 1 triggers one footstep.
		/// </summary>
		private int mLastHeadBobSign;
		public bool mInvertedY;
		public float mSensitivity;
		/// <summary>
		/// Flips between -1 and 1 on each footstep so step sounds pan left and right in turn.
		/// </summary>
		private float mLeftRightStep;
		/// <summary>
		/// Kept in mMSec units, so jump and water sounds can be spaced at least 0.5 apart.
		/// </summary>
		private float mLastJumpTime;
		private bool mPrevioslyInWater;
		private float mLastWaterTime;
		private float mMSec;
		#endregion Members

		#region (De)Constructor

		/// <summary>
		/// Reset runs last and overrides mSensitivity to 1.5 and mInvertedY to false.
		/// </summary>
		public Player()
		{
			mHeadBobActive = true;
			mHeadBobAngle = 0;
			mTorsoHeight = 0.5f;
			mEyeToTorso = 0.6f;
			mHeadBobAmount = 0.1f;
			mEyeToTorsoReal = mEyeToTorso;
			mInvertedY = false;
			mSensitivity = 1f;
			Reset();
		}

		#endregion	

		/// <summary>
		/// Puts the player at rest at (5, 5, 10), then runs UpdatePlayer with zero elapsed time,
		/// which returns at once while Game1.Instance is unset.
		/// </summary>
		public void Reset()
		{
			mMSec = 0;
			mLastJumpTime = 0;
			mLastHeadBobSign = 0;
			mLeftRightStep = -1;
			mInputVector = Vector3.zero;
			mMoveInputVector = Vector3.zero;
			mProcessedInputVector = Vector3.zero;
			mVelocity = new Vector3(00f, 0f, 0f);
			mRotation = Vector3.zero;
			mPosition = new Vector3(5f, 5f, 10f);
			mStepOffset = 0.55f;
			mInvertedY = false;
			mSensitivity = 1.5f;
			UpdatePlayer(0);
		}

		#region Public Methods
		public void UpdatePlayer(float msec)
		{
			if (Game1.Instance == null)
				return;
			mMSec += msec;
			Vector3 startPosition = mPosition;
			InputSimplifier mi = InputSimplifier.Instance;
			bool jump = Input.GetKeyDown(KeyCode.Space) || Input.GetButtonDown("Jump");
			Terrain terrain = Game1.Instance.Terrain;

			mSpeed = 5.0f;
			mEnableGravity = true;
			if (Game1.Instance.FlyMode)
			{
				mSpeed = 10f;
				mEnableGravity = false;
			}

			float yInversion = 1;
			if (mInvertedY)
				yInversion = -1;

			float sensitivity = 2.0f * mSensitivity;
			mRotation.x -= mi.MouseMoveNormalized.x * sensitivity;
			mRotation.y -= mi.MouseMoveNormalized.y * sensitivity * yInversion;

			// Look-joypad deflection goes through a 1.4 power curve with its sign kept, so a
			// deflection of 0.5 turns at about 0.38 and a full deflection at 1. Unlike mouse
			// input, this turn scales with elapsed time.
			float lookExponent = 1.4f;
			double absjx = Math.Pow(Math.Abs(Game1.Instance.MainHUD.LookArea.VirtualJoyPad.x), lookExponent);
			double absjy = Math.Pow(Math.Abs(Game1.Instance.MainHUD.LookArea.VirtualJoyPad.z), lookExponent);
			mRotation.x -= (float)absjx * Math.Sign(Game1.Instance.MainHUD.LookArea.VirtualJoyPad.x) * msec * sensitivity;
			mRotation.y += (float)absjy * Math.Sign(Game1.Instance.MainHUD.LookArea.VirtualJoyPad.z) * msec * sensitivity * yInversion;

			if (Game1.Instance.MainHUD.LookAreaTouch.Enabled)
			{
				// mProcessedInputVector still holds the previous update's movement here, so moving
				// during a look touch that is not yet a hold sets the preserve flag; a triggered
				// hold halves touch-look sensitivity.
				if (!Game1.Instance.MainHUD.LookAreaTouch.mPreserveHolding && !Game1.Instance.MainHUD.LookAreaTouch.mHoldTriggered && mProcessedInputVector.magnitude > 0.01f)
					Game1.Instance.MainHUD.LookAreaTouch.mPreserveHolding = true;
				if (Game1.Instance.MainHUD.LookAreaTouch.mHoldTriggered)
					sensitivity *= 0.5f;
				mRotation.x -= (float)Math.PI * Game1.Instance.MainHUD.LookAreaTouch.VirtualTouch.x * sensitivity;
				mRotation.y += (float)Math.PI / InputSimplifier.Instance.ScreenRatio * Game1.Instance.MainHUD.LookAreaTouch.VirtualTouch.y * sensitivity * yInversion;
			}

			// Rotation is constrained and applied before ProcessPlayerInput reads mDirection and
			// mRight to build this update's movement.
			CheckRotationConstraintsAndUpdateMatrix();
			ProcessPlayerInput(msec);
			SimpleMove(mProcessedInputVector, msec);

			// Only the horizontal part of movement counts toward the jump sound and the head-bob
			// speed.
			Vector3 verticalProcessedInputVector = new Vector3(mProcessedInputVector.x, 0f, mProcessedInputVector.z);
			float intensity = verticalProcessedInputVector.magnitude;

			// Integer cell of the player; y - 1 of this cell gives the block underfoot that picks
			// the step and jump sounds.
			Vector3 intPosition = GetPositionInt();
			int midx = (int)intPosition.x;
			int midy = (int)intPosition.y;
			int midz = (int)intPosition.z;

			if (jump || mJumpNeeded)
			{
				// A jump needs near-zero vertical velocity or water, and also requires not flying,
				// mJumpPossible and OnGround; it sets an upward velocity of 5.
				if (Math.Abs(mVelocity.y) < 0.05f || mInWater)
				{
					if (!Game1.Instance.FlyMode && mJumpPossible && OnGround)
					{
						mVelocity.y = 5f;                        
						// The jump sound plays only while moving horizontally and at least 0.5
						// after the last jump sound; standing jumps leave mLastJumpTime unchanged.
						if ((intensity > 0) && (mMSec - mLastJumpTime > 0.5f))
						{                            
							int type = terrain.GetTerrainType(midx, midy - 1, midz);
							string sound = Game1.Instance.mBlockDefinitions.GetSoundForBlockType(type);
							if (sound != null)
							{
                                AudioObject ao = AudioController.Play(sound);
								if (ao != null)
									ao.pitch = 0.7f;
							}
							mLastJumpTime = mMSec;
						}
					}
				}
			}
			// Entering or leaving water plays a splash at a random pitch in 0.9..1.1, at most once
			// per 0.5. The state is recorded even when the sound is skipped, so a skipped change
			// is not replayed later.
			if (mPrevioslyInWater != mInWater)
			{
				if (mMSec - mLastWaterTime > 0.5)
				{
                    AudioObject ao = AudioController.Play("swim");
					if (ao != null)
						ao.pitch = (float)Game1.Instance.Terrain.NonDetermRand.NextDouble() * 0.2f + 0.9f;
					mLastWaterTime = mMSec;
				}
				mPrevioslyInWater = mInWater;
			}

			mHeadBobActive = true;
			intensity *= msec; // scales with # of seconds passed
			if (!Game1.Instance.FlyMode && !Game1.Instance.Paused)
			{
				// The sine is taken before the angle advances, so the eye offset and the footstep
				// test both use the previous update's phase.
				float dSin = (float)Math.Sin(mHeadBobAngle);                

				if (OnGround && mHeadBobActive)
				{
					mHeadBobAmount = 0.05f;
                    // Walking at a horizontal magnitude of 5 with 0.02 elapsed gives an intensity
                    // of 0.1, so the angle grows by about 0.31 rad. A full cycle, and with it one
                    // footstep, then takes 20 updates, or 0.4.
                    mHeadBobAngle += (float)Math.PI * intensity;
					// The angle is in radians, so it wraps on a full cycle of 2π.
					mHeadBobAngle %= (float)(Math.PI * 2);
				}
				else
				{
					// Off the ground the angle resets to 0, giving a sine sign of 0; moving after
					// landing crosses back to 1 and plays a step.
					mHeadBobAngle = 0;
				}

                int curHeadBobSign = Math.Sign(dSin);

                // Steps sound only on a change to a positive sign, which happens once per bob
                // cycle; this check runs whether or not the player is on the ground.
                if (curHeadBobSign != mLastHeadBobSign)
                {
                    mLastHeadBobSign = curHeadBobSign;
                    if (curHeadBobSign == 1)
                    {
                        float footsteps = 1.0f;
                        int type = terrain.GetTerrainType(midx, midy - 1, midz);
                        // In water, the water block's sound replaces the sound of the block below.
                        if (mInWater)
                            type = CubeType.Water;
                        string sound = Game1.Instance.mBlockDefinitions.GetSoundForBlockType(type);
                        if (sound != null)
                        {
                            AudioObject ao = AudioController.Play(sound);
                            if (ao != null)
                            {
                                ao.pitch = (float)Game1.Instance.Terrain.NonDetermRand.NextDouble() * 0.6f + 0.7f;
                                ao.pan = mLeftRightStep * 0.3f;
                            }
                        }
                        if (mLeftRightStep == -1)
                        {
                            mLeftRightStep = 1;
                        }
                        else
                        {
                            mLeftRightStep = -1;
                        }
                    }
                }
				// Once an on-ground update has set the amount to 0.05, the eye offset swings
				// between 0.55 and 0.65 around the 0.6 base.
				mEyeToTorsoReal = mHeadBobAmount * dSin + mEyeToTorso;
			}
			else
			{
				mEyeToTorsoReal = mEyeToTorso;
			}

			// Integer division truncates toward zero, so negative positions off a chunk border are
			// decremented to get floor chunk indices; x = -3 with size 16 gives cx = -1, and so
			// does x = -16.
			int cx = (int)(mPosition.x / Terrain.ChunkSize);
			int cz = (int)(mPosition.z / Terrain.ChunkSize);
			if (mPosition.x < 0 && mPosition.x % Terrain.ChunkSize != 0)
				cx--;
			if (mPosition.z < 0 && mPosition.z % Terrain.ChunkSize != 0)
				cz--;
			// If the DrawRange chunk window around the player would pass the world's half extent
			// on either axis, the whole update's move is undone. With bounds 32 and range 8, cx
			// must stay within -24..23.
			int range = Game1.Instance.DrawRange;
            int bounds = Game1.Instance.Terrain.MaxWorldChunkCountPerDimensionHalf;
			if ((cx - range) < -bounds || (cx + range) >= bounds)
			{
				mPosition = startPosition;
			}
            if ((cz - range) < -bounds || (cz + range) >= bounds)
			{
				mPosition = startPosition;
			}

			// Dropping below y = 0 puts the player back on the terrain through SetToGround.
			if (mPosition.y < 0)
			{
				SetToGround(Game1.Instance.Terrain);
			}
		}


		/// <summary>
		/// Builds this update's movement from the direction keys, the up/down keys and the move
		/// joypad, then scales it by mSpeed. Walking keeps the movement horizontal, while flying or
		/// swimming lets it follow the full view direction.
		/// </summary>
		private void ProcessPlayerInput(float msec)
		{
			mInWater = InWater;
			Terrain terrain = Game1.Instance.Terrain;
			Vector3 intPosition = GetPositionInt();

			int midx = (int)intPosition.x;
			int midy = (int)intPosition.y;
			int midz = (int)intPosition.z;

			InputSimplifier mi = InputSimplifier.Instance;
			Vector3 direction = mDirection;
			// Walking flattens the view direction. Flying zeroes velocity so only input moves the
			// player. Swimming damps velocity by a factor of (1 - 0.5 × elapsed), which is 0.99 at
			// 0.02.
			if (!Game1.Instance.FlyMode && !mInWater)
			{
				direction.y = 0;
			}
			else
			{
				if (Game1.Instance.FlyMode)
					mVelocity = Vector3.zero;
				else
					mVelocity *= 1.0f - 0.5f * msec;
			}

			// Normalizing after the flattening keeps forward speed the same whether the player
			// looks up or down.
			if (direction != Vector3.zero)
				direction.Normalize();

			mProcessedInputVector = Vector3.zero;

            if (mi.mForward)
			{
                mProcessedInputVector += direction;
			}
			if (mi.mBack)
			{
                mProcessedInputVector -= direction;
			}
			if (mi.mRight)
			{
                mProcessedInputVector += mRight;
			}
			if (mi.mLeft)
			{
                mProcessedInputVector -= mRight;
			}
			// Up and down clear vertical velocity before adding their direction.
			if (mi.mUp)
			{
				mVelocity.y = 0;
                mProcessedInputVector += Vector3.up;
			}
			if (mi.mDown)
			{
				mVelocity.y = 0;
                mProcessedInputVector += Vector3.down;
			}

            // The move joypad uses a steeper 2.4 power curve than look input, keeping the sign; a
            // deflection of 0.5 gives about 0.19.
            double apower = 2.4;
            mProcessedInputVector += direction * (float)Math.Pow(Math.Abs(Game1.Instance.MainHUD.MoveArea.VirtualJoyPad.z), apower) * Math.Sign(Game1.Instance.MainHUD.MoveArea.VirtualJoyPad.z);
			mProcessedInputVector += mRight * (float)Math.Pow(Math.Abs(Game1.Instance.MainHUD.MoveArea.VirtualJoyPad.x), apower) * Math.Sign(Game1.Instance.MainHUD.MoveArea.VirtualJoyPad.x);

			// While rising or falling out of water, any vertical part of the input is dropped.
			if (mVelocity.y != 0 && !mInWater)
				mProcessedInputVector.y = 0;

			float intensity = 1.0f;
			// mMoveInputVector keeps the unscaled sum, while mInputVector and
			// mProcessedInputVector end as that sum times mSpeed (5 walking, 10 flying).
			mMoveInputVector = mProcessedInputVector;
            mInputVector = mProcessedInputVector *mSpeed*intensity;
			mProcessedInputVector = mInputVector;

		}        
		#endregion
	}
	#endregion
}
