/*
 * Six states of a game's flow, from ready through paused to its endings.
 */
namespace DevilLink2.Gameplay
{
    public enum GameFlowState
    {
        Ready,
        Running,
        Paused,
        Victory,
        Defeat,
        Abandoned
    }
}
