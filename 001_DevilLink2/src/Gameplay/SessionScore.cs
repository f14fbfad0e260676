/*
 * Scores matches with a combo multiplier that lapses once more than ComboWindowSeconds pass
 * without a match, and adds a one-time clear bonus. Time comes from the monotonic clock through
 * GameplayTime.Read. Reading ComboCount or ComboRemainingTime runs Update and can itself raise
 * ComboChanged. After CompleteClear or EndWithoutBonus, further matches and bonuses score nothing.
 */
using System;

namespace DevilLink2.Gameplay
{
    public sealed class SessionScore
    {
        public const double ComboWindowSeconds = 4;
        private readonly IMonotonicClock clock;
        private double lastRead;
        private double lastMatch;
        private bool finished;
        private int comboCount;

        public long TotalScore { get; private set; }
        public int ComboCount { get { Update(); return comboCount; } }
        public int CurrentMultiplier
        {
            get { return Math.Min(ComboCount, 5); }
        }
        public bool IsInCombo
        {
            get { return ComboCount > 0; }
        }

        public double ComboRemainingTime
        {
            get
            {
                Update();
                return comboCount == 0 ? 0 : Math.Max(0, ComboWindowSeconds - (lastRead - lastMatch));
            }
        }
        public int ClearBonus { get; private set; }

        public event Action<int> MatchScored;
        public event Action<int> ClearBonusAwarded;
        public event Action ComboChanged;

        public SessionScore(IMonotonicClock clock)
        {
            if (clock == null) throw new ArgumentNullException("clock");
            this.clock = clock;
            GameplayTime.Read(clock, ref lastRead);
        }

        public void Update()
        {
            double now = GameplayTime.Read(clock, ref lastRead);
            if (comboCount > 0 && now - lastMatch > ComboWindowSeconds)
            {
                comboCount = 0; if (ComboChanged != null) ComboChanged();
            }
        }

        public int RegisterMatch()
        {
            if (finished) return 0;
            Update();
            comboCount = comboCount + 1;
            lastMatch = lastRead;
            // Each match is worth 100 per combo step, up to five: 100, 200, 300, 400, then 500 for
            // every later match in the chain.
            int points = 100 * Math.Min(comboCount, 5);
            TotalScore = TotalScore + points;
            if (ComboChanged != null) ComboChanged();
            if (MatchScored != null) MatchScored(points);
            return points;
        }

        public int CompleteClear(bool hasTimer, double remainingTime)
        {
            // Validation runs before the finished check, so invalid input throws even after the
            // session has ended.
            GameplayTime.Validate(remainingTime, "remainingTime");
            if (finished) return 0;
            // With a timer, each started second that is left adds 10: 12.3 s rounds up to 13,
            // giving 1130. Overflow throws instead of wrapping.
            int bonus = checked(1000 + (hasTimer ? checked((int)Math.Ceiling(remainingTime) * 10) : 0));
            finished = true; ClearBonus = bonus; TotalScore = TotalScore + bonus;
            if (ClearBonusAwarded != null) ClearBonusAwarded(bonus);
            return bonus;
        }

        public void EndWithoutBonus()
        {
            finished = true;
        }
    }
}
