using System;
using System.Collections.Generic;

namespace DevilLink2.Gameplay
{
    /// <summary>One daily-check-in or wheel reward; non-coin rewards request one item each.</summary>
    public sealed class RewardDefinition
    {
        public RewardKind Kind { get; }
        public int Amount { get; }
        /// <summary>
        /// Amount is not validated here; the internal constructor limits instances to this catalog.
        /// </summary>
        internal RewardDefinition(RewardKind kind, int amount) { Kind=kind; Amount=amount; }
    }

    /// <summary>Authoritative 7-day calendar and eight-sector wheel.</summary>
    public static class RewardCatalog
    {
        /// <summary>Number of daily check-in rewards in the repeating 7-day cycle.</summary>
        public const int CheckInDays = 7;
        /// <summary>Number of visual and random sectors on the lucky wheel.</summary>
        public const int WheelSectorCount = 8;
        /// <summary>Uniform probability of each wheel sector (one eighth).</summary>
        public const double WheelSectorProbability = 0.125;
        /// <summary>
        /// Position is day minus one, so day 1 gives 300 coins and day 7 gives 2,000.
        /// </summary>
        private static readonly IReadOnlyList<RewardDefinition> daily = Array.AsReadOnly(new[] {
            new RewardDefinition(RewardKind.Coins,300),new RewardDefinition(RewardKind.Hint,1),
            new RewardDefinition(RewardKind.Coins,600),new RewardDefinition(RewardKind.Shuffle,1),
            new RewardDefinition(RewardKind.Coins,1_000),new RewardDefinition(RewardKind.Time,1),
            new RewardDefinition(RewardKind.Coins,2_000)});
        /// <summary>
        /// Position is sector minus one; reordering changes which reward each random result pays.
        /// </summary>
        private static readonly IReadOnlyList<RewardDefinition> wheel = Array.AsReadOnly(new[] {
            new RewardDefinition(RewardKind.Coins,500),new RewardDefinition(RewardKind.Coins,800),
            new RewardDefinition(RewardKind.Hint,1),new RewardDefinition(RewardKind.Coins,1_000),
            new RewardDefinition(RewardKind.Coins,1_500),new RewardDefinition(RewardKind.Shuffle,1),
            new RewardDefinition(RewardKind.Coins,3_000),new RewardDefinition(RewardKind.Time,1)});
        /// <summary>Reward awarded for each seven-day calendar day in order.</summary>
        public static IReadOnlyList<RewardDefinition> DailyRewards => daily;
        /// <summary>Reward for each wheel sector in order.</summary>
        public static IReadOnlyList<RewardDefinition> WheelRewards => wheel;

        /// <summary>Returns the reward for the requested day number from one through seven inclusive.</summary>
        public static RewardDefinition Daily(int day)
        {
            if (day < 1 || day > CheckInDays) throw new ArgumentOutOfRangeException(nameof(day));
            // Day numbers are 1-based; index 0 is day 1.
            return daily[day - 1];
        }

        /// <summary>Returns the reward for the requested sector from one through eight inclusive.</summary>
        public static RewardDefinition Wheel(int sector)
        {
            if (sector < 1 || sector > WheelSectorCount) throw new ArgumentOutOfRangeException(nameof(sector));
            // Sector numbers are 1-based; sector 8 gives one Time item.
            return wheel[sector - 1];
        }
    }

    /// <summary>Immutable daily or wheel receipt with caller-provided operation identifier.</summary>
    public sealed class RewardOperationRecord
    {
        public Guid Id { get; }
        public RewardOperationKind Kind { get; }
        public int Number { get; }
        public RewardDefinition Reward { get; }
        public DateTimeOffset TimestampUtc { get; }
        public bool UsedTicket { get; }

        /// <summary>True when a wheel spin used the daily free spin instead of a ticket.</summary>
        public bool UsedFreeSpin => Kind == RewardOperationKind.WheelSpin && !UsedTicket;

        /// <summary>Authoritative spin tickets after this receipt was applied.</summary>
        public long RemainingTicketsAfter { get; }

        public RewardOperationRecord(Guid id, RewardOperationKind kind, int number,
            DateTimeOffset timestampUtc, bool usedTicket, long remainingTicketsAfter)
        {
            // A check-in receipt can never record a ticket use. The number is validated by the
            // catalog lookup below, which throws for values outside the range.
            if (id == Guid.Empty || !Enum.IsDefined(typeof(RewardOperationKind), kind)
                || timestampUtc == DateTimeOffset.MinValue || remainingTicketsAfter < 0
                || (kind == RewardOperationKind.DailyCheckIn && usedTicket))
                throw new ArgumentException("Invalid reward receipt.");
            Reward = kind == RewardOperationKind.DailyCheckIn ? RewardCatalog.Daily(number) : RewardCatalog.Wheel(number);
            // The timestamp is normalized to a zero UTC offset, so stored receipts compare
            // consistently.
            Id=id;Kind=kind;Number=number;TimestampUtc=timestampUtc.ToUniversalTime();UsedTicket=usedTicket;
            RemainingTicketsAfter=remainingTicketsAfter;
        }
    }
}
