/*
 * Holds the fixed level table for each game mode and answers lookups by mode and 1-based level
 * number. Build creates the table once as the static field initializer. The static constructor
 * then runs Validate, so a table that breaks any rule throws at first use of the class and leaves
 * the type unusable for the rest of the process. LevelDefinition checks each entry on its own:
 * positive sizes, an even cell count and a timer that matches the mode. Validate checks the rules
 * across the table: order, per-mode timer values and reward amounts.
 */
using System;
using System.Collections.Generic;

namespace DevilLink2.Gameplay
{
    /// <summary>Complete fixed 20-level progression for every mode.</summary>
    public static class LevelCatalog
    {
        /// <summary>Levels in each mode.</summary>
        public const int LevelsPerMode = 20;
        /// <summary>
        /// Field initializers run before the static constructor body, so levels is already filled
        /// when Validate reads it.
        /// </summary>
        private static readonly Dictionary<GameMode, IReadOnlyList<LevelDefinition>> levels = Build();

        /// <summary>
        /// Because this is an explicit static constructor, an exception from Validate makes every
        /// later access to LevelCatalog fail with a TypeInitializationException that wraps the
        /// original error.
        /// </summary>
        static LevelCatalog() => Validate();

        /// <summary>Returns a mode's immutable levels.</summary>
        public static IReadOnlyList<LevelDefinition> GetAll(GameMode mode)
        { GameModeGuard.Validate(mode); return levels[mode]; }

        /// <summary>Returns a level by its 1-20 number.</summary>
        public static LevelDefinition Get(GameMode mode, int level)
        {
            GameModeGuard.Validate(mode);
            if (level < 1 || level > LevelsPerMode) throw new ArgumentOutOfRangeException(nameof(level));
            // Level numbers are 1-based, so level 1 reads index 0 and level 20 reads index 19.
            return levels[mode][level - 1];
        }

        /// <summary>Returns the next incomplete level, or the last level when all are cleared.</summary>
        public static LevelDefinition GetNextLevel(GameMode mode, int highestCleared)
        {
            // highestCleared counts cleared levels from 0 to 20, so 0 is valid and means nothing
            // has been cleared yet.
            if (highestCleared < 0 || highestCleared > LevelsPerMode) throw new ArgumentOutOfRangeException(nameof(highestCleared));
            // The result is clamped to the last level: 0 gives level 1 and 7 gives 8, while both
            // 19 and 20 give level 20, so a fully cleared mode keeps returning its final level.
            // The mode itself is checked inside Get.
            return Get(mode, Math.Min(LevelsPerMode, highestCleared + 1));
        }

        /// <summary>Validates complete valid configuration at startup.</summary>
        public static void Validate()
        {
            // Together with the per-mode lookup below, this rejects a table that has an extra key
            // as well as one that is missing a mode.
            if (levels.Count != 3) throw new InvalidOperationException("Exactly three modes required.");
            foreach (GameMode mode in Enum.GetValues(typeof(GameMode)))
            {
                // A missing mode and a wrong level count both raise the same error.
                if (!levels.TryGetValue(mode, out var configured) || configured.Count != LevelsPerMode)
                    throw new InvalidOperationException("Each mode requires 20 levels.");
                for (int i = 0; i < configured.Count; i++)
                {
                    var level = configured[i];
                    // Each entry must sit at index Level - 1 under its own mode and be no wider
                    // than it is tall (Columns <= Rows). It must also have an even cell count, a
                    // positive coin reward and exactly one ticket. The constructor accepts a zero
                    // coin reward and any non-negative ticket reward, so those last two limits are
                    // enforced only here.
                    if (level.Mode != mode || level.Level != i + 1 || level.Columns > level.Rows ||
                        level.Columns <= 0 || level.Rows <= 0 || ((long)level.Columns * level.Rows) % 2 != 0 ||
                        level.ClearCoinReward <= 0 || level.ClearTicketReward != 1)
                        throw new InvalidOperationException("Invalid or incomplete level configuration.");
                    // Zen levels must have no timer and 0 seconds. TimeAttack levels must use a 6
                    // by 8 board with a limit that falls 4 seconds per level from 120, so index 0
                    // needs 120, index 9 needs 84 and index 19 needs 44. Every other mode must be
                    // timed at 180 seconds.
                    bool timerValid = mode == GameMode.Zen
                        ? !level.HasTimer && level.TimeLimitSeconds == 0
                        : mode == GameMode.TimeAttack
                            ? level.HasTimer && level.Columns == 6 && level.Rows == 8
                                  && level.TimeLimitSeconds == 120 - (4 * i)
                            : level.HasTimer && level.TimeLimitSeconds == 180;
                    if (!timerValid)
                        throw new InvalidOperationException("Mode-specific level rules are inconsistent.");
                }
            }
        }

