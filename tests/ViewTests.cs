/*
 * Covers the view controls. Comma and period change the sight distance, zero shows everything, and
 * minus and equals zoom. One toggles the fps caption and escape ends the loop. Other tests check
 * which tile corners count as seen, with rock blocking sight, and whether seen corners are kept
 * when the distance drops. They also cover a window resize sent as a pushed SDL event, the
 * rotation helper on a non-square surface, and the camera easing toward the player.
 */
using System;
using System.Drawing;
using System.Linq;
using SdlDotNet.Core;
using SdlDotNet.Input;
using Tao.Sdl;
using Xunit;

namespace RPG.Tests
{
    public class ViewTests
    {
        /// <summary>
        /// True when any entry of tileCornersSeen holds this corner point.
        /// </summary>
        private static bool Seen(int cornerX, int cornerY) => Program.tileCornersSeen.Cast<System.Collections.Generic.List<Point>>().Any(corners => corners.Contains(new Point(cornerX, cornerY)));

        [Fact]
        public void SightKeysChangeTheDistanceKeepOrForgetSeenTilesAndSeeEverything()
        {
            Game.Start("@    #   ");
            Game.Press(Key.Comma, Key.Comma, Key.Period);
            Assert.Equal(9, Program.playerSightDistance);
            // Setting the distance to the ends of its range shows comma does not go below 0 and
            // period does not go above 50.
            Program.playerSightDistance = 0;
            Game.Press(Key.Comma);
            Assert.Equal(0, Program.playerSightDistance);
            Program.playerSightDistance = 50;
            Game.Press(Key.Period);
            Assert.Equal(50, Program.playerSightDistance);

            // Rock at (5, 0) hides the tiles behind it, until everything is seen.
            Game.Frame();
            // (3, 0) lies before the rock at (5, 0) and is drawn, while (7, 0) lies behind it and
            // stays black.
            Assert.NotEqual(Color.Black.ToArgb(), Game.OnScreen(3, 0).ToArgb());
            Assert.Equal(Color.Black.ToArgb(), Game.OnScreen(7, 0).ToArgb());
            Game.Press(Key.Zero);
            Game.Frame();
            Assert.NotEqual(Color.Black.ToArgb(), Game.OnScreen(7, 0).ToArgb());

            Game.Press(Key.Zero, Key.Eight, Key.Nine);
            Assert.False(Program.clearTilesSeen);
            Game.Frame();
            Assert.Equal(Color.Black.ToArgb(), Game.OnScreen(3, 0).ToArgb());
        }

        [Fact]
        public void UpdateSeenTilesMarksCornersInViewAndNotBehindRockAndCanKeepThem()
        {
            Game.Start("######",
                       "#@ # #",
                       "######");
            // The first three corners lie in the player's view, while (8, 2) lies beyond the rock
            // at (3, 1) and is not seen.
            Assert.True(Seen(4, 2) && Seen(5, 3) && Seen(6, 2));
            Assert.False(Seen(8, 2));

            Game.Start("@       ");
            Assert.True(Seen(10, 0));
            // With sight cut to 1, the next press recomputes the view and the far corner (10, 0)
            // is no longer marked.
            Program.playerSightDistance = 1;
            Game.Press(Key.UpArrow);
            Assert.False(Seen(10, 0));

            Program.playerSightDistance = 10;
            // Eight, pressed at distance 10, keeps the corners seen so far even after the distance
            // drops back to 1.
            Game.Press(Key.UpArrow, Key.Eight);
            Program.playerSightDistance = 1;
            Game.Press(Key.UpArrow);
            Assert.True(Seen(10, 0));
        }

