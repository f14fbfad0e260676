/*
 * Two final outcomes of a game: Victory or Defeat.
 */
namespace DevilLink2.Gameplay
{
    public enum GameOutcome
    {
        Victory,
        Defeat
    }
}
