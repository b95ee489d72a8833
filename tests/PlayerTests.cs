/*
 * Drives the player through simulated key presses on small maps written as rows of text, where '#'
 * is rock, '~' water and '@' the player's start tile. Each test starts a fresh game with
 * Game.Start and adds enemies or objects. It then presses keys and checks positions, health,
 * inventory slots, tiles or screen pixels. Game.WorldTurns is called between player actions so the
 * world's turns run before the next press.
 */
using System.Drawing;
using System.Linq;
using SdlDotNet.Input;
using Xunit;

namespace RPG.Tests
{
    public class PlayerTests
    {
        /// <summary>
        /// The expression body reads the player's inventory tag on every access, so each check sees
        /// the slots as the latest press left them; slots are indexed 0 to 4 and an empty slot
        /// reads as null.
        /// </summary>
        private static Holdable[] Inventory => Program.player.GetTagValue<Holdable[]>(Tags.Inventory);

        [Fact]
        public void MovesOneTileWhereTheWorldIsTraversableAndTheWorldTakesItsTurnsAfter()
        {
            Game.Start("#######",
                       "#     #",
                       "# @~# #",
                       "#     #",
                       "#######");
            // The last two arguments are the enemy's start tile, here (5, 3), two tiles right of
            // where it is checked below.
            Enemy enemy = Game.AddEnemy(5, 1, 2, 5, 3);
            // Placed at (3, 1), right above the water tile the player steps onto, so the later
            // press of W is refused.
            new Object("Sprites/object.png", 3, 1);

            // D steps right from the start at (2, 2) onto the water at (3, 2).
            Game.Press(Key.D);
            Assert.Equal(new Point(3, 2), new Point(Program.player.x, Program.player.y));
            // Water slows: its movement penalty halves the player's speed, so the enemy, as fast
            // as the player was, steps twice before the player's next turn.
            Assert.Equal(1f, Program.player.Speed);
            Game.WorldTurns();
            // Two tiles left of its start at (5, 3), one tile for each of its two steps.
            Assert.Equal(new Point(3, 3), new Point(enemy.x, enemy.y));
            enemy.Destroy();

            // Rock to the right, the object above.
            Game.Press(Key.D, Key.W);
            Assert.Equal(new Point(3, 2), new Point(Program.player.x, Program.player.y));
            // S and A reach open tiles, down to (3, 3) and then left to (2, 3).
            Game.Press(Key.S, Key.A);
            Assert.Equal(new Point(2, 3), new Point(Program.player.x, Program.player.y));
        }

        [Fact]
        public void ArrowKeysTurnThePlayerWithoutUsingATurn()
        {
            Game.Start("      ",
                       "  @   ",
                       "      ",
                       "     #");
            Enemy enemy = Game.AddEnemy(5, 1, 2, 5, 0);
            Game.WorldTurns();

            // Each arrow sets a fixed rotation in degrees: up 0, left 90, down 180, right 270.
            Game.Press(Key.LeftArrow);
            Assert.Equal(90, Program.player.rotation);
            Game.Press(Key.DownArrow);
            Assert.Equal(180, Program.player.rotation);
            Game.Press(Key.RightArrow);
            Assert.Equal(270, Program.player.rotation);
            Game.Press(Key.UpArrow);
            Assert.Equal(0, Program.player.rotation);
            // The world is still waiting and the enemy has not left (5, 0), so none of the four
            // turns used up the player's turn.
            Assert.True(Program.world.waitingForPlayer);
            Assert.Equal(new Point(5, 0), new Point(enemy.x, enemy.y));

            // The sprite drawn is the one for the facing: its band on the faced side differs from
            // what another facing draws there.
            Game.Press(Key.RightArrow);
            Game.Frame();
            // Samples pixel (29, 16) inside the player's tile (2, 1); the expected colour comes
            // from frame 3 of the character sprite, which is 270 / 90 for the right facing.
            Color right = Game.OnScreen(2, 1, 29, 16);
            Assert.Equal(Program.world.surfaces["Sprites/character.png"][3].GetPixel(new Point(29, 16)).ToArgb(), right.ToArgb());
            Game.Press(Key.UpArrow);
            Game.Frame();
            Assert.NotEqual(right.ToArgb(), Game.OnScreen(2, 1, 29, 16).ToArgb());
        }

