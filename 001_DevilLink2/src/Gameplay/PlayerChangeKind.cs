/*
 * Three kinds of player change: a purchase, an item use, a reward.
 */
using DevilLink2.Persistence;

namespace DevilLink2.Gameplay
{
    public enum PlayerChangeKind { Purchase, ItemUsed, Reward }
}
