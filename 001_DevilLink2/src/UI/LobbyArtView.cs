/*
 * Rebuilds an already-populated lobby screen around optional artwork from a catalog. Install
 * attaches one view per screen, and when a catalog is given, Build restyles and repositions the
 * screen's existing children: the top bar, coin and ticket counters, mode cards and bottom
 * navigation dock. It then adds picture layers above or behind them. Every piece of art is
 * optional: where a sprite or font is missing, Picture or Value return null and Build falls back
 * to text labels or keeps the screen's original labels. Sibling order is set explicitly so
 * backings stay behind buttons and labels stay on top, and Build ends by handing the new
 * TextMeshPro counters back to the screen.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace DevilLink2.UI
{
    /// <summary>Dresses the lobby screen with the supplied artwork.</summary>
    public sealed class LobbyArtView : MonoBehaviour
    {
        /// <summary>
        /// Mode card size and top edge; cards are spaced 138 apart, so with a width of 130 each
        /// pair is separated by an 8-unit gap.
        /// </summary>
        public const float CardWidth = 130f;
        public const float CardHeight = 286f;
        public const float CardTop = 476f;
        /// <summary>
        /// Set by Build only when the catalog has a background sprite; stays null otherwise.
        /// </summary>
        public Image Background { get; private set; }
        /// <summary>
        /// Counters created by Value; null when the matching art or the font asset is missing, in
        /// which case the screen's own legacy labels stay enabled.
        /// </summary>
        public TextMeshProUGUI Coins { get; private set; }
        public TextMeshProUGUI Tickets { get; private set; }

        /// <summary>
        /// A second call returns the view already attached without rebuilding, even when a
        /// different catalog is passed. With no catalog the view is still added but the screen is
        /// left untouched.
        /// </summary>
        public static LobbyArtView Install(LobbyScreen screen, LobbyArtCatalog art)
        {
            LobbyArtView existing = screen.GetComponent<LobbyArtView>();
            if (existing) return existing;
            LobbyArtView view = screen.gameObject.AddComponent<LobbyArtView>();
            if (art)
                view.Build(screen, art);
            return view;
        }

        /// <summary>
        /// Relies on the screen hierarchy already holding children named TopHUD, CoinDisplay,
        /// CoinIcon, TicketDisplay and TicketIcon, and a child named Label under each dock button,
        /// since the results of Find are used directly.
        /// </summary>
        private void Build(LobbyScreen screen, LobbyArtCatalog art)
        {
            Transform root = screen.transform;
            if (art.Background)
            {
                // A full-screen viewport with a RectMask2D clips the enveloping background, which
                // can overflow the screen in one direction; sibling index 1 puts it behind
                // everything but the screen's first child.
                RectTransform viewport = UIBuilder.Rect("LobbyArtworkViewport", root, 0f, 0f, ScreenLayout.Width, ScreenLayout.Height);
                viewport.gameObject.AddComponent<RectMask2D>();
                viewport.SetSiblingIndex(1);
                Background = Picture("Castle", viewport, art.Background, 0f, 0f, ScreenLayout.Width, ScreenLayout.Height);
                Background.rectTransform.pivot = new Vector2(0.5f, 0.5f);
                // EnvelopeParent with the sprite's own width-to-height ratio scales the picture to
                // cover the whole viewport without distortion, and the centered pivot splits any
                // overflow evenly on both sides.
                AspectRatioFitter fitter = Background.gameObject.AddComponent<AspectRatioFitter>();
                fitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
                fitter.aspectRatio = art.Background.rect.width / art.Background.rect.height;
            }

            // Picture returns null when the catalog has no logo sprite, which selects the plain
            // title label instead of the animated logo.
            Image logo = Picture("LobbyLogo", root, art.Logo, 65f, 145f, 300f, 142f);
            if (!logo)
                UIBuilder.Label("LobbyTitle", root, "DEVIL LINK 2", 30, UIBuilder.LightGold, 45f, 158f, 340f, 60f, TextAnchor.MiddleCenter);
            else
                LobbyLogoAnimation.Install(screen, logo);
            if (art.Panel)
            {
                Image heading = Picture("ModeHeadingPanel", root, art.Panel, 43f, 311f, 344f, 161f);
                UIBuilder.Label("Heading", heading.transform, "CHOOSE YOUR MODE", 19, UIBuilder.LightGold, 30f, 65f, 284f, 30f, TextAnchor.MiddleCenter);
                UIBuilder.Label("Caption", heading.transform, "3 MODES  /  20 LEVELS EACH", 11, UIBuilder.TextColor, 30f, 100f, 284f, 24f, TextAnchor.MiddleCenter);
            }
            // TopHUD is resized to full width and HUD height before its gradient, base color and
            // divider are restyled.
            UIBuilder.Place((RectTransform)root.Find("TopHUD"), 0f, 0f, ScreenLayout.Width, ScreenLayout.HudHeight);
            Transform bar = root.Find("TopHUD");
            UIGradient barGradient = bar.GetComponent<UIGradient>();
            if (barGradient)
            {
                barGradient.Top = UIBuilder.Hex("30203F");
                barGradient.Bottom = UIBuilder.Hex("140E24");
            }
            Image barBase = bar.GetComponent<Image>();
            if (barBase) barBase.color = UIBuilder.Hex("241630");
            Image divider = UIBuilder.Rect("PlayerBarDivider", bar, 12f, 54f, 406f, 1f).gameObject.AddComponent<Image>();
            divider.color = new Color(0.62f, 0.46f, 0.24f, 0.5f);
            divider.raycastTarget = false;
            UIBuilder.Place(screen.NameLabel.rectTransform, 62f, 8f, 240f, 24f);
            if (art.Coins)
            {
                // The frame's own graphic is made transparent rather than removed, and the catalog
                // art is layered inside it; the new counter and the moved legacy label share the
                // same rect.
                RectTransform coinFace = (RectTransform)root.Find("CoinDisplay");
                UIBuilder.Place(coinFace, 12f, 62f, 198f, 66f);
                HideGraphic(coinFace);
                Picture("Art", coinFace, art.Coins, 0f, 0f, 198f, 66f);
                root.Find("CoinIcon").gameObject.SetActive(false);
                Coins = Value("CoinsTMP", coinFace, 54f, 21f, 100f, 24f);
                screen.CoinsLabel.transform.SetParent(coinFace, false);
                UIBuilder.Place(screen.CoinsLabel.rectTransform, 54f, 21f, 100f, 24f);
                // The legacy label is kept, reparented into the frame, but is shown only when
                // Value could not create a TextMeshPro counter.
                screen.CoinsLabel.enabled = !Coins;
            }
            if (art.Tickets)
            {
                RectTransform ticketFace = (RectTransform)root.Find("TicketDisplay");
                UIBuilder.Place(ticketFace, 220f, 62f, 198f, 66f);
                HideGraphic(ticketFace);
                Picture("Art", ticketFace, art.Tickets, 0f, 0f, 198f, 66f);
                // The ticket frame becomes a button whose target is its now-transparent graphic.
                // raycastTarget is switched on so clicks still land although nothing of it is
                // visible, and ConfigureTicket wires up its behaviour.
                UIFeedbackButton ticket = ticketFace.gameObject.AddComponent<UIFeedbackButton>();
                ticket.targetGraphic = ticketFace.GetComponent<Graphic>();
                ticket.targetGraphic.raycastTarget = true;
                screen.ConfigureTicket(ticket);
                root.Find("TicketIcon").gameObject.SetActive(false);
                Tickets = Value("TicketsTMP", ticketFace, 54f, 21f, 100f, 24f);
                screen.TicketsLabel.transform.SetParent(ticketFace, false);
                UIBuilder.Place(screen.TicketsLabel.rectTransform, 54f, 21f, 100f, 24f);
                screen.TicketsLabel.enabled = !Tickets;
            }

            for (int i = 0; i < screen.Cards.Length; i++)
            {
                ModeCard card = screen.Cards[i];
                RectTransform rect = (RectTransform)card.transform;
                // x = 12 + i * 138, so cards 0, 1 and 2 start at 12, 150 and 288.
                UIBuilder.Place(rect, 12 + i * 138, CardTop, CardWidth, CardHeight);
                Sprite sprite = art.Mode(i);
                if (sprite)
                {
                    // Every original child except the progress label is hidden before the artwork
                    // is added, so this loop never hides the new layer.
                    foreach (Transform child in rect)
                        if (child != card.ProgressLabel.transform)
                            child.gameObject.SetActive(false);
                    HideGraphic(rect);
                    Image armor = Picture("ModeArtwork", rect, sprite, 0f, 0f, CardWidth, 238f);
                    // Press scaling is turned off on art cards, and LobbyModeMagic receives the
                    // artwork image and the card index.
                    if (card.Button is UIFeedbackButton feedback) feedback.EnablePressScale = false;
                    LobbyModeMagic.Install(screen, armor, i);
                    // The transparent card graphic becomes the button target and stays
                    // raycastable, so the whole card rect takes clicks.
                    card.Button.targetGraphic = rect.GetComponent<Graphic>();
                    card.Button.targetGraphic.raycastTarget = true;
                }
                else
                {
                    foreach (Transform child in rect)
                        if (child != card.ProgressLabel.transform)
                            child.gameObject.SetActive(false);
                    // Without mode art, the card shows the mode name as text in place of its
                    // hidden children.
                    UIBuilder.Label("FallbackModeName", rect, UIManager.ModeName(card.Mode), 18, UIBuilder.LightGold, 6f, 46f, 118f, 100f, TextAnchor.MiddleCenter);
                    card.Button.targetGraphic = rect.GetComponent<Graphic>();
                    card.Button.targetGraphic.raycastTarget = true;
                }
                // The backing is added after the art and moved last, then the progress label is
                // moved last after it. The label therefore draws above the backing, and the
                // backing above the artwork.
                RoundedPanel progress = UIBuilder.Fill("ProgressBacking", rect, new Color(0.025f, 0.018f, 0.045f, 0.68f), new Color(0.025f, 0.018f, 0.045f, 0.55f), 1f, 243f, 128f, 42f, 5f);
                progress.transform.SetAsLastSibling();
                UIBuilder.Place(card.ProgressLabel.rectTransform, 2f, 243f, 126f, 42f);
                card.ProgressLabel.fontSize = 13;
                card.ProgressLabel.alignment = TextAnchor.MiddleCenter;
                card.ProgressLabel.horizontalOverflow = HorizontalWrapMode.Overflow;
                card.ProgressLabel.lineSpacing = 1.05f;
                card.ProgressLabel.color = UIBuilder.TextColor;
                Shadow progressShadow = card.ProgressLabel.gameObject.AddComponent<Shadow>();
                progressShadow.effectColor = new Color(0f, 0f, 0f, 0.65f);
                progressShadow.effectDistance = new Vector2(0f, -1f);
                card.ProgressLabel.transform.SetAsLastSibling();
            }

            Button[] dock = new[] { screen.DailyButton, screen.WheelButton, screen.ShopButton, screen.ProfileButton, screen.SettingsButton, screen.HelpButton };
            // The optional dock fade is stretched along the bottom edge, with anchors (0,0) to
            // (1,0), a bottom-center pivot and a height of 136, so it spans any screen width.
            Sprite dockFade = Resources.Load<Sprite>("LobbyNavigation/DockFade");
            if (dockFade)
            {
                Image fade = Picture("NavigationDockFade", root, dockFade, 0f, 796f, 430f, 136f);
                fade.preserveAspect = false;
                fade.rectTransform.anchorMin = Vector2.zero;
                fade.rectTransform.anchorMax = Vector2.right;
                fade.rectTransform.pivot = new Vector2(0.5f, 0f);
                fade.rectTransform.anchoredPosition = Vector2.zero;
                fade.rectTransform.sizeDelta = new Vector2(0f, 136f);
                // Taking the first dock button's sibling index inserts the fade just before that
                // button, so it draws behind the dock.
                fade.transform.SetSiblingIndex(dock[0].transform.GetSiblingIndex());
            }
            string[] navigationNames = { "Daily", "Wheel", "Shop", "Profile", "Settings", "Help" };
            Sprite navigationFace = Resources.Load<Sprite>("LobbyNavigation/ButtonFace");
            for (int i = 0; i < dock.Length; i++)
            {
                Button button = dock[i];
                RectTransform rect = (RectTransform)button.transform;
                // x = 14 + i * 68 gives 14, 82, 150, 218, 286 and 354 for the six buttons, each 62
                // wide.
                UIBuilder.Place(rect, 14 + i * 68, 836f, 62f, 80f);
                RoundedPanel face = rect.GetComponent<RoundedPanel>();
                face.Radius = 12f;
                // The rounded face is hidden but stays a raycast target, so the whole button rect
                // still takes clicks while the new face art does not.
                HideGraphic(rect);
                face.raycastTarget = true;
                Image navigationArt;
                // A shared sliced face from Resources is used when present; otherwise a tinted
                // capsule sprite is sliced in its place.
                if (navigationFace)
                {
                    navigationArt = Picture("NavigationFace", rect, navigationFace, 1f, 1f, 60f, 78f);
                    navigationArt.type = Image.Type.Sliced;
                    navigationArt.preserveAspect = false;
                    navigationArt.pixelsPerUnitMultiplier = 2f;
                }
                else
                {
                    navigationArt = UIBuilder.Rect("NavigationFace", rect, 1f, 1f, 60f, 78f).gameObject.AddComponent<Image>();
                    navigationArt.sprite = Resources.Load<Sprite>("ProfileProgressCapsule");
                    navigationArt.type = Image.Type.Sliced;
                    navigationArt.pixelsPerUnitMultiplier = 4f;
                    navigationArt.color = UIBuilder.Hex("24172F");
                    navigationArt.raycastTarget = false;
                }
                // Moved first so the face draws behind the icon and the label.
                navigationArt.transform.SetAsFirstSibling();
                button.targetGraphic = navigationArt;
                // ColorTint keeps the face white in normal, highlighted and selected states and
                // tints only pressed and disabled; fadeDuration 0 makes the change instant.
                button.transition = Selectable.Transition.ColorTint;
                ColorBlock colors = button.colors;
                colors.normalColor = colors.highlightedColor = colors.selectedColor = Color.white;
                colors.pressedColor = new Color(0.78f, 0.72f, 0.85f, 1f);
                colors.disabledColor = new Color(0.42f, 0.4f, 0.48f, 1f);
                colors.fadeDuration = 0f;
                colors.colorMultiplier = 1f;
                button.colors = colors;
                // Icons are looked up in order: Resources by navigation name, then the catalog
                // (HelpIcon for the sixth button, Navigation(i) otherwise), then a one-letter
                // label such as "D" for Daily or "?" for Help.
                Sprite icon = Resources.Load<Sprite>("LobbyNavigation/" + navigationNames[i]);
                if (!icon) icon = i == 5 ? art.HelpIcon : art.Navigation(i);
                if (icon) Picture("NavigationArtwork", rect, icon, 9f, 4f, 44f, 44f);
                else UIBuilder.Label("NavigationFallback", rect, i == 5 ? "?" : navigationNames[i].Substring(0, 1), 24, UIBuilder.LightGold, 9f, 4f, 44f, 44f, TextAnchor.MiddleCenter);
                // The existing Label child is placed under the icon and moved last so it draws on
                // top.
                Text label = rect.Find("Label").GetComponent<Text>();
                UIBuilder.Place(label.rectTransform, 2f, 54f, 58f, 20f);
                label.color = UIBuilder.Hex("EAD7AB");
                label.fontSize = 10;
                label.alignment = TextAnchor.MiddleCenter;
                label.horizontalOverflow = HorizontalWrapMode.Overflow;
                label.transform.SetAsLastSibling();
            }

            // Either counter may be null here when its art or the font is missing.
            screen.ConfigureArtValues(Coins, Tickets);
        }

        /// <summary>
        /// Returns null when the sprite is missing, which callers treat as their fallback signal;
        /// otherwise it returns a white, aspect-preserving image at the given rect that ignores
        /// raycasts.
        /// </summary>
        public static Image Picture(string name, Transform parent, Sprite sprite, float x, float y, float width, float height)
        {
            if (!sprite) return null;
            Image image = UIBuilder.Rect(name, parent, x, y, width, height).gameObject.AddComponent<Image>();
            image.sprite = sprite;
            image.preserveAspect = true;
            image.raycastTarget = false;
            image.color = Color.white;
            return image;
        }

        /// <summary>
        /// Makes a rect's own visuals invisible without removing components. The graphic keeps its
        /// raycast setting so it can still serve as a button target, while any gradient and shadow
        /// effects are switched off.
        /// </summary>
        private static void HideGraphic(RectTransform rect)
        {
            Graphic graphic = rect.GetComponent<Graphic>();
            if (graphic) graphic.color = Color.clear;
            UIGradient gradient = rect.GetComponent<UIGradient>();
            if (gradient) gradient.enabled = false;
            Shadow shadow = rect.GetComponent<Shadow>();
            if (shadow) shadow.enabled = false;
        }

        /// <summary>
        /// Builds a bold, left-aligned counter that auto-sizes between 8 and 18 points and
        /// truncates instead of wrapping. It returns null, creating no object, when the font asset
        /// cannot be loaded.
        /// </summary>
        private static TextMeshProUGUI Value(string name, Transform parent, float x, float y, float w, float h)
        {
            TMP_FontAsset font = Resources.Load<TMP_FontAsset>("Fonts & Materials/LiberationSans SDF");
            if (!font) return null;
            RectTransform rect = UIBuilder.Rect(name, parent, x, y, w, h);
            TextMeshProUGUI text = rect.gameObject.AddComponent<TextMeshProUGUI>();
            text.font = font;
            text.fontSize = 18f;
            text.fontStyle = FontStyles.Bold;
            text.color = UIBuilder.LightGold;
            text.alignment = TextAlignmentOptions.MidlineLeft;
            text.enableAutoSizing = true;
            text.fontSizeMin = 8f;
            text.fontSizeMax = 18f;
            text.raycastTarget = false;
            text.textWrappingMode = TextWrappingModes.NoWrap;
            text.overflowMode = TextOverflowModes.Truncate;
            return text;
        }
    }
}
