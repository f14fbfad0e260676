/*
 * Width and maximum-height values for each PopupSize, all below one; the large pair exceeds the
 * compact pair on both.
 */
namespace DevilLink2.UI
{
    public static class PopupSizeSpecification
    {
        public const float LargeWidth = 0.94f;
        public const float LargeMaxHeight = 0.88f;
        public const float CompactWidth = 0.84f;
        public const float CompactMaxHeight = 0.82f;
    }
}
