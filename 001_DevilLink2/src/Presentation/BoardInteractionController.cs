/*
 * Connects clicks on tile views to the game logic and turns interaction-state events into view
 * effects: highlights, shakes, path strokes, removal animations and status text. It can drive a
 * bare BoardInteractionState for a shown board, a GameSessionRuntime it creates for one session,
 * or a GameFlowController whose current runtime it rebinds each time SessionChanged fires. Update
 * and OnClick both forward to the flow first, then the runtime, then the bare state. Every
 * rebinding passes through Detach or DetachState, which remove the old handlers so a replaced
 * state or flow no longer reaches the view. It also builds a stretched overlay beside the board
 * that holds the path renderer and the status label.
 */
using System;
using DevilLink2.Core;
using DevilLink2.Gameplay;
using DevilLink2.Interaction;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.Presentation
{
    /// <summary>Bridges tile clicks, interaction state events and transient path rendering.</summary>
    [DisallowMultipleComponent]
    public sealed class BoardInteractionController : MonoBehaviour
    {
        private BoardView view;
        private BoardPathRenderer paths;
        private Text status;
        private GameFlowController flow;
        /// <summary>
        /// True only for a runtime made by the session overload; Detach disposes a runtime only
        /// when this flag is set.
        /// </summary>
        private bool ownsRuntime;
        /// <summary>
        /// Removes the six handlers attached by BindState from the state they were attached to;
        /// null when no state is bound.
        /// </summary>
        private Action unbindState;

        public BoardInteractionState State { get; private set; }
        public GameSessionRuntime Runtime { get; private set; }
        public event Action<Tile, Tile> InvalidMatch;
        public event Action BoardCleared;
        public event Action<HintInfo> HintRequested;

        /// <summary>Creates a private interaction state for the shown board without a session.</summary>
        public void Initialize(BoardView boardView, int shuffleSeed = 2026) { InitializeState(boardView, shuffleSeed, null, null); }
        /// <summary>Binds one session through a runtime owned by this controller.</summary>
        public void Initialize(BoardView boardView, GameSession session, IMonotonicClock clock = null)
        {
            if (session == null) throw new ArgumentNullException("session");
            // The view must hold the very same board instance as the session; an equal copy is
            // rejected.
            if (!boardView || !ReferenceEquals(boardView.Data, session.Board))
                throw new ArgumentException("BoardView must display the session's exact board.", "boardView");
            // The session's own seed becomes the shuffle seed, and a StopwatchClock is used when
            // no clock is given.
            InitializeState(boardView, session.RandomSeed, session, clock ?? new StopwatchClock());
        }
        public void Initialize(BoardView boardView, GameFlowController gameFlow)
        {
            if (gameFlow == null) throw new ArgumentNullException("gameFlow");
            if (!boardView) throw new ArgumentNullException("boardView");
            // Detaching first drops any earlier flow or state, so calling this twice does not
            // double-subscribe.
            Detach(); view = boardView; flow = gameFlow;
            flow.SessionChanged += BindFlowRuntime;
            flow.StateChanged += OnFlowStateChanged;
            flow.Items.HintRequested += OnHintRequested;
            // An abandoned flow only clears the view; any other state binds the current runtime at
            // once.
            if (flow.State == GameFlowState.Abandoned) view.Clear(); else BindFlowRuntime(flow.Runtime);
        }
        /// <summary>Binds only the flow's current runtime; stale notifications are ignored.</summary>
        private void BindFlowRuntime(GameSessionRuntime runtime)
        {
            // Ignores a runtime that is no longer the flow's current one, and any notification
            // that arrives after Detach has cleared flow.
            if (flow == null || !ReferenceEquals(flow.Runtime, runtime)) return;
            DetachState(); Runtime = runtime; ownsRuntime = false;
            view.Show(runtime.Session.Board);
            EnsureOverlay(); paths.Clear(); status.text = string.Empty;
            State = runtime.Interaction;
            BindState();
            // A state that already holds an error is reported right away, since its Failed event
            // may have fired before binding.
            if (State.Error != null) OnFailed(State.Error);
            // Input is enabled last, and only while the flow is Running.
            UpdateFlowInput();
        }
        private void OnFlowStateChanged(GameFlowState previous, GameFlowState next)
        {
            // Abandoned tears down the runtime binding and clears the board; Paused only drops
            // strokes and finishes running visuals, keeping the binding.
            if (next == GameFlowState.Abandoned) { DetachState(); Runtime = null; if (paths) paths.Clear(); if (status) status.text = string.Empty; view.Clear(); }
            else { if (next == GameFlowState.Paused) { if (paths) paths.Clear(); if (view) view.FinishVisuals(); } UpdateFlowInput(); }
        }
        private void UpdateFlowInput()
        {
            // Any state other than Running passes null, which turns tile clicks off.
            if (view) view.SetInteraction(flow.State == GameFlowState.Running ? OnClick : (Action<TileView>)null);
        }
        private void OnHintRequested(HintInfo hint)
        {
            // A hint is forwarded only while running, and only if its session id matches the bound
            // runtime's session, so hints for an older session are dropped.
            if (flow != null && flow.State == GameFlowState.Running && Runtime != null && hint.SessionId == Runtime.Session.Id)
                HintRequested?.Invoke(hint);
        }
        private void BindState() // pin handlers to this exact state; replaced states no longer reach the view
        {
            BoardInteractionState target = State;
            Action<Tile> select = tile => { if (ReferenceEquals(State, target)) OnSelection(tile); };
            Action<Tile, Tile> invalid = (a, b) =>
            {
                if (ReferenceEquals(State, target)) OnInvalid(a, b);
            };
            Action<PairMatch> match = pair =>
            {
                if (ReferenceEquals(State, target)) OnMatched(pair);
            };
            Action<BoardShuffleResult> shuffle = result =>
            {
                if (ReferenceEquals(State, target)) OnReshuffled(result);
            };
            Action cleared = () =>
            {
                if (ReferenceEquals(State, target)) OnCleared();
            };
            Action<string> failed = error =>
            {
                if (ReferenceEquals(State, target)) OnFailed(error);
            };
            // The lambdas are kept in locals so unbindState can remove the exact same delegate
            // instances.
            target.SelectionChanged += select; target.InvalidMatch += invalid; target.Matched += match;
            target.Reshuffled += shuffle; target.BoardCleared += cleared; target.Failed += failed;
            unbindState = () =>
            {
                target.SelectionChanged -= select; target.InvalidMatch -= invalid; target.Matched -= match;
                target.Reshuffled -= shuffle; target.BoardCleared -= cleared; target.Failed -= failed;
            };
        }
        private void DetachState()
        {
            // Input is turned off and animations are finished before the handlers are removed.
            if (view) { view.SetInteraction(null); view.FinishVisuals(); }
            unbindState?.Invoke(); unbindState = null; State = null;
        }
        private void InitializeState(BoardView boardView, int shuffleSeed, GameSession session, IMonotonicClock clock)
        {
            Detach();
            view = boardView;
            // Needs a view that already shows a board; the view field is still set when this
            // throws.
            if (!view || view.Data == null) throw new InvalidOperationException("Show a Core board before enabling interaction.");
            EnsureOverlay();
            paths.Clear(); status.text = string.Empty;
            Runtime = session == null ? null : new GameSessionRuntime(session, clock);
            // A runtime supplies its own interaction state; without one a fresh state is built
            // from the shown board and the seed.
            State = Runtime == null ? new BoardInteractionState(view.Data, shuffleSeed) : Runtime.Interaction;
            ownsRuntime = Runtime != null;
            BindState();
            // Only the runtime path refreshes the view before input is enabled.
            if (Runtime != null) view.Refresh();
            view.SetInteraction(OnClick);
            if (State.Error != null) OnFailed(State.Error);
            // Called after binding so any events it raises already reach the view.
            State.Initialize();
        }
        private void Update()
        {
            // Exactly one target is advanced each frame; the bare state receives unscaled delta
            // time.
            if (flow != null) flow.Update();
            else if (Runtime != null) Runtime.Update();
            else State?.Advance(Time.unscaledDeltaTime);
        }
        private void OnClick(TileView tile)
        {
            if (!tile || !view || view.FindTile(tile.TileId) != tile) return; // stale replaced/removed view cannot submit
            if (flow != null) flow.Click(tile.Data.Row, tile.Data.Column);
            else if (Runtime != null) Runtime.Click(tile.Data.Row, tile.Data.Column);
            else State?.Click(tile.Data.Row, tile.Data.Column);
        }
        private void OnSelection(Tile tile)
        {
            // Passes 0 when the selection is cleared.
            view.Highlight(tile == null ? 0 : tile.Id);
        }
        private void OnInvalid(Tile a, Tile b)
        {
            // FindTile can return null for a tile with no view; that tile is simply not shaken.
            view.FindTile(a.Id)?.Shake();
            view.FindTile(b.Id)?.Shake();
            InvalidMatch?.Invoke(a, b);
        }
        private void OnMatched(PairMatch match)
        {
            BoardLayout layout = view.CurrentLayout;
            // The stroke is placed with the layout current at match time and keeps that layout
            // while it fades.
            paths.Show(match.Path, view.BoardRoot, layout);
            view.AnimateRemoval(match.First.Id);
            view.AnimateRemoval(match.Second.Id);
        }
        private void OnReshuffled(BoardShuffleResult result)
        {
            // Old strokes are dropped because the tiles they joined have moved.
            paths.Clear();
            view.Refresh();
            status.text = "Board reshuffled";
        }
        private void OnCleared()
        {
            status.text = "Board cleared";
            BoardCleared?.Invoke();
        }
        private void OnFailed(string error)
        {
            status.text = error;
            Debug.LogError(error, this);
        }
        private void EnsureOverlay()
        {
            // The overlay is a child of the view's parent, or of the view itself when it has no
            // parent, and is found again by name on later calls.
            Transform viewport = view.transform.parent; if (!viewport) viewport = view.transform;
            Transform overlay = viewport.Find("InteractionOverlay"); if (!overlay) overlay = new GameObject("InteractionOverlay", typeof(RectTransform)).transform;
            // Being the last sibling draws it above the board; zero offsets with full anchors make
            // it cover its parent.
            overlay.SetParent(viewport, false); overlay.SetAsLastSibling();
            RectTransform rect = (RectTransform)overlay; rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.offsetMin = rect.offsetMax = Vector2.zero;
            paths = overlay.GetComponent<BoardPathRenderer>(); if (!paths) paths = overlay.gameObject.AddComponent<BoardPathRenderer>();
            Transform label = overlay.Find("Status");
            if (!label) label = new GameObject("Status", typeof(RectTransform)).transform;
            label.SetParent(overlay, false);
            RectTransform labelRect = (RectTransform)label;
            // The label is pinned to the bottom edge of the overlay, full width and 38 units tall.
            labelRect.anchorMin = new Vector2(0f, 0f); labelRect.anchorMax = new Vector2(1f, 0f);
            labelRect.pivot = new Vector2(0.5f, 0f); labelRect.sizeDelta = new Vector2(0f, 38f);
            labelRect.anchoredPosition = Vector2.zero;
            status = label.GetComponent<Text>(); if (!status) status = label.gameObject.AddComponent<Text>();
            status.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            status.fontSize = 12; status.alignment = TextAnchor.MiddleCenter;
            // Raycasting is off so the label never blocks clicks on tiles below it.
            status.color = new Color32(0xFF, 0xD3, 0x4D, 0xFF); status.raycastTarget = false;
        }
        private void OnDisable()
        {
            // Only transient visuals are cleared; bindings stay so the controller resumes when
            // enabled again.
            if (paths) paths.Clear();
            if (view) view.FinishVisuals();
        }
        private void OnDestroy()
        {
            Detach();
        }
        private void Detach()
        {
            if (flow != null) { flow.SessionChanged -= BindFlowRuntime; flow.StateChanged -= OnFlowStateChanged; flow.Items.HintRequested -= OnHintRequested; flow = null; }
            // Runtimes taken from a flow are only released here, never disposed.
            DetachState(); if (ownsRuntime) Runtime?.Dispose(); Runtime = null; ownsRuntime = false; if (paths) paths.Clear();
        }
    }
}
