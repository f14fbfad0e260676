/*
 * Records coin movements and grants once-per-UTC-day check-in rewards on top of a PlayerEconomy.
 * CoinTransaction validates a single signed coin movement. CoinLedger keeps the latest 200
 * transactions, newest first, and derives its income and expense totals from those entries alone.
 * DailyCheckInService compares the clock's UTC date with the economy's last check-in date and
 * hands granting to the economy, holding economy.SyncRoot so that status checks and claims do not
 * interleave with other economy work.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DevilLink2.Core;

namespace DevilLink2.Gameplay
{
    public sealed class SystemUtcClock : IUtcClock { public DateTimeOffset UtcNow => DateTimeOffset.UtcNow; }
    public sealed class CoinTransaction
    {
        public Guid Id { get; } public long Delta { get; } public CoinCategory Category { get; }
        public DateTimeOffset TimestampUtc { get; } public string Description { get; }
        public CoinTransaction(Guid id, long delta, CoinCategory category, DateTimeOffset timestampUtc, string description)
        {
            // Shop purchases must carry a negative delta and every other category a positive one.
            // A zero delta, long.MinValue, an empty id and an undefined category are all rejected.
            if (id == Guid.Empty || delta == 0 || delta == long.MinValue || !Enum.IsDefined(typeof(CoinCategory), category) || (category == CoinCategory.ShopPurchase ? delta >= 0 : delta <= 0)) throw new ArgumentException("Invalid coin transaction.");
            Id = id; Delta = delta; Category = category; TimestampUtc = timestampUtc.ToUniversalTime(); Description = description ?? "";
        }
    }
    public sealed class CoinLedger
    {
        public const int Capacity = 200;
        readonly List<CoinTransaction> entries = new List<CoinTransaction>();
        public IReadOnlyList<CoinTransaction> Entries => entries.AsReadOnly();
        /// <summary>
        /// Totals cover only the retained entries, so trimmed transactions stop counting. The sums
        /// are taken in decimal, so even 200 extreme deltas cannot overflow.
        /// </summary>
        public decimal Income => entries.Where(t => t.Delta > 0).Sum(t => (decimal)t.Delta);
        public decimal Expenses => entries.Where(t => t.Delta < 0).Sum(t => -(decimal)t.Delta);
        internal void Append(CoinTransaction transaction)
        {
            // Entries stay in descending timestamp order, and among equal timestamps the latest
            // appended comes first. Example: with 10:00 and 09:00 stored, a 09:30 entry finds
            // 09:00 at index 1 and lands between them; an entry older than all of them gets -1 and
            // is appended at the end.
            int insert = entries.FindIndex(t => t.TimestampUtc <= transaction.TimestampUtc);
            entries.Insert(insert < 0 ? entries.Count : insert, transaction);
            // Trimming drops the oldest entry, which is the one just inserted if it is older than
            // all 200 retained.
            if (entries.Count > Capacity) entries.RemoveAt(entries.Count - 1);
        }
    }

    public sealed class CheckInStatus
    {
        public int Day { get; } public RewardDefinition Reward => RewardCatalog.Daily(Day);
        public RewardStatus Status { get; } public bool CanClaim => Status == RewardStatus.Success;
        internal CheckInStatus(int day, RewardStatus status) { Day = day; Status = status; }
    }

    public sealed class DailyCheckInService
    {
        readonly PlayerEconomy economy; readonly IUtcClock clock;
        public DailyCheckInService(PlayerEconomy economy, IUtcClock clock = null) { this.economy = economy ?? throw new ArgumentNullException(nameof(economy)); this.clock = clock ?? economy.UtcClock; }
        /// <summary>
        /// Compares UTC calendar dates. A later day is claimable, the same day is already claimed,
        /// and an earlier one (clock behind the last claim) is a clock rolled back.
        /// </summary>
        RewardStatus Available(DateTime today) { DateTime? last = economy.Rewards.LastCheckInDateUtc; return last == null || today > last.Value ? RewardStatus.Success : today == last.Value ? RewardStatus.AlreadyClaimed : RewardStatus.ClockRolledBack; }
        /// <summary>
        /// A claimable date is also checked against the economy's capacity for the next day's
        /// reward. Any exception is reported as OperationFailed instead of propagating.
        /// </summary>
        public CheckInStatus GetCheckInStatus() { lock (economy.SyncRoot) { try { var status = Available(clock.UtcNow.UtcDateTime.Date); if (status == RewardStatus.Success) status = economy.RewardCapacity(RewardCatalog.Daily(economy.Rewards.NextCheckInDay)); return new CheckInStatus(economy.Rewards.NextCheckInDay, status); } catch (Exception) { return new CheckInStatus(economy.Rewards.NextCheckInDay, RewardStatus.OperationFailed); } } }
        public RewardResult TryClaimDailyReward(Guid operationId) { lock (economy.SyncRoot) {
                // A known operationId returns its earlier outcome before the clock or the date is
                // consulted. A stored outcome without a Record is rebuilt with the current ticket
                // count.
                int day = economy.Rewards.NextCheckInDay; var replay = economy.CheckRewardOperation(operationId); if (replay != null) return replay.Record == null ? new RewardResult(replay.Status, economy.SpinTickets, null, day, RewardCatalog.Daily(day), null) : replay; DateTimeOffset now; RewardStatus status;
                try { now = clock.UtcNow; } catch (Exception e) { return new RewardResult(RewardStatus.OperationFailed, economy.SpinTickets, null, day, RewardCatalog.Daily(day), e.Message); }
                status = Available(now.UtcDateTime.Date); if (status != RewardStatus.Success) return new RewardResult(status, economy.SpinTickets, null, day, RewardCatalog.Daily(day), null);
                return economy.ApplyReward(operationId, RewardOperationKind.DailyCheckIn, day, now, false); } }
    }
}
