using UnityEngine;

namespace SollaRio
{
    public static class NWMathHelper
    {
        /// <summary>
        /// Yaw turns about y, pitch about x and roll about z. Each angle is halved because
        /// quaternion parts use half-angle sines and cosines. All zeros give (0, 0, 0, 1).
        /// </summary>
        public static Quaternion CreateFromYawPitchRoll(float yaw, float pitch, float roll)
        {
            float cr = roll * 0.5f;
            float sr = Mathf.Sin(cr);
            float cr1 = Mathf.Cos(cr);

            float cp = pitch * 0.5f;
            float sp = Mathf.Sin(cp);
            float cp1 = Mathf.Cos(cp);

            float cy = yaw * 0.5f;
            float sy = Mathf.Sin(cy);
            float cy1 = Mathf.Cos(cy);

            Quaternion quaternion;
            quaternion.x = cy1 * sp * cr1 + sy * cp1 * sr;
            quaternion.y = sy * cp1 * cr1 - cy1 * sp * sr;
            quaternion.z = cy1 * cp1 * sr - sy * sp * cr1;
            quaternion.w = cy1 * cp1 * cr1 + sy * sp * sr;

            return quaternion;
        }

        /// <summary>
        /// Floor rounds toward negative infinity, so -0.5 becomes -1, whereas a plain int cast
        /// would give 0.
        /// </summary>
        public static Vector3 GetFloorVector(Vector3 position)
        {
            return new Vector3((int)Mathf.Floor(position.x),
                (int)Mathf.Floor(position.y), (int)Mathf.Floor(position.z));
        }
    }
}
