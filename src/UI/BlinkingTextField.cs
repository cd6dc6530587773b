/*
 * Every 500 ms, while the field has focus, the caret alternates between white and clear; while
 * unfocused the caret is held visible, so it shows at once on focus.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Spacetris.UI
{
    /// <summary>
    /// A text field whose caret blinks while it has focus.
    /// </summary>
    [UxmlElement]
    public partial class BlinkingTextField : TextField
    {
        private const long BlinkIntervalMs = 500;

        private bool _caretShown = true;

        public BlinkingTextField()
        {
            schedule.Execute(Blink).Every(BlinkIntervalMs);
        }

        public bool IsFocused => VisualElementExtension.IsFocused(this);

        private void Blink()
        {
            _caretShown = !IsFocused || !_caretShown;
            textSelection.cursorColor = _caretShown ? Color.white : Color.clear;
        }
    }
}
