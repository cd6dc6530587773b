/*
 * MonoBehaviour that owns every UI screen, tracks which one is current and routes menu events and
 * input between them. Awake finds the Tetris and starfield objects, OnEnable builds the screens
 * and subscribes to the static events, and Start shows the main menu, relying on Unity calling
 * them in that order. A game runs only while the Tetris object is active: StartGame activates it
 * and StopGame deactivates it. Submit and Cancel are public so input actions can call them.
 */
using BoostUI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace Spacetris.UI
{
    public class UIManager : MonoBehaviour
    {
        /// <summary>
        /// Holds the screen last passed to Show, and stays null until Start runs. Cancel, Submit
        /// and NavigationCallback pick their behaviour by reference comparison against the screen
        /// fields.
        /// </summary>
        private UIScreen _currentScreen;
        private GameScreen _gameScreen;
        private HowToPlayScreen _howToPlayScreen;
        private MainMenuScreen _mainMenuScreen;
        private ResultsScreen _resultsScreen;
        private VisualElement _root;
        private SettingsScreen _settingsScreen;
        private StarfieldAnimation _starfieldAnimation;
        private Tetris _tetris;
        private UIDocument _uiDocument;

        void Awake()
        {
            Coroutines.Initialize(this);

            // Inactive objects are included because the Tetris object is kept inactive between
            // games. The starfield lookup has no such flag, so it needs an active object.
            _tetris = FindFirstObjectByType<Tetris>(FindObjectsInactive.Include);
            _starfieldAnimation = FindFirstObjectByType<StarfieldAnimation>();
            _uiDocument = GetComponent<UIDocument>();
            _root = _uiDocument.rootVisualElement;
            // Bindings under the root resolve against the Tetris component.
            _root.dataSource = _tetris;
        }

        private void Start()
        {
            // Focus is set before Show so the menu opens with the new-game button selected.
            _mainMenuScreen.FocusedButton = _mainMenuScreen.NewGameButton;
            Show(_mainMenuScreen);
        }

        /// <summary>
        /// All screens share one UIDocument, which comes from Awake. Only the results and game
        /// screens receive the Tetris reference.
        /// </summary>
        private void OnEnable()
        {
            var options = new UIScreenOptions
            {
                Document = _uiDocument
            };
            _gameScreen = new GameScreen(options);
            _resultsScreen = new ResultsScreen(options);
            _mainMenuScreen = new MainMenuScreen(options);
            _howToPlayScreen = new HowToPlayScreen(options);
            _settingsScreen = new SettingsScreen(options);

            _resultsScreen.Tetris = _tetris;
            _gameScreen.Tetris = _tetris;

            // Navigation moves from anywhere in the tree reach NavigationCallback, which plays
            // sounds and drives the settings options.
            _root.RegisterCallback<NavigationMoveEvent>(NavigationCallback);

            UIEvents.NewCasualGame += NewCasualGame;
            UIEvents.NewClassicGame += NewClassicGame;
            UIEvents.ShowHowToPlay += ShowHowToPlay;
            UIEvents.ShowSettings += ShowSettings;
            UIEvents.ShowHiscores += ShowHiscores;
            UIEvents.HideHowToPlay += HideHowToPlay;
            UIEvents.HideSettings += HideSettings;
            UIEvents.HideHiscores += HideHiscores;
            GameEvents.OnGameOver += ShowResults;
        }

        // The events are static and outlive this manager: drop its handlers when it goes.
        private void OnDisable()
        {
            UIEvents.NewCasualGame -= NewCasualGame;
            UIEvents.NewClassicGame -= NewClassicGame;
            UIEvents.ShowHowToPlay -= ShowHowToPlay;
            UIEvents.ShowSettings -= ShowSettings;
            UIEvents.ShowHiscores -= ShowHiscores;
            UIEvents.HideHowToPlay -= HideHowToPlay;
            UIEvents.HideSettings -= HideSettings;
            UIEvents.HideHiscores -= HideHiscores;
            GameEvents.OnGameOver -= ShowResults;
        }

        /// <summary>
        /// Only the performed phase acts. On the results, how-to-play and settings screens, Cancel
        /// returns to the menu with a click. On the game screen it only resumes a paused game, and
        /// otherwise does nothing.
        /// </summary>
        public void Cancel(InputAction.CallbackContext context)
        {
            if (!context.performed)
                return;

            if (_currentScreen == _resultsScreen)
            {
                AudioManager.PlayMenuClick();
                HideHiscores();
            }
            else if (_currentScreen == _howToPlayScreen)
            {
                AudioManager.PlayMenuClick();
                HideHowToPlay();
            }
            else if (_currentScreen == _settingsScreen)
            {
                AudioManager.PlayMenuClick();
                HideSettings();
            }
            else if (_currentScreen == _gameScreen)
            {
                if (_tetris.Paused) _gameScreen.OnResumeButtonClicked();
            }
        }

        private void HideHiscores()
        {
            StopGame();
            _starfieldAnimation.TransitToNormal();

            // Opening the hiscores from the menu returns focus to the hiscores button. After a
            // finished game, focus goes to the new-game button for the mode just played.
            if (_resultsScreen.ViewOnlyMode)
                _mainMenuScreen.FocusedButton = _mainMenuScreen.HiscoresButton;
            else
                _mainMenuScreen.FocusedButton = _tetris.GameMode == GameMode.Casual
                    ? _mainMenuScreen.NewCasualGameButton
                    : _mainMenuScreen.NewGameButton;

            Show(_mainMenuScreen);
        }

        private void HideHowToPlay()
        {
            _starfieldAnimation.TransitToNormal();
            _mainMenuScreen.FocusedButton = _mainMenuScreen.HowToPlayButton;
            Show(_mainMenuScreen);
        }

        private void HideSettings()
        {
            _starfieldAnimation.TransitToNormal();
            _mainMenuScreen.FocusedButton = _mainMenuScreen.SettingsButton;
            Show(_mainMenuScreen);
        }

        /// <summary>
        /// On the settings screen, a purely horizontal move changes an option: (1,0) calls
        /// NextOption and (-1,0) calls PrevOption. A vertical or diagonal move such as (1,1) only
        /// plays the select sound.
        /// </summary>
        private void NavigationCallback(NavigationMoveEvent evt)
        {
            if (_currentScreen == _settingsScreen)
            {
                if (evt.move.x != 0 && evt.move.y == 0)
                {
                    AudioManager.PlaySettingsChange();
                    if (evt.move.x > 0)
                        _settingsScreen.NextOption();
                    else
                        _settingsScreen.PrevOption();
                }
                else
                {
                    AudioManager.PlayMenuSelect();
                }
            }
            else
            {
                AudioManager.PlayMenuSelect();
            }
        }

        private void NewCasualGame()
        {
            StartGame(GameMode.Casual);
        }

        private void NewClassicGame()
        {
            StartGame(GameMode.Classic);
        }

        /// <summary>
        /// A null screen is ignored and leaves the current screen shown. The old screen is hidden
        /// before the new one is shown, and passing the current screen hides it and then shows it
        /// again.
        /// </summary>
        public void Show(UIScreen screen)
        {
            if (screen == null) return;

            if (_currentScreen != null)
            {
                _currentScreen.Hide();
            }

            screen.Show();
            _currentScreen = screen;
        }

        private void ShowHiscores()
        {
            AudioManager.PlayMenuClick();
            _starfieldAnimation.TransitToWide();
            // View-only mode marks the results screen as opened from the menu. HideHiscores reads
            // this flag to choose which menu button gets focus.
            _resultsScreen.ViewOnlyMode = true;
            _resultsScreen.HideResult();
            Show(_resultsScreen);
        }

        /// <summary>
        /// Subscribed to GameOver. When the game was not cancelled, the results screen opens over
        /// the wide starfield. When it was cancelled, the menu opens directly, focused on the
        /// new-game button for the mode just played.
        /// </summary>
        public void ShowResults(bool isCancelled)
        {
            StopGame();
            _tetris.gameObject.SetActive(false);

            if (!isCancelled)
            {
                _starfieldAnimation.TransitToWide();
                _resultsScreen.ViewOnlyMode = false;
                Show(_resultsScreen);
            }
            else
            {
                _mainMenuScreen.FocusedButton = _tetris.GameMode == GameMode.Casual
                    ? _mainMenuScreen.NewCasualGameButton
                    : _mainMenuScreen.NewGameButton;
                Show(_mainMenuScreen);
            }
        }

        private void ShowSettings()
        {
            AudioManager.PlayMenuClick();
            _starfieldAnimation.TransitToWide();
            Show(_settingsScreen);
        }

        private void ShowHowToPlay()
        {
            AudioManager.PlayMenuClick();
            _starfieldAnimation.TransitToWide();
            Show(_howToPlayScreen);
        }

        /// <summary>
        /// The game screen is shown first, and the Tetris object is activated before StartNewGame
        /// so the game starts on an active object.
        /// </summary>
        private void StartGame(GameMode gameMode)
        {
            AudioManager.PlayMenuClick();
            Show(_gameScreen);
            _tetris.gameObject.SetActive(true);
            _tetris.StartNewGame(gameMode);
        }

        private void StopGame()
        {
            _tetris.gameObject.SetActive(false);
        }

        /// <summary>
        /// On the settings screen, Submit advances the focused option as a right move does, but
        /// plays no settings sound. Submit does nothing on screens other than results and settings.
        /// </summary>
        public void Submit(InputAction.CallbackContext context)
        {
            if (!context.performed) return;

            if (_currentScreen == _resultsScreen)
            {
                _resultsScreen.Submit();
            }
            else if (_currentScreen == _settingsScreen)
            {
                _settingsScreen.NextOption();
            }
        }
    }
}
