/*
 * Eight popup kinds, from daily check-in through to the result popup.
 */
namespace DevilLink2.UI
{
    public enum PopupKind
    {
        Daily, Wheel, Shop, Profile, Settings, Help, Pause, Result
    }
}
