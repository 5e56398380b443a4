// Stand-in for XNA's Guide (the Xbox system panes): message boxes and the marketplace are printed and answered by input lines.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public static class Guide
    {
        static GuidePane _pane;
        static readonly List<GuideResult> _due = new List<GuideResult>();
        static bool _trial = true;

        /// <summary>True, as for an unpaid copy; only a test's call to SimulateFullVersion changes it.</summary>
        public static bool IsTrialMode => _trial;
        public static bool IsVisible => _pane != null;

        /// <summary>Test hook: switches this stand-in to the full version (true) or back to the trial (false).</summary>
        public static void SimulateFullVersion(bool full) { _trial = !full; }

        /// <summary>Test hook: the text of the open pane as printed (title, text, buttons with the focused one marked), or null.</summary>
        public static string PaneText => _pane?.Describe();

        /// <summary>Test hook: closes panes without callbacks, signs out silently, trial on, input cleared,
        /// a fresh storage device, and the SignedOut/DeviceChanged handlers dropped. Call before creating a game.</summary>
        public static void Reset()
        {
            _pane = null;
            _due.Clear();
            _trial = true;
            SignedInGamer.ResetForTest();
            StorageDevice.ResetForTest();
            ConsoleInput.Reset();
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            ThrowIfVisible();
            _pane = new GuidePane(title, text, buttons.ToArray(), focusButton, callback, state);
            Console.WriteLine(_pane.Describe());
            return _pane;
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return BeginShowMessageBox(PlayerIndex.One, title, text, buttons, focusButton, icon, callback, state);
        }

        /// <summary>The index of the button picked, or null when the box was cancelled with B.</summary>
        public static int? EndShowMessageBox(IAsyncResult result) => ((GuidePane)result).Choice;

        /// <summary>Signs one local profile in on controller 1; the pane closes at once.</summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            ThrowIfVisible();
            SignedInGamer g = SignedInGamer.SignIn(PlayerIndex.One);
            Console.WriteLine("[Guide] " + g.Gamertag + " is signed in on controller 1.");
        }

        /// <summary>A pane that buys nothing, closed with A or B.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            BeginShowMessageBox(player, "Marketplace", "No purchase can be made here: this copy stays a trial.",
                new[] { "Return to game" }, 0, MessageBoxIcon.None, null, null);
        }

        /// <summary>There is one storage device: the selector completes at once; its callback runs at the start of the next frame.</summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            ThrowIfVisible();
            var r = new GuideResult(callback, state) { Device = StorageDevice.Current };
            r.Complete();
            _due.Add(r);
            return r;
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result) => ((GuideResult)result).Device;

        static void ThrowIfVisible()
        {
            if (_pane != null) throw new InvalidOperationException("The Guide is already visible.");
        }

        // Called by ConsoleInput.NextFrame with the buttons a line pressed for the open pane.
        internal static void RunFrame(Buttons pressed)
        {
            if (_due.Count > 0)
            {
                var due = _due.ToArray();
                _due.Clear();
                foreach (var r in due) r.Callback?.Invoke(r);
            }
            var p = _pane;
            if (p == null || pressed == 0) return;
            if ((pressed & Buttons.A) != 0) Close(p, p.Focus);
            else if ((pressed & Buttons.B) != 0) Close(p, null);
            else if ((pressed & (Buttons.DPadUp | Buttons.DPadDown)) != 0)
            {
                int step = (pressed & Buttons.DPadDown) != 0 ? 1 : -1;
                p.Focus = Math.Clamp(p.Focus + step, 0, Math.Max(p.Buttons.Length - 1, 0));
                Console.WriteLine(p.Describe());
            }
        }

        static void Close(GuidePane p, int? choice)
        {
            _pane = null;
            p.Choice = choice;
            p.Complete();
            Console.WriteLine("[Guide] closed: " + (choice.HasValue && choice.Value < p.Buttons.Length ? p.Buttons[choice.Value] : "cancelled"));
            p.Callback?.Invoke(p);
        }
    }

    class GuideResult : IAsyncResult
    {
        ManualResetEvent _wait;
        internal readonly AsyncCallback Callback;
        internal StorageDevice Device;
        internal GuideResult(AsyncCallback callback, object state) { Callback = callback; AsyncState = state; }
        public object AsyncState { get; }
        public bool IsCompleted { get; private set; }
        public bool CompletedSynchronously => false;
        public WaitHandle AsyncWaitHandle => _wait ??= new ManualResetEvent(IsCompleted);
        internal void Complete() { IsCompleted = true; _wait?.Set(); }
    }

    sealed class GuidePane : GuideResult
    {
        internal readonly string Title, Text;
        internal readonly string[] Buttons;
        internal int Focus;
        internal int? Choice;

        internal GuidePane(string title, string text, string[] buttons, int focus, AsyncCallback callback, object state)
            : base(callback, state)
        {
            Title = title; Text = text; Buttons = buttons; Focus = focus;
        }

        internal string Describe()
        {
            var s = "[Guide] " + Title + "\n  " + Text.Replace("\n", "\n  ");
            for (int i = 0; i < Buttons.Length; i++)
                s += "\n  " + (i == Focus ? "> " : "  ") + (i + 1) + ". " + Buttons[i];
            return s + "\n  (DPadUp/DPadDown move, A picks, B cancels)";
        }
    }
}
