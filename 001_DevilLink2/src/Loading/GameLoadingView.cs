/*
 * Builds and drives a full-screen loading overlay. Create assembles a portrait canvas with a
 * masked energy bar, captions and a retry button, and the caller then switches the view between
 * stage-based, measured, failed and complete states through the public methods. Update animates
 * the decorations and moves the displayed fill toward a target. After Close, the view waits until
 * the bar is full and the minimum intro time has passed, then destroys itself. Static fields are
 * shared by every view, so the first-render time and the highest fill reached carry over when one
 * view replaces another; they reset only when the first of a new set of views wakes.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace DevilLink2.Loading
{
    public sealed class GameLoadingView : MonoBehaviour
    {
        private Text heading, status, percent;
        private Button retryButton;
        private Action retry;
        /// <summary>
        /// Frame on which the bar was first seen full while closing; -1 means not yet, and it is
        /// cleared only when a failed view restarts through Indeterminate.
        /// </summary>
        private int fullFrame = -1;
        private Image energy, vortex, fillGlow, logoSpark, loadingArt;
        private const float EnergyWidth = 280.48f, EnergyHeight = 30.14f;
        /// <summary>
        /// These statics are shared by all views and are reset in Awake when the count of live
        /// views rises from zero.
        /// </summary>
        private static int activeViews = 0, attempt = 0;
        /// <summary>
        /// Realtime of the first canvas render, and that time plus the minimum intro length; both
        /// stay -1 until a view has rendered.
        /// </summary>
        private static double introDeadline = -1, firstRenderAt = -1;
        private static bool introCompleted = false, initializing = false;
        /// <summary>
        /// Highest fill any view has shown in unmeasured mode, so a new view starts from it instead
        /// of jumping back.
        /// </summary>
        private static float sharedVisualFill = 0f;
        /// <summary>
        /// presentationReady is set only at the end of Create, so renders before construction
        /// finishes are not timed.
        /// </summary>
        bool presentationReady = false, closeRequested = false;
        const double MinimumIntroSeconds = 0.9;
        string currentStage = "Initializing game";
        RectTransform segment;
        /// <summary>
        /// clock drives the decorative animations; target is the fill the bar is heading for and
        /// shown is what the image displays, both 0 to 1.
        /// </summary>
        float clock, target, shown;
        bool measurable, failed, completed, stageBased;

        private void Awake()
        {
            // The post-increment compares the old count, so only a view that finds no other view
            // alive resets the shared timing and fill.
            if (activeViews++ == 0)
            {
                introDeadline = firstRenderAt = -1; introCompleted = initializing = false;
                attempt = 0; sharedVisualFill = 0;
            }
            // Awake runs inside Create's AddComponent, so FirstRender ignores calls until
            // presentationReady is set.
            Canvas.willRenderCanvases += FirstRender;
        }
        void FirstRender()
        {
            if (!presentationReady || !isActiveAndEnabled) return;
            // Only the first view to render sets the clock, so a replacement view keeps the
            // original deadline instead of restarting the 0.9-second intro.
            if (firstRenderAt < 0) { firstRenderAt = Time.realtimeSinceStartupAsDouble; introDeadline = firstRenderAt + MinimumIntroSeconds; }
            Canvas.willRenderCanvases -= FirstRender;
        }
        private void OnDestroy() { Canvas.willRenderCanvases -= FirstRender; activeViews = Mathf.Max(0, activeViews - 1); }
        /// <summary>
        /// Reports the full 0.9 s before any render, then counts down to zero and stays there.
        /// </summary>
        public float IntroRemaining => firstRenderAt < 0 ? (float)MinimumIntroSeconds : Mathf.Max(0, (float)(introDeadline - Time.realtimeSinceStartupAsDouble));
        [Conditional("UNITY_EDITOR")] static void Trace(string point)
        {
            double now = Time.realtimeSinceStartupAsDouble;
            Debug.Log("[LoadingTiming] " + point + " attempt=" + attempt + " realtime=" + now.ToString("F3", CultureInfo.InvariantCulture) +
                " visible=" + (firstRenderAt < 0 ? "not-rendered" : (now - firstRenderAt).ToString("F3", CultureInfo.InvariantCulture)));
        }
        /// <summary>
        /// A repeated start while an attempt is running doesn't bump attempt; Succeeded or Failed
        /// ends the current one.
        /// </summary>
        public void InitializationStarted() { if (initializing) return; initializing = true; attempt++; }
        public void InitializationSucceeded() { if (initializing) initializing = false; }
        public void InitializationFailed() { if (initializing) initializing = false; }
        /// <summary>
        /// Removes the overlay at once, without waiting for a full bar or the intro.
        /// </summary>
        public void DismissForRecovery() { InitializationFailed(); HideNow(); }

        public static GameLoadingView Create(Transform parent)
        {
            // The canvas is a separate root moved into the parent's scene rather than parented
            // under it, so the parent's transform doesn't affect it.
            var go = new GameObject("DevilLink2Loading", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            SceneManager.MoveGameObjectToScene(go, parent.gameObject.scene);
            var canvas = go.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            canvas.sortingOrder = 30000;
            var scaler = go.GetComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // All layout numbers below are in this 430x932 portrait reference space; Expand keeps
            // the whole reference area visible.
            scaler.referenceResolution = new Vector2(430, 932);
            scaler.screenMatchMode = CanvasScaler.ScreenMatchMode.Expand;

            var v = go.AddComponent<GameLoadingView>();
            var safe = Rect("SafeArea", go.transform, 0, 0, 430, 932);
            safe.gameObject.AddComponent<LoadingSafeArea>();
            // The frame keeps the 430:932 aspect inside the safe area, and RectMask2D clips art
            // that would spill past it.
            var frame = Rect("PortraitFrame", safe, 0, 0, 430, 932);
            frame.anchorMin = frame.anchorMax = frame.pivot = new Vector2(0.5f, 0.5f);
            frame.anchoredPosition = Vector2.zero;
            frame.gameObject.AddComponent<RectMask2D>();
            var fit = frame.gameObject.AddComponent<AspectRatioFitter>();
            fit.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            fit.aspectRatio = 430f / 932f;

            var background = Picture("ReferenceCastleScene", frame, Resources.Load<Sprite>("LoadingArt/ReferenceScene_R3"), 0, 0, 430, 932);
            background.preserveAspect = false; background.raycastTarget = true;
            v.logoSpark = Picture("LogoGemSpark", frame, Resources.Load<Sprite>("LobbyLogoAnimation/Crystal_Star"), 208, 145, 14, 14);
            v.vortex = Picture("PortalEnergy", frame, Resources.Load<Sprite>("StartScreenArt/Portal_Vortex"), 128, 292, 174, 174);
            v.vortex.color = new Color(1, 1, 1, .3f);
            v.heading = TextAt(frame, "LOADING FAILED", 23, 45, 630, 340, 36);
            v.heading.gameObject.SetActive(false);
            v.loadingArt = Picture("LoadingArtLetters", frame, Resources.Load<Sprite>("LoadingArt/R4/LoadingLetters"), 115, 631, 200, 25.55f);

            // The golden ornament is later in hierarchy than the mask, so it draws above it.
            var bar = Rect("BarRoot", frame, 40, 680, 350, 73.13f);
            // The slot sits under the viewport at the same rect, so the unfilled part of the bar
            // shows the dark slot.
            Picture("DeepPurpleSlot", bar, Resources.Load<Sprite>("LoadingArt/R4/Slot"), 33.754303f, 22.101032f, EnergyWidth, EnergyHeight);
            var clip = Rect("EnergyViewport", bar, 33.754303f, 22.101032f, EnergyWidth, EnergyHeight);
            var clipImage = clip.gameObject.AddComponent<Image>();
            clipImage.sprite = Resources.Load<Sprite>("LoadingArt/R4/Slot"); clipImage.raycastTarget = false;
            // Masks to the slot sprite's shape without drawing it, so the energy fill and the glow
            // are cut to the slot outline.
            clip.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            v.energy = Picture("PurpleEnergy", clip, Resources.Load<Sprite>("LoadingArt/R4/Energy"), 0, 0, EnergyWidth, EnergyHeight);
            v.energy.preserveAspect = false; v.segment = v.energy.rectTransform;
            v.fillGlow = Picture("FillFrontGlow", clip, Resources.Load<Sprite>("LobbyModeAnimation/SoftGlow"), 0, -2, 18, 34.14f);
            v.fillGlow.color = new Color(1, .35f, 1, .45f); v.fillGlow.enabled = false;
            v.segment.sizeDelta = new Vector2(EnergyWidth, EnergyHeight); v.segment.anchoredPosition = Vector2.zero;
            v.energy.type = Image.Type.Filled; v.energy.fillMethod = Image.FillMethod.Horizontal; v.energy.fillOrigin = 0;
            // Starts from the shared fill so a view created after another resumes at the same bar
            // position.
            v.shown = sharedVisualFill;
            v.energy.fillAmount = v.shown;
            var ornament = Picture("GoldOrnament", bar, Resources.Load<Sprite>("LoadingArt/R4/GoldFrame_R5"), 0, 0, 350, 73.13f);
            Picture("TopCrystal", bar, Resources.Load<Sprite>("LoadingArt/R4/TopCrystal"),
                144.661250f, -7.233065f, 60.275543f, 37.370840f);
            Picture("BottomCrystal", bar, Resources.Load<Sprite>("LoadingArt/R4/BottomCrystal"),
                149.081512f, 40.183697f, 51.435130f, 32.146957f);
            ornament.transform.SetAsLastSibling();

            v.percent = TextAt(frame, "", 16, 50, 748, 330, 26);
            v.status = TextAt(frame, "Initializing game", 13, 35, 755, 360, 60);
            var retry = Picture("Retry", frame, Resources.Load<Sprite>("ProfileProgressCapsule"), 143, 855, 144, 44);
            retry.color = new Color(.22f, .08f, .3f); retry.raycastTarget = true;
            v.retryButton = retry.gameObject.AddComponent<Button>();
            v.retryButton.targetGraphic = retry; v.retryButton.transition = Selectable.Transition.None;
            TextAt(retry.transform, "RETRY", 16, 0, 0, 144, 44);
            // The action is taken and cleared before it runs, so a second click can't rerun it,
            // and the action may install a new one through ShowFailure.
            v.retryButton.onClick.AddListener(() => { v.retryButton.gameObject.SetActive(false); var a = v.retry; v.retry = null; a?.Invoke(); });
            v.retryButton.gameObject.SetActive(false);
            v.presentationReady = true;
            return v;
        }
        static void TryLogoRig(GameObject owner, Image logo)
        {
            Type uiScreen = Type.GetType("DevilLink2.UI.UIScreen, DevilLink2");
            Type logoRig = Type.GetType("DevilLink2.UI.LobbyLogoAnimation, DevilLink2");
            if (uiScreen == null || logoRig == null || !logo.sprite) return;
            try
            {
                var screen = owner.AddComponent(uiScreen);
                uiScreen.GetMethod("SetVisible").Invoke(screen, new object[] { true });
                logoRig.GetMethod("Install", new[] { uiScreen, typeof(Image) }).Invoke(null, new object[] { screen, logo });
            }
            catch (Exception ex) { Debug.LogWarning("Loading logo rig unavailable; using original artwork: " + ex.Message); }
        }

        /// <summary>
        /// art=true shows the lettering image and hides the heading; art=false hides the lettering
        /// and shows the heading only when text is non-empty.
        /// </summary>
        void SetTitle(bool art, string text = "") { if (loadingArt) loadingArt.enabled = art; heading.gameObject.SetActive(!art && text.Length > 0); heading.text = text; }
        void FillCaption()
        {
            // Closing wins over everything else; measured and stage modes show the bare stage, and
            // otherwise a prefix tells whether the intro is still running.
            status.text = closeRequested ? "Opening start screen" :
                (measurable || stageBased ? currentStage : (IntroRemaining > 0 ? "Opening effect · " : "Waiting for initialization · ") + currentStage);
        }
        public void Indeterminate(string stage)
        {
            // After a failure everything, including the shared fill, restarts from zero, so a
            // retry begins with an empty bar.
            if (failed) { shown = target = sharedVisualFill = 0; stageBased = false; fullFrame = -1; }
            measurable = completed = failed = false;
            SetTitle(true);
            currentStage = stage;
            if (retryButton) retryButton.gameObject.SetActive(false);
            energy.enabled = true; energy.type = Image.Type.Filled; energy.fillMethod = Image.FillMethod.Horizontal; energy.fillOrigin = 0;
            segment.sizeDelta = new Vector2(EnergyWidth, EnergyHeight); segment.anchoredPosition = Vector2.zero;
            // Without a failure the current fill is kept, so entering this mode never makes the
            // bar jump.
            energy.fillAmount = shown;
            fillGlow.enabled = false; percent.text = "";
            // Restores the caption rect that ShowFailure moved lower and made taller.
            FillCaption(); status.rectTransform.anchoredPosition = new Vector2(35, -755); status.rectTransform.sizeDelta = new Vector2(360, 60);
        }
        public void StageCompleted(bool sceneReady, string stage)
        {
            Indeterminate(stage);
            // The target only rises, with a floor of 1/3 while the scene isn't ready and 2/3 once
            // it is: a target of 0.5 becomes 0.667 when the scene is ready, while 0.8 stays.
            stageBased = true; target = Mathf.Max(target, sceneReady ? 2f / 3f : 1f / 3f);
            FillCaption();
        }
        public void ShowFailure(string message, Action retryAction = null)
        {
            // Setting failed makes Update stop before any animation or fill change.
            InitializationFailed(); closeRequested = false; failed = true; completed = false; retry = retryAction;
            SetTitle(false, "LOADING FAILED"); percent.text = "";
            status.text = message; status.rectTransform.anchoredPosition = new Vector2(35, -773); status.rectTransform.sizeDelta = new Vector2(360, 76);
            energy.enabled = true; fillGlow.enabled = false; if (retryButton) retryButton.gameObject.SetActive(retryAction != null);
        }
        public void Measured(string stage, float value)
        {
            // Entering measured mode from any other mode restarts the bar at zero; later calls
            // keep their progress.
            if (!measurable) shown = target = 0f;
            failed = completed = false; measurable = true;
            SetTitle(true);
            if (retryButton) retryButton.gameObject.SetActive(false);
            energy.enabled = true; energy.type = Image.Type.Filled; energy.fillMethod = Image.FillMethod.Horizontal; energy.fillOrigin = 0;
            segment.sizeDelta = new Vector2(EnergyWidth, EnergyHeight); segment.anchoredPosition = Vector2.zero;
            energy.fillAmount = shown;
            // The target is clamped to 0..1 and never lowered: values 0.4 then 0.3 leave it at
            // 0.4.
            target = Mathf.Max(target, Mathf.Clamp01(value));
            currentStage = stage;
            status.text = stage;
        }
        public void Complete()
        {
            failed = false; completed = true; measurable = false; shown = target = 1;
            SetTitle(false, "READY"); percent.text = "";
            status.text = "Ready";
            fillGlow.enabled = false; energy.enabled = true;
            energy.type = Image.Type.Filled; energy.fillAmount = 1;
            segment.sizeDelta = new Vector2(EnergyWidth, EnergyHeight); segment.anchoredPosition = Vector2.zero;
            if (retryButton) retryButton.gameObject.SetActive(false);
        }

        private void Update()
        {
            // Runs once per shared intro, refreshing the caption so the "Opening effect" prefix
            // gives way to "Waiting for initialization".
            if (firstRenderAt >= 0 && !introCompleted && IntroRemaining <= 0) { introCompleted = true; if (!failed) FillCaption(); }
            if (failed) return;
            clock += Time.unscaledDeltaTime;
            // Spark alpha swings between 0.15 and 0.55 on a sine of the clock.
            if (logoSpark) logoSpark.color = new Color(1, .8f, .5f, .15f + .4f * (.5f + .5f * Mathf.Sin(clock * 1.4f)));
            // The vortex turns 7 degrees per second while its alpha swings between 0.2 and 0.4.
            if (vortex) { vortex.rectTransform.localRotation = Quaternion.Euler(0, 0, clock * 7); vortex.color = new Color(1, 1, 1, .3f + .1f * Mathf.Sin(clock * 1.5f)); }
            if (completed) return;

            // Measured mode moves at one full bar per second of unscaled time.
            if (measurable) shown = Mathf.MoveTowards(shown, target, Time.unscaledDeltaTime);
            else
            {
                // Fraction of the 0.9 s intro elapsed since first render; 0.45 s gives 0.5.
                float introProgress = firstRenderAt < 0 ? 0 : Mathf.Clamp01((float)((Time.realtimeSinceStartupAsDouble - firstRenderAt) / MinimumIntroSeconds));
                float liveCap = 0f;
                // Before Close the bar only advances to a stage target and otherwise holds at the
                // shared fill; after Close it heads for the larger of target and intro progress,
                // so it reaches 1 only once the intro has run.
                float destination = closeRequested ? Mathf.Max(target, introProgress) :
                    (stageBased ? target : liveCap);
                // Never visually regress below the fill shared between loaders.
                shown = Mathf.Max(shown, sharedVisualFill);
                // Moving toward max(shown, destination) at two bars per second lets the fill rise
                // but never fall.
                shown = Mathf.MoveTowards(shown, Mathf.Max(shown, destination), Time.unscaledDeltaTime * 2);
                sharedVisualFill = Mathf.Max(sharedVisualFill, shown);
            }
            energy.fillAmount = shown;
            fillGlow.enabled = shown > 0 && shown < 1;
            // Centres the 18-wide glow on the fill edge: at 0.5 fill it sits at 280.48*0.5-9 =
            // 131.24.
            fillGlow.rectTransform.anchoredPosition = new Vector2(EnergyWidth * shown - 9f, -2);
            // The percentage is floored, so 0.999 shows 99% until the bar is truly full.
            percent.text = measurable ? Mathf.FloorToInt(shown * 100).ToString() + "%" : "";
            // Waits one further frame after the bar first reads full, so the full bar is rendered
            // before the overlay goes.
            if (closeRequested && introCompleted && shown >= 1)
            {
                if (fullFrame < 0) fullFrame = Time.frameCount;
                else if (Time.frameCount > fullFrame) HideNow();
            }
        }

        public void Close()
        {
            // A failed view must be restarted through Indeterminate, StageCompleted or Measured
            // before Close has any effect.
            if (closeRequested || failed) return;
            InitializationSucceeded();
            // Clearing measured and completed sends Update down the unmeasured path, which fills
            // to 1 once the intro has run.
            completed = measurable = false; closeRequested = true;
            FillCaption();
        }

        /// <summary>
        /// Deactivating hides the overlay this frame, since Destroy only takes effect after the
        /// current frame's updates.
        /// </summary>
        void HideNow() { gameObject.SetActive(false); Destroy(gameObject); }
        /// <summary>
        /// Anchors and pivot sit at the parent's top-left and y is flipped, so (40, 680) means 40
        /// right and 680 down from that corner.
        /// </summary>
        static RectTransform Rect(string name, Transform parent, float x, float y, float w, float h)
        {
            var r = new GameObject(name, typeof(RectTransform)).transform as RectTransform;
            r.SetParent(parent, false); r.anchorMin = r.anchorMax = r.pivot = new Vector2(0, 1);
            r.anchoredPosition = new Vector2(x, -y); r.sizeDelta = new Vector2(w, h); return r;
        }
        static Image Picture(string name, Transform parent, Sprite sprite, float x, float y, float w, float h)
        {
            var img = Rect(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
            img.sprite = sprite; img.preserveAspect = true; img.raycastTarget = false;
            // A missing sprite leaves a dark purple block instead of a white rectangle.
            img.color = sprite ? Color.white : new Color(.1f, .03f, .15f); return img;
        }
        static Text TextAt(Transform parent, string text, int size, float x, float y, float w, float h)
        {
            var t = Rect(text, parent, x, y, w, h).gameObject.AddComponent<Text>();
            t.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            t.fontSize = size;
            t.color = new Color(.91f, .75f, .43f);
            t.alignment = TextAnchor.MiddleCenter;
            t.text = text;
            t.raycastTarget = false;
            return t;
        }
    }

    /// <summary>
    /// Each LateUpdate stretches its rect over the device safe area by turning Screen.safeArea
    /// pixels into anchor fractions; a 100-pixel bottom inset on a 2000-pixel-high screen gives
    /// anchorMin.y 0.05.
    /// </summary>
    public sealed class LoadingSafeArea : MonoBehaviour
    {
        void LateUpdate()
        {
            var rect = transform as RectTransform;
            Rect area = Screen.safeArea;
            if (Screen.width <= 0 || Screen.height <= 0) return;
            rect.anchorMin = area.min / new Vector2(Screen.width, Screen.height);
            rect.anchorMax = area.max / new Vector2(Screen.width, Screen.height);
            // Zero offsets make the rect match the anchors exactly.
            rect.offsetMin = rect.offsetMax = Vector2.zero;
        }
    }
}
