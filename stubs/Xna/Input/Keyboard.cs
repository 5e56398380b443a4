// Stand-in for XNA's Keyboard and Mouse: the keyboard is driven by ConsoleInput, the mouse stays at rest.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Input
{
    public static class Keyboard
    {
        public static KeyboardState GetState() => new KeyboardState(ConsoleInput.HeldKeys);
    }

    public struct KeyboardState
    {
        readonly HashSet<Keys> _down; // a snapshot: ConsoleInput never changes a set once handed out
        internal KeyboardState(HashSet<Keys> down) { _down = down; }
        public bool IsKeyDown(Keys key) => _down != null && _down.Contains(key);
        public bool IsKeyUp(Keys key) => !IsKeyDown(key);
    }

    public static class Mouse
    {
        public static MouseState GetState() => new MouseState();
    }

    public struct MouseState
    {
        public ButtonState LeftButton => ButtonState.Released;
        public ButtonState MiddleButton => ButtonState.Released;
        public ButtonState RightButton => ButtonState.Released;
    }
}
