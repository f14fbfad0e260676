/*
 * Builds the help overlay in code: a framed panel with a title, a close button, a how-to button, a
 * scrolling list of eleven collapsible FAQ cards filled from HelpContent, and a second full-screen
 * overlay for the how-to text. Build ends by calling Close, so the screen starts hidden. Open
 * resets which cards are expanded (the first two), hides the how-to panel, shows the screen and
 * lays it out. ToggleFaq flips one card and lays out again. Relayout hands off to an attached
 * HelpFaqVisuals and otherwise uses a fixed 338-wide fallback. The close button only raises
 * CloseRequested; hiding is left to Close.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public sealed class HelpScreen : UIScreen
    {
        public Button CloseButton { get; private set; }
        public Button HowToButton { get; private set; }
        public Button HowToBackButton { get; private set; }
        public Button[] Questions { get; private set; }
        public Text[] Answers { get; private set; }
        public Text[] Icons { get; private set; }
        public GameObject HowToPanel { get; private set; }
        public Text HowToText { get; private set; }
        public ScrollRect FaqScroll { get; private set; }
        public ScrollRect HowToScroll { get; private set; }
        /// <summary>
        /// Stores the open or closed state of each card, indexed like Questions, Answers, Icons and
        /// cards. It is reset on every Open.
        /// </summary>
        private readonly bool[] expanded = new bool[11];
        /// <summary>
        /// Card rects are used only by the fallback layout; HelpFaqVisuals keeps its own
        /// references.
        /// </summary>
        private RectTransform[] cards;
        /// <summary>
        /// Raised by the X button while the screen is visible. The screen does not hide itself
        /// here, so the subscriber has to call Close.
        /// </summary>
        public event Action CloseRequested;
        public bool IsExpanded(int index) => expanded[index];
        public void Open()
        {
            // Index 0 and 1 open, all others collapsed.
            for (var i = 0; i < 11; i++) expanded[i] = i < 2;
            UITransition.Show(HowToPanel, false); SetVisible(true); Relayout();
            // A normalized position of 1 scrolls the list back to the top on each open.
            FaqScroll.verticalNormalizedPosition = 1;
        }
        public void Close() { UITransition.Show(HowToPanel, false); SetVisible(false); }
        public void ToggleFaq(int index)
        {
            // Taps are ignored while the screen is hidden, while the how-to panel covers the list,
            // or for an index outside 0 to 10.
            if (!IsVisible || HowToPanel.activeSelf || index < 0 || index >= 11) return;
            expanded[index] = !expanded[index]; Relayout();
        }
        private void Relayout()
        {
            var geometry = GetComponent<HelpFaqVisuals>();
            // When the visual layer is installed, its width-aware layout fully replaces the
            // fallback below.
            if (geometry) { geometry.Relayout(); return; }
            float y = 0;
            for (var i = 0; i < 11; i++)
            {
                var header = Questions[i].GetComponentInChildren<Text>();
                // Fallback headers are at least 48 tall, with 20 of padding around the measured
                // text.
                float headerHeight = Mathf.Max(48, header.preferredHeight + 20);
                UIBuilder.Place(Questions[i].GetComponent<RectTransform>(), 0, 0, 338, headerHeight);
                UIBuilder.Place(header.rectTransform, 30, 0, 298, headerHeight);
                UIBuilder.Place(Icons[i].rectTransform, 5, 0, 22, headerHeight);
                Icons[i].text = expanded[i] ? "-" : "+";
                Answers[i].gameObject.SetActive(expanded[i]);
                float bodyHeight = expanded[i] ? Answers[i].preferredHeight + 16 : 0;
                UIBuilder.Place(Answers[i].rectTransform, 16, headerHeight + 2, 306, bodyHeight);
                // For example, a 48 header with a 100-high open answer gives a 116 body and a 168
                // card, and the next card starts 8 lower, at 176.
                float cardHeight = headerHeight + bodyHeight + 4;
                UIBuilder.Place(cards[i], 0, y, 338, cardHeight);
                y += cardHeight + 8;
            }
            // The minimum of 470 matches the viewport height that Build passes to Scroll, so the
            // content never ends up shorter than the visible area.
            FaqScroll.content.sizeDelta = new Vector2(338, Mathf.Max(470, y));
        }
        public void ShowHowTo()
        {
            if (!IsVisible) return;
            // Becoming the last sibling draws the how-to overlay above the FAQ panel inside the
            // same root.
            UITransition.Show(HowToPanel, true); HowToPanel.transform.SetAsLastSibling();
            // The text height is at least the 480 viewport height, otherwise its preferred height
            // plus 20; the content matches it, so short text does not scroll and long text scrolls
            // exactly to its end.
            float height = Mathf.Max(480, HowToText.preferredHeight + 20);
            HowToText.rectTransform.sizeDelta = new Vector2(326, height);
            HowToScroll.content.sizeDelta = new Vector2(326, height);
            HowToScroll.verticalNormalizedPosition = 1;
        }
        /// <summary>
        /// Hides only the how-to overlay; the FAQ list underneath keeps its expansion state and
        /// scroll offset.
        /// </summary>
        public void BackFromHowTo() { UITransition.Show(HowToPanel, false); }
        public static HelpScreen Build(Transform parent)
        {
            // The HelpScreen component sits on the root overlay, and the panels are built under
            // it.
            var root = Overlay(parent, "HelpScreen"); var screen = root.gameObject.AddComponent<HelpScreen>();
            var outer = UIBuilder.Fill("Border", root, UIBuilder.Gold, UIBuilder.Hex("A56600"), 20, 110, 390, 712, 18);
            var panel = UIBuilder.Fill("Face", outer.transform, UIBuilder.Panel, UIBuilder.Hex("150F25"), 2, 2, 386, 708, 16);
            UIBuilder.Label("Title", panel.transform, "HELP CENTER", 22, UIBuilder.Gold, 16, 14, 296, 44, TextAnchor.MiddleLeft);
            screen.CloseButton = UIBuilder.Button("Close", panel.transform, "X", 326, 14, 46, 44, UIBuilder.Gold, UIBuilder.Gold, 16);
            screen.CloseButton.onClick.AddListener(() => { if (screen.IsVisible) screen.CloseRequested?.Invoke(); });
            UIBuilder.Label("Subtitle", panel.transform, "Rules - levels - items - free sources", 11, UIBuilder.Muted, 16, 64, 354, 28, TextAnchor.MiddleCenter);
            screen.HowToButton = UIBuilder.Button("HowTo", panel.transform, "HOW TO PLAY", 18, 104, 350, 46, UIBuilder.LightGold, UIBuilder.Gold, 14);
            screen.HowToButton.onClick.AddListener(screen.ShowHowTo);
            screen.FaqScroll = Scroll(panel.transform, "FAQ", 24, 168, 338, 470);
            screen.Questions = new Button[11]; screen.Answers = new Text[11]; screen.Icons = new Text[11]; screen.cards = new RectTransform[11];
            for (var i = 0; i < 11; i++)
            {
                // Copies the loop index so each click handler captures its own card number instead
                // of the shared loop variable.
                var index = i;
                // Card heights set here are placeholders that Relayout overwrites on Open.
                var card = UIBuilder.Fill("FAQ" + (i + 1), screen.FaqScroll.content, UIBuilder.Panel, UIBuilder.Navy, 0, 0, 338, 90, 10);
                screen.cards[i] = card.rectTransform;
                screen.Questions[i] = UIBuilder.Button("Question", card.transform, HelpContent.Faq[i].Question, 0, 0, 338, 60, UIBuilder.Panel, UIBuilder.Navy, 15);
                var q = screen.Questions[i].GetComponentInChildren<Text>();
                q.color = UIBuilder.TextColor; q.alignment = TextAnchor.MiddleLeft; UIBuilder.Place(q.rectTransform, 30, 0, 298, 60);
                screen.Questions[i].onClick.AddListener(() => screen.ToggleFaq(index));
                screen.Icons[i] = UIBuilder.Label("State", card.transform, "+", 17, UIBuilder.Gold, 5, 0, 22, 60, TextAnchor.MiddleCenter);
                screen.Answers[i] = UIBuilder.Label("Answer", card.transform, HelpContent.Faq[i].Answer, 15, UIBuilder.TextColor, 16, 62, 306, 90, TextAnchor.UpperLeft);
                screen.Answers[i].fontStyle = FontStyle.Normal;
                screen.Answers[i].lineSpacing = 1.18f;
            }
            UIBuilder.Label("Footer", panel.transform, "Offline prototype - no online support or ticket submission", 10, UIBuilder.Muted, 16, 654, 354, 34, TextAnchor.MiddleCenter);
            // The how-to panel is a second full-screen dim overlay nested under the same root.
            screen.HowToPanel = Overlay(root, "HowToPlay").gameObject;
            var howToCard = UIBuilder.Fill("Card", screen.HowToPanel.transform, UIBuilder.Panel, UIBuilder.Hex("150F25"), 25, 116, 380, 700, 18);
            UIBuilder.Label("Heading", howToCard.transform, "HOW TO PLAY", 22, UIBuilder.Gold, 16, 14, 348, 44, TextAnchor.MiddleCenter);
            UIBuilder.Label("SourceNote", howToCard.transform, "Original prototype text and level-table headings retained.", 10, UIBuilder.Muted, 16, 64, 348, 30, TextAnchor.MiddleCenter);
            screen.HowToScroll = Scroll(howToCard.transform, "Rules", 22, 112, 336, 480);
            screen.HowToText = UIBuilder.Label("Text", screen.HowToScroll.content, HelpContent.HowToPlay, 14, UIBuilder.TextColor, 0, 0, 326, 480, TextAnchor.UpperLeft);
            screen.HowToText.fontStyle = FontStyle.Normal;
            screen.HowToBackButton = UIBuilder.Button("Back", howToCard.transform, "BACK TO HELP", 18, 624, 344, 46, UIBuilder.LightGold, UIBuilder.Gold, 14);
            screen.HowToBackButton.onClick.AddListener(screen.BackFromHowTo);
            // Close hides the screen and the how-to panel, so a freshly built screen stays
            // invisible until Open.
            screen.Close(); return screen;
        }
        /// <summary>
        /// Makes a full-screen rect with an 85% black image that dims the content behind the help
        /// screen.
        /// </summary>
        private static RectTransform Overlay(Transform parent, string name)
        {
            var root = UIBuilder.Rect(name, parent, 0, 0, ScreenLayout.Width, ScreenLayout.Height);
            root.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, .85f); return root;
        }
        /// <summary>
        /// The viewport gets a faint image and a RectMask2D that clips the cards to its bounds. The
        /// content starts at the viewport's size, and scrolling is vertical only and clamped so it
        /// cannot overscroll.
        /// </summary>
        private static ScrollRect Scroll(Transform parent, string name, float x, float y, float width, float height)
        {
            var viewport = UIBuilder.Rect(name, parent, x, y, width, height);
            viewport.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, .08f);
            viewport.gameObject.AddComponent<RectMask2D>();
            var scroll = viewport.gameObject.AddComponent<ScrollRect>();
            scroll.viewport = viewport; scroll.content = UIBuilder.Rect("Content", viewport, 0, 0, width, height);
            scroll.horizontal = false; scroll.movementType = ScrollRect.MovementType.Clamped; return scroll;
        }
    }
}
