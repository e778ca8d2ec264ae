/*
 * Builds a short-lived debris piece of four textured triangles that falls under gravity and spins.
 * The constructor creates its GameObject with a mesh filter, a collider, a renderer and its own
 * material instance. Init fills the mesh from one texture tile and draws random spin rates, and
 * Update moves and turns the piece each tick. Active and Destroy compare mMSec with mLifetime, and
 * Init leaves mMSec untouched, so a reused fragment needs Reset or Active = true to restart its
 * clock.
 */
using UnityEngine;
using SollaRio;

namespace Discovery.Objects
{
	public class CubeFragment : DynamicObject
	{
		/// <summary>
		/// Shared by all fragments and only ever incremented, so each new GameObject gets a
		/// distinct numbered name.
		/// </summary>
		public static int instanceCount = 0;

		private float mLifetime;
		public float Lifetime
		{
			get { return mLifetime; }
			set { mLifetime = value; }
		}

		private float mSize = 1f;

		protected Texture2D mBillboardTexture = null;
		public Texture2D BillboardTexture
		{
			get { return mBillboardTexture; }
			set { mBillboardTexture = value; }
		}

		private Color DiffuseColor;

		public GameObject mGameObject = null;
		protected Mesh mMesh = null;
		protected Vector3[] mVertices = null;
		protected Vector2[] mUVs = null;
		protected Color[] mColors = null;
		protected int[] mTriangleIndices = null;

		private float mRotX = 0f;
		private float mRotZ = 0f;
		private float mRotDX = 0f; // rotation velocities
		private float mRotDZ = 0f;

		public CubeFragment()
		{
			mGameObject = new GameObject("CubeFragment_UNINITIALIZED_" + instanceCount);
			instanceCount++;

			MeshFilter mf = 
				(MeshFilter)(mGameObject.AddComponent("MeshFilter"));
			mGameObject.AddComponent("MeshCollider");
			MeshRenderer mr = 
				(MeshRenderer)(mGameObject.AddComponent("MeshRenderer"));
			mr.material = new Material(Game1.Instance.TransparentMaterial);
			mMesh = new Mesh();

			// Four triangles of three unshared vertices each, so every corner can carry its own
			// color and UV.
			mVertices = new Vector3[4 * 3];
			mUVs = new Vector2[4 * 3];
			mColors = new Color[4 * 3];
			mTriangleIndices = new int[4 * 3];
	
		}

		public override bool Destroy
		{ 
			get 
			{
				// Strict > here against < in Active means that at exactly mMSec == mLifetime the
				// fragment is inactive but not yet due for destruction.
				return mMSec > mLifetime;
			}
		}

		/// <summary>
		/// Rewinds the clock only; unlike Active = true, it does not switch the renderer back on.
		/// </summary>
		public override void Reset()
		{
			mMSec = 0f;
		}

		public override bool Active
		{
			get { return mMSec < mLifetime; }
			set {
				if (value)
				{
					mMSec = 0f;
					mGameObject.renderer.enabled = true;
				}
				else
				{
					mMSec = mLifetime;
					mGameObject.renderer.enabled = false;
				}
			}
		}

		public override GameObject GO
		{
			get 
			{
				return mGameObject;
			}
		}

