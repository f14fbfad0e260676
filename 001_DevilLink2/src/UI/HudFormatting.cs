/*
 * Formats the HUD clock as zero-padded minutes and seconds, or an infinity sign for untimed modes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public static class HudFormatting
    {
        public static string Time(bool hasTimer, double remaining)
        {
            if (!hasTimer) return "∞";
            // Rounds up and clamps negatives to zero, so 59.2 shows 01:00.
            var seconds = (long)Math.Ceiling(Math.Max(0, remaining));
            return (seconds / 60).ToString("00", System.Globalization.CultureInfo.InvariantCulture) + ":" + (seconds % 60).ToString("00", System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
