/*
 * Six outcomes of clicking a tile, from ignored to a match.
 */
namespace DevilLink2.Interaction
{
    public enum TileClickResult
    {
        Ignored,
        Selected,
        Deselected,
        Switched,
        InvalidLink,
        Matched
    }
}
