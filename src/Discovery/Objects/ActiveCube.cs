/*
 * Models a timed object that adds elapsed milliseconds to the inherited mMSec counter and compares
 * it with a lifetime to decide whether it is active or ready to be destroyed. Init sets the motion
 * and lifetime, and Reset or setting Active to true restarts the count.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Discovery;
using Discovery.Objects;

namespace Discovery.Objects
{
    public class ActiveCube : DynamicObject
    {
        private float mLifetime;
        private float mSize = 1;
        
        public float Lifetime
        {
            set { this.mLifetime = value; }
            get { return this.mLifetime; }
        }

        public override bool Destroy
        {
            get
            {
                // The test is strictly greater, so with a lifetime of 1000 and exactly 1000 ms
                // elapsed the cube is neither Active nor Destroy until the next positive Update.
                return this.mMSec > mLifetime;
            }
        }

        public override void Reset()
        {
            this.mMSec = 0;
        }

        public override bool Active
        {
            get
            {
                return this.mMSec < mLifetime;
            }
            set
            {
                // Setting false jumps the counter to the lifetime. That makes Active false but not
                // Destroy until more time is added.
                if (value) this.mMSec = 0;
                else this.mMSec = mLifetime;
            }
        }

        public void Init(UnityEngine.Vector3 pos, UnityEngine.Vector3 dir, float texX, float texY, float lt, float size)
        {
            this.mSize = size;
            this.mPosition = pos;
            this.mDirection = dir;
            // The counter is not reset here, so a reused cube keeps its old elapsed time until
            // Reset is called.
            this.mLifetime = lt;
        }
        
        public override void Update(float msec)
        {
            this.mMSec += msec;
        }

        public override void Draw(GraphicsDevice g, Microsoft.Xna.Framework.Graphics.AlphaTestEffect ate)
        {
        }
    }
}
