/*
 * Checks the highscore table's ranking, size limit, save/load round trip and handling of damaged
 * files, then the GameSettings frame-rate stepping, resolution stepping, clamping in Validate and
 * settings-file round trip. The private highscore list is read through the Table helper. Highscore
 * tests share the single file at HighscoreManager.DefaultPath, so each one writes or deletes that
 * file before it loads. Resolution tests index Screen.resolutions and assume it holds at least two
 * modes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Spacetris;
using Spacetris.UI;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class RulesTests
    {
        /// <summary>
        /// Highscores is a non-public instance property. If it is renamed, GetProperty returns null
        /// and the GetValue call throws.
        /// </summary>
        static List<HighscoresItem> Table(HighscoreManager m) => (List<HighscoresItem>)typeof(HighscoreManager)
            .GetProperty("Highscores", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m);

        static HighscoresItem Item(string name, int score) => new HighscoresItem { Name = name, Score = score };

        /// <summary>
        /// Converts a Unity Resolution into the DisplayMode shape GameSettings stores, so expected
        /// and actual modes can be compared directly.
        /// </summary>
        static DisplayMode Mode(Resolution r) => new DisplayMode { Width = r.width, Height = r.height, RefreshRate = r.refreshRate };

        [Fact]
        public void HighscoresRankTiesBelowOlderAndKeepTen()
        {
            var m = new HighscoreManager();
            // Even with every slot free, a score of 0 does not qualify for the table.
            Assert.False(m.IsScoreGoesInTable(0));
            m.Add(Item("a", 50));
            m.Add(Item("b", 70));
            // c ties a at 50 and is placed below it because it was added later.
            m.Add(Item("c", 50));
            Assert.Equal(new[] { "b", "a", "c" }, Table(m).Select(i => i.Name));
            // With only three entries the table has free slots, so a score of 1 qualifies.
            Assert.True(m.IsScoreGoesInTable(1));
            // Eight scores of 100 to 107 make eleven entries. The table keeps ten and drops c, the
            // later of the two 50s, which leaves a in tenth place.
            for (var i = 0; i < 8; i++)
            {
                m.Add(Item("x" + i, 100 + i));
            }
            Assert.Equal(10, Table(m).Count);
            Assert.Equal("a", Table(m)[9].Name);
            // Num is the 1-based rank, renumbered after every insert.
            Assert.Equal(Enumerable.Range(1, 10), Table(m).Select(i => i.Num));
            // In a full table, a score equal to the lowest (50) does not qualify and 51 does.
            Assert.False(m.IsScoreGoesInTable(50));
            Assert.True(m.IsScoreGoesInTable(51));
        }

        [Fact]
        public void HighscoresSurviveSaveAndLoad()
        {
            // Starts the test with no saved highscore file.
            File.Delete(HighscoreManager.DefaultPath);
            var m = new HighscoreManager();
            var end = new DateTime(2024, 5, 6, 7, 8, 9);
            m.Add(new HighscoresItem
            {
                Name = "Ann", Score = 300, Level = 3, Lines = 25, GameMode = GameMode.Casual,
                GameStartedAt = end.AddHours(-1), GameFinishedAt = end, GamePlayTime = new TimeSpan(0, 1, 2, 3, 400)
            });
            // Ann 300, then Bob 100 and Cy 200. The loaded order Ann, Cy, Bob shows that the
            // ranking by score survives the round trip.
            m.Add(Item("Bob", 100));
            m.Add(Item("Cy", 200));
            m.SaveHighscores();
            var t = Table(HighscoreManager.LoadHighscores());
            Assert.Equal(new[] { "Ann", "Cy", "Bob" }, t.Select(i => i.Name));
            Assert.Equal(new[] { 1, 2, 3 }, t.Select(i => i.Num));
            // Compares every field of the top entry in one tuple. The play time carries 400 ms, so
            // it is checked to the millisecond.
            Assert.Equal((300, 3, 25, GameMode.Casual, end.AddHours(-1), end, new TimeSpan(0, 1, 2, 3, 400)),
                (t[0].Score, t[0].Level, t[0].Lines, t[0].GameMode, t[0].GameStartedAt, t[0].GameFinishedAt, t[0].GamePlayTime));
        }

        [Theory]
        [InlineData("missing")]
        [InlineData("signature")]
        [InlineData("version")]
        [InlineData("truncated")]
        public void DamagedHighscoreFileGivesEmptyTable(string damage)
        {
            // Every case first saves a valid one-entry file and then damages it in a single way.
            var m = new HighscoreManager();
            m.Add(Item("Ann", 10));
            m.SaveHighscores();
            var b = File.ReadAllBytes(HighscoreManager.DefaultPath);
            // The UInt16 version stands just before the GZip stream's magic bytes.
            var version = Enumerable.Range(0, b.Length - 1).First(i => b[i] == 0x1f && b[i + 1] == 0x8b) - 2;
            // The signature case flips the low bit of byte 0. The version case increments the
            // first byte of the UInt16 version. The truncated case keeps only the first half of
            // the bytes.
            switch (damage)
            {
                case "signature": b[0] ^= 1; break;
                case "version": b[version]++; break;
                case "truncated": b = b[..(b.Length / 2)]; break;
            }
            File.WriteAllBytes(HighscoreManager.DefaultPath, b);
            // This case writes the file and then deletes it, so the load finds no file at all.
            if (damage == "missing")
            {
                File.Delete(HighscoreManager.DefaultPath);
            }
            // Each kind of damage must give an empty table rather than an exception.
            Assert.Empty(Table(HighscoreManager.LoadHighscores()));
        }

        [Fact]
        public void FrameRateStepsByTwoWithinLimits()
        {
            var s = new GameSettings();
            // A single increase gives 122, so the default limit is 120 and the step is 2.
            s.IncreaseFrameRateLimit();
            Assert.Equal(122, s.FrameRateLimit);
            // 32 steps down to 30, and the second decrease leaves it at 30, the lower bound.
            s.FrameRateLimit = 32;
            s.DecreaseFrameRateLimit();
            s.DecreaseFrameRateLimit();
            Assert.Equal(30, s.FrameRateLimit);
            // 238 steps up to 240, and the second increase leaves it at 240, the upper bound.
            s.FrameRateLimit = 238;
            s.IncreaseFrameRateLimit();
            s.IncreaseFrameRateLimit();
            Assert.Equal(240, s.FrameRateLimit);
        }

        [Fact]
        public void ResolutionWalksScreenModesAndStopsAtEnds()
        {
            var r = Screen.resolutions;
            var s = new GameSettings { DisplayMode = Mode(r[0]) };
            // Each settings object here is validated before any resolution step.
            s.Validate();
            // At the first mode, stepping back stays put and ResolutionChanged stays false.
            s.PrevResolution();
            Assert.False(s.ResolutionChanged);
            Assert.Equal(Mode(r[0]), s.DisplayMode);
            for (var i = 1; i < r.Length; i++)
            {
                s.NextResolution();
                Assert.Equal(Mode(r[i]), s.DisplayMode);
            }
            // Only after real steps does ResolutionChanged become true.
            Assert.True(s.ResolutionChanged);
            // Stepping past the last mode stays on it, and one step back then reaches the
            // second-to-last mode.
            s.NextResolution();
            Assert.Equal(Mode(r[^1]), s.DisplayMode);
            s.PrevResolution();
            Assert.Equal(Mode(r[^2]), s.DisplayMode);
            // Starting at the top mode, NextResolution leaves ResolutionChanged false.
            var top = new GameSettings { DisplayMode = Mode(r[^1]) };
            top.Validate();
            top.NextResolution();
            Assert.False(top.ResolutionChanged);
        }

        [Fact]
        public void ValidateClampsAndFallsBack()
        {
            // Volume -1 clamps to 0 and 9 clamps to 3, frame rate 10 is raised to 30, and the
            // unset DisplayMode falls back to the current resolution.
            var s = new GameSettings { MusicVolume = -1, SfxVolume = 9, FrameRateLimit = 10 };
            s.Validate();
            Assert.Equal((0, 3, 30, Mode(Screen.currentResolution)), (s.MusicVolume, s.SfxVolume, s.FrameRateLimit, s.DisplayMode));
            // Validate keeps this 800x600 at 75 Hz mode as given and lowers the frame rate from
            // 999 to 240. The next step then lands on Screen.resolutions[1], as if the kept mode
            // stood at index 0.
            var odd = new DisplayMode { Width = 800, Height = 600, RefreshRate = 75 };
            var t = new GameSettings { DisplayMode = odd, FrameRateLimit = 999 };
            t.Validate();
            Assert.Equal((odd, 240), (t.DisplayMode, t.FrameRateLimit));
            t.NextResolution();
            Assert.Equal(Mode(Screen.resolutions[1]), t.DisplayMode);
        }

        [Fact]
        public void SettingsFileRoundTripsOverALongerFile()
        {
            var path = TestSetup.DataFile("settings.json");
            // The existing file is over 4000 characters, longer than the one Save writes. Reading
            // it back checks that no leftover text from the old file spoils the new one.
            File.WriteAllText(path, "{" + new string(' ', 4000) + "\"MusicVolume\": 2}");
            var mode = new DisplayMode { Width = 1600, Height = 900, RefreshRate = 60 };
            // The using blocks close the writer before the reader opens the same path.
            using (var w = new SimpleSerializer(path))
            {
                w.Save(new GameSettings { FrameRateLimit = 200, MusicVolume = 1, SfxVolume = 0, Fullscreen = false, VSync = true, DisplayMode = mode });
            }
            GameSettings g;
            using (var r = new SimpleDeserializer(path))
            {
                g = r.Load<GameSettings>();
            }
            Assert.Equal((200, 1, 0, false, true, mode), (g.FrameRateLimit, g.MusicVolume, g.SfxVolume, g.Fullscreen, g.VSync, g.DisplayMode));
        }
    }
}
