/*
 * Shows the how-to-play panel with a single OK button. The button gets focus each time the screen
 * finishes showing, and pressing it plays a click and raises the event that hides the screen.
 */
using BoostUI;
using UnityEngine.UIElements;

namespace Spacetris.UI
{
	[ElementName("HowToPlayScreen")]
    public class HowToPlayScreen : UIScreen
    {
        [ElementName("HowToPlayOkButton")]
        private Button OkButton { get; set; }

        public HowToPlayScreen( UIScreenOptions options ) : base( options )
        {
            RegisterCallbacks();

            OnAfterShowEvent += ( _, _ ) =>
            {
                OkButton.Focus();
            };
        }

        private void RegisterCallbacks()
        {
            OkButton.clicked += () =>
            {
                AudioManager.PlayMenuClick();
                UIEvents.HideHowToPlay?.Invoke();
            };
        }
    }
}
