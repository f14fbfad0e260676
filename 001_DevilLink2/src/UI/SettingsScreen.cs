/*
 * Builds and runs a settings overlay. The static Build call creates the whole UI tree in code,
 * connects button and slider callbacks to the instance methods, and returns the screen already
 * closed. Audio state is copied from an AudioManager when one is bound; otherwise the screen keeps
 * it in its own properties. Every audio change goes through RefreshAudio, which pushes the values
 * into the sliders, labels, switch knobs and tints. A reset flow opens a confirmation overlay and,
 * on confirm, calls ResetSaveData on the player given to Bind. Two legal panels load a title and
 * body into a scroll view sized to the text.
 */
using System;
using DevilLink2.Persistence;
using DevilLink2.Presentation;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public sealed class SettingsScreen : UIScreen
    {
        /// <summary>
        /// Stays null until Bind is called, and ConfirmReset refuses to run while it is null.
        /// </summary>
        SavedPlayer player;
        /// <summary>
        /// Set only while ConfirmReset's try block runs and cleared in its finally, so RequestReset
        /// and a second confirm are ignored during a reset.
        /// </summary>
        bool resetting;
        ScrollRect legalScroll;
        /// <summary>
        /// Checked through Unity's object truthiness, so a destroyed manager counts as unbound and
        /// the local properties are used instead.
        /// </summary>
        AudioManager audioManager;

        public Button MusicButton { get; private set; }
        public Button SfxButton { get; private set; }
        public Button CloseButton { get; private set; }
        public Button ShopButton { get; private set; }
        public Button HelpButton { get; private set; }
        public Button ResetButton { get; private set; }
        public Button ConfirmResetButton { get; private set; }
        public Button CancelResetButton { get; private set; }
        public Button TermsButton { get; private set; }
        public Button PrivacyButton { get; private set; }
        public Button LegalBackButton { get; private set; }
        public Text Feedback { get; private set; }
        public Text LegalTitle { get; private set; }
        public Text LegalBody { get; private set; }
        public GameObject Confirmation { get; private set; }
        public GameObject LegalPanel { get; private set; }
        public Slider MusicVolumeSlider { get; private set; }
        public Slider SfxVolumeSlider { get; private set; }
        /// <summary>
        /// These four defaults apply only while no manager is bound; once one is bound,
        /// RefreshAudio overwrites them with the manager's values.
        /// </summary>
        public bool MusicEnabled { get; private set; } = true;
        public bool SfxEnabled { get; private set; } = true;
        public float MusicVolume { get; private set; } = 0.3f;
        public float SfxVolume { get; private set; } = 0.5f;

        /// <summary>
        /// Unsubscribes from the previous manager before subscribing to the new one, so rebinding
        /// never leaves two handlers attached. Passing null detaches completely. The refresh at the
        /// end shows the new source's values at once.
        /// </summary>
        public void BindAudio(AudioManager value)
        {
            if (audioManager) audioManager.SettingsChanged -= RefreshAudio;
            audioManager = value;
            if (audioManager) audioManager.SettingsChanged += RefreshAudio;
            RefreshAudio();
        }
        /// <summary>
        /// Slider callback. With a manager, clamping is left to it and the stored value is read
        /// back in RefreshAudio. Without one, the value is clamped locally, so 1.4 becomes 1 and
        /// -0.2 becomes 0.
        /// </summary>
        public void SetMusicVolume(float value)
        {
            if (audioManager) audioManager.SetMusicVolume(value);
            else MusicVolume = Mathf.Clamp01(value);
            RefreshAudio();
        }
        public void SetSfxVolume(float value)
        {
            if (audioManager) audioManager.SetSfxVolume(value);
            else SfxVolume = Mathf.Clamp01(value);
            RefreshAudio();
        }
        /// <summary>
        /// Detaches from the manager's event so the manager stops calling RefreshAudio on a
        /// destroyed screen, and removes the slider listeners that Build added.
        /// </summary>
        void OnDestroy()
        {
            BindAudio(null);
            if (MusicVolumeSlider) MusicVolumeSlider.onValueChanged.RemoveListener(SetMusicVolume);
            if (SfxVolumeSlider) SfxVolumeSlider.onValueChanged.RemoveListener(SetSfxVolume);
        }

        public event Action CloseRequested;
        public event Action ShopRequested;
        public event Action ResetCompleted;
        public event Action HelpRequested;

        public void Bind(SavedPlayer value) { player = value; }

        /// <summary>
        /// Hides any leftover confirmation and legal panel and clears old feedback, so each opening
        /// starts on the main card. The refresh picks up audio changes made elsewhere while the
        /// screen was hidden.
        /// </summary>
        public void Open()
        {
            CancelReset();
            UITransition.Show(LegalPanel, false);
            Feedback.text = "";
            RefreshAudio();
            SetVisible(true);
        }

        public void Close()
        {
            CancelReset();
            UITransition.Show(LegalPanel, false);
            SetVisible(false);
        }

        /// <summary>
        /// Ignored while hidden. With a manager, the toggle reads and writes the manager's flag
        /// rather than the local copy, and the explicit refresh updates the visuals even if the
        /// manager raises no event.
        /// </summary>
        public void ToggleMusic()
        {
            if (!IsVisible) return;
            if (audioManager)
                audioManager.SetMusicEnabled(!audioManager.MusicEnabled);
            else
                MusicEnabled = !MusicEnabled;
            RefreshAudio();
        }

        public void ToggleSfx()
        {
            if (!IsVisible) return;
            if (audioManager)
                audioManager.SetSfxEnabled(!audioManager.SfxEnabled);
            else
                SfxEnabled = !SfxEnabled;
            RefreshAudio();
        }

        /// <summary>
        /// Single sync point for all audio visuals. SetValueWithoutNotify keeps slider
        /// onValueChanged from firing, which would otherwise call SetMusicVolume or SetSfxVolume
        /// and re-enter this method.
        /// </summary>
        void RefreshAudio()
        {
            if (audioManager)
            {
                MusicEnabled = audioManager.MusicEnabled;
                SfxEnabled = audioManager.SfxEnabled;
                MusicVolume = audioManager.MusicVolume;
                SfxVolume = audioManager.SfxVolume;
            }
            if (MusicVolumeSlider) MusicVolumeSlider.SetValueWithoutNotify(MusicVolume);
            if (SfxVolumeSlider) SfxVolumeSlider.SetValueWithoutNotify(SfxVolume);
            // The buttons exist only after Build assigns them, so a refresh before then updates
            // just the sliders.
            if (!MusicButton || !SfxButton) return;
            MusicButton.GetComponentInChildren<Text>(true).text = "MUSIC     " + (MusicEnabled ? "ON" : "OFF");
            SfxButton.GetComponentInChildren<Text>(true).text = "SOUND EFFECTS     " + (SfxEnabled ? "ON" : "OFF");
            MoveSwitch(MusicButton, MusicEnabled); MoveSwitch(SfxButton, SfxEnabled);
            // A disabled channel's button is tinted mid-grey (0.5 on each channel).
            MusicButton.targetGraphic.color = MusicEnabled ? Color.white : new Color(.5f, .5f, .5f);
            SfxButton.targetGraphic.color = SfxEnabled ? Color.white : new Color(.5f, .5f, .5f);
            // Lets an optional companion component on the same object redraw its own audio
            // visuals, and does nothing when that component is absent.
            GetComponent<SettingsControlsVisuals>()?.RefreshAudio();
        }

        /// <summary>
        /// Places the knob that AddSwitch creates. x is 40 when on and 4 when off; with a 16-wide
        /// knob in a 62-wide track, that leaves 6 px on the right when on and 4 on the left when
        /// off. If the knob path is not found, nothing moves.
        /// </summary>
        static void MoveSwitch(Button button, bool enabled)
        {
            var knob = button.transform.Find("SwitchTrack/Knob") as RectTransform;
            if (knob) knob.anchoredPosition = new Vector2(enabled ? 40 : 4, -3);
        }

        /// <summary>
        /// The track sits at x 280 and is 62 wide inside a 350-wide button, so it ends at 342. The
        /// label is narrowed to x 12 to 270 so its text stops before the track. The button must
        /// already have a Text child.
        /// </summary>
        static void AddSwitch(Button button)
        {
            var track = UIBuilder.Fill("SwitchTrack", button.transform, UIBuilder.Hex("222D46"),
                UIBuilder.Panel, 280, 12, 62, 22, 11);
            UIBuilder.Fill("Knob", track.transform, UIBuilder.Gold,
                UIBuilder.Gold, 40, 3, 16, 16, 8);
            var label = button.GetComponentInChildren<Text>();
            label.alignment = TextAnchor.MiddleLeft;
            UIBuilder.Place(label.rectTransform, 12, 0, 258, 30);
        }

        /// <summary>
        /// Only opens the confirmation overlay; no data changes until ConfirmReset.
        /// </summary>
        public void RequestReset()
        {
            if (!IsVisible || resetting) return;
            UITransition.Show(Confirmation, true);
        }
        public void CancelReset()
        {
            if (Confirmation) UITransition.Show(Confirmation, false);
        }
        /// <summary>
        /// Runs only when visible, bound to a player, with the confirmation showing and no reset in
        /// progress. The confirm button is disabled for the duration. On failure the exception
        /// message is shown and the confirmation stays open for a retry. The finally block
        /// re-enables the button on both paths.
        /// </summary>
        public bool ConfirmReset()
        {
            if (!IsVisible || player == null || !UITransition.IsVisible(Confirmation) || resetting) return false;
            resetting = true;
            ConfirmResetButton.interactable = false;
            try
            {
                player.ResetSaveData();
                UITransition.Show(Confirmation, false);
                ResetCompleted?.Invoke();
                Feedback.text = "Local save reset to default player data.";
                return true;
            }
            catch (Exception error)
            {
                Feedback.text = "Reset failed: " + error.Message;
                return false;
            }
            finally
            {
                resetting = false;
                ConfirmResetButton.interactable = true;
            }
        }

        /// <summary>
        /// Sections are separated by CRLF pairs with extra blank lines. ShowLegal puts this text
        /// into LegalBody unchanged.
        /// </summary>
        public const string TermsContent =
"1 · Free to play\r\nDevil Link 2 Single Player is a free entertainment product. There is no purchase, subscription, advertising or real-money prize. Game Coins have no cash value and cannot be exchanged, transferred or withdrawn.\r\n\r\n\r\n2 · Virtual items\r\nCoins, tickets, items, levels and records are virtual and exist only inside this local build. They may be reset at any time by clearing local data.\r\n\r\n\r\n3 · Local storage\r\nProgress is stored in this browser only. Removing site data or switching devices resets your progress; no recovery is possible in the single-player edition.\r\n\r\n\r\n4 · Fair use\r\nDo not modify, decompile or redistribute the build. This screen is a demonstration summary, not the final legal text.";
        public const string PrivacyContent =
"1 · Data we collect\r\nNone. The single-player edition makes no network requests, creates no account and collects no personal data.\r\n\r\n\r\n2 · Local data\r\nNickname, avatar, coins, items, level progress and history are stored in your browser's local storage on this device only. They never leave the device.\r\n\r\n\r\n3 · Third parties\r\nNo analytics, advertising or social SDK is included. No data is shared with third parties.\r\n\r\n\r\n4 · Your control\r\nUse Settings → Reset Local Save to erase all local data, or clear site data in your browser.";
        /// <summary>
        /// The body height is max(412, preferredHeight + 16). For example, a preferred height of
        /// 600 gives 616 and scrolls, while a short text stays at 412, matching the viewport, so
        /// nothing scrolls. preferredHeight is read after the text is assigned, so it measures the
        /// new content. The scroll content gets the same size so its range matches the text, and
        /// position 1 returns it to the top.
        /// </summary>
        public void ShowLegal(bool privacy)
        {
            if (!IsVisible) return;
            LegalTitle.text = privacy ? "PRIVACY POLICY" : "TERMS OF SERVICE";
            LegalBody.text = privacy ? PrivacyContent : TermsContent;
            LegalBody.rectTransform.sizeDelta = new Vector2(328, Mathf.Max(412, LegalBody.preferredHeight + 16));
            legalScroll.content.sizeDelta = LegalBody.rectTransform.sizeDelta;
            UITransition.Show(LegalPanel, true);
            legalScroll.verticalNormalizedPosition = 1;
        }
        /// <summary>
        /// Hides only the legal overlay; the settings card underneath stays visible.
        /// </summary>
        public void BackFromLegal() { UITransition.Show(LegalPanel, false); }

        /// <summary>
        /// Sibling order sets drawing order. The card comes first, then the confirmation and legal
        /// overlays cover it, and Feedback is moved last so messages show above both overlays. The
        /// final RefreshAudio fills the blank button labels and Close leaves the screen hidden.
        /// </summary>
        public static SettingsScreen Build(Transform parent)
        {
            var root = Overlay(parent, "SettingsScreen");
            var screen = root.gameObject.AddComponent<SettingsScreen>();
            var shell = UIBuilder.Fill("Border", root, UIBuilder.Gold,
                UIBuilder.Hex("A56600"), 20, 116, 390, 700, 18);
            var card = UIBuilder.Fill("Face", shell.transform, UIBuilder.Panel,
                UIBuilder.Hex("150F25"), 2, 2, 386, 696, 16);
            UIBuilder.Label("Title", card.transform, "SETTINGS", 23,
                UIBuilder.Gold, 16, 12, 290, 44, TextAnchor.MiddleLeft);
            screen.CloseButton = Action(card.transform, "Close", "X", 326, 12, 46);
            // The visibility check here and in the other request listeners stops events from
            // firing while the screen is hidden.
            screen.CloseButton.onClick.AddListener(() => { if (screen.IsVisible) screen.CloseRequested?.Invoke(); });

            UIBuilder.Label("Audio", card.transform, "AUDIO", 12, UIBuilder.Muted, 16, 70, 354, 24, TextAnchor.MiddleCenter);
            // Created with an empty title because RefreshAudio writes the ON/OFF label.
            screen.MusicButton = Action(card.transform, "Music", "", 18, 104, 350);
            screen.MusicButton.onClick.AddListener(screen.ToggleMusic);
            screen.SfxButton = Action(card.transform, "Sfx", "", 18, 178, 350);
            screen.SfxButton.onClick.AddListener(screen.ToggleSfx);
            AddSwitch(screen.MusicButton); AddSwitch(screen.SfxButton);
            ((RectTransform)screen.MusicButton.transform).sizeDelta = new Vector2(350, 66);
            ((RectTransform)screen.SfxButton.transform).sizeDelta = new Vector2(350, 66);
            // The sliders are children of the toggle buttons, placed inside the 66-high area set
            // just above.
            screen.MusicVolumeSlider = VolumeSlider(screen.MusicButton, "MusicVolume");
            screen.SfxVolumeSlider = VolumeSlider(screen.SfxButton, "SfxVolume");
            screen.MusicVolumeSlider.onValueChanged.AddListener(screen.SetMusicVolume);
            screen.SfxVolumeSlider.onValueChanged.AddListener(screen.SetSfxVolume);
            UIBuilder.Label("Data", card.transform, "DATA", 12, UIBuilder.Muted, 16, 252, 354, 24, TextAnchor.MiddleCenter);
            screen.ShopButton = Action(card.transform, "Shop", "SHOP & COIN RECORDS", 18, 286, 350);
            screen.ShopButton.onClick.AddListener(() => { if (screen.IsVisible) screen.ShopRequested?.Invoke(); });
            screen.ResetButton = Action(card.transform, "Reset", "RESET LOCAL SAVE", 18, 342, 350);
            screen.ResetButton.onClick.AddListener(screen.RequestReset);

            UIBuilder.Label("Info", card.transform, "HELP & INFO", 12, UIBuilder.Muted, 16, 398, 354, 24, TextAnchor.MiddleCenter);
            screen.HelpButton = Action(card.transform, "Help", "HELP CENTER", 18, 430, 350);
            screen.HelpButton.onClick.AddListener(() => { if (screen.IsVisible) screen.HelpRequested?.Invoke(); });
            screen.TermsButton = Action(card.transform, "Terms", "TERMS OF SERVICE", 18, 484, 350);
            screen.TermsButton.onClick.AddListener(() => screen.ShowLegal(false));
            screen.PrivacyButton = Action(card.transform, "Privacy", "PRIVACY POLICY", 18, 538, 350);
            screen.PrivacyButton.onClick.AddListener(() => screen.ShowLegal(true));
            UIBuilder.Label("Version", card.transform, "v1.5.0 - Single Player (prototype)", 11,
                UIBuilder.Muted, 16, 594, 354, 24, TextAnchor.MiddleCenter);
            screen.Feedback = UIBuilder.Label("Feedback", root, "", 12,
                UIBuilder.LightGold, 38, 824, 354, 80, TextAnchor.MiddleCenter);

            // A full-screen dimmed layer whose Image catches clicks meant for the settings card
            // while the confirmation is open.
            screen.Confirmation = Overlay(root, "ResetConfirmation").gameObject;
            var cardReset = UIBuilder.Fill("Card", screen.Confirmation.transform, UIBuilder.Panel,
                UIBuilder.Hex("302747"), 35, 290, 360, 340, 16);
            UIBuilder.Label("Warning", cardReset.transform,
                "RESET ALL LOCAL DATA?\n\nCoins, tickets, items, progress, rewards, profile and records will return to defaults. This cannot be undone.",
                16, UIBuilder.LightGold, 18, 18, 324, 200, TextAnchor.MiddleCenter);
            screen.ConfirmResetButton = Action(cardReset.transform, "ConfirmReset", "RESET", 18, 248, 154);
            screen.ConfirmResetButton.onClick.AddListener(() => screen.ConfirmReset());
            screen.CancelResetButton = Action(cardReset.transform, "CancelReset", "CANCEL", 188, 248, 154);
            screen.CancelResetButton.onClick.AddListener(screen.CancelReset);

            screen.LegalPanel = Overlay(root, "LegalPanel").gameObject;
            var legal = UIBuilder.Fill("Card", screen.LegalPanel.transform, UIBuilder.Panel,
                UIBuilder.Hex("150F25"), 30, 150, 370, 632, 16);
            screen.LegalTitle = UIBuilder.Label("Title", legal.transform, "", 20,
                UIBuilder.Gold, 16, 12, 338, 44, TextAnchor.MiddleCenter);
            UIBuilder.Label("DemoNotice", legal.transform,
                "ORIGINAL PROTOTYPE DEMONSTRATION SUMMARY\nBrowser wording retained; not final legal text.",
                11, UIBuilder.Muted, 16, 62, 338, 40, TextAnchor.MiddleCenter);
            // The viewport height of 412 equals the minimum body height used in ShowLegal.
            var viewport = UIBuilder.Rect("Viewport", legal.transform, 16, 118, 338, 412);
            viewport.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, .10f);
            // RectMask2D clips the scrolled text to the viewport rectangle.
            viewport.gameObject.AddComponent<RectMask2D>();
            var body = UIBuilder.Rect("Content", viewport, 5, 0, 328, 412);
            screen.LegalBody = UIBuilder.Label("Text", body, "",
                15, UIBuilder.TextColor, 0, 0, 328, 412, TextAnchor.UpperLeft);
            screen.LegalBody.fontStyle = FontStyle.Normal;
            // Vertical-only and clamped, so the content cannot be dragged past its ends.
            screen.legalScroll = viewport.gameObject.AddComponent<ScrollRect>();
            screen.legalScroll.viewport = viewport; screen.legalScroll.content = body;
            screen.legalScroll.horizontal = false; screen.legalScroll.movementType = ScrollRect.MovementType.Clamped;
            screen.LegalBackButton = Action(legal.transform, "Back", "BACK TO SETTINGS", 18, 554, 334);
            screen.LegalBackButton.onClick.AddListener(screen.BackFromLegal);
            screen.Feedback.transform.SetAsLastSibling();
            // RefreshAudio runs before Close so the labels and knobs are correct even before the
            // first Open.
            screen.RefreshAudio();screen.Close();
            return screen;
        }

        /// <summary>
        /// Builds a 156×30 slider at x 110 inside a toggle button. The transparent Image makes the
        /// whole area a drag target. The fill is stretched to its parent so the slider can size it
        /// by changing anchors. The handle's anchors run from bottom-left to top-left with a height
        /// delta of -10, so it is 20 tall and the slider moves it horizontally. The starting value
        /// of 1 is set without notify and replaced by RefreshAudio.
        /// </summary>
        static Slider VolumeSlider(Button parent, string name)
        {
            var root = UIBuilder.Rect(name, parent.transform, 110, 30, 156, 30);
            var hit = root.gameObject.AddComponent<Image>();
            hit.color = Color.clear; hit.raycastTarget = true;
            var track = UIBuilder.Fill("Track", root, UIBuilder.Hex("7C648D"),
                UIBuilder.Hex("45304F"), 0, 10, 156, 10, 5);
            var fill = UIBuilder.Fill("Fill", track.transform, UIBuilder.Gold,
                UIBuilder.LightGold, 0, 0, 156, 10, 5);
            fill.rectTransform.anchorMin = Vector2.zero; fill.rectTransform.anchorMax = Vector2.one;
            fill.rectTransform.offsetMin = fill.rectTransform.offsetMax = Vector2.zero;
            var handle = UIBuilder.Fill("Handle", root, UIBuilder.LightGold,
                UIBuilder.Gold, 0, 5, 18, 20, 9);
            handle.rectTransform.pivot = new Vector2(.5f, .5f);
            handle.rectTransform.anchorMin = Vector2.zero;
            handle.rectTransform.anchorMax = Vector2.up;
            handle.rectTransform.anchoredPosition = Vector2.zero;
            handle.rectTransform.sizeDelta = new Vector2(18, -10);
            var slider = root.gameObject.AddComponent<AudioVolumeSlider>();
            slider.minValue = 0; slider.maxValue = 1;
            slider.fillRect = fill.rectTransform;
            slider.handleRect = handle.rectTransform;
            slider.targetGraphic = handle;
            slider.SetValueWithoutNotify(1);
            return slider;
        }
        /// <summary>
        /// Shared button factory: every settings button is 46 tall with the same colours, and only
        /// the name, title, position and width vary.
        /// </summary>
        static Button Action(Transform parent, string name, string title,
            float x, float y, float width = 350) =>
            UIBuilder.Button(name, parent, title, x, y, width, 46,
                UIBuilder.LightGold, UIBuilder.Hex("F2A80C"), 13);

        /// <summary>
        /// Covers the full ScreenLayout size with 85% black. The Image receives raycasts by
        /// default, so input behind the overlay is caught.
        /// </summary>
        static RectTransform Overlay(Transform parent, string name)
        {
            var root = UIBuilder.Rect(name, parent, 0, 0, ScreenLayout.Width, ScreenLayout.Height);
            root.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, .85f);
            return root;
        }
    }
}
