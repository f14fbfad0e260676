/*
 * Defines reward statuses and the RewardResult returned with them. A result built from a record
 * takes its Number and Reward from that record and ignores the separate arguments. Without a
 * record, both come from the arguments, and the remaining ticket count is always taken exactly as
 * given.
 */
namespace DevilLink2.Gameplay
{
    public enum RewardStatus
    {
        Success, AlreadyClaimed, ClockRolledBack, InsufficientTickets, CoinOverflow,
        InventoryOverflow, InvalidOperationId, DuplicateOperation, OperationFailed
    }

    public sealed class RewardResult
    {
        public RewardStatus Status { get; private set; }
        public bool Succeeded { get { return Status == RewardStatus.Success; } }
        public RewardOperationRecord Record { get; private set; }
        public int Number { get; private set; }
        public RewardDefinition Reward { get; private set; }
        public long RemainingTickets { get; private set; }
        public string Error { get; private set; }

        public RewardResult(RewardStatus status, long tickets, RewardOperationRecord record = null,
            int number = 0, RewardDefinition reward = null, string error = null)
        {
            Status = status; RemainingTickets = tickets; Record = record;
            Number = record == null ? number : record.Number;
            Reward = record == null ? reward : record.Reward;
            Error = error;
        }
    }
}
