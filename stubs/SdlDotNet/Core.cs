// A replacement for SDL.NET's SdlDotNet.Core, written for this project over Tao.Sdl and SDL 1.2:
// only the members the game calls.
using System;
using SdlDotNet.Input;
using Tao.Sdl;

namespace SdlDotNet.Core
{
    /// <summary>
    /// A point or direction in three dimensions, compared by value.
    /// </summary>
    public struct Vector : IEquatable<Vector>
    {
        public float X, Y, Z;

        public Vector(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector operator +(Vector left, Vector right) => new Vector(left.X + right.X, left.Y + right.Y, left.Z + right.Z);

        public static Vector operator -(Vector left, Vector right) => new Vector(left.X - right.X, left.Y - right.Y, left.Z - right.Z);

        public static Vector operator *(Vector vector, float factor) => new Vector(vector.X * factor, vector.Y * factor, vector.Z * factor);

        public bool Equals(Vector other) => X == other.X && Y == other.Y && Z == other.Z;

        public override bool Equals(object obj) => obj is Vector && Equals((Vector)obj);

        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    }

    public class QuitEventArgs : EventArgs
    {
    }

    /// <summary>
    /// In SDL.NET, TickEventArgs reports the elapsed time and frame rate. This one carries nothing.
    /// </summary>
    public class TickEventArgs : EventArgs
    {
    }

    public class VideoResizeEventArgs : EventArgs
    {
        public int Width { get; }
        public int Height { get; }

        public VideoResizeEventArgs(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    /// <summary>
    /// The game's loop: SDL's events go to their handlers, then each frame raises Tick.
    /// </summary>
    public static class Events
    {
        private static bool quitting;

        public static int TargetFps { get; set; } = 60;

        /// <summary>
        /// Frames raised in the last whole second.
        /// </summary>
        public static int Fps { get; private set; }

        public static event EventHandler<QuitEventArgs> Quit;
        public static event EventHandler<VideoResizeEventArgs> VideoResize;
        public static event EventHandler<TickEventArgs> Tick;
        public static event EventHandler<KeyboardEventArgs> KeyboardDown;

        /// <summary>
        /// Loops until <see cref="QuitApplication"/> is called.
        /// </summary>
        public static void Run()
        {
            quitting = false;
            int secondStart = Sdl.SDL_GetTicks();
            int frames = 0;

            while (!quitting)
            {
                int frameStart = Sdl.SDL_GetTicks();
                Sdl.SDL_Event sdlEvent;

                while (!quitting && Sdl.SDL_PollEvent(out sdlEvent) != 0)
                {
                    // This stub raises only quit, resize and key-down events. Key releases, mouse
                    // input and every other SDL event are polled and dropped, whereas SDL.NET
                    // raises its own events for them.
                    switch (sdlEvent.type)
                    {
                        case Sdl.SDL_QUIT:
                            Quit?.Invoke(null, new QuitEventArgs());
                            break;
                        case Sdl.SDL_VIDEORESIZE:
                            VideoResize?.Invoke(null, new VideoResizeEventArgs(sdlEvent.resize.w, sdlEvent.resize.h));
                            break;
                        case Sdl.SDL_KEYDOWN:
                            KeyboardDown?.Invoke(null, new KeyboardEventArgs((Key)sdlEvent.key.keysym.sym, (ModifierKeys)sdlEvent.key.keysym.mod));
                            break;
                    }
                }

                if (quitting)
                {
                    break;
                }

                Tick?.Invoke(null, new TickEventArgs());

                frames++;
                if (Sdl.SDL_GetTicks() - secondStart >= 1000)
                {
                    Fps = frames;
                    frames = 0;
                    secondStart = Sdl.SDL_GetTicks();
                }

                int wait = 1000 / Math.Max(TargetFps, 1) - (Sdl.SDL_GetTicks() - frameStart);
                if (wait > 0)
                {
                    Sdl.SDL_Delay(wait);
                }
            }
        }

        public static void QuitApplication()
        {
            quitting = true;
        }
    }
}
