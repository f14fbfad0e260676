/*
 * Keeps the lobby's sprite references in one asset and maps numeric mode and navigation slots to
 * sprites.
 */
using UnityEngine;

namespace DevilLink2.UI
{
    public sealed class LobbyArtCatalog : ScriptableObject
    {
        public Sprite Background;
        public Sprite Logo;
        public Sprite Panel;
        public Sprite Coins;
        public Sprite Tickets;
        public Sprite HelpIcon;
        public Sprite CoinIcon;
        public Sprite PointerGem;
        public Sprite SettingsIcon;
        public Sprite[] Avatars;
        public Sprite Classic;
        public Sprite TimeAttack;
        public Sprite Zen;
        public Sprite Daily;
        public Sprite Wheel;
        public Sprite Shop;
        public Sprite Profile;
        public Sprite Settings;
        /// <summary>
        /// Slot 0 is Classic, 1 is Time Attack and 2 is Zen. Any other index, including negative
        /// ones, returns null, so callers must handle a missing sprite.
        /// </summary>
        public Sprite Mode(int index)
        {
            switch (index)
            {
                case 0: return Classic;
                case 1: return TimeAttack;
                case 2: return Zen;
                default: return null;
            }
        }
        /// <summary>
        /// Slots 0 to 4 map to Daily, Wheel, Shop, Profile and Settings in that order; any other
        /// index returns null.
        /// </summary>
        public Sprite Navigation(int index)
        {
            switch (index)
            {
                case 0: return Daily;
                case 1: return Wheel;
                case 2: return Shop;
                case 3: return Profile;
                case 4: return Settings;
                default: return null;
            }
        }
    }
}
