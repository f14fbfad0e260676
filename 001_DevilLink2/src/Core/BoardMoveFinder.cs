/*
 * Finds one legal pair by scanning the occupied cells in row-major order and testing each
 * equal-symbol pair with LinkPathFinder until one connects. BoardMove carries the two tiles and
 * the corner list of their path. The first connecting pair in scan order is returned, and move
 * stays null when there is none.
 */
using System.Collections.Generic;

namespace DevilLink2.Core
{
    public sealed class BoardMove
    {
        public Tile First { get; private set; }
        public Tile Second { get; private set; }
        public IReadOnlyList<GridPosition> Path { get; private set; }
        internal BoardMove(Tile first, Tile second, IReadOnlyList<GridPosition> path)
        { First = first; Second = second; Path = path; }
    }

    public sealed class BoardMoveFinder
    {
        private readonly LinkPathFinder paths = new LinkPathFinder();

        public bool TryFindMove(Board board, out BoardMove move)
        {
            if (board == null) throw new System.ArgumentNullException("board");
            move = null;
            var tiles = new List<Tile>();
            for (int r = 0; r < board.Rows; r++) for (int c = 0; c < board.Columns; c++)
                if (!board.IsEmpty(r, c)) tiles.Add(board.GetTile(r, c));
            // Symbols are compared first, so the path search runs only for matching pairs.
            for (int i = 0; i < tiles.Count; i++) for (int j = i + 1; j < tiles.Count; j++)
            {
                IReadOnlyList<GridPosition> path;
                if (tiles[i].Symbol == tiles[j].Symbol &&
                    paths.TryFindPath(board, tiles[i].Position, tiles[j].Position, out path))
                { move = new BoardMove(tiles[i], tiles[j], path); return true; }
            }
            return false;
        }
    }
}
