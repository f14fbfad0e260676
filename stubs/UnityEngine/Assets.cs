// Stand-in for Unity's assets and canvas components: Sprite, Texture2D, Material, Shader, Font,
// AudioClip, AudioSource (keeps its clip, volume and playing state; no sound), Canvas,
// CanvasGroup, CanvasRenderer, Camera and RectTransformUtility for screen-space overlay canvases.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Texture : Object { public int width { get; protected set; } public int height { get; protected set; } }
    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }
    public enum SpriteMeshType { FullRect, Tight }
    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100;
        public Vector4 border { get; private set; }
        /// <summary>
        /// Always an empty Bounds in this stub, whereas Unity computes the sprite's bounds from its
        /// rect, pivot and pixels per unit.
        /// </summary>
        public Bounds bounds => new Bounds();
        /// <summary>
        /// extrude and meshType are ignored here, while Unity uses them to build the sprite's mesh.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border };
    }
    public struct Bounds { }
    /// <summary>
    /// Find returns a new shader for any name in this stub, while Unity returns null when no shader
    /// has that name; isSupported is always true.
    /// </summary>
    public sealed class Shader : Object { public bool isSupported => true; public static Shader Find(string name) => new Shader { name = name }; }
    public class Material : Object
    {
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source) { shader = source.shader; }
    }
    public sealed class Font : Object { public Font() { } public Font(string name) { this.name = name; } }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }

    public sealed class AudioClip : Object
    {
        public float length { get; private set; }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) => new AudioClip { name = name, length = (float)lengthSamples / Math.Max(1, frequency) };
    }
    /// <summary>Plays nothing, but keeps its clip, volume and playing state; a clip ends after its length unless looping.</summary>
    public sealed class AudioSource : Behaviour
    {
        [NonSerialized] double endsAt = double.NaN;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;
        public bool loop { get; set; }
        public bool mute { get; set; }
        public bool playOnAwake { get; set; } = true;
        public int priority { get; set; } = 128;
        public float time { get; set; }
        public bool isPlaying => !double.IsNaN(endsAt) && (loop || Time.realtimeSinceStartupAsDouble < endsAt);
        public void Play() { if (clip) endsAt = Time.realtimeSinceStartupAsDouble + clip.length; }
        public void Stop() => endsAt = double.NaN;
        /// <summary>
        /// Pause clears the playing state just as Stop does, so a later Play starts the clip over;
        /// Unity's Pause keeps the position for UnPause.
        /// </summary>
        public void Pause() => endsAt = double.NaN;
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    /// <summary>
    /// main is always null here, unlike Unity, which returns the enabled camera tagged MainCamera;
    /// WorldToScreenPoint gives the point back unchanged instead of projecting it.
    /// </summary>
    public sealed class Camera : Behaviour { public static Camera main => null; public Vector3 WorldToScreenPoint(Vector3 p) => p; }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        public delegate void WillRenderCanvases();
        public static event WillRenderCanvases willRenderCanvases;
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public int sortingOrder { get; set; }
        public float scaleFactor { get; set; } = 1;
        public float referencePixelsPerUnit { get; set; } = 100;
        public bool isRootCanvas => !transform.parent || !transform.parent.GetComponentInParent<Canvas>(true);
        public Canvas rootCanvas { get { var c = this; for (var t = transform.parent; t != null; t = t.parent) { var p = t.GetComponent<Canvas>(); if (p) c = p; } return c; } }
        /// <summary>A root overlay canvas covers the screen, as the engine drives it.</summary>
        internal void DriveRoot()
        {
            if (!isRootCanvas || renderMode != RenderMode.ScreenSpaceOverlay || !(transform is RectTransform rect)) return;
            rect.anchorMin = rect.anchorMax = Vector2.zero; rect.pivot = new Vector2(0.5f, 0.5f);
            rect.localScale = new Vector3(scaleFactor, scaleFactor, scaleFactor);
            rect.sizeDelta = new Vector2(Screen.width / scaleFactor, Screen.height / scaleFactor);
            rect.anchoredPosition = new Vector2(Screen.width / 2f, Screen.height / 2f);
        }
        void OnEnable() => DriveRoot();
        public static void ForceUpdateCanvases() => SendWillRenderCanvases();
        internal static void SendWillRenderCanvases()
        {
            foreach (var canvas in EngineLoop.AllObjects<Canvas>(false).ToArray()) if (canvas.enabled) canvas.DriveRoot();
            willRenderCanvases?.Invoke();
            UI.CanvasUpdate.Rebuild();
        }
    }

    public sealed class CanvasGroup : Behaviour
    {
        float m_Alpha = 1; bool m_Interactable = true, m_BlocksRaycasts = true, m_IgnoreParentGroups;
        public float alpha { get => m_Alpha; set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable { get => m_Interactable; set { if (m_Interactable == value) return; m_Interactable = value; Notify(); } }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set { if (m_BlocksRaycasts == value) return; m_BlocksRaycasts = value; Notify(); } }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set { m_IgnoreParentGroups = value; Notify(); } }
        /// <summary>
        /// Whether every enabled group on t and above allows something, stopping after one that
        /// ignores its parents.
        /// </summary>
        internal static bool Allow(Transform t, Func<CanvasGroup, bool> allows)
        {
            for (; t != null; t = t.parent)
                foreach (var g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!allows(g)) return false;
                    if (g.ignoreParentGroups) return true;
                }
            return true;
        }
        void Notify() { foreach (var s in GetComponentsInChildren<EventSystems.UIBehaviour>(true)) s.CanvasGroupChanged(); }
        void OnEnable() => Notify();
        void OnDisable() => Notify();
    }

    public sealed class CanvasRenderer : Component
    {
        Color color = Color.white;
        public void SetColor(Color value) => color = value;
        public Color GetColor() => color;
        public void Clear() { }
    }

    public static class RectTransformUtility
    {
        /// <summary>On an overlay canvas, screen points are the canvas's world points.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        { localPoint = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0)); return true; }
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => cam ? (Vector2)cam.WorldToScreenPoint(worldPoint) : new Vector2(worldPoint.x, worldPoint.y);
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam = null)
        { ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var p); return rect.rect.Contains(p); }
    }
}

namespace UnityEngine.Sprites
{
    public static class DataUtility
    {
        /// <summary>The sprite's rect in its texture's UV space (x, y, z, w = left, bottom, right, top).</summary>
        public static Vector4 GetOuterUV(Sprite sprite)
        {
            if (!sprite || !sprite.texture || sprite.texture.width == 0 || sprite.texture.height == 0) return new Vector4(0, 0, 1, 1);
            var r = sprite.rect; float w = sprite.texture.width, h = sprite.texture.height;
            return new Vector4(r.xMin / w, r.yMin / h, r.xMax / w, r.yMax / h);
        }
    }
}
