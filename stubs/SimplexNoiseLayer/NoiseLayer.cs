// A replacement for the SimplexNoiseLayer library, written for this project: two-dimensional simplex
// noise over a permutation table shuffled from Seed.
using System;
using System.Linq;

namespace SimplexNoiseLayer
{
    public static class NoiseLayer
    {
        private static readonly float F2 = 0.5f * ((float)Math.Sqrt(3) - 1);
        private static readonly float G2 = (3 - (float)Math.Sqrt(3)) / 6;

        private static readonly int[,] Gradients = { { 1, 1 }, { -1, 1 }, { 1, -1 }, { -1, -1 }, { 1, 0 }, { -1, 0 }, { 0, 1 }, { 0, -1 } };

        private static int[] permutation;
        private static int seed;

        static NoiseLayer()
        {
            Seed = 0;
        }

        /// <summary>
        /// The same seed gives the same noise.
        /// </summary>
        public static int Seed
        {
            get { return seed; }
            set
            {
                seed = value;
                Random random = new Random(value);
                int[] shuffled = Enumerable.Range(0, 256).OrderBy(i => random.Next()).ToArray();
                permutation = shuffled.Concat(shuffled).ToArray();
            }
        }

        /// <returns>The noise at (x, y) times <paramref name="scale"/>, between -1 and 1.</returns>
        public static float CalcPixel2D(int x, int y, float scale)
        {
            return Noise(x * scale, y * scale);
        }

        /// <returns>The noise of every pixel, indexed [x, y].</returns>
        public static float[,] Calc2D(int width, int height, float scale)
        {
            float[,] values = new float[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    values[x, y] = CalcPixel2D(x, y, scale);
                }
            }
            return values;
        }

        private static float Noise(float x, float y)
        {
            // Skews the plane so that each cell of the grid holds two triangles (simplices).
            float skew = (x + y) * F2;
            int i = (int)Math.Floor(x + skew);
            int j = (int)Math.Floor(y + skew);
            float unskew = (i + j) * G2;
            float x0 = x - (i - unskew);
            float y0 = y - (j - unskew);

            // The middle corner is along x first in the lower triangle and along y in the upper.
            int i1 = x0 > y0 ? 1 : 0;
            int j1 = 1 - i1;

            int[] perm = permutation;
            int ii = i & 255;
            int jj = j & 255;

            return 70 * (Corner(perm[ii + perm[jj]], x0, y0)
                       + Corner(perm[ii + i1 + perm[jj + j1]], x0 - i1 + G2, y0 - j1 + G2)
                       + Corner(perm[ii + 1 + perm[jj + 1]], x0 - 1 + 2 * G2, y0 - 1 + 2 * G2));
        }

        private static float Corner(int hash, float x, float y)
        {
            float t = 0.5f - x * x - y * y;
            if (t < 0)
            {
                return 0;
            }
            int gradient = hash & 7;
            t *= t;
            return t * t * (Gradients[gradient, 0] * x + Gradients[gradient, 1] * y);
        }
    }
}
