/*
 * Holds a bound popup panel at rest: offset and scale requests ignore their argument and reset the
 * panel's local scale to one.
 */
using UnityEngine;
namespace DevilLink2.UI
{
    [DisallowMultipleComponent]
    public sealed class PopupAnimationController : MonoBehaviour
    {
        public const float EnterSeconds=0f,ExitSeconds=0f;RectTransform panel;
        public float CurrentOffset=>0f;public bool CanAnimateTranslation=>false;
        public void Bind(RectTransform target){panel=target;ResetVisual();}
        public void SetOffset(float ignored){ResetVisual();}
        public void SetScale(float ignored){ResetVisual();}
        /// <summary>
        /// Does nothing until Bind supplies a panel.
        /// </summary>
        public void ResetVisual(){if(panel)panel.localScale=Vector3.one;}
    }
}
