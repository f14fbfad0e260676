using System;
using DevilLink2.Core;

namespace DevilLink2.Gameplay
{
    /// <summary>Result of a non-card item operation.</summary>
    public sealed class ItemUseResult
    {
        public ItemUseStatus Status { get; }
        public bool Succeeded => Status == ItemUseStatus.Success;
        public HintInfo Hint { get; }
        public string Error { get; }

        public ItemUseResult(ItemUseStatus status, HintInfo hint = null, string error = null)
        { Status = status; Hint = hint; Error = error; }
    }

    /// <summary>Consumes Hint and Shuffle only after effects are valid and successful.</summary>
    public sealed class ItemUseService
    {
        private readonly GameFlowController flow;
        private readonly BoardMoveFinder moves = new BoardMoveFinder();
        private readonly Random random;

        /// <summary>Raised after a hint reveals a move.</summary>
        public event Action<HintInfo> HintRequested;

        /// <summary>Creates a service.</summary>
        public ItemUseService(GameFlowController flow, Random random = null)
        {
            this.flow = flow ?? throw new ArgumentNullException(nameof(flow));
            this.random = random ?? new Random();
        }

        /// <summary>Finds a move, consumes one hint, commits, then reveals the hint.</summary>
        public ItemUseResult TryUseHint() => flow.ExecuteItem(runtime =>
        {
            // Inventory is checked before searching for a move, so an empty Hint stock reports
            // InsufficientInventory even on a board with no pairs.
            if (flow.Economy.Inventory.GetCount(ItemType.Hint) == 0)
                return new ItemUseResult(ItemUseStatus.InsufficientInventory);
            if (!moves.TryFindMove(runtime.Session.Board, out var move))
                return new ItemUseResult(ItemUseStatus.NoAvailablePair);
            // The hint is built before anything is consumed, and HintRequested fires only after
            // the item is taken and the change is announced, so a failed consume never reveals a
            // move.
            var hint = new HintInfo(runtime.Session.Id, move);
            flow.Economy.ConsumeItem(ItemType.Hint);
            flow.Economy.NotifyItemUsed();
            HintRequested?.Invoke(hint);
            return new ItemUseResult(ItemUseStatus.Success, hint);
        });

        /// <summary>Uses the core's atomic shuffle operation and consumes one shuffle only on success.</summary>
        public ItemUseResult TryUseShuffle() => flow.ExecuteItem(runtime =>
        {
            if (flow.Economy.Inventory.GetCount(ItemType.Shuffle) == 0)
                return new ItemUseResult(ItemUseStatus.InsufficientInventory);
            // Consumption happens only inside the callback given to TryManualShuffle, so the
            // Shuffle count drops only if the core invokes it.
            bool ok = runtime.Interaction.TryManualShuffle(random, () =>
            {
                flow.Economy.ConsumeItem(ItemType.Shuffle);
                flow.Economy.NotifyItemUsed();
            }, out _, out string error);
            return ok ? new ItemUseResult(ItemUseStatus.Success) : new ItemUseResult(ItemUseStatus.OperationFailed, error: error);
        });

        /// <summary>Adds 30 seconds to the active timed session and consumes one Time item only when accepted.</summary>
        public ItemUseResult TryUseTime() => flow.ExecuteItem(runtime =>
        {
            // Sessions without a timer are rejected before inventory is checked, so they report
            // UnsupportedMode even with no Time items.
            if (!runtime.Timer.HasTimer) return new ItemUseResult(ItemUseStatus.UnsupportedMode);
            if (flow.Economy.Inventory.GetCount(ItemType.Time) == 0)
                return new ItemUseResult(ItemUseStatus.InsufficientInventory);
            // The Time item is consumed only after AddTime accepts the 30 seconds, so a refused
            // extension costs nothing.
            if (!runtime.AddTime(30)) return new ItemUseResult(ItemUseStatus.OperationFailed);
            flow.Economy.ConsumeItem(ItemType.Time);
            flow.Economy.NotifyItemUsed();
            return new ItemUseResult(ItemUseStatus.Success);
        });
    }
}
