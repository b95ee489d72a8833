/*
 * Builds seeded 2D gradient noise. One Random fills a shuffled 0–255 permutation table and then
 * 256 unit gradients. Noise sums the contributions of the four corners of the lattice cell, and
 * GenerateNoiseMap layers octaves of either this noise or SimplexNoiseLayer.NoiseLayer into a grid
 * that starts at midpoint. Reseed replaces only the permutation, so the gradients stay the same.
 */
using System;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;

namespace RPG
{
  class PerlinNoise
  {
    private int[] _permutation;
    private Vector2[] _gradients;

    public PerlinNoise(int seed)
    {
      var random = new Random(seed);

      _permutation = CalculatePermutation(random);
      _gradients = CalculateGradients(random);
    }

    private int[] CalculatePermutation(Random random)
    {
      var permutation = Enumerable.Range(0, 256).ToArray();

      for (int i = 0; i < permutation.Length; i++)
      {
        // Each slot is swapped with a random slot drawn from the whole array. The result is still
        // a permutation of 0..255.
        int source = random.Next(permutation.Length);
        int buffer = permutation[i];
        permutation[i] = permutation[source];
        permutation[source] = buffer;

      }

      return permutation;


    }

    public void Reseed(int seed)
    {
      var random = new Random(seed);

      _permutation = CalculatePermutation(random);
    }

    private Vector2[] CalculateGradients(Random random)
    {
      var gradients = new Vector2[256];

      for (var i = 0; i < gradients.Length; i++)
      {
        Vector2 gradient;
        // Candidate points are drawn in the square until one falls inside the unit disc, and that
        // point is then normalised. This keeps the directions evenly spread instead of favouring
        // the diagonals.
        do
        {
          gradient = new Vector2((float)(random.NextDouble() * 2 - 1), (float)(random.NextDouble() * 2 - 1));
        }
        while (gradient.LengthSquared() >= 1f);

        gradient = Vector2.Normalize(gradient);
        gradients[i] = gradient;
      }
      return gradients;
    }

    private static float Fade(float t)
    {
      t = Math.Abs(t);

      // The smoothstep weight is 1 - (6t^5 - 15t^4 + 10t^3) applied to |t|. For example, t = 0
      // gives 1, t = 0.5 gives 0.5 and t = 1 gives 0.
      return 1f - ((t * t * t) * (t * (t * 6 - 15) + 10));
    }

    public float Noise(float x, float y, float midpoint = 0f, float range = 2f)
    {
      var cell = new Vector2((float)Math.Floor(x), (float)Math.Floor(y));

      var total = 0f;
      var corners = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 0), new Vector2(1, 1) };

      foreach (var n in corners)
      {
        var ab = cell + n;
        var v = new Vector2(x - ab.X, y - ab.Y);
        // The corner is hashed by two lookups, perm[perm[X] + Y], each wrapped to the table size,
        // to pick its gradient.
        var bX = _permutation[(int)ab.X % _permutation.Length];
        bX = _permutation[(bX + (int)ab.Y) % _permutation.Length];
        var g = _gradients[bX % _gradients.Length];

        // The corner's gradient is dotted with the offset from that corner, and the result is
        // weighted by the fade on each axis. At an integer point, one corner has a zero offset and
        // every other corner has a weight of 0, so the noise there is 0.
        total += Fade(v.X) * Fade(v.Y) * Vector2.Dot(g, v); // (Perlin)
      }

      return total;
    }

    public static float[,] GenerateNoiseMap(int width, int height, int octaves, bool simplex, int seed = 0, float frequency = 2f, float persistence = 0.25f, float midpoint = 0f, float range = 2f, bool info = false)
    {

      // Eg. SEED I = 80395, width = height = 200, octaves = 4, frequency = 2, persistence = 0.25, type = 1
      PerlinNoise perlin = null;

      if (simplex)
      {
        SimplexNoiseLayer.NoiseLayer.Seed = seed;
      }
      else
      {
        perlin = new PerlinNoise(seed);
      }

      var map = Tools.Populate(new float[width, height], midpoint);
      // The persistence is inverted, so the default 0.25 becomes 0.75. With frequency 2 and range
      // 2, the octaves run at frequency 2, 2.67, 3.56… with amplitude 1, 0.75, 0.5625….
      persistence = 1-persistence;

      // Loop per octave
      var currentFrequency = frequency;
      var amplitude = range / 2f;
      for (var i = 0; i < octaves; i++)
      {
        // Within an octave, each cell is written by exactly one iteration. The octaves run one
        // after another because the frequency and amplitude change only after Parallel.For
        // returns.
        Parallel.For(0, height, y =>
        {
          Parallel.For(0, width, x =>
          {
            float noise;
            if (simplex)
            {
              noise = SimplexNoiseLayer.NoiseLayer.CalcPixel2D(x, y, currentFrequency / 100) / 3;
            }
            else
            {
              // Dividing by width and height makes the grid span currentFrequency lattice cells on
              // each axis.
              noise = perlin.Noise(x * currentFrequency * 1f / width, y * currentFrequency * 1f / height, midpoint, range); // Perlin
            }

            map[x, y] += noise * amplitude; // Noisemap
          });
        });
        currentFrequency /= persistence;
        amplitude *= persistence;
      }

      return map;
    }
  }
}
