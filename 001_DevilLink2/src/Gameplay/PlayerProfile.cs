/*
 * Validates and holds a player's nickname and avatar. The constructor rejects anything that
 * NicknameError or IsAvatar refuses, so every instance carries a valid pair.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace DevilLink2.Gameplay
{
    /// <summary>Immutable public player profile.</summary>
    public sealed class PlayerProfile
    {
        public const string DefaultNickname = "LuckyPlayer";
        public const string DefaultAvatar = "gem";
        public const string ExamplePlayerId = "10086001";
        public const string ExampleBestScore = "9,400";
        public string Nickname { get; }
        public string Avatar { get; }

        public PlayerProfile(string nickname = DefaultNickname, string avatar = DefaultAvatar)
        {
            var nicknameError = NicknameError(nickname);
            if (nicknameError != null) throw new ArgumentException(nicknameError, nameof(nickname));
            if (!IsAvatar(avatar)) throw new ArgumentException("Select a valid avatar.", nameof(avatar));
            Nickname = nickname;
            Avatar = avatar;
        }

        public static IReadOnlyList<string> Avatars { get; } = Array.AsReadOnly(new[] {
            DefaultAvatar, "crown", "coin", "dice", "clover", "star", "moon", "rocket" });

        public static bool IsAvatar(string value)
        {
            // Uses an exact, case-sensitive match against the eight listed avatars, and null
            // matches none of them.
            foreach (string avatar in Avatars) if (avatar == value) return true;
            return false;
        }

        private static readonly HashSet<string> Reserved =
            new HashSet<string>(new[] { "admin", "guest", "support", "royal", "carnival", "system", "moderator", "root", "staff", "official" }, StringComparer.OrdinalIgnoreCase);

        public static string NicknameError(string value)
        {
            // Length is counted in UTF-16 code units, and null fails here before any pattern runs.
            if (value == null || value.Length < 3 || value.Length > 20) return "Use 3 to 20 characters.";
            // This is checked apart from the full pattern so a bad first character gets its own
            // message. For example, "1abc" fails here and "ab c" fails on the next line.
            if (!Regex.IsMatch(value, @"^[A-Za-z]")) return "The first character must be an English letter.";
            if (!Regex.IsMatch(value, @"\A[A-Za-z][A-Za-z0-9_-]*\z")) return "Only English letters, numbers, - and _ are allowed.";
            // Reserved names match ignoring case, so "Admin" and "ADMIN" are rejected. A name that
            // only contains one, such as "admin2", passes.
            if (Reserved.Contains(value)) return "This nickname is reserved.";
            return null;
        }
    }
}
