/*
 * Implements the board's tile-selection and matching rules. BoardInteractionState turns clicks
 * into selection changes, invalid-link reports or matches. A match removes both tiles and locks
 * input for MatchLockSeconds, after which Advance checks the board. That check reports a clear
 * when no tiles remain; when no move exists, it shuffles with the seeded Random and latches Error
 * if the shuffle fails. PairMatch carries the matched tiles and their link path to Matched
 * subscribers.
 */
using System;
using System.Collections.Generic;
using DevilLink2.Core;

namespace DevilLink2.Interaction
{
    public sealed class PairMatch
    {
        public Tile First { get; }
        public Tile Second { get; }
        public IReadOnlyList<GridPosition> Path { get; }

        internal PairMatch(Tile first, Tile second, IReadOnlyList<GridPosition> path)
        {
            First = first;
            Second = second;
            Path = path;
        }
    }

    public sealed class BoardInteractionState
    {
        public const double MatchLockSeconds = 0.24;

        public Board Board { get; }
        public Tile Selected { get; private set; }
        public bool IsLocked => pendingCompletion;
        public bool IsCleared { get; private set; }
        public string Error { get; private set; }

        public event Action<Tile> SelectionChanged;
        public event Action<Tile, Tile> InvalidMatch;
        public event Action<PairMatch> Matched;
        public event Action<BoardShuffleResult> Reshuffled;
        public event Action BoardCleared;
        public event Action<string> Failed;

        private readonly Random random;
        private readonly LinkPathFinder paths = new LinkPathFinder();
        private readonly BoardMoveFinder moves = new BoardMoveFinder();
        private readonly BoardShuffleService shuffles = new BoardShuffleService();
        private double lockRemaining;
        private bool pendingCompletion;
        private bool initialized;

        public BoardInteractionState(Board board, int seed)
            : this(board, new Random(seed))
        {
        }

        public BoardInteractionState(Board board, Random random)
        {
            Board = board ?? throw new ArgumentNullException(nameof(board));
            this.random = random ?? throw new ArgumentNullException(nameof(random));
        }

        public void Initialize()
        {
            if (initialized) return;
            initialized = true;
            // Checking at the start means a board with no available move is shuffled, or reported
            // cleared, before the first click.
            CheckMoves();
        }

        public TileClickResult Click(int row, int column)
        {
            if (!initialized || IsLocked || IsCleared || Error != null
                || !Board.Contains(row, column))
                return TileClickResult.Ignored;
            var clicked = Board.GetTile(row, column);
            if (clicked == null) return TileClickResult.Ignored;
            // A selection that is no longer the tile at its recorded row and column is dropped
            // before the click is handled.
            if (Selected != null && !ReferenceEquals(
                Board.GetTile(Selected.Row, Selected.Column), Selected))
                SetSelection(null);
            if (ReferenceEquals(Selected, clicked))
            {
                SetSelection(null);
                return TileClickResult.Deselected;
            }
            if (Selected == null)
            {
                SetSelection(clicked);
                return TileClickResult.Selected;
            }
            var first = Selected;
            // A tile with a different symbol takes over the selection instead of counting as a
            // failed match.
            if (first.Symbol != clicked.Symbol)
            {
                SetSelection(clicked);
                return TileClickResult.Switched;
            }
            if (!paths.TryFindPath(Board, first.Position, clicked.Position, out var path))
            {
                // For the same symbol without a valid link, the clicked tile becomes the selection
                // and InvalidMatch is raised; the session runtime applies its time penalty there.
                SetSelection(clicked);
                InvalidMatch?.Invoke(first, clicked);
                return TileClickResult.InvalidLink;
            }
            // The lock is set and the tiles removed before Matched fires. Subscribers therefore
            // see the board without the pair, and further clicks are ignored until Advance runs
            // out the lock.
            pendingCompletion = true;
            lockRemaining = MatchLockSeconds;
            Board.RemoveTile(first);
            Board.RemoveTile(clicked);
            SetSelection(null);
            Matched?.Invoke(new PairMatch(first, clicked, path));
            return TileClickResult.Matched;
        }

        public void Advance(double seconds)
        {
            if (seconds < 0 || double.IsNaN(seconds) || double.IsInfinity(seconds))
                throw new ArgumentOutOfRangeException(nameof(seconds));
            if (!pendingCompletion) return;
            lockRemaining -= seconds;
            // The small tolerance treats floating-point leftovers as expired, because subtracting
            // several frame deltas from 0.24 may leave a tiny positive residue instead of exactly
            // 0.
            if (lockRemaining > 0.000000001) return;
            pendingCompletion = false;
            CheckMoves();
        }

        public bool TryManualShuffle(Random source, Action commit,
            out BoardShuffleResult result, out string error)
        {
            result = null;
            error = null;
            if (!initialized || IsLocked || IsCleared || Error != null)
            {
                error = "Interaction is unavailable.";
                return false;
            }
            // The caller's Random is used here rather than the interaction's own, and any thrown
            // exception becomes the error text.
            try { result = shuffles.Shuffle(Board, source); }
            catch (Exception ex) { error = ex.Message; return false; }
            if (!result.Succeeded)
            {
                error = result.Error ?? result.Status.ToString();
                return false;
            }
            // commit runs only after a successful shuffle, before the selection is cleared and
            // Reshuffled is raised.
            commit?.Invoke();
            SetSelection(null);
            lockRemaining = 0;
            pendingCompletion = false;
            Reshuffled?.Invoke(result);
            return true;
        }

        void SetSelection(Tile tile)
        {
            Selected = tile;
            SelectionChanged?.Invoke(tile);
        }

        void CheckMoves()
        {
            // Error and clear are latched: once either is set, no further checks or shuffles
            // happen.
            if (IsCleared || Error != null) return;
            if (Board.RemainingTileCount == 0)
            {
                IsCleared = true;
                BoardCleared?.Invoke();
                return;
            }
            if (moves.TryFindMove(Board, out _)) return;
            SetSelection(null);
            try
            {
                var result = shuffles.Shuffle(Board, random);
                if (!result.Succeeded)
                {
                    Fail("Automatic shuffle failed: " + result.Status + ". " + result.Error);
                    return;
                }
                Reshuffled?.Invoke(result);
            }
            catch (Exception ex)
            {
                Fail("Automatic shuffle failed: " + ex.Message);
            }
        }

        void Fail(string error)
        {
            Error = error;
            Failed?.Invoke(error);
        }
    }
}
