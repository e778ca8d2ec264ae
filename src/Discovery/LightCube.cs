/*
 * Holds one light cell's position, brightness and chunk position. For fire cells it also spawns a
 * particle effect from the fire prefab, turns its emission off while the player is out of view
 * range, and destroys it on Dispose.
 */
using System;
using UnityEngine;

namespace Discovery
{
	public class LightCube : System.IDisposable
	{
		public Vector3 mPos;
		public Vector3 mChunkPos;
		public byte mBrightness;
		public bool mFire = true;
		public ParticleSystem mParticleSystem;

		public LightCube(Vector3 pos, byte brightness, Vector3 chunkPos, bool fire)
		{
			mPos = pos;
			mChunkPos = chunkPos;
			mBrightness = brightness;
			mFire = fire;
			if (mFire)
			{
				Transform t = 
					UnityEngine.Object.Instantiate(
					Game1.Instance.FirePrefab,
					mChunkPos + pos + Game1.Instance.FirePrefab.position,
					Game1.Instance.FirePrefab.rotation) as Transform;
	
				mParticleSystem = (t.gameObject.GetComponent<ParticleSystem>());
			}
			
		}

		public void Dispose()
		{
			if (mParticleSystem != null)
			{
				UnityEngine.Object.DestroyImmediate(mParticleSystem.gameObject);
			}
		}

		public void Update(float msec, Vector3 playerPos, float viewDistanceSquared)
		{
			if (!mFire)
				return;

			// Squared lengths are compared to skip a square root, so callers pass the range
			// already squared: a 32-unit range is passed as 1024.
			if ((playerPos - mParticleSystem.transform.position).sqrMagnitude > viewDistanceSquared)
			{
				mParticleSystem.enableEmission = false; // turn off for performance
			}
			else
			{
				mParticleSystem.enableEmission = true; // turn on
			}
		}
	}
}
