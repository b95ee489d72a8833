/*
 * Checks how a rock tile picks its texture and rotation from which of its four neighbours are
 * rock. It also checks how ChangeTile moves a tile to the next tileset and re-tiles the rocks
 * around it. The Tile helper reads a tile as its surface index and rotation joined by a slash.
 */
using Xunit;

namespace RPG.Tests
{
    public class TilingTests
    {
        private static string Tile(int x, int y)
        {
            Tilemap.Tile tile = Program.world.tilemap.GetTile(x, y);
            return tile.surfaceIndex + "/" + tile.surfaceRotation;
        }

        [Fact]
        public void EachRockTakesTheRulesTextureAndRotationForItsNeighbours()
        {
            Game.Start("#   #   @ ",
                       "   ###    ",
                       "    #     ",
                       "          ",
                       " ###   #  ",
                       "       #  ",
                       " #    ##  ",
                       "###       ");
            // None; one below, right, left, above; all four.
            Assert.Equal(new[] { "0/0", "1/90", "1/0", "1/180", "1/270", "5/0" }, new[] { Tile(0, 0), Tile(4, 0), Tile(3, 1), Tile(5, 1), Tile(4, 2), Tile(4, 1) });
            // Two opposite, across and along; two adjacent; three.
            Assert.Equal(new[] { "2/0", "2/90", "3/180", "4/270" }, new[] { Tile(2, 4), Tile(7, 5), Tile(7, 6), Tile(1, 7) });
        }

        [Fact]
        public void ChangeTileTurnsItIntoTheNextTilesetAndReTilesItsNeighbours()
        {
            Game.Start("#  ",
                       "   ",
                       "  @");
            // Grass at (1, 0) becomes rock, tileset 1. (0, 0) and (1, 0) then each have one rock
            // neighbour: to the right of (0, 0), giving 1/0, and to the left of (1, 0), giving
            // 1/180.
            Program.world.ChangeTile(1, 0);
            Assert.Equal(1, Program.world.tilemap.GetTile(1, 0).tilesetIndex);
            Assert.Equal(new[] { "1/0", "1/180" }, new[] { Tile(0, 0), Tile(1, 0) });
            // A second change takes (1, 0) on to tileset 2, which no longer counts as rock for (0,
            // 0), so (0, 0) falls back to surface 0.
            Program.world.ChangeTile(1, 0);
            Assert.Equal(new[] { 2, 0 }, new[] { Program.world.tilemap.GetTile(1, 0).tilesetIndex, Program.world.tilemap.GetTile(0, 0).surfaceIndex });
        }
    }
}
