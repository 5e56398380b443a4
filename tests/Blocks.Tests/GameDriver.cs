using System;
using System.IO;
using Blocks.States;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

// The game and its singletons are process-wide, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Blocks.Tests
{
    /// <summary>
    /// Starts the real game and drives it frame by frame with console input lines, saving into a
    /// temporary folder.
    /// </summary>
    public sealed class GameDriver : IDisposable
    {
        public readonly Blocks Game;
        public readonly string SaveRoot;

        public GameDriver()
        {
            Guide.Reset();
            Screen.Reset();
            Screen.Print = false;
            SaveRoot = Path.Combine(Path.GetTempPath(), "blocks-test-" + Guid.NewGuid().ToString("N"));
            StorageDevice.SaveRoot = SaveRoot;
            Game = new Blocks();
        }

        public static State State(string name)
        {
            return StateManager.Instance.GetState(name);
        }

        /// <summary>No screen fade is running.</summary>
        public static bool Settled
        {
            get { return !StateManager.Instance.FadingIn && !StateManager.Instance.FadingOut; }
        }

        /// <summary>Runs frames until the condition holds; false if it never does.</summary>
        public bool Until(Func<bool> condition, int maxFrames = 3000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                    return true;
                Game.Tick();
            }
            return condition();
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game.Tick();
        }

        /// <summary>Feeds console lines and runs until all of them have been played.</summary>
        public void Input(params string[] lines)
        {
            ConsoleInput.Feed(lines);
            Until(() => ConsoleInput.Idle);
        }

        /// <summary>Skips the logos and waits until the main menu takes input.</summary>
        public GameDriver ToMainMenu()
        {
            Game.Tick();
            Assert.True(State("Melroto").Active);
            Input("A");
            Assert.True(Until(() => State("Splash").Active));
            Input("A");
            Assert.True(Until(() => State("Menu").Active && Settled));
            Frames(2);
            return this;
        }

        public string SavePath(string file)
        {
            return Path.Combine(SaveRoot, "Blocks", "\\" + file);
        }

        public void Dispose()
        {
            Game.Dispose();
            Guide.Reset();
            if (Directory.Exists(SaveRoot))
                Directory.Delete(SaveRoot, true);
        }
    }
}