        [Fact]
        public void ZoomKeysHalveAndDoubleBetweenOneAndSixteenAndAResizeKeepsTheZoom()
        {
            Game.Start(" @ ");
            Game.Press(Key.Minus);
            Assert.Equal(1, Program.Zoom);
            // At zoom 1 tile sprites are 16 pixels wide, and at zoom 16 the character sprite is
            // 256, so sprite width is 16 times the zoom.
            Assert.Equal(16, Program.world.tilemap.tilesets[0].surfaces[0][0].Width);
            Game.Frame();
            // The player is drawn at the screen's centre, (640, 360).
            Assert.Equal(Game.PlayerColor.ToArgb(), Program.Screen.GetPixel(new Point(640, 360)).ToArgb());
            Game.Press(Key.Minus);
            Assert.Equal(1, Program.Zoom);
            // Five doublings from 1 give 2, 4, 8, 16 and then 16 again, because the zoom stops at
            // 16.
            Game.Press(Key.Equals, Key.Equals, Key.Equals, Key.Equals, Key.Equals);
            Assert.Equal(16, Program.Zoom);
            Assert.Equal(256, Program.world.surfaces["Sprites/character.png"][0].Width);
            // Two halvings take the zoom from 16 to 4, the value the resize must keep.
            Game.Press(Key.Minus, Key.Minus);

            Sdl.SDL_Event resize = new Sdl.SDL_Event();
            resize.type = resize.resize.type = Sdl.SDL_VIDEORESIZE;
            resize.resize.w = 800;
            resize.resize.h = 600;
            Sdl.SDL_PushEvent(out resize);
            // The quit pushed after the resize makes Events.Run handle both events and then
            // return.
            Game.Push(Sdl.SDL_QUIT);
            Events.Run();
            Assert.Equal(new[] { 800, 600 }, new[] { Program.Screen.Width, Program.Screen.Height });
            Assert.Equal(4, Program.Zoom);
        }

        [Fact]
        public void RotateSurfaceTurnsASpriteThatIsNotSquare()
        {
            SdlDotNet.Graphics.Surface wide = new SdlDotNet.Graphics.Surface(2, 1);
            // The array's first index is x, so column 0 is red and column 1 is blue.
            wide.SetPixels(new Point(), new[,] { { Color.Red }, { Color.Blue } });
            SdlDotNet.Graphics.Surface turned = Tools.RotateSurface(wide);
            Assert.Equal(new[] { 1, 2 }, new[] { turned.Width, turned.Height });
            // After the turn, red is at the top (0, 0) and blue below it at (0, 1).
            Assert.Equal(new[] { Color.Red.ToArgb(), Color.Blue.ToArgb() }, new[] { turned.GetPixel(new Point(0, 0)).ToArgb(), turned.GetPixel(new Point(0, 1)).ToArgb() });
        }

        [Fact]
        public void OneShowsTheFpsInTheCaptionAndEscapeQuits()
        {
            Game.Start(" @ ");
            Game.Press(Key.One);
            Game.Frame();
            Assert.StartsWith("Fps: ", Game.Caption);
            Game.Press(Key.One);
            Game.Frame();
            Assert.Equal("RPG", Game.Caption);

            // Escape alone ends the game's loop.
            Sdl.SDL_Event escape = new Sdl.SDL_Event();
            escape.type = escape.key.type = Sdl.SDL_KEYDOWN;
            escape.key.keysym.sym = (int)Key.Escape;
            Sdl.SDL_PushEvent(out escape);
            // Running the loop on a task with a ten-second wait turns a loop that never ends into
            // a failed assertion instead of a hung test.
            Assert.True(System.Threading.Tasks.Task.Run(() => Events.Run()).Wait(10000));
        }

        [Fact]
        public void TheCameraFollowsThePlayerSmoothly()
        {
            Game.Start("         ",
                       "         ",
                       "    @    ");
            // The camera starts at the origin. One frame moves it only part of the way, and after
            // 600 frames it settles on the player's tile (4, 2).
            Program.camera.position = new Vector(0, 0, 0);
            Game.Frames(1);
            Assert.InRange(Program.camera.position.X, 0.001f, 1f);
            Game.Frames(600);
            Assert.InRange(Program.camera.position.X, 3.9f, 4.1f);
            Assert.InRange(Program.camera.position.Y, 1.9f, 2.1f);
        }
    }
}
