/*
 * Tracks owned item counts and sells items through PlayerEconomy. ItemInventory keeps its counts
 * in an array built in the order hint, shuffle, time and indexed by the ItemType value.
 * ShopService fixes prices and forwards each purchase, with its transaction id, to the economy.
 */
using System;

namespace DevilLink2.Gameplay
{
    public sealed class ItemInventory
    {
        readonly int[] counts;
        public ItemInventory(int hint = 1, int shuffle = 1, int time = 0)
        { if (hint < 0 || shuffle < 0 || time < 0) throw new ArgumentOutOfRangeException(nameof(hint)); counts = new[] { hint, shuffle, time }; }
        public int GetCount(ItemType type) { Validate(type); return counts[(int)type]; }
        internal bool CanAdd(ItemType type) { return GetCount(type) < int.MaxValue; }
        /// <summary>
        /// checked makes an increment past int.MaxValue throw; CanAdd lets callers test for that
        /// first.
        /// </summary>
        internal void Add(ItemType type) { Validate(type); counts[(int)type] = checked(counts[(int)type] + 1); }
        /// <summary>
        /// Returns false at zero, so counts never go negative.
        /// </summary>
        internal bool Consume(ItemType type) { if (GetCount(type) == 0) return false; counts[(int)type]--; return true; }
        internal static void Validate(ItemType type) { if (!Enum.IsDefined(typeof(ItemType), type)) throw new ArgumentOutOfRangeException(nameof(type)); }
    }
    public sealed class ShopService
    {
        readonly PlayerEconomy economy;
        public ShopService(PlayerEconomy economy) { this.economy = economy ?? throw new ArgumentNullException(nameof(economy)); }
        public static int Price(ItemType type) { switch (type) { case ItemType.Hint: return 2000; case ItemType.Shuffle: return 5000; case ItemType.Time: return 3000; default: throw new ArgumentOutOfRangeException(nameof(type)); } }
        public PurchaseStatus TryBuy(ItemType type, Guid transactionId) { return economy.Purchase(type, transactionId); }
    }
}
