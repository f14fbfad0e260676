using System;

namespace DevilLink2.Gameplay
{
    /// <summary>Tracks the highest cleared level for each mode.</summary>
    public sealed class ModeProgress
    {
        /// <summary>
        /// There is one slot per mode, indexed by the enum's integer value; every access validates
        /// the mode first.
        /// </summary>
        private readonly int[] highestCleared = new int[3];

        /// <summary>Gets the highest cleared level (0-20) for a mode.</summary>
        public int GetHighestCleared(GameMode mode) { GameModeGuard.Validate(mode); return highestCleared[(int)mode]; }

        /// <summary>Records a cleared level without ever moving progress backwards.</summary>
        public void RecordClear(GameMode mode, int level)
        {
            GameModeGuard.Validate(mode);
            if (level < 1 || level > LevelCatalog.LevelsPerMode) throw new ArgumentOutOfRangeException(nameof(level));
            // Replaying an earlier level never lowers progress; clearing 3 after 7 keeps 7.
            highestCleared[(int)mode] = Math.Max(highestCleared[(int)mode], level);
        }
    }
}
