// Stand-in for Microsoft.Xna.Framework.Audio (XNA 3.1): sounds keep their state and make no sound.
using System;

namespace Microsoft.Xna.Framework.Audio
{
    /// <summary>
    /// Sounds here only record calls and state; nothing is heard.
    /// </summary>
    public enum SoundState { Playing, Paused, Stopped }

    public class SoundEffect : IDisposable
    {
        internal SoundEffect(string name) { Name = name; }
        public string Name { get; private set; }
        public TimeSpan Duration => TimeSpan.Zero;
        public static float MasterVolume { get; set; } = 1;
        /// <summary>How many times Play was called (nothing is heard).</summary>
        public int PlayCount { get; private set; }

        public bool Play() { PlayCount++; return true; }
        public bool Play(float volume, float pitch, float pan) { PlayCount++; return true; }
        public SoundEffectInstance CreateInstance() => new SoundEffectInstance(this);
        public void Dispose() { }
    }

    public class SoundEffectInstance : IDisposable
    {
        internal SoundEffectInstance(SoundEffect effect) { Effect = effect; }
        public SoundEffect Effect { get; private set; }
        public float Volume { get; set; } = 1;
        public float Pan { get; set; }
        public float Pitch { get; set; }
        public bool IsLooped { get; set; }
        public SoundState State { get; private set; } = SoundState.Stopped;
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// State stays Playing until Stop or Dispose; in XNA a non-looped instance returns to
        /// Stopped when its sound ends.
        /// </summary>
        public void Play() => State = SoundState.Playing;
        public void Pause() { if (State == SoundState.Playing) State = SoundState.Paused; }
        public void Resume() { if (State == SoundState.Paused) State = SoundState.Playing; }
        public void Stop() => State = SoundState.Stopped;
        public void Stop(bool immediate) => State = SoundState.Stopped;
        public void Dispose() { IsDisposed = true; State = SoundState.Stopped; }
    }
}
