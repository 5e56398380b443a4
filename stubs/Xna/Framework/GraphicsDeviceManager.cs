// Stand-in for Microsoft.Xna.Framework.GraphicsDeviceManager and its event arguments (XNA 3.1).
using System;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Creates a GraphicsDevice on first use and raises PreparingDeviceSettings then and on each
    /// ApplyChanges; the preferred sizes, full-screen and multisampling settings are not passed to
    /// the device.
    /// </summary>
    public class GraphicsDeviceManager : IDisposable
    {
        readonly Game game;
        GraphicsDevice device;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphicsManager = this;
        }

        public GraphicsDevice GraphicsDevice { get { CreateDevice(); return device; } }
        public bool IsFullScreen { get; set; }
        public bool PreferMultiSampling { get; set; }
        public int PreferredBackBufferWidth { get; set; } = 1280;
        public int PreferredBackBufferHeight { get; set; } = 720;
        public bool SynchronizeWithVerticalRetrace { get; set; } = true;
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        internal void CreateDevice()
        {
            if (device != null) return;
            device = new GraphicsDevice();
            Prepare();
        }

        void Prepare() => PreparingDeviceSettings?.Invoke(this,
            new PreparingDeviceSettingsEventArgs(new GraphicsDeviceInformation { PresentationParameters = device.PresentationParameters }));

        public void ApplyChanges()
        {
            if (device == null) { CreateDevice(); return; }
            Prepare();
        }

        public void Dispose() { }
    }

    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation info) { GraphicsDeviceInformation = info; }
        public GraphicsDeviceInformation GraphicsDeviceInformation { get; private set; }
    }
}
