/*
 * Produces seeded gradient noise in one, two and three dimensions. The constructor only allocates
 * 256-entry tables, and Initialize must run before any noise call to shuffle the permutation table
 * and fill the random gradient components. Each Noise method splits its coordinates into a lattice
 * cell and fractional offsets. It then wraps the cell indices to 0..255, so the pattern repeats
 * every 256 units, and hashes the corners through the permutation table. Finally it takes each
 * corner gradient's dot product with the offset and blends the corners with the cubic fade 3t² -
 * 2t³.
 */
using System;
using SollaRio;

// Linear Interpolation:
// Lerp(w, N0, N1) = (1.0 ˆ w) * N0 + w * N1 For integer values of w
// Lerp(w, N0, N1) = N0 + w * (N1 ˆ N0) For real values of w

// Hermite Interpolator:
// H(t) = 3t^2 ˆ 2t^3
// H'(t) = 6t - 6t^2
// H''(t) = 6 - 12t

// Quintic Interpolator
// Q(t) = 6t^5 ˆ 15t^4 + 10t^3
// Q'(t) = 30t^4 ˆ 60t^3 + 30t^2
// Q''(t) = 120t^3 ˆ 180t^2 + 60t

namespace Discovery
{
    public class Perlin
    {
        private byte[] mPermutationTable; 
        private float[] mGradientX; 
        private float[] mGradientY;
        private float[] mGradientZ;

        /// <summary>
        /// mMask must stay equal to mSize - 1 with mSize a power of two, so that &amp; acts as a
        /// modulo for every table index.
        /// </summary>
        private int mSize = 256;
        private int mMask = 255;

        public Perlin()
        {
            mPermutationTable = new byte[mSize];
            mGradientX = new float[mSize];
            mGradientY = new float[mSize];
            mGradientZ = new float[mSize];
        }

        public void Initialize(int nSeed)
        {
            int i, j, k;

            NWRandom mRNG = new NWRandom(nSeed);
            for (i = 0; i < mSize; i++)
            {
                mPermutationTable[i] = (byte)i;
            }
            for (i = 0; i < mSize; i++)
            {
                // Each step only swaps two entries, so the table stays a permutation of 0..255; j
                // may equal i.
                j = mRNG.Next(int.MaxValue) & mMask;
                k = mPermutationTable[i];
                mPermutationTable[i] = mPermutationTable[j];
                mPermutationTable[j] = (byte)k;
            }

            for (i = 0; i < mSize; i++)
            {
                // Dividing by 2^30 and subtracting 1 maps a value in [0, 2^31) to [-1, 1).
                mGradientX[i] = (float)mRNG.Next(int.MaxValue) / (1 << 30) - 1.0f;
                mGradientY[i] = (float)mRNG.Next(int.MaxValue) / (1 << 30) - 1.0f;
                mGradientZ[i] = (float)mRNG.Next(int.MaxValue) / (1 << 30) - 1.0f;
            }
        }

        public float Noise1(float x)
        {
            int ix0, ix1;
            float fx0, fx1, s, result;

            ix0 = (int)Math.Floor(x);
            ix1 = ix0 + 1;
            fx0 = x - ix0;
            fx1 = fx0 - 1;

            // Masking happens after the offsets are taken and also wraps negative cells: x = -0.5
            // gives ix0 = -1, which becomes 255, and fx0 = 0.5.
            ix0 &= mMask;
            ix1 &= mMask;

            // Noise1 indexes the X gradients by the wrapped cell directly, without going through
            // the permutation table.
            float n0 = mGradientX[ix0] * fx0;
            float n1 = mGradientX[ix1] * fx1;

            s = (3 - 2 * fx0) * fx0 * fx0;

            // Equals lerp(n0, n1, s): for x = 2.25, fx0 = 0.25 and s = 2.5 * 0.0625 = 0.15625; at
            // an integer x both fx0 and s are 0, so the result is 0.
            result = n0 - s * (n0 - n1);

            return result;
        }

