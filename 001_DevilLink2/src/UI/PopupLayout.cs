/*
 * Rebuilds an existing popup panel into a common layout: a shared header, a clipped vertically
 * scrolling body and a button footer, sized to a fraction of the screen safe area. Install runs
 * once per panel. It instantiates the header, then BuildBody moves named children into body or
 * footer blocks according to the popup kind, and then the first Apply runs. Apply stacks the
 * blocks with Arrange, sizes and centres the card, and places the viewport and footer. LateUpdate
 * fingerprints block visibility, text and open overlay panels each frame, and calls Apply again
 * only when that fingerprint or the safe area changes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>Common popup sizing, body scroll and button-footer management.</summary>
    public sealed class PopupLayout : MonoBehaviour
    {
        /// <summary>
        /// One laid-out child: its rect plus the width and height captured when it was moved, which
        /// Arrange uses instead of the live rect size.
        /// </summary>
        private sealed class Block
        {
            public RectTransform Rect;
            public float Height;
            public float Width;
            /// <summary>
            /// Flexible blocks shrink to the available body width; fixed blocks keep Width and only
            /// log a warning when they overflow.
            /// </summary>
            public bool Flexible;
        }

        private readonly List<Block> body = new List<Block>();
        private readonly List<Block> footer = new List<Block>();
        private RectTransform card, viewport, content, foot;
        private ScrollRect scroll;
        private PopupHeader header;
        private Text feedback;
        /// <summary>
        /// True while an overlay panel is open and the feedback text has been lifted out of the
        /// footer onto the card's parent.
        /// </summary>
        private bool detachedFeedback;
        /// <summary>
        /// The feedback text's original sizeDelta, reused when it is placed detached.
        /// </summary>
        private Vector2 feedbackSize;
        private PopupKind kind;
        private bool ready;
        /// <summary>
        /// Hash of the last laid-out state, compared in LateUpdate to skip redundant Apply calls.
        /// </summary>
        private int signature;
        private Rect lastSafe;
        /// <summary>
        /// Daily, Wheel, Shop and Help take the larger screen fraction in Apply; every other kind
        /// is compact.
        /// </summary>
        public PopupSize Size => kind == PopupKind.Daily || kind == PopupKind.Wheel || kind == PopupKind.Shop || kind == PopupKind.Help
            ? PopupSize.Large
            : PopupSize.Compact;
        public Vector2 CurrentSize => card ? card.rect.size : Vector2.zero;
        public bool IsBodyScrollable => scroll && scroll.vertical;

        /// <summary>
        /// Returns early when the panel already has a layout or the header prefab lacks
        /// PopupHeader, leaving the panel untouched. Daily popups get only the header, so Apply
        /// resizes nothing else for them. ready is set before Apply because Apply and LateUpdate
        /// both do nothing until it is true.
        /// </summary>
        public static void Install(RectTransform panel, Text title, Button close, PopupKind kind)
        {
            if (panel.GetComponent<PopupLayout>()) return;
            var prefab = Resources.Load<GameObject>("PopupHeader_Common");
            if (!prefab || !prefab.GetComponent<PopupHeader>())
            {
                Debug.LogError("PopupHeader_Common prefab is missing; popup left unchanged.");
                return;
            }
            var layout = panel.gameObject.AddComponent<PopupLayout>();
            layout.card = panel;
            layout.kind = kind;
            foreach (var icon in panel.GetComponentsInChildren<Image>(true).Where(i => i.name == "TitleIcon")) icon.gameObject.SetActive(false);
            layout.header = Object.Instantiate(prefab, panel, false).GetComponent<PopupHeader>();
            layout.header.name = "PopupHeader_Common";
            layout.header.Bind(title, close);
            if (kind != PopupKind.Daily)
                layout.BuildBody();
            layout.ready = true;
            layout.Apply();
        }

        /// <summary>
        /// Searches inactive descendants too and returns the first match, so duplicate names
        /// resolve to whichever comes first in hierarchy order.
        /// </summary>
        private RectTransform Named(string name) => card.GetComponentsInChildren<RectTransform>(true).FirstOrDefault(r => r.name == name);
        /// <summary>
        /// Missing children are skipped silently. The size is captured before reparenting, and
        /// text, buttons and the Profile overview are marked flexible.
        /// </summary>
        private void Add(string name, bool buttons = false)
        {
            var r = Named(name);
            if (!r) return;
            var b = new Block { Rect = r, Height = r.rect.height, Width = r.rect.width,
                Flexible = r.GetComponent<Text>() || r.GetComponent<Button>() || (kind == PopupKind.Profile && r.name == "ProfileOverview") };
            r.SetParent(buttons ? foot : content, false);
            r.localScale = Vector3.one;
            (buttons ? footer : body).Add(b);
        }
        /// <summary>
        /// Wraps several children in a new container while keeping their visual positions: origin
        /// is subtracted with its y flipped, so a child at anchoredPosition (30, -110) with origin
        /// (18, 104) ends at (12, -6).
        /// </summary>
        private void Group(string name, string[] names, Vector2 origin, Vector2 size)
        {
            var group = UIBuilder.Rect(name, content, 0, 0, size.x, size.y);
            foreach (string n in names)
            {
                var r = Named(n);
                if (!r) continue;
                Vector2 old = r.anchoredPosition;
                r.SetParent(group, false);
                r.localScale = Vector3.one;
                r.anchoredPosition = old - new Vector2(origin.x, -origin.y);
            }
            body.Add(new Block { Rect = group, Width = size.x, Height = size.y });
        }

        private void BuildBody()
        {
            // The viewport starts 16 px in from each side and 124 px down below the header. Its
            // 300 px height is provisional, because Apply resizes it.
            viewport = UIBuilder.Rect("PopupBodyViewport", card, 16, 124, card.rect.width - 32, 300);
            var viewportImage = viewport.gameObject.AddComponent<Image>();
            viewportImage.color = Color.clear;
            // A clear but raycast-target image lets drags on empty body space reach the
            // ScrollRect.
            viewportImage.raycastTarget = true;
            viewport.gameObject.AddComponent<RectMask2D>();
            content = UIBuilder.Rect("PopupBodyContent", viewport, 0, 0, viewport.rect.width, 300);
            scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewport; scroll.content = content; scroll.horizontal = false;
            scroll.movementType = ScrollRect.MovementType.Clamped; scroll.scrollSensitivity = 20;
            // The footer starts with zero height; Apply positions it under the body once its
            // stacked height is known.
            foot = UIBuilder.Rect("PopupFooter", card, 16, 0, card.rect.width - 32, 0);
            switch (kind)
            {
                case PopupKind.Wheel:
                    Add("Status");
                    Add("WheelDesignCluster");
                    Add("WheelInventory");
                    Add("Feedback");
                    Add("Note");
                    break;
                case PopupKind.Shop:
                    // The tab group is offset by (18, 104) so the tabs keep their on-screen
                    // positions relative to the new container.
                    Group("ShopTabs", new[] { "ItemsTab", "RecordsTab" }, new Vector2(18, 104), new Vector2(370, 46));
                    // Items and CoinRecords share one masked page with its own inner scroll, which
                    // scrolls Items, so the shop list scrolls inside the outer body viewport.
                    var page = UIBuilder.Rect("ShopPages", content, 0, 0, 370, 440);
                    page.gameObject.AddComponent<RectMask2D>();
                    var pageBackground = page.gameObject.AddComponent<Image>();
                    pageBackground.color = Color.clear;
                    var items = Named("Items");
                    var records = Named("CoinRecords");
                    items.SetParent(page, false);
                    records.SetParent(page, false);
                    UIBuilder.Place(items, 0, 0, 370, 440);
                    UIBuilder.Place(records, 0, 0, 370, 440);
                    var shopScroll = page.gameObject.AddComponent<ScrollRect>();
                    shopScroll.viewport = page;
                    shopScroll.content = items;
                    shopScroll.horizontal = false;
                    shopScroll.movementType = ScrollRect.MovementType.Clamped;
                    body.Add(new Block { Rect = page, Width = 370, Height = 484, Flexible = true });
                    Add("Feedback", true);
                    // Shop feedback reserves a fixed 14 px footer row, independent of its text.
                    footer.Last().Height = 14;
                    Add("Note", true);
                    break;
                case PopupKind.Profile:
                    if (Named("ProfileOverview")) Add("ProfileOverview");
                    else foreach (string n in new[] { "Avatar", "Nickname", "Identity", "Economy", "ModeProgress" }) Add(n);
                    Add("EditNickname", true);
                    Add("ChangeAvatar", true); break;
                case PopupKind.Settings:
                    foreach (string n in new[] { "Audio", "Music", "Sfx", "Data", "Shop", "Reset", "Info", "Help", "Terms", "Privacy", "Version" })
                        Add(n);
                    break;
                case PopupKind.Help:
                    foreach (string n in new[] { "Subtitle", "HowTo", "FAQ" }) Add(n);
                    Add("Footer", true);
                    break;
                case PopupKind.Pause:
                    Add("Note"); Add("Resume", true); Add("Restart", true); Add("Lobby", true);
                    // Flow buttons get uniform 260×36 slots, and Result uses 280×36 below. Arrange
                    // then hands these sizes to ResizeFlowButton.
                    foreach (Block b in footer) { b.Width = 260; b.Height = 36; }
                    break;
                case PopupKind.Result:
                    Add("FinalScore"); Add("Rewards");
                    Add("Next", true); Add("Retry", true); Add("Lobby", true);
                    foreach (Block b in footer) { b.Width = 280; b.Height = 36; }
                    break;
            }
            if (kind == PopupKind.Profile || kind == PopupKind.Settings)
            {
                // Profile and Settings feedback is a sibling of the card rather than a child, so
                // it is found through card.parent and adopted into the footer.
                var oldFeedback = card.parent.Find("Feedback") as RectTransform;
                if (oldFeedback)
                {
                    feedback = oldFeedback.GetComponent<Text>();
                    feedbackSize = oldFeedback.sizeDelta;
                    oldFeedback.SetParent(foot, false);
                    footer.Add(new Block { Rect = oldFeedback, Width = oldFeedback.rect.width,
                        Height = kind == PopupKind.Profile ? 14 : 32, Flexible = true });
                }
            }
        }

        /// <summary>
        /// True while any of the named overlay panels beside the card is active. It drives feedback
        /// detachment in Apply and is part of the LateUpdate fingerprint.
        /// </summary>
        private bool Editing()
        {
            foreach (string n in new[] { "NicknameEditor", "AvatarPicker", "ResetConfirmation", "LegalPanel" })
            {
                var r = card.parent.Find(n);
                if (r && r.gameObject.activeSelf) return true;
            }
            return false;
        }

        /// <summary>
        /// Converts Screen.safeArea corners into the parent's local space, using no camera for
        /// overlay canvases, and intersects that with the parent rect. If a conversion fails or the
        /// intersection is empty, the whole parent rect is returned.
        /// </summary>
        private Rect SafeRect()
        {
            var parent = (RectTransform)card.parent;
            Rect rect = parent.rect;
            var rootCanvas = GetComponentInParent<Canvas>();
            Camera camera = rootCanvas && rootCanvas.renderMode != RenderMode.ScreenSpaceOverlay ? rootCanvas.worldCamera : null;
            if (Screen.width > 0 && Screen.height > 0 && RectTransformUtility.ScreenPointToLocalPointInRectangle(parent,
                Screen.safeArea.min, camera, out Vector2 min)
                && RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, Screen.safeArea.max,
                camera, out Vector2 max))
            {
                float x1 = Mathf.Max(rect.xMin, min.x), x2 = Mathf.Min(rect.xMax, max.x);
                float y1 = Mathf.Max(rect.yMin, min.y), y2 = Mathf.Min(rect.yMax, max.y);
                if (x2 > x1 && y2 > y1) return Rect.MinMaxRect(x1, y1, x2, y2);
            }
            return rect;
        }

        /// <summary>
        /// Hashes each block's active flag and text, plus the Editing state, with the 17/31 scheme;
        /// unchecked lets the multiply wrap instead of throwing.
        /// </summary>
        private void LateUpdate()
        {
            if (!ready) return;
            Rect safe = SafeRect();
            unchecked
            {
                int value = 17;
                foreach (var b in body.Concat(footer))
                {
                    var text = b.Rect.GetComponent<Text>();
                    value = value * 31 + (b.Rect.gameObject.activeSelf ? 1 : 0);
                    if (text) value = value * 31 + (text.text ?? "").GetHashCode();
                }
                value = value * 31 + (Editing() ? 1 : 0);
                // The safe-rect comparison catches rotation or notch changes that leave the
                // content hash unchanged. lastSafe itself is updated inside Apply.
                if (value != signature || safe != lastSafe)
                {
                    signature = value;
                    Apply();
                }
            }
        }

        /// <summary>
        /// Stacks visible blocks top-down and returns the total height. The gap before each block
        /// after the first is 10 px for Settings, Pause and Result and 12 px otherwise. For
        /// example, Pause blocks of 40, 60 and 30 px land at y 0, 50 and 120 and return 150.
        /// </summary>
        private float Arrange(List<Block> blocks, float width)
        {
            float y = 0; int shown = 0;
            foreach (var b in blocks)
            {
                if (!b.Rect.gameObject.activeSelf) continue;
                // Detached feedback is not placed here. Only Profile still reserves its height, so
                // the footer does not collapse while an overlay is open.
                if (feedback && b.Rect == feedback.rectTransform && detachedFeedback)
                {
                    if (kind == PopupKind.Profile)
                    {
                        if (shown++ > 0) y += 12;
                        y += b.Height;
                    }
                    continue;
                }
                var text = b.Rect.GetComponent<Text>();
                if (text && !text.enabled) continue;
                // Empty texts take no space, except Shop and Profile feedback, which keep their
                // row so the footer height stays stable as messages come and go.
                if (text && string.IsNullOrEmpty(text.text) &&
                    !((kind == PopupKind.Shop || kind == PopupKind.Profile) && b.Rect.name == "Feedback")) continue;
                float w = b.Flexible ? Mathf.Min(b.Width, width) : b.Width;
                if (kind == PopupKind.Settings && b.Rect.GetComponent<Button>())
                    w = b.Rect.name == "Music" || b.Rect.name == "Sfx" ? width : Mathf.Max(1, width - 20);
                if (w > width + 0.5f && !b.Flexible) Debug.LogWarning("Popup body needs more horizontal room: " + b.Rect.name);
                // The first placement at y 0 sets the final width, so preferredHeight below
                // measures wrapping at that width before the real placement.
                float h = b.Height; UIBuilder.Place(b.Rect, (width - w) * 0.5f, 0, w, h);
                // Texts grow to their preferred height plus 4 px, except Shop and Profile feedback
                // and notes, which keep their captured height.
                if (text && (!(kind == PopupKind.Shop || kind == PopupKind.Profile) ||
                    (b.Rect.name != "Feedback" && b.Rect.name != "Note")))
                    h = Mathf.Max(h, text.preferredHeight + 4);
                if (shown++ > 0) y += (kind == PopupKind.Settings || kind == PopupKind.Pause || kind == PopupKind.Result) ? 10 : 12; UIBuilder.Place(b.Rect, (width - w) * 0.5f, y, w, h);
                y += h;
                var button = b.Rect.GetComponent<Button>();
                if (button)
                {
                    var settings = kind == PopupKind.Settings ? GetComponentInParent<SettingsControlsVisuals>() : null;
                    if (kind == PopupKind.Pause || kind == PopupKind.Result) ResizeFlowButton(b.Rect, w, h);
                    else if (settings) settings.Resize(button, w);
                    else ResizeButton(b.Rect, w);
                }
            }
            return y;
        }

        /// <summary>
        /// Insets any face graphics by 1 px and the label by 8 px on each side, and centres the
        /// label text, to fit a fixed-height flow button.
        /// </summary>
        private static void ResizeFlowButton(RectTransform button, float width, float height)
        {
            foreach (string n in new[] { "ButtonFace", "ButtonArt", "Face" })
            {
                var face = button.Find(n) as RectTransform;
                if (face) UIBuilder.Place(face, 1, 1, width - 2, height - 2);
            }
            var label = button.Find("Label") as RectTransform;
            if (label)
            {
                UIBuilder.Place(label, 8, 0, width - 16, height);
                label.GetComponent<Text>().alignment = TextAnchor.MiddleCenter;
            }
        }

        /// <summary>
        /// The label first spans the width minus 4 px margins. Toggle-style rows that have a
        /// SwitchTrack pin the track 8 px from the right edge and narrow the label to stop before
        /// it. At width 300 the track sits at x 230, the slider gets min(156, 124) = 124 px and the
        /// label 210 px.
        /// </summary>
        private static void ResizeButton(RectTransform button, float width)
        {
            var label = button.Find("Label") as RectTransform;
            if (label) UIBuilder.Place(label, 4, 0, width - 8, label.rect.height);
            foreach (string n in new[] { "ButtonFace", "Face" })
            {
                var face = button.Find(n) as RectTransform;
                if (face) face.sizeDelta = new Vector2(width - 2, face.sizeDelta.y);
            }
            var track = button.Find("SwitchTrack") as RectTransform;
            if (!track) return;
            UIBuilder.Place(track, width - 70, 12, 62, 22);
            var slider = button.GetComponentInChildren<Slider>(true);
            if (slider)
            {
                var r = (RectTransform)slider.transform;
                float w = Mathf.Min(156, width - 176);
                UIBuilder.Place(r, 96, 30, w, 30);
                var fill = r.Find("Track") as RectTransform; if (fill) fill.sizeDelta = new Vector2(w, fill.sizeDelta.y);
            }
            if (label) UIBuilder.Place(label, 12, 0, width - 90, label.rect.height);
        }

        private void Apply()
        {
            if (!ready) return;
            lastSafe = SafeRect();
            if (kind == PopupKind.Daily)
            {
                // Daily popups keep their authored size, and only the header follows the card
                // width.
                header.Resize(card.rect.width);
                return;
            }
            if (feedback)
            {
                detachedFeedback = Editing();
                // While an overlay is open, feedback moves onto the card's parent at a fixed spot
                // and is made last sibling so it draws above the overlay. Otherwise it returns to
                // the footer.
                feedback.transform.SetParent(detachedFeedback ? card.parent : foot, false);
                if (detachedFeedback)
                {
                    UIBuilder.Place(feedback.rectTransform, 38, 824, feedbackSize.x,
                        feedbackSize.y);
                    feedback.transform.SetAsLastSibling();
                }
            }

            bool large = Size == PopupSize.Large;
            float w = lastSafe.width * (large ? 0.94f : 0.84f);
            float d = lastSafe.height * (large ? 0.88f : 0.82f);
            // Settings is 34 px wider, but still leaves at least 16 px of safe area on each side.
            if (kind == PopupKind.Settings) w = Mathf.Min(w + 34f, Mathf.Max(1f, lastSafe.width - 32f));
            float bodyWidth = w - 32;
            // The Shop page height is reset before the first Arrange because the later pass
            // shrinks it to fit the viewport. Without the reset, heights would only ever decrease
            // across Apply calls.
            if (kind == PopupKind.Shop) body.First(b => b.Rect.name == "ShopPages").Height = 484f;
            if (kind == PopupKind.Help) body.First(b => b.Rect.name == "FAQ").Width = Mathf.Min(338f, bodyWidth);
            float contentHeight = Arrange(body, bodyWidth);
            float footHeight = Arrange(footer, bodyWidth);
            float top = kind == PopupKind.Pause ? 110 : 124;
            float gap = kind == PopupKind.Profile ? 40 : 44;
            // The vertical chrome is the header offset (top), the footer with a 12 px separator,
            // and the bottom margin (gap). For example, Pause with three 36 px footer buttons
            // gives 110 + 44 + 128 + 12 = 294.
            float neededBody = top + gap + (footHeight > 0 ? footHeight + 12 : 0);
            float neededHeight = Mathf.Min(d, neededBody + contentHeight);
            if (kind == PopupKind.Settings) neededHeight = Mathf.Min(d, 746f);
            if (kind == PopupKind.Help) neededHeight = Mathf.Min(d, 782f);
            float fullHeight = neededHeight;
            // Shop loses 44 px of card height but never drops below chrome plus a 24 px body.
            if (kind == PopupKind.Shop) neededHeight = Mathf.Max(neededBody + 24, neededHeight - 44);
            float viewHeight = Mathf.Max(24, neededHeight - neededBody);
            // When the safe area cannot fit the chrome plus a 24 px body, the card grows to that
            // minimum, capped at the safe height, and the body shows 24 px.
            if (neededBody + 24 > neededHeight)
            {
                neededHeight = Mathf.Min(lastSafe.height, neededBody + 24);
                viewHeight = 24;
            }
            if (kind == PopupKind.Shop)
            {
                Block pages = body.First(b => b.Rect.name == "ShopPages");
                // 58 px is the 46 px tab row plus the 12 px stacking gap, so tabs and pages
                // together fill the viewport exactly. The body is re-arranged with the new height.
                pages.Height = Mathf.Max(64, viewHeight - 58);
                contentHeight = Arrange(body, bodyWidth);
            }
            if (kind == PopupKind.Help)
            {
                Block faq = body.First(b => b.Rect.name == "FAQ");
                // The FAQ block takes whatever viewport height the elements above it leave,
                // keeping at least 24 px.
                faq.Height = Mathf.Max(24, viewHeight - 98);
                contentHeight = Arrange(body, bodyWidth);
                var visuals = GetComponentInParent<HelpFaqVisuals>();
                if (visuals) visuals.RefreshViewport();
            }
            RectTransform parent = (RectTransform)card.parent;
            // Profile and Shop are vertically positioned as if taller than their actual card
            // height, so their top edge sits higher than true centring would place it. Every other
            // kind is centred on its real height.
            float centerHeight = kind == PopupKind.Profile ? Mathf.Min(d, 736f) : kind == PopupKind.Shop ? fullHeight : neededHeight;
            // Centres the card on the safe rect. The y term measures downward from the parent's
            // top edge.
            UIBuilder.Place(card, lastSafe.center.x - w * 0.5f - parent.rect.xMin,
                parent.rect.yMax - lastSafe.center.y - centerHeight * 0.5f, w, neededHeight);
            header.Resize(w);
            foreach (string n in new[] { "UnifiedGothicPanel", "PanelArt" })
            {
                var artwork = card.Find(n) as RectTransform;
                if (artwork && artwork.gameObject.activeSelf) UIBuilder.Place(artwork, 0, 0, w, neededHeight);
            }
            UIBuilder.Place(viewport, 16, top, bodyWidth, viewHeight);
            // Content is at least as tall as the viewport, so short bodies still fill the clipped
            // area.
            content.sizeDelta = new Vector2(bodyWidth, Mathf.Max(viewHeight, contentHeight));
            // Scrolling turns on only when content exceeds the view by more than half a pixel.
            // Otherwise the content snaps back to the top and any inertia stops.
            scroll.vertical = contentHeight > viewHeight + 0.5f; if (!scroll.vertical) { content.anchoredPosition = Vector2.zero; scroll.StopMovement(); }
            // The footer's bottom edge sits gap pixels above the card's bottom edge, matching the
            // margin reserved in neededBody.
            UIBuilder.Place(foot, 16, neededHeight - gap - footHeight, bodyWidth, footHeight);
        }
    }
}
