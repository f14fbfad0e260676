/*
 * Music choices: none, the lobby track, or the gameplay track.
 */
namespace DevilLink2.Presentation
{
    public enum MusicTrack
    {
        None,
        Lobby,
        Gameplay
    }
}
