/*
 * Install adds WheelVisualDesign to a LuckyWheelScreen once, then re-lays out the wheel. It
 * reparents the sector labels, icons, pointer and spin button into a new cluster and builds a
 * three-column inventory card. After that, LateUpdate polls the screen every frame. SyncInventory
 * parses BalanceLabel text into the columns, and RefreshLabelFacing eases the sector labels to a
 * readable angle once the wheel settles with a result. StyleFeedback shrinks the feedback font
 * when its text is too wide. PrepareForSpin and OnDisable clear the settled-angle and result state
 * so the next settle is detected afresh. WheelPointerGraphic draws the pointer from a Resources
 * sprite or, failing that, a generated mesh.
 */
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using DevilLink2.Gameplay;

namespace DevilLink2.UI
{
    /// <summary>Arranges the wheel reward labels, pointer, spin button and inventory row.</summary>
    public sealed class WheelVisualDesign : MonoBehaviour
    {
        /// <summary>
        /// WheelRadius is half the 320-unit wheel. Icons sit 114 and labels 80 units out from its
        /// centre.
        /// </summary>
        const float WheelRadius = 160.0f;
        const float IconRadius = 114.0f;
        const float TextRadius = 80.0f;
        public const float ReadingCorrectionSeconds = 0.18f;
        /// <summary>
        /// NaN never compares as approximately equal, so the first settled angle always counts as
        /// new.
        /// </summary>
        float lastSettledAngle = float.NaN;
        /// <summary>
        /// Start and end rotations for each sector label, indexed like SectorLabels.
        /// </summary>
        readonly float[] correctionFrom = new float[8];
        readonly float[] correctionTo = new float[8];
        RectTransform[] inventoryIcons;
        Text[] inventoryNames;
        LuckyWheelScreen screen;
        Text[] inventory;
        /// <summary>
        /// Last seen texts, so parsing and re-measuring run only when the text changes.
        /// </summary>
        string lastBalance;
        string lastFeedback;
        float correctionElapsed;
        RewardResult lastFacingResult;
        bool correctionActive;

