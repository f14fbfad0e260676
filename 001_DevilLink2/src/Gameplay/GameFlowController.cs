/*
 * Drives play sessions through a state machine of Ready, Running, Paused, Victory, Defeat and
 * Abandoned. Public commands go through Execute, which refuses calls after disposal or while
 * another command runs, so event handlers cannot re-enter. Each runtime is created paused and
 * started by Start. Complete turns the runtime's clear-bonus and time-out events into a
 * GameResult, granting the victory reward and recording progress. Restart, retry and next level
 * swap in a freshly generated runtime; returning to the lobby disposes the runtime and ends the
 * flow.
 */
using System;
using DevilLink2.Core;
using DevilLink2.Interaction;

namespace DevilLink2.Gameplay
{
    public sealed class GameFlowController : IDisposable
    {
        public GameFlowState State { get; private set; } = GameFlowState.Ready;
        public GameSessionRuntime Runtime { get; private set; }
        public ModeProgress Progress { get; }
        public PlayerEconomy Economy { get; }
        public ItemUseService Items { get; }
        public GameResult Result { get; private set; }

        public event Action<GameFlowState, GameFlowState> StateChanged;
        public event Action<GameSessionRuntime> SessionChanged;
        public event Action<GameResult> Settled;
        public event Action LobbyRequested;

        readonly GameSessionFactory factory = new GameSessionFactory();
        readonly IMonotonicClock clock;
        /// <summary>
        /// The first run uses the constructor seed, and each replacement run takes the next
        /// integer.
        /// </summary>
        int nextSeed;
        /// <summary>
        /// busy marks a command in progress. disposeRequested records a Dispose that arrived
        /// meanwhile, so it runs once the outermost command finishes.
        /// </summary>
        bool busy, disposed, disposeRequested;
        Action<int> clearHandler;
        Action timeoutHandler;

