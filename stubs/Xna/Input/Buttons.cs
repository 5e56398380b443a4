// Stand-in for XNA's Microsoft.Xna.Framework.Input.Buttons, ButtonState and Keys enums.
using System;

namespace Microsoft.Xna.Framework.Input
{
    [Flags]
    public enum Buttons
    {
        DPadUp = 1 << 0, DPadDown = 1 << 1, DPadLeft = 1 << 2, DPadRight = 1 << 3,
        Start = 1 << 4, Back = 1 << 5, LeftStick = 1 << 6, RightStick = 1 << 7,
        /// <summary>
        /// From BigButton on, these bit values differ from XNA's, so only the names, not stored
        /// numbers, carry over between the two.
        /// </summary>
        LeftShoulder = 1 << 8, RightShoulder = 1 << 9, BigButton = 1 << 10,
        A = 1 << 11, B = 1 << 12, X = 1 << 13, Y = 1 << 14,
        LeftTrigger = 1 << 15, RightTrigger = 1 << 16,
        LeftThumbstickUp = 1 << 17, LeftThumbstickDown = 1 << 18, LeftThumbstickLeft = 1 << 19, LeftThumbstickRight = 1 << 20,
        RightThumbstickUp = 1 << 21, RightThumbstickDown = 1 << 22, RightThumbstickLeft = 1 << 23, RightThumbstickRight = 1 << 24,
    }

    public enum ButtonState { Released, Pressed }

    public enum Keys
    {
        None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Kana = 21, Kanji = 25, Escape = 27,
        ImeConvert = 28, ImeNoConvert = 29, Space = 32, PageUp = 33, PageDown = 34, End = 35, Home = 36,
        Left = 37, Up = 38, Right = 39, Down = 40, Select = 41, Print = 42, Execute = 43, PrintScreen = 44,
        Insert = 45, Delete = 46, Help = 47,
        D0 = 48, D1, D2, D3, D4, D5, D6, D7, D8, D9,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        LeftWindows = 91, RightWindows = 92, Apps = 93, Sleep = 95,
        NumPad0 = 96, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9,
        Multiply = 106, Add = 107, Separator = 108, Subtract = 109, Decimal = 110, Divide = 111,
        F1 = 112, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
        NumLock = 144, Scroll = 145,
        LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164, RightAlt = 165,
        BrowserBack = 166, BrowserForward = 167, BrowserRefresh = 168, BrowserStop = 169, BrowserSearch = 170,
        BrowserFavorites = 171, BrowserHome = 172, VolumeMute = 173, VolumeDown = 174, VolumeUp = 175,
        MediaNextTrack = 176, MediaPreviousTrack = 177, MediaStop = 178, MediaPlayPause = 179, LaunchMail = 180,
        SelectMedia = 181, LaunchApplication1 = 182, LaunchApplication2 = 183,
        OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, OemQuestion = 191,
        OemTilde = 192, ChatPadGreen = 202, ChatPadOrange = 203, OemOpenBrackets = 219, OemPipe = 220,
        OemCloseBrackets = 221, OemQuotes = 222, Oem8 = 223, OemBackslash = 226, ProcessKey = 229,
        OemCopy = 242, OemAuto = 243, OemEnlW = 244, Attn = 246, Crsel = 247, Exsel = 248, EraseEof = 249,
        Play = 250, Zoom = 251, Pa1 = 253, OemClear = 254,
    }
}
