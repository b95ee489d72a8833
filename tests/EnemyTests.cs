/*
 * Tests enemy movement and combat on small maps built by Game.Start, with enemies added as
 * (health, damage, speed, x, y). Turns are driven either directly, by WorldTurns after a key
 * press, or through whole frames. Pathfinding is checked for detours around rock and objects, a
 * reach of 20 tiles and the extra cost of water.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using SdlDotNet.Input;
using Xunit;

namespace RPG.Tests
{
    public class EnemyTests
    {
        private static Point At(Entity entity) => new Point(entity.x, entity.y);

        [Fact]
        public void EnemiesWalkToThePlayerAndHitUntilTheGameEnds()
        {
            Game.Start("@      ",
                       "       ",
                       "       ");
            Enemy walker = Game.AddEnemy(5, 1, 2, 6, 0);
            Enemy hitter = Game.AddEnemy(5, 2, 2, 0, 1);
            // This runs the world up to the player's first turn, so the Space press that follows
            // is the player's move.
            Game.WorldTurns();

            Game.Press(Key.Space);
            Game.WorldTurns();
            Assert.Equal(new Point(5, 0), At(walker));
            // Adjacent at (0, 1), the hitter deals its 2 damage in the round. The walker, still
            // far off, only steps from (6, 0) to (5, 0).
            Assert.Equal(3, Program.player.GetTagValue<int?>(Tags.Health));
            Game.Frame();
            // With the camera on the player, the offset (22, -6) picks a point six pixels above
            // the player's tile, which is drawn dark grey after the hit.
            Assert.Equal(Color.DarkGray.ToArgb(), Game.OnScreen(0, 0, 22, -6).ToArgb());

            Game.Press(Key.Space);
            Game.WorldTurns();
            // A second hit of 2 leaves 1 health, and the game goes on.
            Assert.Equal(1, Program.player.GetTagValue<int?>(Tags.Health));
            Assert.False(Program.quit);

            // The player dies in the round that a key press catches up with, and the game ends.
            Game.Press(Key.Space);
            // Run on a task with a ten-second wait, so a press that never returns from Events.Run
            // fails the test instead of hanging it.
            Assert.True(Task.Run(() => Game.Press(Key.Space)).Wait(10000));
            Assert.True(Program.quit);
            Assert.DoesNotContain(Program.player, Program.world.Entities);
        }

        [Fact]
        public void FindPathGoesAroundRockAndObjectsWithinTwentyTiles()
        {
            Game.Start("@    ",
                       "###  ",
                       "     ");
            Enemy enemy = Game.AddEnemy(5, 1, 2, 0, 2);
            List<Enemy.Node> path = enemy.FindPath(0, 2, 0, 0);
            // The rock row blocks x 0 to 2 at y 1, so the path swings through (3, 1). It lists
            // each step after the start and ends on the goal.
            Assert.Equal(new[] { "1,2", "2,2", "3,2", "3,1", "3,0", "2,0", "1,0", "0,0" }, path.Select(node => node.x + "," + node.y));

            new Object("Sprites/object.png", 3, 1);
            // With (3, 1) taken, the detour goes through x = 4 and takes ten steps.
            Assert.Equal(10, enemy.FindPath(0, 2, 0, 0).Count);
            new Object("Sprites/object.png", 4, 1);
            // Blocking (4, 1) as well closes the only gap in the five-tile-wide map, so no path is
            // found.
            Assert.Null(enemy.FindPath(0, 2, 0, 0));

            Game.Start("@                     ");
            Enemy far = Game.AddEnemy(5, 1, 2, 20, 0);
            Assert.Equal(20, far.FindPath(20, 0, 0, 0).Count);
            far.x = 21;
            // A goal 20 tiles away is reached in 20 steps, but from 21 tiles FindPath gives null.
            Assert.Null(far.FindPath(21, 0, 0, 0));
        }

        [Fact]
        public void FindPathCountsAStepOffWaterAsDearer()
        {
            foreach (string[] map in new[] { new[] { "   ", "~# ", "  @" }, new[] { " ~ ", " # ", "  @" } })
            {
                Game.Start(map);
                Enemy.Node first = Game.AddEnemy(5, 1, 2, 0, 0).FindPath(0, 0, 2, 2)[0];
                // Both routes around the rock take four steps, and the first step chosen is the
                // one whose route keeps off the water.
                Assert.Equal(map[1][0] == '~' ? "1,0" : "0,1", first.x + "," + first.y);
            }

            // The player's tile is found from the water at (2, 2) first, then more cheaply from (3, 1).
            Game.Start("    ",
                       "~   ",
                       " ~~@");
            // The shortest route takes five steps, so index 4 is the goal tile (3, 2).
            Enemy.Node last = Game.AddEnemy(5, 1, 2, 0, 0).FindPath(0, 0, 3, 2)[4];
            Assert.Equal("3,1", last.parent.x + "," + last.parent.y);
        }

        [Fact]
        public void WorldTickGivesFasterEnemiesMoreStepsStopsAtThePlayerAndSkipsDisabledEnemies()
        {
            Game.Start("@         ",
                       "          ",
                       "         #");
            Enemy fast = Game.AddEnemy(5, 1, 4, 9, 0);
            Enemy slow = Game.AddEnemy(5, 1, 2, 9, 1);
            Enemy stuck = Game.AddEnemy(5, 1, 2, 9, 2);
            Game.WorldTurns();

            Game.Press(Key.Space);
            Game.WorldTurns();
            // Twice as fast as the player, the fast enemy steps twice a round, and it comes before
            // the player in each: once before the player's first turn, twice more before the next.
            Assert.True(Program.world.waitingForPlayer);
            Assert.Equal(new[] { new Point(6, 0), new Point(8, 1), new Point(9, 2) }, new[] { At(fast), At(slow), At(stuck) });
            // Standing on rock at (9, 2), the third enemy ends the round where it began, and
            // disabled.
            Assert.False(stuck.enabled);
        }

        [Fact]
        public void FramesRunTheWorldsTurnsWhileItIsNotWaitingForThePlayer()
        {
            Game.Start("@         ");
            Enemy enemy = Game.AddEnemy(5, 1, 2, 9, 0);
            Game.WorldTurns();
            Game.Press(Key.Space);
            // Two hundred frames leave room for the world to run its turns. The enemy still takes
            // a single step, because the world stops again to wait for the player.
            Game.Frames(200);
            Assert.Equal(new Point(8, 0), At(enemy));
            Assert.True(Program.world.waitingForPlayer);
        }
    }
}
