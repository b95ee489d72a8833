/*
 * Sets up an SDL window and a random 64 by 64 tile world, then runs it as an event loop. Main
 * fills the static fields below (tiling rules, noise-generated terrain, world, player, enemies,
 * camera) and hands control to SdlDotNet's Events.Run. On each Tick, the loop runs console lines
 * queued by a background reader thread, measures frame time, moves the camera after the player,
 * steps the world on a timer unless it waits for the player, and redraws. Key presses and window
 * resizes change the zoom through SetScreenSize, which rebuilds the scaled surfaces.
 */
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using SdlDotNet.Input;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RPG
{
    /// <summary>
    /// Holds the game's state in static fields, so other classes such as Tilemap reach chunk size,
    /// zoom and seen corners through Program.
    /// </summary>
    public class Program
    {
        /// <summary>
        /// Restarted on each Tick; the time since the last restart becomes deltaTime in seconds.
        /// </summary>
        public static System.Diagnostics.Stopwatch watch;

        public static bool isRPG = false;

        public static int width = 1280;

        public static int height = 720;

        public static Vector pos = new Vector(0, 0, 0);

        /// <summary>
        /// Whole screen pixels per texture pixel, derived from the shorter window side and the
        /// number of units that should span it. At 1280 by 720 with screenSize 22.5 it is 720 /
        /// (22.5 * 16) = 2, so UnitSize is 32.
        /// </summary>
        public static int Zoom
        {
            get
            {
                return (int)Math.Round(Math.Min(Program.width, Program.height) / (screenSize * pixelsPerUnit));
            }
        }

        public static System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();

        public static List<Tilemap.Tileset.Rule> rules;

        /// <summary>
        /// Preferred zoom used to derive screenSize at start-up and on resize; SetScreenSize
        /// overwrites it with the zoom actually reached.
        /// </summary>
        public static float bestZoom = 2;

        public static float smoothTime = 0.1f;

        /// <summary>
        /// Seconds that must build up in delay before Tick runs another world step.
        /// </summary>
        public static float nonPlayerMovementTime = 0.05f;

        /// <summary>
        /// Noise thresholds for terrain: values at or above 1 - rockAmount become rock, and values
        /// at or below waterAmount become water.
        /// </summary>
        public static float rockAmount = 0.4f;
        public static float waterAmount = 0.3f;

        public static int tilemapSize = 64;

        /// <summary>
        /// Tiles per chunk side; with tilemapSize 64 the chunk grid is 4 by 4.
        /// </summary>
        public static int chunkSize = 16;
        /// <summary>
        /// One list per chunk of seen corner points, counted in half tiles (two per tile on each
        /// axis); DrawTiles draws only these unless allSeeing is set.
        /// </summary>
        public static List<Point>[,] tileCornersSeen;

        public static int MaxFPS = 1000;

        public static int sightIterations = 200;

        public static int GUIZoom = 8;

        public static Player player;
        public static List<Enemy> enemies;

        public static Camera camera;

        public static bool simplexNoise = false;

        /// <summary>
        /// Units that should span the shorter window side; Zoom is derived from it, so change it
        /// through SetScreenSize, which also rebuilds the scaled surfaces.
        /// </summary>
        public static float screenSize;

        public static string title = "RPG";

        public static Color missingTextureColor = Color.FromArgb(0, 255, 29, 206);

        public static int pixelsPerUnit = 16;

        public static int oldZoom;

        public static float deltaTime;

        /// <summary>
        /// When true, DrawTiles draws every visible tile instead of only seen corners; the 0 key
        /// toggles it.
        /// </summary>
        public static bool allSeeing = false;

        public static bool clearTilesSeen = true;

        /// <summary>
        /// The comma and period keys keep this between 0 and 50.
        /// </summary>
        public static int playerSightDistance = 10;

        public static Surface Screen;

        public static int UnitSize
        {
            get
            {
                return pixelsPerUnit * Zoom;
            }
        }

        public static int PixelUnitSize
        {
            get
            {
                return UnitSize;
            }
        }

        /// <summary>
        /// Maps map characters to tileset indices, matching the tileset order built in Main: 0
        /// grass, 1 rock, 2 water.
        /// </summary>
        public static Dictionary<char, int> customMapShortcuts = new Dictionary<char, int>() { { ' ', 0 },
                                                                                               { '#', 1 },
                                                                                               { '~', 2 } };

        /// <summary>
        /// Console commands, tried in order by RunCommand; each lists the argument types its
        /// delegate gets in parameters. "create enemy" passes four ints to the Enemy constructor,
        /// and "set item" puts a new Item of the given type into the player's inventory slot at the
        /// given index.
        /// </summary>
        public static Command[] commands = new Command[] { new Command("create enemy", new Type[] { typeof(int), typeof(int), typeof(int), typeof(int) }, delegate (object[] parameters)
                                                                                            {
                                                                                                new Enemy("newStuff", "Sprites/enemy.png", (int)parameters[0], (int)parameters[1], (int)parameters[2], (int)parameters[3]);
                                                                                            }),
                                                           new Command("set item", new Type[] {typeof(int), typeof(ItemTypeName)}, delegate (object[] parameters)
                                                                                            {
                                                                                                player.GetTagValue<Holdable[]>(Tags.Inventory)[(int)parameters[0]] = new Item((ItemTypeName)parameters[1]);
                                                                                            })};

        /// <summary>
        /// Debug switches; this file reads only "camera" and "fps", and the 1 key toggles "fps" to
        /// show the frame rate in the window caption.
        /// </summary>
        public static Dictionary<string, bool> showInfo = new Dictionary<string, bool>() { { "worldTick", false },
                                                                                           { "camera", false },
                                                                                           { "zoom", false },
                                                                                           { "enemy", false },
                                                                                           { "player", false },
                                                                                           { "fps", false } };

        public static World world;

        /// <summary>
        /// Lines typed into the console, run by Tick between frames.
        /// </summary>
        public static System.Collections.Concurrent.ConcurrentQueue<string> typedLines = new System.Collections.Concurrent.ConcurrentQueue<string>();


        public static void Main(string[] args)
        {
            isRPG = true;


            bool planetScale = false;

            // Opens a 32 bits per pixel window; VideoResize repeats the same call at the new size.
            Program.Screen = SdlDotNet.Graphics.Video.SetVideoMode(Program.width, Program.height, 32, true, false, false, true);
            SdlDotNet.Graphics.Video.WindowCaption = title;
            SdlDotNet.Graphics.Video.WindowIcon(new System.Drawing.Icon(Program.assembly.GetManifestResourceStream("RPG.icon.ico")));
            SdlDotNet.Core.Events.TargetFps = MaxFPS;
            SdlDotNet.Core.Events.Quit += new EventHandler<QuitEventArgs>(QuitApplication);
            SdlDotNet.Core.Events.VideoResize += new EventHandler<VideoResizeEventArgs>(VideoResize);
            SdlDotNet.Core.Events.Tick += new EventHandler<TickEventArgs>(Tick);
            SdlDotNet.Core.Events.KeyboardDown += new EventHandler<KeyboardEventArgs>(KeyboardDown);

            // The side is divided by pixelsPerUnit in integers before the cast. 720 / 16 = 45, and
            // dividing by bestZoom 2 gives 22.5 units; a 700 pixel side would give 43, not 43.75.
            Program.screenSize = (float)(Math.Min(Program.width, Program.height) / Program.pixelsPerUnit) / Program.bestZoom;

            ItemType.ReloadItemTypes();
            Tag.ReloadTagTypes();

            // Rules shared by all three tilesets, one per neighbour shape: none, one, two
            // opposite, two adjacent, three and four. Each names a texture index from 0 to 5,
            // matching the six textures each tileset loads.
            Program.rules = new List<Tilemap.Tileset.Rule>()
            {
                new Tilemap.Tileset.Rule(new bool[]{ false, false, false, false }, 0),

                new Tilemap.Tileset.Rule(new bool[]{ false, true , false, false }, 1),
                new Tilemap.Tileset.Rule(new bool[]{ false, true , false, true  }, 2),
                new Tilemap.Tileset.Rule(new bool[]{ false, true , true , false }, 3),

                new Tilemap.Tileset.Rule(new bool[]{ true , true , true , false }, 4),

                new Tilemap.Tileset.Rule(new bool[]{ true , true , true , true  }, 5),
            };

            // One seed drives the noise and also the range and midpoint below, so a seed
            // reproduces the whole map.
            int tilemapSeed = new Random().Next();

            Random tilemapRandom = new Random(tilemapSeed);
            // NextDouble lies in [0, 1), so the range falls between sin 0.5 and sin 1.5, about
            // 0.48 to 1.
            float tilemapRange = (float)Math.Sin(tilemapRandom.NextDouble() + 0.5), tilemapMidpoint = (float)Math.Sin(Math.Sin(Math.Sin(tilemapRandom.NextDouble())));

            var graph = PerlinNoise.GenerateNoiseMap(tilemapSize, tilemapSize, 5, simplexNoise, tilemapSeed, tilemapSize / 30f, 0.25f, tilemapMidpoint, tilemapRange, planetScale);
            int[,] data = new int[graph.GetLength(0), graph.GetLength(1)];

            for (int y = 0; y < graph.GetLength(1); y++)
            {
                for (int x = 0; x < graph.GetLength(0); x++)
                {
                    // With rockAmount 0.4 and waterAmount 0.3, a value of 0.65 gives rock (1), 0.2
                    // gives water (2) and 0.5 gives grass (0).
                    data[x, y] = graph[x, y] >= 1 - rockAmount ? 1 : (graph[x, y] <= waterAmount ? 2 : 0);
                }
            }

            // Tileset order must match the numbers in data. Grass (0) is see-through and walkable,
            // rock (1) is neither, and water (2) is both, with a movement penalty of 0.5.
            world = new World(new Tilemap(new Tilemap.Tileset[]
                                          {
                                                new Tilemap.Tileset(new Tilemap.Tileset.TilesetConfig(rules, true , true), "Tilesets/Grass/$.png", 6, "$"),
                                                new Tilemap.Tileset(new Tilemap.Tileset.TilesetConfig(rules, false, false), "Tilesets/Rock/$.png" , 6, "$"),
                                                new Tilemap.Tileset(new Tilemap.Tileset.TilesetConfig(rules, true , true,  0.5f), "Tilesets/Water/$.png" , 6, "$")
                                          }, data),
                              new String[] { "Sprites/enemy.png", "Sprites/object.png" },
                              "Items/$.png");

            Program.player = new Player("Sprites/character.png", 9, 9);
            Program.player.Speed = 2;

            // Sized like the tilemap's chunk grid, which the loop below walks, and filled before
            // the player's first sight update.
            Program.tileCornersSeen = new List<Point>[(int)Math.Ceiling((decimal)tilemapSize / (decimal)chunkSize), (int)Math.Ceiling((decimal)tilemapSize / (decimal)chunkSize)];
            for (int y = 0; y < world.tilemap.tiles.GetLength(1); y++)
                for (int x = 0; x < world.tilemap.tiles.GetLength(0); x++)
                    tileCornersSeen[x, y] = new List<Point>();

            Program.player.UpdateSeenTiles();

            // The code below reads enemies[0] to enemies[2] straight after building three enemies,
            // so each Enemy constructor adds itself to this list, and the list must exist first.
            Program.enemies = new List<Enemy>();
            new Enemy("stuff", "Sprites/enemy.png", 2 , 1, 4, 0, 0);
            new Enemy("stuff", "Sprites/enemy.png", 5 , 1, 2, 5, 0);
            new Enemy("stuff", "Sprites/enemy.png", 10, 1, 1, 0, 5);

            enemies[0].tags.Add(new Tag(Tags.Holdable));
            enemies[1].tags.Add(new Tag(Tags.Holdable));
            enemies[2].tags.Add(new Tag(Tags.Holdable));

            new Object("Sprites/object.png", 5, 5).tags = new List<Tag> { new Tag(Tags.Holdable) };

            Program.camera = new Camera(new Vector(0, 0, 0), Program.smoothTime, 1f / pixelsPerUnit);

            // Started just before the first frame, so the first Tick's deltaTime covers only the
            // initial draw.
            watch = System.Diagnostics.Stopwatch.StartNew();

            world.Draw(Program.Screen, (int)camera.position.X * Program.PixelUnitSize, (int)camera.position.Y * Program.PixelUnitSize);
            Program.Screen.Update();

            // Typed lines are read beside the game's loop, which runs them.
            new System.Threading.Thread(() => { string line; while ((line = Console.ReadLine()) != null) typedLines.Enqueue(line); }) { IsBackground = true }.Start();

            // Blocks here, dispatching the handlers registered above until QuitApplication is
            // called.
            SdlDotNet.Core.Events.Run();
        }

        public static void QuitApplication(object sender, QuitEventArgs args)
        {
            SdlDotNet.Core.Events.QuitApplication();
        }

        /// <summary>
        /// Recomputes screenSize from bestZoom, which SetScreenSize last set to the zoom in use, so
        /// the zoom level holds. After zooming to 4, a resize to 1920 by 1080 gives 1080 / 16 = 67,
        /// divided by 4 gives 16.75 units, and Zoom = round(1080 / 268) = 4.
        /// </summary>
        public static void VideoResize(object sender, VideoResizeEventArgs args)
        {
            Program.width = args.Width;
            Program.height = args.Height;

            Program.Screen = SdlDotNet.Graphics.Video.SetVideoMode(Program.width, Program.height, 32, true, false, false, true);

            SetScreenSize((float)(Math.Min(Program.width, Program.height) / Program.pixelsPerUnit) / Program.bestZoom);
        }

        public static void Tick(object sender, TickEventArgs args)
        {
            // Commands run here, on the loop's own thread, so they never change game state while
            // it is being stepped or drawn.
            while (typedLines.TryDequeue(out string line))
            {
                RunCommand(line);
            }

            watch.Stop();
            // Stopwatch ticks divided by Stopwatch.Frequency give seconds, about 0.001 at 1000
            // frames per second.
            deltaTime = watch.ElapsedTicks / (float)System.Diagnostics.Stopwatch.Frequency;
            watch.Restart();

            // Since UnitSize is 16 * Zoom, this equals Zoom / 32, which is 0.0625 seconds at zoom
            // 2.
            camera.smoothTime = 1f / (pixelsPerUnit * 32) * UnitSize;
            if (showInfo["camera"])
            {
                Console.WriteLine(camera.smoothTime);
            }
            camera.position = camera.SmoothDamp(new Vector(player.x, player.y, camera.position.Z));


            // The world steps at most once per frame, and only while it is not waiting for the
            // player. delay resets to zero instead of carrying the extra time, so a step comes
            // roughly every 50 ms at high frame rates.
            if (!world.waitingForPlayer)
            {
                if (delay < nonPlayerMovementTime)
                {
                    delay += Program.deltaTime;
                }
                else
                {
                    delay = 0;
                    world.Tick();
                }
            }

            Program.Screen.Fill(Color.Black);
            // Shifts the map so the camera's tile sits in the middle. With UnitSize 32 and the
            // camera at x 9, destX = -288 + (1280 - 32) / 2 = 336.
            world.Draw(Program.Screen, (int)(-(camera.position.X * PixelUnitSize) + ((width  - UnitSize) / 2)), 
                                       (int)(-(camera.position.Y * PixelUnitSize) + ((height - UnitSize) / 2)));
            Program.Screen.Update();

            SdlDotNet.Graphics.Video.WindowCaption = showInfo["fps"] ? "Fps: " + SdlDotNet.Core.Events.Fps.ToString() : title;

            // Set by Quit: holds the last frame for that many milliseconds, clears the world-step
            // timer, then quits on this same tick.
            if (betweenTickDelay != 0)
            {
                Tao.Sdl.Sdl.SDL_Delay(betweenTickDelay);
                delay = 0;
            }
            if (quit)
                SdlDotNet.Core.Events.QuitApplication();
        }

        public static float delay = 0;

        public static bool quit = false;

        public static int betweenTickDelay = 0;

        public static void Quit(int delay)
        {
            betweenTickDelay = delay;
            quit = true;
        }

        /// <summary>
        /// Tries the commands in order until one takes the line; an empty line is skipped.
        /// </summary>
        public static void RunCommand(string line)
        {
            if (line.Length == 0)
            {
                return;
            }
            foreach (Command command in commands)
            {
                // Each command reports through cmdIsThisCommand whether the line was meant for it,
                // so the first command to take the line ends the search.
                command.RunCommand(line, out bool cmdIsThisCommand);
                if (cmdIsThisCommand)
                {
                    return;
                }
            }
            Tools.ThrowError("no such command: " + line);
        }

        /// <summary>
        /// Does nothing if size is unchanged. Otherwise it rebuilds the world's scaled surfaces for
        /// the new Zoom, and bestZoom takes that zoom so a later resize keeps it.
        /// </summary>
        public static void SetScreenSize(float size)
        {
            if (Program.screenSize != size)
            {
                Program.screenSize = size;
                world.UpdateSurfaces();
                world.UpdateTilesetSurfaces();
                oldZoom = Zoom;
                Program.bestZoom = Program.Zoom;
            }
        }

        public static void KeyboardDown(object sender, KeyboardEventArgs args)
        {
            if (args.Key == Key.Escape)
            {
                SdlDotNet.Core.Events.QuitApplication();
            }
            if (args.Key == Key.One)
            {
                showInfo["fps"] = !showInfo["fps"];
            }
            if (args.Key == Key.Comma)
            {
                playerSightDistance -= playerSightDistance == 0 ? 0 : 1;
            }
            if (args.Key == Key.Period)
            {
                playerSightDistance += playerSightDistance == 50 ? 0 : 1;
            }
            if (args.Key == Key.Eight)
            {
                clearTilesSeen = !clearTilesSeen;
            }
            if (args.Key == Key.Nine)
            {
                // Forgets every seen corner, so with allSeeing off the map shows black until sight
                // adds corners again.
                foreach (List<Point> cornerArray in tileCornersSeen)
                {
                    cornerArray.Clear();
                }
            }
            if (args.Key == Key.Zero)
            {
                allSeeing = !allSeeing;
            }
            if (args.Key == Key.Minus)
            {
                // Minus doubles screenSize, halving Zoom, unless the zoom would drop below 1; from
                // zoom 2 it goes to 1 and stops there.
                SetScreenSize(0.5f * Zoom < 1 ? screenSize : 2 * screenSize);
            }
            if (args.Key == Key.Equals)
            {
                // Equals halves screenSize, doubling Zoom, unless the new zoom would exceed 20.
                // From the default 2 it reaches 4, 8 and 16, then stops, since 32 is over 20.
                SetScreenSize(2 * Zoom > 20 ? screenSize : 0.5f * screenSize);
            }
        }
    }
}