        [Fact]
        public void ReturnHitsTheFacedEnemyWithTheSelectedItemsDamageOrTheBaseDamage()
        {
            Game.Start("     ",
                       "     ",
                       "  @  ",
                       "     ");
            // The enemy stands at (2, 1), directly above the player at (2, 2), and the player
            // faces it without turning first.
            Enemy enemy = Game.AddEnemy(5, 0, 2, 2, 1);
            Game.Frame();
            // A pixel just above the enemy's tile is dark red before any hit and dark gray after
            // one, so the hit changes what is drawn there.
            Assert.Equal(Color.DarkRed.ToArgb(), Game.OnScreen(2, 1, 22, -6).ToArgb());

            // The sword's damage is 2.
            Game.Press(Key.Return);
            // The sword's 2 takes the enemy from 5 health to 3.
            Assert.Equal(3, enemy.GetTagValue<int?>(Tags.Health));
            Game.Frame();
            Assert.Equal(Color.DarkGray.ToArgb(), Game.OnScreen(2, 1, 22, -6).ToArgb());

            // The empty fourth slot hits with the player's BaseDamage of 1.
            Game.WorldTurns();
            // From slot 0, two left brackets go to 4 and then 3, the empty fourth slot; 3 minus
            // the base damage of 1 leaves 2.
            Game.Press(Key.LeftBracket, Key.LeftBracket, Key.Return);
            Assert.Equal(2, enemy.GetTagValue<int?>(Tags.Health));

            Game.WorldTurns();
            // Two right brackets go from 3 to 4 and then wrap to 0, the sword. Its 2 damage takes
            // health from 2 to 0, and the enemy is then gone from all three lists.
            Game.Press(Key.RightBracket, Key.RightBracket, Key.Return);
            Assert.DoesNotContain(enemy, Program.enemies);
            Assert.DoesNotContain(enemy, Program.world.Entities);
            Assert.DoesNotContain(enemy, Program.world.Objects);
        }

        [Fact]
        public void BracketsMoveTheSelectedSlotAroundTheBarWithARedBorder()
        {
            Game.Start("    ",
                       " @  ");
            Game.Press(Key.RightBracket);
            Assert.Equal(1, Program.player.selectedSlot);
            // From slot 1, the first press goes to 0 and the second wraps round to 4, the last of
            // five slots.
            Game.Press(Key.LeftBracket, Key.LeftBracket);
            Assert.Equal(4, Program.player.selectedSlot);
            // One right bracket wraps slot 4 back to slot 0, where the sword is.
            Game.Press(Key.RightBracket);

            Game.Frame();
            // The red border shows around the sword in the first slot, which is drawn in the bar.
            Assert.Equal(Color.Red.ToArgb(), Program.Screen.GetPixel(new Point(320, 592)).ToArgb());
            // Slots are 128 pixels square, so the sword sprite's pixel (64, 64) is drawn 64 pixels
            // in from the slot's corner.
            Assert.Equal(Program.world.itemSprites[ItemTypeName.sword][0].GetPixel(new Point(64, 64)).ToArgb(), Program.Screen.GetPixel(new Point(320 + 64, 592 + 64)).ToArgb());
        }

