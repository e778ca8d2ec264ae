using System;
using NWRandom = global::SollaRio.NWRandom;

namespace Discovery
{
    /// <summary>
    /// 2-D simplex noise (Ken Perlin's simplex grid with Stefan Gustavson's public-domain
    /// formulation) over a 256-entry permutation table built from the seed. Values lie in about
    /// -1 to 1.
    /// </summary>
    public static class SimplexNoise
    {
        private static readonly int[,] mGrad3 =
        {
            { 1, 1 }, { -1, 1 }, { 1, -1 }, { -1, -1 },
            { 1, 0 }, { -1, 0 }, { 1, 0 }, { -1, 0 },
            { 0, 1 }, { 0, -1 }, { 0, 1 }, { 0, -1 }
        };

        // Skewing and unskewing factors for two dimensions.
        private static readonly double F2 = 0.5 * (Math.Sqrt(3.0) - 1.0);
        private static readonly double G2 = (3.0 - Math.Sqrt(3.0)) / 6.0;

        private const int mSize = 256;
        private const int mMask = 255;

        // Doubled so that index sums up to 511 need no wrapping.
        private static int[] mPerm = new int[mSize * 2];
        private static int[] mPermMod12 = new int[mSize * 2];

        static SimplexNoise()
        {
            Init(0);
        }

        /// <summary>
        /// The same seed always rebuilds the same table, so a seed regenerates the same world.
        /// </summary>
        public static void Init(int seed)
        {
            int[] table = new int[mSize];
            for (int i = 0; i < mSize; i++)
            {
                table[i] = i;
            }

            // Same shuffle as Perlin.Initialize: every entry swaps with a random one, so the
            // table stays a permutation of 0..255.
            NWRandom rng = new NWRandom(seed);
            for (int i = 0; i < mSize; i++)
            {
                int j = rng.Next(int.MaxValue) & mMask;
                int k = table[i];
                table[i] = table[j];
                table[j] = k;
            }

            for (int i = 0; i < mSize * 2; i++)
            {
                mPerm[i] = table[i & mMask];
                mPermMod12[i] = mPerm[i] % 12;
            }
        }

        public static float GetNoise(float x, float y)
        {
            double xin = x;
            double yin = y;

            // Skew the input space to find the simplex cell.
            double s = (xin + yin) * F2;
            int i = FastFloor(xin + s);
            int j = FastFloor(yin + s);
            double t = (i + j) * G2;
            double x0 = xin - (i - t);
            double y0 = yin - (j - t);

            // The lower triangle of the cell is (0,0),(1,0),(1,1), the upper (0,0),(0,1),(1,1).
            int i1, j1;
            if (x0 > y0)
            {
                i1 = 1;
                j1 = 0;
            }
            else
            {
                i1 = 0;
                j1 = 1;
            }

            double x1 = x0 - i1 + G2;
            double y1 = y0 - j1 + G2;
            double x2 = x0 - 1.0 + 2.0 * G2;
            double y2 = y0 - 1.0 + 2.0 * G2;

            int ii = i & mMask;
            int jj = j & mMask;
            int gi0 = mPermMod12[ii + mPerm[jj]];
            int gi1 = mPermMod12[ii + i1 + mPerm[jj + j1]];
            int gi2 = mPermMod12[ii + 1 + mPerm[jj + 1]];

            double n0 = Corner(gi0, x0, y0);
            double n1 = Corner(gi1, x1, y1);
            double n2 = Corner(gi2, x2, y2);

            // 70 scales the sum of the three corner contributions to about -1 to 1.
            return (float)(70.0 * (n0 + n1 + n2));
        }

        private static double Corner(int gradientIndex, double x, double y)
        {
            double t = 0.5 - x * x - y * y;
            if (t < 0)
            {
                return 0.0;
            }
            t *= t;
            return t * t * (mGrad3[gradientIndex, 0] * x + mGrad3[gradientIndex, 1] * y);
        }

        private static int FastFloor(double value)
        {
            int truncated = (int)value;
            return value < truncated ? truncated - 1 : truncated;
        }
    }
}
