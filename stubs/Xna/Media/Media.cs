// Stand-in for Microsoft.Xna.Framework.Media (XNA 3.1): the media player keeps its state and makes no sound.
using System;

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    public sealed class Song : IDisposable
    {
        internal Song(string name) { Name = name; }
        public string Name { get; private set; }
        /// <summary>
        /// Always zero, unlike XNA's actual song length; with no playback a song never ends, so
        /// State stays Playing until Pause or Stop.
        /// </summary>
        public TimeSpan Duration => TimeSpan.Zero;
        public void Dispose() { }
    }

    public static class MediaPlayer
    {
        static float volume = 1;
        public static float Volume { get => volume; set => volume = Math.Clamp(value, 0f, 1f); }
        public static bool IsRepeating { get; set; }
        public static bool IsMuted { get; set; }
        public static MediaState State { get; private set; } = MediaState.Stopped;
        /// <summary>The song last given to Play.</summary>
        public static Song Song { get; private set; }

        public static void Play(Song song) { Song = song; State = MediaState.Playing; }
        public static void Pause() { if (State == MediaState.Playing) State = MediaState.Paused; }
        public static void Resume() { if (State == MediaState.Paused) State = MediaState.Playing; }
        public static void Stop() => State = MediaState.Stopped;
    }
}
