/*
 * A pseudo-random generator built on two multiply-with-carry halves held in m_w and m_z; every
 * public method draws from GetUint.
 */
using UnityEngine;

namespace SollaRio
{
    public class NWRandom
    {
        uint m_w = 6543416;
        uint m_z = 68567;

        public NWRandom()
        {
        }

        public NWRandom(uint seed)
        {
            SetSeed(seed);
        }

        public NWRandom(int seed)
        {
            SetSeed((uint)seed);
        }

        public void SetSeed(uint seed)
        {
            // Only m_w takes the seed, so reseeding mid-run keeps m_z's current value and does not
            // replay the sequence of a fresh instance built with that seed.
            m_w = 6543416 + seed;
        }

        uint GetUint()
        {
            m_z = 36969 * (m_z & 65535) + (m_z >> 16);
            m_w = 18000 * (m_w & 65535) + (m_w >> 16);
            return (m_z << 16) + m_w;
        }

        public double NextDouble()
        {
            uint u = GetUint();
            // Adding 1 and scaling keeps the result strictly between 0 and 1: u = 0 gives about
            // 2.3e-10, and u = 4294967295 stays just below 1.
            return ((double)u + 1.0) * 2.328306435454494e-10;
        }
        
        public Vector3 NextVector()
        {
            return new Vector3(
                (float)NextDouble() - 0.5f,
                (float)NextDouble() - 0.5f,
                (float)NextDouble() - 0.5f);
        }

        public int Next(int intRange)
        {
            double nextDouble = NextDouble();
            return (int)(nextDouble * (double)intRange);
        }

        public int Next(int min, int max)
        {
            int range = max - min;
            double nextDouble = NextDouble();
            // Max is exclusive: Next(5, 10) with a draw of 0.99 gives (int)(4.95) + 5 = 9.
            return (int)(nextDouble * (double)range) + min;
        }
    }
}
