// A replacement for SDL.NET's SdlDotNet.Graphics, written for this project over Tao.Sdl and SDL 1.2:
// only the members the game calls. Surfaces made here are 32-bit; only those made from a Bitmap, and
// their copies, keep an alpha channel; elsewhere alpha is not stored and reads as opaque. Blits copy
// colour without blending and skip source pixels of the colour key when Transparent is set.
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using SdlDotNet.Graphics.Primitives;
using Tao.Sdl;

namespace SdlDotNet.Graphics
{
    public class Surface
    {
        private readonly IntPtr handle;
        private readonly bool owned;
        private readonly bool alpha;
        private Color transparentColor;
        private bool transparent;

        public int Width { get; }
        public int Height { get; }
        public int BitsPerPixel { get; }

        internal Surface(IntPtr handle, bool owned, bool alpha = false)
        {
            if (handle == IntPtr.Zero)
            {
                throw new InvalidOperationException(Sdl.SDL_GetError());
            }

            this.handle = handle;
            this.owned = owned;
            this.alpha = alpha;
            SurfaceData data = Data;
            Width = data.w;
            Height = data.h;
            // BitsPerPixel follows the palette pointer in SDL_PixelFormat.
            BitsPerPixel = Marshal.ReadByte(data.format, IntPtr.Size);
        }

        /// <summary>
        /// The start of SDL_Surface. Tao.Sdl's own struct is packed for 32-bit machines only.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct SurfaceData
        {
            public uint flags;
            public IntPtr format;
            public int w, h;
            public ushort pitch;
            public IntPtr pixels;
        }

        private SurfaceData Data => (SurfaceData)Marshal.PtrToStructure(handle, typeof(SurfaceData));

        public Surface(int width, int height) : this(width, height, 32)
        {
        }

        public Surface(int width, int height, int bitsPerPixel) : this(width, height, bitsPerPixel, false)
        {
        }

        private Surface(int width, int height, int bitsPerPixel, bool alpha)
            : this(Sdl.SDL_CreateRGBSurface(Sdl.SDL_SWSURFACE, width, height, bitsPerPixel, 0x00FF0000, 0x0000FF00, 0x000000FF, alpha ? unchecked((int)0xFF000000) : 0), true, alpha)
        {
            // Alpha is kept in the pixels but not used to blend.
            Sdl.SDL_SetAlpha(handle, 0, 255);
        }

        public Surface(Bitmap bitmap) : this(bitmap.Width, bitmap.Height, 32, true)
        {
            Color[,] colors = new Color[bitmap.Width, bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    colors[x, y] = bitmap.GetPixel(x, y);
                }
            }
            SetPixels(Point.Empty, colors);
        }

        public Surface(Surface surface) : this(surface.Width, surface.Height, surface.BitsPerPixel, surface.alpha)
        {
            surface.CopyTo(this);
        }

        private Surface CopyTo(Surface target)
        {
            target.SetPixels(Point.Empty, GetColors(new Rectangle(0, 0, Width, Height)));
            target.transparentColor = transparentColor;
            target.Transparent = transparent;
            return target;
        }

        ~Surface()
        {
            if (owned)
            {
                Sdl.SDL_FreeSurface(handle);
            }
        }

        public Color TransparentColor
        {
            get { return transparentColor; }
            set { transparentColor = value; SetColorKey(); }
        }

        public bool Transparent
        {
            get { return transparent; }
            set { transparent = value; SetColorKey(); }
        }

        private void SetColorKey()
        {
            Sdl.SDL_SetColorKey(handle, transparent ? Sdl.SDL_SRCCOLORKEY : 0, MapColor(transparentColor));
        }

        private int MapColor(Color color)
        {
            return Sdl.SDL_MapRGB(Format, color.R, color.G, color.B);
        }

        private IntPtr Format => Data.format;

        /// <summary>
        /// Runs <paramref name="access"/> on the locked pixels with their pitch in bytes.
        /// </summary>
        private void WithPixels(Action<IntPtr, int> access)
        {
            Sdl.SDL_LockSurface(handle);
            try
            {
                SurfaceData data = Data;
                access(data.pixels, data.pitch);
            }
            finally
            {
                Sdl.SDL_UnlockSurface(handle);
            }
        }

        /// <returns>The colours of <paramref name="area"/>, indexed [x, y] from its corner.</returns>
        public Color[,] GetColors(Rectangle area)
        {
            Color[,] colors = new Color[area.Width, area.Height];
            int[] row = new int[area.Width];
            WithPixels((pixels, pitch) =>
            {
                for (int y = 0; y < area.Height; y++)
                {
                    Marshal.Copy(pixels + (area.Y + y) * pitch + area.X * 4, row, 0, area.Width);
                    for (int x = 0; x < area.Width; x++)
                    {
                        colors[x, y] = Color.FromArgb(alpha ? row[x] : row[x] | unchecked((int)0xFF000000));
                    }
                }
            });
            return colors;
        }

        public Color GetPixel(Point point)
        {
            return GetColors(new Rectangle(point, new Size(1, 1)))[0, 0];
        }

