/*
 * Records visibility in IsVisible and hands it to UITransition.Show, which adds a UITransition if
 * one is missing.
 */
using UnityEngine;

namespace DevilLink2.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class UIScreen : MonoBehaviour
    {
        public bool IsVisible { get; private set; }

        public void SetVisible(bool visible)
        {
            IsVisible = visible;
            UITransition.Show(gameObject, visible);
        }
    }
}
