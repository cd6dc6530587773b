/*
 * Static delegate fields act as a global event bus. Because they are plain public fields, any code
 * can raise, replace or subscribe to them, and listeners add and remove their own handlers.
 */
namespace Spacetris.UI
{
    public static class GameEvents
    {
        /// <summary>
        /// UIManager subscribes ShowResults here and reads the flag as "the game was cancelled"
        /// rather than ended normally.
        /// </summary>
        public static System.Action<bool> OnGameOver;
        public static System.Action<bool> OnPause;
    }

    public static class UIEvents
    {
        public static System.Action NewClassicGame;
        public static System.Action NewCasualGame;
        public static System.Action ShowHowToPlay;
        public static System.Action HideHowToPlay;
        public static System.Action ShowSettings;
        public static System.Action HideSettings;
        public static System.Action ShowHiscores;
        public static System.Action HideHiscores;
    }
}
