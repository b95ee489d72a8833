/*
 * Holds the game world: the tilemap, placed objects, acting entities and zoomed caches of their
 * textures, all read or changed through static state on Program. The constructor loads each
 * texture's rotations and each item type's sprite, then builds copies scaled to Program.Zoom for
 * the map and Program.GUIZoom for the inventory bar. The query methods combine the tilemap's
 * answer with any object standing on the tile. Draw paints tiles, objects clipped by seen
 * quarter-tile corners, health bars and the inventory bar. Tick is a resumable turn scheduler: it
 * may return in the middle of a round and continues from step on the next call.
 */
using Newtonsoft.Json;
using SdlDotNet.Graphics;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Input;
using SdlDotNet.Core;
using Tao.Sdl;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;

namespace RPG
{
    public class World
    {
        public Tilemap tilemap;

        /// <summary>
        /// Unscaled rotations keyed by texture path; the rebuild methods read entries 0 to 3,
        /// indexed as rotation / 90, so each array needs at least four.
        /// </summary>
        public Dictionary<string, Surface[]> originalSurfaces;
        /// <summary>
        /// Copies of originalSurfaces at Program.Zoom, replaced as a whole by UpdateSurfaces; Draw
        /// looks them up by an object's surface path.
        /// </summary>
        public Dictionary<string, Surface[]> surfaces;

        /// <summary>
        /// Has an entry only for item types whose sprite file loaded.
        /// </summary>
        public SurfaceAtlas originalItemSprites;
        public SurfaceAtlas itemSprites;
        /// <summary>
        /// Texture rotations at Program.GUIZoom, used to draw held objects in the inventory bar.
        /// </summary>
        public Dictionary<string, Surface[]> surfaceSprites;

        public List<Object> Objects;
        public List<Entity> Entities;
        /// <summary>
        /// Read and written in Tick by the same index as Entities, so it needs at least as many
        /// entries as Entities.
        /// </summary>
        public List<float> delays;

        /// <summary>
        /// When set, the next Tick sorts Entities by speed and clears the flag.
        /// </summary>
        public bool entityAdded;
        /// <summary>
        /// Set when Tick stops at the player's slot; the following Tick sees it set and lets the
        /// player act.
        /// </summary>
        public bool waitingForPlayer;
        /// <summary>
        /// False between rounds; Tick rebuilds dones and resets step when it starts a round.
        /// </summary>
        public bool started;
        /// <summary>
        /// Index in Entities where the next Tick resumes after returning early.
        /// </summary>
        public int step;
        /// <summary>
        /// One flag per entity, true once that entity is finished for the current round.
        /// </summary>
        public List<bool> dones;

        /// <summary>
        /// The placeholder in itemSpriteFile is replaced with each ItemTypeName's name, so
        /// "items/$.png" becomes "items/sword.png" for sword.
        /// </summary>
        public World(Tilemap tilemap, string[] textureFiles, string itemSpriteFile, string stringToBeReplaced = "$", List<Object> Objects = null, List<Entity> Entities = null, List<float> delays = null)
        {
            this.tilemap = tilemap;

            originalSurfaces = new Dictionary<string, Surface[]>();
            for (int i = 0; i < textureFiles.Length; i++)
            {
                originalSurfaces.Add(textureFiles[i], Tools.FlipCircularArray(Tools.GenerateSurfaceRotations(textureFiles[i]), true, false));
            }
            UpdateSurfaces();
            // Records the zoom level the surfaces were just built at.
            Program.oldZoom = Program.Zoom;

            originalItemSprites = new SurfaceAtlas();
            foreach (ItemTypeName type in (ItemTypeName[])Enum.GetValues(typeof(ItemTypeName)))
            {
                Surface surface = Tools.LoadSurface(itemSpriteFile.Replace(stringToBeReplaced, type.ToString()), out bool loaded);
                // A type whose file did not load is skipped and gets no entry in either item
                // atlas.
                if (loaded)
                {
                    originalItemSprites.Add(type, Tools.FlipCircularArray(Tools.GenerateSurfaceRotations(surface, true), true, false));
                }
            }
            UpdateItemSprites();

            // Lists that are passed in are kept by reference, so the caller and the world share
            // them.
            if (Objects == null)
            {
                this.Objects = new List<Object>();
            }
            else
            {
                this.Objects = Objects;
            }
            if (Entities == null)
            {
                this.Entities = new List<Entity>();
            }
            else
            {
                this.Entities = Entities;
            }
            if (delays == null)
            {
                this.delays = new List<float>();
            }
            else
            {
                this.delays = delays;
            }
        }