        public float Noise2(float x, float y)
        {
            int ix0, iy0, ix1, iy1;
            float fx0, fy0, fx1, fy1, s, t, u, v;
            int n0, n1, n2, n3;

            ix0 = (int)Math.Floor(x);
            ix1 = ix0 + 1;
            fx0 = x - ix0;
            fx1 = fx0 - 1;
            iy0 = (int)Math.Floor(y);
            iy1 = iy0 + 1;
            fy0 = y - iy0;
            fy1 = fy0 - 1;

            ix0 &= mMask;
            ix1 &= mMask;
            iy0 &= mMask;
            iy1 &= mMask;

            // + binds tighter than &, so this reads P[(iy0 + P[ix0]) & 255]; the sum can reach
            // 510, and the mask folds it back into range.
            n0 = mPermutationTable[iy0 + mPermutationTable[ix0] & mMask];
            n1 = mPermutationTable[iy0 + mPermutationTable[ix1] & mMask];
            n2 = mPermutationTable[iy1 + mPermutationTable[ix0] & mMask];
            n3 = mPermutationTable[iy1 + mPermutationTable[ix1] & mMask];

            // s, t, u and v belong to the corners (x0,y0), (x1,y0), (x0,y1) and (x1,y1); the far
            // offsets fx1 and fy1 lie in [-1, 0).
            s = mGradientX[n0] * fx0 + mGradientY[n0] * fy0;
            t = mGradientX[n1] * fx1 + mGradientY[n1] * fy0;
            u = mGradientX[n2] * fx0 + mGradientY[n2] * fy1;
            v = mGradientX[n3] * fx1 + mGradientY[n3] * fy1;

            var smoothX = (3 - 2 * fx0) * fx0 * fx0;
            // Blends along x first, then blends the two edge results along y.
            float nx0 = s - smoothX * (s - t);
            float nx1 = u - smoothX * (u - v);

            var smoothY = (3 - 2 * fy0) * fy0 * fy0;
            float result = nx0 - smoothY * (nx0 - nx1);

            return result;
        }

        public float Noise3(float x, float y, float z)
        {
            int ix0, iy0, iz0, ix1, iy1, iz1;
            float fx0, fy0, fz0, fx1, fy1, fz1, s, t, u, v, w, p, q, r;
            int n0, n1, n2, n3, n4, n5, n6, n7;

            ix0 = (int)Math.Floor(x);
            ix1 = ix0 + 1;
            fx0 = x - ix0;
            fx1 = fx0 - 1;
            iy0 = (int)Math.Floor(y);
            iy1 = iy0 + 1;
            fy0 = y - iy0;
            fy1 = fy0 - 1;
            iz0 = (int)Math.Floor(z);
            iz1 = iz0 + 1;
            fz0 = z - iz0;
            fz1 = fz0 - 1;

            ix0 &= mMask;
            ix1 &= mMask;
            iy0 &= mMask;
            iy1 &= mMask;
            iz0 &= mMask;
            iz1 &= mMask;

            // Three nested lookups hash x, then y, then z for each of the eight corners; n0..n3
            // lie on the z0 face and n4..n7 on the z1 face.
            n0 = mPermutationTable[iz0 + mPermutationTable[iy0 + mPermutationTable[ix0] & mMask] & mMask];
            n1 = mPermutationTable[iz0 + mPermutationTable[iy0 + mPermutationTable[ix1] & mMask] & mMask];
            n2 = mPermutationTable[iz0 + mPermutationTable[iy1 + mPermutationTable[ix0] & mMask] & mMask];
            n3 = mPermutationTable[iz0 + mPermutationTable[iy1 + mPermutationTable[ix1] & mMask] & mMask];

            n4 = mPermutationTable[iz1 + mPermutationTable[iy0 + mPermutationTable[ix0] & mMask] & mMask];
            n5 = mPermutationTable[iz1 + mPermutationTable[iy0 + mPermutationTable[ix1] & mMask] & mMask];
            n6 = mPermutationTable[iz1 + mPermutationTable[iy1 + mPermutationTable[ix0] & mMask] & mMask];
            n7 = mPermutationTable[iz1 + mPermutationTable[iy1 + mPermutationTable[ix1] & mMask] & mMask];

            s = mGradientX[n0] * fx0 + mGradientY[n0] * fy0 + mGradientZ[n0] * fz0;
            t = mGradientX[n1] * fx1 + mGradientY[n1] * fy0 + mGradientZ[n1] * fz0;
            u = mGradientX[n2] * fx0 + mGradientY[n2] * fy1 + mGradientZ[n2] * fz0;
            v = mGradientX[n3] * fx1 + mGradientY[n3] * fy1 + mGradientZ[n3] * fz0;

            w = mGradientX[n4] * fx0 + mGradientY[n4] * fy0 + mGradientZ[n4] * fz1;
            p = mGradientX[n5] * fx1 + mGradientY[n5] * fy0 + mGradientZ[n5] * fz1;
            q = mGradientX[n6] * fx0 + mGradientY[n6] * fy1 + mGradientZ[n6] * fz1;
            r = mGradientX[n7] * fx1 + mGradientY[n7] * fy1 + mGradientZ[n7] * fz1;

            var smoothX = (3 - 2 * fx0) * fx0 * fx0;
            // Four blends along x, then two along y, then one along z reduce the eight corner
            // values to one.
            float st0 = s - smoothX * (s - t);
            float uv0 = u - smoothX * (u - v);
            float wx0 = w - smoothX * (w - p);
            float yz0 = q - smoothX * (q - r);

            var smoothY = (3 - 2 * fy0) * fy0 * fy0;
            float stuv0 = st0 - smoothY * (st0 - uv0);
            float wxyz0 = wx0 - smoothY * (wx0 - yz0);

            var smoothZ = (3 - 2 * fz0) * fz0 * fz0;
            float noise = stuv0 - smoothZ * (stuv0 - wxyz0);

            return noise;
        }
    }
}
