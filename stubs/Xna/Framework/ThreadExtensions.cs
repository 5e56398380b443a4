// Stand-in for the Xbox 360 Thread.SetProcessorAffinity (does nothing on this machine).
using System.Threading;

namespace Microsoft.Xna.Framework
{
    public static class ThreadExtensions
    {
        public static void SetProcessorAffinity(this Thread thread, params int[] hardwareThreads) { }
    }
}
