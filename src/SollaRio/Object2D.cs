/*
 * Draws a textured rectangle with Unity's immediate-mode GUI in normalised screen units,
 * optionally cut from a grid of tiles and faded over a time window. The tile setters keep the
 * texture origin (mStartTexX, mStartTexY) and tile size (mDX, mDY) in step for Draw to read. MSec
 * is never changed here; Draw only compares it with Start, End and FadeTime.
 */
using System;
using UnityEngine;
using Microsoft.Xna.Framework;

namespace SollaRio
{
    public class Object2D
    {
        #region Members
        protected Texture mBillboardTexture;
        public Vector3 Position;
        public Vector3 Direction;
        public Color DiffuseColor;
        /// <summary>
        /// Width and Height are half-extents: Draw spans 2*Width by 2*Height around Position.
        /// </summary>
        public float Width, Height, Depth, Alpha, Start, End, FadeTime, MSec;
        public object mTag;
        protected BoundingBox mBoundingBox;

        protected float mStartTexX;
        protected float mStartTexY;
        protected float mDX;
        protected float mDY;
        protected int mTilesX;
        protected int mTilesY;
        protected int mActiveTileX, mActiveTileY;

        public bool EnableFade;

        protected bool mVisible = true;
        protected Rect mRect;
        protected Rect mTexRect;
        #endregion

        #region Initialization
        public Object2D(float width, float height, float depth, Texture texture)
        {
            DiffuseColor = Color.white;
            Width = width;
            Height = height;
            Depth = depth;
            Alpha = 1.0f;
            FadeTime = 2.0f;
            EnableFade = false;
            MSec = 0.0f;
            // Tile counts are set before active tiles so that mDX and mDY exist when those setters
            // use them.
            TilesX = 1;
            TilesY = 1;
            mStartTexX = 0;
            mStartTexY = 0;
            ActiveTileX = 0;
            ActiveTileY = 0;
            Start = 0.0f;
            End = float.MaxValue;
            Position = Vector3.zero;
            Direction = Vector3.zero;

            mBillboardTexture = texture;
        }
        #endregion

        public Texture BillboardTexture
        {
			get { return mBillboardTexture; }
            set { mBillboardTexture = value; }
        }

        public object Tag
        {
            get { return mTag; }
            set { mTag = value; }
        }

        public BoundingBox BoundingBox
        {
            get { return mBoundingBox; }
        }

        public int TilesX
        {
            get { return mTilesX; }
            set 
            { 
                mTilesX = value;
                mDX = 1.0f / (float)mTilesX;
                mStartTexX = mDX * (float)mActiveTileX;
            }
        }

        public int TilesY
        {
            get { return mTilesY; }
            set 
            {
                mTilesY = value;
                mDY = 1.0f / (float)mTilesY;
                mStartTexY = mDY * (float)mActiveTileY;
            }
        }
        public int ActiveTileX
        {
            get { return mActiveTileX; }
            set
            {
                mActiveTileX = value;
                mStartTexX = mDX * (float)mActiveTileX;
            }
        }

        public int ActiveTileY
        {
            get { return mActiveTileY; }
            set
            {
                // The index is stored flipped because texture rows count from the bottom: with
                // TilesY = 4, setting 0 stores 4 and Draw samples 0.75 to 1, the top row. TilesY
                // must be set first, and the getter returns the flipped value, so setting 1 reads
                // back 3.
                mActiveTileY = TilesY - value;
                mStartTexY = mDY * (float)mActiveTileY;
            }
        }

        public bool Visible
        {
            get { return mVisible; }
            set { mVisible = value; }
        }

        public virtual void Draw()
        {
            float billboardAlpha = Alpha;

            if (EnableFade)
            {
                billboardAlpha = 0;
                // Alpha is 0 outside (Start, End) and 1 inside. It falls over the last FadeTime
                // before End and rises over the first FadeTime after Start, and the rise wins
                // where both apply: Start 0, End 10, FadeTime 2 gives 0.5 at MSec 1 and at MSec 9.
                // The Alpha field is ignored on this path.
                if (MSec > Start)
                {
                    if (MSec < End)
                    {
                        billboardAlpha = 1;
                        if (MSec > (End - FadeTime))
                        {
                            if (MSec < End)
                            {
                                billboardAlpha = (End - MSec) / FadeTime;
                            }
                        }
                        if (MSec > Start)
                        {
                            if (MSec < (Start + FadeTime))
                            {
                                billboardAlpha = ((MSec - Start) / FadeTime);
                            }
                        }
                    }
                }
            }

            float left = -Width + Position.x;
            // GUI y grows downward, so Position.y is flipped. Position (0.5, 0.5) with half-size
            // 0.1 on an 800x600 screen gives a rect at (320, 240) sized 160x120.
            float top = -Height + ((1.0f - Position.y));
			Rect screenRect = new Rect(left * Screen.width, top * Screen.height,
			                           (Width + Width) * (float)Screen.width, (Height + Height) * (float)Screen.height);
            Rect texRect = new Rect(mStartTexX, mStartTexY - mDY, mDX, mDY);
			// Multiplying a Color by a float scales all four channels, so fading darkens the
			// colour as well as lowering its alpha.
			GUI.color = DiffuseColor * billboardAlpha;
			GUI.matrix = Matrix4x4.identity;
			GUI.DrawTextureWithTexCoords (screenRect, mBillboardTexture, texRect, true);
        }
        public ContainmentType ContainsPoint(Vector3 pos)
        {
            // The box is rebuilt on every call, and the BoundingBox property returns the box from
            // the latest call.
            mBoundingBox = new BoundingBox(new Vector3(-Width, -Height, -1.0f), new Vector3(Width, Height, 1.0f));
            return mBoundingBox.Contains(pos - Position);
        }
    }
}
