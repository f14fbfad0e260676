/*
 * Builds the start screen's UI tree in code and then animates a portal on it. Build creates the
 * root with a StartScreen and this component. It layers a backdrop, vignette, logo, captions, a
 * portal stage of sprite images and a transparent START hit area carrying ornate art, then hands
 * the button, backdrop and fallback label to StartScreen.Configure. Layout fits the portal stage
 * into the parent's usable area, which a PortraitFrame ancestor and the device safe area can
 * narrow, and caches the opening's centre and diameter. Animate reads those cached values with an
 * unscaled clock to rotate, pulse and orbit the portal layers, and both wait for the ready flag
 * that Build sets last.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using DevilLink2.Gameplay;
namespace DevilLink2.UI {
/// <summary>
/// Authored StartScreen: a cinematic gameplay backdrop and a restrained gothic
/// portal around the official logo and illuminated START command. Portal sprites
/// remain source imports; all runtime motion uses their fixed centers and scales.
/// </summary>
[DefaultExecutionOrder(100)]
public sealed partial class StartScreenVisuals : MonoBehaviour {
 /// <summary>
 /// Only Build fills the fields below, and the ready flag keeps every lifecycle method idle until
 /// all of them are set.
 /// </summary>
 StartScreen screen;
 RectTransform root, logo, portal, button, footer, tagline, startVisual;
 Image vortex, runes, portalFrame, aura, startArt;
 /// <summary>
 /// The loops in Build, Layout and Animate use these lengths, so the counts here set how many
 /// crystal glows and orbiting motes exist and how far apart the motes are spaced.
 /// </summary>
 readonly Image[] crystalGlows = new Image[4], motes = new Image[6];
 /// <summary>
 /// Scratch buffer that AvailableBounds reuses for GetWorldCorners instead of allocating an array
 /// per call.
 /// </summary>
 readonly Vector3[] corners = new Vector3[4];
 /// <summary>
 /// The bounds Layout last worked from; it starts as the default rect, so the first Layout must be
 /// forced.
 /// </summary>
 Rect lastBounds;
 float clock, portalDiameter;
 Vector2 portalCenter;
 bool ready;
 /// <summary>
 /// Fractions of the 1448 × 1086 START art that mark the region fitted onto the button frame.
 /// </summary>
 static readonly Rect StartArtBounds = new Rect(48f / 1448f, 131f / 1086f, 1352f / 1448f, 749f / 1086f);
 const float OpeningX = 0.4969475f, OpeningY = 0.4379883f, OpeningDiameter = 0.6208913f;

 public static StartScreen Build(RectTransform parent, LobbyArtCatalog art) {
  var root = UIBuilder.Rect("StartScreen", parent, 0f, 0f, ScreenLayout.Width, ScreenLayout.Height);
  // Anchor and pivot are fixed before any component is added.
  root.pivot = root.anchorMin = root.anchorMax = new Vector2(0.5f, 0.5f);
  root.anchoredPosition = Vector2.zero;
  var screen = root.gameObject.AddComponent<StartScreen>();
  // Adding the component to an active object runs OnEnable at once, before ready is set, so that
  // call returns early.
  var visuals = root.gameObject.AddComponent<StartScreenVisuals>();
  visuals.screen = screen; visuals.root = root;
  var viewport = UIBuilder.Rect("CastleViewport", root, 0f, 0f, ScreenLayout.Width, ScreenLayout.Height);
  Stretch(viewport);
  viewport.gameObject.AddComponent<RectMask2D>();
  var backdrop = SpriteImage("BackgroundSlot", viewport, art ? art.Background : null,
   0f, 0f, ScreenLayout.Width, ScreenLayout.Height);
  // With a sprite, the backdrop envelops the viewport at the sprite's own aspect and the
  // RectMask2D crops the overflow; without one, SpriteImage left it disabled, so it is stretched,
  // re-enabled and tinted as a flat colour.
  if (backdrop.sprite) {
   var fitter = backdrop.gameObject.AddComponent<AspectRatioFitter>();
   fitter.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
   fitter.aspectRatio = backdrop.sprite.rect.width / backdrop.sprite.rect.height;
  } else {
   Stretch(backdrop.rectTransform); backdrop.enabled = true;
   backdrop.color = UIBuilder.Hex("24112F");
  }
  var shade = SpriteImage("AtmosphereShade", root,
   Resources.Load<Sprite>("StartScreenArt/Start_Vignette"), 0f, 0f, ScreenLayout.Width, ScreenLayout.Height);
  Stretch(shade.rectTransform); shade.preserveAspect = false;
  var startLogo = SpriteImage("StartLogo", root, art ? art.Logo : null,
   40f, 40f, 350f, 166f);
  visuals.logo = startLogo.rectTransform;
  var fallback = UIBuilder.Label("LogoSlot", root, "DEVIL LINK 2", 34,
   UIBuilder.LightGold, 40f, 40f, 350f, 166f);
  // Never show authored fallback text beside an existing ceremonial logo.
  fallback.gameObject.SetActive(!startLogo.sprite);
  // The logo animation is installed only over real art, never over the fallback label.
  if (startLogo.sprite) LobbyLogoAnimation.Install(screen, startLogo);
  visuals.tagline = UIBuilder.Label("ModeCaption", root, "3 MODES · 20 LEVELS EACH",
   12, UIBuilder.Hex("D9BE92"), 45f, 216f, 340f, 22f).rectTransform;

  visuals.portal = UIBuilder.Rect("PortalStage", root, 45f, 260f, 340f, 430f);
  var portal = visuals.portal;
  var frameSprite = Resources.Load<Sprite>("StartScreenArt/Portal_Frame");
  var vortexSprite = Resources.Load<Sprite>("StartScreenArt/Portal_Vortex");
  var glowSprite = Resources.Load<Sprite>("LobbyModeAnimation/SoftGlow");
  var sparkSprite = Resources.Load<Sprite>("LobbyLogoAnimation/Crystal_Star");
  visuals.aura = SpriteImage("PortalAmbientLight", portal, glowSprite, 0f, 0f, 1f, 1f);
  visuals.vortex = SpriteImage("RotatingPortalInterior", portal, vortexSprite,
   0f, 0f, 1f, 1f);
  visuals.runes = SpriteImage("CounterRotatingRunes", portal,
   Resources.Load<Sprite>("LobbyModeAnimation/SceneR1/RuneRing"), 0f, 0f, 1f, 1f);
  // Even motes use the star sprite and odd ones the glow; Animate keys size and colour on the same
  // parity.
  for (int i = 0; i < visuals.motes.Length; i++)
   visuals.motes[i] = SpriteImage("OrbitingMote" + i, portal,
    i % 2 == 0 ? sparkSprite : glowSprite, 0f, 0f, 5f, 5f);
  // Children draw in creation order, so the frame covers the vortex, runes and motes, while the
  // crystal glows added after it draw above the frame.
  visuals.portalFrame = SpriteImage("GothicPortalFrame", portal, frameSprite,
   0f, 0f, 340f, 430f);
  Stretch(visuals.portalFrame.rectTransform);
  for (int i = 0; i < visuals.crystalGlows.Length; i++)
   visuals.crystalGlows[i] = SpriteImage("PortalCrystalGlow" + i, portal,
    glowSprite, 0f, 0f, 1f, 1f);

  // A clear Image with raycasts on is the button's hit area; the visible art lives on the
  // StartVisual child.
  var startButton = UIBuilder.Rect("StartButton", root, 69f, 732f, 292f, 124f)
   .gameObject.AddComponent<Image>();
  startButton.color = Color.clear;
  startButton.raycastTarget = true;
  var buttonFeedback = startButton.gameObject.AddComponent<UIFeedbackButton>();
  visuals.button = startButton.rectTransform;
  buttonFeedback.targetGraphic = startButton;
  buttonFeedback.navigation = new Navigation { mode = Navigation.Mode.None };
  buttonFeedback.transition = Selectable.Transition.None;
  buttonFeedback.EnablePressScale = false;
  var startFrame = UIBuilder.Rect("StartVisual", startButton.transform, 0f, 0f, 292f, 124f);
  visuals.startVisual = startFrame;
  // Centered on the button at the button's own size.
  startFrame.anchorMin = startFrame.anchorMax = startFrame.pivot =
   new Vector2(0.5f, 0.5f);
  startFrame.anchoredPosition = Vector2.zero;
  visuals.startArt = SpriteImage("StartArt", startFrame,
   Resources.Load<Sprite>("StartScreenArt/Button_Start_Ornate"),
   0f, 0f, 1448f, 1086f);
  startButton.gameObject.AddComponent<StartArtPressFeedback>()
   .Configure(buttonFeedback, startFrame);
  if (!visuals.startArt.sprite)
   Debug.LogWarning("Start artwork is not imported. Reopen Start after asset import.", startButton);
  visuals.footer = UIBuilder.Label("Footer", root, "LOCAL SAVE · OFFLINE PLAY", 11,
   UIBuilder.Hex("C6B5CE"), 40f, 888f, 350f, 24f).rectTransform;
  screen.Configure(buttonFeedback, backdrop, fallback);
  if (!frameSprite || !vortexSprite)
   Debug.LogWarning("Start portal sprites are not imported. Reopen Start after asset import.", root);
  // The forced Layout is needed because lastBounds still holds its default, and Animate sets the
  // pose for clock zero.
  visuals.ready = true; visuals.Layout(true); visuals.Animate();
  return screen;
 }

 static Image SpriteImage(string name, Transform parent, Sprite sprite,
  float x, float y, float w, float h) {
  var rt = UIBuilder.Rect(name, parent, x, y, w, h);
  var image = rt.gameObject.AddComponent<Image>();
  // Enabled follows whether the sprite exists, so missing art leaves the image hidden rather than
  // drawing a plain white rectangle.
  image.sprite = sprite; image.enabled = sprite; image.color = Color.white;
  image.preserveAspect = true; image.raycastTarget = false;
  image.material = null; return image;
 }
 static void Stretch(RectTransform rect) {
  rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one;
  rect.offsetMin = rect.offsetMax = Vector2.zero;
 }
 /// <summary>
 /// Places a child by its centre in top-down coordinates from the parent's top-left corner:
 /// Center(r, 100, 50, 20, 20) puts the centre 100 right and 50 down.
 /// </summary>
 static void Center(RectTransform rect, float x, float y, float w, float h) {
  rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
  rect.pivot = new Vector2(.5f, .5f);
  rect.anchoredPosition = new Vector2(x, -y);
  rect.sizeDelta = new Vector2(w, h);
 }
 /// <summary>
 /// Returns the usable area in the parent's local space: the parent's rect, or the first
 /// PortraitFrame ancestor's corners mapped into it, then intersected with the device safe area.
 /// </summary>
 Rect AvailableBounds() {
  var parent = (RectTransform)root.parent;
  var bounds = parent.rect;
  // Some host scenes place the shared screen tree behind a decorative
  // portrait frame. Inside it, the logo may safely use that frame's authored
  // bounds. In a normal canvas those bounds remain the safe lobby area.
  for (var candidate = parent.parent; candidate; candidate = candidate.parent) {
   // Only the nearest ancestor named PortraitFrame counts; the loop stops there even if it is not
   // a RectTransform.
   if (candidate.name != "PortraitFrame") continue;
   if (candidate is RectTransform frame) {
    frame.GetWorldCorners(corners);
    var frameLow = parent.InverseTransformPoint(corners[0]);
    var frameHigh = parent.InverseTransformPoint(corners[2]);
    bounds = Rect.MinMaxRect(frameLow.x, frameLow.y, frameHigh.x, frameHigh.y);
   }
   break;
  }
  var canvas = GetComponentInParent<Canvas>();
  // Overlay canvases map screen points with a null camera; other modes use the canvas's world
  // camera.
  var camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay
   ? canvas.worldCamera : null;
  Vector2 low = default, high = default;
  bool hasInsetX = Screen.width > 0 && Screen.height > 0 &&
   RectTransformUtility.ScreenPointToLocalPointInRectangle(
    parent, Screen.safeArea.min, camera, out low) &&
   RectTransformUtility.ScreenPointToLocalPointInRectangle(
    parent, Screen.safeArea.max, camera, out high);
  // An outer phone notch/control inset may tighten the border frame.
  if (hasInsetX) {
   var safe = Rect.MinMaxRect(Mathf.Max(bounds.xMin, low.x),
    Mathf.Max(bounds.yMin, low.y), Mathf.Min(bounds.xMax, high.x),
    Mathf.Min(bounds.yMax, high.y));
   // An empty intersection, such as a safe area lying wholly outside the bounds, is discarded and
   // the unclipped bounds kept.
   if (safe.width > 0f && safe.height > 0f) bounds = safe;
   }
  return bounds;
 }
 /// <summary>
 /// Fits the portal stage into AvailableBounds() and derives the opening's centre and diameter
 /// (in the stage's top-left space, as Animate reads them) from the frame's fixed fractions. The
 /// work is skipped while the bounds are unchanged, unless forced.
 /// </summary>
 void Layout(bool force) {
  if (!ready) return;
  var bounds = AvailableBounds();
  if (!force && bounds == lastBounds) return;
  lastBounds = bounds;
  // The stage shrinks uniformly when the bounds are smaller than the 430 × 932 design, and keeps
  // its authored centre 9 units below the middle of the bounds.
  float scale = Mathf.Min(1f, Mathf.Min(bounds.width / ScreenLayout.Width, bounds.height / ScreenLayout.Height));
  // The bounds are in the parent's space, so their centre is moved into root's space before
  // offsets from root's top-left corner are taken.
  Vector2 middle = root.InverseTransformPoint(root.parent.TransformPoint(bounds.center));
  float width = 340f * scale, height = 430f * scale;
  Center(portal, middle.x - root.rect.xMin, root.rect.yMax - middle.y + 9f * scale, width, height);
  portalDiameter = width * OpeningDiameter;
  portalCenter = new Vector2(width * OpeningX, height * OpeningY);
  Center(vortex.rectTransform, portalCenter.x, portalCenter.y, portalDiameter, portalDiameter);
  Center(runes.rectTransform, portalCenter.x, portalCenter.y, portalDiameter * 1.06f, portalDiameter * 1.06f);
  Center(aura.rectTransform, portalCenter.x, portalCenter.y, portalDiameter * 1.6f, portalDiameter * 1.6f);
  // The crystal glows sit on the rim at the four diagonals.
  for (int i = 0; i < crystalGlows.Length; i++) {
   // The angles are π/4, 3π/4, 5π/4 and 7π/4; y subtracts the sine because these coordinates grow
   // downward, so i = 0 lands upper right.
   float angle = Mathf.PI * (.25f + .5f * i);
   Center(crystalGlows[i].rectTransform, portalCenter.x + Mathf.Cos(angle) * portalDiameter * .55f,
    portalCenter.y - Mathf.Sin(angle) * portalDiameter * .55f, portalDiameter * .3f, portalDiameter * .3f);
  }
  // The START art is scaled so that its button region (StartArtBounds) covers the start frame.
  var frame = startVisual.rect;
  // For a 292 × 124 frame, artWidth = 292 × 1448 / 1352 ≈ 312.7 and the art shifts left by 48/1448
  // of that, about 10.4, so the region's left edge meets the frame's.
  float artWidth = frame.width / StartArtBounds.width, artHeight = frame.height / StartArtBounds.height;
  UIBuilder.Place(startArt.rectTransform, -StartArtBounds.x * artWidth, -StartArtBounds.y * artHeight, artWidth, artHeight);
 }
 void Animate() {
  if (!ready) return;
  // Vortex and runes turn in opposite directions, at 7.5 and 4 degrees per second of clock.
  vortex.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -clock * 7.5f);
  runes.rectTransform.localRotation = Quaternion.Euler(0f, 0f, clock * 4.0f);
  runes.color = new Color(.83f, .53f, 1f, .34f);
  aura.color = new Color(.65f, .24f, .90f, .23f + .055f * Mathf.Sin(clock * 1.10f));
  for (int i = 0; i < crystalGlows.Length; i++)
   crystalGlows[i].color = new Color(.85f, .35f, 1f, .20f + .10f * Mathf.Sin(clock * 1.2f + i));
  for (int i = 0; i < motes.Length; i++) {
   // Six motes start 60° apart, advance 0.22 radians per second and circle at 0.43 of the
   // diameter, inside the crystal glows at 0.55.
   float angle = clock * .22f + i * Mathf.PI * 2f / motes.Length;
   Center(motes[i].rectTransform,
    portalCenter.x + Mathf.Cos(angle) * portalDiameter * .43f,
    portalCenter.y + Mathf.Sin(angle) * portalDiameter * .43f,
    i % 2 == 0 ? 5 : 4, i % 2 == 0 ? 5 : 4);
   motes[i].color = i % 2 == 0 ? new Color(1f, .81f, .48f, .34f) : new Color(.8f, .4f, 1f, .38f);
  }
 }

 void Update() {
  if (!ready || !screen.IsVisible) return;
  // Unscaled time keeps the portal moving while Time.timeScale is zero.
  clock += Time.unscaledDeltaTime; Animate();
 }
 void LateUpdate() {
  // Runs after Update so that bounds changes from resizing or rotation are caught each frame;
  // unchanged bounds return early inside Layout.
  if (ready && screen.IsVisible) Layout(false);
 }
 /// <summary>
 /// Re-enabling restarts the animation from clock zero and forces a fresh layout.
 /// </summary>
 void OnEnable() { if (!ready) return; clock = 0f; Layout(true); Animate(); }
 /// <summary>
 /// Resetting the clock and animating once leaves the layers in their starting pose while hidden.
 /// </summary>
 void OnDisable() { clock = 0f; if (ready) Animate(); }
}
}
