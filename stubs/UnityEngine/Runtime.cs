// Stand-in for Unity's Time, Debug, Application, ScriptableObject and the script attributes.
using System;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Time
    {
        internal static double timeAsDouble;
        internal static double unscaledTime;
        internal static int frameCount;

        /// <summary>
        /// Scaled game time, like deltaTime.
        /// </summary>
        public static float time => (float)timeAsDouble;
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);

        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Application
    {
        private static string _persistentDataPath;

        public static string persistentDataPath
        {
            get
            {
                // The path comes from the PERSISTENT_DATA_PATH variable, or else a folder under
                // the user's application data, and the folder is created on every read. Unity uses
                // a per-company, per-product folder and reads no such variable.
                _persistentDataPath ??= Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") ??
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "falling-blocks");
                Directory.CreateDirectory(_persistentDataPath);
                return _persistentDataPath;
            }
        }

        public static string version => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3) ?? "";

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit() => Player.Quit = true;
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    public enum RuntimeInitializeLoadType
    {
        AfterSceneLoad = 0,
        BeforeSceneLoad = 1,
        AfterAssembliesLoaded = 2,
        BeforeSplashScreen = 3,
        SubsystemRegistration = 4
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType)
        {
            this.loadType = loadType;
        }

        public RuntimeInitializeLoadType loadType { get; }
    }
}
