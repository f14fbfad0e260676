/*
 * Gives start-screen artwork a press effect: it shrinks the artwork to 97% while the left pointer
 * is held on an active, interactable button. It restores full scale on release, pointer exit,
 * disable or destroy.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace DevilLink2.UI
{
    public sealed class StartArtPressFeedback : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
    {
        private Button button;
        private RectTransform visual;

        public void Configure(Button control, RectTransform artwork)
        {
            button = control;
            visual = artwork;
        }

        public void OnPointerDown(PointerEventData data)
        {
            // Skips non-left buttons, missing references and disabled or non-interactable buttons,
            // so the art does not react when the button cannot be pressed.
            if (data.button != PointerEventData.InputButton.Left || !button || !button.IsActive() || !button.IsInteractable() || !visual)
                return;
            visual.localScale = new Vector3(0.97f, 0.97f, 1f);
        }

        public void OnPointerUp(PointerEventData data)
        {
            if (data.button == PointerEventData.InputButton.Left)
                ResetVisual();
        }

        /// <summary>
        /// Leaving the button restores the scale even while the pointer is still down.
        /// </summary>
        public void OnPointerExit(PointerEventData data) => ResetVisual();
        private void ResetVisual()
        {
            if (visual) visual.localScale = Vector3.one;
        }
        /// <summary>
        /// Restoring on disable keeps the art from reappearing shrunk after the screen is hidden
        /// mid-press.
        /// </summary>
        private void OnDisable() => ResetVisual();
        private void OnDestroy() => ResetVisual();
    }
}
