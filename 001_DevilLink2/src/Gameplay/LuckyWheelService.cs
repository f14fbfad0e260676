/*
 * Decides whether the player may spin the wheel today and performs a spin through PlayerEconomy.
 * Availability compares the clock's UTC calendar date with the economy's last free-spin date. A
 * later date grants the free spin; otherwise a ticket is needed. An earlier date is reported as a
 * clock rollback when no ticket is available. Every status read and spin runs under the economy's
 * SyncRoot, so the random source and the reward state are used only while that lock is held.
 */
using System;

namespace DevilLink2.Gameplay
{
    /// <summary>Lucky wheel display availability.</summary>
    public sealed class WheelStatus
    {
        public bool HasFreeSpin { get; }
        public bool ClockRolledBack { get; }
        public long Tickets { get; }
        public bool CanSpin => Status == RewardStatus.Success && (HasFreeSpin || Tickets > 0);
        public RewardStatus Status { get; }
        internal WheelStatus(bool free, bool rollback, long tickets, RewardStatus status)
        { HasFreeSpin=free; ClockRolledBack=rollback; Tickets=tickets; Status=status; }
    }

    /// <summary>Uniform eight-sector wheel using one durable daily free spin.</summary>
    public sealed class LuckyWheelService
    {
        private readonly PlayerEconomy economy;
        private readonly IUtcClock clock;
        private readonly Random random;

        /// <summary>Creates the service; clock defaults to the economy's clock.</summary>
        public LuckyWheelService(PlayerEconomy economy, Random random = null, IUtcClock clock = null)
        { this.economy = economy ?? throw new ArgumentNullException(nameof(economy)); this.clock = clock ?? economy.UtcClock; this.random = random ?? new Random(); }

        private WheelStatus StatusAt(DateTime today)
        {
            var last = economy.Rewards.LastFreeSpinDateUtc;
            // Example: if the last free spin is recorded on the current UTC date, free and
            // rollback are both false. With 0 tickets the status is InsufficientTickets; with 2
            // tickets it is Success and the spin is paid by a ticket.
            bool free = last == null || today > last.Value;
            bool rollback = last != null && today < last.Value;
            // ClockRolledBack is reported only when there is neither a free spin nor a ticket, so
            // a player holding tickets can still spin after the clock moves back.
            return new WheelStatus(free, rollback, economy.SpinTickets, free || economy.SpinTickets > 0 ? RewardStatus.Success : (rollback ? RewardStatus.ClockRolledBack : RewardStatus.InsufficientTickets));
        }

        /// <summary>Returns current wheel availability from one consistent attempt.</summary>
        public WheelStatus GetWheelStatus()
        {
            lock (economy.SyncRoot)
            {
                try { var now=clock.UtcNow; return StatusAt(now.UtcDateTime.Date); }
                catch (Exception) { return new WheelStatus(false, false, economy.SpinTickets, RewardStatus.OperationFailed); }
            }
        }

        /// <summary>Spins with the requested durable operation identifier.</summary>
        public RewardResult TrySpin(Guid operationId)
        {
            lock (economy.SyncRoot)
            {
                // A reused operation id returns the stored result before the clock or random
                // source is touched, so a retry does not spin again.
                var duplicate = economy.CheckRewardOperation(operationId); if (duplicate != null) return duplicate;
                DateTimeOffset now;
                int sector;
                bool useTicket;
                try
                {
                    now=clock.UtcNow; var first=StatusAt(now.UtcDateTime.Date); if (!first.CanSpin) return new RewardResult(first.Status, economy.SpinTickets);
                    useTicket=!first.HasFreeSpin;
                    sector=random.Next(RewardCatalog.WheelSectorCount);
                    if (sector < 0 || sector >= RewardCatalog.WheelSectorCount) throw new InvalidOperationException("Random source returned an invalid sector.");
                }
                catch (Exception ex) { return new RewardResult(RewardStatus.OperationFailed, economy.SpinTickets, null, 0, null, ex.Message); }
                var second=StatusAt(now.UtcDateTime.Date); if (!second.CanSpin) return new RewardResult(second.Status, economy.SpinTickets); useTicket=!second.HasFreeSpin;
                // Next returns 0 to 7 while the catalog numbers sectors 1 to 8, so a draw of 0
                // applies sector 1 (500 coins).
                return economy.ApplyReward(operationId,RewardOperationKind.WheelSpin,sector+1,now,useTicket);
            }
        }
    }
}