        /// <summary>
        /// Writes <paramref name="colors"/>, indexed [x, y], with its corner at
        /// <paramref name="position"/>; what falls outside the surface is left out.
        /// </summary>
        public void SetPixels(Point position, Color[,] colors)
        {
            int width = Math.Min(colors.GetLength(0), Width - position.X);
            int height = Math.Min(colors.GetLength(1), Height - position.Y);
            if (width <= 0 || height <= 0)
            {
                return;
            }

            int[] row = new int[width];
            WithPixels((pixels, pitch) =>
            {
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        row[x] = alpha ? colors[x, y].ToArgb() : colors[x, y].ToArgb() & 0x00FFFFFF;
                    }
                    Marshal.Copy(row, 0, pixels + (position.Y + y) * pitch + position.X * 4, width);
                }
            });
        }

        public void Fill(Color color)
        {
            Fill(new Rectangle(0, 0, Width, Height), color);
        }

        public void Fill(Rectangle rectangle, Color color)
        {
            Sdl.SDL_Rect rect = ToSdlRect(rectangle);
            Sdl.SDL_FillRect(handle, ref rect, MapColor(color));
        }

        /// <summary>
        /// Draws the box from its location to its location plus its size, corners included: filled,
        /// or else its one-pixel outline.
        /// </summary>
        public void Draw(Box box, Color color, bool antiAlias, bool fill)
        {
            Rectangle area = new Rectangle(box.Location, box.Size + new Size(1, 1));
            if (fill)
            {
                Fill(area, color);
                return;
            }
            Fill(new Rectangle(area.Left, area.Top, area.Width, 1), color);
            Fill(new Rectangle(area.Left, area.Bottom - 1, area.Width, 1), color);
            Fill(new Rectangle(area.Left, area.Top, 1, area.Height), color);
            Fill(new Rectangle(area.Right - 1, area.Top, 1, area.Height), color);
        }

        public void Blit(Surface source, Point destination)
        {
            Blit(source, destination, new Rectangle(0, 0, source.Width, source.Height));
        }

        /// <summary>
        /// Copies <paramref name="sourceArea"/> of <paramref name="source"/> to
        /// <paramref name="destination"/>, clipped to this surface.
        /// </summary>
        public void Blit(Surface source, Point destination, Rectangle sourceArea)
        {
            Sdl.SDL_Rect sourceRect = ToSdlRect(sourceArea);
            Sdl.SDL_Rect destinationRect = ToSdlRect(new Rectangle(destination, sourceArea.Size));
            Sdl.SDL_BlitSurface(source.handle, ref sourceRect, handle, ref destinationRect);
        }

        /// <returns>A copy without alpha, with the same colour key, ready to blit.</returns>
        public Surface Convert()
        {
            return CopyTo(new Surface(Width, Height, BitsPerPixel));
        }

        /// <summary>
        /// On the screen surface this shows what was drawn in the window.
        /// </summary>
        public void Update()
        {
            if (handle == Sdl.SDL_GetVideoSurface())
            {
                Sdl.SDL_Flip(handle);
            }
        }

        private static Sdl.SDL_Rect ToSdlRect(Rectangle rectangle)
        {
            return new Sdl.SDL_Rect((short)rectangle.X, (short)rectangle.Y, (short)rectangle.Width, (short)rectangle.Height);
        }

        internal IntPtr Handle => handle;
    }

    public static class Video
    {
        private static string caption;

        /// <summary>
        /// Opens or resizes the window and returns its screen surface.
        /// </summary>
        public static Surface SetVideoMode(int width, int height, int bitsPerPixel, bool resizable, bool openGL, bool fullScreen, bool hardwareSurface)
        {
            if (Sdl.SDL_WasInit(Sdl.SDL_INIT_VIDEO) == 0 && Sdl.SDL_Init(Sdl.SDL_INIT_VIDEO) != 0)
            {
                throw new InvalidOperationException(Sdl.SDL_GetError());
            }

            int flags = (resizable ? Sdl.SDL_RESIZABLE : 0) | (openGL ? Sdl.SDL_OPENGL : 0) | (fullScreen ? Sdl.SDL_FULLSCREEN : 0) | (hardwareSurface ? Sdl.SDL_HWSURFACE : Sdl.SDL_SWSURFACE);
            return new Surface(Sdl.SDL_SetVideoMode(width, height, bitsPerPixel, flags), false);
        }

        public static string WindowCaption
        {
            set
            {
                // Set only when it changes, as the game sets it every frame.
                if (value != caption)
                {
                    caption = value;
                    Sdl.SDL_WM_SetCaption(value, value);
                }
            }
        }

        public static void WindowIcon(Icon icon)
        {
            Surface surface = new Surface(icon.ToBitmap());
            Sdl.SDL_WM_SetIcon(surface.Handle, null);
            GC.KeepAlive(surface);
        }
    }
}

namespace SdlDotNet.Graphics.Primitives
{
    public struct Box
    {
        public Point Location;
        public Size Size;

        public Box(Point location, Size size)
        {
            Location = location;
            Size = size;
        }
    }
}
