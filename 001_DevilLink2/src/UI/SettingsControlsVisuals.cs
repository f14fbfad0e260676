/*
 * Restyles a settings screen once per screen object. Install loads two sprites from Resources and
 * builds a nine-sliced copy of the card sprite. It then passes each audio row and menu button
 * through Paint, Border and Feedback, and lays each one out with Resize. Painting hides a
 * control's own graphic, gradient and shadows, and inserts a stretched Image child behind its
 * other children. Resize and RefreshAudio later look up the children created here and the
 * percentages array, so Install must run first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>
    /// Restyles the settings screen: sliced card artwork behind the audio rows and menu buttons, capsule tracks, knobs and sliders, and headed section labels.
    /// </summary>
    public sealed class SettingsControlsVisuals : MonoBehaviour
    {
        SettingsScreen screen;
        /// <summary>
        /// Readout text for music at index 0 and effects at index 1. Audio fills it and
        /// RefreshAudio writes to it.
        /// </summary>
        readonly Text[] percentages = new Text[2];
        /// <summary>
        /// Made with Sprite.Create in Install, so this component owns it and destroys it in
        /// OnDestroy.
        /// </summary>
        Sprite cardSprite;
        Sprite capsule;

        public static void Install(SettingsScreen screen)
        {
            // Calling Install again on the same screen adds no second set of artwork.
            if (screen.GetComponent<SettingsControlsVisuals>()) return;
            var card = Resources.Load<Sprite>("WheelNative/Inventory");
            var capsuleTexture = Resources.Load<Sprite>("ProfileProgressCapsule");
            // If either sprite fails to load, no component is added and the screen keeps its
            // existing look.
            if (!card || !capsuleTexture) return;
            var visuals = screen.gameObject.AddComponent<SettingsControlsVisuals>();
            visuals.screen = screen;
            visuals.capsule = capsuleTexture;
            // The new sprite has a 40-pixel slice border on each side, a centred pivot and 100
            // pixels per unit, so Sliced images can stretch it without distorting the corners.
            visuals.cardSprite = Sprite.Create(card.texture, card.rect, Vector2.one * 0.5f, 100f, 0, SpriteMeshType.FullRect, new Vector4(40f, 40f, 40f, 40f));

            visuals.Audio(screen.MusicButton, screen.MusicVolumeSlider, 0);
            visuals.Audio(screen.SfxButton, screen.SfxVolumeSlider, 1);
            // Only the reset button passes true, which gives it its own card tint, border and
            // label colour.
            foreach (var button in new[] { screen.ShopButton, screen.ResetButton, screen.HelpButton, screen.TermsButton, screen.PrivacyButton }) visuals.Menu(button, button == screen.ResetButton);
            // The section headings and version text are found as siblings of the music button, so
            // they must share its parent.
            var list = screen.MusicButton.transform.parent;
            foreach (var name in new[] { "Audio", "Data", "Info" })
            {
                var label = list.Find(name).GetComponent<Text>();
                label.alignment = TextAnchor.MiddleCenter; label.color = UIBuilder.Hex("C4AD86"); label.fontSize = 12;
                visuals.Rule(label.rectTransform, "LeftRule", true); visuals.Rule(label.rectTransform, "RightRule", false);
            }
            var version = list.Find("Version").GetComponent<Text>();
            version.color = UIBuilder.Hex("AD9DBB"); version.fontSize = 11; version.alignment = TextAnchor.MiddleCenter;
            // Runs once here so the switches and percentages show the current state straight away.
            visuals.RefreshAudio();
        }

        /// <summary>
        /// The original components are disabled rather than removed.
        /// </summary>
        static void DisablePaint(RectTransform rect)
        {
            var graphic = rect.GetComponent<Graphic>(); if (graphic) graphic.enabled = false;
            var gradient = rect.GetComponent<UIGradient>(); if (gradient) gradient.enabled = false;
            foreach (var shadow in rect.GetComponents<Shadow>()) shadow.enabled = false;
        }

        Image Paint(RectTransform rect, string name, Sprite sprite, Color tint, bool hit = false)
        {
            DisablePaint(rect);
            var child = UIBuilder.Rect(name, rect, 0f, 0f, rect.rect.width, rect.rect.height);
            // Stretching to full anchors with zero offsets replaces the initial size, so the
            // artwork follows the parent's size from then on.
            child.anchorMin = Vector2.zero; child.anchorMax = Vector2.one; child.offsetMin = child.offsetMax = Vector2.zero;
            var image = child.gameObject.AddComponent<Image>(); image.sprite = sprite; image.type = Image.Type.Sliced;
            // Capsule sprites use a multiplier of 8 and the card uses 4. Raising it draws the
            // slice borders smaller. Hit defaults to false so decorative layers do not catch
            // input.
            image.pixelsPerUnitMultiplier = sprite == capsule ? 8f : 4f; image.color = tint; image.raycastTarget = hit;
            // As first sibling, the artwork draws beneath the label and the other existing
            // children.
            child.SetAsFirstSibling(); return image;
        }

        static void Border(Image image, string color)
        {
            var outline = image.gameObject.AddComponent<Outline>(); outline.effectColor = UIBuilder.Hex(color); outline.effectDistance = new Vector2(.55f, -.55f);
        }

        static void Feedback(Button button, Image image)
        {
            button.targetGraphic = image; button.transition = Selectable.Transition.ColorTint;
            // Normal, highlighted and selected share white, so only pressing or disabling changes
            // the tint. A fade duration of 0 makes the change instant.
            var colors = button.colors; Color normal = Color.white; colors.normalColor = colors.highlightedColor = colors.selectedColor = normal;
            colors.pressedColor = new Color(.80f, .73f, .86f, 1); colors.disabledColor = new Color(.48f, .44f, .53f, 1);
            colors.colorMultiplier = 1; colors.fadeDuration = 0; button.colors = colors;
        }

        /// <summary>Styles an audio row: card artwork, on/off switch, volume slider and percentage readout.</summary>
        void Audio(Button button, Slider slider, int index)
        {
            var root = button.transform as RectTransform; root.sizeDelta = new Vector2(350f, 80f);
            var art = Paint(root, "SettingsCardArtwork", cardSprite, Color.white, true); Border(art, "65503B"); Feedback(button, art);
            var label = button.transform.Find("Label").GetComponent<Text>(); label.fontSize = 13; label.color = UIBuilder.Hex("E8D9B4"); label.alignment = TextAnchor.MiddleLeft; label.resizeTextForBestFit = true; label.resizeTextMinSize = 11; label.resizeTextMaxSize = 13;
            var track = button.transform.Find("SwitchTrack") as RectTransform;
            // Sets the switch track's multiplier to 8 × 80 / 220, about 2.91. That is lower than
            // the capsule's usual 8, so the track draws larger slice borders.
            Paint(track, "NativeTrack", capsule, UIBuilder.Hex("271632")).pixelsPerUnitMultiplier = 8f * 80f / 220f;
            var knob = track.Find("Knob") as RectTransform;
            // Simple type stretches the whole capsule over the knob instead of slicing it.
            var knobArt = Paint(knob, "NativeKnob", capsule, UIBuilder.Hex("D8B877")); knobArt.type = Image.Type.Simple; Border(knobArt, "806345");

            Paint(slider.transform.Find("Track") as RectTransform, "NativeTrack", capsule, UIBuilder.Hex("1D102D"));
            Paint(slider.fillRect, "NativeFill", capsule, UIBuilder.Hex("B99855"));
            // The handle becomes the slider's target graphic, and it is made a raycast target so
            // it can receive presses.
            var handle = Paint(slider.handleRect, "NativeHandle", capsule, UIBuilder.Hex("E3C58B")); handle.type = Image.Type.Simple; handle.raycastTarget = true; Border(handle, "8C7047");
            slider.targetGraphic = handle; slider.transition = Selectable.Transition.ColorTint;
            var tint = slider.colors; Color normal = Color.white; tint.normalColor = tint.highlightedColor = tint.selectedColor = normal;
            tint.pressedColor = new Color(.87f, .81f, .92f, 1); tint.fadeDuration = 0; slider.colors = tint;
            // Starts empty; RefreshAudio writes the percentage.
            percentages[index] = UIBuilder.Label("VolumePercent", root, "", 12, UIBuilder.Hex("DCC497"), 292f, 43f, 44f, 30f, TextAnchor.MiddleRight);
            Resize(button, 350f);
        }

        void Menu(Button button, bool destructive)
        {
            var root = button.transform as RectTransform; root.sizeDelta = new Vector2(350f, 44f);
            var art = Paint(root, "SettingsMenuArtwork", cardSprite, destructive ? UIBuilder.Hex("E6A6C1") : Color.white, true); Border(art, destructive ? "845362" : "65503B"); Feedback(button, art);
            var label = button.transform.Find("Label").GetComponent<Text>(); label.fontSize = 13; label.color = UIBuilder.Hex(destructive ? "E5B7B4" : "E1CFAB");
            UIBuilder.Label("MenuArrow", root, ">", 14, UIBuilder.Hex("B99A61"), 320f, 0, 18, 44, TextAnchor.MiddleCenter);
            Resize(button, 350f);
        }

        /// <summary>
        /// Adds a thin coloured bar, 28 by 1, as a child of a heading.
        /// </summary>
        void Rule(RectTransform parent, string name, bool left)
        {
            var rule = UIBuilder.Rect(name, parent, 0f, 0f, 28f, 1f);
            // Centred on the heading and offset 78 units left or right of its centre.
            rule.anchorMin = rule.anchorMax = new Vector2(.5f, .5f); rule.pivot = Vector2.one * .5f; rule.anchoredPosition = new Vector2(left ? -78f : 78f, 0f);
            var image = rule.gameObject.AddComponent<Image>(); image.color = UIBuilder.Hex("6D553D"); image.raycastTarget = false;
        }

        /// <summary>
        /// Rows are treated as audio rows only when they are the screen's music or effects button.
        /// Any other button needs the MenuArrow child that Menu creates. At width 350, an audio
        /// label is 244 wide, the switch starts at 272, the slider is 262 wide and the percentage
        /// sits at 294.
        /// </summary>
        public void Resize(Button button, float width)
        {
            var label = button.transform.Find("Label").GetComponent<Text>();
            var slider = button.GetComponentInChildren<Slider>(true);
            if (button == screen.MusicButton || button == screen.SfxButton)
            {
                UIBuilder.Place(label.rectTransform, 16f, 8f, width - 106f, 28f);
                var track = button.transform.Find("SwitchTrack") as RectTransform;
                UIBuilder.Place(track, width - 78f, 12f, 62f, 22f);
                var sliderRect = slider.transform as RectTransform;
                float sliderWidth = width - 88f;
                UIBuilder.Place(sliderRect, 16f, 43f, sliderWidth, 30f);
                UIBuilder.Place(sliderRect.Find("Track") as RectTransform, 0f, 11f, sliderWidth, 8f);
                // A negative height delta makes the handle 8 units shorter than the span between
                // its anchors.
                slider.handleRect.sizeDelta = new Vector2(22f, -8f);
                var percent = button.transform.Find("VolumePercent") as RectTransform;
                // The readout is only placed when Audio has already created it.
                if (percent) UIBuilder.Place(percent, width - 56f, 43f, 44f, 30f);
            }
            else
            {
                UIBuilder.Place(label.rectTransform, 16f, 0f, width - 48f, 44f);
                UIBuilder.Place(button.transform.Find("MenuArrow") as RectTransform, width - 30f, 0f, 18f, 44f);
            }
        }

        public void RefreshAudio()
        {
            // Returns early if no screen was assigned or it has been destroyed.
            if (!screen) return;
            var buttons = new[] { screen.MusicButton, screen.SfxButton };
            for (int i = 0; i < 2; i++)
            {
                bool enabled = i == 0 ? screen.MusicEnabled : screen.SfxEnabled;
                float volume = i == 0 ? screen.MusicVolume : screen.SfxVolume;
                // Resets the card tint each refresh.
                buttons[i].targetGraphic.color = Color.white;
                var track = buttons[i].transform.Find("SwitchTrack");
                // The track and the knob each use one colour when the switch is on and another
                // when it is off.
                track.Find("NativeTrack").GetComponent<Image>().color = UIBuilder.Hex(enabled ? "271632" : "1B1326");
                track.Find("Knob/NativeKnob").GetComponent<Image>().color = UIBuilder.Hex(enabled ? "D8B877" : "8F829D");
                // A volume of 0.456 becomes 45.6, which rounds to 46 and shows as "46%".
                percentages[i].text = Mathf.RoundToInt(volume * 100f) + "%";
            }
        }

        /// <summary>
        /// Only the sprite made in Install is destroyed. Sprites loaded from Resources are left
        /// alone.
        /// </summary>
        void OnDestroy() { if (cardSprite) Destroy(cardSprite); }
    }
}
