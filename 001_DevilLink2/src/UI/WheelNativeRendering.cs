/*
 * Replaces chosen Image components under a LuckyWheelScreen with plain Images that use sprites
 * from Resources. Install adds a WheelNativeRendering marker first, so a repeat call does nothing.
 * Images of unmapped types, images under a PopupHeader and images whose sprites fail to load keep
 * their original component. Each replacement keeps the old raycast, enabled and maskable settings,
 * its Shadow and Outline effects and any Selectable that targeted it. The daily panel also gets
 * WheelNativePanelColumns, which lays five sliced column images across it and lays them out again
 * when its size changes.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public sealed class WheelNativeRendering : MonoBehaviour
    {
        const string Root = "WheelNative/";
        static Sprite Load(string name) => Resources.Load<Sprite>(Root + name);

        public static void Install(LuckyWheelScreen wheel)
        {
            if (wheel.GetComponent<WheelNativeRendering>()) return;
            wheel.gameObject.AddComponent<WheelNativeRendering>();
            // Passing true includes inactive children.
            foreach (Image old in wheel.GetComponentsInChildren<Image>(true))
            {
                if (old.GetComponentInParent<PopupHeader>(true)) continue;
                Sprite sprite = null;
                bool dailyPanel = old is DailyPanelImage;
                bool dailyClaim = old is DailyClaimImage;
                if (dailyPanel)
                {
                    // All five column sprites are checked here because WheelNativePanelColumns
                    // loads them later without any check.
                    if (Enumerable.Range(0, 5).Any(i => !Load("PanelColumn" + i))) { Debug.LogError("Wheel native panel columns missing; original retained."); continue; }
                    sprite = Load("Transparent");
                }
                else if (dailyClaim)
                {
                    // The pressed and disabled sprites are checked up front; the normal sprite is
                    // checked after the branch along with every other choice.
                    if (!Load("ConfirmPressed") || !Load("ConfirmDisabled")) { Debug.LogError("Wheel native confirm states missing; original retained."); continue; }
                    sprite = Load("ConfirmNormal");
                }
                else if (old is WheelSpinOrnament) sprite = Resources.Load<Sprite>("WheelOrnaments/Spin_Ornament_Ornate");
                else if (old.GetType().Name == "WheelPointerGraphic") sprite = Resources.Load<Sprite>("WheelOrnaments/Wheel_Pointer_Ornate_R12");
                else if (old is RoundedPanel)
                {
                    UIGradient gradient = old.GetComponent<UIGradient>();
                    if (old.name == "Spin") sprite = Load("SpinFace");
                    else if (old.color.a == 0f && (!gradient || !gradient.enabled)) sprite = Load("Transparent");
                    else if (old.name == "InventoryBacking") sprite = Load("Inventory");
                    else
                    {
                        // Hidden unmapped faces are skipped quietly; visible ones log a warning.
                        // Both keep the original.
                        if (!VisibleBelowRoot(old.transform, wheel)) continue;
                        Debug.LogWarning("Wheel native rendering: unmapped custom face kept as fallback: " + old.name);
                        continue;
                    }
                }
                else continue;
                if (!sprite) { Debug.LogError("Wheel native sprite unavailable; original retained: " + old.name); continue; }
                GameObject go = old.gameObject;
                bool wasRaycast = old.raycastTarget, wasEnabled = old.enabled, wasMaskable = old.maskable;
                // Collected while old still exists, so the targetGraphic comparison can still
                // match it.
                var selectables = wheel.GetComponentsInChildren<Selectable>(true).Where(s => s.targetGraphic == old).ToArray();
                // Mesh effects are removed; shadows and outlines are re-added to the new image.
                var shadows = new System.Collections.Generic.List<ShadowData>();
                foreach (var effect in go.GetComponents<BaseMeshEffect>())
                {
                    // Outline derives from Shadow, so this test catches both; the Outline flag
                    // records which one to recreate.
                    if (effect is Shadow sd) shadows.Add(new ShadowData { Outline = effect is Outline, Color = sd.effectColor, Distance = sd.effectDistance, Alpha = sd.useGraphicAlpha, Enabled = sd.enabled });
                    Object.DestroyImmediate(effect);
                }
                // Destroyed immediately because a GameObject can hold only one Graphic, so a
                // deferred destroy would make AddComponent<Image> fail.
                Object.DestroyImmediate(old);
                Image image = go.AddComponent<Image>();
                image.sprite = sprite; image.color = Color.white; image.material = null;
                image.maskable = wasMaskable; image.enabled = wasEnabled; image.raycastTarget = wasRaycast;
                foreach (var sd in shadows)
                {
                    Shadow effect = sd.Outline ? go.AddComponent<Outline>() : go.AddComponent<Shadow>();
                    effect.effectColor = sd.Color; effect.effectDistance = sd.Distance; effect.useGraphicAlpha = sd.Alpha; effect.enabled = sd.Enabled;
                }
                foreach (var selectable in selectables) selectable.targetGraphic = image;
                if (dailyPanel) go.AddComponent<WheelNativePanelColumns>();
                if (dailyClaim)
                {
                    foreach (Selectable selectable in selectables)
                    {
                        UnityEngine.Sprite pressed = Load("ConfirmPressed");
                        UnityEngine.Sprite disabled = Load("ConfirmDisabled");
                        selectable.transition = Selectable.Transition.SpriteSwap;
                        // If a state sprite fails to load, that state falls back to the normal
                        // sprite.
                        selectable.spriteState = new UnityEngine.UI.SpriteState { highlightedSprite = sprite, selectedSprite = sprite, pressedSprite = pressed ? pressed : sprite, disabledSprite = disabled ? disabled : sprite };
                    }
                }
            }
        }
        /// <summary>
        /// Walks from t up to the wheel's root without checking the root itself. Any inactive
        /// object on the way means hidden, except the result panel, which counts as visible even
        /// when inactive.
        /// </summary>
        static bool VisibleBelowRoot(Transform t, LuckyWheelScreen wheel)
        {
            for (; t && t != wheel.transform; t = t.parent)
                if (t != wheel.ResultPanel.transform && !t.gameObject.activeSelf) return false;
            return true;
        }
        sealed class ShadowData { public bool Outline, Alpha, Enabled; public Color Color; public Vector2 Distance; }
    }
    public sealed class WheelNativePanelColumns : MonoBehaviour
    {
        readonly Image[] columns = new Image[5];
        Vector2 size;
        void Awake()
        {
            for (int i = 0; i < 5; i++)
            {
                RectTransform rt = UIBuilder.Rect("NativePanelColumn" + i, transform, 0, 0, 1, 1);
                Image image = rt.gameObject.AddComponent<Image>();
                image.sprite = Resources.Load<Sprite>("WheelNative/PanelColumn" + i);
                image.type = Image.Type.Sliced; image.pixelsPerUnitMultiplier = 5; image.color = Color.white; image.material = null; image.raycastTarget = false;
                columns[i] = image;
            }
            Arrange();
        }
        /// <summary>
        /// Layout runs again only when the rect size changes.
        /// </summary>
        void LateUpdate() { if (size != ((RectTransform)transform).rect.size) Arrange(); }
        void Arrange()
        {
            size = ((RectTransform)transform).rect.size;
            // 112 by 88 is the size at which scale reaches 1, and scale never goes above 1.
            // Example: a 56 by 88 rect gives scale 0.5, so columns are 20 wide and the separator
            // is 16.
            float scale = Mathf.Min(1, Mathf.Min(size.x / 112, size.y / 88));
            float columnWidth = 40 * scale, separatorWidth = 32 * scale;
            // Column edges: an outer column at each side, a separator centred in the middle and
            // filler columns between them. Example: 200 wide gives edges 0, 40, 84, 116, 160, 200
            // and widths 40, 44, 32, 44, 40, while 112 wide leaves both fillers with zero width.
            float[] x = { 0, columnWidth, (size.x - separatorWidth) / 2, (size.x + separatorWidth) / 2, size.x - columnWidth, size.x };
            for (int i = 0; i < 5; i++) UIBuilder.Place(columns[i].rectTransform, x[i], 0, x[i + 1] - x[i], size.y);
        }
    }
}
