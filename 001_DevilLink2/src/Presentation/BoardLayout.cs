/*
 * Describes where tiles sit on a board and works out tile size and board size for an available
 * area. TilePosition measures from the top-left corner, with y growing negative downward.
 * Calculate fits a fixed 418 by 385 area with tiles clamped between 18 and 44. CalculateResponsive
 * fits a given area with tiles up to 60, a gap of 3 and padding scaled to the tile. FitWidth gives
 * a scale factor no larger than 1.
 */
using System;
using UnityEngine;

namespace DevilLink2.Presentation
{
    /// <summary>Tile size, board size, cell gap and padding of a laid-out board.</summary>
    public readonly struct BoardLayout
    {
        public float TileSize { get; }
        public Vector2 Size { get; }
        public float CellGap { get; }
        public float Padding { get; }
        public BoardLayout(float tileSize, Vector2 size) { TileSize = tileSize; Size = size; CellGap = 2f; Padding = 16f; }
        public BoardLayout(float tileSize, Vector2 size, float gap, float padding) { TileSize = tileSize; Size = size; CellGap = gap; Padding = padding; }
        public Vector2 TilePosition(int row, int column)
        {
            // With padding 16, tile 40 and gap 2, row 1 column 2 gives (16 + 2 * 42, -(16 + 42)) =
            // (100, -58).
            return new Vector2(Padding + column * (TileSize + CellGap), -(Padding + row * (TileSize + CellGap)));
        }
    }
    public static class BoardLayoutCalculator
    {
        public const int Gap = 2, Inset = 4, Pad = 12, AreaWidth = 418, AreaHeight = 385;
        public static BoardLayout Calculate(int columns, int rows)
        {
            if (columns <= 0 || rows <= 0) throw new ArgumentOutOfRangeException();
            // For 10 columns by 8 rows, height gives floor(339 / 8) = 42 and width gives floor(368
            // / 10) = 36, so the tile is 36 and the board is 410 by 334; the two-argument
            // constructor's defaults of gap 2 and padding 16 equal Gap and Pad + Inset.
            float tile = Mathf.Max(18f, Mathf.Min(44f, Mathf.Floor((AreaHeight - (Pad + Inset) * 2f - Gap * (rows - 1f)) / rows), Mathf.Floor((AreaWidth - (Pad + Inset) * 2f - Gap * (columns - 1f)) / columns)));
            return new BoardLayout(tile, new Vector2(columns * tile + Gap * (columns - 1f) + (Pad + Inset) * 2f,
                rows * tile + Gap * (rows - 1f) + (Pad + Inset) * 2f));
        }
        public static BoardLayout CalculateResponsive(int columns, int rows, Vector2 area)
        {
            if (columns <= 0 || rows <= 0 || float.IsNaN(area.x) || float.IsNaN(area.y) || float.IsInfinity(area.x) || float.IsInfinity(area.y) ||
                area.x <= 22f || area.y <= 22f) throw new ArgumentOutOfRangeException();
            // For 10 by 8 in a 500 by 400 area, floor(488 / 11 - 3) = 41 and floor(388 / 9 - 3) =
            // 40 give a tile of 40, inset 29 and a board of 485 by 399.
            float tile = Mathf.Min(60f, Mathf.Floor((area.x - Pad) / (columns + 1f) - 3f),
                Mathf.Floor((area.y - Pad) / (rows + 1f) - 3f));
            // Areas too small for a 1-unit tile throw instead of returning a zero-size layout.
            if (tile < 1f) throw new ArgumentOutOfRangeException("area");
            float inset = tile * 0.5f + 3f + 6f;
            return new BoardLayout(tile, new Vector2(columns * tile + (columns - 1f) * 3f + 2f * inset,
                rows * tile + (rows - 1f) * 3f + 2f * inset), 3f, inset);
        }
        public static float FitWidth(BoardLayout layout, float viewportWidth)
        {
            // A 410-wide board in a 205-wide viewport gives 0.5; wider viewports give 1, and a
            // negative width is treated as 0.
            return Mathf.Min(1f, Mathf.Max(0f, viewportWidth) / layout.Size.x);
        }
    }
}
