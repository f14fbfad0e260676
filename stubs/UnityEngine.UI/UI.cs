// Stand-in for UnityEngine.UI: graphics (meshes are built into a VertexHelper but not drawn),
// Image, Text with a plain glyph-width estimate for preferred sizes, Selectable, Button, Slider,
// InputField, ScrollRect, masks, mesh effects, CanvasScaler, GraphicRaycaster and AspectRatioFitter.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct UIVertex
    {
        public Vector3 position, normal; public Vector4 tangent; public Color32 color; public Vector4 uv0, uv1, uv2;
    }

    public sealed class VertexHelper : IDisposable
    {
        readonly List<UIVertex> vertices = new List<UIVertex>(); readonly List<int> indices = new List<int>();
        public int currentVertCount => vertices.Count;
        public void Clear() { vertices.Clear(); indices.Clear(); }
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0, normal = new Vector3(0, 0, -1), tangent = new Vector4(1, 0, 0, -1) });
        public void AddVert(UIVertex v) => vertices.Add(v);
        public void AddTriangle(int a, int b, int c)
        {
            // Unity's VertexHelper.AddTriangle stores the indices without checking them; this stub
            // throws ArgumentOutOfRangeException when an index is negative or not below
            // currentVertCount.
            if (a < 0 || b < 0 || c < 0 || a >= vertices.Count || b >= vertices.Count || c >= vertices.Count) throw new ArgumentOutOfRangeException("index", "Triangle index outside the vertices.");
            indices.Add(a); indices.Add(b); indices.Add(c);
        }
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = vertices[i];
        public void SetUIVertex(UIVertex vertex, int i) => vertices[i] = vertex;
        public void Dispose() => Clear();
    }

    public interface IMeshModifier { void ModifyMesh(VertexHelper vh); }

    /// <summary>Rebuilds the meshes of graphics marked dirty, after Canvas.willRenderCanvases.</summary>
    internal static class CanvasUpdate
    {
        internal static readonly HashSet<Graphic> dirty = new HashSet<Graphic>();
        static readonly VertexHelper helper = new VertexHelper();
        internal static void Rebuild()
        {
            var batch = dirty.ToArray(); dirty.Clear();
            foreach (var g in batch) if (g && g.IsActive()) { try { g.Rebuild(helper); } catch (Exception error) { Debug.LogException(error, g); } }
        }
    }

    [DisallowMultipleComponent, RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer)), ExecuteAlways]
    public abstract class Graphic : UIBehaviour
    {
        static Material defaultMaterialInstance;
        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;
        public static Material defaultGraphicMaterial => defaultMaterialInstance ?? (defaultMaterialInstance = new Material(Shader.Find("UI/Default")));
        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public virtual Material defaultMaterial => defaultGraphicMaterial;
        public virtual Material material { get => m_Material ? m_Material : defaultMaterial; set { m_Material = value; SetMaterialDirty(); } }
        public virtual Texture mainTexture => null;
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
        public Canvas canvas => GetComponentInParent<Canvas>(true);
        [NonSerialized] internal int vertexCount;
        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetVerticesDirty() { if (gameObject != null) CanvasUpdate.dirty.Add(this); }
        /// <summary>
        /// Empty in this stub: a material change queues no rebuild, whereas Unity registers the
        /// graphic for a material update.
        /// </summary>
        public virtual void SetMaterialDirty() { }
        /// <summary>The rect itself: an overlay canvas at scale 1 needs no pixel snapping.</summary>
        public Rect GetPixelAdjustedRect() => rectTransform.rect;
        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnRectTransformDimensionsChange() { SetVerticesDirty(); }
        internal void Rebuild(VertexHelper vh)
        {
            vh.Clear(); OnPopulateMesh(vh);
            foreach (var modifier in GetComponents<IMeshModifier>()) if (!(modifier is Behaviour b) || b.enabled) modifier.ModifyMesh(vh);
            vertexCount = vh.currentVertCount;
        }
        /// <summary>The plain quad of the rect in the graphic's colour.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform.rect; Color32 c = color; vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), c, new Vector2(0, 0)); vh.AddVert(new Vector3(r.xMin, r.yMax), c, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), c, new Vector2(1, 1)); vh.AddVert(new Vector3(r.xMax, r.yMin), c, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2); vh.AddTriangle(2, 3, 0);
        }
        /// <summary>
        /// The colour is written to the CanvasRenderer at once; duration and ignoreTimeScale are
        /// ignored, whereas Unity tweens the colour over the duration.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { var r = canvasRenderer; if (r) r.SetColor(useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, r.GetColor().a)); }
        /// <summary>
        /// useRGB is ignored here, so RGB always changes; in Unity, passing false for useRGB leaves
        /// the RGB channels as they are.
        /// </summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB) => CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha);
    }

    public abstract class MaskableGraphic : Graphic
    {
        [SerializeField] bool m_Maskable = true;
        public bool maskable { get => m_Maskable; set => m_Maskable = value; }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public enum FillMethod { Horizontal, Vertical, Radial90, Radial180, Radial360 }
        [SerializeField] Sprite m_Sprite; [NonSerialized] Sprite m_OverrideSprite;
        [SerializeField] Type m_Type; [SerializeField] bool m_PreserveAspect, m_FillCenter = true;
        [SerializeField] FillMethod m_FillMethod = FillMethod.Radial360; [SerializeField] float m_FillAmount = 1, m_PixelsPerUnitMultiplier = 1; [SerializeField] int m_FillOrigin;
        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite ? m_OverrideSprite : m_Sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        public Type type { get => m_Type; set { m_Type = value; SetVerticesDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { m_PreserveAspect = value; SetVerticesDirty(); } }
        public bool fillCenter { get => m_FillCenter; set { m_FillCenter = value; SetVerticesDirty(); } }
        public FillMethod fillMethod { get => m_FillMethod; set { m_FillMethod = value; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
        public int fillOrigin { get => m_FillOrigin; set { m_FillOrigin = value; SetVerticesDirty(); } }
        public float pixelsPerUnitMultiplier { get => m_PixelsPerUnitMultiplier; set => m_PixelsPerUnitMultiplier = Mathf.Max(0.01f, value); }
        /// <summary>
        /// The divisor is fixed at 100, whereas Unity divides by the canvas's
        /// referencePixelsPerUnit. Example: a sprite at 200 pixels per unit with multiplier 1 gives
        /// 2.
        /// </summary>
        public float pixelsPerUnit => (overrideSprite ? overrideSprite.pixelsPerUnit : 100) / 100f * m_PixelsPerUnitMultiplier;
        public override Texture mainTexture => overrideSprite ? overrideSprite.texture : null;
        /// <summary>
        /// Every image type gets the plain quad with 0 to 1 UVs. The only change is the horizontal
        /// fill's clamp of x. Unity builds sliced, tiled and radial meshes, uses the sprite's UVs
        /// and honours preserveAspect.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            base.OnPopulateMesh(vh);
            if (m_Type != Type.Filled || m_FillMethod != FillMethod.Horizontal) return;
            // A horizontal fill keeps the left (or right) share of the quad.
            var r = rectTransform.rect; float cut = r.xMin + r.width * m_FillAmount;
            var v = new UIVertex();
            for (int i = 0; i < vh.currentVertCount; i++) { vh.PopulateUIVertex(ref v, i); if (v.position.x > cut) v.position.x = cut; vh.SetUIVertex(v, i); }
        }
    }

    public sealed class TextGenerator
    {
        public float GetPreferredWidth(string text, TextGenerationSettings settings) => TextMetrics.Width(text, settings.fontSize, settings.fontStyle, settings.richText) * settings.scaleFactor;
        public float GetPreferredHeight(string text, TextGenerationSettings settings) => TextMetrics.Height(text, settings) * settings.scaleFactor;
    }
    public struct TextGenerationSettings
    {
        public Font font; public Color color; public int fontSize; public float lineSpacing; public bool richText; public float scaleFactor; public FontStyle fontStyle;
        public TextAnchor textAnchor; public bool alignByGeometry, resizeTextForBestFit; public int resizeTextMinSize, resizeTextMaxSize; public bool updateBounds;
        public VerticalWrapMode verticalOverflow; public HorizontalWrapMode horizontalOverflow; public Vector2 generationExtents, pivot; public bool generateOutOfBounds;
    }

    /// <summary>A plain estimate of glyph widths (a share of the font size per character) and of line height.</summary>
    public static class TextMetrics
    {
        static readonly Regex Tags = new Regex("</?(b|i|size|color|material|quad)(=[^>]*)?>", RegexOptions.IgnoreCase);
        public static float Glyph(char c)
        {
            if (" .,:;'!|il".IndexOf(c) >= 0) return 0.28f;
            if ("fjrtI()[]".IndexOf(c) >= 0) return 0.36f;
            if ("mwMW@".IndexOf(c) >= 0) return 0.86f;
            if (char.IsUpper(c) || char.IsDigit(c)) return 0.64f;
            if (c > 0x2E80) return 1f;
            return 0.52f;
        }
        public static string Plain(string text, bool rich) => rich ? Tags.Replace(text ?? "", "") : text ?? "";
        public static float LineWidth(string line, int size, FontStyle style) => line.Sum(Glyph) * size * (style == FontStyle.Bold || style == FontStyle.BoldAndItalic ? 1.06f : 1f);
        public static float Width(string text, int size, FontStyle style, bool rich) => Plain(text, rich).Split('\n').Select(l => LineWidth(l, size, style)).DefaultIfEmpty(0).Max();
        public static int Lines(string text, int size, FontStyle style, bool rich, float wrapWidth)
        {
            int count = 0;
            foreach (var paragraph in Plain(text, rich).Split('\n'))
            {
                if (wrapWidth <= 0) { count++; continue; }
                float line = 0; int lines = 1;
                foreach (var word in paragraph.Split(' '))
                {
                    float w = LineWidth(word, size, style), space = line > 0 ? LineWidth(" ", size, style) : 0;
                    if (line > 0 && line + space + w > wrapWidth) { lines++; line = w; } else line += space + w;
                }
                count += lines;
            }
            return count;
        }
        public static float Height(string text, TextGenerationSettings s)
        {
            float wrap = s.horizontalOverflow == HorizontalWrapMode.Wrap ? s.generationExtents.x : 0;
            return Lines(text, s.fontSize, s.fontStyle, s.richText, wrap) * s.fontSize * 1.15f * (s.lineSpacing == 0 ? 1 : s.lineSpacing);
        }
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] protected string m_Text = "";
        [SerializeField] Font m_Font; [SerializeField] int m_FontSize = 14, m_MinSize = 10, m_MaxSize = 40; [SerializeField] FontStyle m_FontStyle;
        [SerializeField] TextAnchor m_Alignment; [SerializeField] float m_LineSpacing = 1; [SerializeField] bool m_RichText = true, m_BestFit, m_AlignByGeometry;
        [SerializeField] HorizontalWrapMode m_HorizontalOverflow; [SerializeField] VerticalWrapMode m_VerticalOverflow;
        [NonSerialized] TextGenerator layoutGenerator;
        public virtual string text { get => m_Text; set { value = value ?? ""; if (m_Text == value) return; m_Text = value; SetVerticesDirty(); } }
        public Font font { get => m_Font; set { m_Font = value; SetAllDirty(); } }
        public int fontSize { get => m_FontSize; set { m_FontSize = value; SetVerticesDirty(); } }
        public FontStyle fontStyle { get => m_FontStyle; set { m_FontStyle = value; SetVerticesDirty(); } }
        public TextAnchor alignment { get => m_Alignment; set { m_Alignment = value; SetVerticesDirty(); } }
        public float lineSpacing { get => m_LineSpacing; set { m_LineSpacing = value; SetVerticesDirty(); } }
        public bool supportRichText { get => m_RichText; set { m_RichText = value; SetVerticesDirty(); } }
        public bool resizeTextForBestFit { get => m_BestFit; set { m_BestFit = value; SetVerticesDirty(); } }
        public int resizeTextMinSize { get => m_MinSize; set => m_MinSize = value; }
        public int resizeTextMaxSize { get => m_MaxSize; set => m_MaxSize = value; }
        public bool alignByGeometry { get => m_AlignByGeometry; set => m_AlignByGeometry = value; }
        public HorizontalWrapMode horizontalOverflow { get => m_HorizontalOverflow; set { m_HorizontalOverflow = value; SetVerticesDirty(); } }
        public VerticalWrapMode verticalOverflow { get => m_VerticalOverflow; set { m_VerticalOverflow = value; SetVerticesDirty(); } }
        /// <summary>
        /// Fixed at 1 here; Unity derives it from the canvas scale factor and the font.
        /// </summary>
        public float pixelsPerUnit => 1;
        public TextGenerator cachedTextGeneratorForLayout => layoutGenerator ?? (layoutGenerator = new TextGenerator());
        public TextGenerationSettings GetGenerationSettings(Vector2 extents) => new TextGenerationSettings
        {
            font = m_Font, color = color, fontSize = m_FontSize, lineSpacing = m_LineSpacing, richText = m_RichText, scaleFactor = 1, fontStyle = m_FontStyle, textAnchor = m_Alignment,
            alignByGeometry = m_AlignByGeometry, resizeTextForBestFit = m_BestFit, resizeTextMinSize = m_MinSize, resizeTextMaxSize = m_MaxSize,
            verticalOverflow = m_VerticalOverflow, horizontalOverflow = m_HorizontalOverflow, generationExtents = extents, pivot = rectTransform ? rectTransform.pivot : Vector2.zero
        };
        public virtual float preferredWidth => cachedTextGeneratorForLayout.GetPreferredWidth(m_Text, GetGenerationSettings(Vector2.zero));
        public virtual float preferredHeight => cachedTextGeneratorForLayout.GetPreferredHeight(m_Text, GetGenerationSettings(new Vector2(rectTransform.rect.width, 0)));
        /// <summary>
        /// Text yields an empty mesh here, whereas Unity builds glyph quads. Layout sizes come only
        /// from the TextMetrics estimate.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh) => vh.Clear();
    }

    [Serializable]
    public struct Navigation
    {
        [Flags] public enum Mode { None = 0, Horizontal = 1, Vertical = 2, Automatic = 3, Explicit = 4 }
        public Mode mode { get; set; }
        public static Navigation defaultNavigation => new Navigation { mode = Mode.Automatic };
    }
    [Serializable]
    public struct ColorBlock
    {
        public Color normalColor { get; set; } public Color highlightedColor { get; set; } public Color pressedColor { get; set; }
        public Color selectedColor { get; set; } public Color disabledColor { get; set; } public float colorMultiplier { get; set; } public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock => new ColorBlock
        {
            normalColor = new Color32(255, 255, 255, 255), highlightedColor = new Color32(245, 245, 245, 255), pressedColor = new Color32(200, 200, 200, 255),
            selectedColor = new Color32(245, 245, 245, 255), disabledColor = new Color32(200, 200, 200, 128), colorMultiplier = 1, fadeDuration = 0.1f
        };
    }
    [Serializable]
    public struct SpriteState { public Sprite highlightedSprite { get; set; } public Sprite pressedSprite { get; set; } public Sprite selectedSprite { get; set; } public Sprite disabledSprite { get; set; } }

    [ExecuteAlways, DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public enum Transition { None, ColorTint, SpriteSwap, Animation }
        protected enum SelectionState { Normal, Highlighted, Pressed, Selected, Disabled }
        [SerializeField] Navigation m_Navigation = Navigation.defaultNavigation;
        [SerializeField] Transition m_Transition = Transition.ColorTint;
        [SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] SpriteState m_SpriteState;
        [SerializeField] bool m_Interactable = true;
        [SerializeField] Graphic m_TargetGraphic;
        [NonSerialized] bool pointerInside, pointerDown;
        public Navigation navigation { get => m_Navigation; set => m_Navigation = value; }
        public Transition transition { get => m_Transition; set { m_Transition = value; Refresh(); } }
        public ColorBlock colors { get => m_Colors; set { m_Colors = value; Refresh(); } }
        public SpriteState spriteState { get => m_SpriteState; set { m_SpriteState = value; Refresh(); } }
        public Graphic targetGraphic { get => m_TargetGraphic; set { m_TargetGraphic = value; Refresh(); } }
        public Image image { get => m_TargetGraphic as Image; set => m_TargetGraphic = value; }
        public bool interactable { get => m_Interactable; set { if (m_Interactable == value) return; m_Interactable = value; Refresh(); } }
        /// <summary>Honours every enabled CanvasGroup above, up to one that ignores its parents.</summary>
        public virtual bool IsInteractable() => m_Interactable && CanvasGroup.Allow(transform, g => g.interactable);
        /// <summary>
        /// Selected is never returned, since this stub handles no select or deselect events;
        /// Unity's Selectable does and reports Selected for the selected object.
        /// </summary>
        protected SelectionState currentSelectionState => !IsInteractable() ? SelectionState.Disabled : pointerDown ? SelectionState.Pressed : pointerInside ? SelectionState.Highlighted : SelectionState.Normal;
        void Refresh() { if (isActiveAndEnabled) DoStateTransition(currentSelectionState, true); }
        protected override void OnCanvasGroupChanged() => Refresh();
        protected override void OnEnable() { base.OnEnable(); DoStateTransition(currentSelectionState, true); }
        protected override void OnDisable() { pointerDown = pointerInside = false; base.OnDisable(); }
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            if (!gameObject.activeInHierarchy) return;
            Color tint; Sprite sprite;
            switch (state)
            {
                case SelectionState.Highlighted: tint = m_Colors.highlightedColor; sprite = m_SpriteState.highlightedSprite; break;
                case SelectionState.Pressed: tint = m_Colors.pressedColor; sprite = m_SpriteState.pressedSprite; break;
                case SelectionState.Selected: tint = m_Colors.selectedColor; sprite = m_SpriteState.selectedSprite; break;
                case SelectionState.Disabled: tint = m_Colors.disabledColor; sprite = m_SpriteState.disabledSprite; break;
                default: tint = m_Colors.normalColor; sprite = null; break;
            }
            // The Animation transition does nothing here, whereas Unity sets the Animator
            // triggers.
            if (m_Transition == Transition.ColorTint && m_TargetGraphic) m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0 : m_Colors.fadeDuration, true, true);
            else if (m_Transition == Transition.SpriteSwap && image) image.overrideSprite = sprite;
        }
        public virtual void OnPointerDown(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; pointerDown = true; Refresh(); }
        public virtual void OnPointerUp(PointerEventData eventData) { if (eventData.button != PointerEventData.InputButton.Left) return; pointerDown = false; Refresh(); }
        public virtual void OnPointerEnter(PointerEventData eventData) { pointerInside = true; Refresh(); }
        public virtual void OnPointerExit(PointerEventData eventData) { pointerInside = false; Refresh(); }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick { get => m_OnClick; set => m_OnClick = value; }
        void Press() { if (!IsActive() || !IsInteractable()) return; m_OnClick.Invoke(); }
        public virtual void OnPointerClick(PointerEventData eventData) { if (eventData.button == PointerEventData.InputButton.Left) Press(); }
        public virtual void OnSubmit(BaseEventData eventData) => Press();
    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        [SerializeField] float m_MinValue, m_MaxValue = 1, m_Value;
        [SerializeField] RectTransform m_FillRect, m_HandleRect; [SerializeField] SliderEvent m_OnValueChanged = new SliderEvent();
        public float minValue { get => m_MinValue; set { m_MinValue = value; Set(m_Value, false); } }
        public float maxValue { get => m_MaxValue; set { m_MaxValue = value; Set(m_Value, false); } }
        public RectTransform fillRect { get => m_FillRect; set { m_FillRect = value; UpdateVisuals(); } }
        public RectTransform handleRect { get => m_HandleRect; set { m_HandleRect = value; UpdateVisuals(); } }
        public SliderEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public virtual float value { get => m_Value; set => Set(value, true); }
        public virtual void SetValueWithoutNotify(float input) => Set(input, false);
        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(m_MinValue, m_MaxValue), Mathf.Max(m_MinValue, m_MaxValue));
            if (m_Value == v) return;
            m_Value = v; UpdateVisuals();
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
        /// <summary>Left to right: the fill ends and the handle stands at the value's share of the track.</summary>
        void UpdateVisuals()
        {
            float n = Mathf.Approximately(m_MinValue, m_MaxValue) ? 0 : Mathf.InverseLerp(m_MinValue, m_MaxValue, m_Value);
            if (m_FillRect) { m_FillRect.anchorMin = Vector2.zero; m_FillRect.anchorMax = new Vector2(n, 1); }
            if (m_HandleRect) { m_HandleRect.anchorMin = new Vector2(n, 0); m_HandleRect.anchorMax = new Vector2(n, 1); }
        }
    }

    /// <summary>Typing sets text; the label shows it and onValueChanged follows.</summary>
    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }
        [SerializeField] Text m_TextComponent; [SerializeField] string m_Text = "";
        [SerializeField] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        public Text textComponent { get => m_TextComponent; set { m_TextComponent = value; UpdateLabel(); } }
        public OnChangeEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public string text
        {
            get => m_Text;
            set { value = value ?? ""; if (m_Text == value) return; m_Text = value; UpdateLabel(); m_OnValueChanged.Invoke(value); }
        }
        void UpdateLabel() { if (m_TextComponent) m_TextComponent.text = m_Text; }
        protected override void OnEnable() { base.OnEnable(); UpdateLabel(); }
    }

    /// <summary>
    /// No handler interfaces are implemented, so dragging, wheel scrolling, inertia and elastic or
    /// clamped movement never act; the position changes only through normalizedPosition or
    /// verticalNormalizedPosition.
    /// </summary>
    public class ScrollRect : UIBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }
        [Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }
        [SerializeField] RectTransform m_Content, m_Viewport; [SerializeField] bool m_Horizontal = true, m_Vertical = true, m_Inertia = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic; [SerializeField] float m_ScrollSensitivity = 1;
        [SerializeField] ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();
        public RectTransform content { get => m_Content; set => m_Content = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public bool inertia { get => m_Inertia; set => m_Inertia = value; }
        public MovementType movementType { get => m_MovementType; set => m_MovementType = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public Vector2 velocity { get; set; }
        public ScrollRectEvent onValueChanged { get => m_OnValueChanged; set => m_OnValueChanged = value; }
        public void StopMovement() => velocity = Vector2.zero;
        RectTransform View => m_Viewport ? m_Viewport : transform as RectTransform;
        /// <summary>The content's rect in the viewport's space.</summary>
        Rect ContentBounds()
        {
            var corners = new Vector3[4]; m_Content.GetWorldCorners(corners);
            var view = View; Vector2 a = view.InverseTransformPoint(corners[0]), b = view.InverseTransformPoint(corners[2]);
            return Rect.MinMaxRect(Mathf.Min(a.x, b.x), Mathf.Min(a.y, b.y), Mathf.Max(a.x, b.x), Mathf.Max(a.y, b.y));
        }
        float Get(int axis)
        {
            if (!m_Content) return 0;
            var c = ContentBounds(); var v = View.rect;
            if (c.size[axis] <= v.size[axis]) return v.min[axis] > c.min[axis] ? 1 : 0;
            return (v.min[axis] - c.min[axis]) / (c.size[axis] - v.size[axis]);
        }
        void Set(int axis, float value)
        {
            if (!m_Content) return;
            var c = ContentBounds(); var v = View.rect;
            float hidden = c.size[axis] - v.size[axis], target = v.min[axis] - value * hidden;
            var p = m_Content.localPosition; if (axis == 0) p.x += target - c.min[axis]; else p.y += target - c.min[axis];
            m_Content.localPosition = p;
            // The event fires on every set, so setting normalizedPosition fires it twice. Unity
            // raises onValueChanged from its LateUpdate when the content has moved.
            m_OnValueChanged.Invoke(normalizedPosition);
        }
        public float verticalNormalizedPosition { get => Get(1); set => Set(1, value); }
        public Vector2 normalizedPosition { get => new Vector2(Get(0), Get(1)); set { Set(0, value.x); Set(1, value.y); } }
    }

    /// <summary>
    /// Neither Mask nor RectMask2D clips anything here; Unity hides child graphics outside the
    /// mask.
    /// </summary>
    public class Mask : UIBehaviour { [SerializeField] bool m_ShowMaskGraphic = true; public bool showMaskGraphic { get => m_ShowMaskGraphic; set => m_ShowMaskGraphic = value; } }
    public class RectMask2D : UIBehaviour { public Vector4 padding { get; set; } }

    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public Graphic graphic => GetComponent<Graphic>();
        protected override void OnEnable() { base.OnEnable(); if (graphic) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic) graphic.SetVerticesDirty(); base.OnDisable(); }
        public abstract void ModifyMesh(VertexHelper vh);
    }
    public class Shadow : BaseMeshEffect
    {
        [SerializeField] Color m_EffectColor = new Color(0, 0, 0, 0.5f); [SerializeField] Vector2 m_EffectDistance = new Vector2(1, -1); [SerializeField] bool m_UseGraphicAlpha = true;
        public Color effectColor { get => m_EffectColor; set { m_EffectColor = value; if (graphic) graphic.SetVerticesDirty(); } }
        public Vector2 effectDistance { get => m_EffectDistance; set { m_EffectDistance = value; if (graphic) graphic.SetVerticesDirty(); } }
        public bool useGraphicAlpha { get => m_UseGraphicAlpha; set => m_UseGraphicAlpha = value; }
        /// <summary>Nothing is drawn, so the shadow copy of the mesh is not made.</summary>
        public override void ModifyMesh(VertexHelper vh) { }
    }
    /// <summary>
    /// Inherits the empty ModifyMesh, so no outline copies are added, whereas Unity adds four
    /// offset copies.
    /// </summary>
    public class Outline : Shadow { }

    [RequireComponent(typeof(Canvas)), ExecuteAlways, DisallowMultipleComponent]
    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public enum ScreenMatchMode { MatchWidthOrHeight, Expand, Shrink }
        public ScaleMode uiScaleMode { get; set; }
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
        public ScreenMatchMode screenMatchMode { get; set; }
        public float matchWidthOrHeight { get; set; }
        public float scaleFactor { get; set; } = 1;
        public float referencePixelsPerUnit { get; set; } = 100;
        /// <summary>Sets the canvas's scale factor from the screen, as the engine's scaler does.</summary>
        void Update()
        {
            var canvas = GetComponent<Canvas>(); if (!canvas) return;
            float factor = scaleFactor;
            // ConstantPhysicalSize keeps scaleFactor here, whereas Unity derives the factor from
            // Screen.dpi.
            if (uiScaleMode == ScaleMode.ScaleWithScreenSize && referenceResolution.x > 0 && referenceResolution.y > 0)
            {
                float sx = Screen.width / referenceResolution.x, sy = Screen.height / referenceResolution.y;
                factor = screenMatchMode == ScreenMatchMode.Expand ? Mathf.Min(sx, sy) : screenMatchMode == ScreenMatchMode.Shrink ? Mathf.Max(sx, sy)
                    : (float)Math.Pow(2, Mathf.Lerp((float)Math.Log2(sx), (float)Math.Log2(sy), matchWidthOrHeight));
            }
            canvas.scaleFactor = factor;
        }
    }
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster { }

    [RequireComponent(typeof(RectTransform)), ExecuteAlways, DisallowMultipleComponent]
    public class AspectRatioFitter : UIBehaviour
    {
        public enum AspectMode { None, WidthControlsHeight, HeightControlsWidth, FitInParent, EnvelopeParent }
        [SerializeField] AspectMode m_AspectMode; [SerializeField] float m_AspectRatio = 1;
        public AspectMode aspectMode { get => m_AspectMode; set { m_AspectMode = value; Fit(); } }
        public float aspectRatio { get => m_AspectRatio; set { m_AspectRatio = value; Fit(); } }
        protected override void OnEnable() { base.OnEnable(); Fit(); }
        void Update() => Fit();
        /// <summary>Drives the rect's size from the ratio, as the engine's fitter does.</summary>
        void Fit()
        {
            var rect = transform as RectTransform; if (!rect || !isActiveAndEnabled || m_AspectRatio <= 0) return;
            switch (m_AspectMode)
            {
                case AspectMode.WidthControlsHeight: rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.rect.width / m_AspectRatio); break;
                case AspectMode.HeightControlsWidth: rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.rect.height * m_AspectRatio); break;
                case AspectMode.FitInParent: case AspectMode.EnvelopeParent:
                    var parent = rect.parent as RectTransform; if (!parent) return;
                    Vector2 size = parent.rect.size, wanted = size;
                    bool widthLimited = size.y * m_AspectRatio < size.x;
                    if (widthLimited ^ (m_AspectMode == AspectMode.FitInParent)) wanted.y = size.x / m_AspectRatio; else wanted.x = size.y * m_AspectRatio;
                    rect.anchorMin = Vector2.zero; rect.anchorMax = Vector2.one; rect.anchoredPosition = Vector2.zero; rect.sizeDelta = wanted - size;
                    break;
            }
        }
    }
}
