/*
 * Three game modes: Classic, TimeAttack and Zen, with default values.
 */
namespace DevilLink2.Gameplay
{
    public enum GameMode
    {
        Classic,
        TimeAttack,
        Zen
    }
}
