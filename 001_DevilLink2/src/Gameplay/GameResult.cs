/*
 * Immutable snapshot of a finished run, built when a session is won or lost: session identity,
 * level, score, timer figures and the rewards actually paid.
 */
using System;

namespace DevilLink2.Gameplay
{
    public sealed class GameResult
    {
        public Guid SessionId { get; }
        public GameMode GameMode { get; }
        public int LevelNumber { get; }
        public GameOutcome Outcome { get; }
        public long FinalScore { get; }
        public int ClearBonusScore { get; }
        public bool HasTimer { get; }
        public double InitialTime { get; }
        public double RemainingTime { get; }
        public double ElapsedTime { get; }
        public int CoinReward { get; }
        public int SpinTicketReward { get; }
        /// <summary>
        /// A result exists only after settlement, so this value is constant.
        /// </summary>
        public bool IsSettled => true;
        public VictoryRewardStatus RewardStatus { get; }
        public bool RewardCapacityExceeded => Outcome == GameOutcome.Victory && RewardStatus == VictoryRewardStatus.CapacityExceeded;

        internal GameResult(GameSessionRuntime runtime, GameOutcome outcome,
            VictoryRewardStatus rewardStatus = VictoryRewardStatus.Granted)
        {
            var definition = runtime.Session.Definition;
            SessionId = runtime.Session.Id;
            GameMode = definition.Mode;
            LevelNumber = definition.Level;
            Outcome = outcome;
            RewardStatus = rewardStatus;
            FinalScore = runtime.Score.TotalScore;
            ClearBonusScore = runtime.Score.ClearBonus;
            HasTimer = definition.HasTimer;
            // Timer values are read at construction, after Complete has stopped the timer.
            InitialTime = runtime.Timer.InitialTime;
            RemainingTime = runtime.Timer.RemainingTime;
            ElapsedTime = runtime.Timer.ElapsedTime;
            // Rewards appear only for a victory whose reward was granted. A defeat, or a victory
            // refused for capacity, shows zero coins and tickets even though the level defines
            // them.
            CoinReward = outcome == GameOutcome.Victory && rewardStatus == VictoryRewardStatus.Granted
                ? definition.ClearCoinReward : 0;
            SpinTicketReward = outcome == GameOutcome.Victory && rewardStatus == VictoryRewardStatus.Granted
                ? definition.ClearTicketReward : 0;
        }
    }
}
