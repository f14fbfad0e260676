/*
 * Builds a full board with an even cell count, in which every symbol appears in pairs and the
 * order is shuffled deterministically from the seed. Tiles get Ids from 1 to columns times rows
 * and are laid out row by row.
 */
using System;
using System.Collections.Generic;

namespace DevilLink2.Core
{
    public static class BoardGenerator
    {
        public static Board Generate(int columns, int rows, int seed)
        {
            if (columns <= 0) throw new ArgumentOutOfRangeException("columns");
            if (rows <= 0) throw new ArgumentOutOfRangeException("rows");
            long totalLong = (long)columns * rows;
            if (totalLong > int.MaxValue || totalLong % 2 != 0)
                throw new ArgumentException("A full board requires an even, representable cell count.");
            var symbols = new List<TileSymbol>((int)totalLong);
            // Pairs cycle through the twelve symbols. A 4×3 board has six pairs, so symbols 0 to 5
            // appear twice each; a board with more than twelve pairs repeats symbols.
            for (int i = 0; i < totalLong / 2; i++)
            {
                TileSymbol symbol = (TileSymbol)(i % 12);
                symbols.Add(symbol); symbols.Add(symbol);
            }
            Shuffle(symbols, new Random(seed));
            var tiles = new List<Tile>((int)totalLong);
            for (int i = 0; i < totalLong; i++)
                tiles.Add(new Tile(i + 1, symbols[i], i / columns, i % columns));
            return new Board(columns, rows, tiles);
        }

        public static void Shuffle<T>(IList<T> values, Random random)
        {
            if (values == null) throw new ArgumentNullException("values");
            if (random == null) throw new ArgumentNullException("random");
            // Fisher–Yates shuffle: working from the end, each position swaps with a random index
            // at or below it.
            for (int i = values.Count - 1; i > 0; i--)
            {
                int j = random.Next(i + 1);
                T tmp = values[i]; values[i] = values[j]; values[j] = tmp;
            }
        }
    }
}