        /// <summary>Installs the wheel layout once onto the screen.</summary>
        public static void Install(LuckyWheelScreen screen, GameplayArtCatalog art, LobbyArtCatalog shared)
        {
            // A second call is ignored, so the layout is built at most once per screen.
            if (screen.GetComponent<WheelVisualDesign>()) return;
            WheelVisualDesign design = screen.gameObject.AddComponent<WheelVisualDesign>();
            design.screen = screen;
            design.inventory = new Text[3];
            design.inventoryIcons = new RectTransform[3];
            design.inventoryNames = new Text[3];
            Transform center = screen.Wheel.parent;
            Transform frame = center.Find("GoldRim");
            if (frame) frame.gameObject.SetActive(false);
            RectTransform cluster = UIBuilder.Rect("WheelDesignCluster", center, 0.0f, 0.0f, 340.0f, 354.0f);
            screen.Wheel.SetParent(cluster, false);
            UIBuilder.Place(screen.Wheel, 10.0f, 22.0f, 320.0f, 320.0f);
            // A centred pivot makes rotation turn the wheel about its middle, and the next line
            // shifts the position by WheelRadius on each axis to match the moved pivot.
            screen.Wheel.pivot = new Vector2(0.5f, 0.5f);
            screen.Wheel.anchoredPosition += new Vector2(WheelRadius, -WheelRadius);
            for (int index = 0; index < RewardCatalog.WheelSectorCount; index++)
            {
                RewardDefinition reward = RewardCatalog.Wheel(index + 1);
                float angle = LuckyWheelScreen.SectorAngle(index + 1);
                // Each group sits at the wheel centre, rotated by minus the sector angle. Children
                // placed straight up from it therefore land inside that sector.
                RectTransform group = UIBuilder.Rect($"RewardGroup{index + 1}", screen.Wheel, WheelRadius, WheelRadius, 0.0f, 0.0f);
                group.pivot = new Vector2(0.5f, 0.5f);
                group.localRotation = Quaternion.Euler(0.0f, 0.0f, -angle);
                Text label = screen.SectorLabels[index];
                label.transform.SetParent(group, false);
                CenterChild(label.rectTransform, new Vector2(0.0f, TextRadius), new Vector2(54.0f, 26.0f));
                label.horizontalOverflow = HorizontalWrapMode.Overflow;
                label.verticalOverflow = VerticalWrapMode.Overflow;
                label.fontSize = 11;
                label.fontStyle = FontStyle.Bold;
                label.supportRichText = true;
                label.color = UIBuilder.Hex("F5E9D0");
                // Coin rewards show the amount with invariant grouping, e.g. 1500 becomes "1,500"
                // over "COINS". Other kinds show their upper-case name.
                string main = reward.Kind == RewardKind.Coins ? reward.Amount.ToString("N0", CultureInfo.InvariantCulture) : reward.Kind.ToString().ToUpperInvariant();
                // Time rewards always show "+30s", and other non-coin kinds show "x" and the
                // amount.
                string unit = reward.Kind == RewardKind.Coins ? "COINS" : reward.Kind == RewardKind.Time ? "+30s" : $"x{reward.Amount}";
                label.text = $"<size=11>{main}</size>\n<size=10><color=#D3B67C>{unit}</color></size>";
                Transform icon = screen.Wheel.Find($"SectorIcon{index + 1}");
                if (icon)
                {
                    icon.SetParent(group, false);
                    CenterChild((RectTransform)icon, new Vector2(0.0f, IconRadius), new Vector2(26.0f, 26.0f));
                }
                Transform divider = screen.Wheel.Find($"SectorDivider{index}");
                if (divider) divider.gameObject.SetActive(false);
                // Gems sit every 45 degrees, 7 units inside WheelRadius, using sine and cosine of
                // the angle.
                float radians = index * 45 * Mathf.Deg2Rad;
                if (shared && shared.PointerGem) LobbyArtView.Picture($"RimGem{index}", screen.Wheel, shared.PointerGem, 156 + Mathf.Sin(radians) * (WheelRadius - 7), 155 - Mathf.Cos(radians) * (WheelRadius - 7), 8, 10);
            }
            Transform oldPointer = center.Find("FixedPointer");
            if (oldPointer) oldPointer.gameObject.SetActive(false);
            Transform gem = center.Find("PointerGem");
            if (gem)
            {
                gem.SetParent(cluster, false);
                UIBuilder.Place((RectTransform)gem, 163.0f, 3.0f, 14.0f, 19.0f);
            }
            GameObject metal = UIBuilder.Rect("WheelPointerMetal", cluster, 142.0f, -14.0f, 56.0f, 52.0f).gameObject;
            metal.AddComponent<CanvasRenderer>();
            WheelPointerGraphic metalImage = metal.AddComponent<WheelPointerGraphic>();
            metalImage.raycastTarget = false;
            // The gem moved above ends hidden, leaving the drawn WheelPointerGraphic as the
            // visible pointer.
            if (gem) gem.gameObject.SetActive(false);
            Button button = screen.SpinButton;
            if (button is UIFeedbackButton feedback) feedback.PreserveAppearanceDuringModalLock = true;
            button.transform.SetParent(cluster, false);
            // The spin button becomes an 80-unit square, which Radius 40 below turns into a
            // circle.
            UIBuilder.Place((RectTransform)button.transform, 130.0f, 142.0f, TextRadius, TextRadius);
            RoundedPanel panel = button.GetComponent<RoundedPanel>();
            panel.Radius = 40.0f;
            // Keep the button body evenly lit; the dynamic face is the only light-and-shadow source.
            panel.color = Color.white;
            UIGradient gradient = button.GetComponent<UIGradient>();
            if (gradient)
            {
                gradient.enabled = false;
            }
            button.gameObject.AddComponent<WheelSpinFaceLighting>();
            // With no transition and an immediate white cross-fade, the button keeps its look when
            // pressed or disabled.
            button.targetGraphic = panel;
            button.transition = Selectable.Transition.None;
            panel.CrossFadeColor(Color.white, 0.0f, true, true);
            RectTransform ornament = UIBuilder.Rect("SpinOrnament", button.transform, -8.0f, -8.0f, 96.0f, 96.0f);
            ornament.gameObject.AddComponent<CanvasRenderer>();
            WheelSpinOrnament ornamentImage = ornament.gameObject.AddComponent<WheelSpinOrnament>();
            ornamentImage.raycastTarget = false;
            Text buttonLabel = button.GetComponentInChildren<Text>();
            UIBuilder.Place(buttonLabel.rectTransform, 0.0f, 0.0f, TextRadius, TextRadius);
            buttonLabel.fontSize = 18;
            buttonLabel.color = UIBuilder.LightGold;
            // Drawn last so the label stays above the ornament added just before.
            buttonLabel.transform.SetAsLastSibling();
            UIBuilder.Place(screen.StatusLabel.rectTransform, 12.0f, 64.0f, 340.0f, 26.0f);
            screen.StatusLabel.fontSize = 12;
            RectTransform card = UIBuilder.Rect("WheelInventory", center, 0.0f, 0.0f, 340.0f, 60.0f);
            UIBuilder.Fill("InventoryBacking", card, UIBuilder.Hex("392442"), UIBuilder.Hex("1D142B"), 0.0f, 3.0f, 340.0f, 54.0f, 10.0f);
            // Missing art leaves null sprites. The icon may then come back null, which
            // LayoutInventory tolerates.
            Sprite[] icons = { art ? art.Hint : null, art ? art.Shuffle : null, art ? art.Time : null };
            string[] names = { "HINT", "SHUFFLE", "TIME" };
            for (int index = 0; index < 3; index++)
            {
                const float width = 340.0f / 3.0f;
                float left = index * width;
                RectTransform column = UIBuilder.Rect($"InventoryColumn{index}", card, left, 0.0f, width, 60.0f);
                Image icon = LobbyArtView.Picture($"InventoryIcon{index}", column, icons[index], 0.0f, 18.0f, 24.0f, 24.0f);
                design.inventoryIcons[index] = icon ? icon.rectTransform : null;
                // Starts empty. SyncInventory fills it from the balance text.
                design.inventory[index] = UIBuilder.Label($"InventoryValue{index}", column, "", 14, UIBuilder.Hex("F5E9D0"), 0.0f, 26.0f, 40.0f, 22.0f, TextAnchor.MiddleLeft);
                design.inventory[index].horizontalOverflow = HorizontalWrapMode.Overflow;
                design.inventory[index].verticalOverflow = VerticalWrapMode.Overflow;
                Text name = UIBuilder.Label($"InventoryName{index}", column, names[index], 9, UIBuilder.Hex("B5A0BF"), 0.0f, 11.0f, width, 13.0f, TextAnchor.MiddleCenter);
                design.inventoryNames[index] = name;
                name.horizontalOverflow = HorizontalWrapMode.Overflow;
            }
            // The balance label is only hidden. Its text is still the data source for
            // SyncInventory.
            screen.BalanceLabel.enabled = false;
            UIBuilder.Place(screen.FeedbackLabel.rectTransform, 18.0f, 508.0f, 340.0f, 28.0f);
            screen.FeedbackLabel.fontSize = 15;
            screen.FeedbackLabel.fontStyle = FontStyle.Bold;
            screen.FeedbackLabel.alignment = TextAnchor.MiddleCenter;
            screen.FeedbackLabel.color = UIBuilder.Hex("E2BC75");
            if (center.Find("Note") is RectTransform note)
            {
                UIBuilder.Place(note, 12.0f, 618.0f, 340.0f, 18.0f);
                Text noteText = note.GetComponent<Text>();
                noteText.fontSize = 9;
                noteText.color = UIBuilder.Hex("8F7D9B");
            }
            // Runs the three refreshes once so the first frame already shows the final layout.
            design.SyncInventory();
            design.RefreshLabelFacing();
            design.StyleFeedback();
        }

