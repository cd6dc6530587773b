/*
 * Drives the in-game pause overlay. The constructor wires the resume and quit buttons and the
 * global pause event, then hides the window. Each pause notification shows or hides the window and
 * switches input between UI and player control. Both buttons toggle pause on the assigned Tetris
 * instance, so Tetris must be set before either is pressed.
 */
using UnityEngine.UIElements;

namespace Spacetris.UI
{
	[BoostUI.ElementName("GameScreen")]
    public class GameScreen : BoostUI.UIScreen
	{
		[BoostUI.ElementName("ResumeButton")]
        private Button ResumeButton { get; set; }
        [BoostUI.ElementName("QuitButton")]
        private Button QuitButton { get; set; }
        [BoostUI.ElementName("PauseWindow")]
        private VisualElement PauseWindow { get; set; }

        public Tetris Tetris { get; set; }

        public GameScreen( BoostUI.UIScreenOptions options ) : base( options )
        {
            RegisterCallbacks();

            PauseWindow.style.display = DisplayStyle.None;
        }

        private void RegisterCallbacks()
        {
            ResumeButton.clicked += OnResumeButtonClicked;
            QuitButton.clicked += OnQuitButtonClicked;

            GameEvents.OnPause += OnPause;
        }

        private void OnPause( bool paused )
        {
            PauseWindow.style.display = paused ? DisplayStyle.Flex : DisplayStyle.None;

            if( paused ) ResumeButton.Focus();

            // Pausing gives input to the UI so the pause window's buttons can be navigated, and
            // unpausing returns it to player controls.
            if( paused )
				Global.SetUIInput();
            else
                Global.SetPlayerInput();
        }

        private void OnQuitButtonClicked()
        {
            PauseWindow.style.display = DisplayStyle.None;
            Tetris.TogglePause();
            GameEvents.OnGameOver.Invoke( true );
        }

        public void OnResumeButtonClicked()
        {
            Tetris.TogglePause();
        }
    }
}
