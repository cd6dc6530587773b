/*
 * Tells whether a UI Toolkit element is the focused element of its own focus controller.
 */
using UnityEngine.UIElements;

namespace Spacetris
{
    public static class VisualElementExtension
    {
        public static bool IsFocused(this VisualElement visualElement)
        {
            return visualElement.focusController.focusedElement == visualElement;
        }
    }
}
