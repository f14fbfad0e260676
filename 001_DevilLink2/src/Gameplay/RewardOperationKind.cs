/*
 * Two reward operations; RewardState.Commit branches on them when it updates dates.
 */
namespace DevilLink2.Gameplay
{
    public enum RewardOperationKind { DailyCheckIn, WheelSpin }
}