		public void Init(Vector3 pos, Vector3 dir, float texX, float texY, float lt, float size)
		{
			// The same Mesh and arrays are reused on every Init, so the old geometry is cleared
			// first.
			mMesh.Clear();
			mSize = size;
			mPosition = pos;
			mDirection = dir;
			mLifetime = lt;

			DiffuseColor = Game1.Instance.Sky.mColorLight;
			
			// center vertex is mid sky color
			Color midColor = DiffuseColor * 0.75f;
			

			// The texture is treated as a 16 by 16 atlas, and texX, texY pick one tile: texX 3 and
			// texY 2 give u from 0.1875 to 0.25 and v from 0.125 to 0.1875.
			int tilesX = 16;
			int tilesY = 16;
			float dX = 1f / tilesX;
			float dY = 1f / tilesY;
			float startTexX = texX * dX;
			float startTexY = texY * dY;
			float stopTexX = startTexX + dX;
			float stopTexY = startTexY + dY;
			
			// Vertices are written three per triangle; the first three triangles share the apex
			// (0, mSize, 0) in the darker midColor, and the last one has no apex vertex.
			int i = 0;

			
			mColors[i] = DiffuseColor;
			mUVs[i].x =	stopTexX;
			mUVs[i].y = stopTexY;
			mVertices[i].x = mSize;
			mVertices[i].y = -mSize;
			mVertices[i].z = mSize;
			++i;

			mColors[i] = DiffuseColor;
			mUVs[i].x =	startTexX;
			mUVs[i].y = stopTexY;
			mVertices[i].x = -mSize;
			mVertices[i].y = -mSize;
			mVertices[i].z = mSize;
			++i;

			mColors[i] = midColor;
			mUVs[i].x =	startTexX;
			mUVs[i].y = startTexY;
			mVertices[i].x = 0;
			mVertices[i].y = mSize;
			mVertices[i].z = 0;
			++i;


			//triangle 1
			mColors[i] = DiffuseColor;
			mUVs[i].x =	stopTexX;
			mUVs[i].y = stopTexY;
			mVertices[i].x = 0f;
			mVertices[i].y = -mSize;
			mVertices[i].z = -mSize;
			++i;

			mColors[i] = DiffuseColor;
			mUVs[i].x =	startTexX;
			mUVs[i].y = stopTexY;
			mVertices[i].x = mSize;
			mVertices[i].y = -mSize;
			mVertices[i].z = mSize;
			++i;

			mColors[i] = midColor;
			mUVs[i].x =	startTexX;
			mUVs[i].y = startTexY;
			mVertices[i].x = 0;
			mVertices[i].y = mSize;
			mVertices[i].z = 0;
			++i;


			// triangle 2
			mColors[i] = DiffuseColor;
			mUVs[i].x =	stopTexX;
			mUVs[i].y = stopTexY;
			mVertices[i].x = -mSize;
			mVertices[i].y = -mSize;
			mVertices[i].z = mSize;
			++i;

			mColors[i] = DiffuseColor;
			mUVs[i].x =	startTexX;
			mUVs[i].y = stopTexY;
			mVertices[i].x = 0f;
			mVertices[i].y = -mSize;
			mVertices[i].z = -mSize;
			++i;

			mColors[i] = midColor;
			mUVs[i].x =	startTexX;
			mUVs[i].y = startTexY;
			mVertices[i].x = 0;
			mVertices[i].y = mSize;
			mVertices[i].z = 0;
			++i;


			// trinangle 3
			mColors[i] = DiffuseColor;
			mUVs[i].x =	stopTexX;
			mUVs[i].y = stopTexY;
			mVertices[i].x = -mSize;
			mVertices[i].y = -mSize;
			mVertices[i].z = mSize;
			++i;

			mColors[i] = DiffuseColor;
			mUVs[i].x =	startTexX;
			mUVs[i].y = stopTexY;
			mVertices[i].x = mSize;
			mVertices[i].y = -mSize;
			mVertices[i].z = mSize;
			++i;

			mColors[i] = DiffuseColor;
			mUVs[i].x =	startTexX;
			mUVs[i].y = startTexY;
			mVertices[i].x = 0f;
			mVertices[i].y = -mSize;
			mVertices[i].z = -mSize;
			++i;

			// indeces
			
			for (i = 0; i < 12; ++i)
				mTriangleIndices[i] = i;

			// randomize rotation
			mRotDX 
			=
			((float)Game1.Instance.Terrain.NonDetermRand.NextDouble() - 0.5f) * 30f;
			// Shifting a [0, 1) draw by 0.5 and scaling by 30 gives a spin rate in [-15, 15)
			// radians per unit of msec, in either direction.
			mRotDZ 
			=
			((float)Game1.Instance.Terrain.NonDetermRand.NextDouble() - 0.5f) * 30f;
			

			// Add it to the mesh.
			mMesh.vertices = mVertices;
			mMesh.uv = mUVs;
			mMesh.colors = mColors;
			mMesh.triangles = mTriangleIndices;
			MeshFilter mf = mGameObject.GetComponent<MeshFilter>();
			mf.mesh = mMesh;
		}

		public override void Update(float msec)
		{
			// Continue updating the animation
			mMSec += msec; // update time

			// Velocity is updated before position, so the new velocity already moves the piece
			// this tick: with direction y 0, gravity y -10 and msec 0.1, direction y becomes -1
			// and position y drops by 0.1.
			mDirection += Game1.Instance.GravityDir * msec;
			mPosition += mDirection * msec;
			mGameObject.transform.position = this.mPosition;

			mRotX += mRotDX * msec;
			mRotZ += mRotDZ * msec;
			// The accumulated angles are in radians and are converted to degrees for
			// Quaternion.Euler; Y stays 0, so the piece spins only about X and Z.
			mGameObject.transform.localRotation = Quaternion.Euler(mRotX * 180f / (Mathf.PI), 0, mRotZ * 180f / (Mathf.PI));
			
		}
	}
}
