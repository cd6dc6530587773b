/*
 * Main menu that turns each button press into a UIEvents request and leaves navigation to whoever
 * subscribes; Quit is the exception and is handled here. After each show it refreshes the build
 * label from the application version and restores focus to FocusedButton if a caller has set one.
 * Quitting plays a click, hides the menu and waits half a second in a coroutine before closing the
 * application.
 */
using System.Collections;
using UnityEngine.UIElements;
using UnityEngine;
using Application = UnityEngine.Application;

namespace Spacetris.UI
{
	[BoostUI.ElementName("MainMenuScreen")]
    public class MainMenuScreen : BoostUI.UIScreen
    {
        [BoostUI.ElementName("QuitButton")]
        public Button QuitButton { get; private set; }

        [BoostUI.ElementName("SettingsButton")]
        public Button SettingsButton { get; private set; }

        [BoostUI.ElementName("NewGameButton")]
        public Button NewGameButton { get; private set; }
        [BoostUI.ElementName("NewCasualGameButton")]
        public Button NewCasualGameButton { get; private set; }

        [BoostUI.ElementName("HiscoresButton")]
        public Button HiscoresButton { get; private set; }

        [BoostUI.ElementName("HowToPlayButton")]
        public Button HowToPlayButton { get; private set; }

        [BoostUI.ElementName("BuildLabel")]
        public Label BuildLabel { get; private set; }

        public MainMenuScreen( BoostUI.UIScreenOptions options ) : base( options )
        {
            NewGameButton.clicked += () =>
            {
                UIEvents.NewClassicGame?.Invoke();
            };
            NewCasualGameButton.clicked += () =>
            {
                UIEvents.NewCasualGame?.Invoke();
            };
            HowToPlayButton.clicked += () =>
            {
                UIEvents.ShowHowToPlay?.Invoke();
            };
            HiscoresButton.clicked += () =>
            {
                UIEvents.ShowHiscores?.Invoke();
            };
            SettingsButton.clicked += () =>
            {
                UIEvents.ShowSettings?.Invoke();
            };
            QuitButton.clicked += Quit;

            OnAfterShowEvent += ( _, _ ) =>
            {
                BuildLabel.text = Application.version;
                // FocusedButton is null until set from outside, and in that case no button gets
                // focus.
                FocusedButton?.Focus();
            };
        }

        public Button FocusedButton { get; set; }

        private void Quit()
        {
            AudioManager.PlayMenuClick();

            BoostUI.Coroutines.StartCoroutine( QuitCoroutine() );
        }

        private IEnumerator QuitCoroutine()
        {
            Hide();

            // The half-second wait lets the hide and the click sound play before the process
            // exits; Application.Quit has no effect in the editor.
            yield return new WaitForSeconds( 0.5f );

            Application.Quit();
        }
    }
}
