/*
 * Animates a four-vertex textured quad through the columns of a tile atlas over its lifetime. Init
 * sets size, motion and lifetime, picks an 8 by 8 grid (16 by 16 for LightDebug) and lays the quad
 * out on the first tile. Each Update advances the clock, bends the direction toward a shared wind
 * vector, moves the position and rewrites only the UVs for the current column, while the row comes
 * from ActiveY.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using SollaRio;
using UnityEngine;
using Rect = UnityEngine.Rect;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Color = UnityEngine.Color;
using Texture2D = UnityEngine.Texture2D;

namespace Discovery.Objects
{
	public class NWParticle : DynamicObject
	{
		public float Lifetime
		{
			get { return mLifetime; }
			set { mLifetime = value; }
		}

		private float mSize = 1f;
		protected int[] indeces = { 0, 1, 2, 1, 3, 2 };

		protected Texture2D mBillboardTexture = null;
		public Texture2D BillboardTexture
		{
			get { return mBillboardTexture; }
			set { mBillboardTexture = value; }
		}
		
		public enum ParticleType
		{
			Fizzle,
			Fire,
			Smoke,
			LightDebug
		}

		private Matrix4x4 mCurrentTransform = new Matrix4x4();

		private float mLifetime;

		private Color DiffuseColor;

		protected float mStartTexX;
		protected float mStartTexY;
		protected float mDX;        // normalized stepping distances in tex space
		protected float mDY;
		protected int mTilesX;      // number of discrete tiles in the x, y axis
		protected int mTilesY;
		protected float mActiveX;   // active index of tex to display based on time
		protected float mActiveY;

		protected VertexPositionColorTexture[] mVPC;

		/// <summary>
		/// Static, so every particle drifts toward the same wind direction.
		/// </summary>
		private static Vector3 mWindDirection = new Vector3(0.5f, 0.3f, 0.7f);
		private static Vector3 mUpVector = Vector3.up;

		protected Mesh particleMesh = null;
		protected Vector3[] vertices = new Vector3[4];
		protected Vector2[] uvs = new Vector2[4];
		protected Color[] colors = new Color[4];

		static NWRandom mSlotRandomizer = new NWRandom();
		static int mSlotCount = 10;

		int mUpdateSlot;
		int mCurrentSlot;

		public NWParticle()
		{
			particleMesh = new Mesh();
			mBillboardTexture = Game1.Instance.ParticleTexture;
			mVPC = new VertexPositionColorTexture[4];
		}

		public override bool Destroy
		{ 
			get 
			{
				return mMSec > mLifetime;
			}
		}

		public override void Reset()
		{
			mMSec = 0f;
		}

		/// <summary>
		/// This setter only moves the clock; nothing else is switched on or off.
		/// </summary>
		public override bool Active
		{
			get { return mMSec < mLifetime; }
			set {
				if (value)
				{
					mMSec = 0f;
				}
				else
				{
					mMSec = mLifetime;
				}
			}
		}
		
		/// <summary>
		/// Init resets the row to 0, so ActiveY has to be set after Init.
		/// </summary>
		public float ActiveY
		{
			get { return mActiveY; }
			set { mActiveY = value; }
		}

		public void Init(ParticleType pt, Vector3 pos, Vector3 dir, float lt, float size)
		{
			mUpdateSlot = mSlotRandomizer.Next(mSlotCount);


			mSize = size;
			mPosition = pos;
			mDirection = dir;
			mLifetime = lt;

			DiffuseColor = Color.white;

			mTilesX = 8;
			mTilesY = 8;
			if (pt == ParticleType.LightDebug)
			{
				mTilesX = 16;
				mTilesY = 16;
			}
			// With 8 tiles, each step is 0.125 of the texture width or height.
			mDX = 1f / mTilesX;
			mDY = 1f / mTilesY;

			mActiveX = 0f;
			mActiveY = 0f;

			float startTexX = mActiveX * mDX;
			float startTexY = mActiveY * mDY;
			float stopTexX = startTexX + mDX;
			float stopTexY = startTexY + mDY;

			vertices[0].x = mSize;    // top right
			vertices[0].y = mSize;
			vertices[0].z = 0f;
			vertices[1].x = -mSize;   // top left
			vertices[1].y = mSize;
			vertices[1].z = 0f;
			vertices[2].x = mSize;    // bottom right
			vertices[2].y = -mSize;
			vertices[2].z = 0f;
			vertices[3].x = -mSize;   // bottom left
			vertices[3].y = -mSize;
			vertices[3].z = 0f;

			colors[0] = DiffuseColor;
			colors[1] = DiffuseColor;
			colors[2] = DiffuseColor;
			colors[3] = DiffuseColor;

			// u runs from startTexX at the x = +mSize corners to startTexX + mDX at the x = -mSize
			// corners, and v is higher on the top row than on the bottom row.
			uvs[0].x = startTexX;    // top right
			uvs[0].y = startTexY + mDY;
			uvs[1].x = startTexX + mDX;   // top left
			uvs[1].y = startTexY + mDY;
			uvs[2].x = startTexX;    // bottom right
			uvs[2].y = startTexY;
			uvs[3].x = startTexX + mDX;  // bottom left
			uvs[3].y = startTexY;

			particleMesh.vertices = vertices;
			particleMesh.uv = uvs;
			particleMesh.colors = colors;
			particleMesh.RecalculateNormals();
		}

		public override void Update(float msec)
		{
			// Continue updating the animation
			mMSec += msec; // update time

			// Unity's Lerp clamps t to [0, 1], so msec 0.1 moves the direction 10% of the way to
			// the wind, and any msec of 1 or more snaps it onto the wind.
			mDirection = Vector3.Lerp(mDirection, mWindDirection, msec);

			mPosition += mDirection * msec;

			

			// The column is the elapsed fraction of life scaled to the tile count, rounded up,
			// minus one: lifetime 2, 8 tiles and mMSec 0.6 give ceil(2.4) - 1 = 2, and mMSec equal
			// to the lifetime gives column 7.
			mActiveX = (float)Math.Ceiling(mMSec / mLifetime * mTilesX) - 1f;

			float startTexX = mActiveX * mDX;
			float startTexY = mActiveY * mDY;
			float stopTexX = startTexX + mDX;
			float stopTexY = startTexY + mDY;

			uvs[0].x = startTexX;    // top right
			uvs[0].y = startTexY + mDY;
			uvs[1].x = startTexX + mDX;   // top left
			uvs[1].y = startTexY + mDY;
			uvs[2].x = startTexX;    // bottom right
			uvs[2].y = startTexY;
			uvs[3].x = startTexX + mDX;  // bottom left
			uvs[3].y = startTexY;

			// Only the UVs change per tick; vertices and colors stay as Init set them.
			particleMesh.uv = uvs;

		}
	}
}
