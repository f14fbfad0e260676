/*
 * The two shop tabs: purchasable items and the coin records list.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public enum ShopTab
    {
        Items,
        CoinRecords
    }
}
