/*
 * Animates one lobby mode card. Install checks that every sprite it needs has loaded, swaps the
 * card artwork for a scene sprite, and builds a masked child host with layered images: drifting
 * veils, glows, flattened rings, a focal subject for the mode, and spark motes. It then attaches
 * this component to that host. While the owning lobby is visible, Update advances an unscaled
 * clock, and ApplyPose recomputes every position, rotation, scale and tint from that clock alone.
 * The mode index picks the cycle length, the tint and which branch of the pose runs. Enabling or
 * disabling the component resets the clock so the animation restarts from phase zero.
 */
using System;
using DevilLink2.Gameplay;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public sealed class LobbyModeMagic : MonoBehaviour
    {
        private LobbyScreen lobby;
        /// <summary>
        /// 0 and 1 select the first two branches; any other value takes the lotus branch, both in
        /// Install and in ApplyPose.
        /// </summary>
        private int mode;
        private float clock;
        private Image subject;
        private Image aura;
        private Image footGlow;
        private Image upperSand;
        private Image lowerSand;
        /// <summary>
        /// Indices 4 and 5 hold the foreground motes in every mode; the lower slots are filled only
        /// by the mode branches that use them.
        /// </summary>
        private readonly Image[] sparks = new Image[6];
        private Image veilLeft;
        private Image veilRight;
        private Image backRing;
        private Image floorRing;
        private Image waterRing;
        private Sprite[] lotusFrames;
        /// <summary>
        /// -1 means no frame has been shown yet, so the first lotus pose always assigns a sprite.
        /// </summary>
        private int lotusFrame = -1;
        private static readonly Color Gold = new Color(1f, 0.78f, 0.40f);
        private static readonly Color Rose = new Color(0.95f, 0.30f, 0.72f);
        private static readonly Color Blue = new Color(0.46f, 0.62f, 1f);
        private const string Folder = "LobbyModeAnimation/";
        private const string Scene = Folder + "SceneR1/";

        public static void Install(LobbyScreen owner, Image artwork, int index)
        {
            // An existing "ModeAnimation" child means the card is already installed, so a repeat
            // call adds nothing.
            if (artwork == null || artwork.transform.Find("ModeAnimation") != null) return;
            string name = index == 0 ? "Classic" : index == 1 ? "TimeAttack" : "Zen";
            Sprite scene = Load(Scene + name + "_Scene");
            Sprite glow = Load(Folder + "SoftGlow");
            Sprite star = Load(Folder + "Star");
            Sprite focal = Load(index == 0 ? Folder + "Crown" : index == 1 ? Folder + "Hourglass" : Folder + "SceneR1/Lotus_Whole");
            Sprite veil = Load(Scene + "EnergyVeil");
            Sprite rune = Load(Scene + "RuneRing");
            Sprite water = Load(Scene + "WaterRipple");
            Sprite upper = index == 1 ? Load(Folder + "Sand_Upper") : null;
            Sprite lower = index == 1 ? Load(Folder + "Sand_Lower") : null;
            // The check is all-or-nothing: one missing sprite leaves the card art unchanged, and
            // nothing is created.
            if (scene == null || glow == null || star == null || focal == null ||
                veil == null || rune == null || water == null ||
                (index == 1 && (upper == null || lower == null)))
            {
                Debug.LogWarning("Lobby scene sprites are not imported; keeping original card: " + name, artwork);
                return;
            }
            artwork.sprite = scene;
            // Every later coordinate is measured inside this 130 by 238 host, from its top-left
            // corner, with y growing downward.
            RectTransform host = UIBuilder.Rect("ModeAnimation", artwork.transform, 0f, 0f, 130f, 238f);
            RectMask2D mask = host.gameObject.AddComponent<RectMask2D>();
            // RectMask2D padding is ordered left, bottom, right, top, so this clips 94 units off
            // the bottom and 32 off the top.
            mask.padding = new Vector4(10f, 94f, 10f, 32f);
            // AddComponent runs OnEnable at once, before the fields below are set; ApplyPose's
            // null check on aura covers that call.
            LobbyModeMagic magic = host.gameObject.AddComponent<LobbyModeMagic>();
            magic.lobby = owner;
            magic.mode = index;
            // Creation order sets sibling order and so draw order: veils at the back, motes
            // created last on top.
            magic.veilLeft = magic.Picture("DriftingBackdropLeft", veil, 32f, 83f, 30f, 96f);
            magic.veilRight = magic.Picture("DriftingBackdropRight", veil, 98f, 82f, 29f, 94f);
            magic.aura = magic.Picture("Atmosphere", glow, 65f, 88f, 100f, 94f);
            if (index == 1) magic.backRing = magic.Ring("TemporalOrbit", rune, 65f, 81f, 91f, 0.55f);
            magic.footGlow = magic.Picture("BaseEnergy", glow, 65f, index == 0 ? 124 : 130, 86f, 20f);
            magic.floorRing = magic.Ring("BaseRing", index == 2 ? water : rune, 65f, index == 0 ? 124 : 129, 87f, 0.25f);
            if (index == 0)
            {
                magic.subject = magic.Picture("FloatingCrown", focal, 65f, 84f, 88f, 59.6f);
                // The jewels are parented to the crown, so they follow its bob; they sit at x 24,
                // 44 and 64 inside the crown's rect.
                for (int i = 0; i < 3; i++) magic.sparks[i] = magic.Picture("CrownJewel" + i, star, 24 + i * 20, 42f, 6f, 6f, magic.subject.transform);
            }
            else if (index == 1)
            {
                magic.subject = magic.Picture("WorkingHourglass", focal, 65f, 81f, 62f, 91f);
                magic.upperSand = magic.Picture("UpperMagicSand", upper, 65f, 79.2f, 22.8f, 24.6f);
                magic.lowerSand = magic.Picture("LowerMagicSand", lower, 65f, 112.9f, 24.6f, 24.6f);
                // A bottom pivot, re-placed at the same point, makes the vertical sand scaling in
                // ApplyPose grow and shrink from the bottom edge.
                BottomPivot(magic.upperSand, 65f, 79.2f); BottomPivot(magic.lowerSand, 65f, 112.9f);
                for (int i = 0; i < 2; i++) magic.sparks[i] = magic.Picture("NeckStream" + i, glow, 65f, 81f, 2.2f, 3.6f);
            }
            else
            {
                magic.lotusFrames = Resources.LoadAll<Sprite>(Folder + "SceneR1/Lotus_Breath");
                // The frames play in ordinal name order, so their names must sort in playback
                // order.
                Array.Sort(magic.lotusFrames, (a, b) => string.CompareOrdinal(a.name, b.name));
                // Only an atlas of exactly 32 frames animates; any other count falls back to the
                // static whole flower.
                if (magic.lotusFrames.Length == 32) focal = magic.lotusFrames[0];
                else { magic.lotusFrames = null; Debug.LogWarning("Lotus atlas must contain 32 frames; using intact whole-flower fallback.", artwork); }
                magic.subject = magic.Picture("WholeBreathingLotus", focal, 65f, 95f, 104f, 78f);
                magic.waterRing = magic.Ring("OuterWaterRipple", water, 65f, 129f, 87f, 0.25f);
            }
            // The two motes start at x 38 and 89.
            for (int i = 4; i < 6; i++) magic.sparks[i] = magic.Picture("ForegroundMote" + i, index == 2 ? glow : star, 38 + (i - 4) * 51, 120f, 4f, 4f);
            // Posing once here means the first frame already shows tints instead of plain white
            // images.
            magic.ApplyPose();
        }

        private static Sprite Load(string path)
        {
            return Resources.Load<Sprite>(path);
        }

        /// <summary>
        /// Anchors at the parent's top-left with a centred pivot, so (cx, cy) is the image centre
        /// with y measured downward; raycasts are off so clicks reach the card.
        /// </summary>
        private Image Picture(string name, Sprite sprite, float cx, float cy, float w, float h, Transform parent = null)
        {
            Image image = LobbyArtView.Picture(name, parent == null ? transform : parent, sprite, 0f, 0f, w, h);
            RectTransform rt = image.rectTransform;
            rt.anchorMin = new Vector2(0f, 1f);
            rt.anchorMax = new Vector2(0f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            rt.anchoredPosition = new Vector2(cx, -cy);
            image.color = Color.white;
            image.material = null;
            image.raycastTarget = false;
            return image;
        }

        /// <summary>
        /// The zero-size holder is squashed vertically by flatten, so a round sprite reads as an
        /// ellipse, and turning the child spins it within that squashed plane.
        /// </summary>
        private Image Ring(string name, Sprite sprite, float x, float y, float size, float flatten)
        {
            RectTransform holder = UIBuilder.Rect(name + "Plane", transform, x, y, 0f, 0f);
            holder.localScale = new Vector3(1f, flatten, 1f);
            return Picture(name, sprite, 0f, 0f, size, size, holder);
        }

        private static void BottomPivot(Image image, float x, float y)
        {
            image.rectTransform.pivot = new Vector2(0.5f, 0f);
            image.rectTransform.anchoredPosition = new Vector2(x, -y);
        }
        private static void Tint(Image image, Color tint, float alpha)
        {
            // The tint is a value copy, so setting its alpha does not change the shared colour
            // constants.
            tint.a = Mathf.Clamp01(alpha);
            image.color = tint;
        }
        private static void Position(Image image, float x, float y)
        {
            image.rectTransform.anchoredPosition = new Vector2(x, -y);
        }
        private static void Turn(Image image, float angle)
        {
            image.rectTransform.localRotation = Quaternion.Euler(0f, 0f, angle);
        }
        private void Update()
        {
            // The clock pauses while the lobby is hidden; unscaled time keeps it running when
            // Time.timeScale is zero.
            if (lobby == null || !lobby.IsVisible) return;
            clock += Time.unscaledDeltaTime;
            ApplyPose();
        }
        private void ApplyPose()
        {
            // A null aura means Install has not finished, which is the case during the OnEnable
            // call triggered by AddComponent.
            if (aura == null) return;
            float cycle = mode == 0 ? 3.8f : mode == 1 ? 2.8f : 4.8f;
            float phase = clock * Mathf.PI * 2f / cycle;
            // Eases 0 to 1 and back each cycle; in mode 0 (cycle 3.8) the clock at 1.9 s gives
            // phase π, so wave is 1.
            float wave = 0.5f - 0.5f * Mathf.Cos(phase);
            Color tint = mode == 0 ? Gold : mode == 1 ? Rose : Blue;
            // The veils sway at half the cycle rate and mirror each other.
            Position(veilLeft, 32f + 2f * Mathf.Sin(phase * 0.5f), 83f + 3f * Mathf.Cos(phase * 0.5f));
            Position(veilRight, 98f - 2f * Mathf.Sin(phase * 0.5f), 82f - 3f * Mathf.Cos(phase * 0.5f));
            Turn(veilLeft, 4f * Mathf.Sin(phase * 0.5f));
            Turn(veilRight, -5f * Mathf.Cos(phase * 0.5f));
            Tint(veilLeft, tint, 0.21f + 0.07f * wave); Tint(veilRight, tint, 0.17f + 0.06f * (1f - wave)); Tint(aura, tint, 0.08f + 0.045f * wave); Tint(footGlow, tint, 0.16f + 0.12f * wave);
            if (mode == 0)
            {
                Position(subject, 65f, 84f - 2.8f * Mathf.Sin(phase));
                Turn(floorRing, clock * 9f); Tint(floorRing, Gold, 0.2f + 0.12f * wave);
                floorRing.rectTransform.localScale = Vector3.one * (1f + 0.035f * Mathf.Sin(phase));
                // Raising to the fourth power sharpens the twinkle peaks, and each jewel is offset
                // by 1.7 rad; alpha ranges from 0.04 to 0.59.
                for (int i = 0; i < 3; i++) { float tw = Mathf.Pow(0.5f + 0.5f * Mathf.Sin(phase + i * 1.7f), 4f); Tint(sparks[i], Gold, 0.04f + 0.55f * tw); }
            }
            else if (mode == 1)
            {
                // The two sand scales always sum to 1.36; at phase 0 the upper is 0.90 and the
                // lower is 0.46.
                upperSand.rectTransform.localScale = new Vector3(1f, 0.68f + 0.22f * Mathf.Cos(phase), 1f);
                lowerSand.rectTransform.localScale = new Vector3(1f, 0.68f - 0.22f * Mathf.Cos(phase), 1f);
                Tint(upperSand, Color.white, 0.72f); Tint(lowerSand, Color.white, 0.72f);
                Turn(backRing, clock * 18f); Tint(backRing, Rose, 0.43f);
                Turn(floorRing, -clock * 12f); Tint(floorRing, Rose, 0.36f + 0.08f * wave);
                // Each stream grain falls from y 74.6 to 101.9 every 0.82 s, the two half a period
                // apart; sin(nπ) fades it in and out.
                for (int i = 0; i < 2; i++) { float n = Mathf.Repeat(clock / 0.82f + i * 0.5f, 1f); Position(sparks[i], 65f + 0.5f * Mathf.Sin(n * Mathf.PI * 2f), 74.6f + n * 27.3f); Tint(sparks[i], new Color(1f, 0.87f, 0.96f), Mathf.Sin(n * Mathf.PI) * 0.9f); }
            }
            else
            {
                Position(subject, 65f, 95f - 1.1f * Mathf.Sin(phase));
                if (lotusFrames != null)
                {
                    // Repeat keeps the fraction below 1, so the index stays between 0 and 31; a
                    // clock of 2.4 gives 0.5 × 32, which is frame 16.
                    int frame = Mathf.FloorToInt(Mathf.Repeat(clock / 4.8f, 1f) * lotusFrames.Length);
                    // The sprite is assigned only when the frame index changes.
                    if (frame != lotusFrame)
                    {
                        lotusFrame = frame;
                        subject.sprite = lotusFrames[frame];
                    }
                }
                // The two ripples run half a period apart, grow from 0.45 to 1.21 scale over 3.2
                // s, and reach a peak alpha of 0.38 midway.
                Ripple(floorRing, Mathf.Repeat(clock / 3.2f, 1f)); Ripple(waterRing, Mathf.Repeat(clock / 3.2f + 0.5f, 1f));
            }
            for (int i = 4; i < 6; i++)
            {
                // The mote period is the cycle plus 0.8 s; each mote rises from y 131 to 70 with a
                // 3-unit sideways wobble.
                float t = Mathf.Repeat(clock / (cycle + 0.8f) + (i - 4) * 0.5f, 1f);
                Position(sparks[i], 38 + (i - 4) * 51 + 3f * Mathf.Sin(t * Mathf.PI * 2f), 131f - t * 61f);
                Tint(sparks[i], tint, Mathf.Sin(t * Mathf.PI) * (mode == 2 ? 0.45f : 0.55f));
            }
        }
        private static void Ripple(Image image, float t)
        {
            image.rectTransform.localScale = Vector3.one * (0.45f + 0.76f * t);
            Tint(image, Blue, Mathf.Sin(t * Mathf.PI) * 0.38f);
        }
        /// <summary>
        /// Both handlers reset the clock and the frame marker, then pose at once, so a card never
        /// shows a mid-cycle pose left over from before.
        /// </summary>
        private void OnEnable() { clock = 0f; lotusFrame = -1; ApplyPose(); }
        private void OnDisable() { clock = 0f; lotusFrame = -1; ApplyPose(); }
    }
}
