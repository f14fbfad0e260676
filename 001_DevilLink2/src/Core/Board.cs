/*
 * Holds a fixed grid of tiles indexed [row, column], with null for an empty cell, and keeps
 * RemainingTileCount equal to the number of non-null cells. The constructor validates a whole
 * layout before any tile is claimed. RemoveTile empties cells one at a time. Rearrange gives the
 * surviving tiles new places among the same occupied cells and updates each tile's own Row and
 * Column. Out-of-range coordinates throw from every accessor except Contains.
 */
using System;
using System.Collections.Generic;

namespace DevilLink2.Core
{
    public sealed class Board
    {
        private readonly Tile[,] cells;

        public int Columns { get; private set; }
        public int Rows { get; private set; }
        public int RemainingTileCount { get; private set; }
        public Board(int columns, int rows, IEnumerable<Tile> tiles)
        {
            if (columns <= 0) throw new ArgumentOutOfRangeException("columns");
            if (rows <= 0) throw new ArgumentOutOfRangeException("rows");
            // cells is Tile[rows,columns]. Validate the mathematical product
            // once instead of trying to allocate an impossible array and
            // leaking an OverflowException.
            if ((long)columns * rows > int.MaxValue) throw new ArgumentOutOfRangeException("rows");
            if (tiles == null) throw new ArgumentNullException("tiles");
            Columns = columns; Rows = rows; cells = new Tile[rows, columns];
            var ids = new HashSet<int>();
            foreach (var tile in tiles)
            {
                if (tile == null) throw new ArgumentException("Null tile in layout.", "tiles");
                // A tile already owned by a board is refused here.
                if (tile.Owner != null) throw new ArgumentException("Tile already belongs to a board.", "tiles");
                ValidatePosition(tile.Row, tile.Column);
                // A cell that is already filled, or an Id already seen, rejects the whole layout.
                if (cells[tile.Row, tile.Column] != null || !ids.Add(tile.Id))
                    throw new ArgumentException("Duplicate tile position or ID.", "tiles");
                cells[tile.Row, tile.Column] = tile;
                RemainingTileCount++;
            }
            // Ownership is assigned only after every tile has passed validation, so a layout that
            // throws partway through leaves all its tiles unowned.
            foreach (Tile tile in cells) if (tile != null) tile.Owner = this;
        }

        public bool Contains(int row, int column)
        {
            return row >= 0 && row < Rows && column >= 0 && column < Columns;
        }

        public Tile GetTile(int row, int column)
        {
            ValidatePosition(row, column);
            return cells[row, column];
        }

        public bool IsEmpty(int row, int column)
        {
            return GetTile(row, column) == null;
        }

        public bool RemoveTile(int row, int column)
        {
            ValidatePosition(row, column);
            if (cells[row, column] == null) return false;
            cells[row, column] = null;
            RemainingTileCount--;
            return true;
        }
        public bool RemoveTile(Tile tile)
        {
            if (tile == null) throw new ArgumentNullException("tile");
            ValidatePosition(tile.Row, tile.Column);
            // Removes only when this exact instance sits at its recorded position; a different
            // tile there, or an already emptied cell, gives false, while coordinates outside the
            // grid still throw.
            return ReferenceEquals(cells[tile.Row, tile.Column], tile) && RemoveTile(tile.Row, tile.Column);
        }

        /// <summary>
        /// Requires orderedTiles to be exactly the current tiles in some order, and runs every
        /// check before any cell is written, so a rejected list leaves the board untouched. The
        /// i-th occupied cell in row-major order receives orderedTiles[i]. Example: A at (0,0) and
        /// B at (1,2) with the list [B, A] puts B at (0,0) and A at (1,2).
        /// </summary>
        internal void Rearrange(IReadOnlyList<Tile> orderedTiles)
        {
            if (orderedTiles == null) throw new ArgumentNullException("orderedTiles");
            if (orderedTiles.Count != RemainingTileCount) throw new ArgumentException("Tile count changed.", "orderedTiles");
            var expected = new HashSet<Tile>();
            var target = new List<GridPosition>();
            for (int r = 0; r < Rows; r++) for (int c = 0; c < Columns; c++)
                if (cells[r, c] != null) { expected.Add(cells[r, c]); target.Add(new GridPosition(r, c)); }
            // Remove fails for a tile that is not on this board or is listed twice, which,
            // together with the equal count, rules out anything but a permutation.
            foreach (Tile tile in orderedTiles) if (tile == null || !expected.Remove(tile))
                    throw new ArgumentException("Not a permutation of this board.", "orderedTiles");
            for (int i = 0; i < target.Count; i++)
            {
                GridPosition p = target[i];
                Tile tile = orderedTiles[i];
                cells[p.Row, p.Column] = tile; tile.SetPosition(p.Row, p.Column);
            }
        }

        private void ValidatePosition(int row, int column)
        {
            if (row < 0 || row >= Rows) throw new ArgumentOutOfRangeException("row");
            if (column < 0 || column >= Columns) throw new ArgumentOutOfRangeException("column");
        }
    }
}
