/*
 * Plays the game's sound through static calls that reach the one AudioManager stored in Awake, so
 * no caller needs a reference to it. Start puts musicClip on the music source and loops it. Each
 * Play* method picks its clip field from the stored instance at call time and plays it once on the
 * sfx source. The two setters change each source's volume. Every static member needs Awake to have
 * run first, because they all go through _instance.
 */
using UnityEngine;

namespace Spacetris
{
    /// <summary>
    /// Plays the game's sounds: music looping on one source, each effect once on the other.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        /// <summary>
        /// Awake overwrites this without a check, so if a second AudioManager is created, the last
        /// one to wake gets every call.
        /// </summary>
        private static AudioManager _instance;

        public AudioSource music;
        /// <summary>
        /// PlayOneShot lets several effects overlap on this one source, and the source's volume
        /// scales all of them, which is what SetSfxVolume relies on.
        /// </summary>
        public AudioSource sfx;

        /// <summary>
        /// These fields are public so they can be assigned from outside; Program fills every
        /// AudioClip field of this class by reflection, so a new clip field is covered there too.
        /// </summary>
        public AudioClip musicClip;
        public AudioClip clearSound;
        public AudioClip freezeSound;
        public AudioClip gameOverSound;
        public AudioClip hardDropSound;
        public AudioClip levelUpSound;
        public AudioClip menuClickSound;
        public AudioClip menuSelectSound;
        public AudioClip moveSound;
        public AudioClip perfectClearSound;
        public AudioClip removeLastFigureBonusSound;
        public AudioClip removeLastFigureSound;
        public AudioClip rotateSound;
        public AudioClip settingsChangeSound;
        public AudioClip softDropSound;
        public AudioClip togglePauseSound;

        private void Awake()
        {
            _instance = this;
        }

        private void Start()
        {
            music.clip = musicClip;
            music.loop = true;
            music.Play();
        }

        /// <summary>
        /// The selector is run when the sound is played, not when the method is declared, so a clip
        /// assigned after Start is still picked up.
        /// </summary>
        private static void Play(System.Func<AudioManager, AudioClip> clip)
        {
            _instance.sfx.PlayOneShot(clip(_instance));
        }

        public static void PlayClearSound() => Play(a => a.clearSound);
        public static void PlayFreezeSound() => Play(a => a.freezeSound);
        public static void PlayGameOverSound() => Play(a => a.gameOverSound);
        public static void PlayHardDropSound() => Play(a => a.hardDropSound);
        public static void PlayLevelUpSound() => Play(a => a.levelUpSound);
        public static void PlayMenuClick() => Play(a => a.menuClickSound);
        public static void PlayMenuSelect() => Play(a => a.menuSelectSound);
        public static void PlayMoveSound() => Play(a => a.moveSound);
        public static void PlayPerfectClearSound() => Play(a => a.perfectClearSound);
        public static void PlayRemoveLastFigureBonusSound() => Play(a => a.removeLastFigureBonusSound);
        public static void PlayRemoveLastFigureSound() => Play(a => a.removeLastFigureSound);
        public static void PlayRotateSound() => Play(a => a.rotateSound);
        public static void PlaySettingsChange() => Play(a => a.settingsChangeSound);
        public static void PlaySoftDropSound() => Play(a => a.softDropSound);
        public static void PlayTogglePauseSound() => Play(a => a.togglePauseSound);

        public static void SetMusicVolume(float volume)
        {
            _instance.music.volume = volume;
        }

        public static void SetSfxVolume(float volume)
        {
            _instance.sfx.volume = volume;
        }
    }
}
