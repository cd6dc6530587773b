/*
 * Holds the player's saved options (frame-rate cap, music and effects volume, fullscreen, VSync
 * and display mode) and keeps them in range. Volume changes are sent to AudioManager at once as
 * 0..1 fractions. Frame-rate, resolution and fullscreen changes only update fields for other code
 * to apply. Resolution stepping walks Screen.resolutions with a private index that is not
 * serialized, so Validate must run after loading to rebuild that index from the stored DisplayMode
 * before NextResolution or PrevResolution is used.
 */
using System;
using Unity.Properties;
using Unity.Serialization;
using UnityEngine;
using UnityEngine.UIElements;

namespace Spacetris.UI
{
    /// <summary>
    /// Plain width, height and refresh value, serialized as part of the settings; ToString gives
    /// text such as 1920x1080 60Hz.
    /// </summary>
    [Serializable]
    public struct DisplayMode
    {
        public int Width;
        public int Height;
        public int RefreshRate;

        public override string ToString()
        {
            return $"{Width}x{Height} {RefreshRate}Hz";
        }
    }

    [Serializable]
    public class GameSettings
    {
        public const int MaxVolume = 3;       // Maximum volume level
        public const int MinFrameRate = 30;   // Minimum allowed frame rate
        public const int DefaultFrameRate = 120; // Default frame rate
        public const int MaxFrameRate = 240;     // Maximum allowed frame rate

        [CreateProperty] public int FrameRateLimit = DefaultFrameRate; // Stored frame rate limit
        [CreateProperty] public int MusicVolume = MaxVolume;   // Music volume (0-3)
        [CreateProperty] public int SfxVolume = MaxVolume;     // Sound effects volume (0-3)
        [CreateProperty] public bool Fullscreen = true;    // Fullscreen toggle
        [CreateProperty] public DisplayMode DisplayMode;
        [CreateProperty] public bool VSync;

        /// <summary>
        /// These map level 0..MaxVolume to 0..1 for AudioManager, so level 2 gives 0.667.
        /// </summary>
        [DontSerialize] public float MusicVolumeFloat => MusicVolume / (float)MaxVolume;
        [DontSerialize] public float SfxVolumeFloat => SfxVolume / (float)MaxVolume;
        [DontSerialize] private int ResolutionIndex { get; set; }
        [DontSerialize] public bool ResolutionChanged { get; private set; }

        // FrameRateLimit adjustments (clamped between 30 and 240)
        public void DecreaseFrameRateLimit()
        {
            // Steps by 2 per call, so from the default 120 it takes 45 presses to reach the floor
            // of 30, and Clamp holds it at 30 after that.
            FrameRateLimit = Math.Clamp(FrameRateLimit - 2, MinFrameRate, MaxFrameRate);
        }

        public void DecreaseMusicVolume()
        {
            // Clamp keeps the level in 0..3, so a press at 0 leaves it at 0 but still resends the
            // volume to AudioManager.
            MusicVolume = Math.Clamp(MusicVolume - 1, 0, MaxVolume);
            AudioManager.SetMusicVolume(MusicVolumeFloat);
        }

        public void DecreaseSfxVolume()
        {
            SfxVolume = Math.Clamp(SfxVolume - 1, 0, MaxVolume);
            AudioManager.SetSfxVolume(SfxVolumeFloat);
        }

        public void IncreaseFrameRateLimit()
        {
            FrameRateLimit = Math.Clamp(FrameRateLimit + 2, MinFrameRate, MaxFrameRate);
        }

        public void IncreaseMusicVolume()
        {
            MusicVolume = Math.Clamp(MusicVolume + 1, 0, MaxVolume);
            AudioManager.SetMusicVolume(MusicVolumeFloat);
        }

        public void IncreaseSfxVolume()
        {
            SfxVolume = Math.Clamp(SfxVolume + 1, 0, MaxVolume);
            AudioManager.SetSfxVolume(SfxVolumeFloat);
        }

        public void NextResolution()
        {
            var resolutions = Screen.resolutions;

            // Stops at the last entry so the index never runs past the array, and
            // ResolutionChanged stays unchanged when nothing moved.
            if( ResolutionIndex >= resolutions.Length - 1 ) return;

            ResolutionChanged = true;
            ResolutionIndex++;

            var resolution = resolutions[ ResolutionIndex ];

            DisplayMode = new DisplayMode()
            {
                Width = resolution.width,
                Height = resolution.height,
                RefreshRate = resolution.refreshRate
            };
        }

        public void PrevResolution()
        {
            var resolutions = Screen.resolutions;

            if( ResolutionIndex <= 0 ) return;

            ResolutionChanged = true;
            ResolutionIndex--;

            var resolution = resolutions[ ResolutionIndex ];

            DisplayMode = new DisplayMode()
            {
                Width = resolution.width,
                Height = resolution.height,
                RefreshRate = resolution.refreshRate
            };
        }

        public void ToggleFullscreen()
        {
            // Flipping fullscreen also marks ResolutionChanged; this class only ever sets that
            // flag to true.
            ResolutionChanged = true;
            // Toggle fullscreen state
            Fullscreen = !Fullscreen;
        }

        public void ToggleVSync()
        {
            VSync = !VSync;
        }

        /// <summary>
        /// Call after deserialization: it clamps the stored values and rebuilds ResolutionIndex,
        /// which is not serialized.
        /// </summary>
        public void Validate()
        {
            // Clamp values within their allowed ranges
            MusicVolume = Math.Clamp(MusicVolume, 0, MaxVolume);
            SfxVolume = Math.Clamp(SfxVolume, 0, MaxVolume);
            FrameRateLimit = Math.Clamp(FrameRateLimit, MinFrameRate, MaxFrameRate);

            // Display settings
            if( DisplayMode.Width == 0 || DisplayMode.Height == 0 )
            {
                var resolution = Screen.currentResolution;

                DisplayMode = new DisplayMode()
                {
                    Width = resolution.width,
                    Height = resolution.height,
                    RefreshRate = resolution.refreshRate
                };
            }

            // A match needs width, height and refresh rate all equal. FindIndex returns -1 when
            // none match, and the index then falls back to 0 below.
            ResolutionIndex = Array.FindIndex( Screen.resolutions, r => r.width == DisplayMode.Width && r.height == DisplayMode.Height && r.refreshRate == DisplayMode.RefreshRate );

            if( ResolutionIndex < 0 )
            {
                ResolutionIndex = 0;
            }
        }
    }
}
