/*
 * Copies a Color's r, g, b and a into a Vector4's x, y, z and w.
 */
using UnityEngine;

namespace UnityEngine
{
    public static class ColorExtensions
    {
        public static Vector4 ToVector4(this Color col)
        {
            return new Vector4(col.r, col.g, col.b, col.a);
        }

    }
}
