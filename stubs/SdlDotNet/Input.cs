// A replacement for SDL.NET's SdlDotNet.Input, written for this project over Tao.Sdl and SDL 1.2:
// only the keys and members the game names, with SDL's own key and modifier values.
using System;

namespace SdlDotNet.Input
{
    public enum Key
    {
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Zero = 48,
        One = 49,
        Eight = 56,
        Nine = 57,
        Equals = 61,
        LeftBracket = 91,
        RightBracket = 93,
        A = 97,
        D = 100,
        S = 115,
        W = 119,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
    }

    [Flags]
    public enum ModifierKeys
    {
        None = 0,
        RightControl = 0x0080,
    }

    public class KeyboardEventArgs : EventArgs
    {
        public Key Key { get; }
        public ModifierKeys Mod { get; }

        public KeyboardEventArgs(Key key, ModifierKeys mod)
        {
            Key = key;
            Mod = mod;
        }
    }
}
