/*
 * Seven results of using an item, from success to an operation failure.
 */
namespace DevilLink2.Gameplay
{
    public enum ItemUseStatus
    {
        Success,
        InsufficientInventory,
        GameNotRunning,
        InteractionLocked,
        NoAvailablePair,
        UnsupportedMode,
        OperationFailed
    }
}
