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
        public bool IsDestroyed() => this == null;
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
        public int pointerId { get; set; }
        public GameObject pointerPress { get; set; }
        public GameObject pointerEnter { get; set; }
        public GameObject rawPointerPress { get; set; }
        public Camera pressEventCamera => null;
        public Camera enterEventCamera => null;
    }
    public interface IEventSystemHandler { }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }

    public abstract class BaseRaycaster : UIBehaviour { }
    public class BaseInputModule : UIBehaviour { }
    public class StandaloneInputModule : BaseInputModule { }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> systems = new List<EventSystem>();
        public static EventSystem current { get => systems.FirstOrDefault(); set { if (value == null) return; systems.Remove(value); systems.Insert(0, value); } }
        public GameObject currentSelectedGameObject { get; private set; }
        protected override void OnEnable() { if (!systems.Contains(this)) systems.Add(this); }
        protected override void OnDisable() { systems.Remove(this); }
        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        /// <summary>
        /// Why a pointer cannot reach target, or null: it must be active, no parent CanvasGroup may
        /// block raycasts, and it or a parent must hold a raycast-target graphic.
        /// </summary>
        public static string Unreachable(GameObject target)
        {
            if (!target || !target.activeInHierarchy) return "not active";
            for (var t = target.transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group && group.enabled && !group.blocksRaycasts) return "blocked by the CanvasGroup on " + t.name;
                if (group && group.enabled && group.ignoreParentGroups) break;
            }
            return HitGraphic(target) ? null : "no raycast target";
        }
        /// <summary>What a pointer over target hits: a raycast-target graphic on it or a parent, else the first one inside it.</summary>
        static GameObject HitGraphic(GameObject target)
        {
            for (var t = target.transform; t != null; t = t.parent)
                foreach (var g in t.GetComponents<Graphic>()) if (g.isActiveAndEnabled && g.raycastTarget) return target;
            return target.GetComponentsInChildren<Graphic>().FirstOrDefault(g => g.isActiveAndEnabled && g.raycastTarget)?.gameObject;
        }
        /// <summary>A pointer down, up and click at target, each going to the first handler up the hierarchy.</summary>
        public static void Click(GameObject target)
        {
            target = HitGraphic(target) ?? target;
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
