// Stand-in for the XNA Framework's picking types as this port uses them: Ray and BoundingBox hold
// UnityEngine vectors (the port swapped XNA's Vector3 for Unity's and kept the rest).
using System;
using UnityEngine;

namespace Microsoft.Xna.Framework
{
    public enum ContainmentType
    {
        Disjoint,
        Contains,
        Intersects
    }

    public struct BoundingBox
    {
        public Vector3 Min;
        public Vector3 Max;

        public BoundingBox(Vector3 min, Vector3 max)
        {
            Min = min;
            Max = max;
        }

        public ContainmentType Contains(Vector3 point)
        {
            if (point.x < Min.x || point.x > Max.x || point.y < Min.y || point.y > Max.y || point.z < Min.z || point.z > Max.z)
                return ContainmentType.Disjoint;
            return ContainmentType.Contains;
        }
    }

    public struct Ray
    {
        // Fields, not properties: the game writes single components (ray.Position.y -= h).
        public Vector3 Position;
        public Vector3 Direction;

        public Ray(Vector3 position, Vector3 direction)
        {
            Position = position;
            Direction = direction;
        }

        /// <summary>
        /// Slab test. Returns the ray parameter t of the entry point (Position + t * Direction),
        /// 0 when the ray starts inside the box, or null when the box is missed or behind.
        /// </summary>
        public float? Intersects(BoundingBox box)
        {
            float tMin = float.NegativeInfinity;
            float tMax = float.PositiveInfinity;

            for (int axis = 0; axis < 3; axis++)
            {
                float origin = Position[axis];
                float dir = Direction[axis];
                float min = box.Min[axis];
                float max = box.Max[axis];

                if (Math.Abs(dir) < 1e-8f)
                {
                    if (origin < min || origin > max)
                        return null;
                    continue;
                }

                float t1 = (min - origin) / dir;
                float t2 = (max - origin) / dir;
                if (t1 > t2)
                {
                    float swap = t1;
                    t1 = t2;
                    t2 = swap;
                }

                tMin = Math.Max(tMin, t1);
                tMax = Math.Min(tMax, t2);
                if (tMin > tMax)
                    return null;
            }

            if (tMax < 0)
                return null;
            return tMin < 0 ? 0.0f : tMin;
        }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }
}
