/*
 * Shared helpers for the game: building and transforming SDL surfaces, loading embedded resources,
 * circular-array and wrap arithmetic for four-way rotations, chunk and line geometry, type lookup
 * from strings, and simple console prompts. Surfaces made here get a colour key with alpha 0 and
 * blue 1 and have transparency on. Fully transparent pixels are rewritten to that key, so later
 * flips and rotations recognise converted surfaces by their key colour and copy their pixels
 * unchanged. LoadSurface falls back to a lazily built checkered MissingTexture when a resource is
 * absent.
 */
namespace RPG
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using SdlDotNet.Core;
	using SdlDotNet.Graphics;

	public static class Tools
	{
		/// <summary>
		/// Built on first access and then shared by every failed load.
		/// </summary>
		private static Surface missingTexture;

		public static Surface MissingTexture
		{
			get
			{
				if (missingTexture == null)
				{
					missingTexture = new Surface(Program.pixelsPerUnit, Program.pixelsPerUnit);

					Color[,] pixels = new Color[Program.pixelsPerUnit, Program.pixelsPerUnit];

					for (int y = 0; y < Program.pixelsPerUnit; y++)
					{
						for (int x = 0; x < Program.pixelsPerUnit; x++)
						{
							// True when x and y fall in the same half, giving a 2 × 2 checker:
							// top-left and bottom-right quadrants in missingTextureColor, the
							// other two black.
							if (x < Program.pixelsPerUnit / 2 == y < Program.pixelsPerUnit / 2)
							{
								pixels[x, y] = Program.missingTextureColor;
							}
							else
							{
								pixels[x, y] = Color.Black;
							}
						}
					}

					missingTexture.SetPixels(new Point(), pixels);
					missingTexture.Update();
				}

				return missingTexture;
			}
		}

		/// <summary>
		/// A trailing '?' is stripped and the result wrapped in Nullable&lt;&gt;, e.g. "int?"
		/// becomes "int", resolves through the alias table, and returns Nullable&lt;int&gt;.
		/// </summary>
		public static Type StringToType(string str)
		{
			string name = str;

			if (str[str.Length - 1] == '?')
			{
				name = str.Substring(0, str.Length - 1);
			}

			// Lookup order is the exact name, then the keyword alias, then the name in the RPG and
			// System namespaces; the first hit wins.
			Type type = Type.GetType(name, false);

			if (type == null && typeAliases.ContainsKey(name))
			{
				type = typeAliases[name];
			}

			if (type == null)
			{
				type = Type.GetType("RPG." + name, false);
			}

			if (type == null)
			{
				type = Type.GetType("System." + name, false);
			}

			if (str[str.Length - 1] == '?')
			{
				type = typeof(Nullable<>).MakeGenericType(new Type[] { type });
			}

			return type;
		}

		/// <summary>
		/// Each step shifts every element one index higher, moving the last to the front, and
		/// covers 360 / Length degrees; e.g. [a, b, c, d] by 90 gives [d, a, b, c].
		/// </summary>
		public static T[] RotateCircularArray<T>(T[] array, int degrees)
		{
			// Whole turns return the input instance itself, not a copy.
			if (degrees % 360 == 0)
			{
				return array;
			}

			int anglePerIndex = 360 / array.Length;

			// So do angles that are not a whole number of steps, e.g. 45 on four elements.
			if (degrees % anglePerIndex != 0)
			{
				return array;
			}

			// Wrap corrects by 360 only once, so -90 becomes 270 (three shifts) and 450 becomes
			// 90.
			degrees = Wrap(degrees);
			T[] newArray = new T[array.Length];
			Array.Copy(array, newArray, array.Length);

			for (int i = 0; i < degrees / anglePerIndex; i++)
			{
				T value = newArray[newArray.Length - 1];

				for (int j = newArray.Length - 1; j > 0; j--)
				{
					newArray[j] = newArray[j - 1];
				}

				newArray[0] = value;
			}

			return newArray;
		}

		public static T[] FlipCircularArray<T>(this T[] array, bool x, bool y)
		{
			if (!x && !y)
			{
				return array;
			}

			T[] newArray = new T[array.Length];
			Array.Copy(array, newArray, array.Length);

			if (x && y)
			{
				// Flipping both axes equals a half turn, so RotateCircularArray does the work.
				newArray = RotateCircularArray(array, 180);
			}
			else
			{
				for (int i = 0; i < array.Length; i++)
				{
					// With Length 4, x maps index i to source (4 - i) wrapped, swapping indices 1
					// and 3, and y maps it to (2 - i) wrapped, swapping indices 0 and 2.
					newArray[i] = array[Wrap((y ? array.Length / 2 : array.Length) - i, array.Length)];
				}
			}

			return newArray;
		}

		/// <summary>
		/// Every cell receives the same value; for a reference type all cells share one object.
		/// </summary>
		public static T[,] Populate<T>(T[,] array, T value)
		{
			for (int y = 0; y < array.GetLength(1); y++)
			{
				for (int x = 0; x < array.GetLength(0); x++)
				{
					array[x, y] = value;
				}
			}

			return array;
		}

		public static T[] Populate<T>(T[] array, T value)
		{
			for (int i = 0; i < array.Length; i++)
			{
				array[i] = value;
			}

			return array;
		}

		public static List<T> Populate<T>(List<T> list, T value)
		{
			for (int i = 0; i < list.Count; i++)
			{
				list[i] = value;
			}

			return list;
		}

		/// <summary>
		/// Builds a new list holding length copies of value; 0 or a negative length gives an empty
		/// list.
		/// </summary>
		public static List<T> Populate<T>(int length, T value)
		{
			List<T> list = new List<T>();

			for (int i = 0; i < length; i++)
			{
				list.Add(value);
			}

			return list;
		}

		/// <summary>
		/// Corrects by one period only: values in [-maximum, 2 * maximum) land in [0, maximum),
		/// e.g. Wrap(-1, 5) = 4, while Wrap(800) gives 440.
		/// </summary>
		public static int Wrap(int num, int maximum = 360)
		{
			int n = num;

			if (n >= maximum)
			{
				n -= maximum;
			}
			else if (n < 0)
			{
				n += maximum;
			}

			return n;
		}

		/// <summary>
		/// Returns a new surface turned a quarter clockwise, with width and height swapped;
		/// GenerateSurfaceRotations chains it for the other three turns.
		/// </summary>
		public static Surface RotateSurface(Surface surface)
		{
			int width = surface.Width;
			int height = surface.Height;

			Color[,] colors = surface.GetColors(new Rectangle(0, 0, width, height));
			Color[,] newColors = new Color[height, width];

			for (int y = 0; y < width; y++)
			{
				for (int x = 0; x < height; x++)
				{
					int newX = y;
					int newY = height - x - 1;

					// An unkeyed surface has its fully transparent pixels turned into the key
					// colour and every other pixel keeps its RGB with alpha 0; a surface already
					// keyed is copied as it is.
					if (surface.TransparentColor != Color.FromArgb(0, 0, 0, 1))
					{
						// x and y run over the height × width result, each reading source pixel
						// (y, height - x - 1).
						newColors[x, y] = colors[newX, newY].A == 0 ? Color.FromArgb(0, 0, 0, 1) : Color.FromArgb(0, colors[newX, newY]);
					}
					else
					{
						newColors[x, y] = colors[newX, newY];
					}
				}
			}

			// Keeps the source bit depth; the key is set after the pixels are written.
			Surface newSurface = new Surface(height, width, surface.BitsPerPixel);
			newSurface.SetPixels(new Point(0, 0), newColors);
			newSurface.TransparentColor = Color.FromArgb(0, 0, 0, 1);
			newSurface.Transparent = true;

			return newSurface;
		}

		public static Surface ConvertSurface(this Surface surface)
		{
			Color[,] colors = surface.GetColors(new Rectangle(0, 0, surface.Width, surface.Height));
			// This aliases colors, so the loop below rewrites that array in place.
			Color[,] newColors = colors;

			// When the surface already uses the key colour, its colours are written back
			// unchanged.
			if (surface.TransparentColor != Color.FromArgb(0, 0, 0, 1))
			{
				for (int y = 0; y < surface.Height; y++)
				{
					for (int x = 0; x < surface.Width; x++)
					{
						newColors[x, y] = colors[x, y].A == 0 ? Color.FromArgb(0, 0, 0, 1) : Color.FromArgb(0, colors[x, y]);
					}
				}
			}

			Surface newSurface = new Surface(surface);
			newSurface.SetPixels(new Point(0, 0), newColors);
			newSurface.TransparentColor = Color.FromArgb(0, 0, 0, 1);
			newSurface.Transparent = true;

			return newSurface.Convert();
		}

		public static bool ColorArrayEquals(Color[,] leftColors, Color[,] rightColors)
		{
			// The shapes must match in both dimensions before any pixel is compared; the first
			// differing pixel ends the scan.
			if (leftColors.Length != rightColors.Length || leftColors.GetLength(0) != rightColors.GetLength(0) || leftColors.GetLength(1) != rightColors.GetLength(1))
			{
				return false;
			}

			for (int y = 0; y < leftColors.GetLength(1); y++)
			{
				for (int x = 0; x < leftColors.GetLength(0); x++)
				{
					if (leftColors[x, y] != rightColors[x, y])
					{
						return false;
					}
				}
			}

			return true;
		}

		public static Stream LoadFile(string path)
		{
			// Resources are found by manifest name, with slashes turned into dots:
			// "Sprites/character/up.png" becomes "RPG.data.Sprites.character.up.png"; a missing
			// resource yields null.
			return Program.assembly.GetManifestResourceStream("RPG.data." + path.Replace("/", "."));
		}

		/// <summary>
		/// Loads a Surface at <paramref name="path"/>. If the filestream at the passed path doesn't exist,
		/// <paramref name="successful"/> will be <see langword="false"/>, and the <see cref="MissingTexture"/> will be
		/// returned.
		/// </summary>
		public static Surface LoadSurface(string path, out bool successful)
		{
			Stream fileStream = LoadFile(path);
			Surface surface;

			if (fileStream == null)
			{
				surface = MissingTexture;
				successful = false;
			}
			else
			{
				// The stream and the Bitmap are both disposed once the Surface has been built from
				// the bitmap.
				using (fileStream)
				using (Bitmap bitmap = new Bitmap(fileStream))
					surface = new Surface(bitmap);
				successful = true;
			}

			// Both branches pass through ConvertSurface, so the missing texture also comes back
			// keyed.
			return ConvertSurface(surface);
		}

		/// <summary>
		/// Loads a Surface at <paramref name="path"/>. If the filestream at the passed path doesn't exist, the 
		/// <see cref="MissingTexture"/> will be returned.
		/// </summary>
		public static Surface LoadSurface(string path)
		{
			return LoadSurface(path, out bool successful);
		}

		/// <summary>
		/// Nearest-neighbour scaling: source pixel (x, y) is painted as a square ceil(zoom) pixels
		/// wide at (floor(x * zoom), floor(y * zoom)).
		/// </summary>
		public static Surface CreateZoomedSurface(Surface surface, float zoom)
		{
			// A zoom of exactly 1 returns the input instance.
			if (zoom == 1.0f)
			{
				return surface;
			}

			Surface zoomed = new Surface((int)(surface.Width * zoom), (int)(surface.Height * zoom));

			// The loops stop when a block would pass the edge: with zoom 2 on a 16-pixel side, x =
			// 15 fills pixels 30 and 31, and x = 16 would need 34 > 32. With a fractional zoom the
			// blocks overlap and later pixels overwrite earlier ones.
			for (int y = 0; (int)Math.Floor(y * zoom) + (int)Math.Ceiling(zoom) <= zoomed.Height; y++)
			{
				for (int x = 0; (int)Math.Floor(x * zoom) + (int)Math.Ceiling(zoom) <= zoomed.Width; x++)
				{
					zoomed.SetPixels(
						new Point((int)Math.Floor(x * zoom), (int)Math.Floor(y * zoom)),
						Populate(new Color[(int)Math.Ceiling(zoom), (int)Math.Ceiling(zoom)], surface.GetPixel(new Point(x, y)))
					);
				}
			}

			return zoomed;
		}

		/// <summary>
		/// Index n holds the surface turned n quarter turns clockwise from index 0, each built from
		/// the previous one.
		/// </summary>
		public static Surface[] GenerateSurfaceRotations(Surface surface, bool successful = true)
		{
			Surface[] surfaces = new Surface[4];
			surfaces[0] = surface;

			if (successful)
			{
				for (int degrees = 0; degrees < 3; degrees++)
				{
					surfaces[degrees + 1] = RotateSurface(surfaces[degrees]);
					surfaces[degrees + 1].Update();
				}
			}
			else
			{
				// After a failed load all four entries are the same fallback surface, and no
				// rotated copies are made.
				for (int degrees = 1; degrees < 4; degrees++)
				{
					surfaces[degrees] = surfaces[0];
					surfaces[degrees].Update();
				}
			}

			return surfaces;
		}

		public static Surface[] GenerateSurfaceRotations(string surfacePath)
		{
			Surface surface = LoadSurface(surfacePath, out bool successful);

			return GenerateSurfaceRotations(surface, successful);
		}

		public static Surface FlipSurface(this Surface surface, bool flipX, bool flipY)
		{
			int width = surface.Width;
			int height = surface.Height;

			Color[,] colors = surface.GetColors(new Rectangle(0, 0, width, height));
			Color[,] newColors = new Color[width, height];

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					// Each output pixel reads the opposite column or row of the source; with both
					// flags set the result is a half turn.
					int newX = flipX ? width - x - 1 : x;
					int newY = flipY ? height - y - 1 : y;

					// Same handling of transparent pixels and alpha as in RotateSurface.
					if (surface.TransparentColor != Color.FromArgb(0, 0, 0, 1))
					{
						newColors[x, y] = colors[newX, newY].A == 0 ? Color.FromArgb(0, 0, 0, 1) : Color.FromArgb(0, colors[newX, newY]);
					}
					else
					{
						newColors[x, y] = colors[newX, newY];
					}
				}
			}

			Surface newSurface = new Surface(width, height, surface.BitsPerPixel);
			newSurface.SetPixels(new Point(0, 0), newColors);
			newSurface.TransparentColor = Color.FromArgb(0, 0, 0, 1);
			newSurface.Transparent = true;

			return newSurface;
		}

		/// <summary>
		/// Checks if the <see cref="Vector"/>'s values for X, Y and Z are all greater than or equal to those such
		/// values of <paramref name="y"/>. Returns <see langword="false"/> immediately if it finds that any are less
		/// than <paramref name="y"/>'s.
		/// </summary>
		public static bool GreaterThanOrEqualTo(this Vector x, Vector y, bool xAbs = false, bool yAbs = false)
		{
			// Absolute values are taken per side when asked, e.g. xAbs compares (|X|, |Y|, |Z|) of
			// x.
			Vector xV = xAbs ? new Vector(Math.Abs(x.X), Math.Abs(x.Y), Math.Abs(x.Z)) : x;
			Vector yV = yAbs ? new Vector(Math.Abs(y.X), Math.Abs(y.Y), Math.Abs(y.Z)) : y;

			return xV.X >= yV.X && xV.Y >= yV.Y && xV.Z >= yV.Z;
		}

		/// <summary>
		/// A chunkSize of 0 selects Program.chunkSize.
		/// </summary>
		public static List<Point> GetLoadedChunks(int loadedTilesMinX, int loadedTilesMinY, int loadedTilesMaxX, int loadedTilesMaxY, int chunkSize = 0)
		{
			chunkSize = chunkSize == 0 ? Program.chunkSize : chunkSize;

			// With chunkSize 16, tiles 0 to 40 give chunk columns 0, 1 and 2, since ceil(2.5) = 3
			// is excluded; decimal division floors negatives correctly, so tile -5 gives chunk -1,
			// not 0.
			List<Point> chunks = new List<Point>();

			// Min bounds are floored and max bounds ceiled, so partly covered chunks are included
			// and the max is exclusive.
			for (int y = (int)Math.Floor((decimal)loadedTilesMinY / chunkSize); y < (int)Math.Ceiling((decimal)loadedTilesMaxY / chunkSize); y++)
			{
				for (int x = (int)Math.Floor((decimal)loadedTilesMinX / chunkSize); x < (int)Math.Ceiling((decimal)loadedTilesMaxX / chunkSize); x++)
				{
					chunks.Add(new Point(x, y));
				}
			}

			return chunks;
		}

		/// <returns>A list containing all of the points in the line.</returns>
		public static List<Point> CreateLine(int x0, int y0, int x1, int y1)
		{
			// Bresenham's line: each step moves along x, y or both by the running error, and both
			// endpoints are included; e.g. (0, 0) to (3, 1) yields (0, 0), (1, 0), (2, 1), (3, 1).
			List<Point> points = new List<Point>();
			points.Add(new Point(x0, y0));

			int deltaX = Math.Abs(x1 - x0);
			int sx = x0 < x1 ? 1 : -1;

			int deltaY = Math.Abs(y1 - y0);
			int sy = y0 < y1 ? 1 : -1;

			// Starts at half the larger span, positive when x dominates and negative when y does.
			int err = (deltaX > deltaY ? deltaX : -deltaY) / 2;
			int e2;

			while (x0 != x1 || y0 != y1)
			{
				e2 = err;

				if (e2 > -deltaX)
				{
					err -= deltaY;
					x0 += sx;
				}

				if (e2 < deltaY)
				{
					err += deltaX;
					y0 += sy;
				}

				// Points already listed are skipped, at the cost of a scan of the list on each
				// step.
				if (!points.Contains(new Point(x0, y0)))
				{
					points.Add(new Point(x0, y0));
				}
			}

			return points;
		}

		/// <summary>
		/// `is T` is false for null, so a null object gives false and default(T).
		/// </summary>
		public static bool TryCast<T>(this object obj, out T result)
		{
			if (obj is T)
			{
				result = (T)obj;
				return true;
			}

			result = default;
			return false;
		}

		/// <summary>
		/// Same test as TryCast, with the value as the result and success in the out parameter.
		/// </summary>
		public static T Cast<T>(object obj, out bool successful)
		{
			if (obj is T)
			{
				T value = (T)obj;
				successful = true;
				return value;
			}
			else
			{
				successful = false;
				return default;
			}
		}

		/// <summary>
		/// Matching is exact and case-sensitive: only the yes string gives true, and any answer
		/// other than yes or no, including null at the end of input, prints the neither text and
		/// counts as false.
		/// </summary>
		public static bool AskForBool(
			string question,
			out bool b,
			string yes = "y",
			string no = "n",
			string neither = "I honestly can't be bothered to implement that, so I'll take it as a no"
		)
		{
			Console.WriteLine(question + $" ({yes}/{no})");
			string answer = Console.ReadLine();
			b = answer == yes;

			if (!b && answer != no)
			{
				Console.WriteLine(neither);
			}

			return b;
		}

		/// <summary>
		/// The same prompt, without the out parameter.
		/// </summary>
		public static bool AskForBool(
			string question,
			string yes = "y",
			string no = "n",
			string neither = "I honestly can't be bothered to implement that, so I'll take it as a no"
		)
		{
			Console.WriteLine(question + $" ({yes}/{no})");
			string answer = Console.ReadLine();
			bool b = answer == yes;

			if (!b && answer != no)
			{
				Console.WriteLine(neither);
			}

			return b;
		}

		/// <summary>
		/// Only prints in red; nothing is thrown. With position 4 and length 3 the marker line is
		/// four spaces then ^^^; without a length it is four spaces then a single ^.
		/// </summary>
		public static void ThrowError(string error = "ERROR", int? position = null, int? length = null)
		{
			Console.ForegroundColor = ConsoleColor.Red;

			if (position != null)
			{
				if (length != null)
				{
					Console.WriteLine("".PadLeft((int)position) + "^".PadLeft((int)length, '^'));
				}
				else
				{
					Console.WriteLine("^".PadLeft((int)position + 1));
				}
			}

			Console.WriteLine(error);
			Console.ResetColor();
		}

		public static bool GenericTryParse(this string input, out object value, Type targetType)
		{
			TypeConverter converter = TypeDescriptor.GetConverter(targetType);

			// Text the converter rejects returns false with a null value.
			if (converter != null && converter.IsValid(input))
			{
				value = converter.ConvertFromString(input);
				return true;
			}

			value = default;
			return false;
		}

		/// <summary>
		/// Keyword names that Type.GetType cannot resolve, consulted by StringToType.
		/// </summary>
		public static Dictionary<string, Type> typeAliases = new Dictionary<string, Type>()
		{
			{ "bool", typeof(bool) },
			{ "float", typeof(float) },
			{ "int", typeof(int) },
			{ "object", typeof(object) },
			{ "string", typeof(string) },
		};
	}
}
