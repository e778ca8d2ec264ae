/*
 * Small math helpers: one builds a rotation quaternion from yaw, pitch and roll in radians, and
 * the other snaps a position to the integer grid cell below it.
 */
using UnityEngine;

namespace SollaRio
{
    public static class NWMathHelper
    {
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            float halfRoll = roll * 0.5f;
            float sr = Mathf.Sin(halfRoll);
            float cr = Mathf.Cos(halfRoll);

            float halfPitch = pitch * 0.5f;
            float sp = Mathf.Sin(halfPitch);
            float cp = Mathf.Cos(halfPitch);

            float halfYaw = yaw * 0.5f;
            float sy = Mathf.Sin(halfYaw);
            float cy = Mathf.Cos(halfYaw);

            Quaternion quaternion;
            // This is the half-angle product form; yaw, pitch and roll all 0 give (0, 0, 0, 1),
            // the identity rotation.
            quaternion.x = cy * sp * cr + sy * cp * sr;
            quaternion.y = sy * cp * cr - cy * sp * sr;
            quaternion.z = cy * cp * sr - sy * sp * cr;
            quaternion.w = cy * cp * cr + sy * sp * sr;

            return quaternion;
        }

        public static Vector3 GetFloorVector(Vector3 position)
        {
            // Floor rounds toward negative infinity, so (-0.5, 1.7, 2) becomes (-1, 1, 2) rather
            // than truncating -0.5 to 0.
            return new Vector3((int)Mathf.Floor(position.x),
                (int)Mathf.Floor(position.y), (int)Mathf.Floor(position.z));
        }
    }
}
