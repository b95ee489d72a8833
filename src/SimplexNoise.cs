/*
 * Builds the same seeded permutation and gradient tables as PerlinNoise, but Noise and
 * GenerateNoiseMap sample SimplexNoiseLayer.NoiseLayer instead. GenerateNoiseMap asks that shared
 * layer for a whole grid on each octave and adds it into a map that starts at midpoint.
 */
using System;
using System.Linq;
using System.Numerics;

namespace RPG
{
  class SimplexNoise
  {
    private int[] _permutation;
    private Vector2[] _gradients;

    public SimplexNoise(int seed)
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

      return 1f - ((t * t * t) * (t * (t * 6 - 15) + 10));
    }

    public float Noise(float x, float y, float midpoint = 0f, float range = 2f)
    {
      // The coordinates are truncated to int, so positions within the same unit return the same
      // value. The range argument is passed through as CalcPixel2D's third argument.
      return SimplexNoiseLayer.NoiseLayer.CalcPixel2D((int) x, (int) y, range);
    }

    public static float[,] GenerateNoiseMap(int width, int height, int octaves, bool simplex, int seed = 0, float frequency = 2f, float persistence = 0.25f, float midpoint = 0f, float range = 2f)
    {
      // Eg. SEED I = 80395, width = height = 200, octaves = 4, frequency = 2, persistence = 0.25

      var simplexNoise = new SimplexNoise(seed);
      var map = Tools.Populate(new float[width, height], midpoint);

      // Loop per octave
      var currentFrequency = frequency;
      // The amplitude starts at half the range, so a range of 2 gives 1.
      var amplitude = range / 2f;
      for (var i = 0; i < octaves; i++)
      {
        // The seed is reset on every octave, so every octave samples the same field and only the
        // frequency differs.
        SimplexNoiseLayer.NoiseLayer.Seed = seed;

        var noiseData = SimplexNoiseLayer.NoiseLayer.Calc2D(width, height, currentFrequency / 10000);

        // The loops follow noiseData's own dimensions, so map[ii, jj] requires Calc2D's grid to be
        // no larger than width by height.
        for (var jj = 0; jj < noiseData.GetLength(1); jj++)
          for (var ii = 0; ii < noiseData.GetLength(0); ii++)
            map[ii, jj]  += noiseData[ii, jj] * amplitude; // Noisemap

        // With the defaults, the octaves use frequency 2, 4, 8, 16 and amplitude 1, 0.25, 0.0625,
        // 0.015625.
        currentFrequency *= 2;
        amplitude *= persistence;
      }

      return map;
    }
  }
}
