using System.Diagnostics;

namespace Oblatix.ManicTime.Shared.Profiling
{
    public static class TaskProfiler
    {
        /// <summary>
        /// The stopwatch started with the program.
        /// </summary>
        public static Stopwatch Stopwatch { get; private set; }

        public static void Initialize(Stopwatch stopwatch)
        {
            Stopwatch = stopwatch;
        }
    }
}
