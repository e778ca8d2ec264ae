// Part of the stand-in for Unity 4's UnityEngine, used to run the game's scripts without Unity.
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// A rectangle from (x, y) with a width and height. Setting xMin/yMin moves that edge and keeps
    /// the opposite one; setting xMax/yMax changes the width/height.
    /// </summary>
    public struct Rect
    {
        float mX;
        float mY;
        float mWidth;
        float mHeight;

        public Rect(float left, float top, float width, float height)
        {
            mX = left;
            mY = top;
            mWidth = width;
            mHeight = height;
        }

        public static Rect MinMaxRect(float left, float top, float right, float bottom)
        {
            return new Rect(left, top, right - left, bottom - top);
        }

        public float x { get { return mX; } set { mX = value; } }
        public float y { get { return mY; } set { mY = value; } }
        public float width { get { return mWidth; } set { mWidth = value; } }
        public float height { get { return mHeight; } set { mHeight = value; } }

        public float xMin
        {
            get { return mX; }
            set
            {
                float max = xMax;
                mX = value;
                mWidth = max - mX;
            }
        }

        public float yMin
        {
            get { return mY; }
            set
            {
                float max = yMax;
                mY = value;
                mHeight = max - mY;
            }
        }

        public float xMax
        {
            get { return mX + mWidth; }
            set { mWidth = value - mX; }
        }

        public float yMax
        {
            get { return mY + mHeight; }
            set { mHeight = value - mY; }
        }

        public Vector2 center
        {
            get { return new Vector2(mX + mWidth / 2f, mY + mHeight / 2f); }
            set
            {
                mX = value.x - mWidth / 2f;
                mY = value.y - mHeight / 2f;
            }
        }

        public bool Contains(Vector2 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public bool Contains(Vector3 point)
        {
            return Contains((Vector2)point);
        }

        public static bool operator ==(Rect a, Rect b)
        {
            return a.mX == b.mX && a.mY == b.mY && a.mWidth == b.mWidth && a.mHeight == b.mHeight;
        }

        public static bool operator !=(Rect a, Rect b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Rect && this == (Rect)other;
        }

        public override int GetHashCode()
        {
            return mX.GetHashCode() ^ (mWidth.GetHashCode() << 2) ^ (mY.GetHashCode() >> 2) ^ (mHeight.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", mX, mY, mWidth, mHeight);
        }
    }
}
