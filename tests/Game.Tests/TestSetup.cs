using System;
using System.IO;
using System.Runtime.CompilerServices;
using Spacetris;
using Spacetris.UI;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    internal static class TestSetup
    {
        /// <summary>
        /// The game keeps its files under PERSISTENT_DATA_PATH: a fresh folder for this run.
        /// </summary>
        [ModuleInitializer]
        internal static void PointDataPathAtTempFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", folder);
        }

        /// <summary>
        /// A figure of one shape, given as rows of '#' and '.', top row first.
        /// </summary>
        internal static FigurePreset Preset(params string[] rows)
        {
            var preset = ScriptableObject.CreateInstance<FigurePreset>();
            preset.shapes = new[] { new FigureShape { shape = new ShapeGrid { rows = rows } } };
            return preset;
        }

        internal static string DataFile(string name) => Path.Combine(Application.persistentDataPath, name);

        /// <summary>
        /// Removes the saved files, then loads the scene with the static events nulled, as a fresh
        /// start would have them.
        /// </summary>
        internal static void LoadScene()
        {
            File.Delete(DataFile("settings.json"));
            File.Delete(DataFile("highscores"));
            GameEvents.OnGameOver = null;
            GameEvents.OnPause = null;
            UIEvents.NewClassicGame = UIEvents.NewCasualGame = null;
            UIEvents.ShowHowToPlay = UIEvents.HideHowToPlay = null;
            UIEvents.ShowSettings = UIEvents.HideSettings = null;
            UIEvents.ShowHiscores = UIEvents.HideHiscores = null;
            Player.Load(Program.LoadScene);
            Player.Frame();
        }
    }
}
