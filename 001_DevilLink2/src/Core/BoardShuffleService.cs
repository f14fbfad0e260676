/*
 * Rearranges the surviving tiles until at least one pair can be linked, and reports the result.
 * Shuffle snapshots the tiles and their cells in row-major order, then tries up to
 * MaxRandomAttempts random permutations through Board.Rearrange and checks each one with
 * BoardMoveFinder. If all of them fail, a fixed layout places a matching pair in the two nearest
 * occupied cells and verifies that link with LinkPathFinder. Once rearranging has begun, a
 * reported or thrown failure puts the snapshot order back.
 */
using System;
using System.Collections.Generic;

namespace DevilLink2.Core
{
    public enum BoardShuffleStatus
    {
        Success, EmptyBoard, NoMatchingSymbols, VerificationFailed
    }

    public sealed class BoardShuffleResult
    {
        public BoardShuffleStatus Status { get; private set; }
        public bool Succeeded { get { return Status == BoardShuffleStatus.Success; } }
        /// <summary>
        /// Number of random permutations tried; it equals MaxRandomAttempts whenever the fallback
        /// ran.
        /// </summary>
        public int RandomAttempts { get; private set; }
        public bool UsedFallback { get; private set; }
        public BoardMove Move { get; private set; }
        public string Error { get; private set; }
        internal BoardShuffleResult(BoardShuffleStatus status, int attempts, bool fallback,
            BoardMove move, string error = null)
        {
            Status = status; RandomAttempts = attempts; UsedFallback = fallback; Move = move; Error = error;
        }
    }

    public sealed class BoardShuffleService
    {
        public const int MaxRandomAttempts = 40;
        private readonly BoardMoveFinder moves = new BoardMoveFinder();
        private readonly LinkPathFinder paths = new LinkPathFinder();

        public BoardShuffleResult Shuffle(Board board, int seed)
        {
            return Shuffle(board, new Random(seed));
        }

        public BoardShuffleResult Shuffle(Board board, Random random)
        {
            if (board == null) throw new ArgumentNullException("board");
            if (random == null) throw new ArgumentNullException("random");
            var tiles = new List<Tile>(); var positions = new List<GridPosition>();
            for (int r = 0; r < board.Rows; r++) for (int c = 0; c < board.Columns; c++)
                if (!board.IsEmpty(r, c)) { tiles.Add(board.GetTile(r, c)); positions.Add(new GridPosition(r, c)); }
            if (tiles.Count == 0) return new BoardShuffleResult(BoardShuffleStatus.EmptyBoard, 0, false, null);
            // seedA and seedB index the first equal-symbol pair in scan order. Without such a pair
            // no arrangement could ever yield a move, so the board is left as it is.
            int seedA = -1, seedB = -1;
            for (int i = 0; i < tiles.Count && seedA < 0; i++)
                for (int j = i + 1; j < tiles.Count; j++) if (tiles[i].Symbol == tiles[j].Symbol)
                { seedA = i; seedB = j; break; }
            if (seedA < 0) return new BoardShuffleResult(BoardShuffleStatus.NoMatchingSymbols, 0, false, null,
                    "No two remaining tiles share a symbol.");
            try
            {
                // proposed is reshuffled each attempt starting from its previous order, so the
                // board holds the last permutation tried, while tiles stays the untouched
                // snapshot.
                var proposed = new List<Tile>(tiles);
                for (int attempt = 1; attempt <= MaxRandomAttempts; attempt++)
                {
                    BoardGenerator.Shuffle(proposed, random);
                    board.Rearrange(proposed);
                    BoardMove move;
                    if (moves.TryFindMove(board, out move))
                        return new BoardShuffleResult(BoardShuffleStatus.Success, attempt, false, move);
                }
                // Deterministic fallback: place the first matching pair in the
                // two closest slots, then fill the rest in original traversal
                // order. If the chosen slots have no legal path, the original
                // board is restored and the failure reported instead of
                // returning an unverified board.
                int slotA = 0, slotB = 1; long bestDistance = long.MaxValue;
                // Picks the two occupied cells with the smallest Manhattan distance and keeps the
                // first pair found on ties, because the comparison is strict. Example: cells
                // (0,0), (0,3) and (2,1) give distances 3, 3 and 4, so slots 0 and 1 win.
                for (int i = 0; i < positions.Count; i++) for (int j = i + 1; j < positions.Count; j++)
                {
                    long d = Math.Abs((long)positions[i].Row - positions[j].Row)
                           + Math.Abs((long)positions[i].Column - positions[j].Column);
                    if (d < bestDistance) { bestDistance = d; slotA = i; slotB = j; }
                }
                var ordered = new Tile[tiles.Count];
                ordered[slotA] = tiles[seedA]; ordered[slotB] = tiles[seedB];
                int next = 0;
                // Every other tile keeps its scan order and fills the free slots from the lowest
                // index, passing over the two reserved ones.
                for (int i = 0; i < tiles.Count; i++)
                {
                    if (i == seedA || i == seedB) continue;
                    while (ordered[next] != null) next++;
                    ordered[next] = tiles[i];
                }
                board.Rearrange(ordered);
                IReadOnlyList<GridPosition> path;
                if (paths.TryFindPath(board, positions[slotA], positions[slotB], out path))
                    return new BoardShuffleResult(BoardShuffleStatus.Success, MaxRandomAttempts, true,
                        new BoardMove(ordered[slotA], ordered[slotB], path));
                // tiles is in the same row-major order as the occupied cells, so rearranging by it
                // returns every tile to where it began.
                board.Rearrange(tiles);
                return new BoardShuffleResult(BoardShuffleStatus.VerificationFailed, MaxRandomAttempts, true, null,
                    "Deterministic fallback did not produce a legal link; original board restored.");
            }
            catch { board.Rearrange(tiles); throw; }
        }
    }
}
