/*
 * Four reward kinds: coins, plus the Hint, Shuffle and Time items.
 */
namespace DevilLink2.Gameplay
{
    public enum RewardKind
    {
        Coins,
        Hint,
        Shuffle,
        Time
    }
}
