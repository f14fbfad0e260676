/*
 * Runs the in-game HUD for a pair-matching board session. Configure wires the pause, result and
 * item buttons once. Bind then subscribes to a flow controller and, through BindRuntime, to its
 * current session runtime. Refresh repaints labels, bars and item buttons every LateUpdate and
 * after most events. Each event handler first checks that the flow or runtime it captured is still
 * the bound one, so events from a replaced session are dropped. The observed* fields and
 * pendingPoints carry state between events and Refresh. Configure must run before Bind, because
 * binding touches Result, Pause and FeedbackLabel.
 */
using System;
using System.Globalization;
using DevilLink2.Gameplay;
using DevilLink2.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>
    /// LateUpdate also runs in edit mode, but the feedback visuals only advance while the
    /// application is playing.
    /// </summary>
    [ExecuteAlways]
    public sealed class GameHUD : MonoBehaviour
    {
        private GameFlowController flow;
        private GameSessionRuntime runtime;
        private BoardView view;
        private BoardInteractionController controller;
        /// <summary>
        /// These hold closures that remove the exact delegate instances added in Bind and
        /// BindRuntime; the handlers are local lambdas, so they can only be removed through these.
        /// </summary>
        private Action unbindFlow;
        private Action unbindRuntime;
        /// <summary>
        /// A non-null value means a hint is shown. It records which board was hinted, so ClearHint
        /// only un-highlights tiles when the view still displays that board.
        /// </summary>
        private Core.Board hintBoard;
        private int firstHint;
        private int secondHint;
        /// <summary>
        /// Expiry time on visualClock's scale, compared in Refresh.
        /// </summary>
        private double hintUntil;
        /// <summary>
        /// The observed* values are what Refresh last saw; a difference from the live value
        /// triggers a pulse on the matching label.
        /// </summary>
        private long observedScore;
        /// <summary>
        /// The highest total recorded by the MatchScored handler, so only real increases produce a
        /// floating-points popup.
        /// </summary>
        private long lastMatchScore;
        private int observedCombo;
        private int observedPairs;
        /// <summary>
        /// Points waiting to be shown at the next matched pair; zero means nothing is pending.
        /// </summary>
        private int pendingPoints;
        private IMonotonicClock visualClock = new StopwatchClock();
        private readonly ScoreFeedbackVisuals visuals = new ScoreFeedbackVisuals();
        /// <summary>
        /// Ids of tiles that already got a popup for the current runtime, so the same pair never
        /// gets a second popup.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<int> visualizedTiles = new System.Collections.Generic.HashSet<int>();

        public ScoreFeedbackVisuals Visuals => visuals;

        public Text ModeLabel { get; private set; }
        public Text TimerLabel { get; private set; }
        public Text ScoreLabel { get; private set; }
        public Text ComboLabel { get; private set; }
        public Text ComboStateLabel { get; private set; }
        public Text PairsLabel { get; private set; }
        public Text FeedbackLabel { get; private set; }
        public Image TimeFill { get; private set; }
        public Image ComboFill { get; private set; }
        public Button PauseButton { get; private set; }
        public Button[] ItemButtons { get; private set; }
        public PauseScreen Pause { get; private set; }
        public ResultScreen Result { get; private set; }
        public bool IsLowTime { get; private set; }
        public float TimeFraction { get; private set; }
        /// <summary>
        /// Guid.Empty while no runtime is bound; Next and Retry compare the shown result against
        /// this.
        /// </summary>
        public Guid BoundSessionId => runtime?.Session.Id ?? Guid.Empty;

        /// <summary>
        /// items needs at least three buttons, in hint, shuffle, time order. Refresh casts each
        /// index to ItemType, so that order must agree with the enum.
        /// </summary>
        public void Configure(BoardView board, Text mode, Text timer, Text score,
            Text combo, Text comboState, Text pairs, Text feedback, Image timeFill, Image comboFill,
            Button pauseButton, Button[] items, PauseScreen pause, ResultScreen result)
        {
            view = board;
            ModeLabel = mode; TimerLabel = timer; ScoreLabel = score; ComboLabel = combo;
            ComboStateLabel = comboState; PairsLabel = pairs; FeedbackLabel = feedback; TimeFill = timeFill;
            ComboFill = comboFill; PauseButton = pauseButton; ItemButtons = items; Pause = pause; Result = result;
            PauseButton.onClick.AddListener(RequestPause);
            Pause.ResumeButton.onClick.AddListener(Resume);
            Pause.RestartButton.onClick.AddListener(Restart);
            Pause.LobbyButton.onClick.AddListener(Lobby);
            Result.NextButton.onClick.AddListener(Next);
            Result.RetryButton.onClick.AddListener(Retry);
            Result.LobbyButton.onClick.AddListener(Lobby);
            items[0].onClick.AddListener(UseHint);
            items[1].onClick.AddListener(UseShuffle);
            items[2].onClick.AddListener(UseTime);
        }

        public void SetVisualClock(IMonotonicClock clock)
        {
            // Any active hint is cleared first, because hintUntil was measured on the old clock's
            // scale.
            ClearHint();
            visualClock = clock ?? throw new ArgumentNullException(nameof(clock));
        }

        public void Bind(GameFlowController source, BoardInteractionController interaction)
        {
            // Rebinding the same flow and controller only repaints, so no duplicate subscriptions
            // are made.
            if (ReferenceEquals(flow, source) && controller == interaction)
            {
                Refresh();
                return;
            }

            // The previous binding is fully dropped before validation. A null source therefore
            // throws while leaving the HUD unbound.
            Unbind();
            flow = source ?? throw new ArgumentNullException(nameof(source));
            controller = interaction;
            Action<GameSessionRuntime> session = current =>
            {
                // Also requires the event's runtime to still be the flow's current runtime, so a
                // stale SessionChanged cannot bind an outdated session.
                if (ReferenceEquals(flow, source) && ReferenceEquals(source.Runtime, current)) BindRuntime(current);
            };
            Action<GameFlowState, GameFlowState> state = (_, __) =>
            {
                if (ReferenceEquals(flow, source)) HandleState();
            };
            Action<GameResult> settled = result =>
            {
                if (ReferenceEquals(flow, source)) ShowResult(result);
            };
            Action<HintInfo> hint = info =>
            {
                if (ReferenceEquals(flow, source)) ShowHint(info);
            };
            source.SessionChanged += session;
            source.StateChanged += state;
            source.Settled += settled;
            // Unity's bool conversion treats a missing or destroyed controller as false; without
            // one, hints are never received.
            if (interaction) interaction.HintRequested += hint;
            unbindFlow = () =>
            {
                source.SessionChanged -= session;
                source.StateChanged -= state;
                source.Settled -= settled;
                if (interaction) interaction.HintRequested -= hint;
            };
            // Syncs to whatever the flow already holds. If it settled before binding, the existing
            // result is replayed.
            BindRuntime(source.Runtime);
            HandleState();
            if (source.Result != null) ShowResult(source.Result);
        }

        /// <summary>
        /// Resets the per-runtime visuals and sets the observed values from the new runtime, so the
        /// first Refresh does not pulse. For example, a fresh board with 40 tiles sets
        /// observedPairs to 20.
        /// </summary>
        private void BindRuntime(GameSessionRuntime current)
        {
            visuals.Clear();
            visualizedTiles.Clear();
            pendingPoints = 0;
            observedScore = lastMatchScore = current.Score.TotalScore;
            observedCombo = current.Score.ComboCount;
            observedPairs = current.Session.Board.RemainingTileCount / 2;
            ClearHint();
            // The old runtime's handlers are removed before runtime is replaced.
            unbindRuntime?.Invoke();
            runtime = current;
            Result.Clear();
            Pause.SetVisible(false);
            FeedbackLabel.text = "";
            Action<double> time = _ => { if (ReferenceEquals(runtime, current)) Refresh(); };
            // Example: lastMatchScore 300 and MatchScored(120) with total 420 sets pendingPoints
            // to 120 and lastMatchScore to 420. ShowMatchPoints shows points only when this
            // handler has already set pendingPoints.
            Action<int> score = points =>
            {
                if (!ReferenceEquals(runtime, current)) return;
                if (current.Score.TotalScore > lastMatchScore)
                {
                    lastMatchScore = current.Score.TotalScore;
                    pendingPoints = points;
                    if (current.Score.ComboCount > 1 && flow.State == GameFlowState.Running)
                        AudioManager.Sound(AudioCue.Combo_Up, "combo:" + current.Session.Id + ":" + current.Score.TotalScore);
                }
                Refresh();
            };
            Action<int> bonus = _ => { if (ReferenceEquals(runtime, current)) Refresh(); };
            // The sound key uses the smaller tile id, so the same pair yields the same key
            // whichever tile was picked first.
            Action<Interaction.PairMatch> matched = pair =>
            {
                if (!ReferenceEquals(runtime, current)) return;
                if (flow.State == GameFlowState.Running || flow.State == GameFlowState.Victory)
                    AudioManager.Sound(AudioCue.Tile_Match, "match:" + current.Session.Id + ":" + Math.Min(pair.First.Id, pair.Second.Id));
                ClearHint();
                ShowMatchPoints(pair);
            };
            // A reshuffle moves tiles, so pending popups, points and the hint no longer apply.
            Action<Core.BoardShuffleResult> shuffled = _ =>
            {
                if (ReferenceEquals(runtime, current)) { visuals.Clear(); pendingPoints = 0; ClearHint(); }
            };
            Action<Core.Tile> selected = tile =>
            {
                if (ReferenceEquals(runtime, current) && tile != null && flow.State == GameFlowState.Running)
                    AudioManager.Sound(AudioCue.Tile_Select);
            };
            Action<Core.Tile, Core.Tile> invalid = (_, __) =>
            {
                if (ReferenceEquals(runtime, current) && (flow.State == GameFlowState.Running || flow.State == GameFlowState.Defeat))
                    AudioManager.Sound(AudioCue.Tile_Invalid);
            };
            current.Interaction.SelectionChanged += selected;
            current.Interaction.InvalidMatch += invalid;
            current.Timer.RemainingTimeChanged += time;
            current.Score.MatchScored += score;
            current.Score.ClearBonusAwarded += bonus;
            current.Interaction.Matched += matched;
            current.Interaction.Reshuffled += shuffled;
            unbindRuntime = () =>
            {
                current.Interaction.SelectionChanged -= selected;
                current.Interaction.InvalidMatch -= invalid;
                current.Timer.RemainingTimeChanged -= time;
                current.Score.MatchScored -= score;
                current.Score.ClearBonusAwarded -= bonus;
                current.Interaction.Matched -= matched;
                current.Interaction.Reshuffled -= shuffled;
            };
            Refresh();
        }

        /// <summary>
        /// Running switches to gameplay music. Paused clears the feedback and shows the pause
        /// screen; every other state hides it. Ready and Abandoned also clear the result screen.
        /// </summary>
        private void HandleState()
        {
            if (flow == null) return;
            if (AudioManager.Instance && flow.State == GameFlowState.Running) AudioManager.Instance.SetMusic(MusicTrack.Gameplay);
            if (flow.State == GameFlowState.Paused) { ClearFeedbackVisuals(); Pause.Show(); }
            else Pause.SetVisible(false);
            if (flow.State == GameFlowState.Ready || flow.State == GameFlowState.Abandoned) { ClearFeedbackVisuals(); Result.Clear(); }
            Refresh();
        }

        private void ShowResult(GameResult result)
        {
            // Presents only a result for the bound session that is the flow's current result, in a
            // terminal state, and not yet on screen. Calls from both Bind and Settled therefore
            // present it once.
            if (flow == null || runtime == null || result == null || (flow.State != GameFlowState.Victory && flow.State != GameFlowState.Defeat) || result.SessionId != runtime.Session.Id || !ReferenceEquals(flow.Result, result) || (Result.Data?.SessionId == result.SessionId)) return;
            AudioManager.Sound(result.Outcome == GameOutcome.Victory ? AudioCue.Victory : AudioCue.Defeat, "result:" + result.SessionId);
            if (result.Outcome == GameOutcome.Victory) AudioManager.Sound(AudioCue.Coin_Reward, "coin:" + result.SessionId);
            ClearFeedbackVisuals(); Pause.SetVisible(false); Result.Present(result); Refresh();
        }

        private void LateUpdate()
        {
            // Repaints every frame so the timer text and hint expiry update even when no event
            // fires; unscaled delta keeps popups moving independent of time scale.
            Refresh();
            if (Application.isPlaying) visuals.Advance(Time.unscaledDeltaTime);
        }

        public void Refresh()
        {
            // The this check catches a destroyed component, which Unity reports as false.
            if (!(this && flow != null) || runtime == null) return;
            if (hintBoard != null && visualClock.Seconds >= hintUntil) ClearHint();
            SessionTimer timer = runtime.Timer; SessionScore score = runtime.Score; LevelDefinition definition = runtime.Session.Definition;
            ModeLabel.text = UIManager.ModeName(definition.Mode) + "\nLEVEL " + definition.Level + " / 20";
            TimerLabel.text = HudFormatting.Time(timer.HasTimer, timer.RemainingTime);
            IsLowTime = timer.IsLowTime;
            TimerLabel.color = IsLowTime ? UIBuilder.Hex("FF8EA0") : UIBuilder.LightGold;
            // Example: 45 seconds left on a 60-second bar gives 0.75. With no timer, or a zero
            // maximum, the bar stays full.
            TimeFraction = timer.HasTimer && timer.TimeBarMax > 0 ? Mathf.Clamp01((float)(timer.RemainingTime / timer.TimeBarMax)) : 1f;
            SetFraction(TimeFill, TimeFraction);
            TimeFill.color = IsLowTime ? UIBuilder.Hex("FF4D6A") : Accent(definition.Mode);
            int comboCount = score.ComboCount, multiplier = score.CurrentMultiplier, pairs = runtime.Session.Board.RemainingTileCount / 2;
            if (score.TotalScore != observedScore)
            {
                observedScore = score.TotalScore;
                visuals.Emphasize(ScoreLabel, .045f);
            }
            if (pairs != observedPairs)
            {
                // Only a drop in pairs pulses the label; an increase, such as after a board
                // change, just updates the baseline.
                if (pairs < observedPairs) visuals.Emphasize(PairsLabel, .035f);
                observedPairs = pairs;
            }
            if (comboCount != observedCombo)
            {
                // Pulse strength rises with the multiplier, capped at 5. A multiplier of 3 gives
                // .04 + .024 = .064. A combo reset to zero stops the pulse, and other decreases
                // only update the baseline.
                if (comboCount > observedCombo) visuals.Emphasize(ComboLabel, .04f + .008f * Mathf.Min(5, multiplier));
                else if (comboCount == 0) visuals.ResetPulse(ComboLabel);
                observedCombo = comboCount;
            }
            ComboLabel.color = score.IsInCombo ? Color.Lerp(UIBuilder.Gold, UIBuilder.LightGold, Mathf.Clamp01(multiplier / 5f)) : UIBuilder.LightGold;
            ScoreLabel.text = "SCORE  " + score.TotalScore.ToString("N0", CultureInfo.InvariantCulture);
            ComboLabel.text = "COMBO  ×" + Math.Max(1, score.CurrentMultiplier);
            ComboStateLabel.text = score.IsInCombo ? "COMBO ACTIVE" : "READY";
            ComboStateLabel.color = score.IsInCombo ? UIBuilder.Hex("34E0FF") : UIBuilder.Muted;
            // Remaining combo time over the combo window; SetFraction clamps the result to 0..1.
            SetFraction(ComboFill, (float)(score.ComboRemainingTime / SessionScore.ComboWindowSeconds));
            PairsLabel.text = "PAIRS LEFT  " + (runtime.Session.Board.RemainingTileCount / 2);
            // Items are usable only while running, unfinished and unlocked. The time item (index
            // 2) also needs a timer.
            bool interactive = flow.State == GameFlowState.Running && !runtime.IsFinished && !runtime.Interaction.IsLocked;
            PauseButton.interactable = flow.State == GameFlowState.Running;
            for (int i = 0; i < ItemButtons.Length; i++)
            {
                int count = flow.Economy.Inventory.GetCount((ItemType)i);
                Text text = ItemButtons[i].GetComponentInChildren<Text>(true);
                text.text = (i == 0 ? "HINT" : i == 1 ? "SHUFFLE" : "+30 SECONDS") + "\n" + count;
                ItemButtons[i].interactable = interactive && count > 0 && (i != 2 || timer.HasTimer);
            }
        }

        public static Color Accent(GameMode mode)
        {
            switch (mode) { case GameMode.Classic: return UIBuilder.Gold; case GameMode.TimeAttack: return UIBuilder.Hex("FF2E9A"); default: return UIBuilder.Hex("34E0FF"); }
        }

        /// <summary>
        /// Fills the bar horizontally by moving the right anchor to the clamped fraction.
        /// </summary>
        private static void SetFraction(Image image, float fraction)
        {
            var rect = image.rectTransform;
            rect.anchorMax = new Vector2(Mathf.Clamp01(fraction), 1);
        }

        public ItemUseResult TryUse(ItemType type)
        {
            // With no flow, the feedback label stays unchanged.
            if (flow == null) return new ItemUseResult(ItemUseStatus.GameNotRunning, null, null);
            // Any type other than Hint or Shuffle goes to TryUseTime.
            ItemUseResult result = type == ItemType.Hint ? flow.Items.TryUseHint() : type == ItemType.Shuffle ? flow.Items.TryUseShuffle() : flow.Items.TryUseTime();
            FeedbackLabel.text = !result.Succeeded
                ? result.Status == ItemUseStatus.InsufficientInventory ? "NO ITEMS AVAILABLE" : result.Status == ItemUseStatus.UnsupportedMode ? "ZEN HAS NO TIMER" : result.Status == ItemUseStatus.InteractionLocked ? "WAIT FOR TILES TO SETTLE" : result.Status == ItemUseStatus.NoAvailablePair ? "NO AVAILABLE PAIR" : "ITEM UNAVAILABLE"
                : type == ItemType.Hint ? "CONNECT THE HIGHLIGHTED PAIR" : type == ItemType.Shuffle ? "BOARD SHUFFLED" : "+30 SECONDS";
            Refresh();
            return result;
        }

        private void ShowHint(HintInfo hint)
        {
            // Ignores hints for other sessions or outside the Running state. For example, a clock
            // at 12.0 gives an expiry of 12.0 plus DurationSeconds.
            if (runtime == null || flow.State != GameFlowState.Running || hint.SessionId != runtime.Session.Id) return;
            ClearHint();
            hintBoard = runtime.Session.Board;
            firstHint = hint.FirstId;
            secondHint = hint.SecondId;
            hintUntil = visualClock.Seconds + HintInfo.DurationSeconds;
            view.FindTile(firstHint)?.SetHinted(true);
            view.FindTile(secondHint)?.SetHinted(true);
        }

        private void ClearHint()
        {
            // If the view now shows another board, the hint is just forgotten; there is nothing to
            // un-highlight.
            if (hintBoard != null && view && view.Data == hintBoard)
            {
                view.FindTile(firstHint)?.SetHinted(false);
                view.FindTile(secondHint)?.SetHinted(false);
            }
            hintBoard = null;
        }

        private void ShowMatchPoints(Interaction.PairMatch pair)
        {
            // pendingPoints is consumed once, by the first eligible pair. A pair is skipped if
            // either tile already had a popup, or if the view shows another board.
            if (pendingPoints <= 0 || flow == null || flow.State != GameFlowState.Running || !view || !view.BoardRoot || view.Data != runtime.Session.Board || visualizedTiles.Contains(pair.First.Id) || visualizedTiles.Contains(pair.Second.Id)) return;
            visualizedTiles.Add(pair.First.Id); visualizedTiles.Add(pair.Second.Id);
            int points = pendingPoints;
            pendingPoints = 0;
            BoardLayout layout = view.CurrentLayout; RectTransform board = view.BoardRoot;
            Vector2 p = layout.TilePosition(pair.First.Row, pair.First.Column);
            // The layout position is offset from the board rect's top-left corner, then moved half
            // a tile right and down to reach the tile centre.
            Vector3 local = new Vector3(board.rect.xMin + p.x + layout.TileSize / 2, board.rect.yMax + p.y - layout.TileSize / 2, 0);
            RectTransform parent = view.transform.parent as RectTransform;
            // Converts tile size from board scale to parent scale; the .0001 floor avoids dividing
            // by a zero scale.
            if (parent) visuals.ShowPoints(ScoreLabel, parent, board.TransformPoint(local), layout.TileSize * board.lossyScale.x / Mathf.Max(.0001f, parent.lossyScale.x), points);
        }

        private void ClearFeedbackVisuals()
        {
            visuals.Clear();
            pendingPoints = 0;
            ClearHint();
            // Also clears any path renderer under the view's parent, including inactive ones.
            if (view && view.transform.parent) view.transform.parent.GetComponentInChildren<BoardPathRenderer>(true)?.Clear();
        }
        /// <summary>
        /// The button handlers check state or screen visibility, so clicks that arrive while a
        /// screen is hidden or the state has changed do nothing.
        /// </summary>
        private void RequestPause() { if (flow != null && flow.State == GameFlowState.Running) flow.Pause(); }
        private void Resume() { if (Pause.IsVisible) flow?.Resume(); }
        private void Restart() { if (Pause.IsVisible) flow?.RestartCurrentLevel(); }
        private void Lobby() { if (Pause.IsVisible || Result.IsVisible) flow?.ReturnToLobby(); }
        /// <summary>
        /// Next and Retry act only on a result belonging to the bound session.
        /// </summary>
        private void Next() { if (Result.IsVisible && Result.Data?.SessionId == BoundSessionId) flow?.NextLevel(); }
        private void Retry() { if (Result.IsVisible && Result.Data?.SessionId == BoundSessionId) flow?.Retry(); }
        private void UseHint() => TryUse(ItemType.Hint);
        private void UseShuffle() => TryUse(ItemType.Shuffle);
        private void UseTime() => TryUse(ItemType.Time);

        public void Unbind()
        {
            // Runtime handlers are detached before flow handlers. Both delegates are nulled, so a
            // repeat call detaches nothing.
            visuals.Clear(); visualizedTiles.Clear(); pendingPoints = 0; ClearHint(); unbindRuntime?.Invoke(); unbindRuntime = null; unbindFlow?.Invoke(); unbindFlow = null; flow = null; runtime = null; controller = null;
            if (Pause) Pause.SetVisible(false); if (Result) Result.Clear();
        }
        private void OnDisable() { Unbind(); }
        private void OnDestroy()
        {
            Unbind();
            // PauseButton is unset only if Configure never ran, in which case there are no
            // listeners to remove.
            if (!PauseButton) return;
            PauseButton.onClick.RemoveListener(RequestPause);
            Pause.ResumeButton.onClick.RemoveListener(Resume);
            Pause.RestartButton.onClick.RemoveListener(Restart);
            Pause.LobbyButton.onClick.RemoveListener(Lobby);
            Result.NextButton.onClick.RemoveListener(Next);
            Result.RetryButton.onClick.RemoveListener(Retry);
            Result.LobbyButton.onClick.RemoveListener(Lobby);
            ItemButtons[0].onClick.RemoveListener(UseHint);
            ItemButtons[1].onClick.RemoveListener(UseShuffle);
            ItemButtons[2].onClick.RemoveListener(UseTime);
        }
    }
}
