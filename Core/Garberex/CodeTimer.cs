using System;
using System.Diagnostics;

namespace Garberex
{
    public static class CodeTimer
    {
        /// <summary>Runs action iterations times and prints one line with the name, the time and the collections made.</summary>
        public static void TimeLine(string name, int iterations, Action<int> action)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            int gen0 = GC.CollectionCount(0);
            Stopwatch watch = Stopwatch.StartNew();
            for (int i = 0; i < iterations; i++) action(i);
            watch.Stop();
            Console.WriteLine("{0,-10}\t{1,8:N0} ms\tGen0: {2}", name, watch.ElapsedMilliseconds, GC.CollectionCount(0) - gen0);
        }
    }
}
