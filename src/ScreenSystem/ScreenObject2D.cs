/*
 * Serves as the base for interactive 2D screen objects. It adds an enabled flag, the input
 * location an object has claimed, and Top, Bottom, Left and Right neighbour links that BaseScreen
 * follows for gamepad selection, passing over disabled neighbours.
 */
using System;
using SollaRio;
using UnityEngine;

namespace ScreenSystem
{
    public abstract class ScreenObject2D : Object2D, IDisposable
    {
        protected InputLocation mAssignedInputLocation = null;
        /// <summary>
        /// A null link ends navigation in that direction.
        /// </summary>
        public ScreenObject2D Top;
        public ScreenObject2D Bottom;
        public ScreenObject2D Left;
        public ScreenObject2D Right;

        public abstract bool OnPressed(InputLocation inputloc);

        public ScreenObject2D(float width, float height, float depth, Texture texture)
            : base (width, height, depth, texture)
        {
            mEnabled = true;
            mAssignedInputLocation = null;
        }

        protected bool mEnabled = true;

        public bool Enabled
        {
            get
            {
                return mEnabled;
            }
            set
            {
                mEnabled = value;
            }
        }

        public virtual void Dispose()
        {
            mTag = null;
        }
    }
}
