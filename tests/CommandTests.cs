/*
 * Tests the typed-command console. Each test builds a small map with Game.Start and queues lines
 * through a helper that captures what the frame prints. It then checks the world changes a command
 * makes and the error text for lines that fail to parse or name no command. Error positions count
 * characters within the typed line.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace RPG.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// Types the lines into the game's console queue and lets a frame run them.
        /// </summary>
        private static string Type(params string[] lines)
        {
            // Console.Out is restored in finally, so a throw inside the frame does not leave later
            // tests printing into this writer.
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                foreach (string line in lines)
                {
                    Program.typedLines.Enqueue(line);
                }
                // The queued lines run during a frame, so this one frame handles all of them in
                // order.
                Game.Frame();
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        [Fact]
        public void TypedCommandsCreateEnemiesAndSetItemsAndReportWhatDoesNotParse()
        {
            Game.Start("@     ",
                       "      ");
            Assert.Equal("", Type("/create enemy 3 1 1 4", "", "/set item 3 helmet"));
            Enemy enemy = Program.enemies.Single();
            Assert.True(enemy.x == 4 && enemy.y == 0 && enemy.GetTagValue<int?>(Tags.Health) == 3 && enemy.GetTagValue<int?>(Tags.BaseDamage) == 1);
            Assert.Equal(ItemTypeName.helmet, ((Item)Program.player.GetTagValue<Holdable[]>(Tags.Inventory)[3]).type);

            string report = Type("/set item 1 spoon", "/fly");
            // Position 12 is where "spoon" starts in "/set item 1 spoon", and the five carets sit
            // under its five letters. Slot 1 keeps its shield after the failure.
            Assert.Contains("            ^^^^^" + Environment.NewLine + "command parameter at pos: 12 could not be parsed", report);
            Assert.Contains("no such command: /fly", report);
            Assert.Equal(ItemTypeName.shield, ((Item)Program.player.GetTagValue<Holdable[]>(Tags.Inventory)[1]).type);
        }

        [Fact]
        public void AMissingParameterIsReportedAndAFailingCommandReturnsFalse()
        {
            Game.Start("@     ");
            // Position 17 is the end of the 17-character line, where the next parameter was
            // expected, and no enemy is made.
            Assert.Contains("command parameter missing at pos: 17", Type("/create enemy 3 1"));
            Assert.Empty(Program.enemies);

            // The command claims the line through isThisCommand even though running it returns
            // false.
            Assert.False(Program.commands[1].RunCommand("/set item 9 sword", out bool isThisCommand));
            Assert.True(isThisCommand);
        }
    }
}
