/*
 * Runs one initialized session against a monotonic clock by combining its timer, score and board
 * interaction. Every public call first runs Update, which measures elapsed clock time and feeds it
 * to the score, the timer and, while play is live, the interaction's match lock. Interaction and
 * timer events set the terminal flags: a clear awards the bonus, expiry raises TimedOut, and a
 * failure stores Error. Once any flag is set, clicks, pauses and added time are ignored.
 */
using System;
using System.Collections.Generic;
using DevilLink2.Core;
using DevilLink2.Interaction;

namespace DevilLink2.Gameplay
{
    public sealed class GameSessionRuntime : IDisposable
    {
        public GameSession Session { get; }
        public SessionTimer Timer { get; }
        public SessionScore Score { get; }
        public BoardInteractionState Interaction { get; }
        public bool IsCleared { get; private set; }
        public bool IsTimedOut { get; private set; }
        public bool IsPaused => Timer.IsPaused;
        public bool IsFinished => IsCleared || IsTimedOut || Error != null;
        public string Error { get; private set; }

        public event Action TimedOut;
        public event Action<int> ClearBonusAwarded;

        /// <summary>
        /// Holds the ids of tiles already scored, so a pair reported twice is not scored twice.
        /// </summary>
        readonly HashSet<int> scoredTileIds = new HashSet<int>();
        readonly IMonotonicClock clock;
        double lastRead;
        bool disposed;

        public GameSessionRuntime(GameSession session, IMonotonicClock clock)
        {
            Session = session ?? throw new ArgumentNullException(nameof(session));
            if (!session.IsInitialized) throw new ArgumentException("Initialize the session first.", nameof(session));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            // Seeds lastRead with the current time so that the first Update measures its interval
            // from construction.
            GameplayTime.Read(clock, ref lastRead);
            Timer = new SessionTimer(session.Definition);
            Score = new SessionScore(clock);
            Interaction = new BoardInteractionState(session.Board, session.RandomSeed);
            Timer.Expired += OnExpired;
            Interaction.Matched += OnMatched;
            Interaction.InvalidMatch += OnInvalid;
            Interaction.BoardCleared += OnCleared;
            Interaction.Failed += OnFailed;
            Interaction.Initialize();
        }

        public void Update()
        {
            if (disposed) return;
            double previous = lastRead;
            double now = GameplayTime.Read(clock, ref lastRead);
            Score.Update();
            Timer.Advance(now - previous);
            // The match lock only counts down while the run is live, so a pause freezes it.
            if (!IsPaused && !IsTimedOut && Error == null) Interaction.Advance(now - previous);
        }

        public TileClickResult Click(int row, int column)
        {
            // Updating first brings expiry and the match lock up to date before the click is
            // judged.
            Update();
            if (disposed || IsFinished || Timer.IsExpired || IsPaused)
                return TileClickResult.Ignored;
            return Interaction.Click(row, column);
        }

        public void Pause()
        {
            Update();
            if (!disposed && !IsFinished) Timer.Pause();
        }

        public void Resume()
        {
            Update();
            if (!disposed && !IsFinished) Timer.Resume();
        }

        public bool AddTime(double seconds)
        {
            Update();
            return !disposed && !IsFinished && Timer.AddTime(seconds);
        }

        void OnInvalid(Tile first, Tile second)
        {
            if (!disposed && !IsFinished && !IsPaused) Timer.ApplyInvalidMatchPenalty();
        }

        void OnMatched(PairMatch match)
        {
            if (disposed || IsFinished || Timer.IsExpired || IsPaused
                || scoredTileIds.Contains(match.First.Id) || scoredTileIds.Contains(match.Second.Id))
                return;
            scoredTileIds.Add(match.First.Id);
            scoredTileIds.Add(match.Second.Id);
            // The match that removes the last tiles settles the clear here. The later BoardCleared
            // event then finds the run finished and does nothing, so the bonus is awarded once.
            bool cleared = Session.Board.RemainingTileCount == 0;
            if (cleared)
            {
                IsCleared = true;
                Timer.Stop();
            }
            // The final match is registered before AwardClear, and the timer is already stopped,
            // so the bonus reads the remaining time at the moment of clearing.
            Score.RegisterMatch();
            if (cleared) AwardClear();
        }

        void OnCleared()
        {
            if (disposed || IsFinished || Timer.IsExpired) return;
            IsCleared = true;
            Timer.Stop();
            AwardClear();
        }

        void AwardClear()
        {
            var bonus = Score.CompleteClear(Timer.HasTimer, Timer.RemainingTime);
            if (bonus > 0) ClearBonusAwarded?.Invoke(bonus);
        }

        void OnExpired()
        {
            if (disposed || IsFinished) return;
            IsTimedOut = true;
            Score.EndWithoutBonus();
            TimedOut?.Invoke();
        }

        void OnFailed(string error)
        {
            // The error is stored without raising an event; callers see it through Error and
            // IsFinished.
            if (IsFinished) return;
            Error = error;
            Timer.Stop();
            Score.EndWithoutBonus();
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            Timer.Stop();
            Score.EndWithoutBonus();
            Timer.Expired -= OnExpired;
            Interaction.Matched -= OnMatched;
            Interaction.InvalidMatch -= OnInvalid;
            Interaction.BoardCleared -= OnCleared;
            Interaction.Failed -= OnFailed;
            // Clicking the selected tile again clears the selection through Interaction's own
            // path, if Interaction still accepts clicks.
            if (Interaction.Selected != null)
                Interaction.Click(Interaction.Selected.Row, Interaction.Selected.Column);
        }
    }
}
