/*
 * Seventeen sound cues, grouped by prefix into interface, tile, combo, item, coin, daily, wheel
 * and game-end sounds.
 */
namespace DevilLink2.Presentation
{
    public enum AudioCue
    {
        UI_Click,
        UI_Open,
        UI_Close,
        UI_Tab,
        Tile_Select,
        Tile_Invalid,
        Tile_Match,
        Combo_Up,
        Item_Hint,
        Item_Shuffle,
        Item_Time,
        Coin_Reward,
        Daily_Claim,
        Wheel_Spin,
        Wheel_Win,
        Victory,
        Defeat
    }
}