        [Fact]
        public void SpacePicksUpAndPutsBackTheFacedObjectAndTheRockChangesTheFacedTile()
        {
            Game.Start("     ",
                       "     ",
                       "  @  ",
                       "     ");
            // The box sits above the player at (2, 1), is holdable, and is turned 90 degrees.
            Object box = new Object("Sprites/object.png", 2, 1) { tags = { new Tag(Tags.Holdable) }, rotation = 90 };

            // Two left brackets select the empty slot 3, and Space picks the faced box up into it.
            Game.Press(Key.LeftBracket, Key.LeftBracket, Key.Space);
            Assert.Same(box, ((HeldObject)Inventory[3]).obj);
            Assert.DoesNotContain(box, Program.world.Objects);
            // While holding, the player's surface changes to a holding sprite; it changes back to
            // the plain character sprite once the box is put down.
            Assert.Equal("Sprites/character/holding_above(low).png", Program.player.surface);
            Game.Frame();
            // Slot 3 starts at 320 + 3 * 128 pixels; its centre shows frame 1 of the box's sprite,
            // matching the box's 90 degree rotation (90 / 90 = 1).
            Assert.Equal(Program.world.surfaceSprites["Sprites/object.png"][1].GetPixel(new Point(64, 64)).ToArgb(), Program.Screen.GetPixel(new Point(320 + 3 * 128 + 64, 592 + 64)).ToArgb());

            // Facing no side, the object stays held.
            Game.WorldTurns();
            // At 45 degrees the player faces none of the four sides, so Space finds no tile to put
            // the box on.
            Program.player.rotation = 45;
            Game.Press(Key.Space);
            Assert.Same(box, ((HeldObject)Inventory[3]).obj);

            Game.WorldTurns();
            // Left arrow faces (1, 2), and Space sets the box down there and empties slot 3.
            Game.Press(Key.LeftArrow, Key.Space);
            Assert.Null(Inventory[3]);
            Assert.Contains(box, Program.world.Objects);
            Assert.Equal(new Point(1, 2), new Point(box.x, box.y));
            Assert.Equal("Sprites/character.png", Program.player.surface);

            // The rock in the third slot turns the grass below into rock, and the rock to its
            // right is re-tiled to meet it.
            Program.world.ChangeTile(3, 3);
            Assert.Equal(0, Program.world.tilemap.GetTile(3, 3).surfaceIndex);
            Game.WorldTurns();
            // One left bracket moves from slot 3 to slot 2, the rock, and down arrow faces (2, 3).
            Game.Press(Key.LeftBracket, Key.DownArrow, Key.Space);
            Assert.Equal(1, Program.world.tilemap.GetTile(2, 3).tilesetIndex);
            // Now that (2, 3) is rock, (3, 3) has one rock neighbour, and its surface index goes
            // from 0 to 1.
            Assert.Equal(1, Program.world.tilemap.GetTile(3, 3).surfaceIndex);
        }

        [Fact]
        public void BackspaceCreatesAHoldableObjectAtFiveFive()
        {
            Game.Start("       ",
                       " @     ",
                       "       ",
                       "       ",
                       "       ",
                       "       ");
            Game.Press(Key.Backspace);
            // Comparing GetType to Object leaves out subclasses, and Single also proves exactly
            // one plain object exists, wherever the player stands.
            Object created = Program.world.Objects.Single(obj => obj.GetType() == typeof(Object));
            Assert.Equal(new Point(5, 5), new Point(created.x, created.y));
            Assert.True(created.GetBoolTag(Tags.Holdable));
        }

        [Fact]
        public void RightControlLetsThePlayerActWithoutTheWorldTakingItsTurns()
        {
            Game.Start("       ",
                       " @     ",
                       "       ");
            Enemy enemy = Game.AddEnemy(5, 1, 2, 6, 2);
            // With right control held, the two D presses move the player from (1, 1) to (3, 1).
            // Even after WorldTurns, the enemy stays at its start (6, 2).
            Game.PressWith(ModifierKeys.RightControl, Key.D);
            Game.PressWith(ModifierKeys.RightControl, Key.D);
            Game.WorldTurns();
            Assert.Equal(new Point(3, 1), new Point(Program.player.x, Program.player.y));
            Assert.Equal(new Point(6, 2), new Point(enemy.x, enemy.y));
        }
    }
}
