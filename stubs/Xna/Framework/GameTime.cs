// Stand-in for Microsoft.Xna.Framework.GameTime (XNA 3.1).
using System;

namespace Microsoft.Xna.Framework
{
    /// <summary>
    /// Real times copy the game times in the two-span constructor.
    /// </summary>
    public class GameTime
    {
        public GameTime() { }
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = TotalRealTime = totalGameTime;
            ElapsedGameTime = ElapsedRealTime = elapsedGameTime;
        }
        public TimeSpan ElapsedGameTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
        public TimeSpan ElapsedRealTime { get; internal set; }
        public TimeSpan TotalRealTime { get; internal set; }
        public bool IsRunningSlowly { get; internal set; }
    }
}
