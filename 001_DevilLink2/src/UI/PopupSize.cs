/*
 * Two popup sizes, each paired with its values in PopupSizeSpecification.
 */
using UnityEngine.EventSystems;

namespace DevilLink2.UI
{
    public enum PopupSize { Large, Compact }
}