        /// <summary>
        /// LateUpdate runs after the screen's own Update, so it sees that frame's text and wheel
        /// angle.
        /// </summary>
        void LateUpdate()
        {
            if (!screen) return;
            SyncInventory();
            RefreshLabelFacing();
            StyleFeedback();
        }

        void StyleFeedback()
        {
            Text label = screen.FeedbackLabel;
            if (lastFeedback == label.text) return;
            lastFeedback = label.text;
            // Measures the text at size 15 with no wrapping. If it fits the rect width it keeps
            // 15, otherwise it drops to 12.
            TextGenerationSettings settings = label.GetGenerationSettings(Vector2.zero);
            settings.fontSize = 15;
            settings.resizeTextForBestFit = false;
            settings.horizontalOverflow = HorizontalWrapMode.Overflow;
            float width = label.cachedTextGeneratorForLayout.GetPreferredWidth(label.text, settings) / label.pixelsPerUnit;
            label.fontSize = width <= label.rectTransform.rect.width ? 15 : 12;
        }

        void SyncInventory()
        {
            if (lastBalance == screen.BalanceLabel.text) return;
            lastBalance = screen.BalanceLabel.text;
            // Part 0 is skipped, and each later part gives its last space-separated word. For
            // example, "Coins 100 | Hint 3 | Shuffle 2 | Time 1" gives 3, 2 and 1.
            string[] parts = lastBalance.Split('|');
            for (int index = 0; index < inventory.Length; index++)
            {
                string item = index + 1 < parts.Length ? parts[index + 1].Trim() : "";
                int separator = item.LastIndexOf(' ');
                // A missing part, or one without a space, shows "—".
                inventory[index].text = separator >= 0 ? item.Substring(separator + 1) : "—";
                LayoutInventory(index);
            }
        }

