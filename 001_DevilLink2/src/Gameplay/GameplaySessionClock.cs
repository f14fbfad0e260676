/*
 * Supplies monotonic gameplay time. StopwatchClock reports seconds since it was created, and
 * GameplayTime.Read checks each reading and advances the caller's last value.
 */
using System;
using System.Diagnostics;

namespace DevilLink2.Gameplay
{
    public sealed class StopwatchClock : IMonotonicClock
    {
        public double Seconds => stopwatch.Elapsed.TotalSeconds;
        readonly Stopwatch stopwatch = Stopwatch.StartNew();
    }

    internal static class GameplayTime
    {
        internal static void Validate(double value, string name)
        {
            if (value < 0 || double.IsNaN(value) || double.IsInfinity(value))
                throw new ArgumentOutOfRangeException(name);
        }

        internal static double Read(IMonotonicClock clock, ref double previous)
        {
            double now = clock.Seconds;
            Validate(now, "clock");
            // A reading below the previous one throws, so the intervals callers compute are never
            // negative.
            if (now < previous) throw new InvalidOperationException("Clock must be monotonic.");
            previous = now;
            return now;
        }
    }
}
