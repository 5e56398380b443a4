// Stand-in for the Xbox controller 1 and keyboard: both are driven by lines of text (standard input or tests).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.Input
{
    /// <summary>
    /// Reads input lines ("A", "Left 90", "LeftShift RightShift Enter", "30") and turns them into the
    /// controller 1 and keyboard state of each frame. A name is a Buttons value if there is one, else a
    /// Keys value; the names are held for the count (default 1) and then released for one frame.
    /// Two more names stand in for the Guide and the memory unit: SignOut and RemoveStorage.
    /// </summary>
    public static class ConsoleInput
    {
        static readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
        static readonly Dictionary<string, Buttons> _buttonNames = Names<Buttons>();
        static readonly Dictionary<string, Keys> _keyNames = Names<Keys>();
        static readonly Dictionary<string, Action> _systemNames = new Dictionary<string, Action>(StringComparer.OrdinalIgnoreCase)
        {
            { "SignOut", SignedInGamer.SignOut },
            { "RemoveStorage", StorageDevice.Remove },
        };
        static Thread _reader;
        static Buttons _buttons, _paneEdge;
        static HashSet<Keys> _keys = new HashSet<Keys>();
        static int _holdLeft, _idleLeft;
        static bool _lineToPane;

        static Dictionary<string, T> Names<T>() where T : struct, Enum
        {
            var d = new Dictionary<string, T>(StringComparer.OrdinalIgnoreCase);
            foreach (T v in Enum.GetValues<T>()) d[v.ToString()] = v;
            return d;
        }

        /// <summary>Starts (once) a background thread that queues the lines of standard input; end of input stops it.</summary>
        public static void AttachStandardInput()
        {
            if (_reader != null) return;
            _reader = new Thread(() =>
            {
                try { string l; while ((l = Console.In.ReadLine()) != null) _lines.Enqueue(l); }
                catch (Exception) { }
            }) { IsBackground = true, Name = "console input" };
            _reader.Start();
        }

        /// <summary>Queues input lines, as if typed on standard input.</summary>
        public static void Feed(params string[] lines)
        {
            foreach (var l in lines) _lines.Enqueue(l);
        }

        /// <summary>True when no line is queued and nothing is held or waited for.</summary>
        public static bool Idle => _lines.IsEmpty && _holdLeft == 0 && _idleLeft == 0 && _buttons == 0 && _keys.Count == 0;

        /// <summary>Clears the queue and everything held.</summary>
        public static void Reset()
        {
            while (_lines.TryDequeue(out _)) { }
            Release();
            _holdLeft = _idleLeft = 0;
            _lineToPane = false;
            _paneEdge = 0;
        }

        static void Release() { _buttons = 0; _keys = new HashSet<Keys>(); }

        /// <summary>Called by Game at the start of every frame: advances the lines by one frame.</summary>
        public static void NextFrame()
        {
            _paneEdge = 0;
            if (_holdLeft > 0) _holdLeft--;
            else if (_idleLeft > 0) { _idleLeft--; Release(); }
            else
            {
                Release();
                while (_lines.TryDequeue(out var line) && !Start(line)) { }
            }
            Guide.RunFrame(_paneEdge);
        }

        // Parses one line; false when it takes no frame (empty, unknown name, zero wait).
        static bool Start(string line)
        {
            var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return false;
            int n = 1, count = parts.Length;
            if (int.TryParse(parts[^1], out int c)) { n = c; count--; }
            if (count == 0)
            {
                if (n <= 0) return false;
                _idleLeft = n - 1;
                _lineToPane = false;
                return true;
            }
            Buttons b = 0;
            var k = new HashSet<Keys>();
            var system = new List<Action>();
            for (int i = 0; i < count; i++)
            {
                if (_buttonNames.TryGetValue(parts[i], out var bv)) b |= bv;
                else if (_keyNames.TryGetValue(parts[i], out var kv)) k.Add(kv);
                else if (_systemNames.TryGetValue(parts[i], out var action)) system.Add(action);
                else
                {
                    Console.Error.WriteLine("input: unknown name '" + parts[i] + "', line skipped: " + line);
                    return false;
                }
            }
            foreach (var action in system) action();
            _buttons = b;
            _keys = k;
            _holdLeft = Math.Max(n, 1) - 1;
            _idleLeft = 1;
            _lineToPane = Guide.IsVisible;
            if (_lineToPane) _paneEdge = b;
            return true;
        }

        // What the game sees: nothing while a pane is open or when the held line went to a pane.
        static bool Hidden => Guide.IsVisible || _lineToPane;
        internal static Buttons HeldButtons => Hidden ? 0 : _buttons;
        internal static HashSet<Keys> HeldKeys => Hidden ? null : _keys;
    }
}
