// Stand-in for UnityEngine.EventSystems: UIBehaviour, the pointer event data and handler
// interfaces, and an EventSystem that delivers a pointer down, up and click to the first object
// up the hierarchy that handles each, as the engine's ExecuteEvents does.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnCanvasGroupChanged() { }
        internal void CanvasGroupChanged() => OnCanvasGroupChanged();
        public virtual bool IsActive() => isActiveAndEnabled;
    }

    public class BaseEventData { protected readonly EventSystem eventSystem; public bool used { get; private set; } public BaseEventData(EventSystem eventSystem) { this.eventSystem = eventSystem; } public void Use() => used = true; }
    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
        public InputButton button { get; set; }
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
        public Vector2 delta { get; set; }
        public int clickCount { get; set; }
        public float clickTime { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject rawPointerPress { get; set; }
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    /// <summary>
    /// Casts no rays: hits are found by scanning every Graphic in TopAt, whatever raycasters exist,
    /// unlike the engine, where each canvas's raycaster finds them.
    /// </summary>
    public abstract class BaseRaycaster : UIBehaviour { }
    public class BaseInputModule : UIBehaviour { }
    /// <summary>
    /// Reads no input: pointer events come only from Click, unlike the engine's module, which polls
    /// mouse, touch and keys each frame.
    /// </summary>
    public class StandaloneInputModule : BaseInputModule { }

    /// <summary>
    /// Click and Unreachable have no counterpart in the engine's EventSystem, which gets pointer
    /// events only from its input module.
    /// </summary>
    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current => systems.FirstOrDefault();
        protected override void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }

        /// <summary>
        /// Why a pointer cannot reach target, or null: it must be active, and at some point of its
        /// rect the topmost raycast target must be it, inside it or above it in the hierarchy.
        /// </summary>
        public static string Unreachable(GameObject target)
        {
            if (!target || !target.activeInHierarchy) return "not active";
            var hit = Hit(target);
            if (!hit) return "no raycast target";
            if (Within(hit, target)) return null;
            var parts = new List<string>(); for (var t = hit.transform; t != null; t = t.parent) parts.Insert(0, t.name);
            return "covered by " + string.Join("/", parts);
        }
        static bool Within(GameObject hit, GameObject target) => hit.transform.IsChildOf(target.transform) || target.transform.IsChildOf(hit.transform);
        static bool Blocked(Transform t) => !CanvasGroup.Allow(t, g => g.blocksRaycasts);
        /// <summary>The topmost raycast target at point: later in the hierarchy draws above, a higher canvas sorting order above that.</summary>
        static GameObject TopAt(Vector2 point)
        {
            int index = 0; Graphic top = null; int topOrder = int.MinValue, topIndex = -1;
            foreach (var g in EngineLoop.AllObjects<Graphic>(false))
            {
                index++;
                if (!g.isActiveAndEnabled || !g.raycastTarget || Blocked(g.transform) || !RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, point)) continue;
                var canvas = g.canvas; int order = canvas ? canvas.rootCanvas.sortingOrder : 0;
                if (order > topOrder || order == topOrder && index > topIndex) { top = g; topOrder = order; topIndex = index; }
            }
            return top ? top.gameObject : null;
        }
        /// <summary>
        /// What a tap on target hits, trying its centre and then a grid over its rect: the first
        /// point whose hit passes the tap to target's own handler, else the first inside target,
        /// else whatever covers its centre.
        /// </summary>
        static GameObject Hit(GameObject target)
        {
            var own = target.GetComponentsInChildren<Graphic>().FirstOrDefault(g => g.raycastTarget) ?? target.GetComponentInParent<Graphic>();
            var rect = own ? own.rectTransform : target.transform as RectTransform;
            if (!rect) return null;
            var handler = Handler<IPointerClickHandler>(target) ?? Handler<IPointerDownHandler>(target);
            var r = rect.rect; GameObject first = null, inside = null;
            var points = new List<Vector2> { r.center };
            for (int y = 1; y < 4; y++) for (int x = 1; x < 8; x++) points.Add(new Vector2(r.xMin + r.width * x / 8, r.yMin + r.height * y / 4));
            foreach (var local in points)
            {
                var hit = TopAt(rect.TransformPoint(local));
                first = first ?? hit;
                if (!hit || !Within(hit, target)) continue;
                inside = inside ?? hit;
                if (handler == null || (Handler<IPointerDownHandler>(hit) ?? Handler<IPointerClickHandler>(hit)) == handler) return hit;
            }
            return inside ?? first;
        }
        /// <summary>A pointer down, up and click at target, each going to the first handler up the hierarchy.</summary>
        public static void Click(GameObject target)
        {
            target = Hit(target) ?? target;
            var rect = target.transform as RectTransform; Vector3 p = rect ? rect.TransformPoint(rect.rect.center) : target.transform.position;
            var data = new PointerEventData(current) { button = PointerEventData.InputButton.Left, position = p, pressPosition = p, pointerEnter = target, rawPointerPress = target, clickCount = 1, clickTime = Time.unscaledTime };
            Execute<IPointerEnterHandler>(target, h => h.OnPointerEnter(data));
            var pressed = Execute<IPointerDownHandler>(target, h => h.OnPointerDown(data));
            var clickHandler = Handler<IPointerClickHandler>(target);
            data.pointerPress = pressed ?? clickHandler;
            if (data.pointerPress) Execute<IPointerUpHandler>(data.pointerPress, h => h.OnPointerUp(data));
            if (clickHandler && (pressed == null || pressed == clickHandler)) Execute<IPointerClickHandler>(clickHandler, h => h.OnPointerClick(data));
            Execute<IPointerExitHandler>(target, h => h.OnPointerExit(data));
        }
        static GameObject Handler<T>(GameObject target) where T : class
        {
            for (var t = target.transform; t != null; t = t.parent)
                if (t.gameObject.GetComponents<T>().Any(h => !(h is Behaviour b) || b.isActiveAndEnabled)) return t.gameObject;
            return null;
        }
        static GameObject Execute<T>(GameObject target, Action<T> call) where T : class
        {
            var handler = target ? Handler<T>(target) : null;
            if (!handler) return null;
            foreach (var h in handler.GetComponents<T>())
                if (!(h is Behaviour b) || b.isActiveAndEnabled)
                    try { call(h); } catch (Exception error) { Debug.LogException(error); }
            return handler;
        }
    }
}
