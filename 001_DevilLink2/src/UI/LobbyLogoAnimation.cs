/*
 * Replaces a static logo image with a layered, animated version built from separately imported
 * sprites. Install checks that all seven layer sprites and 32 metal plus 32 magic light frames
 * load, builds the layers under the original image, and only then stops the original image from
 * drawing. Update advances a clock while the owning screen is visible and calls ApplyPose, which
 * derives every layer's rotation, offset, color and frame crossfade from that clock and a
 * 0.9-second intro timer. Fit keeps the fixed 472 by 223 art space scaled to the logo's rect, and
 * enabling or disabling restarts an unfinished intro.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    /// <summary>Plays the wing, halo, letter-shimmer and gem treatment on the original logo layer.</summary>
    public sealed class LobbyLogoAnimation : MonoBehaviour
    {
        /// <summary>
        /// Native size of the layered art; all layer, hinge and star coordinates are in this space,
        /// measured from its top-left.
        /// </summary>
        private const float Width = 472f;
        private const float Height = 223f;
        private const float IntroSeconds = 0.9f;
        /// <summary>
        /// Period of the wing sway, crystal glow, halo pulse, star twinkle and both light loops.
        /// </summary>
        private const float LoopSeconds = 4.4f;
        private const string Folder = "LobbyLogoAnimation/";
        private UIScreen lobby;
        private RectTransform artSpace, body;
        private Image leftWing, rightWing, crystal, halo, metalA, metalB, magicA, magicB;
        private readonly Image[] stars = new Image[3];
        private Sprite[] metalFrames, magicFrames;
        /// <summary>
        /// clock keeps running for the life of the effect, while introTime stops at IntroSeconds.
        /// </summary>
        private float clock, introTime;
        /// <summary>
        /// ready is set only at the end of a successful Install, so the Unity callbacks that fire
        /// as the component is added do nothing until the layers exist.
        /// </summary>
        private bool ready, introCompleted;
        public static void Install(LobbyScreen owner, Image original) { Install((UIScreen)owner, original); }

        public static void Install(UIScreen owner, Image original)
        {
            // Does nothing for a missing image or one already animated; a missing layer sprite or
            // a wrong frame count also returns early and leaves the original logo as it is.
            if (!original || original.GetComponent<LobbyLogoAnimation>()) return;
            string[] names = { "Wordmark_Core", "Wing_Left", "Wing_Right", "Crystal_Core", "Hinge_Covers", "Crystal_Halo", "Crystal_Star" };
            Sprite[] parts = new Sprite[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                parts[i] = Resources.Load<Sprite>(Folder + names[i]);
                if (!parts[i])
                {
                    Debug.LogWarning("Logo layers not imported; retaining original logo: " + names[i], original);
                    return;
                }
            }
            // Light frames are split by name prefix, and each loop must hold exactly 32 frames.
            Sprite[] frames = Resources.LoadAll<Sprite>("LobbyLogoAnimation/Logo_LightLoops");
            Sprite[] metal = Frames(frames, "Metal_"), magic = Frames(frames, "Magic_");
            if (metal.Length != 32 || magic.Length != 32)
            {
                Debug.LogWarning("Logo light atlas must contain 32 metal and 32 magic frames; retaining original logo.", original);
                return;
            }
            LobbyLogoAnimation animation = original.gameObject.AddComponent<LobbyLogoAnimation>();
            animation.lobby = owner; animation.metalFrames = metal; animation.magicFrames = magic;
            animation.artSpace = UIBuilder.Rect("LogoArtSpace", original.transform, 0f, 0f, Width, Height);
            animation.artSpace.anchorMin = animation.artSpace.anchorMax = animation.artSpace.pivot = new Vector2(.5f, .5f);
            animation.artSpace.anchoredPosition = Vector2.zero;
            // The wings are created first so they draw behind every body layer.
            animation.leftWing = animation.Layer("LeftHingedWing", parts[1], animation.artSpace);
            animation.rightWing = animation.Layer("RightHingedWing", parts[2], animation.artSpace);
            Hinge(animation.leftWing.rectTransform, 139f, 81f); Hinge(animation.rightWing.rectTransform, 340f, 81f);
            animation.body = UIBuilder.Rect("FixedBrandBody", animation.artSpace, 0f, 0f, Width, Height);
            animation.Layer("OriginalWordmark", parts[0], animation.body);
            animation.Layer("OriginalWingMounts", parts[4], animation.body);
            animation.halo = animation.Layer("CrystalHalo", parts[5], animation.body);
            animation.crystal = animation.Layer("OriginalCrystal", parts[3], animation.body);
            animation.magicA = animation.Layer("CrystalRibbonEnergyA", magic[0], animation.body);
            animation.magicB = animation.Layer("CrystalRibbonEnergyB", magic[1], animation.body);
            animation.metalA = animation.Layer("LetterSheenA", metal[0], animation.body);
            animation.metalB = animation.Layer("LetterSheenB", metal[1], animation.body);
            float[] starX = { 235f, 235f, 363f }, starY = { 39f, 161f, 174f };
            for (int i = 0; i < animation.stars.Length; i++)
            {
                // Each spark is a 6 by 6 image centered on its point, hence the -3 offsets.
                Image star = LobbyArtView.Picture("GemSpark" + i, animation.body, parts[6], starX[i] - 3f, starY[i] - 3f, 6f, 6f);
                star.raycastTarget = false; star.material = null; animation.stars[i] = star;
            }
            // The original image is disabled only after every layer is built; its child layers
            // keep drawing.
            animation.ready = true; animation.Fit(); animation.ApplyPose(); original.enabled = false;
        }
        /// <summary>
        /// Sorts by ordinal name, so frame names must sort in playback order.
        /// </summary>
        private static Sprite[] Frames(Sprite[] all, string prefix)
        {
            List<Sprite> result = new List<Sprite>();
            foreach (Sprite frame in all) if (frame.name.StartsWith(prefix, StringComparison.Ordinal)) result.Add(frame);
            result.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
            return result.ToArray();
        }
        private Image Layer(string name, Sprite sprite, Transform parent)
        {
            Image image = LobbyArtView.Picture(name, parent, sprite, 0f, 0f, Width, Height);
            image.preserveAspect = false; image.raycastTarget = false; image.material = null; image.color = Color.white; return image;
        }
        /// <summary>
        /// Puts the pivot at the hinge and anchors that pivot on the same point, so the layer stays
        /// put at rest and rotates about the hinge. For example, the left wing at (139, 81) gets
        /// pivot (139/472, 1 - 81/223), about (0.29, 0.64).
        /// </summary>
        private static void Hinge(RectTransform r, float x, float y) { r.pivot = new Vector2(x / Width, 1f - y / Height); r.anchoredPosition = new Vector2(x, -y); }
        private void Fit()
        {
            if (!artSpace) return;
            Rect r = ((RectTransform)transform).rect;
            // Uniform scale that fits the art inside the logo rect: a 300 by 142 rect gives
            // min(0.636, 0.637), about 0.636.
            artSpace.localScale = Vector3.one * Mathf.Min(r.width / Width, r.height / Height);
        }
        private void OnRectTransformDimensionsChange() { if (ready) Fit(); }
        private void Update()
        {
            // Unscaled time keeps the animation running when the time scale changes; it pauses
            // while the lobby is hidden.
            if (!ready || !lobby || !lobby.IsVisible) return;
            float dt = Time.unscaledDeltaTime; clock += dt;
            if (!introCompleted) { introTime = Mathf.Min(IntroSeconds, introTime + dt); if (introTime >= IntroSeconds) introCompleted = true; }
            ApplyPose();
        }
        private void ApplyPose()
        {
            if (!ready) return;
            float intro = introCompleted ? 1f : Mathf.Clamp01(introTime / IntroSeconds);
            // Cubic ease-out: an intro of 0.5 gives ease 0.875. wave completes one cycle every 4.4
            // seconds.
            float ease = 1f - Mathf.Pow(1f - intro, 3f), wave = clock * Mathf.PI * 2f / LoopSeconds;
            // release fades the sway in over the last 70% of the intro.
            float release = Mathf.SmoothStep(0f, 1f, Mathf.InverseLerp(.3f, 1f, intro));
            // The wings start 11 degrees out and settle into a sway of plus or minus 3.2 degrees,
            // mirrored on the right wing.
            float angle = 11f * (1f - ease) + 3.2f * Mathf.Sin(wave) * release;
            leftWing.rectTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
            rightWing.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -angle);
            body.anchoredPosition = new Vector2(0f, -2.5f * (1f - ease));
            // The crystal brightens from 0.38 to between 0.88 and 1.0, and the halo alpha rises to
            // between 0.3 and 0.8.
            float glow = Mathf.Lerp(.38f, .94f + .06f * Mathf.Sin(wave), ease);
            crystal.color = new Color(glow, glow, glow, 1f);
            halo.color = new Color(1f, 1f, 1f, ease * (.55f + .25f * Mathf.Sin(wave)));
            // During the intro the letter sheen sweeps once, between introTime 0.16 and 0.84.
            // Afterwards it loops every 4.4 seconds, starting near frame 0 as the intro ends.
            float metalPhase = introCompleted ? Mathf.Repeat((clock - IntroSeconds) / LoopSeconds, 1) : Mathf.Clamp01((introTime - .16f) / .68f);
            Blend(metalA, metalB, metalFrames, metalPhase);
            Blend(magicA, magicB, magicFrames, Mathf.Repeat(clock / LoopSeconds, 1));
            for (int i = 0; i < stars.Length; i++)
            {
                // Raising the positive half of a sine to the 12th power gives short flashes. Each
                // star is offset by 1.8 radians, and peak alpha is 0.56 once the intro is done.
                float value = Mathf.Pow(Mathf.Max(0f, Mathf.Sin(wave + i * 1.8f)), 12f);
                stars[i].color = new Color(1f, .85f, .62f, value * .56f * ease);
            }
        }
        /// <summary>
        /// Crossfades two stacked images between neighbouring frames. With 32 frames, normalized
        /// 0.51 gives exact 16.32, so A shows frame 16 at alpha 0.68 and B shows frame 17 at alpha
        /// 0.32. The last frame blends into frame 0, and at exactly 1 the last frame is shown
        /// alone.
        /// </summary>
        private static void Blend(Image a, Image b, Sprite[] frames, float normalized)
        {
            float exact = Mathf.Clamp01(normalized) * frames.Length;
            int first = Mathf.Min(frames.Length - 1, Mathf.FloorToInt(exact));
            float fraction = exact - Mathf.Floor(exact);
            if (normalized >= 1f) fraction = 0f;
            if (a.sprite != frames[first]) a.sprite = frames[first];
            if (b.sprite != frames[(first + 1) % frames.Length]) b.sprite = frames[(first + 1) % frames.Length];
            a.color = new Color(1f, 1f, 1f, 1f - fraction); b.color = new Color(1f, 1f, 1f, fraction);
        }
        /// <summary>
        /// Re-enabling before the intro finished restarts it from the beginning; after the intro,
        /// the loops resume from where the clock stopped.
        /// </summary>
        private void OnEnable() { if (!ready) return; if (!introCompleted) { clock = 0f; introTime = 0f; } Fit(); ApplyPose(); }
        /// <summary>
        /// Returns the wings and body to rest while disabled; colors and frames keep their last
        /// values.
        /// </summary>
        private void OnDisable() { if (!ready) return; leftWing.rectTransform.localRotation = rightWing.rectTransform.localRotation = Quaternion.identity; body.anchoredPosition = Vector2.zero; if (!introCompleted) { clock = 0f; introTime = 0f; } }
    }
}
