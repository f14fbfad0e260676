/*
 * A tile is a symbol with a positive Id and a non-negative cell. Board checks the upper bounds,
 * claims the tile through Owner, and moves it with SetPosition during Rearrange.
 */
using System;

namespace DevilLink2.Core
{
    public enum TileSymbol
    {
        imp, trident, ring, potion, candle, star, piggy, A, Q, J, T10, N9
    }

    public sealed class Tile
    {
        public int Id { get; }
        public TileSymbol Symbol { get; }
        public int Row { get; private set; }
        public int Column { get; private set; }
        public GridPosition Position { get { return new GridPosition(Row, Column); } }
        internal Board Owner { get; set; }
        internal void SetPosition(int row, int column) { Row = row; Column = column; }

        public Tile(int id, TileSymbol symbol, int row, int column)
        {
            if (id <= 0) throw new ArgumentOutOfRangeException("id");
            // Rejects casts to undefined values, so a tile only ever holds one of the twelve named
            // symbols.
            if (!Enum.IsDefined(typeof(TileSymbol), symbol)) throw new ArgumentOutOfRangeException("symbol");
            if (row < 0) throw new ArgumentOutOfRangeException("row");
            if (column < 0) throw new ArgumentOutOfRangeException("column");
            Id = id; Symbol = symbol; Row = row; Column = column;
        }
    }
}
