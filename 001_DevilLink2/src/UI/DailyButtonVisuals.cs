/*
 * Restyles the daily check-in screen's close and claim buttons once per screen. Install returns
 * early if the close button already has the face child that StyleClose adds. Otherwise it rebuilds
 * the close button as a rim-and-face pair with colour tinting, swaps the claim button to sprite
 * artwork when a normal sprite is available, and then labels both buttons. Labels use a TextMesh
 * Pro font loaded from Resources, and fall back to the buttons' existing legacy Text when that
 * font is absent.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    internal static class DailyButtonVisuals
    {
        internal static void Install(DailyCheckInScreen daily, GameplayArtCatalog art)
        {
            // StyleClose creates this face child, so finding it means Install already ran and a
            // second pass would stack duplicate graphics.
            if (daily.CloseButton.transform.Find("DailyCloseFace")) return;
            TMP_FontAsset font = Resources.Load<TMP_FontAsset>("Fonts & Materials/LiberationSans SDF");
            StyleClose(daily.CloseButton);
            if (art && art.Normal)
            {
                var rt = (RectTransform)daily.ClaimButton.transform;
                // The artwork takes the button's current size and goes first among its children so
                // the label draws over it.
                var artwork = UIBuilder.Rect("DailyClaimArtwork", rt, 0f, 0f, rt.rect.width, rt.rect.height).gameObject.AddComponent<DailyClaimImage>();
                artwork.sprite = art.Normal;
                artwork.raycastTarget = false;
                artwork.color = Color.white;
                artwork.transform.SetAsFirstSibling();
                var gradient = rt.GetComponent<UIGradient>();
                if (gradient) gradient.enabled = false;
                var shadow = rt.GetComponent<Shadow>();
                if (shadow) shadow.enabled = false;
                // Gradient, shadow and base image are hidden so only the artwork shows.
                rt.GetComponent<Image>().color = Color.clear;
                daily.ClaimButton.targetGraphic = artwork;
                daily.ClaimButton.transition = Selectable.Transition.SpriteSwap;
                // Missing pressed or disabled sprites fall back to the normal one, so every state
                // still shows artwork.
                daily.ClaimButton.spriteState = new SpriteState
                {
                    highlightedSprite = art.Normal,
                    selectedSprite = art.Normal,
                    pressedSprite = art.Pressed ? art.Pressed : art.Normal,
                    disabledSprite = art.Disabled ? art.Disabled : art.Normal
                };
            }
            Label(daily.CloseButton, "X", 18, font);
            Label(daily.ClaimButton, "CLAIM", 18, font);
        }

        static void StyleClose(Button button)
        {
            var rt = (RectTransform)button.transform;
            var original = rt.GetComponent<RoundedPanel>();
            original.color = Color.clear;
            var gradient = rt.GetComponent<UIGradient>(); if (gradient) gradient.enabled = false;
            var shadow = rt.GetComponent<Shadow>(); if (shadow) shadow.enabled = false;
            var rim = UIBuilder.Fill("DailyCloseRim", rt, UIBuilder.Hex("8E7449"), UIBuilder.Hex("5B442E"), 7f, 6f, 32f, 32f, 16f);
            rim.transform.SetAsFirstSibling();
            rim.raycastTarget = false;
            var face = UIBuilder.Fill("DailyCloseFace", rt, UIBuilder.Hex("392443"), UIBuilder.Hex("21142F"), 8f, 7f, 30f, 30f, 15f);
            // Placed right after the rim, so the face draws over the rim but under any other
            // children.
            face.transform.SetSiblingIndex(rim.transform.GetSiblingIndex() + 1);
            face.raycastTarget = false;
            // Tinting targets the face only, leaving the rim colour fixed.
            button.targetGraphic = face;
            button.transition = Selectable.Transition.ColorTint;
            var colors = button.colors;
            colors.normalColor = Color.white;
            colors.highlightedColor = new Color(1, .93f, .8f);
            colors.selectedColor = colors.normalColor;
            colors.pressedColor = new Color(.63f, .52f, .72f);
            colors.disabledColor = new Color(.42f, .4f, .46f, .7f);
            colors.fadeDuration = .08f;
            button.colors = colors;
        }

        static void Label(Button button, string value, int size, TMP_FontAsset font)
        {
            var legacy = button.GetComponentInChildren<Text>(true);
            // Without the TMP font, the existing legacy Text, if any, is relabelled and no TMP
            // label is made.
            if (!font)
            {
                if (legacy) { legacy.text = value; legacy.color = UIBuilder.LightGold; }
                return;
            }
            var rt = (RectTransform)button.transform;
            // The label is 10 units narrower and 4 shorter than the button, offset by (5, 2); a
            // 40x40 button gives a 30x36 label.
            var label = UIBuilder.Rect("DailyButtonLabel", rt, 5f, 2f, rt.rect.width - 10f, rt.rect.height - 4f).gameObject.AddComponent<TextMeshProUGUI>();
            label.font = font;
            label.text = value;
            label.fontSize = size;
            label.fontStyle = FontStyles.Bold;
            label.alignment = TextAlignmentOptions.Center;
            label.color = UIBuilder.LightGold;
            label.textWrappingMode = TextWrappingModes.NoWrap;
            label.raycastTarget = false;
            // The legacy text is hidden so it doesn't draw under the new label.
            if (legacy) legacy.enabled = false;
        }
    }
}