        /// <summary>
        /// Each row gives mode, level, columns, rows, time limit in seconds, coin reward and ticket
        /// reward, in the LevelDefinition constructor's order. Array.AsReadOnly wraps each array,
        /// so callers of GetAll cannot replace entries through the returned list.
        /// </summary>
        private static Dictionary<GameMode, IReadOnlyList<LevelDefinition>> Build() => new Dictionary<GameMode, IReadOnlyList<LevelDefinition>>
        {
            { GameMode.Classic, Array.AsReadOnly(new[] {
                new LevelDefinition(GameMode.Classic,1,4,8,180,1000,1), new LevelDefinition(GameMode.Classic,2,4,9,180,1200,1),
                new LevelDefinition(GameMode.Classic,3,4,10,180,1400,1), new LevelDefinition(GameMode.Classic,4,4,11,180,1600,1),
                new LevelDefinition(GameMode.Classic,5,4,12,180,1800,1), new LevelDefinition(GameMode.Classic,6,4,13,180,2100,1),
                new LevelDefinition(GameMode.Classic,7,4,14,180,2300,1), new LevelDefinition(GameMode.Classic,8,6,10,180,2500,1),
                new LevelDefinition(GameMode.Classic,9,8,8,180,2700,1), new LevelDefinition(GameMode.Classic,10,7,10,180,2900,1),
                new LevelDefinition(GameMode.Classic,11,6,12,180,3100,1), new LevelDefinition(GameMode.Classic,12,8,10,180,3300,1),
                new LevelDefinition(GameMode.Classic,13,7,12,180,3500,1), new LevelDefinition(GameMode.Classic,14,8,11,180,3700,1),
                new LevelDefinition(GameMode.Classic,15,8,12,180,3900,1), new LevelDefinition(GameMode.Classic,16,7,14,180,4200,1),
                new LevelDefinition(GameMode.Classic,17,10,10,180,4400,1), new LevelDefinition(GameMode.Classic,18,9,12,180,4600,1),
                new LevelDefinition(GameMode.Classic,19,9,14,180,4800,1), new LevelDefinition(GameMode.Classic,20,10,14,180,5000,1) }) },
            { GameMode.TimeAttack, Array.AsReadOnly(new[] {
                new LevelDefinition(GameMode.TimeAttack,1,6,8,120,2000,1),
                new LevelDefinition(GameMode.TimeAttack,2,6,8,116,2200,1),
                new LevelDefinition(GameMode.TimeAttack,3,6,8,112,2400,1),
                new LevelDefinition(GameMode.TimeAttack,4,6,8,108,2600,1),
                new LevelDefinition(GameMode.TimeAttack,5,6,8,104,2800,1),
                new LevelDefinition(GameMode.TimeAttack,6,6,8,100,3100,1),
                new LevelDefinition(GameMode.TimeAttack,7,6,8,96,3300,1),
                new LevelDefinition(GameMode.TimeAttack,8,6,8,92,3500,1),
                new LevelDefinition(GameMode.TimeAttack,9,6,8,88,3700,1),
                new LevelDefinition(GameMode.TimeAttack,10,6,8,84,3900,1),
                new LevelDefinition(GameMode.TimeAttack,11,6,8,80,4100,1),
                new LevelDefinition(GameMode.TimeAttack,12,6,8,76,4300,1),
                new LevelDefinition(GameMode.TimeAttack,13,6,8,72,4500,1),
                new LevelDefinition(GameMode.TimeAttack,14,6,8,68,4700,1),
                new LevelDefinition(GameMode.TimeAttack,15,6,8,64,4900,1),
                new LevelDefinition(GameMode.TimeAttack,16,6,8,60,5200,1),
                new LevelDefinition(GameMode.TimeAttack,17,6,8,56,5400,1),
                new LevelDefinition(GameMode.TimeAttack,18,6,8,52,5600,1),
                new LevelDefinition(GameMode.TimeAttack,19,6,8,48,5800,1),
                new LevelDefinition(GameMode.TimeAttack,20,6,8,44,6000,1) }) },
            { GameMode.Zen, Array.AsReadOnly(new[] {
                new LevelDefinition(GameMode.Zen,1,6,8,0,1000,1), new LevelDefinition(GameMode.Zen,2,6,9,0,1200,1),
                new LevelDefinition(GameMode.Zen,3,7,8,0,1400,1), new LevelDefinition(GameMode.Zen,4,6,10,0,1600,1),
                new LevelDefinition(GameMode.Zen,5,8,8,0,1800,1), new LevelDefinition(GameMode.Zen,6,6,11,0,2100,1),
                new LevelDefinition(GameMode.Zen,7,7,10,0,2300,1), new LevelDefinition(GameMode.Zen,8,6,12,0,2500,1),
                new LevelDefinition(GameMode.Zen,9,6,13,0,2700,1), new LevelDefinition(GameMode.Zen,10,8,10,0,2900,1),
                new LevelDefinition(GameMode.Zen,11,7,12,0,3100,1), new LevelDefinition(GameMode.Zen,12,8,11,0,3300,1),
                new LevelDefinition(GameMode.Zen,13,9,10,0,3500,1), new LevelDefinition(GameMode.Zen,14,8,12,0,3700,1),
                new LevelDefinition(GameMode.Zen,15,7,14,0,3900,1), new LevelDefinition(GameMode.Zen,16,8,13,0,4200,1),
                new LevelDefinition(GameMode.Zen,17,9,12,0,4400,1), new LevelDefinition(GameMode.Zen,18,8,14,0,4600,1),
                new LevelDefinition(GameMode.Zen,19,8,15,0,4800,1), new LevelDefinition(GameMode.Zen,20,9,14,0,5000,1) }) },
        };
    }

