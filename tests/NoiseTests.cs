/*
 * Checks three noise-map generators: two Perlin settings that differ only in one flag, and one
 * Simplex setting. Each must return a 24 by 16 map whose values repeat for the same seed, change
 * for the next seed and are not all equal.
 */
using System;
using System.Linq;
using Xunit;

namespace RPG.Tests
{
    public class NoiseTests
    {
        [Fact]
        public void NoiseMapsHaveTheAskedSizeAndFollowTheSeed()
        {
            Func<int, float[,]>[] generators =
            {
                seed => PerlinNoise.GenerateNoiseMap(24, 16, 5, false, seed, 24 / 30f, 0.25f, 0.5f, 1f),
                seed => PerlinNoise.GenerateNoiseMap(24, 16, 5, true, seed, 24 / 30f, 0.25f, 0.5f, 1f),
                seed => SimplexNoise.GenerateNoiseMap(24, 16, 4, true, seed, 200f),
            };
            foreach (Func<int, float[,]> generate in generators)
            {
                float[,] map = generate(80395);
                Assert.Equal(new[] { 24, 16 }, new[] { map.GetLength(0), map.GetLength(1) });
                // Cast flattens the two-dimensional array in row-major order, so these checks
                // compare every cell one by one.
                Assert.Equal(map.Cast<float>(), generate(80395).Cast<float>());
                Assert.NotEqual(map.Cast<float>(), generate(80396).Cast<float>());
                Assert.True(map.Cast<float>().Distinct().Count() > 1);
            }
        }
    }
}
