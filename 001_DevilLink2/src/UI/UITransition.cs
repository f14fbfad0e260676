/*
 * Shows and hides UI objects instantly and manages their CanvasGroup input flags. Show adds the
 * component on demand. On first use, Prepare finds or adds a CanvasGroup, picks a child named
 * Card, Border or RewardCard as content, and resets and disables any PopupAnimationController.
 * Each SetVisible resets alpha and scale, applies input and toggles the object's active state.
 * Except on that first call, it also plays an open or close cue when visibility changed on an
 * object with an Image. The animation members return fixed values and ignore what is set, and both
 * durations are zero.
 */
using UnityEngine;

namespace DevilLink2.UI
{
    [DisallowMultipleComponent]
    public sealed class UITransition : MonoBehaviour
    {
        public const float EnterSeconds = 0.0f, ExitSeconds = 0.0f;
        private CanvasGroup group;
        private Transform content;
        private bool initialized;
        private bool inputEnabled = true;

        public static bool EnablePopupAnimations
        {
            get { return false; }
            set { }
        }
        public bool? PopupAnimationOverride { get { return null; } }
        public void SetPopupAnimationOverride(bool? ignored) { }

        public bool IsShown { get; private set; }
        public bool IsTransitioning { get { return false; } }

        /// <summary>
        /// Without a UITransition, visibility falls back to the object's activeSelf; a destroyed or
        /// null target counts as hidden.
        /// </summary>
        public static bool IsVisible(GameObject target)
        {
            var transition = target ? target.GetComponent<UITransition>() : null;
            return transition ? transition.IsShown : target && target.activeSelf;
        }

        public static void Show(GameObject target, bool visible)
        {
            if (!target) return;
            var transition = target.GetComponent<UITransition>();
            if (!transition) transition = target.AddComponent<UITransition>();
            transition.SetVisible(visible);
        }

        public static void SetInput(GameObject target, bool enabled)
        {
            if (!target) return;
            var transition = target.GetComponent<UITransition>();
            // The input flag is stored, so a later SetVisible keeps input off; without a
            // UITransition, only the CanvasGroup's interactable is set.
            if (transition)
            {
                transition.inputEnabled = enabled;
                transition.ApplyInput();
            }
            else
            {
                var fallback = target.GetComponent<CanvasGroup>();
                if (fallback) fallback.interactable = enabled;
            }
        }

        private void Prepare()
        {
            if (initialized) return;
            group = GetComponent<CanvasGroup>();
            if (!group) group = gameObject.AddComponent<CanvasGroup>();
            content = transform.Find("Card");
            // Content is the first child found in the order Card, Border, RewardCard, or nothing
            // if none exists.
            if (!content) content = transform.Find("Border");
            if (!content) content = transform.Find("RewardCard");
            var controller = GetComponent<PopupAnimationController>();
            if (controller)
            {
                controller.ResetVisual();
                controller.enabled = false;
            }
            initialized = true;
        }

        public void SetVisible(bool visible)
        {
            // True only on the first call, which sets up the screen without playing a sound.
            var bootstrap = !initialized;
            Prepare();
            var changed = IsShown != visible;
            IsShown = visible;
            Normalize();
            ApplyInput();
            gameObject.SetActive(visible);
            // For example, a hidden popup that has an Image plays UI_Open when shown again, and
            // plays nothing if it was already shown.
            if (!bootstrap && changed && GetComponent<UnityEngine.UI.Image>()) DevilLink2.Presentation.AudioManager.Sound(visible ? DevilLink2.Presentation.AudioCue.UI_Open : DevilLink2.Presentation.AudioCue.UI_Close);
        }

        private void Normalize()
        {
            if (group) group.alpha = 1f;
            if (content)
            {
                content.localScale = Vector3.one;
                var childGroup = content.GetComponent<CanvasGroup>();
                if (childGroup) childGroup.alpha = 1f;
            }
        }

        private void ApplyInput()
        {
            if (!group) return;
            // Raycast blocking follows visibility alone, so a shown screen with input switched off
            // still stops clicks while its own controls stay inert.
            group.interactable = IsShown && inputEnabled;
            group.blocksRaycasts = IsShown;
        }

        /// <summary>
        /// After the first SetVisible, re-enabling restores alpha, scale and input from the stored
        /// flags.
        /// </summary>
        private void OnEnable()
        {
            if (initialized)
            {
                Normalize();
                ApplyInput();
            }
        }

        private void OnDisable()
        {
            // Disabling turns off input on the group and resets alpha and scale; IsShown and
            // inputEnabled are kept for OnEnable.
            if (group)
            {
                group.alpha = 1f;
                group.interactable = false;
                group.blocksRaycasts = false;
            }
            if (content) content.localScale = Vector3.one;
        }
    }
}
