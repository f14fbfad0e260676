/*
 * Declares two clocks: monotonic seconds, as used by SessionScore, and UTC now.
 */
using System;

namespace DevilLink2.Gameplay
{
    public interface IMonotonicClock { double Seconds { get; } }
    public interface IUtcClock { DateTimeOffset UtcNow { get; } }
}
