using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using SdlDotNet.Core;
using SdlDotNet.Input;
using Tao.Sdl;
using Xunit;

// The game is one set of statics and one SDL window, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RPG.Tests
{
    /// <summary>
    /// Starts the game once through Program.Main, headless, keeping what its first frame showed; then
    /// builds each test's game the way Main does, on a map the test gives, and hands it keys and
    /// frames through SDL's own event queue and Events.Run.
    /// </summary>
    public static class Game
    {
        public static readonly Color PlayerColor = Color.FromArgb(0xf2, 0xc5, 0x31);

        public static Color[,] FirstFrame;
        public static World FirstWorld;
        public static string FirstCaption;

        static Game()
        {
            Environment.SetEnvironmentVariable("SDL_VIDEODRIVER", "dummy");
            Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO);
            Push(Sdl.SDL_QUIT);
            Program.Main(new string[0]);
            FirstFrame = Program.Screen.GetColors(new Rectangle(0, 0, Program.Screen.Width, Program.Screen.Height));
            FirstWorld = Program.world;
            FirstCaption = Caption;
        }

        /// <summary>
        /// Rows of the map, read with Program.customMapShortcuts (' ' grass, '#' rock, '~' water);
        /// '@' is grass with the player on it.
        /// </summary>
        public static void Start(params string[] rows)
        {
            // Only Program's own handlers stay; the last test's player no longer takes keys.
            FieldInfo keyboardDown = typeof(Events).GetField("KeyboardDown", BindingFlags.NonPublic | BindingFlags.Static);
            keyboardDown.SetValue(null, Delegate.Combine(((Delegate)keyboardDown.GetValue(null)).GetInvocationList().Where(handler => handler.Target == null).ToArray()));

            Program.width = 1280;
            Program.height = 720;
            Program.bestZoom = 2;
            Program.screenSize = (float)(Math.Min(Program.width, Program.height) / Program.pixelsPerUnit) / Program.bestZoom;
            Program.Screen = SdlDotNet.Graphics.Video.SetVideoMode(Program.width, Program.height, 32, true, false, false, true);
            Program.quit = false;
            Program.betweenTickDelay = 0;
            Program.delay = 0;
            Program.allSeeing = false;
            Program.clearTilesSeen = true;
            Program.playerSightDistance = 10;
            Program.showInfo["fps"] = false;

            int[,] data = new int[rows[0].Length, rows.Length];
            for (int y = 0; y < rows.Length; y++)
            {
                for (int x = 0; x < rows[0].Length; x++)
                {
                    data[x, y] = rows[y][x] == '@' ? 0 : Program.customMapShortcuts[rows[y][x]];
                }
            }
            Program.tilemapSize = Math.Max(rows[0].Length, rows.Length);
            Program.world = new World(new Tilemap(Program.world.tilemap.tilesets, data), new String[] { "Sprites/enemy.png", "Sprites/object.png" }, "Items/$.png");
            Program.world.UpdateTilesetSurfaces();

            int playerY = Array.FindIndex(rows, row => row.Contains('@'));
            Program.player = new Player("Sprites/character.png", rows[playerY].IndexOf('@'), playerY);
            Program.player.Speed = 2;

            int chunks = (int)Math.Ceiling((decimal)Program.tilemapSize / (decimal)Program.chunkSize);
            Program.tileCornersSeen = new List<Point>[chunks, chunks];
            for (int y = 0; y < chunks; y++)
                for (int x = 0; x < chunks; x++)
                    Program.tileCornersSeen[x, y] = new List<Point>();
            Program.player.UpdateSeenTiles();

            Program.enemies = new List<Enemy>();
            Program.camera = new Camera(new Vector(0, 0, 0), Program.smoothTime, 1f / Program.pixelsPerUnit);
        }

        /// <summary>
        /// One frame with the camera already on the player, so that tile (x, y) is drawn from
        /// <see cref="OnScreen"/>(x, y).
        /// </summary>
        public static void Frame()
        {
            Program.camera.position = new Vector(Program.player.x, Program.player.y, 0);
            Program.delay = 0;
            Frames(1);
        }

        public static Color OnScreen(int x, int y, int offsetX = 16, int offsetY = 16)
        {
            return Program.Screen.GetPixel(new Point((x - Program.player.x) * 32 + 624 + offsetX, (y - Program.player.y) * 32 + 344 + offsetY));
        }

        public static Enemy AddEnemy(int health, int damage, int speed, int x, int y)
        {
            return new Enemy("stuff", "Sprites/enemy.png", health, damage, speed, x, y);
        }

        /// <summary>
        /// Presses the keys one after another, as the window would hand them to Events.Run.
        /// </summary>
        public static void Press(params Key[] keys)
        {
            foreach (Key key in keys)
            {
                PressWith(ModifierKeys.None, key);
            }
        }

        public static void PressWith(ModifierKeys mod, Key key)
        {
            Sdl.SDL_Event down = new Sdl.SDL_Event();
            down.type = down.key.type = Sdl.SDL_KEYDOWN;
            down.key.keysym.sym = (int)key;
            down.key.keysym.mod = (int)mod;
            Sdl.SDL_PushEvent(out down);
            Push(Sdl.SDL_QUIT);
            Events.Run();
        }

        /// <summary>
        /// Lets Events.Run raise this many frames, then closes the window.
        /// </summary>
        public static void Frames(int count)
        {
            int frames = 0;
            EventHandler<TickEventArgs> counter = (sender, args) => { if (++frames == count) Push(Sdl.SDL_QUIT); };
            Events.Tick += counter;
            Events.Run();
            Events.Tick -= counter;
        }

        /// <summary>
        /// The world's turns up to the player's, as Player.Input runs them before the player acts.
        /// </summary>
        public static void WorldTurns()
        {
            while (!Program.world.waitingForPlayer)
            {
                Program.world.Tick();
            }
        }

        public static void Push(byte type)
        {
            Sdl.SDL_Event sdlEvent = new Sdl.SDL_Event();
            sdlEvent.type = type;
            Sdl.SDL_PushEvent(out sdlEvent);
        }

        [DllImport("libSDL-1.2.so.0")]
        private static extern void SDL_WM_GetCaption(out IntPtr title, out IntPtr icon);

        public static string Caption
        {
            get
            {
                SDL_WM_GetCaption(out IntPtr title, out IntPtr icon);
                return Marshal.PtrToStringAnsi(title);
            }
        }
    }
}
