/*
 * Drives a two-tab shop overlay: an item tab for buying three item types and a coin-records tab
 * listing the player's coin ledger. Build creates the whole hierarchy and wires every button, Bind
 * attaches a saved player, and Open resets the feedback line, selects the item tab and shows the
 * screen. A buy click passes through BuyClicked and TryPurchase to the player's shop. The
 * purchasing flag and the last click frame guard against repeated buys. After any change, Refresh
 * redraws coins, stock, prices and records, either through an attached ShopRecordsView or through
 * a pool of Text rows stacked in the scroll content.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using DevilLink2.Gameplay;
using DevilLink2.Persistence;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

namespace DevilLink2.UI
{
    public sealed class ShopScreen : UIScreen
    {
        /// <summary>
        /// Pool of record rows reused across refreshes; it grows one row at a time and surplus rows
        /// are hidden rather than destroyed.
        /// </summary>
        private readonly List<Text> recordRows = new List<Text>();
        /// <summary>
        /// lastPurchaseFrame starts at -1, which Time.frameCount never equals, so the first click
        /// is never swallowed; purchasing is set only for the duration of TryPurchase.
        /// </summary>
        private SavedPlayer player; private bool purchasing; private int lastPurchaseFrame = -1; private GameObject items; private GameObject records; private RectTransform content; private ScrollRect scroll; private Text emptyLabel; private Text footerLabel;
        public string RecordsText { get; private set; }
        public int VisibleRecordCount { get; private set; }
        public Button CloseButton { get; private set; }
        public Button ItemsButton { get; private set; }
        public Button RecordsButton { get; private set; }
        public Button[] BuyButtons { get; private set; }
        public Text[] StockLabels { get; private set; }
        public Text[] PriceLabels { get; private set; }
        public Text CoinsLabel { get; private set; }
        public Text SummaryLabel { get; private set; }
        public Text FeedbackLabel { get; private set; }
        public event Action CloseRequested;
        public ShopTab CurrentTab { get; private set; }

        /// <summary>
        /// Whole-number format with comma grouping independent of locale, e.g. 12345 gives "12,345"
        /// and -50 gives "-50".
        /// </summary>
        private static string Number(decimal value) => value.ToString("N0", CultureInfo.InvariantCulture);
        /// <summary>
        /// Until a player is bound, Refresh returns immediately and the labels stay empty.
        /// </summary>
        public void Bind(SavedPlayer value) { player = value; Refresh(); }
        /// <summary>
        /// SelectTab runs before SetVisible(true), so its IsVisible check sees the pre-open state.
        /// </summary>
        public void Open() { FeedbackLabel.text = ""; SelectTab(ShopTab.Items); SetVisible(true); Refresh(); }
        public void SelectTab(ShopTab tab)
        {
            // The tab sound plays only for a real switch on a visible screen, not when the current
            // tab is selected again.
            if (IsVisible && CurrentTab != tab) Presentation.AudioManager.Sound(Presentation.AudioCue.UI_Tab);
            CurrentTab = tab; items.SetActive(tab == ShopTab.Items); records.SetActive(tab == ShopTab.CoinRecords);
            footerLabel.text = tab == ShopTab.Items ? "Buying adds to inventory. Game time keeps running." : "Showing up to 200 records · Times in UTC";
            // The button of the active tab is disabled so it cannot be clicked again.
            ItemsButton.interactable = tab != ShopTab.Items; RecordsButton.interactable = tab != ShopTab.CoinRecords;
            Refresh();
            // A normalized position of 1 scrolls the records list back to its top after every tab
            // change.
            scroll.verticalNormalizedPosition = 1f;
        }

        /// <summary>
        /// Returns InvalidTransactionId without calling the shop when the screen is hidden, no
        /// player is bound or a purchase is already running. Otherwise it returns the shop's status
        /// and maps it to a feedback message.
        /// </summary>
        public PurchaseStatus TryPurchase(ItemType type, Guid operationId)
        {
            if (!IsVisible || player == null || purchasing) return PurchaseStatus.InvalidTransactionId;
            purchasing = true;
            try
            {
                PurchaseStatus status = player.Shop.TryBuy(type, operationId);
                // Success shows a different message while the player still has a pending save; any
                // status not listed falls back to "Purchase unavailable."
                FeedbackLabel.text = status == PurchaseStatus.Success ? (player.HasPendingSave ? "PURCHASED - save pending; retry on next save." : "PURCHASED +1")
                    : status == PurchaseStatus.InsufficientCoins ? "NOT ENOUGH COINS" : status == PurchaseStatus.DuplicateTransaction ? "Already purchased. No additional charge." : status == PurchaseStatus.InventoryFull ? "INVENTORY FULL" : "Purchase unavailable.";
                Refresh();
                return status;
            }
            finally { purchasing = false; }
        }
        /// <summary>
        /// Accepts one click per frame and gives each accepted click a new Guid, so every click is
        /// a distinct operation for the shop.
        /// </summary>
        private void BuyClicked(ItemType type)
        {
            if (lastPurchaseFrame == Time.frameCount) return;
            lastPurchaseFrame = Time.frameCount;
            TryPurchase(type, Guid.NewGuid());
        }

        public void Refresh()
        {
            if (player == null) return;
            CoinsLabel.supportRichText = true;
            CoinsLabel.text = Number(player.Economy.Coins);
            // Index i is cast to ItemType, so labels 0 to 2 must follow the same order as the
            // names built in Build.
            for (int i = 0; i < 3; i++)
            {
                StockLabels[i].text = "OWNED " + Number(player.Economy.Inventory.GetCount((ItemType)i));
                PriceLabels[i].text = Number(ShopService.Price((ItemType)i)) + " COINS";
            }
            CoinLedger ledger = player.Economy.Ledger;
            SummaryLabel.text = "INCOME  +" + Number(ledger.Income) + "    SPENT  -" + Number(ledger.Expenses) + "\nRetained records only (max " + 200 + ")";
            // With a ShopRecordsView present, entries are only counted here and the view renders
            // the ledger. y starts at 8 as top padding for the row stack.
            var presenter = GetComponent<ShopRecordsView>(); StringBuilder combined = new StringBuilder(); float y = 8f; int visible = 0;
            foreach (CoinTransaction entry in ledger.Entries)
            {
                // start marks where this entry's text begins, so its slice of the combined buffer
                // can be copied into its own row.
                int start = combined.Length; bool income = entry.Delta > 0;
                // Only the description is escaped, so markup characters in it are shown as text
                // instead of being parsed as rich-text tags.
                combined.Append("<color=#").Append(income ? "34E0FF" : "FFD34D").Append(">").Append(income ? "INCOME +" : "EXPENSE ").Append(Number(entry.Delta)).Append("</color>  ").Append(entry.Category).Append('\n').Append(Escape(entry.Description)).Append('\n').Append(entry.TimestampUtc.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture)).Append("\n\n");
                if (presenter) { visible++; continue; }
                // The pool grows only when every existing row is in use, e.g. a fourth entry with
                // three pooled rows creates Record3.
                if (visible == recordRows.Count) { Text row = UIBuilder.Label("Record" + visible, content, "", 12, UIBuilder.TextColor, 0f, 0f, 366f, 100f, alignment: TextAnchor.UpperLeft); row.supportRichText = true; recordRows.Add(row); }
                // Each row is at least 70 units tall, e.g. preferredHeight 90 gives 98, and y
                // advances by that height.
                Text label = recordRows[visible++]; label.gameObject.SetActive(true); label.text = combined.ToString(start, combined.Length - start); float height = Mathf.Max(70f, label.preferredHeight + 8f);
                UIBuilder.Place(label.rectTransform, 0f, y, 366f, height); y += height;
            }
            RecordsText = combined.Length == 0 ? "NO COIN RECORDS YET" : combined.ToString();
            VisibleRecordCount = visible; emptyLabel.gameObject.SetActive(visible == 0); if (presenter) presenter.Refresh(ledger);
            // Rows beyond this refresh's count are hidden, e.g. five pooled rows and three entries
            // hide rows 3 and 4.
            for (int i = visible; i < recordRows.Count; i++) recordRows[i].gameObject.SetActive(false);
            // Content is never shorter than the 414-unit viewport, e.g. three 70-unit rows give y
            // = 218, so the height stays 414.
            content.sizeDelta = new Vector2(366f, Mathf.Max(414f, y));
        }
        /// <summary>
        /// The ampersand is replaced first so the entities added afterwards are not escaped a
        /// second time.
        /// </summary>
        private static string Escape(string value) => value.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;");

        public static ShopScreen Build(Transform parent)
        {
            RectTransform root = UIBuilder.Rect("ShopScreen", parent, 0f, 0f, ScreenLayout.Width, ScreenLayout.Height);
            // The semi-transparent scrim catches raycasts, so clicks cannot reach UI behind the
            // shop.
            Image scrim = root.gameObject.AddComponent<Image>(); scrim.color = new Color(0f, 0f, 0f, .85f); scrim.raycastTarget = true;
            ShopScreen screen = root.gameObject.AddComponent<ShopScreen>();
            RoundedPanel card = UIBuilder.Fill("Card", root, UIBuilder.Gold, UIBuilder.Hex("A56600"), 10f, 100f, 410f, 732f, 18f);
            RoundedPanel face = UIBuilder.Fill("Face", card.transform, UIBuilder.Panel, UIBuilder.Hex("150F25"), 2f, 2f, 406f, 728f, 16f);
            UIBuilder.Label("Title", face.transform, "SHOP", 23, UIBuilder.LightGold, 18f, 12f, 268f, 42f, alignment: TextAnchor.MiddleLeft);
            screen.CloseButton = UIBuilder.Button("Close", face.transform, "X", 344f, 10f, 48f, 44f, UIBuilder.Gold, UIBuilder.Hex("A56600"), 16);
            // Close requests are ignored while the screen is hidden.
            screen.CloseButton.onClick.AddListener(() => { if (screen.IsVisible) screen.CloseRequested?.Invoke(); });
            screen.CoinsLabel = UIBuilder.Label("Balance", face.transform, "", 17, UIBuilder.Gold, 18f, 58f, 370f, 32f, alignment: TextAnchor.MiddleLeft);
            screen.ItemsButton = UIBuilder.Button("ItemsTab", face.transform, "ITEMS", 18f, 104f, 174f, 46f, UIBuilder.LightGold, UIBuilder.Gold, 13);
            screen.RecordsButton = UIBuilder.Button("RecordsTab", face.transform, "COIN RECORDS", 204f, 104f, 184f, 46f, UIBuilder.LightGold, UIBuilder.Gold, 13);
            screen.ItemsButton.onClick.AddListener(() => screen.SelectTab(ShopTab.Items)); screen.RecordsButton.onClick.AddListener(() => screen.SelectTab(ShopTab.CoinRecords));

            screen.items = UIBuilder.Rect("Items", face.transform, 18f, 170f, 370f, 466f).gameObject;
            screen.BuyButtons = new Button[3]; screen.StockLabels = new Text[3]; screen.PriceLabels = new Text[3];
            string[] names = { "HINT", "SHUFFLE", "TIME +30 SECONDS" };
            string[] descriptions = { "Highlight a connectable pair.", "Rearrange remaining tiles.", "Add 30 seconds (timed modes)." };
            string[] icons = { "?", "<>", "+30" };
            for (int i = 0; i < 3; i++)
            {
                // The loop variable is copied so each listener keeps its own item index.
                int index = i;
                // Item panels are 140 units tall and spaced 150 apart, at y 0, 150 and 300.
                RoundedPanel item = UIBuilder.Fill("Item" + ((ItemType)i), screen.items.transform, UIBuilder.Hex("222D46"), UIBuilder.Hex("131C2E"), 0f, i * 150, 370f, 140f, 13f);
                UIBuilder.Label("Icon", item.transform, i == 1 ? "<>" : icons[i], 22, UIBuilder.Gold, 8f, 14f, 44f, 44f);
                UIBuilder.Label("Name", item.transform, names[i], 13, UIBuilder.LightGold, 60f, 10f, 300f, 26f, alignment: TextAnchor.MiddleLeft);
                UIBuilder.Label("Description", item.transform, descriptions[i], 11, UIBuilder.TextColor, 60f, 38f, 300f, 34f, alignment: TextAnchor.MiddleLeft);
                screen.StockLabels[i] = UIBuilder.Label("Stock", item.transform, "", 12, UIBuilder.Muted, 12f, 80f, 200f, 22f, alignment: TextAnchor.MiddleLeft);
                screen.PriceLabels[i] = UIBuilder.Label("Price", item.transform, "", 13, UIBuilder.Gold, 12f, 106f, 220f, 24f, alignment: TextAnchor.MiddleLeft);
                screen.BuyButtons[i] = UIBuilder.Button("Buy", item.transform, "BUY +1", 246f, 82f, 112f, 46f, UIBuilder.LightGold, UIBuilder.Hex("F2A80C"), 13);
                screen.BuyButtons[i].onClick.AddListener(() => screen.BuyClicked((ItemType)index));
            }

            screen.records = UIBuilder.Rect("CoinRecords", face.transform, 18f, 166f, 370f, 470f).gameObject;
            screen.SummaryLabel = UIBuilder.Label("Summary", screen.records.transform, "", 12, UIBuilder.LightGold, 0f, 0f, 370f, 48f); RectTransform viewport = UIBuilder.Rect("Viewport", screen.records.transform, 0f, 56f, 370f, 414f);
            // RectMask2D clips the record rows to the viewport; the faint image tints its
            // background.
            viewport.gameObject.AddComponent<RectMask2D>(); Image mask = viewport.gameObject.AddComponent<Image>(); mask.color = new Color(0f, 0f, 0f, .15f);
            screen.content = UIBuilder.Rect("Content", viewport, 2f, 0f, 366f, 420f); screen.emptyLabel = UIBuilder.Label("Empty", screen.content, "NO COIN RECORDS YET", 12, UIBuilder.TextColor, 0f, 8f, 366f, 60f);
            // Vertical-only scrolling with clamped movement, so the list cannot be dragged past
            // its ends.
            screen.scroll = viewport.gameObject.AddComponent<ScrollRect>(); screen.scroll.viewport = viewport; screen.scroll.content = screen.content; screen.scroll.horizontal = false; screen.scroll.vertical = true; screen.scroll.movementType = ScrollRect.MovementType.Clamped;
            screen.FeedbackLabel = UIBuilder.Label("Feedback", face.transform, "", 12, UIBuilder.LightGold, 18f, 642f, 370f, 44f); screen.footerLabel = UIBuilder.Label("Note", face.transform, "Buying adds to inventory. Game time keeps running.", 10, UIBuilder.Muted, 18f, 694f, 370f, 24f);
            // The screen starts hidden until Open is called.
            screen.SetVisible(false); return screen;
        }
    }
}
