// Stand-in for the display, cursor, sprites, particles, animation curves and audio: plain state,
// no rendering. Each audio play writes one line (clip name and volume) to standard error.
using System;
using System.Globalization;

namespace UnityEngine
{
    public enum FullScreenMode
    {
        ExclusiveFullScreen,
        FullScreenWindow,
        MaximizedWindow,
        Windowed
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;

        public override string ToString() => $"{width} x {height} @ {refreshRate}Hz";
    }

    public static class Screen
    {
        /// <summary>
        /// This stub gives a fixed list of four 60 Hz modes, while Unity lists the modes the
        /// display supports.
        /// </summary>
        public static Resolution[] resolutions { get; } =
        {
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 }
        };

        public static Resolution currentResolution { get; private set; } = resolutions[2];
        public static FullScreenMode fullScreenMode { get; private set; } = FullScreenMode.FullScreenWindow;

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode, int preferredRefreshRate)
        {
            // The change takes effect at once here, so the next read sees it; Unity applies the
            // switch only after the current frame ends.
            currentResolution = new Resolution { width = width, height = height, refreshRate = preferredRefreshRate };
            fullScreenMode = fullscreenMode;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }

    public enum CursorLockMode
    {
        None,
        Locked,
        Confined
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    /// <summary>
    /// Blank placeholder art: only its name, whose first letter the player draws.
    /// </summary>
    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        private Color _startColor;

        public MainModule main => new MainModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public Color startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }
        }
    }

    public class AnimationCurve
    {
        private float _timeStart, _valueStart, _timeEnd, _valueEnd;

        /// <summary>
        /// Flat tangents at both ends: a smoothstep between the two keys, clamped outside them.
        /// </summary>
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
            new AnimationCurve { _timeStart = timeStart, _valueStart = valueStart, _timeEnd = timeEnd, _valueEnd = valueEnd };

        public float Evaluate(float time)
        {
            var u = Mathf.Clamp01((time - _timeStart) / (_timeEnd - _timeStart));
            return _valueStart + (_valueEnd - _valueStart) * u * u * (3 - 2 * u);
        }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Component
    {
        public AudioClip clip { get; set; }
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;

        public void Play() => Write(clip);

        public void PlayOneShot(AudioClip oneShotClip) => Write(oneShotClip);

        private void Write(AudioClip played) =>
            Console.Error.WriteLine($"sound {played?.name} {volume.ToString("0.###", CultureInfo.InvariantCulture)}");
    }
}
