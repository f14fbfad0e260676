/*
 * Three item types that can be held and used: Hint, Shuffle, Time.
 */
namespace DevilLink2.Gameplay
{
    public enum ItemType { Hint, Shuffle, Time }
}