    /// <summary>Immutable configuration of one mode level.</summary>
    public sealed class LevelDefinition
    {
        public GameMode Mode { get; }
        public int Level { get; }
        public int Columns { get; }
        public int Rows { get; }
        /// <summary>
        /// HasTimer is not a constructor argument; it is derived from the mode and is true for
        /// every mode except Zen.
        /// </summary>
        public bool HasTimer { get; }
        public int TimeLimitSeconds { get; }
        public int ClearCoinReward { get; }
        public int ClearTicketReward { get; }

        public LevelDefinition(GameMode mode, int level, int columns, int rows,
            int timeLimitSeconds, int clearCoinReward, int clearTicketReward)
        {
            GameModeGuard.Validate(mode);
            // The level range comes from LevelCatalog.LevelsPerMode, so a definition can only be
            // numbered 1 to 20.
            if (level < 1 || level > LevelCatalog.LevelsPerMode) throw new ArgumentOutOfRangeException(nameof(level));
            if (columns <= 0) throw new ArgumentOutOfRangeException(nameof(columns));
            if (rows <= 0) throw new ArgumentOutOfRangeException(nameof(rows));
            // The product is taken in long so that, for example, 50000 by 50000 (2.5 billion) is
            // caught as too large instead of wrapping around in int arithmetic.
            long cells = (long)columns * rows;
            if (cells > int.MaxValue || cells % 2 != 0)
                throw new ArgumentException("Board cell count must be even and representable.");
            bool timed = mode != GameMode.Zen;
            // Here a timed mode accepts any positive limit, and Zen must pass exactly 0. The exact
            // per-mode values (120 falling by 4, or 180) are checked only by
            // LevelCatalog.Validate.
            if (timed ? timeLimitSeconds <= 0 : timeLimitSeconds != 0)
                throw new ArgumentOutOfRangeException(nameof(timeLimitSeconds), "Zen has no timer; timed modes require positive seconds.");
            if (clearCoinReward < 0) throw new ArgumentOutOfRangeException(nameof(clearCoinReward));
            if (clearTicketReward < 0) throw new ArgumentOutOfRangeException(nameof(clearTicketReward));
            Mode = mode; Level = level; Columns = columns; Rows = rows;
            HasTimer = timed; TimeLimitSeconds = timeLimitSeconds;
            ClearCoinReward = clearCoinReward; ClearTicketReward = clearTicketReward;
        }
    }
}