        /// <summary>
        /// Centres the 24-unit icon, a 6-unit gap and the text block in the column. The text block
        /// is at least 10 wide, sized to the wider of value and name plus 2.
        /// </summary>
        void LayoutInventory(int index)
        {
            Text value = inventory[index];
            float columnWidth = ((RectTransform)value.transform.parent).rect.width;
            float textWidth = Mathf.Max(10.0f, Mathf.Ceil(Mathf.Max(value.preferredWidth, inventoryNames[index].preferredWidth)) + 2.0f);
            // Example: column 113.33 and text width 30 give left = (113.33 − 60) / 2 ≈ 26.67.
            float left = (columnWidth - (30.0f + textWidth)) * 0.5f;
            if (inventoryIcons[index]) UIBuilder.Place(inventoryIcons[index], left, 18.0f, 24.0f, 24.0f);
            UIBuilder.Place(value.rectTransform, left + 30.0f, 26.0f, textWidth, 22.0f);
            UIBuilder.Place(inventoryNames[index].rectTransform, left + 30.0f, 11.0f, textWidth, 13.0f);
            inventoryNames[index].alignment = TextAnchor.MiddleLeft;
        }

        static void CenterChild(RectTransform child, Vector2 position, Vector2 size)
        {
            child.anchorMin = child.anchorMax = new Vector2(0.5f, 0.5f);
            child.pivot = new Vector2(0.5f, 0.5f);
            child.anchoredPosition = position;
            child.sizeDelta = size;
            // Resets rotation and scale so a child taken from another parent carries no leftover
            // transform.
            child.localRotation = Quaternion.identity;
            child.localScale = Vector3.one;
        }

        /// <summary>Stops any reading correction and resets every wedge label to its unrotated state.</summary>
        public void PrepareForSpin()
        {
            // Clearing the settled angle and result makes the next settle start a fresh
            // correction.
            correctionActive = false;
            correctionElapsed = 0.0f;
            lastSettledAngle = float.NaN;
            lastFacingResult = null;
            if (!screen || screen.SectorLabels == null) return;
            for (int index = 0; index < screen.SectorLabels.Length; index++)
                if (screen.SectorLabels[index])
                    ((RectTransform)screen.SectorLabels[index].rectTransform).localRotation = Quaternion.identity;
        }

