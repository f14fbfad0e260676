/*
 * Counts down a level's time limit in fixed 0.25 s steps, or only counts elapsed time when the
 * level has no timer. Advance carries any remainder smaller than a step into the next call. Every
 * change to the remaining time goes through SetRemaining, which marks expiry and raises the
 * events. Stop and expiry are final: afterwards Advance, Pause, Resume, penalties and added time
 * have no effect.
 */
using System;

namespace DevilLink2.Gameplay
{
    public sealed class SessionTimer
    {
        public const double StepSeconds = 0.25;
        public double InitialTime { get; private set; }
        public double RemainingTime { get; private set; }
        public double ElapsedTime { get; private set; }
        public bool HasTimer { get; private set; }
        public bool IsRunning
        {
            get { return !stopped && !IsPaused && !IsExpired; }
        }
        public bool IsPaused { get; private set; }
        public bool IsExpired { get; private set; }
        public double TimeBarMax { get; private set; }
        public bool IsLowTime
        {
            get { return HasTimer && RemainingTime <= 15; }
        }

        public event Action Expired;
        public event Action<bool> LowTimeChanged;
        public event Action<double> RemainingTimeChanged;

        private double accumulator;
        private bool stopped;

        public SessionTimer(LevelDefinition level)
        {
            if (level == null) throw new ArgumentNullException("level");
            HasTimer = level.HasTimer;
            InitialTime = TimeBarMax = RemainingTime = level.TimeLimitSeconds;
        }

        public void Advance(double seconds)
        {
            GameplayTime.Validate(seconds, "seconds");
            // Time that passes while the timer is not running is dropped, not carried over.
            if (!IsRunning) return;
            double combined = accumulator + seconds;
            GameplayTime.Validate(combined, "seconds");
            // Advance by whole 0.25 s rather than looping; very long pauses
            // remain instantaneous and deterministic under tests.
            double completedSteps = Math.Floor(combined / StepSeconds + 1e-9);
            double elapsedDelta = completedSteps * StepSeconds;
            GameplayTime.Validate(elapsedDelta, "seconds");
            // The remainder carries into the next call: Advance(0.6) uses two steps and keeps 0.1,
            // then Advance(0.2) makes 0.3, which is one step and keeps 0.05. The epsilon lets a
            // sum a hair below a whole step count as one, and Max keeps the carry from going
            // negative.
            accumulator = Math.Max(0, combined - elapsedDelta);
            if (elapsedDelta <= 0) return;
            // With a timer, elapsed time grows only by what was actually left, so it stops growing
            // once the countdown reaches zero.
            ElapsedTime += HasTimer ? Math.Min(RemainingTime, elapsedDelta) : elapsedDelta;
            if (HasTimer) SetRemaining(Math.Max(0, RemainingTime - elapsedDelta));
        }
        public void Pause() { if (!stopped && !IsExpired) IsPaused = true; }
        public void Resume() { if (!stopped && !IsExpired) IsPaused = false; }
        public void Stop() { stopped = true; IsPaused = false; }

        public bool ApplyInvalidMatchPenalty()
        {
            // The three-second penalty applies even while paused and can expire the timer.
            if (!HasTimer || stopped || IsExpired) return false;
            SetRemaining(Math.Max(0, RemainingTime - 3));
            return true;
        }

        public bool AddTime(double seconds)
        {
            GameplayTime.Validate(seconds, "seconds");
            if (!HasTimer || stopped || IsExpired || seconds == 0) return false;
            double nextRemaining = RemainingTime + seconds;
            GameplayTime.Validate(nextRemaining, "seconds");
            // Added time can raise the bar's maximum above the initial limit but never lowers it.
            TimeBarMax = Math.Max(TimeBarMax, nextRemaining);
            SetRemaining(nextRemaining);
            return true;
        }

        private void SetRemaining(double value)
        {
            bool lowBefore = IsLowTime;
            RemainingTime = value;
            // Expiry happens only at exactly zero, which callers reach by clamping with Math.Max,
            // and the IsExpired check makes it happen once. State is set before any event fires;
            // the events run in the order remaining, low-time, expired.
            bool expired = value == 0 && !IsExpired;
            if (expired)
            {
                IsExpired = true; stopped = true; IsPaused = false;
            }
            if (RemainingTimeChanged != null) RemainingTimeChanged(value);
            if (lowBefore != IsLowTime && LowTimeChanged != null) LowTimeChanged(IsLowTime);
            if (expired && Expired != null) Expired();
        }
    }
}
