/*
 * Holds the player's coins, spin tickets, item inventory, coin ledger and reward history, and
 * applies changes as idempotent operations keyed by a Guid. One processed set covers purchase ids,
 * credit ids, reward operation ids and game session ids, so an id used by any of these is refused
 * by all of them. Most entry points take SyncRoot themselves. CheckRewardOperation and ApplyReward
 * instead expect the caller, such as LuckyWheelService.TrySpin, to hold it, so the availability
 * check and the commit happen under one lock. Purchases, credits and rewards raise
 * PersistentStateChanged; victory grants do not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevilLink2.Core;

namespace DevilLink2.Gameplay
{
    /// <summary>
    /// Coordinates coins, spin tickets, inventory, and the operation ledger.
    /// Callers that combine several economy operations should hold SyncRoot.
    /// </summary>
    public sealed class PlayerEconomy
    {
        private readonly HashSet<Guid> processed = new HashSet<Guid>();
        private readonly IUtcClock clock;
        internal IUtcClock UtcClock => clock;
        internal object SyncRoot { get; } = new object();

        public RewardState Rewards { get; }

        /// <summary>Ledger of committed coin transactions.</summary>
        public CoinLedger Ledger { get; } = new CoinLedger();
        public long Coins { get; private set; }
        public long SpinTickets { get; private set; }
        public ItemInventory Inventory { get; }
        /// <summary>
        /// Builds a sorted copy on every read, so the list is a snapshot that later operations do
        /// not change.
        /// </summary>
        public IReadOnlyList<Guid> ProcessedTransactionIds => Array.AsReadOnly(processed.OrderBy(id => id).ToArray());

        /// <summary>Raised after a purchase, reward, or item use is committed to memory.</summary>
        public event Action<PlayerChangeKind> PersistentStateChanged;

        /// <summary>Creates economy state. Coins cannot be negative; inventory defaults are domain defaults.</summary>
        public PlayerEconomy(long coins = 2000,
            long spinTickets = 0, IUtcClock clock = null,
            ItemInventory inventory = null, IEnumerable<CoinTransaction> ledger = null,
            IEnumerable<Guid> processedIds = null, RewardState rewards = null)
        {
            if (coins < 0) throw new ArgumentOutOfRangeException(nameof(coins));
            if (spinTickets < 0) throw new ArgumentOutOfRangeException(nameof(spinTickets));
            this.clock = clock ?? new SystemUtcClock();
            Inventory = inventory ?? new ItemInventory(1, 1, 0);
            Coins = coins;
            SpinTickets = spinTickets;
            Rewards = rewards ?? new RewardState(1);
            // The ledger is walked in reverse, so entries are appended in the opposite of their
            // given order and null entries are skipped. When two entries share an id, only the one
            // later in the input is kept. Coins comes from the coins argument and is not summed
            // from the ledger.
            if (ledger != null) foreach (var transaction in ledger.Reverse()) if (transaction != null && processed.Add(transaction.Id)) Ledger.Append(transaction);
            foreach (var operation in Rewards.Operations) processed.Add(operation.Id);
            // Empty ids are dropped only from processedIds; ids from ledger entries and reward
            // operations are added as they are.
            if (processedIds != null) foreach (var id in processedIds) if (id != Guid.Empty) processed.Add(id);
        }

        /// <summary>
        /// Commit does no locking or validation; callers check the id and balances first and hold
        /// SyncRoot.
        /// </summary>
        private void Commit(CoinTransaction transaction, long coins, long tickets)
        {
            processed.Add(transaction.Id); Coins = coins; SpinTickets = tickets; Ledger.Append(transaction);
        }

        internal VictoryRewardStatus GrantVictory(GameSession session)
        {
            lock (SyncRoot)
            {
                if (processed.Contains(session.Id)) return VictoryRewardStatus.AlreadyProcessed;
                // The overflow test uses subtraction so the test itself cannot overflow. Once it
                // passes, the checked additions below cannot throw for non-negative rewards.
                if (Coins > long.MaxValue - session.Definition.ClearCoinReward
                    || SpinTickets > long.MaxValue - session.Definition.ClearTicketReward)
                {
                    // The session is still marked processed, so a repeat call returns
                    // AlreadyProcessed and no coins or tickets are ever granted for it.
                    processed.Add(session.Id);
                    return VictoryRewardStatus.CapacityExceeded;
                }
                long newCoins = checked(Coins + session.Definition.ClearCoinReward);
                long newTickets = checked(SpinTickets + session.Definition.ClearTicketReward);
                // Only the coin amount goes into the ledger; the ticket reward changes SpinTickets
                // through Commit without an entry of its own.
                var transaction = new CoinTransaction(session.Id, session.Definition.ClearCoinReward,
                    CoinCategory.LevelVictory, clock.UtcNow, session.Mode + " level " + session.Definition.Level);
                Commit(transaction, newCoins, newTickets);
                return VictoryRewardStatus.Granted;
            }
        }

        internal PurchaseStatus Purchase(ItemType type, Guid id)
        {
            lock (SyncRoot)
            {
                // Because of this check order, an undefined item type is reported before a bad or
                // duplicate id, and a full inventory is reported only once the coins suffice.
                if (!Enum.IsDefined(typeof(ItemType), type)) return PurchaseStatus.InvalidItem;
                if (id == Guid.Empty) return PurchaseStatus.InvalidTransactionId;
                if (processed.Contains(id)) return PurchaseStatus.DuplicateTransaction;
                int price = ShopService.Price(type);
                if (Coins < price) return PurchaseStatus.InsufficientCoins;
                if (!Inventory.CanAdd(type)) return PurchaseStatus.InventoryFull;
                var transaction = new CoinTransaction(id, -price, CoinCategory.ShopPurchase, clock.UtcNow, "Shop: " + type);
                Inventory.Add(type);
                Commit(transaction, Coins - price, SpinTickets);
                // The event fires while SyncRoot is still held. An exception from a handler
                // reaches the caller after the purchase is already committed.
                PersistentStateChanged?.Invoke(PlayerChangeKind.Purchase);
                return PurchaseStatus.Success;
            }
        }

        /// <summary>Idempotently credits a reward.</summary>
        public bool TryCredit(Guid id, long amount, string description)
        {
            lock (SyncRoot)
            {
                // Returns false in every rejected case without saying which: an empty id, a
                // non-positive amount, or an id already used by any operation.
                if (id == Guid.Empty || amount <= 0 || processed.Contains(id)) return false;
                long newCoins = checked(Coins + amount);
                var transaction = new CoinTransaction(id, amount, CoinCategory.Reward, clock.UtcNow, description);
                Commit(transaction, newCoins, SpinTickets);
                PersistentStateChanged?.Invoke(PlayerChangeKind.Reward);
                return true;
            }
        }

        // Caller must already hold SyncRoot.
        internal RewardResult CheckRewardOperation(Guid id)
        {
            if (id == Guid.Empty) return new RewardResult(RewardStatus.InvalidOperationId, SpinTickets);
            // A duplicate returns the stored receipt from Rewards.Find, so a retried operation
            // reports its original outcome. A null result means the id is new.
            return processed.Contains(id)
                ? new RewardResult(RewardStatus.DuplicateOperation, SpinTickets, Rewards.Find(id))
                : null;
        }

        internal RewardStatus RewardCapacity(RewardDefinition reward)
        {
            if (reward.Kind == RewardKind.Coins)
                return Coins > long.MaxValue - reward.Amount ? RewardStatus.CoinOverflow : RewardStatus.Success;
            // A non-coin kind maps to the item type one below its numeric value, so RewardKind and
            // ItemType must keep matching order. Inventory counts are int, hence the int.MaxValue
            // bound.
            var item = (ItemType)((int)reward.Kind - 1);
            return Inventory.GetCount(item) > int.MaxValue - reward.Amount ? RewardStatus.InventoryOverflow : RewardStatus.Success;
        }

        internal RewardResult ApplyReward(Guid id, RewardOperationKind kind, int number,
            DateTimeOffset now, bool useTicket)
        {
            var duplicate = CheckRewardOperation(id); if (duplicate != null) return duplicate;
            // A free spin leaves remainingTickets equal to SpinTickets; a paid spin with 3 tickets
            // records 2.
            if (useTicket && SpinTickets == 0) return new RewardResult(RewardStatus.InsufficientTickets, SpinTickets);
            RewardOperationRecord operation; CoinTransaction transaction = null;
            long newCoins = Coins;
            long remainingTickets = SpinTickets - (useTicket ? 1 : 0);
            ItemType? item = null;
            try
            {
                // The record looks up its reward by number and throws an
                // ArgumentOutOfRangeException, which is an ArgumentException, when the number is
                // outside the catalog. That case is reported as OperationFailed.
                operation = new RewardOperationRecord(id, kind, number, now, useTicket, remainingTickets);
                var reward = operation.Reward;
                var status = RewardCapacity(reward);
                if (status != RewardStatus.Success) return new RewardResult(status, SpinTickets, null, number, reward);
                if (reward.Kind == RewardKind.Coins)
                {
                    newCoins = checked(Coins + reward.Amount);
                    transaction = new CoinTransaction(id, reward.Amount, kind == RewardOperationKind.DailyCheckIn ? CoinCategory.DailyCheckIn : CoinCategory.LuckyWheel, now, kind + " " + number);
                }
                else
                {
                    item = (ItemType)((int)reward.Kind - 1);
                    if (Inventory.GetCount(item.Value) > int.MaxValue - reward.Amount)
                        return new RewardResult(RewardStatus.InventoryOverflow, SpinTickets, null, number, reward);
                }
            }
            catch (OverflowException) { return new RewardResult(RewardStatus.CoinOverflow, SpinTickets); }
            catch (ArgumentException ex)
            { return new RewardResult(RewardStatus.OperationFailed, SpinTickets, null, 0, null, ex.Message); }
            // Coin rewards go through Commit and get a ledger entry. Item rewards add Amount items
            // one at a time and update tickets and the processed set directly, with no ledger
            // entry.
            if (transaction != null) Commit(transaction, newCoins, remainingTickets);
            else { for (int i = 0; i < operation.Reward.Amount; i++) Inventory.Add(item.Value); SpinTickets = remainingTickets; processed.Add(id); }
            Rewards.Commit(operation);
            string persistenceError = null;
            var handlers = PersistentStateChanged;
            // Each handler is called separately so that one failing subscriber cannot stop the
            // others. The reward stays committed, and the last failure's message is returned
            // alongside a Success status.
            if (handlers != null) foreach (var handler in handlers.GetInvocationList())
            {
                try { ((Action<PlayerChangeKind>)handler)(PlayerChangeKind.Reward); }
                catch (Exception ex) { persistenceError = ex.Message; }
            }
            return new RewardResult(RewardStatus.Success, SpinTickets, operation, 0, null, persistenceError);
        }

        internal void ConsumeItem(ItemType type)
        {
            lock (SyncRoot)
            {
                // Throws when the inventory refuses the consume, so a caller that checked the
                // count earlier still fails if the item is gone by now.
                if (!Inventory.Consume(type)) throw new InvalidOperationException("Reserved item is no longer available.");
            }
        }

        /// <summary>
        /// NotifyItemUsed does not take SyncRoot; ItemUseService calls it right after ConsumeItem
        /// succeeds.
        /// </summary>
        internal void NotifyItemUsed() => PersistentStateChanged?.Invoke(PlayerChangeKind.ItemUsed);
    }
}
