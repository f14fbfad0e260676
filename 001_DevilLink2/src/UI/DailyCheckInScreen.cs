/*
 * Builds and runs a modal daily check-in screen over a player's saved data. Build creates the
 * whole hierarchy once, starts it hidden and wires Close and Claim. Bind supplies the SavedPlayer,
 * and Refresh redraws every day card, the balances and the feedback line from the current check-in
 * status. Open, a once-per-second Update and Claim all call Refresh. The claiming flag is shared
 * between Claim and Refresh so a claim in progress owns the button state and the feedback text.
 * DailyClaimImage is a separate Image that stretches a sprite in five horizontal slices.
 */
using System;
using System.Globalization;
using DevilLink2.Gameplay;
using DevilLink2.Persistence;
using DevilLink2.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    // Five-column panel: the ribbon caps and the center strip scale with the rect height, the gaps between them stretch.
    internal sealed class DailyClaimImage : Image
    {
        /// <summary>
        /// Splits the sprite into five columns at 0, 20, 42, 58, 80 and 100 percent of its UVs; the
        /// outer columns and the middle column keep their aspect, and columns 1 and 3 absorb the
        /// remaining width. Example: a 100x40 sprite in a 200x20 rect gives scale 0.5, caps of 10
        /// and a middle strip 8 wide around the center.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            // An override sprite, when set, is drawn in place of the assigned sprite.
            Sprite sprite = overrideSprite ? overrideSprite : this.sprite;
            // With no sprite at all, the stock Image drawing is used unchanged.
            if (!sprite) { base.OnPopulateMesh(mesh); return; }
            mesh.Clear();
            Rect r = GetPixelAdjustedRect();
            // Outer UVs keep the slices inside the sprite's own region when it is packed in an
            // atlas.
            Vector4 uv = UnityEngine.Sprites.DataUtility.GetOuterUV(sprite);
            float w = sprite.rect.width, h = sprite.rect.height;
            float scale = r.height / h;
            float cap = w * .2f;
            float gap = w * .16f;
            // Caps plus middle strip must fit the width. With the 100-wide sprite in a rect 20
            // wide, 20/56 ≈ 0.357 wins over the height ratio, so the three fixed columns fill the
            // rect exactly and the stretched columns shrink to zero.
            scale = Mathf.Min(scale, r.width / (cap * 2f + gap));
            float left = cap * scale;
            float center = gap * scale * .5f;
            float[] x = { r.xMin, r.xMin + left, r.center.x - center, r.center.x + center, r.xMax - left, r.xMax };
            float[] t = { 0, .2f, .42f, .58f, .8f, 1 };
            for (int i = 0; i < 5; i++)
            {
                int start = mesh.currentVertCount;
                float u0 = Mathf.Lerp(uv.x, uv.z, t[i]), u1 = Mathf.Lerp(uv.x, uv.z, t[i + 1]);
                // Each column is one quad with vertices bottom-left, top-left, top-right,
                // bottom-right, split into two triangles.
                mesh.AddVert(new Vector3(x[i], r.yMin), color, new Vector2(u0, uv.y));
                mesh.AddVert(new Vector3(x[i], r.yMax), color, new Vector2(u0, uv.w));
                mesh.AddVert(new Vector3(x[i + 1], r.yMax), color, new Vector2(u1, uv.w));
                mesh.AddVert(new Vector3(x[i + 1], r.yMin), color, new Vector2(u1, uv.y));
                mesh.AddTriangle(start, start + 1, start + 2);
                mesh.AddTriangle(start, start + 2, start + 3);
            }
        }
    }

    public sealed class DailyCheckInScreen : UIScreen
    {
        public Button ClaimButton { get; private set; }
        public Button CloseButton { get; private set; }
        public Text ProgressLabel { get; private set; }
        public Text BalanceLabel { get; private set; }
        public Text FeedbackLabel { get; private set; }
        public Text[] RewardLabels { get; private set; }
        public Text[] StateLabels { get; private set; }
        private SavedPlayer player;
        /// <summary>
        /// True only inside Claim; it blocks re-entry, disables the button and stops Refresh from
        /// overwriting Claim's feedback.
        /// </summary>
        private bool claiming;
        /// <summary>
        /// Unscaled time at which Update next refreshes.
        /// </summary>
        private float nextRefresh;
        public event Action CloseRequested;

        /// <summary>
        /// A null player is stored without a redraw, and later Refresh calls return early, leaving
        /// the labels as they were.
        /// </summary>
        public void Bind(SavedPlayer value) { player = value; if (player != null) Refresh(); }
        /// <summary>
        /// Clears the previous claim message before showing; Refresh then writes the current status
        /// text.
        /// </summary>
        public void Open() { FeedbackLabel.text = ""; SetVisible(true); Refresh(); }

        public void Refresh()
        {
            if (player == null) return;
            CheckInStatus status = player.CheckIn.GetCheckInStatus();
            ProgressLabel.text = "NEXT: DAY " + status.Day + " / 7";
            BalanceLabel.text = "COINS " + player.Economy.Coins.ToString("N0", CultureInfo.InvariantCulture) +
                                " | HINT " + player.Economy.Inventory.GetCount(ItemType.Hint) +
                                " | SHUFFLE " + player.Economy.Inventory.GetCount(ItemType.Shuffle) +
                                " | TIME " + player.Economy.Inventory.GetCount(ItemType.Time);
            // Day 1 together with AlreadyClaimed or ClockRolledBack is drawn as every card claimed
            // and none next, rather than as day 1 pending.
            bool wholeClaimed = status.Day == 1 && (status.Status == RewardStatus.AlreadyClaimed || status.Status == RewardStatus.ClockRolledBack);
            for (int i = 0; i < RewardCatalog.CheckInDays; i++)
            {
                // Example: Day 3 marks cards 1 and 2 claimed, card 3 as next (AVAILABLE if
                // claimable, otherwise NEXT) and the rest LOCKED.
                bool claimed = wholeClaimed || i + 1 < status.Day;
                bool next = !wholeClaimed && i + 1 == status.Day;
                StateLabels[i].text = claimed ? "✓ CLAIMED" : next ? (status.CanClaim ? "AVAILABLE" : "NEXT") : "LOCKED";
                StateLabels[i].color = claimed ? UIBuilder.Muted : next ? UIBuilder.Gold : UIBuilder.TextColor;
                // The card is the day panel that Build created as the label's parent; Apply
                // changes it only if the card has a face child.
                Transform card = RewardLabels[i].transform.parent;
                DailyRewardCardVisuals.Apply(card, claimed, next && status.CanClaim);
                // The icon is optional; its alpha is 0.55 when claimed, 1 when next and 0.72 when
                // locked.
                Transform icon = card.Find("RewardIcon");
                if (icon)
                {
                    var art = icon.GetComponent<Image>();
                    if (art) art.color = new Color(1f, 1f, 1f, claimed ? .55f : next ? 1f : .72f);
                }
                RewardLabels[i].color = claimed ? UIBuilder.Muted : next ? UIBuilder.LightGold : UIBuilder.TextColor;
            }
            ClaimButton.interactable = status.CanClaim && !claiming;
            // While a claim runs, the feedback text is left for Claim to set.
            if (!claiming) FeedbackLabel.text = (status.CanClaim ? "One reward per UTC day. Missed days do not reset progress." : StatusText(status.Status)) +
                                               (player.HasPendingSave ? " Save pending." : "");
        }

        private static string StatusText(RewardStatus status)
        {
            switch (status)
            {
                case RewardStatus.AlreadyClaimed: return "Already claimed today. Return next UTC day.";
                case RewardStatus.ClockRolledBack: return "UTC date is earlier than your last claim. Try later.";
                // Both overflow statuses share one message.
                case RewardStatus.CoinOverflow:
                case RewardStatus.InventoryOverflow: return "Reward capacity reached. Nothing changed.";
                case RewardStatus.DuplicateOperation: return "This reward was already processed.";
                default: return "Unable to claim. Please try again.";
            }
        }
        /// <summary>
        /// Returns null without doing anything when the screen is hidden, no player is bound, or a
        /// claim is already running. The flag is cleared in finally, so an exception still unlocks
        /// the screen, and the button is then reset from a fresh status query.
        /// </summary>
        public RewardResult Claim(Guid operationId)
        {
            if (!IsVisible || player == null || claiming) return null;
            claiming = true;
            try
            {
                RewardResult result = player.CheckIn.TryClaimDailyReward(operationId);
                // The sound is only played on success, with a tag built from the operation id.
                if (result.Succeeded) AudioManager.Sound(AudioCue.Daily_Claim, "daily:" + operationId);
                // Refresh runs while claiming is still true, so it leaves the feedback text alone
                // and the next line sets it.
                Refresh();
                FeedbackLabel.text = result.Succeeded ? (player.HasPendingSave ? "REWARD CLAIMED - save pending." : "REWARD CLAIMED!") : StatusText(result.Status);
                return result;
            }
            finally { claiming = false; if (player != null) ClaimButton.interactable = player.CheckIn.GetCheckInStatus().CanClaim; }
        }

        private void Update()
        {
            // Uses unscaled time so the periodic redraw continues when Time.timeScale is zero.
            if (IsVisible && Time.unscaledTime >= nextRefresh) { nextRefresh = Time.unscaledTime + 1f; Refresh(); }
        }
        public static DailyCheckInScreen Build(Transform parent)
        {
            var root = UIBuilder.Rect("DailyCheckInScreen", parent, 0, 0, ScreenLayout.Width, ScreenLayout.Height);
            root.gameObject.AddComponent<Image>().color = new Color(0f, 0f, 0f, .85f);
            var screen = root.gameObject.AddComponent<DailyCheckInScreen>();
            var card = UIBuilder.Fill("Card", root, UIBuilder.Gold, UIBuilder.Hex("A56600"), 20, 158, 390, 614, 18);
            var face = UIBuilder.Fill("Face", card.transform, UIBuilder.Panel, UIBuilder.Hex("150F25"), 2, 2, 386, 610, 16);
            UIBuilder.Label("Title", face.transform, "DAILY CHECK-IN", 20, UIBuilder.LightGold, 14, 12, 302, 44, TextAnchor.MiddleLeft);
            screen.CloseButton = UIBuilder.Button("Close", face.transform, "X", 326, 12, 46, 44, UIBuilder.Gold, UIBuilder.Hex("A56600"), 16);
            // Raises CloseRequested only while the screen is visible; the screen does not hide
            // itself.
            screen.CloseButton.onClick.AddListener(() => { if (screen.IsVisible) screen.CloseRequested?.Invoke(); });
            screen.ProgressLabel = UIBuilder.Label("Progress", face.transform, "", 14, UIBuilder.Gold, 14, 64, 358, 30);
            screen.RewardLabels = new Text[RewardCatalog.CheckInDays];
            screen.StateLabels = new Text[RewardCatalog.CheckInDays];
            for (int i = 0; i < RewardCatalog.CheckInDays; i++)
            {
                // Cards sit in three columns 122 apart, with rows 112 apart. Example: index 4
                // lands at x 136, y 220, and index 6 sits alone at x 134, y 332, under the middle
                // column.
                float x = i == 6 ? 134 : 14 + (i % 3) * 122;
                float y = 108 + (i / 3) * 112;
                var day = UIBuilder.Fill("Day" + (i + 1), face.transform, UIBuilder.Hex("302747"), UIBuilder.Hex("131C2E"), x, y, 114, 104, 12);
                UIBuilder.Label("Day", day.transform, "DAY " + (i + 1), 12, UIBuilder.Gold, 4, 4, 106, 24);
                RewardDefinition r = RewardCatalog.Daily(i + 1);
                // Coins use invariant thousands grouping. Time rewards show fixed text that
                // ignores Amount. Other kinds show the upper-cased kind name and the amount.
                string reward = r.Kind == RewardKind.Coins
                    ? r.Amount.ToString("N0", CultureInfo.InvariantCulture) + " COINS"
                    : r.Kind == RewardKind.Time ? "TIME +30s x1" : r.Kind.ToString().ToUpperInvariant() + " x" + r.Amount;
                screen.RewardLabels[i] = UIBuilder.Label("Reward", day.transform, reward, 12, UIBuilder.LightGold, 4, 30, 106, 40);
                screen.StateLabels[i] = UIBuilder.Label("Status", day.transform, "", 10, UIBuilder.TextColor, 4, 74, 106, 24);
            }
            screen.BalanceLabel = UIBuilder.Label("Balances", face.transform, "", 11, UIBuilder.TextColor, 14, 450, 358, 36);
            screen.ClaimButton = UIBuilder.Button("Claim", face.transform, "CLAIM", 84, 496, 218, 48, UIBuilder.LightGold, UIBuilder.Hex("F2A80C"), 16);
            // Every click passes a new Guid as the operation id.
            screen.ClaimButton.onClick.AddListener(() => screen.Claim(Guid.NewGuid()));
            screen.FeedbackLabel = UIBuilder.Label("Feedback", face.transform, "", 11, UIBuilder.LightGold, 14, 550, 358, 44);
            // Starts hidden; Open shows the screen.
            screen.SetVisible(false);
            return screen;
        }
    }
}
