// Stand-in for Microsoft.Xna.Framework.IGameComponent, GameComponent and GameComponentCollection (XNA 3.1).
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// GameComponent here implements no IUpdateable and raises no change events.
    /// </summary>
    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameComponent : IGameComponent, IDisposable
    {
        public GameComponent(Game game) { Game = game; }
        public Game Game { get; private set; }
        public bool Enabled { get; set; } = true;
        public int UpdateOrder { get; set; }
        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { }
    }

    public sealed class GameComponentCollection : Collection<IGameComponent> { }
}
