/*
 * The three top-level pages: start, lobby and gameplay screens.
 */
namespace DevilLink2.UI
{
    public enum UIPage
    {
        Start,
        Lobby,
        Gameplay
    }
}
