/*
 * End-of-game and high-score screen that loads the saved table on every show, binds it and the
 * finished game for display, and decides whether the player enters a name. Before showing, it
 * reloads scores and resets the name fields. After showing, view-only mode hides the result panel.
 * Otherwise a qualifying score opens the name input, and a non-qualifying one shows the result
 * with the name label. Submit, called from outside, records the entry, saves the table and rebinds
 * the views. Tetris must be assigned before a non-view-only show or a submit.
 */
using System;
using System.Collections;
using BoostUI;
using Spacetris.UI;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.UIElements;

namespace Spacetris.UI
{
	[ElementName("ResultsScreen")]
    public class ResultsScreen : UIScreen
    {
        [ElementName("HighscoresView")]
        private ListView HighscoresView { get; set; }
        [ElementName("NameInput")]
        private BlinkingTextField NameInput { get; set; }
        [ElementName("NameLabel")]
        private Label NameLabel { get; set; }
        [ElementName("OkButton")]
        private Button OkButton { get; set; }
        [ElementName("ResultsView")]
        private VisualElement ResultsView { get; set; }

        private HighscoreManager _highscoreManager = new();

        public ResultsScreen( UIScreenOptions options ) : base( options )
        {
            RegisterCallbacks();

            OnAfterShowEvent += OnAfterShow;
            OnBeforeShowEvent += OnBeforeShow;
        }

        public bool ViewOnlyMode { get; set; }

        public Tetris Tetris { get; set; }

        /// <summary>
        /// Name entry counts as active only while the input is displayed with Flex, which
        /// ShowNameInput sets and HideNameInput and Submit clear.
        /// </summary>
        public bool NameInputActive => NameInput.style.display == DisplayStyle.Flex;


        private void OnBeforeShow(object sender, EventArgs e)
        {
            _highscoreManager = HighscoreManager.LoadHighscores();

            // Binds the whole screen to the newly loaded manager, so bindings see the reloaded
            // table and not the previous instance.
            ScreenRootElement.dataSource = _highscoreManager;

            NameLabel.text = LocalizationSettings.StringDatabase.GetLocalizedString( "MyStrings", "Nobody" );
            NameInput.value = "";

            RefreshHiscoresTable();
        }

        private void OnAfterShow( object sender, EventArgs args )
        {
            if( !ViewOnlyMode )
            {
                if( _highscoreManager.IsScoreGoesInTable(Tetris.Score) )
                {
                    ShowNameInput();
                }
                else
                {
                    ShowResult();
                    HideNameInput();
                }
            }
            else
            {
                HideResult();
            }
        }

        /// <summary>
        /// Waits until the end of the frame before focusing the OK button; callers start it after
        /// changing display styles.
        /// </summary>
        private IEnumerator FocusOkButton()
        {
            yield return new WaitForEndOfFrame();

            OkButton.Focus();
        }

        public void HideNameInput()
        {
            NameInput.style.display = DisplayStyle.None;
            NameLabel.style.display = DisplayStyle.Flex;

            Coroutines.StartCoroutine( FocusOkButton() );
        }

        public void HideResult()
        {
            ResultsView.style.display = DisplayStyle.None;
            Coroutines.StartCoroutine( FocusOkButton() );
        }

        private void RefreshHiscoresTable()
        {
            HighscoresView.dataSource = _highscoreManager;
            ResultsView.dataSource = Tetris;
        }

        private void RegisterCallbacks()
        {
            OkButton.clicked += () =>
            {
                AudioManager.PlayMenuClick();
                UIEvents.HideHiscores?.Invoke();
            };
        }

        public void ShowNameInput()
        {
            ShowResult();

            NameInput.style.display = DisplayStyle.Flex;
            NameLabel.style.display = DisplayStyle.None;

            NameInput.Focus();
        }

        public void ShowResult()
        {
            ResultsView.style.display = DisplayStyle.Flex;
        }

        public void Submit()
        {
            // Ignores the call unless the name field is both visible and focused, so a second
            // submit after an entry is saved does nothing.
            if( NameInputActive && NameInput.IsFocused )
            {
                AudioManager.PlayMenuClick();

                NameInput.style.display = DisplayStyle.None;
                NameLabel.style.display = DisplayStyle.Flex;
                NameLabel.text = NameInput.value;

                HideResult();

                // The typed name is stored as entered, including an empty string, together with
                // the game's statistics.
                _highscoreManager.Add( new HighscoresItem()
                {
                    Name = NameInput.value,
                    Score = Tetris.Score,
                    Lines = Tetris.Lines,
                    Level = Tetris.Level,
                    GameMode = Tetris.GameMode,
                    GameStartedAt = Tetris.GameStartedAt,
                    GameFinishedAt = Tetris.GameFinishedAt,
                    GamePlayTime = Tetris.GamePlayTime
                } );

                _highscoreManager.SaveHighscores();

                RefreshHiscoresTable();

                Coroutines.StartCoroutine( FocusOkButton() );
            }
        }
    }
}
