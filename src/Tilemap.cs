/*
 * Stores the world's ground as chunks of tiles, each naming a tileset, and picks each tile's
 * texture and rotation from which of its four neighbours share that tileset. The index constructor
 * cuts a grid of tileset numbers into chunks, then RefreshAllTiles runs CalculateTile on every
 * tile. RefreshTile redoes one tile and spreads to its neighbours while results keep changing.
 * CalculateTile matches the neighbour pattern against the tileset's rules, exactly or after
 * quarter turns, and stores the angle in degrees. DrawTiles draws quarter-tile corners from
 * surfaces scaled to Program.Zoom: all visible ones, or only those in Program.tileCornersSeen.
 */
using SdlDotNet.Core;
using SdlDotNet.Graphics;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace RPG
{
    public class Tilemap
    {

        public Tileset[] tilesets;
        /// <summary>
        /// Indexed first by chunk, then by position inside the chunk: tile (x, y) sits at tiles[x /
        /// chunkSize, y / chunkSize][x % chunkSize, y % chunkSize]. With chunkSize 16, tile (35, 7)
        /// is in chunk (2, 0) at (3, 7).
        /// </summary>
        public Tile[,][,] tiles;
        /// <summary>
        /// Measured in tiles, while chunksWidth and chunksHeight are measured in chunks.
        /// </summary>
        public int width;
        public int height;
        public int chunksWidth;
        public int chunksHeight;


        /// <summary>
        /// One cell of the map. surfaceIndex picks a texture of its tileset, and surfaceRotation is
        /// a multiple of 90 degrees set from CalculateTile.
        /// </summary>
        public class Tile
        {
            public int x;
            public int y;
            public int tilesetIndex;
            public int surfaceIndex;
            public int surfaceRotation;
            public static Tilemap tilemap;
            
            /// <summary>
            /// Pixel offset from the map origin at the current zoom: tile x 3 at UnitSize 32 gives
            /// 96.
            /// </summary>
            public int PixelX
            {
                get
                {
                    return x * Program.PixelUnitSize;
                }
            }
            public int PixelY
            {
                get
                {
                    return y * Program.PixelUnitSize;
                }
            }

            /// <summary>
            /// Leaves texture index and rotation at 0 until a refresh computes them.
            /// </summary>
            public Tile(int tilesetIndex, int x, int y)
            {
                this.tilesetIndex = tilesetIndex;
                this.x = x;
                this.y = y;
            }

            public Tile(int tilesetIndex, int surfaceIndex, int surfaceRotation, int x, int y)
            {
                this.tilesetIndex = tilesetIndex;
                this.surfaceIndex = surfaceIndex;
                this.surfaceRotation = surfaceRotation;

                this.x = x;
                this.y = y;
            }
        }

        public class Tileset
        {
            /// <summary>
            /// originalSurfaces holds the textures at source size, with four entries per texture
            /// indexed by rotation / 90. surfaces holds the same scaled by Program.Zoom and is what
            /// DrawTiles uses.
            /// </summary>
            public Surface[][] originalSurfaces;
            public Surface[][] surfaces;
            public TilesetConfig tilesetConfig;
            /// <summary>
            /// Stores the given surfaces unscaled; surfaces stays null, so UpdateSurfaces must run
            /// before drawing.
            /// </summary>
            public Tileset(Surface[][] surfaces, TilesetConfig tilesetConfig)
            {
                originalSurfaces = surfaces;
                this.tilesetConfig = tilesetConfig;
            }
            /// <param name="texturesFile">All texture names with number will be marked by the stringToBeReplaced</param>
            public Tileset(TilesetConfig tilesetConfig, string texturesFile, int numberOfTextures, string stringToBeReplaced = "$")
            {
                // The placeholder is replaced by 0 up to numberOfTextures - 1, so
                // "Tilesets/Grass/$.png" with 6 loads 0.png to 5.png. Without the placeholder
                // nothing is loaded and both surface arrays stay null.
                this.tilesetConfig = tilesetConfig;
                if(texturesFile.Contains(stringToBeReplaced))
                {
                    originalSurfaces = new Surface[numberOfTextures][];
                    for(int i = 0; i < originalSurfaces.Length; i++)
                    {
                        originalSurfaces[i] = Tools.GenerateSurfaceRotations(texturesFile.Replace(stringToBeReplaced, i.ToString()));
                    }
                    UpdateSurfaces();
                }
                else
                {
                    surfaces = null;
                }
            }

            /// <summary>
            /// Rebuilds the scaled set from originalSurfaces at the current Program.Zoom, so it
            /// must run again after the zoom changes. Each texture entry must hold at least four
            /// surfaces, since indices 0 to 3 are read.
            /// </summary>
            public void UpdateSurfaces()
            {
                surfaces = new Surface[originalSurfaces.Length][];
                for (int i = 0; i < surfaces.Length; i++)
                {
                    surfaces[i] = new Surface[4];
                    for (int j = 0; j < 4; j++)
                    {
                        surfaces[i][j] = Tools.ConvertSurface(Tools.CreateZoomedSurface(originalSurfaces[i][j], Program.Zoom));
                    }
                }
            }

            /// <summary>
            /// transparent and traversable answer TileIsTransparent and TileIsTraversable, and
            /// movementPenalty, which defaults to 0, answers GetTileMovementPenalty.
            /// </summary>
            public struct TilesetConfig
            {
                public List<Rule> tilingRules;
                public bool transparent;
                public bool traversable;
                public float movementPenalty;
                public TilesetConfig(List<Rule> tilingRules, bool transparent, bool traversable, float movementPenalty = 0)
                {
                    this.tilingRules = tilingRules;
                    this.transparent = transparent;
                    this.traversable = traversable;
                    this.movementPenalty = movementPenalty;
                }
            }

            public class Rule
            {
                /// <summary>
                /// Stored in the order GetTileNeighbours returns: y + 1, x + 1, y - 1, x - 1.
                /// </summary>
                public bool[] neighbours;
                public int surfaceIndex;

                /// <summary>
                /// Reads index length / 2 - i for each slot. For four entries that is 2, 1, 0 and
                /// -1, which Wrap brings to 3, so the first and third entries trade places: (false,
                /// true, true, false) is kept as (true, true, false, false).
                /// </summary>
                public Rule(bool[] neighbours, int textureIndex)
                {
                    this.neighbours = new bool[neighbours.Length];
                    for (int i = 0; i < neighbours.Length; i++)
                    {
                        this.neighbours[i] = neighbours[Tools.Wrap(neighbours.Length / 2 - i, neighbours.Length)];
                    }
                    this.surfaceIndex = textureIndex;
                }

                public static int NeighbourNum(bool[] neighbours)
                {
                    int num = 0;
                    for (int i = 0; i < neighbours.Length; i++)
                        num += neighbours[i] ? 1 : 0;
                    return num;
                }
                /// <summary>
                /// Tells apart shapes with the same count. Two-neighbour patterns give 3 when the
                /// pair is adjacent and 5 when it is opposite, and the other counts map to fixed
                /// values, so only the layout is compared, not which way it faces.
                /// </summary>
                public static int NeighbourOrder(bool[] neighbours)
                {
                    int[] powers = { 1, 2, 4 };
                    int num = NeighbourNum(neighbours);
                    if (num == 0) return 0;
                    if (num == 1) return 1;
                    if (num == 2)
                    {
                        int index = 0;
                        while (neighbours[index])
                            index++;

                        // Searches on from the first false for the next true, subtracting the
                        // length once to wrap around. The first loop always stops, because a
                        // two-neighbour pattern has a false.
                        while (!neighbours[index < neighbours.Length ? index : index - neighbours.Length])
                            index++;

                        int result = 0;
                        // Adds 1, 2 and 4 for the three entries starting at that true. (true,
                        // false, false, true) starts at 3 and reads true, true, false, giving 3;
                        // (false, true, false, true) starts at 1 and reads true, false, true,
                        // giving 5.
                        for (int i = 0; i < 3; i++)
                        {
                            if (neighbours[Tools.Wrap(index + i, neighbours.Length)])
                            {
                                result += powers[i];
                            }
                        }
                        return result;
                    }
                    if (num == 3) return 7;
                    if (num == 4) return 15;
                    return 0;
                }
                /// <summary>
                /// Arrays of different length are never equal; otherwise every element must match.
                /// </summary>
                public static bool Equal(bool[] left, bool[] right)
                {
                    if (left.Length != right.Length)
                        return false;
                    for (int i = 0; i < left.Length; i++)
                    {
                        if (left[i] != right[i])
                            return false;
                    }
                    return true;
                }
            }

            /// <summary>
            /// What CalculateTile returns: a texture index and a rotation in degrees.
            /// </summary>
            public class RuleTile
            {
                public int surfaceIndex;
                public int surfaceRotation;

                public RuleTile(int surfaceIndex, int surfaceRotation)
                {
                    this.surfaceIndex = surfaceIndex;
                    this.surfaceRotation = surfaceRotation;
                }
            }
        }

        /// <summary>
        /// Takes prebuilt chunks and counts them as full, so width and height come out as whole
        /// multiples of Program.chunkSize.
        /// </summary>
        public Tilemap(Tileset[] tilesets, Tile[,][,] tiles)
        {
            this.tilesets = tilesets;
            this.tiles = tiles;
            chunksWidth = tiles.GetLength(0);
            chunksHeight = tiles.GetLength(1);
            width = chunksWidth * Program.chunkSize;
            height = chunksHeight * Program.chunkSize;
        }

        /// <param name="tileTilesetIndexes">The indexes the tiles in the form: tilesets.index</param>
        public Tilemap(Tileset[] tilesets, int[,] tileTilesetIndexes)
        {
            this.tilesets = tilesets;
            width = tileTilesetIndexes.GetLength(0);
            height = tileTilesetIndexes.GetLength(1);

            // Chunk counts round up: a width of 70 with chunkSize 16 needs 5 chunks, and cells 70
            // to 79 of the last chunk column stay null.
            tiles = new Tile[(int)Math.Ceiling((decimal)width / (decimal)Program.chunkSize), (int)Math.Ceiling((decimal)height / (decimal)Program.chunkSize)][,];

            chunksWidth = tiles.GetLength(0);
            chunksHeight = tiles.GetLength(1);

            for (int y = 0; y < chunksHeight; y++)
            {
                for (int x = 0; x < chunksWidth; x++)
                {
                    tiles[x, y] = new Tile[Program.chunkSize, Program.chunkSize];
                    for (int j = 0; j < Program.chunkSize; j++)
                    {
                        for (int k = 0; k < Program.chunkSize; k++)
                        {
                            // k is the column and j the row inside the chunk; cells past the map
                            // edge are left null.
                            if (x * Program.chunkSize + k < width && y * Program.chunkSize + j < height)
                            {
                                tiles[x, y][k, j] = new Tile(tileTilesetIndexes[x * Program.chunkSize + k, y * Program.chunkSize + j], x * Program.chunkSize + k, y * Program.chunkSize + j);
                            }
                        }
                    }
                }
            }
            // Textures depend on neighbours, so they are picked only once every tile exists.
            RefreshAllTiles();
        }

        /// <summary>
        /// Reading off the map gives null, but writing off the map throws IndexOutOfRangeException.
        /// </summary>
        public Tile this[int x, int y]
        {
            get
            {
                if (!(x >= width || x < 0 || y >= height || y < 0))
                {
                    return tiles[x / Program.chunkSize, y / Program.chunkSize][x % Program.chunkSize, y % Program.chunkSize];
                }
                return null;
            }
            set
            {
                if (x < width && x >= 0 && y < height && y >= 0)
                {
                    tiles[x / Program.chunkSize, y / Program.chunkSize][x % Program.chunkSize, y % Program.chunkSize] = value;
                }
                else
                {
                    throw new IndexOutOfRangeException();
                }
            }
        }

        /// <summary>
        /// Works in corner units, two per tile on each axis, so each tile is drawn as four quarter
        /// squares. endX and endY are the last visible tile plus one, capped at the map size, then
        /// doubled into corners.
        /// </summary>
        public void DrawTiles(Surface surface, int destX, int destY)
        {
            int startX = (int)Math.Max(-destX / (float)Program.UnitSize, 0);
            int startY = (int)Math.Max(-destY / (float)Program.UnitSize, 0);
            int endX = Math.Min( (-destX + Program.width   ) / Program.UnitSize + 1, width ) * 2;
            int endY = Math.Min( (-destY + Program.height  ) / Program.UnitSize + 1, height) * 2;

            List<Point> loadedCorners = new List<Point>();

            if (!Program.allSeeing)
            {
                // Gathers the seen corners of the chunks Tools.GetLoadedChunks reports for the
                // range. It is given chunkSize * 2 as the chunk size because corners are half
                // tiles.
                foreach (var pos in Tools.GetLoadedChunks(startX, startY, endX, endY, Program.chunkSize * 2))
                {
                    loadedCorners.AddRange(Program.tileCornersSeen[pos.X, pos.Y]);
                }
            }

            if (Program.allSeeing)
            {
                for (int y = startY; y < endY; y++)
                {
                    for (int x = startX; x < endX; x++)
                    {
                        // x / 2 finds the tile, and x % 2 picks the left or right half.
                        Tile tile = GetTile(x / 2, y / 2);
                        surface.Blit(tilesets[tile.tilesetIndex].surfaces[tile.surfaceIndex][tile.surfaceRotation / 90],
                            new Point(destX + tile.PixelX + (x % 2) * Program.UnitSize / 2, destY + tile.PixelY + (y % 2) * Program.UnitSize / 2), new Rectangle((x % 2) * Program.UnitSize / 2, (y % 2) * Program.UnitSize / 2, Program.UnitSize / 2, Program.UnitSize / 2));
                    }
                }
            }
            else
            {
                foreach (var pos in loadedCorners)
                {
                    // At UnitSize 32, corner (5, 2) is tile (2, 1), right half, top half. The 16
                    // by 16 source square at (16, 0) goes to destX + 64 + 16, destY + 32, and
                    // rotation / 90 picks which of the four rotated surfaces is used.
                    Tile tile = GetTile(pos.X / 2, pos.Y / 2);
                    surface.Blit(tilesets[tile.tilesetIndex].surfaces[tile.surfaceIndex][tile.surfaceRotation / 90],
                            new Point(destX + tile.PixelX + (pos.X % 2) * Program.UnitSize / 2, destY + tile.PixelY + (pos.Y % 2) * Program.UnitSize / 2), new Rectangle((pos.X % 2) * Program.UnitSize / 2, (pos.Y % 2) * Program.UnitSize / 2, Program.UnitSize / 2, Program.UnitSize / 2));
                }
            }
        }

        /// <summary>
        /// (x, y) itself must be on the map, because the indexer returns null there and
        /// tilesetIndex is then read from null. Off-map neighbours count as different.
        /// </summary>
        public bool[] GetTileNeighbours(int x, int y)
        {
            int index = this[x, y].tilesetIndex;

            return new bool[] { GetTile(x, y + 1) != null ? GetTile(x, y + 1).tilesetIndex == index : false,
                                GetTile(x + 1, y) != null ? GetTile(x + 1, y).tilesetIndex == index : false,
                                GetTile(x, y - 1) != null ? GetTile(x, y - 1).tilesetIndex == index : false,
                                GetTile(x - 1, y) != null ? GetTile(x - 1, y).tilesetIndex == index : false };
        }

        public bool[] GetTileNeighbours(Tile tile)
        {
            int index = tile.tilesetIndex;

            // An off-map neighbour gives null, and null compared with an int is false, so the map
            // edge counts as a different tileset.
            return new bool[] { GetTile(tile.x, tile.y + 1)?.tilesetIndex == index,
                                GetTile(tile.x + 1, tile.y)?.tilesetIndex == index,
                                GetTile(tile.x, tile.y - 1)?.tilesetIndex == index,
                                GetTile(tile.x - 1, tile.y)?.tilesetIndex == index   };
        }

        public Tile GetTile(int x, int y)
        {
            if (!(x >= width || x < 0 || y >= height || y < 0))
            {
                return tiles[x / Program.chunkSize, y / Program.chunkSize][x % Program.chunkSize, y % Program.chunkSize];
            }
            return null;
        }

        /// <summary>
        /// Gives null if the chunk or the position inside it is out of range, or if the cell lies
        /// past the map edge in a partial chunk.
        /// </summary>
        public Tile GetTile(int chunkX, int chunkY, int x, int y)
        {
            if (chunkX >= chunksWidth || chunkX < 0 || chunkY >= chunksHeight || chunkY < 0)
                return null;
            if (x >= Program.chunkSize || x < 0 || y >= Program.chunkSize || y < 0)
                return null;

            return tiles[chunkX, chunkY][x, y];
        }

        /// <summary>
        /// Off-map positions count as not see-through here and not traversable below, and
        /// GetTileMovementPenalty gives them 0.
        /// </summary>
        public bool TileIsTransparent(int x, int y)
        {
            Tile tile = GetTile(x, y);
            if (tile == null) return false;
            return tilesets[tile.tilesetIndex].tilesetConfig.transparent;
        }

        public bool TileIsTraversable(int x, int y)
        {
            Tile tile = GetTile(x, y);
            if (tile == null) return false;
            return tilesets[tile.tilesetIndex].tilesetConfig.traversable;
        }

        public float GetTileMovementPenalty(int x, int y)
        {
            Tile tile = GetTile(x, y);
            if (tile == null) return 0;
            return tilesets[tile.tilesetIndex].tilesetConfig.movementPenalty;
        }

        /// <summary>
        /// Refreshes a tile and all adjacent tiles.
        /// </summary>
        public void RefreshTile(int x, int y, Vector[] posRefreshed)
        {
            // (x, y) must be on the map. posRefreshed lists the positions already visited on this
            // chain of calls, and each call passes on a copy with its own position added. The list
            // therefore belongs to one branch only, and a tile reached along two branches can be
            // recomputed twice.
            Tile tile = GetTile(x, y);
            Tileset.RuleTile oldRuleTile = new Tileset.RuleTile(tile.surfaceIndex, tile.surfaceRotation);

            Tileset.RuleTile newRuleTile = CalculateTile(tile);
            if (newRuleTile != null)
            {
                tile.surfaceIndex = newRuleTile.surfaceIndex;
                tile.surfaceRotation = newRuleTile.surfaceRotation;
            }

            // Spreads only when the texture or rotation actually changed; an unchanged tile ends
            // that branch.
            if (tile.surfaceIndex != oldRuleTile.surfaceIndex || tile.surfaceRotation != oldRuleTile.surfaceRotation)
            {
                Vector[] array = new Vector[posRefreshed.Length + 1];
                for (int i = 0; i < posRefreshed.Length; i++)
                    array[i] = posRefreshed[i];
                array[posRefreshed.Length] = new Vector(x, y, 0);

                List<Vector> posRefreshedList = new List<Vector>(array);

                // Contains compares through Vector's Equals, and off-map neighbours are skipped.
                if (!posRefreshedList.Contains(new Vector(x, y + 1, 0)) && GetTile(x, y + 1) != null) RefreshTile(x, y + 1, array);
                if (!posRefreshedList.Contains(new Vector(x + 1, y, 0)) && GetTile(x + 1, y) != null) RefreshTile(x + 1, y, array);
                if (!posRefreshedList.Contains(new Vector(x, y - 1, 0)) && GetTile(x, y - 1) != null) RefreshTile(x, y - 1, array);
                if (!posRefreshedList.Contains(new Vector(x - 1, y, 0)) && GetTile(x - 1, y) != null) RefreshTile(x - 1, y, array);
            }
        }

        /// <summary>
        /// Refreshes a tile and all adjacent tiles, starting with no positions refreshed.
        /// </summary>
        public void RefreshTile(int x, int y)
        {
            RefreshTile(x, y, new Vector[0]);
        }

        /// <summary>
        /// Refreshes all of the tiles.
        /// </summary>
        public void RefreshAllTiles()
        {
            // One pass is enough here: a tile's result depends only on its neighbours' tileset
            // indices, which this loop never changes.
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Tile tile = GetTile(x, y);
                    Tileset.RuleTile newRuleTile = CalculateTile(tile);
                    if (newRuleTile != null)
                    {
                        tile.surfaceIndex = newRuleTile.surfaceIndex;
                        tile.surfaceRotation = newRuleTile.surfaceRotation;
                    }
                }
        }

        /// <returns>Returns null if tile could not be calculated or tileRule otherwise</returns>
        public Tileset.RuleTile CalculateTile(Tile tile)
        {
            // Rules are tried in list order and the first match wins. An exact match keeps
            // rotation 0; otherwise a rule with the same count and NeighbourOrder is reached by
            // turning the pattern a quarter at a time.
            bool[] neighbours = GetTileNeighbours(tile);
            int tilesetIndex = tile.tilesetIndex;

            int neighbourNum = Tileset.Rule.NeighbourNum(neighbours);

            // With the six rules from Program.Main, every four-entry pattern has a count from 0 to
            // 4, and a two-entry pattern is either adjacent or opposite, so some rule always
            // passes one of the two tests.
            foreach (var rule in tilesets[tilesetIndex].tilesetConfig.tilingRules)
            {
                if (Tileset.Rule.Equal(neighbours, rule.neighbours))
                {
                    return new Tileset.RuleTile(rule.surfaceIndex, 0);
                }
                else if (neighbourNum == Tileset.Rule.NeighbourNum(rule.neighbours) && Tileset.Rule.NeighbourOrder(neighbours) == Tileset.Rule.NeighbourOrder(rule.neighbours))
                {
                    int rotations = 0;
                    bool[] rotated = neighbours;
                    while (!Tileset.Rule.Equal(rotated, rule.neighbours))
                    {
                        // Each quarter turn adds 90 degrees to the stored angle: three turns store
                        // 270, which DrawTiles maps to rotated surface 3.
                        rotated = Tools.RotateCircularArray(rotated, 360 / rotated.Length);
                        rotations++;
                    }
                    return new Tileset.RuleTile(rule.surfaceIndex, rotations * (360 / rotated.Length));
                }
            }
            return null;
        }
    }
}
