/*
 * Three victory reward outcomes: granted, capacity exceeded, or already processed.
 */
namespace DevilLink2.Gameplay
{
    public enum VictoryRewardStatus
    {
        Granted,
        CapacityExceeded,
        AlreadyProcessed
    }
}