        void RefreshLabelFacing()
        {
            // During a spin the labels turn with the wheel, and any easing in progress is dropped.
            if (screen.IsSpinning)
            {
                correctionActive = false;
                return;
            }
            // Detect the settled wheel itself — including an exceptional result replacing the routine one.
            float angle = screen.Wheel.localEulerAngles.z;
            // A new correction starts when the angle changes or the result is a different object,
            // even at the same angle.
            if (!Mathf.Approximately(angle, lastSettledAngle) || !ReferenceEquals(lastFacingResult, screen.LastResult))
            {
                // Counter-rotate from each label's residual spin angle back to the reference state.
                lastSettledAngle = angle;
                lastFacingResult = screen.LastResult;
                correctionElapsed = 0.0f;
                for (int index = 0; index < RewardCatalog.WheelSectorCount; index++)
                {
                    RectTransform label = screen.SectorLabels[index].rectTransform;
                    correctionFrom[index] = label.localEulerAngles.z;
                    // Labels that would read upside down turn to 180 degrees instead of 0.
                    float shortest = Mathf.DeltaAngle(0.0f, angle - LuckyWheelScreen.SectorAngle(index + 1));
                    correctionTo[index] = Mathf.Abs(shortest) > 90.1f ? 180 : 0;
                }
                correctionActive = screen.LastResult != null;
                // With no result the labels snap to their targets at once. Otherwise they start
                // from their current angles and ease.
                ApplyTextFacing(correctionActive ? 0.0f : 1.0f);
                return;
            }
            if (!correctionActive) return;
            // Unscaled time lets the easing finish while the game is paused.
            correctionElapsed = Mathf.Min(ReadingCorrectionSeconds, correctionElapsed + Time.unscaledDeltaTime);
            float t = correctionElapsed / ReadingCorrectionSeconds;
            // Smoothstep easing: t = 0.25 gives 0.156, and t = 0.5 gives 0.5.
            ApplyTextFacing(t * t * (3.0f - 2.0f * t));
            if (t >= 1.0f) correctionActive = false;
        }

        void ApplyTextFacing(float progress)
        {
            // LerpAngle takes the shorter way round, so a label never spins more than 180 degrees.
            for (int index = 0; index < RewardCatalog.WheelSectorCount; index++)
                screen.SectorLabels[index].rectTransform.localRotation = Quaternion.Euler(0.0f, 0.0f,
                    Mathf.LerpAngle(correctionFrom[index], correctionTo[index], progress));
        }

        /// <summary>
        /// Cleared so re-enabling recomputes the facing rather than resuming a stale correction.
        /// </summary>
        void OnDisable()
        {
            correctionActive = false;
            correctionElapsed = 0.0f;
            lastSettledAngle = float.NaN;
            lastFacingResult = null;
        }
    }

    /// <summary>Wheel pointer image with a mesh fallback when no sprite is available.</summary>
    [RequireComponent(typeof(CanvasRenderer))]
    sealed class WheelPointerGraphic : Image
    {
        protected override void OnEnable()
        {
            // The sprite is reloaded on every enable, trying the R12 asset before the plain one.
            base.OnEnable();
            // Expected Assets/Resources/WheelOrnaments/Wheel_Pointer_Ornate_R12.png; fallback mesh is intentional.
            sprite = Resources.Load<Sprite>("WheelOrnaments/Wheel_Pointer_Ornate_R12") ?? Resources.Load<Sprite>("WheelOrnaments/Wheel_Pointer_Ornate");
            preserveAspect = true;
            raycastTarget = false;
        }
        /// <summary>
        /// With no sprite, the pointer shape is generated over the pixel-adjusted rect instead of
        /// drawing an empty image.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper mesh)
        {
            if (sprite)
                base.OnPopulateMesh(mesh);
            else
                WheelDecorationMesh.Pointer(mesh, GetPixelAdjustedRect());
        }
    }
}