        public GameFlowController(GameMode mode, ModeProgress progress, PlayerEconomy economy, IMonotonicClock clock, int randomSeed = 2026)
        {
            Progress = progress ?? throw new ArgumentNullException(nameof(progress));
            Economy = economy ?? throw new ArgumentNullException(nameof(economy));
            this.clock = clock ?? throw new ArgumentNullException(nameof(clock));
            nextSeed = randomSeed + 1; Runtime = Prepare(factory.Create(mode, progress, randomSeed)); AttachRuntime();
            // Item randomness uses its own generator, derived from the seed and separate from
            // board generation.
            Items = new ItemUseService(this, new Random(randomSeed ^ 0x7A13));
        }
        /// <summary>
        /// The timer starts paused so that no time elapses before Start moves the flow to Running.
        /// </summary>
        GameSessionRuntime Prepare(GameSession session) { var runtime = new GameSessionRuntime(session, clock); runtime.Timer.Pause(); return runtime; }
        bool Execute(Func<bool> command) { if (disposed || busy) return false; busy = true; try { return command(); } finally { busy = false; if (disposeRequested) Dispose(); } }
        void Transition(GameFlowState next)
        {
            var previous = State;
            // Allowed moves: any state except Abandoned to Abandoned; Ready to Running; Running to
            // Paused, Victory or Defeat; Paused back to Running; and Paused, Victory or Defeat to
            // Ready for a new run.
            bool valid = next == GameFlowState.Abandoned && previous != GameFlowState.Abandoned ||
                previous == GameFlowState.Ready && next == GameFlowState.Running ||
                previous == GameFlowState.Running && next is GameFlowState.Paused or GameFlowState.Victory or GameFlowState.Defeat ||
                previous == GameFlowState.Paused && next == GameFlowState.Running ||
                previous is GameFlowState.Paused or GameFlowState.Victory or GameFlowState.Defeat && next == GameFlowState.Ready;
            if (!valid) throw new InvalidOperationException("Illegal flow transition: " + previous + " -> " + next);
            State = next; StateChanged?.Invoke(previous, next);
        }
        public bool Start() => Execute(StartCore);
        bool StartCore()
        {
            if (State != GameFlowState.Ready) return false;
            Runtime.Resume(); Transition(GameFlowState.Running); return true;
        }
        /// <summary>
        /// Runtime.Pause updates the session first, which can fire a clear or time-out that
        /// Complete turns into Victory or Defeat, so the state is checked again.
        /// </summary>
        public bool Pause() => Execute(() => { if (State != GameFlowState.Running) return false; Runtime.Pause(); if (State != GameFlowState.Running) return false; Transition(GameFlowState.Paused); return true; });
        public bool Resume() => Execute(() => { if (State != GameFlowState.Paused) return false; Runtime.Resume(); Transition(GameFlowState.Running); return true; });
        public void Update() { Execute(() => { if (State != GameFlowState.Abandoned) Runtime.Update(); return true; }); }
        public TileClickResult Click(int row, int column) { var result = TileClickResult.Ignored; Execute(() => { if (State == GameFlowState.Running) result = Runtime.Click(row, column); return true; }); return result; }
        public bool AddTime(double seconds) => Execute(() => (State == GameFlowState.Running || State == GameFlowState.Paused) && Runtime.AddTime(seconds));
        internal ItemUseResult ExecuteItem(Func<GameSessionRuntime, ItemUseResult> operation)
        {
            var result = new ItemUseResult(ItemUseStatus.GameNotRunning, null, null);
            // Updating first lets pending completions and time-outs settle. The item runs only if
            // the flow is still Running and the run is unfinished, and it is refused while the
            // match lock is active.
            Execute(() => { if (State != GameFlowState.Running) return false; Runtime.Update(); if (State != GameFlowState.Running || Runtime.IsFinished) return false;
                result = Runtime.Interaction.IsLocked ? new ItemUseResult(ItemUseStatus.InteractionLocked, null, null) : operation(Runtime); return true; });
            return result;
        }
        public bool RestartCurrentLevel() => Execute(() => { if (State != GameFlowState.Paused && State != GameFlowState.Victory && State != GameFlowState.Defeat) return false; return ReplaceRun(Runtime.Session.Definition); });
        public bool Retry()
        {
            if (State != GameFlowState.Victory && State != GameFlowState.Defeat) return false;
            return RestartCurrentLevel();
        }
        /// <summary>
        /// The next level is capped at 20, so a win on level 20 replays level 20.
        /// </summary>
        public bool NextLevel() => Execute(() => { if (State != GameFlowState.Victory) return false; var d = Runtime.Session.Definition; return ReplaceRun(LevelCatalog.Get(d.Mode, Math.Min(d.Level + 1, 20))); });
        bool ReplaceRun(LevelDefinition level)
        {
            // The new runtime is built before the old one is detached, so a generation failure
            // leaves the current run intact. The flow then passes through Ready and starts at
            // once.
            var next = Prepare(factory.CreateForLevel(level, nextSeed)); nextSeed++; DetachRuntime(); Runtime.Dispose(); Runtime = next; Result = null; AttachRuntime(); Transition(GameFlowState.Ready); SessionChanged?.Invoke(Runtime); return StartCore();
        }
        public bool ReturnToLobby() => Execute(() => { if (State == GameFlowState.Abandoned) return false; DetachRuntime(); Runtime.Dispose(); Transition(GameFlowState.Abandoned); LobbyRequested?.Invoke(); return true; });
        void AttachRuntime()
        {
            var source = Runtime;
            // The handlers capture this runtime so that Complete can ignore events from a runtime
            // that has since been replaced.
            clearHandler = _ => Complete(source, GameOutcome.Victory); timeoutHandler = () => Complete(source, GameOutcome.Defeat); source.ClearBonusAwarded += clearHandler; source.TimedOut += timeoutHandler;
        }
        void DetachRuntime() { Runtime.ClearBonusAwarded -= clearHandler; Runtime.TimedOut -= timeoutHandler; }
        void Complete(GameSessionRuntime source, GameOutcome outcome)
        {
            if (disposed || !ReferenceEquals(source, Runtime) || State != GameFlowState.Running || Result != null) return;
            // The outcome must agree with the runtime's flags: a victory needs a clear without a
            // time-out, and a defeat needs a time-out without a clear.
            if (outcome == GameOutcome.Victory ? !source.IsCleared || source.IsTimedOut : !source.IsTimedOut || source.IsCleared) return;
            // Complete may run inside another command, so busy is saved and restored rather than
            // reset. This blocks commands from StateChanged and Settled handlers until settlement
            // ends.
            bool previousBusy = busy; busy = true;
            try
            {
                source.Timer.Stop();
                var reward = VictoryRewardStatus.Granted;
                if (outcome == GameOutcome.Victory)
                {
                    lock (Economy.SyncRoot) { reward = Economy.GrantVictory(source.Session); Progress.RecordClear(source.Session.Mode, source.Session.Definition.Level); }
                }
                // Result is set before the transition so StateChanged handlers already see it. A
                // defeat keeps the default Granted status, and GameResult pays nothing for a
                // defeat.
                Result = new GameResult(source, outcome, reward); Transition(outcome == GameOutcome.Victory ? GameFlowState.Victory : GameFlowState.Defeat); Settled?.Invoke(Result);
            }
            finally { busy = previousBusy; if (!busy && disposeRequested) Dispose(); }
        }
        public void Dispose()
        {
            if (disposed) return;
            if (busy) { disposeRequested = true; return; }
            // ReturnToLobby runs before disposed is set, so Execute does not refuse it; it is
            // skipped only if the flow is already Abandoned.
            disposeRequested = false; ReturnToLobby(); disposed = true;
        }
    }
}
