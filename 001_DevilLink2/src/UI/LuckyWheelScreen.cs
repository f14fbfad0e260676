/*
 * Drives a modal lucky-wheel overlay. Build creates the whole hierarchy in code and wires the
 * buttons, and Bind attaches a saved player whose wheel and economy state feed the status and
 * balance labels. Spin asks the player's wheel for a result before any animation starts, so the
 * reward is settled first and AdvanceAnimation only lands the rotation on the chosen sector.
 * CompleteAnimation snaps the wheel and shows the result panel, and the spin button stays disabled
 * until Confirm hides that panel. Update advances the animation with unscaled time and refreshes
 * the labels once per second while the screen is visible.
 */
using System;
using System.Globalization;
using DevilLink2.Gameplay;
using DevilLink2.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>Runtime-built, portrait 8-option Lucky Wheel overlay.</summary>
    public sealed class LuckyWheelScreen : UIScreen
    {
        public UnityEngine.RectTransform Wheel { get; private set; }
        public UnityEngine.UI.Button SpinButton { get; private set; }
        public UnityEngine.UI.Button CloseButton { get; private set; }
        public UnityEngine.UI.Button ConfirmButton { get; private set; }
        public UnityEngine.UI.Text StatusLabel { get; private set; }
        public UnityEngine.UI.Text BalanceLabel { get; private set; }
        public UnityEngine.UI.Text FeedbackLabel { get; private set; }
        public UnityEngine.UI.Text ResultLabel { get; private set; }
        public UnityEngine.UI.Text[] SectorLabels { get; private set; }
        public GameObject ResultPanel { get; private set; }
        public event Action CloseRequested;

        /// <summary>
        /// Length of one spin animation in seconds; AdvanceAnimation clamps the elapsed time to it.
        /// </summary>
        public const double AnimationSeconds = 2.2;
        private DevilLink2.Persistence.SavedPlayer player;
        /// <summary>
        /// Seconds of the current spin played so far; each successful Spin resets it to zero.
        /// </summary>
        private double elapsed;
        /// <summary>
        /// Start and end z angles of the current spin; targetAngle includes four extra full turns,
        /// so it is well above 360.
        /// </summary>
        private float fromAngle;
        private float targetAngle;
        /// <summary>
        /// Unscaled time after which Update runs the next periodic Refresh.
        /// </summary>
        private float nextRefresh;
        /// <summary>
        /// Result panel visibility seen in the previous Update, used to detect the frame in which
        /// the panel gets hidden.
        /// </summary>
        private bool resultWasActive;
        public bool IsSpinning { get; private set; }
        public RewardResult LastResult { get; private set; }

        /// <summary>
        /// Maps a 1-based sector to the z angle of its centre. Each sector spans 45 degrees and its
        /// centre sits 22.5 past its start, so sector 1 gives 22.5 and sector 8 gives 337.5;
        /// anything outside 1..WheelSectorCount throws.
        /// </summary>
        public static float SectorAngle(int sector)
        {
            if (sector < 1 || sector > RewardCatalog.WheelSectorCount) throw new ArgumentOutOfRangeException("sector");
            return (sector - 1) * 45.0f + 22.5f;
        }

        /// <summary>
        /// Coins read as a grouped number, so 1500 gives "1,500 COINS". Every other kind gets " x"
        /// and the amount: Time with amount 2 gives "TIME +30s x2", and other kinds are
        /// upper-cased, such as "HINT x1".
        /// </summary>
        public static string RewardText(RewardDefinition reward)
        {
            return reward.Kind == RewardKind.Coins
                ? reward.Amount.ToString("N0", CultureInfo.InvariantCulture) + " COINS"
                : (reward.Kind == RewardKind.Time
                    ? "TIME +30s"
                    : reward.Kind.ToString().ToUpperInvariant()) + " x" + reward.Amount;
        }

        /// <summary>
        /// Spin and result state are cleared only when a different player object arrives; binding
        /// the same one again just refreshes, so a running spin or a shown result survives.
        /// </summary>
        public void Bind(DevilLink2.Persistence.SavedPlayer value)
        {
            if (!ReferenceEquals(player, value))
            {
                IsSpinning = false;
                LastResult = null;
                UITransition.Show(ResultPanel, false);
            }
            player = value;
            Refresh();
        }

        public void Open() { SetVisible(true); Refresh(); }
        public void Close() { CompleteAnimation(); SetVisible(false); }

        /// <summary>
        /// Rebuilds all labels from the bound player and does nothing when none is bound. The spin
        /// button is enabled only when no spin runs, no result is shown and the status allows a
        /// spin. Feedback text is left alone during a spin or while the result shows, so messages
        /// written by Spin and CompleteAnimation stay in place.
        /// </summary>
        public void Refresh()
        {
            if (player == null) return;
            WheelStatus status = player.Wheel.GetWheelStatus();
            StatusLabel.text = (status.HasFreeSpin ? "FREE SPIN AVAILABLE" : "FREE SPIN USED") + " | TICKETS " + status.Tickets;
            BalanceLabel.text = "COINS " + player.Economy.Coins.ToString("N0", CultureInfo.InvariantCulture) +
                " | HINT " + player.Economy.Inventory.GetCount(ItemType.Hint) +
                " | SHUFFLE " + player.Economy.Inventory.GetCount(ItemType.Shuffle) +
                " | TIME " + player.Economy.Inventory.GetCount(ItemType.Time);
            SpinButton.interactable = !IsSpinning && !ResultPanel.activeSelf && status.CanSpin;
            if (!IsSpinning && !ResultPanel.activeSelf)
                FeedbackLabel.text = status.CanSpin
                    ? (status.HasFreeSpin ? "Free opportunity used first." : "Next spin uses 1 ticket.")
                    : Failure(status.Status);
        }

        /// <summary>
        /// Turns a failure status into player text; both overflow statuses share one message and
        /// any unlisted status falls to the generic retry text.
        /// </summary>
        private static string Failure(RewardStatus status)
        {
            switch (status)
            {
                case RewardStatus.InsufficientTickets: return "No spins left. Earn tickets by clearing levels.";
                case RewardStatus.ClockRolledBack: return "UTC date rolled back. No free opportunity available.";
                case RewardStatus.CoinOverflow:
                case RewardStatus.InventoryOverflow: return "Reward capacity reached. Nothing changed.";
                case RewardStatus.DuplicateOperation: return "This spin has already been processed.";
                default: return "Unable to spin. Nothing changed. Please try again.";
            }
        }

        /// <summary>
        /// Returns null without touching the wheel when the screen is hidden, no player is bound, a
        /// spin runs or a result is still shown.
        /// </summary>
        public RewardResult Spin(Guid operationId)
        {
            if (!IsVisible || player == null || IsSpinning || ResultPanel.activeSelf) return null;
            // Setting the flag and refreshing before TrySpin disables the button while the wheel
            // processes the request.
            IsSpinning = true;
            Refresh();
            RewardResult result = player.Wheel.TrySpin(operationId);
            // On failure the flag is cleared and Refresh runs first, then its generic feedback is
            // replaced with the specific failure message.
            if (!result.Succeeded)
            {
                IsSpinning = false;
                Refresh();
                FeedbackLabel.text = Failure(result.Status);
                return result;
            }
            GetComponent<WheelVisualDesign>()?.PrepareForSpin();
            AudioManager.Sound(DevilLink2.Presentation.AudioCue.Wheel_Spin, "wheel:" + operationId);
            LastResult = result;
            elapsed = 0.0;
            fromAngle = Wheel.localEulerAngles.z;
            // Example: fromAngle 200 and result sector 1 give Repeat(22.5 - 200, 360) = 182.5, so
            // targetAngle = 200 + 1440 + 182.5 = 1822.5. That is 22.5 modulo 360: four full turns
            // plus the forward distance to the sector centre.
            targetAngle = fromAngle + 4.0f * 360.0f + Mathf.Repeat(SectorAngle(result.Number) - fromAngle, 360.0f);
            FeedbackLabel.text = "SPINNING...";
            Refresh();
            return result;
        }

        /// <summary>
        /// Ignores calls when no spin runs, and rejects negative, NaN or infinite steps. Elapsed
        /// time is clamped to AnimationSeconds, so the last step ends exactly on the target and
        /// completes the spin.
        /// </summary>
        public void AdvanceAnimation(double seconds)
        {
            if (!IsSpinning || seconds < 0.0 || double.IsNaN(seconds) || double.IsInfinity(seconds)) return;
            elapsed = Math.Min(AnimationSeconds, elapsed + seconds);
            float normalized = (float)(elapsed / AnimationSeconds);
            // One monotonic rotation with quintic deceleration: never returns toward zero.
            float eased = 1.0f - Mathf.Pow(1.0f - normalized, 5.0f);
            // LerpUnclamped keeps the full multi-turn angle range instead of wrapping it.
            Wheel.localRotation = Quaternion.Euler(0.0f, 0.0f, Mathf.LerpUnclamped(fromAngle, targetAngle, eased));
            if (elapsed >= AnimationSeconds) CompleteAnimation();
        }

        /// <summary>
        /// Shared finish for the natural end, Close and OnDisable. The IsSpinning guard makes it a
        /// no-op unless a spin runs, so the win sound and result panel appear at most once per
        /// spin.
        /// </summary>
        private void CompleteAnimation()
        {
            if (!IsSpinning) return;
            AudioManager.Sound(DevilLink2.Presentation.AudioCue.Wheel_Win, "wheel:" + LastResult.Record.Id);
            IsSpinning = false;
            // Snaps to the plain sector angle, which equals targetAngle modulo 360, so the wheel
            // lands on the same spot even when Close or OnDisable completes it early.
            Wheel.localRotation = Quaternion.Euler(0.0f, 0.0f, SectorAngle(LastResult.Number));
            ResultLabel.text = "YOU WON!\n" + RewardText(LastResult.Reward);
            UITransition.Show(ResultPanel, true);
            // Moves the result panel after its siblings so it draws above the card.
            ResultPanel.transform.SetAsLastSibling();
            FeedbackLabel.text = player != null && player.HasPendingSave
                ? "Reward received. Save pending."
                : "Reward received.";
            Refresh();
        }

        /// <summary>
        /// Hides the result panel; the following Refresh re-enables the spin button if the status
        /// allows another spin.
        /// </summary>
        public void Confirm()
        {
            UITransition.Show(ResultPanel, false);
            Refresh();
        }

        /// <summary>
        /// Finishes any running spin when the component is disabled, so the result is shown instead
        /// of being left mid-animation.
        /// </summary>
        private void OnDisable() { CompleteAnimation(); }

        /// <summary>
        /// Unscaled time keeps the animation and the periodic refresh running regardless of the
        /// time scale.
        /// </summary>
        private void Update()
        {
            if (IsSpinning) AdvanceAnimation(Time.unscaledDeltaTime);
            // Refreshes on the frame after the result panel is hidden by any path, so the button
            // and feedback recover without waiting for the periodic refresh.
            if (resultWasActive && !ResultPanel.activeSelf) Refresh();
            resultWasActive = ResultPanel.activeSelf;
            if (IsVisible && Time.unscaledTime >= nextRefresh)
            {
                nextRefresh = Time.unscaledTime + 1.0f;
                Refresh();
            }
        }

        /// <summary>
        /// Builds the overlay under parent using the fixed screen layout and returns it hidden,
        /// with its result panel hidden too.
        /// </summary>
        public static LuckyWheelScreen Build(Transform parent)
        {
            RectTransform root = UIBuilder.Rect("LuckyWheelScreen", parent, 0, 0, ScreenLayout.Width, ScreenLayout.Height);
            var scrim = root.gameObject.AddComponent<Image>();
            scrim.color = new Color(0, 0, 0, 0.85f);
            LuckyWheelScreen screen = root.gameObject.AddComponent<LuckyWheelScreen>();

            RoundedPanel card = UIBuilder.Fill("Card", root, UIBuilder.Gold, UIBuilder.Hex("A56600"), 20, 130, 390, 672, 18);
            RoundedPanel face = UIBuilder.Fill("Face", card.transform, UIBuilder.Panel, UIBuilder.Hex("150F25"), 2, 2, 386, 668, 16);
            UIBuilder.Label("Title", face.transform, "LUCKY WHEEL", 22, UIBuilder.LightGold, 14, 12, 296, 44, TextAnchor.MiddleLeft);
            screen.CloseButton = UIBuilder.Button("Close", face.transform, "X", 326, 12, 46, 44, UIBuilder.Gold, UIBuilder.Hex("A56600"), 16);
            // Raises CloseRequested only while the screen is visible; the actual closing is left
            // to the handler.
            screen.CloseButton.onClick.AddListener(() => { if (screen.IsVisible) screen.CloseRequested?.Invoke(); });
            screen.StatusLabel = UIBuilder.Label("Status", face.transform, "", 12, UIBuilder.Gold, 12, 64, 362, 42, TextAnchor.MiddleCenter);

            UIBuilder.Fill("GoldRim", face.transform, UIBuilder.Gold, UIBuilder.Hex("A56600"), 39, 119, 308, 308, 154);
            screen.Wheel = UIBuilder.Rect("Wheel", face.transform, 43, 123, 300, 300);
            // The pivot moves to the wheel's centre so localRotation turns it about its middle,
            // and the anchored position is shifted by half of its 300-unit size alongside.
            screen.Wheel.pivot = new Vector2(0.5f, 0.5f);
            screen.Wheel.anchoredPosition += new Vector2(150, -150);
            screen.Wheel.gameObject.AddComponent<CanvasRenderer>();
            WheelGraphic graphic = screen.Wheel.gameObject.AddComponent<WheelGraphic>();
            graphic.raycastTarget = false;
            screen.SectorLabels = new Text[RewardCatalog.WheelSectorCount];
            for (int i = 0; i < RewardCatalog.WheelSectorCount; i++)
            {
                // Labels sit on a circle of radius 100 using the same SectorAngle as the spin, and
                // as children of the wheel they turn with it. For sector 1, theta is 22.5 degrees,
                // giving an offset of about (150, 38).
                float theta = SectorAngle(i + 1) * Mathf.Deg2Rad;
                Text label = UIBuilder.Label("Sector" + (i + 1), screen.Wheel, RewardText(RewardCatalog.Wheel(i + 1)), 10, UIBuilder.LightGold,
                    112 + Mathf.Sin(theta) * 100, 130 - Mathf.Cos(theta) * 100, 76, 40, TextAnchor.MiddleCenter);
                screen.SectorLabels[i] = label;
            }
            UIBuilder.Label("FixedPointer", face.transform, "▼", 30, UIBuilder.Gold, 165, 102, 56, 40, TextAnchor.MiddleCenter);
            screen.SpinButton = UIBuilder.Button("Spin", face.transform, "SPIN", 150, 230, 86, 86, UIBuilder.LightGold, UIBuilder.Hex("F2A80C"), 17);
            // Each click passes a fresh Guid as the operation id of that spin.
            screen.SpinButton.onClick.AddListener(() => screen.Spin(Guid.NewGuid()));
            screen.BalanceLabel = UIBuilder.Label("Balance", face.transform, "", 11, UIBuilder.TextColor, 12, 446, 362, 44, TextAnchor.MiddleCenter);
            screen.FeedbackLabel = UIBuilder.Label("Feedback", face.transform, "", 13, UIBuilder.LightGold, 18, 508, 350, 90, TextAnchor.MiddleCenter);
            UIBuilder.Label("Note", face.transform, "8 equal sectors | One free spin per UTC day", 11, UIBuilder.Muted, 12, 618, 362, 30, TextAnchor.MiddleCenter);

            screen.ResultPanel = UIBuilder.Rect("RewardResult", root, 0, 0, ScreenLayout.Width, ScreenLayout.Height).gameObject;
            var resultScrim = screen.ResultPanel.AddComponent<Image>();
            resultScrim.color = new Color(0, 0, 0, 0.85f);
            RoundedPanel resultCard = UIBuilder.Fill("RewardCard", screen.ResultPanel.transform, UIBuilder.Panel, UIBuilder.Hex("302747"), 45, 325, 340, 282, 18);
            screen.ResultLabel = UIBuilder.Label("Reward", resultCard.transform, "", 23, UIBuilder.Gold, 16, 30, 308, 138, TextAnchor.MiddleCenter);
            screen.ConfirmButton = UIBuilder.Button("Confirm", resultCard.transform, "CONFIRM", 54, 194, 232, 48, UIBuilder.LightGold, UIBuilder.Hex("F2A80C"), 15);
            screen.ConfirmButton.onClick.AddListener(screen.Confirm);
            UITransition.Show(screen.ResultPanel, false);
            screen.SetVisible(false);
            return screen;
        }
    }
}
