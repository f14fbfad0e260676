/*
 * Keeps daily check-in progress, the last check-in and free-spin days, and a list of reward
 * operation records with unique Ids. The constructor normalizes dates and rejects invalid input.
 * Commit appends a record and advances the state it implies, and Find looks up a record by Id,
 * returning null when none matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevilLink2.Gameplay
{
    public sealed class RewardState
    {
        private readonly List<RewardOperationRecord> operations;

        public int NextCheckInDay { get; private set; }
        public DateTime? LastCheckInDateUtc { get; private set; }
        public DateTime? LastFreeSpinDateUtc { get; private set; }
        public IReadOnlyList<RewardOperationRecord> Operations => operations.AsReadOnly();

        public RewardState(int nextCheckInDay = 1, DateTime? lastCheckInDateUtc = null, DateTime? lastFreeSpinDateUtc = null, IEnumerable<RewardOperationRecord> operations = null)
        {
            if (nextCheckInDay < 1 || nextCheckInDay > RewardCatalog.CheckInDays) throw new ArgumentOutOfRangeException("nextCheckInDay");
            NextCheckInDay = nextCheckInDay;
            LastCheckInDateUtc = Date(lastCheckInDateUtc);
            LastFreeSpinDateUtc = Date(lastFreeSpinDateUtc);
            this.operations = operations == null
                ? new List<RewardOperationRecord>() : new List<RewardOperationRecord>(operations);
            if (this.operations.Any(o => o == null)
                || this.operations.Select(o => o.Id).Distinct().Count() != this.operations.Count)
                throw new ArgumentException("Invalid or duplicated reward receipts.", "operations");
        }

        /// <summary>
        /// Drops the time of day and labels the value UTC without converting it, so 23:00 stays on
        /// the same date whatever Kind it had.
        /// </summary>
        private static DateTime? Date(DateTime? value)
        {
            return value == null ? (DateTime?)null
                : DateTime.SpecifyKind(value.Value.Date, DateTimeKind.Utc);
        }

        internal RewardOperationRecord Find(Guid id) { return operations.Find(r => r.Id == id); }

        internal void Commit(RewardOperationRecord record)
        {
            operations.Add(record);
            if (record.Kind == RewardOperationKind.DailyCheckIn)
            {
                LastCheckInDateUtc = record.TimestampUtc.UtcDateTime.Date;
                // Advances the cycle and wraps after the last day: with CheckInDays of 7, Number 7
                // gives 7 % 7 + 1 = 1, and Number 3 gives 4.
                NextCheckInDay = record.Number % RewardCatalog.CheckInDays + 1;
            }
            else if (!record.UsedTicket) LastFreeSpinDateUtc = record.TimestampUtc.UtcDateTime.Date;
        }
    }
}
