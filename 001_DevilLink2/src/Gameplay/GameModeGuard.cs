/*
 * Throws ArgumentOutOfRangeException for any GameMode value that is not a defined enum member.
 */
using System;
using DevilLink2.Core;

namespace DevilLink2.Gameplay
{
    static class GameModeGuard
    {
        internal static void Validate(GameMode mode)
        {
            if (!Enum.IsDefined(typeof(GameMode), mode)) throw new ArgumentOutOfRangeException(nameof(mode));
        }
    }
}
