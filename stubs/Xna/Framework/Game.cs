// Stand-in for Microsoft.Xna.Framework.Game (XNA 3.1): fixed 1/60 s frames, paced in Run, unpaced in Tick.
using System;
using System.Diagnostics;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Runs frames of Update and Draw with no window, each counting exactly 1/60 s of game and real
    /// time however long it took.
    /// </summary>
    public class Game : IDisposable
    {
        static readonly TimeSpan FrameTime = TimeSpan.FromTicks(166667);

        internal GraphicsDeviceManager graphicsManager;
        GraphicsDevice ownDevice;
        readonly GameTime gameTime = new GameTime();
        bool initialized, exitRequested, unloaded;

        public Game()
        {
            Content = new ContentManager(null);
            Components = new GameComponentCollection();
        }

        public ContentManager Content { get; set; }
        public GameComponentCollection Components { get; private set; }
        public GraphicsDevice GraphicsDevice => graphicsManager != null ? graphicsManager.GraphicsDevice : ownDevice ??= new GraphicsDevice();
        public bool IsFixedTimeStep { get; set; } = true;
        public bool IsMouseVisible { get; set; }
        public bool IsActive => true;
        /// <summary>
        /// Setting it changes nothing: frames always use the fixed FrameTime, and IsFixedTimeStep
        /// is ignored too.
        /// </summary>
        public TimeSpan TargetElapsedTime { get; set; } = FrameTime;

        /// <summary>Number of frames this game has run (the frame the screen record refers to).</summary>
        public int Frame { get; private set; }
        /// <summary>True once Exit() was called.</summary>
        public bool IsExiting => exitRequested;

        public void Exit() { exitRequested = true; }

        public void Run()
        {
            ConsoleInput.AttachStandardInput();
            EnsureInitialized();
            var clock = Stopwatch.StartNew();
            long frames = 0;
            try
            {
                while (!exitRequested)
                {
                    RunFrame();
                    frames++;
                    // Frame n is due n × FrameTime after start; over half a second late, the
                    // schedule restarts rather than running catch-up updates as in XNA.
                    TimeSpan due = TimeSpan.FromTicks(FrameTime.Ticks * frames) - clock.Elapsed;
                    if (due > TimeSpan.Zero) System.Threading.Thread.Sleep(due);
                    else if (due < TimeSpan.FromSeconds(-0.5)) { clock.Restart(); frames = 0; }
                }
            }
            finally { Screen.Flush(); }
            Unload();
        }

        /// <summary>Runs one frame (initializing first if needed), without pacing. For tests.</summary>
        public void Tick()
        {
            EnsureInitialized();
            if (!exitRequested) RunFrame();
        }

        void EnsureInitialized()
        {
            if (initialized) return;
            initialized = true;
            graphicsManager?.CreateDevice();
            Initialize();
        }

        void RunFrame()
        {
            Frame++;
            gameTime.ElapsedGameTime = gameTime.ElapsedRealTime = FrameTime;
            gameTime.TotalGameTime = gameTime.TotalRealTime = TimeSpan.FromTicks(FrameTime.Ticks * Frame);
            ConsoleInput.NextFrame();
            Update(gameTime);
            if (exitRequested) return;
            Draw(gameTime);
            Screen.EndFrame(Frame);
        }

        void Unload()
        {
            if (!initialized || unloaded) return;
            unloaded = true;
            UnloadContent();
        }

        protected virtual void Initialize()
        {
            foreach (IGameComponent c in Components.ToArray()) c.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (IGameComponent c in Components.ToArray())
                if (c is GameComponent gc && gc.Enabled) gc.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime) { }

        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;
            Unload();
            foreach (IGameComponent c in Components.ToArray()) (c as IDisposable)?.Dispose();
        }
    }
}
