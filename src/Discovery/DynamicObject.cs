/*
 * Base type for objects that move and age over time: it stores an elapsed time, a position and a
 * direction. Its virtual members default to never destroy, always active, no GameObject, and
 * Reset, Update and Draw that do nothing, for subclasses to override.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using UnityEngine;
using Vector3 = UnityEngine.Vector3;

namespace Discovery
{
	public class DynamicObject : ICachedInstance
	{
		protected float mMSec;
		public float MSec
		{
			get { return mMSec; }
			set { mMSec = value; }
		}

		protected Vector3 mPosition;
		public Vector3 Position
		{
			get { return mPosition; }
			set { mPosition = value; }
		}

		protected Vector3 mDirection;
		public Vector3 Direction
		{
			get { return mDirection; }
			set { mDirection = value; }
		}

		public virtual bool Destroy
		{
			get { return false; }
		}

		public virtual bool Active
		{
			get { return true; }
			set { }
		}

		public virtual GameObject GO
		{
			get { return null; }
		}

		public virtual void Reset()
		{
		}

		public virtual void Update(float msec)
		{
		}

		public virtual void Draw(GraphicsDevice g, Microsoft.Xna.Framework.Graphics.AlphaTestEffect ate)
		{
		}
	}
}
