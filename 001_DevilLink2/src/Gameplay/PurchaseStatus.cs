/*
 * Six purchase results, covering coins, duplicates, invalid items or Ids, and full inventory.
 */
using System.Collections.Concurrent;

namespace DevilLink2.Gameplay
{
    public enum PurchaseStatus
    {
        Success, InsufficientCoins, DuplicateTransaction, InvalidItem,
        InvalidTransactionId, InventoryFull
    }
}
