/*
 * Restyles the FAQ list that HelpScreen.Build creates and takes over its layout. Install attaches
 * once per screen and hides each card's original paint. It then adds a capsule background, a
 * header plate, a join strip and a divider per card, restyles the how-to button and runs a first
 * Relayout. After that, HelpScreen.Relayout calls this component's Relayout instead of its own
 * fixed layout. Relayout measures each header and open answer at the current viewport width and
 * stacks the cards down the scroll content. RefreshViewport lets a caller repeat that only when
 * the viewport size has changed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>
    /// Per-card references are stored in arrays indexed the same way as screen.Questions, Answers
    /// and Icons.
    /// </summary>
    public sealed class HelpFaqVisuals : MonoBehaviour
    {
        /// <summary>
        /// The header plate and the join strip share this colour, so together they read as one
        /// shape above an open answer.
        /// </summary>
        private static readonly Color HeaderColor = UIBuilder.Hex("382346");
        /// <summary>
        /// The four arrays are fixed at 11, matching HelpScreen's card count. Relayout loops over
        /// cards.Length and reads screen arrays with the same index.
        /// </summary>
        private readonly RectTransform[] cards = new RectTransform[11];
        private readonly Image[] headers = new Image[11];
        private readonly Image[] bridges = new Image[11];
        private readonly Image[] rules = new Image[11];
        /// <summary>
        /// Installs once and lays out immediately. If the capsule sprite cannot be loaded, no
        /// component is added and HelpScreen keeps its fallback layout.
        /// </summary>
        public static void Install(HelpScreen screen)
        {
            // A second call on the same screen does nothing, so the extra shapes are never added
            // twice.
            if (screen.GetComponent<HelpFaqVisuals>()) return;
            var capsule = Resources.Load<Sprite>("ProfileProgressCapsule");
            if (!capsule) return;
            var visuals = screen.gameObject.AddComponent<HelpFaqVisuals>();
            visuals.screen = screen;

            for (var i = 0; i < screen.Questions.Length; i++)
            {
                var question = screen.Questions[i];
                // Expects each question button to be a direct child of its card, as Build creates
                // it, and takes that parent as the card.
                var card = (RectTransform)question.transform.parent;
                visuals.cards[i] = card;
                // Turns off the built-in graphic, gradient and shadows but keeps the objects, so
                // the new shapes are the only visible paint.
                DisablePaint(card); DisablePaint((RectTransform)question.transform);
                // Background stretched to fill the whole card and moved to first sibling, so it
                // draws behind the header and answer.
                var common = Shape("UnifiedFaqBackground", card, capsule, UIBuilder.Hex("20142D"));
                common.rectTransform.anchorMin = Vector2.zero;
                common.rectTransform.anchorMax = Vector2.one;
                common.rectTransform.offsetMax = common.rectTransform.offsetMin = Vector2.zero;
                common.transform.SetAsFirstSibling();
                var outline = common.gameObject.AddComponent<Outline>();
                outline.effectColor = UIBuilder.Hex("6D563A");
                outline.effectDistance = new Vector2(0.55f, -0.55f);
                // The original button graphic is now disabled, so this plate must take raycasts
                // and become the target graphic or taps would no longer reach the button.
                visuals.headers[i] = Shape("QuestionBackground", question.transform, capsule, HeaderColor);
                visuals.headers[i].raycastTarget = true;
                visuals.headers[i].transform.SetAsFirstSibling();
                question.targetGraphic = visuals.headers[i];
                question.transition = Selectable.Transition.ColorTint;
                var colors = question.colors;
                // White tints leave the plate's own colour unchanged for the normal, hover and
                // selected states. Only the pressed state darkens it, and a zero fade applies that
                // change instantly.
                colors.highlightedColor = colors.selectedColor = Color.white;
                colors.normalColor = Color.white;
                colors.pressedColor = new Color(0.82f, 0.75f, 0.88f, 1f);
                colors.fadeDuration = 0f; question.colors = colors;
                visuals.bridges[i] = Shape("HeaderJoin", question.transform, null, HeaderColor);
                // Index 1 puts the join strip just above the header plate (index 0) and below the
                // question text.
                visuals.bridges[i].transform.SetSiblingIndex(1);
                visuals.rules[i] = Shape("AnswerDivider", card, null, UIBuilder.Hex("6D563A"));
                var head = question.GetComponentInChildren<Text>();
                head.fontSize = 15; head.color = UIBuilder.Hex("E5D1A6");
                // Best fit is off for both texts, so preferredHeight reflects the real wrapped
                // height that Relayout uses to size cards.
                head.resizeTextForBestFit = false;
                head.alignment = TextAnchor.MiddleLeft;
                var body = screen.Answers[i];
                body.fontSize = 16;
                body.lineSpacing = 1.25f;
                body.fontStyle = FontStyle.Normal;
                body.color = UIBuilder.Hex("D5CADF");
                body.horizontalOverflow = HorizontalWrapMode.Wrap;
                body.resizeTextForBestFit = false;
                screen.Icons[i].color = UIBuilder.Hex("D3B16C");
                // The icon does not block raycasts, so a tap on the plus or minus sign still falls
                // through to the header button.
                screen.Icons[i].raycastTarget = false;
            }
            var howTo = screen.HowToButton;
            DisablePaint((RectTransform)howTo.transform);
            // The how-to button's paint was just disabled, so a fully transparent, stretched plate
            // keeps the whole button tappable. Its transition is None, so the button shows no
            // press tint.
            var howToPlate = Shape("HowToHitArea", howTo.transform, null, Color.clear);
            howToPlate.raycastTarget = true;
            howToPlate.rectTransform.anchorMin = Vector2.zero; howToPlate.rectTransform.anchorMax = Vector2.one;
            howToPlate.rectTransform.offsetMax = howToPlate.rectTransform.offsetMin = Vector2.zero;
            howToPlate.transform.SetAsFirstSibling();
            howTo.targetGraphic = howToPlate; howTo.transition = Selectable.Transition.None;
            var howToText = howTo.GetComponentInChildren<Text>();
            howToText.color = UIBuilder.Hex("CDB78D"); howToText.alignment = TextAnchor.MiddleCenter;
            // Draws two 34x1 decorative lines, centred in the button and offset 112 units to the
            // left and right of the label.
            foreach (var left in new[] { true, false })
            {
                var rule = Shape(left ? "LeftCategoryRule" : "RightCategoryRule", howTo.transform, null, UIBuilder.Hex("806442"));
                var r = rule.rectTransform; r.anchorMin = r.anchorMax = r.pivot = Vector2.one * .5f;
                r.sizeDelta = new Vector2(34, 1);
                r.anchoredPosition = new Vector2(left ? -112 : 112, 0);
            }
            visuals.Relayout();
        }
        /// <summary>
        /// Only disables components. A later Install cannot run again, so nothing here turns them
        /// back on.
        /// </summary>
        private static void DisablePaint(RectTransform rect)
        {
            var graphic = rect.GetComponent<Graphic>();
            if (graphic) graphic.enabled = false;
            var gradient = rect.GetComponent<UIGradient>();
            if (gradient) gradient.enabled = false;
            foreach (var shadow in rect.GetComponents<Shadow>()) shadow.enabled = false;
        }
        /// <summary>
        /// Each shape starts at 338x52 with raycasts off. With a sprite it is 9-sliced at a
        /// fourfold pixels-per-unit multiplier; without one it is a plain coloured rectangle.
        /// </summary>
        private static Image Shape(string name, Transform parent, Sprite sprite, Color color)
        {
            var image = UIBuilder.Rect(name, parent, 0, 0, 338, 52).gameObject.AddComponent<Image>();
            image.sprite = sprite; image.type = sprite ? Image.Type.Sliced : Image.Type.Simple;
            image.pixelsPerUnitMultiplier = 4f; image.color = color; image.raycastTarget = false;
            return image;
        }
        /// <summary>
        /// Compares against the size stored by the last Relayout, so it is cheap to call often and
        /// only rebuilds the layout after a resize.
        /// </summary>
        public void RefreshViewport() { if (screen.FaqScroll.viewport.rect.size != viewportSize) Relayout(); }
        private Vector2 viewportSize;
        private HelpScreen screen;
        /// <summary>
        /// Stacks the cards at the live viewport width and keeps the current scroll offset as far
        /// as the new content height allows.
        /// </summary>
        public void Relayout()
        {
            var scroll = screen.FaqScroll; var content = scroll.content;
            viewportSize = scroll.viewport.rect.size;
            // A width of at least 1 prevents zero or negative sizes before the viewport has been
            // laid out.
            var width = Mathf.Max(1, viewportSize.x);
            float gap = 8, oldTop = content.anchoredPosition.y;
            for (var i = 0; i < cards.Length; i++)
            {
                var q = screen.Questions[i]; var h = q.GetComponentInChildren<Text>();
                var a = screen.Answers[i]; var open = screen.IsExpanded(i);
                // The header text is first placed at its final width so preferredHeight measures
                // wrapped lines at that width before the header height is chosen.
                UIBuilder.Place(h.rectTransform, 38, 10, width - 52, 32);
                // A header is at least 52 tall. For example, a preferred height of 20.3 becomes 21
                // + 24 = 45, which rounds up to the 52 minimum; two wrapped lines at 40 give 64.
                var one = Mathf.Max(52, Mathf.Ceil(h.preferredHeight) + 24);
                UIBuilder.Place((RectTransform)q.transform, 0, 0, width, one);
                UIBuilder.Place(h.rectTransform, 38, 10, width - 52, one - 20);
                UIBuilder.Place(screen.Icons[i].rectTransform, 12, 0, 20, one);
                screen.Icons[i].text = open ? "-" : "+";
                a.gameObject.SetActive(open);
                // The same measuring step is used for the answer: it is placed at its final width
                // first, then resized to the rounded-up preferred height, or to 0 when closed.
                UIBuilder.Place(a.rectTransform, 14, one + 13, width - 28, 32);
                var two = open ? Mathf.Ceil(a.preferredHeight) : 0;
                UIBuilder.Place(a.rectTransform, 14, one + 13, width - 28, two);
                // A closed card is just the header. An open card adds 13 above and 16 below the
                // answer, so a 52 header with an 80 answer gives 161.
                var cardHeight = one + (open ? 13 + two + 16 : 0);
                UIBuilder.Place(cards[i], 0, gap, width, cardHeight);
                UIBuilder.Place(headers[i].rectTransform, 1, 1, width - 2, one - 1);
                bridges[i].gameObject.SetActive(open);
                rules[i].gameObject.SetActive(open);
                UIBuilder.Place(bridges[i].rectTransform, 1, one - 8, width - 2, 8);
                UIBuilder.Place(rules[i].rectTransform, 14, one, width - 28, 1);
                // gap starts at 8 as a top margin and becomes the running offset. Cards are
                // separated by 10, with nothing added after the last one.
                gap += cardHeight + (i < cards.Length - 1 ? 10 : 0);
            }
            // Content is never shorter than the viewport, and it gets 24 of padding at the bottom.
            var height = Mathf.Max(viewportSize.y, gap + 24);
            content.sizeDelta = new Vector2(width, height); scroll.StopMovement();
            // StopMovement cancels any inertia, and the old offset is clamped into 0 to the new
            // maximum, so collapsing a card near the bottom cannot leave the view past the end.
            content.anchoredPosition = new Vector2(0, Mathf.Clamp(oldTop, 0, Mathf.Max(0, height - viewportSize.y)));
        }
    }
}
