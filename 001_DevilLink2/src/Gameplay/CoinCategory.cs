/*
 * Enumerates five coin categories, from level victories to lucky wheel spins.
 */
using DevilLink2.Persistence;

namespace DevilLink2.Gameplay
{
    public enum CoinCategory
    {
        LevelVictory,
        ShopPurchase,
        Reward,
        DailyCheckIn,
        LuckyWheel
    }
}
