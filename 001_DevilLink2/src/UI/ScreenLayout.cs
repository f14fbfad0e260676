/*
 * Holds fixed layout numbers for a 430 x 932 canvas with three stacked cards, plus a scale that
 * fits that canvas into another size.
 */
using System;

namespace DevilLink2.UI
{
    /// <summary>
    /// Fixed 430 x 932 canvas model shared by menu and game cards.
    /// </summary>
    public static class ScreenLayout
    {
        public const float Width = 430f;
        public const float Height = 932f;
        public const float HudHeight = 56f;
        public const float DockReserve = 82f;
        public const float CardGap = 8f;
        public const float CardInset = 12f;
        public const float CardHeight = 252.66667f;

        public static float CardTop( int index )
        {
            if( index < 0 || index > 2 )
                throw new ArgumentOutOfRangeException( nameof( index ) );
            // Index 1 gives 66 + 260.66667 = 326.66667, and index 2 gives 587.33334.
            return 66f + index * ( CardHeight + CardGap );
        }

        public static float FitScale( float width, float height )
        {
            if( float.IsNaN( width ) || float.IsNaN( height ) ||
                float.IsInfinity( width ) || float.IsInfinity( height ) ||
                width < 0f || height < 0f )
                throw new ArgumentOutOfRangeException( nameof( width ) );
            // The smaller ratio is used so the whole canvas fits. For example, 1080 x 1920 gives
            // min(2.51, 2.06) = 2.06, and a zero size gives 0.
            return Math.Min( width / Width, height / Height );
        }
    }
}
