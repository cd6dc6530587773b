/*
 * Settings screen that owns the game's settings object. Its constructor loads the settings from a
 * JSON file, falling back to defaults on any exception, then validates them and applies frame
 * pacing, cursor state and audio volumes before binding the screen's UI to the object. Left and
 * right input calls NextOption or PrevOption, which change the setting whose element has focus and
 * reapply the cheap settings at once. Resolution is applied only when the screen is about to hide,
 * and the settings are saved in the same handler.
 */
using System;
using BoostUI;
using UnityEngine;
using UnityEngine.UIElements;

namespace Spacetris.UI
{
    [ElementName("SettingsScreen")]
    public class SettingsScreen : UIScreen
    {
        public static readonly string SettingsFilePath = System.IO.Path.Combine(Application.persistentDataPath, "settings.json");

        [ElementName("FrameRateLimitElement")] private VisualElement FrameRateLimitElement { get; set; }
        [ElementName] private VisualElement FullscreenElement { get; set; }
        [ElementName] private VisualElement MusicVolumeElement { get; set; }
        [ElementName] private VisualElement ResolutionElement { get; set; }
        [ElementName] private VisualElement SfxVolumeElement { get; set; }
        [ElementName("VSyncElement")] private VisualElement VSyncElement { get; set; }
        [ElementName("QuitSettingsButton")] public Button DefaultButton { get; private set; }

        public GameSettings GameSettings { get; }

        public SettingsScreen(UIScreenOptions options) : base(options)
        {
            // This dereferences DefaultButton, so the button must already be resolved at this
            // point in the constructor.
            RegisterCallbacks();

            // Any failure here, such as a missing file or unreadable JSON, is logged and not
            // rethrown, so the screen always ends up with a usable settings object.
            try
            {
                using var deserializer = new SimpleDeserializer(SettingsFilePath);
                GameSettings = deserializer.Load<GameSettings>();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                GameSettings = new GameSettings();
            }

            // Validate runs on both loaded and default settings before any value reaches Unity or
            // the audio manager.
            GameSettings.Validate();
            ApplySettings();

            AudioManager.SetMusicVolume(GameSettings.MusicVolumeFloat);
            AudioManager.SetSfxVolume(GameSettings.SfxVolumeFloat);

            // The empty property path makes the UI bindings resolve relative to the GameSettings
            // object itself.
            ScreenRootElement.dataSource = GameSettings;
            ScreenRootElement.dataSourcePath = new Unity.Properties.PropertyPath(null);

            // Giving focus to an option element on show means directional input has a setting to
            // act on straight away.
            OnAfterShowEvent += (sender, args) => { ResolutionElement.Focus(); };
            // Every hide writes the file, even if nothing changed. Deferring the resolution switch
            // to this point means stepping through resolutions does not change the display mode at
            // each step.
            OnBeforeHideEvent += (sender, args) =>
            {
                using var serializer = new SimpleSerializer(SettingsFilePath);
                serializer.Save(GameSettings);

                if (GameSettings.ResolutionChanged)
                {
                    ChangeResolution();
                }
            };
        }

        private void ApplySettings()
        {
            // A vSyncCount of 1 waits for every vertical blank and 0 disables it. While vsync is
            // on, Unity does not honour targetFrameRate.
            QualitySettings.vSyncCount = GameSettings.VSync ? 1 : 0;
            Application.targetFrameRate = GameSettings.FrameRateLimit;
            ApplyCursorLockState();
        }

        private void ApplyCursorLockState()
        {
            // Fullscreen locks and hides the cursor, while windowed mode frees and shows it.
            if (GameSettings.Fullscreen)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
            else
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
        }

        /// <summary>
        /// This uses borderless FullScreenWindow rather than exclusive fullscreen. The cursor is
        /// reapplied because the fullscreen flag may have changed along with the resolution.
        /// </summary>
        public void ChangeResolution()
        {
            Screen.SetResolution(
                GameSettings.DisplayMode.Width,
                GameSettings.DisplayMode.Height,
                GameSettings.Fullscreen ? FullScreenMode.FullScreenWindow : FullScreenMode.Windowed,
                GameSettings.DisplayMode.RefreshRate
            );
            ApplyCursorLockState();
        }

        /// <summary>
        /// Only the setting behind the focused element changes. If none of the six elements has
        /// focus, nothing changes, but the settings are still reapplied.
        /// </summary>
        public void NextOption()
        {
            if (ResolutionElement.IsFocused())
            {
                GameSettings.NextResolution();
            }
            else if (VSyncElement.IsFocused())
            {
                GameSettings.ToggleVSync();
            }
            else if (FrameRateLimitElement.IsFocused())
            {
                GameSettings.IncreaseFrameRateLimit();
            }
            else if (FullscreenElement.IsFocused())
            {
                GameSettings.ToggleFullscreen();
            }
            else if (MusicVolumeElement.IsFocused())
            {
                GameSettings.IncreaseMusicVolume();
            }
            else if (SfxVolumeElement.IsFocused())
            {
                GameSettings.IncreaseSfxVolume();
            }

            // Resolution is not applied here; it waits for the hide handler.
            ApplySettings();
        }

        /// <summary>
        /// Mirrors NextOption. The VSync and fullscreen toggles behave the same in both directions.
        /// </summary>
        public void PrevOption()
        {
            if (ResolutionElement.IsFocused())
            {
                GameSettings.PrevResolution();
            }
            else if (VSyncElement.IsFocused())
            {
                GameSettings.ToggleVSync();
            }
            else if (FrameRateLimitElement.IsFocused())
            {
                GameSettings.DecreaseFrameRateLimit();
            }
            else if (FullscreenElement.IsFocused())
            {
                GameSettings.ToggleFullscreen();
            }
            else if (MusicVolumeElement.IsFocused())
            {
                GameSettings.DecreaseMusicVolume();
            }
            else if (SfxVolumeElement.IsFocused())
            {
                GameSettings.DecreaseSfxVolume();
            }

            ApplySettings();
        }

        /// <summary>
        /// The quit button raises HideSettings. UIManager answers it by showing the main menu,
        /// which hides this screen and so triggers the save.
        /// </summary>
        private void RegisterCallbacks()
        {
            DefaultButton.clicked += () =>
            {
                AudioManager.PlayMenuClick();
                UIEvents.HideSettings?.Invoke();
            };
        }
    }
}
