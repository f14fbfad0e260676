/*
 * A Slider whose empty click handler absorbs clicks before parent handlers.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DevilLink2.UI
{
    public sealed class AudioVolumeSlider : Slider, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData data) { }
    }
}
