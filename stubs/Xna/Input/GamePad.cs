// Stand-in for XNA's GamePad and its state structs: controller 1 is driven by ConsoleInput, the others are not connected.
using System;
using Btn = Microsoft.Xna.Framework.Input.Buttons;

namespace Microsoft.Xna.Framework.Input
{
    public static class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex)
        {
            // Controller 1 always reports connected, whatever hardware exists; the others always
            // get the default state, which is disconnected.
            return playerIndex == PlayerIndex.One ? new GamePadState(ConsoleInput.HeldButtons) : new GamePadState();
        }

        /// <summary>No motors here; true for the connected controller.</summary>
        public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            return playerIndex == PlayerIndex.One;
        }
    }

    public struct GamePadState
    {
        const Btn FaceMask = Btn.A | Btn.B | Btn.X | Btn.Y | Btn.Back | Btn.Start |
            Btn.BigButton | Btn.LeftShoulder | Btn.RightShoulder | Btn.LeftStick | Btn.RightStick;
        const Btn DPadMask = Btn.DPadUp | Btn.DPadDown | Btn.DPadLeft | Btn.DPadRight;
        readonly Buttons _held;

        internal GamePadState(Buttons held) { _held = held; IsConnected = true; }

        public bool IsConnected { get; }
        public GamePadButtons Buttons => new GamePadButtons(_held & FaceMask);
        public GamePadDPad DPad => new GamePadDPad(_held & DPadMask);
        /// <summary>
        /// Sticks and triggers are digital here, while XNA reports analog values: each axis is -1,
        /// 0 or 1 and each trigger 0 or 1, taken from the thumbstick and trigger button bits.
        /// Naming LeftThumbstickLeft with LeftThumbstickRight gives X 0.
        /// </summary>
        public GamePadThumbSticks ThumbSticks => new GamePadThumbSticks(
            Stick(Btn.LeftThumbstickLeft, Btn.LeftThumbstickRight, Btn.LeftThumbstickDown, Btn.LeftThumbstickUp),
            Stick(Btn.RightThumbstickLeft, Btn.RightThumbstickRight, Btn.RightThumbstickDown, Btn.RightThumbstickUp));
        public GamePadTriggers Triggers => new GamePadTriggers(IsButtonDown(Btn.LeftTrigger) ? 1f : 0f,
            IsButtonDown(Btn.RightTrigger) ? 1f : 0f);

        // A stick is at rest unless a line names one of its directions.
        Vector2 Stick(Buttons left, Buttons right, Buttons down, Buttons up) =>
            new Vector2((IsButtonDown(right) ? 1f : 0f) - (IsButtonDown(left) ? 1f : 0f), (IsButtonDown(up) ? 1f : 0f) - (IsButtonDown(down) ? 1f : 0f));

        public bool IsButtonDown(Buttons button) => button != 0 && (_held & button) == button;
        public bool IsButtonUp(Buttons button) => !IsButtonDown(button);
    }

    public struct GamePadButtons : IEquatable<GamePadButtons>
    {
        readonly Buttons _b;
        internal GamePadButtons(Buttons b) { _b = b; }
        ButtonState S(Buttons b) => (_b & b) != 0 ? ButtonState.Pressed : ButtonState.Released;
        /// <summary>
        /// Only these six buttons have properties, unlike XNA, which also has the shoulders, stick
        /// clicks and BigButton; those bits still count in equality.
        /// </summary>
        public ButtonState A => S(Btn.A);
        public ButtonState B => S(Btn.B);
        public ButtonState X => S(Btn.X);
        public ButtonState Y => S(Btn.Y);
        public ButtonState Back => S(Btn.Back);
        public ButtonState Start => S(Btn.Start);
        public bool Equals(GamePadButtons o) => _b == o._b;
        public override bool Equals(object o) => o is GamePadButtons g && Equals(g);
        public override int GetHashCode() => (int)_b;
        public static bool operator ==(GamePadButtons a, GamePadButtons b) => a._b == b._b;
        public static bool operator !=(GamePadButtons a, GamePadButtons b) => a._b != b._b;
    }

    public struct GamePadDPad : IEquatable<GamePadDPad>
    {
        readonly Buttons _b;
        internal GamePadDPad(Buttons b) { _b = b; }
        ButtonState S(Buttons b) => (_b & b) != 0 ? ButtonState.Pressed : ButtonState.Released;
        public ButtonState Up => S(Buttons.DPadUp);
        public ButtonState Down => S(Buttons.DPadDown);
        public ButtonState Left => S(Buttons.DPadLeft);
        public ButtonState Right => S(Buttons.DPadRight);
        public bool Equals(GamePadDPad o) => _b == o._b;
        public override bool Equals(object o) => o is GamePadDPad g && Equals(g);
        public override int GetHashCode() => (int)_b;
        public static bool operator ==(GamePadDPad a, GamePadDPad b) => a._b == b._b;
        public static bool operator !=(GamePadDPad a, GamePadDPad b) => a._b != b._b;
    }

    public struct GamePadThumbSticks : IEquatable<GamePadThumbSticks>
    {
        internal GamePadThumbSticks(Vector2 left, Vector2 right) { Left = left; Right = right; }
        public Vector2 Left { get; }
        public Vector2 Right { get; }
        public bool Equals(GamePadThumbSticks o) => Left.X == o.Left.X && Left.Y == o.Left.Y && Right.X == o.Right.X && Right.Y == o.Right.Y;
        public override bool Equals(object o) => o is GamePadThumbSticks g && Equals(g);
        public override int GetHashCode() => HashCode.Combine(Left.X, Left.Y, Right.X, Right.Y);
        public static bool operator ==(GamePadThumbSticks a, GamePadThumbSticks b) => a.Equals(b);
        public static bool operator !=(GamePadThumbSticks a, GamePadThumbSticks b) => !a.Equals(b);
    }

    public struct GamePadTriggers
    {
        internal GamePadTriggers(float left, float right) { Left = left; Right = right; }
        public float Left { get; }
        public float Right { get; }
    }
}
