/*
 * Checks the game as it first starts: a 1280 by 720 frame captioned RPG and a 64 by 64 world. The
 * world holds the player at (9, 9), three enemies and one holdable object at (5, 5). A tilemap
 * rebuilt from the world's chunks must hand back the same tiles. Three pixels of the first frame
 * are then sampled.
 */
using System.Drawing;
using System.Linq;
using Xunit;

namespace RPG.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainOpensTheWindowAndDrawsTheWorldAroundThePlayer()
        {
            Color[,] frame = Game.FirstFrame;
            World world = Game.FirstWorld;
            Assert.Equal(new[] { 1280, 720 }, new[] { frame.GetLength(0), frame.GetLength(1) });
            Assert.Equal("RPG", Game.FirstCaption);
            Assert.Equal(new[] { 64, 64 }, new[] { world.tilemap.width, world.tilemap.height });
            Tilemap fromChunks = new Tilemap(world.tilemap.tilesets, world.tilemap.tiles);
            // 64 tiles split into 4 chunks a side is 16 tiles a chunk.
            Assert.Equal(new[] { 64, 64, 4, 4 }, new[] { fromChunks.width, fromChunks.height, fromChunks.chunksWidth, fromChunks.chunksHeight });
            // Same, not equal: the rebuilt map returns the very tile object the world holds.
            Assert.Same(world.tilemap.GetTile(40, 50), fromChunks.GetTile(40, 50));

            Entity player = world.Entities.Single(entity => entity is Player);
            Assert.Equal(new Point(9, 9), new Point(player.x, player.y));
            // Sorting by Y and then X makes the check independent of the order in which the world
            // keeps its entities.
            Assert.Equal(new[] { new Point(0, 0), new Point(5, 0), new Point(0, 5) }, world.Entities.OfType<Enemy>().Select(enemy => new Point(enemy.x, enemy.y)).OrderBy(p => p.Y).ThenBy(p => p.X));
            Object holdable = world.Objects.Single(obj => obj.GetType() == typeof(Object));
            Assert.True(holdable.x == 5 && holdable.y == 5 && holdable.GetBoolTag(Tags.Holdable));

            // The first frame is drawn from the map's corner, 32 pixels a tile.
            Assert.Equal(Game.PlayerColor.ToArgb(), frame[9 * 32 + 16, 9 * 32 + 16].ToArgb());
            // The empty fourth slot of the inventory bar has a grey border.
            Assert.Equal(Color.Gray.ToArgb(), frame[640 - 128 / 2 * 5 + 3 * 128, 720 - 128].ToArgb());
            // A tile out of sight, at (30, 20), stays black.
            Assert.Equal(Color.Black.ToArgb(), frame[30 * 32 + 16, 20 * 32 + 16].ToArgb());
        }
    }
}