        /// <summary>
        /// A tile blocks movement if the tilemap says so or if any object on it has a false
        /// Traversable tag.
        /// </summary>
        public bool TileIsTraversable(int x, int y)
        {
            if (tilemap.TileIsTraversable(x, y))
            {
                foreach (Object currentObject in Objects)
                {
                    if (currentObject.x == x && currentObject.y == y && !(currentObject.GetBoolTag(Tags.Traversable)))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Same rule as TileIsTraversable, using the Transparent tag.
        /// </summary>
        public bool TileIsTransparent(int x, int y)
        {
            if (tilemap.TileIsTransparent(x, y))
            {
                foreach (Object currentObject in Objects)
                {
                    if (currentObject.x == x && currentObject.y == y && !(currentObject.GetBoolTag(Tags.Transparent)))
                    {
                        return false;
                    }
                }
            }
            else
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Linear scan; returns a new list, empty when nothing stands there.
        /// </summary>
        public List<Entity> GetEntitiesAtTile(int x, int y)
        {
            List<Entity> entities = new List<Entity>();
            foreach (Entity entity in Entities)
            {
                if (entity.x == x && entity.y == y)
                {
                    entities.Add(entity);
                }
            }
            return entities;
        }
        /// <summary>
        /// Rectangle.Contains includes the left and top edges but not the right and bottom, so
        /// Rectangle(0, 0, 2, 2) matches x and y of 0 and 1 only.
        /// </summary>
        public List<Entity> GetEntitiesInArea(Rectangle area)
        {
            List<Entity> entities = new List<Entity>();
            foreach (Entity entity in Entities)
            {
                if (area.Contains(entity.x, entity.y))
                {
                    entities.Add(entity);
                }
            }
            return entities;
        }

        /// <summary>
        /// Works on Program.world rather than this instance. The tile's tileset index goes up by
        /// one and is passed through Tools.Wrap with the tileset count, enemies on it are enabled
        /// only if it is now traversable, and the tile is refreshed last.
        /// </summary>
        public void ChangeTile(int x, int y)
        {
            Program.world.tilemap.GetTile(x, y).tilesetIndex = Tools.Wrap(Program.world.tilemap.GetTile(x, y).tilesetIndex + 1, Program.world.tilemap.tilesets.Length);
            // Intersect keeps the elements of Program.enemies that are also on the tile, with
            // duplicates removed.
            List<Enemy> affectedEnemies = Program.enemies.Intersect(Program.world.GetEntitiesAtTile(x, y)).Cast<Enemy>().ToList();
            if (affectedEnemies.Count != 0)
            {
                foreach (Enemy affectedEnemy in affectedEnemies)
                {
                    affectedEnemy.enabled = Program.world.tilemap.TileIsTraversable(x, y);
                }
            }
            Program.world.tilemap.RefreshTile(x, y);
        }
        /// <summary>
        /// Always scales from the originals, so repeated zoom changes do not compound scaling
        /// losses.
        /// </summary>
        public void UpdateSurfaces()
        {
            surfaces = new Dictionary<string, Surface[]>();
            foreach (string path in originalSurfaces.Keys)
            {
                Surface[] rotationSurfaces = new Surface[4];
                for (int i = 0; i < 4; i++)
                {
                    rotationSurfaces[i] = Tools.ConvertSurface(Tools.CreateZoomedSurface(originalSurfaces[path][i], Program.Zoom));
                }
                surfaces.Add(path, rotationSurfaces);
            }
        }
        /// <summary>
        /// Rebuilds both GUI-scale caches from the originals at Program.GUIZoom.
        /// </summary>
        public void UpdateItemSprites()
        {
            itemSprites = new SurfaceAtlas();
            foreach (ItemTypeName type in originalItemSprites.Keys)
            {
                Surface[] sprites = new Surface[4];
                for (int i = 0; i < 4; i++)
                {
                    sprites[i] = Tools.ConvertSurface(Tools.CreateZoomedSurface(originalItemSprites[type][i], Program.GUIZoom));
                }
                itemSprites.Add(type, sprites);
            }
            surfaceSprites = new Dictionary<string, Surface[]>();
            foreach (string path in originalSurfaces.Keys)
            {
                Surface[] sprites = new Surface[4];
                for (int i = 0; i < 4; i++)
                {
                    sprites[i] = Tools.ConvertSurface(Tools.CreateZoomedSurface(originalSurfaces[path][i], Program.GUIZoom));
                }
                surfaceSprites.Add(path, sprites);
            }

        }
        public void UpdateTilesetSurfaces()
        {
            foreach (Tilemap.Tileset tileset in tilemap.tilesets)
            {
                tileset.UpdateSurfaces();
            }
        }

        /// <summary>
        /// Objects are drawn over the tiles; health bars go in a second pass so they sit above
        /// every object, and the inventory bar comes last.
        /// </summary>
        public void Draw(Surface surface, int destX, int destY)
        {
            tilemap.DrawTiles(surface, destX, destY);
            // Index of the first visible tile, e.g. destX -320 with UnitSize 32 gives 10; a
            // positive destX clamps to 0.
            int minX = Math.Max(-destX / Program.UnitSize, 0);
            int minY = Math.Max(-destY / Program.UnitSize, 0);
            // Visible tile count plus one, capped at the map size, then doubled because seen
            // corners are stored at half-tile resolution; e.g. destX -320, screen width 640,
            // UnitSize 32 gives 31, so 62 if tilemapSize is at least 31.
            int width = Math.Min((-destX + Program.width) / Program.UnitSize + 1, Program.tilemapSize) * 2;
            int height = Math.Min((-destY + Program.height) / Program.UnitSize + 1, Program.tilemapSize) * 2;
            // Each tile (x, y) has four corner points, from (2x, 2y) to (2x + 1, 2y + 1); only
            // chunks in view are gathered.
            List<Point> tileCornersSeen = new List<Point>();
            if (!Program.allSeeing)
            {
                foreach (Point chunkLoc in Tools.GetLoadedChunks(minX, minY, width, height, Program.chunkSize * 2))
                {
                    tileCornersSeen.AddRange(Program.tileCornersSeen[chunkLoc.X, chunkLoc.Y]);
                }
            }
            // Parallel to Objects; filled in the first pass and read in the second.
            bool[] showHealthBar = new bool[Objects.Count];
            for (int i = 0; i < Objects.Count; i++)
            {
                Object currentObject = Objects[i];
                // Objects lying wholly off screen are skipped; one overlapping the screen by any
                // part is drawn.
                if (currentObject.PixelX + Program.UnitSize + destX >= 0 && currentObject.PixelX + destX <= Program.width && currentObject.PixelY + Program.UnitSize + destY >= 0 && currentObject.PixelY + destY <= Program.height)
                {
                    if (Program.allSeeing)
                    {
                        // Rotation 0, 90, 180 or 270 selects rotation index 0 to 3.
                        surface.Blit(surfaces[currentObject.surface][currentObject.rotation / 90], new Point(destX + currentObject.PixelX, destY + currentObject.PixelY));
                        showHealthBar[i] = (currentObject.HasTag(Tags.Health) && currentObject.HasTag(Tags.MaxHealth));
                    }
                    else
                    {
                        // Each quarter of the sprite is drawn only if its corner point has been
                        // seen: top-left, top-right, bottom-left, bottom-right.
                        bool[] visible = new bool[4];
                        if (tileCornersSeen.Contains(new Point(currentObject.x * 2, currentObject.y * 2)))
                        {
                            visible[0] = true;
                            surface.Blit(surfaces[currentObject.surface][currentObject.rotation / 90], new Point(destX + currentObject.PixelX, destY + currentObject.PixelY), new Rectangle(0, 0, Program.UnitSize / 2, Program.UnitSize / 2));
                        }
                        if (tileCornersSeen.Contains(new Point(currentObject.x * 2 + 1, currentObject.y * 2)))
                        {
                            visible[1] = true;
                            surface.Blit(surfaces[currentObject.surface][currentObject.rotation / 90], new Point(destX + currentObject.PixelX + Program.UnitSize / 2, destY + currentObject.PixelY), new Rectangle(Program.UnitSize / 2, 0, Program.UnitSize / 2, Program.UnitSize / 2));
                        }
                        if (tileCornersSeen.Contains(new Point(currentObject.x * 2, currentObject.y * 2 + 1)))
                        {
                            visible[2] = true;
                            surface.Blit(surfaces[currentObject.surface][currentObject.rotation / 90], new Point(destX + currentObject.PixelX, destY + currentObject.PixelY + Program.UnitSize / 2), new Rectangle(0, Program.UnitSize / 2, Program.UnitSize / 2, Program.UnitSize / 2));
                        }
                        if (tileCornersSeen.Contains(new Point(currentObject.x * 2 + 1, currentObject.y * 2 + 1)))
                        {
                            visible[3] = true;
                            surface.Blit(surfaces[currentObject.surface][currentObject.rotation / 90], new Point(destX + currentObject.PixelX + Program.UnitSize / 2, destY + currentObject.PixelY + Program.UnitSize / 2), new Rectangle(Program.UnitSize / 2, Program.UnitSize / 2, Program.UnitSize / 2, Program.UnitSize / 2));
                        }
                        // Under fog, a health bar needs at least two quarters of the object
                        // visible.
                        showHealthBar[i] = (visible.Count(b => b) >= 2 && currentObject.HasTag(Tags.Health) && currentObject.HasTag(Tags.MaxHealth));
                    }
                }
            }
            for (int i = 0; i < Objects.Count; i++)
            {
                Object currentObject = Objects[i];
                if (showHealthBar[i])
                {
                    // The red part's width is 0.9 units scaled by health over max health; with
                    // UnitSize 32 and health 5 of 10 it is (int)14.4 = 14 pixels. It starts
                    // (int)1.6 + 1 = 2 pixels in, 9 pixels above the object, and is (int)6.4 = 6
                    // pixels tall.
                    surface.Fill(new Rectangle(new Point(destX + currentObject.PixelX + (int)(Program.UnitSize * 0.05) + 1, destY + currentObject.PixelY - (int)(Program.UnitSize * 0.3)), new Size((int)(Program.UnitSize * 0.9 * ((int)currentObject.GetTagValue<int?>(Tags.Health) / (float)(int)currentObject.GetTagValue<int?>(Tags.MaxHealth))), (int)(Program.UnitSize * 0.2))), Color.DarkRed);
                    // The gray rest starts at the red part's width from the bar's left edge and
                    // fills the remaining fraction, one pixel taller than the red part.
                    surface.Fill(new Rectangle(new Point(destX + currentObject.PixelX + (int)(Program.UnitSize * 0.05) + (int)(Program.UnitSize * 0.9 * ((int)currentObject.GetTagValue<int?>(Tags.Health) / (float)(int)currentObject.GetTagValue<int?>(Tags.MaxHealth))), destY + currentObject.PixelY - (int)(Program.UnitSize * 0.3)), new Size((int)(Program.UnitSize * 0.9 * (1 - (int)currentObject.GetTagValue<int?>(Tags.Health) / (float)(int)currentObject.GetTagValue<int?>(Tags.MaxHealth))), (int)(Program.UnitSize * 0.2) + 1)), Color.DarkGray);
                }
            }
            // Slots are centered across the bottom of the screen; with five slots, 16 pixels per
            // unit and GUIZoom 2, slot 0 starts at width / 2 - 80 and each next slot 32 pixels
            // further right.
            Holdable[] inventory = Program.player.GetTagValue<Holdable[]>(Tags.Inventory);
            for (int i = 0; i < inventory.Length; i++)
            {
                Color borderColor;
                if (i == Program.player.selectedSlot)
                {
                    borderColor = Color.Red;
                }
                else
                {
                    borderColor = Color.Gray;
                }
                // The box is one pixel smaller than the slot step so neighbouring borders do not
                // overlap; the selected slot is outlined red.
                surface.Draw(new Box(new Point(Program.width / 2 - (int)((inventory.Length / 2.0f - i) * Program.pixelsPerUnit * Program.GUIZoom), Program.height - Program.pixelsPerUnit * Program.GUIZoom), new Size(Program.pixelsPerUnit * Program.GUIZoom - 1, Program.pixelsPerUnit * Program.GUIZoom - 1)), borderColor, false, false);
                if (inventory[i] != null)
                {
                    // Items use the first rotation of their sprite, while held objects use the
                    // object's own rotation, as rotation / 90. Anything else gets the missing
                    // texture.
                    surface.Blit(inventory[i] is Item ? itemSprites[((Item)inventory[i]).type][0] : inventory[i] is HeldObject ? surfaceSprites[((HeldObject)inventory[i]).obj.surface][((HeldObject)inventory[i]).obj.rotation / 90] : Tools.MissingTexture, new Point(Program.width / 2 - (int)((inventory.Length / 2.0f - i) * Program.pixelsPerUnit * Program.GUIZoom), Program.height - Program.pixelsPerUnit * Program.GUIZoom));
                }
            }
        }

        /// <summary>
        /// A round ends when every entity is done. Non-player entities build up delay by player
        /// speed over their own speed: with player speed 1 and entity speed 2, each pass adds 0.5,
        /// so the entity ticks in two passes before its delay reaches 1 and it is done. With entity
        /// speed 0.5, it adds 2, ticks, keeps 1 and spends that next round without ticking.
        /// </summary>
        public void Tick()
        {
            // While quitting, no entity is evaluated and the world stays in the waiting state.
            if (!Program.quit)
            {
                if (!started)
                {
                    // dones gets one entry per entity at the start of each round.
                    dones = Tools.Populate(Entities.Count, false);
                    step = 0;
                    started = true;
                    if (Program.showInfo["worldTick"])
                    {
                        Console.WriteLine();
                        Console.WriteLine("new tick starting");
                    }
                }
                if (entityAdded)
                {
                    // The speed difference times 100 is truncated to int, so speeds within 0.01 of
                    // each other compare as equal; e.g. 1.005 against 1.0 gives 0. Faster entities
                    // come first.
                    Entities.Sort((i, j) => (int)((j.Speed - i.Speed) * 100));
                    // Sorted once per addition, so that a speed changed by a tile's movement
                    // penalty does not reorder Entities away from dones and delays.
                    entityAdded = false;
                }
                // Passes repeat until every entity is done, and step is reset to 0 after each full
                // pass.
                while (!dones.All(b => b))
                {
                    for (int i = 0; i < Entities.Count; i++)
                    {
                        // Entries before step were already handled by an earlier call in this
                        // round.
                        if (i >= step)
                        {
                            if (Program.showInfo["worldTick"])
                            {
                                Console.WriteLine(string.Format("switching to Entities[{0}]", i));
                            }
                            if (!dones[i] && Entities[i].enabled && Program.player != Entities[i])
                            {
                                if (Program.showInfo["worldTick"])
                                {
                                    Console.WriteLine(string.Format("  evaluating Entities[{0}]", i));
                                }
                                // A delay below 1 means the entity still has action time this
                                // round.
                                if (delays[i] < 1)
                                {
                                    delays[i] += Program.player.Speed / Entities[i].Speed;
                                    if (Program.showInfo["worldTick"])
                                    {
                                        Console.WriteLine(string.Format("    delays[{0}] == {1}", i, delays[i]));
                                    }
                                    if (delays[i] >= 1)
                                    {
                                        delays[i] -= 1;
                                        dones[i] = true;
                                    }
                                    Entities[i].Tick();
                                    // With movement time set, the call stops after this entity's
                                    // action; started stays true, so the next call resumes at
                                    // step.
                                    if (Program.nonPlayerMovementTime != 0)
                                    {
                                        Program.player.UpdateSeenTiles();
                                        step = i + 1;
                                        if (Program.showInfo["worldTick"])
                                        {
                                            Console.WriteLine(string.Format("    step == {0}", step));
                                        }
                                        return;
                                    }
                                }
                                else
                                {
                                    // A delay of at least 1 carried from an earlier round is used
                                    // up here without the entity acting.
                                    delays[i] -= 1;
                                    dones[i] = true;
                                }
                            }
                            else if (Program.player == Entities[i] && !dones[i])
                            {
                                // The first time the player's slot is reached, Tick returns to
                                // wait; the next call clears the flag, marks the player done and
                                // runs its tick.
                                if (!waitingForPlayer)
                                {
                                    waitingForPlayer = true;
                                    if (Program.showInfo["worldTick"])
                                    {
                                        Console.WriteLine("  waiting for player...");
                                    }
                                    Program.player.UpdateSeenTiles();
                                    return;
                                }
                                else
                                {
                                    waitingForPlayer = false;
                                    dones[i] = true;
                                    if (Program.showInfo["worldTick"])
                                    {
                                        Console.WriteLine("  player delay == 1");
                                    }
                                    Entities[i].Tick();
                                    if (Program.nonPlayerMovementTime != 0)
                                    {
                                        Program.player.UpdateSeenTiles();
                                        step = i + 1;
                                        if (Program.showInfo["worldTick"])
                                        {
                                            Console.WriteLine(string.Format("  step == {0}", step));
                                        }
                                        return;
                                    }
                                }
                            }
                            else
                            {
                                // Disabled or finished entities are marked done so the round can
                                // still end.
                                dones[i] = true;
                                step = i + 1;
                                if (Program.showInfo["worldTick"])
                                {
                                    Console.WriteLine(string.Format("  step == {0}", step));
                                }
                            }
                        }
                    }
                    step = 0;
                }
                // All entities are done; the next call starts a fresh round.
                started = false;
            }
            else
            {
                waitingForPlayer = true;
            }
        }
    }

    /// <summary>
    /// Each name is used with ToString to build an item sprite path, so renaming a member changes
    /// which file is loaded.
    /// </summary>
    public enum ItemTypeName
    {
        rock,
        sword,
        shield,
        helmet,
        chestplate,
        leggings,
        boots
    }

    /// <summary>
    /// Keys for the tag lookups on objects, such as GetBoolTag, HasTag and GetTagValue.
    /// </summary>
    public enum Tags
    {
        Holdable,
        Traversable,
        Transparent,
        MaxHealth,
        Health,
        BaseDamage,
        Inventory
    }
}
