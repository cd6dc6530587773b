using System;
using System.IO;
using System.Linq;
using Spacetris;
using Spacetris.UI;
using Sprites;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Game.Tests.TestSetup;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace Game.Tests
{
    // One test per job, through the loaded scene: start, new games, moves, scoring, casual and classic
    // play, game over, high scores, how to play, settings, quit, the starfield and the sounds.
    public class JobTests
    {
        /// <summary>
        /// Include finds the Tetris component even while its object is inactive, as it is in the
        /// menu; prefab copies are still never returned.
        /// </summary>
        private static Tetris T => Object.FindFirstObjectByType<Tetris>(FindObjectsInactive.Include);

        private static void Do(params string[] commands)
        {
            foreach (var command in commands)
                Player.Do(command);
        }

        /// <summary>
        /// Empty lines are dropped, so indexes such as lines[2] or the slice [1..4] count only the
        /// lines that have text.
        /// </summary>
        private static string[] Lines() => Player.Draw().Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// Exclude returns only components on objects that are active in the hierarchy; destroyed
        /// objects and prefabs never appear.
        /// </summary>
        private static T[] All<T>() where T : Object =>
            Object.FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

        /// <summary>
        /// Gives the first figure parented directly to holder, or null when there is none, which
        /// the callers test with the implicit bool.
        /// </summary>
        private static Figure Under(Transform holder) => All<Figure>().FirstOrDefault(f => f.transform.parent == holder);

        /// <summary>
        /// This is the figure in play. It is null between a landing and the next spawn, and that
        /// null ends DropToTop's loop.
        /// </summary>
        private static Figure Falling() => Under(T.cellsHolder);

        /// <summary>
        /// Gives one world position per direct child, one for each cell; the Transform enumerator
        /// walks a snapshot of the children.
        /// </summary>
        private static Vector3[] CellsOf(Figure f) => f.transform.Cast<Transform>().Select(c => c.position).ToArray();

        // Frozen cells, not flying off.
        private static Transform[] Frozen() => T.cellsHolder.Cast<Transform>()
            .Where(c => c.GetComponent<CellClearAnimation>() is { enabled: false }).ToArray();

        /// <summary>
        /// Random is seeded after the scene loads, so figure picks from here on repeat from run to
        /// run. The presets, when given, replace the figure set before any game starts.
        /// </summary>
        private static Tetris Load(params FigurePreset[] figures)
        {
            TestSetup.LoadScene();
            Random.InitState(1);
            if (figures.Length > 0)
                T.figures = figures;
            return T;
        }

        /// <summary>
        /// Hard-drops figures 0.1 s apart until none is falling. The cap of 40 ends the loop even
        /// if game over never comes.
        /// </summary>
        private static void DropToTop()
        {
            for (var i = 0; i < 40 && Falling(); i++)
                Do("HardDrop", "wait 0.1");
        }

        [Fact]
        public void StartShowsMenuAndAppliesSettings()
        {
            TestSetup.LoadScene();
            // The settings file is written before the game's own scene loads, so its start reads a
            // frame rate limit of 500, which shows as fps 240 on the first line below.
            using (var serializer = new SimpleSerializer(TestSetup.DataFile("settings.json")))
                serializer.Save(new GameSettings { FrameRateLimit = 500, VSync = true });
            // This is set to 1 first, so the check for 120 below proves that the start code sets
            // it.
            InputSystem.pollingFrequency = 1;
            Player.Load(Program.LoadScene);
            Player.Frame();
            var lines = Lines();
            Assert.Contains("vSync 1 fps 240 ", lines[0]);
            Assert.Equal("> [New game]", lines[2]);
            Assert.Equal("  " + Application.version, lines[^1]);
            Assert.Equal(120, InputSystem.pollingFrequency);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NewGameSpawnsAtTopCentre(bool casual)
        {
            var t = Load();
            // A casual game starts from its own button. A classic game starts from Submit on New
            // game, the entry selected when the menu opens.
            Do(casual ? "click NewCasualGameButton" : "Submit");
            // Right after the start the Tetris object sits above y 1. After 1.2 s it has come down
            // to 0.
            Assert.True(t.gameObject.activeSelf && t.transform.position.y > 1);
            Do("wait 1.2");
            Assert.Equal(0, t.transform.position.y);
            var cells = CellsOf(Falling());
            Assert.Equal(19, cells.Max(c => c.y));
            // Leftmost plus rightmost x is twice the figure's centre. A four-wide figure in
            // columns 3 to 6 gives 9, and a three-wide one in 3 to 5 gives 8.
            Assert.InRange(cells.Min(c => c.x) + cells.Max(c => c.x), 8, 9);
            // The preview under nextHolder is drawn right of the board, past x 10.
            Assert.All(CellsOf(Under(t.nextHolder)), c => Assert.True(c.x > 10));
            // The player draws a sprite as its name's first letter, so an H below the HUD rows is
            // a HighlightLine sprite, which appears only in casual games.
            Assert.Equal(casual, Lines().Skip(4).Any(l => l.Contains('H')));
            var highlights = All<SpriteRenderer>().Where(r => r.sprite?.name == "HighlightLine").Select(r => r.transform.position.x).OrderBy(x => x);
            // A casual game puts one highlight on each distinct column that the falling figure
            // covers, sorted by x; a classic game has none.
            Assert.Equal(casual ? cells.Select(c => c.x).Distinct().OrderBy(x => x) : new float[0], highlights);
        }

        [Fact]
        public void FigureMovesRotatesAndDrops()
        {
            var t = Load();
            // With only the T preset left, every spawn is a T.
            t.figures = new[] { t.figures.First(p => p.name == "T") };
            Do("Submit", "wait 1.5");
            var f = Falling();
            var x = f.Position.x;
            // Move 1 followed by Move 0 is a press and a release, so the figure moves exactly one
            // column.
            Do("Move 1", "Move 0");
            Assert.Equal(x + 1, f.Position.x);
            // Holding left moves one column at once, and after 0.2 s nothing has repeated. Another
            // 0.5 s of holding carries the figure to the wall at x 0.
            Do("Move -1", "wait 0.2");
            Assert.Equal(x, f.Position.x);
            Do("wait 0.5");
            Assert.Equal(0, CellsOf(f).Min(c => c.x));
            // The key is released, then one tap right puts the figure's left edge at column 1.
            Do("Move 0", "Move 1", "Move 0", "wait 0.4");
            Assert.Equal(1, CellsOf(f).Min(c => c.x));
            var rotation = f.Rotation;
            Do("Rotate", "wait 0.6");
            // Rotation counts quarter turns modulo 4, so a rotation of 3 wraps to 0.
            Assert.Equal((rotation + 1) % 4, f.Rotation);
            var y = f.Position.y;
            Do("SoftDrop", "wait 0.05");
            // Soft drop held for 0.05 s already moves the figure down at least three rows.
            Assert.True(f.Position.y <= y - 3);
            Do("wait 0.5");
            // Within 0.5 s of the soft drop the T's four cells have frozen and a new figure has
            // taken its place.
            Assert.Equal(4, Frozen().Length);
            Assert.NotEqual(f, Falling());
            f = Falling();
            Do("HardDrop", "wait 0.1");
            // A hard drop freezes the second T at once, giving 8 frozen cells after 0.1 s.
            Assert.Equal(8, Frozen().Length);
            Assert.NotEqual(f, Falling());
        }

        [Fact]
        public void HudShowsClearedLine()
        {
            // The ten-wide first row of this preset fills a whole board row on landing, so one
            // hard drop clears one line. With one row per level, that takes the level from 1 to 2.
            var t = Load(Preset("##########", "#........."));
            t.rowsPerLevel = 1;
            Do("Submit", "wait 1.5", "HardDrop", "wait 0.2");
            Assert.Equal(new[] { "  Score 12", "  Level 2", "  Lines 1" }, Lines()[1..4]);
        }

        [Fact]
        public void CasualPauseResumeAndQuit()
        {
            var t = Load();
            Do("click NewCasualGameButton", "wait 1.5");
            var f = Falling();
            foreach (var resume in new[] { "Cancel", "Submit" })
            {
                // While paused, timeScale is 0, so the figure stays at the same height through
                // another 0.5 s of waiting.
                Do("Pause", "wait 0.5");
                var y = f.Position.y;
                Assert.Contains("> [Resume]", Lines());
                Assert.Equal(0, Time.timeScale);
                Do("wait 0.5");
                Assert.Equal(y, f.Position.y);
                // Both Cancel and Submit resume, and the figure falls again at timeScale 1.
                Do(resume, "wait 0.5");
                Assert.DoesNotContain("  Paused", Lines());
                Assert.True(f.Position.y < y && Time.timeScale == 1);
            }
            // Pause followed by the Quit button ends the casual game: the menu returns and the
            // Tetris object is inactive.
            Do("Pause", "click QuitButton");
            Assert.Contains("> [New casual game]", Lines());
            Assert.False(t.gameObject.activeSelf);
        }

        [Fact]
        public void CasualBonusRemovesLastFigure()
        {
            const string hint = "  Bonus: remove last figure ready";
            var t = Load(Preset("##########"));
            t.rowsPerLevel = t.levelsPerRemoveLastFigure = 1;
            Do("click NewCasualGameButton", "wait 1.5");
            // The falling figure and the preview were already picked from the full-row set, so the
            // first two hard drops each clear a line and leave the board empty, and the bonus is
            // not yet offered.
            t.figures = new[] { Preset("#") };
            Do("HardDrop", "wait 0.2", "HardDrop", "wait 0.2");
            Assert.False(t.RemoveLastFigureAvailable);
            Assert.DoesNotContain(hint, Lines());
            // The third drop is a single cell, which stays frozen and makes the bonus available.
            Do("HardDrop", "wait 0.2");
            Assert.Single(Frozen());
            Assert.True(t.RemoveLastFigureAvailable);
            Assert.Contains(hint, Lines());
            // Using the bonus takes that one cell off the board and removes the hint.
            Do("RemoveLastFigure");
            Assert.Empty(Frozen());
            Assert.DoesNotContain(hint, Lines());
            // Asked again with no bonus left, RemoveLastFigure changes nothing, and the new cell
            // stays.
            Do("HardDrop", "wait 0.2", "RemoveLastFigure");
            Assert.Single(Frozen());
        }

        [Fact]
        public void ClassicPauseOrCancelEndsGame()
        {
            var t = Load();
            // In a classic game, Pause ends the game and goes straight back to the menu.
            Do("Submit", "wait 1.5", "Pause");
            Assert.Contains("> [New game]", Lines());
            Assert.False(t.gameObject.activeSelf);
            Do("Submit", "wait 1.5", "HardDrop", "wait 0.2");
            // CancelGame is called directly here. The HUD still shows score 0 after 0.3 s, and the
            // menu is back within 3 more seconds.
            t.CancelGame();
            Do("wait 0.3");
            Assert.Contains("  Score 0", Lines());
            Do("wait 3");
            Assert.Contains("> [New game]", Lines());
            Assert.False(t.gameObject.activeSelf);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void GameOverShowsResults(bool scoring)
        {
            var pillar = Preset("#", "#", "#", "#");
            // With scoring, the first falling figure and the preview are full rows that clear, so
            // the score is not zero. Otherwise only four-tall pillars fall and the score stays 0.
            var t = Load(scoring ? Preset("##########") : pillar);
            Do("Submit", "wait 1.5");
            t.figures = new[] { pillar };
            DropToTop();
            Do("wait 0.5");
            // At game over the board still holds cells but Frozen finds none, so every cell's
            // CellClearAnimation is running or absent.
            Assert.True(t.cellsHolder.Cast<Transform>().Any() && Frozen().Length == 0);
            Assert.Contains("  Score " + t.Score, Lines());
            var left = false;
            // Steps single frames, at most 900, until the Tetris object turns inactive, and notes
            // whether it rose above y 0 on the way.
            for (var i = 0; i < 900 && t.gameObject.activeSelf; i++)
            {
                left |= t.transform.position.y > 0;
                Player.Frame();
            }
            Assert.True(left);
            Do("wait 0.1");
            var lines = Lines();
            Assert.Contains("  Results", lines);
            Assert.Contains("  Score " + (scoring ? 164 : 0), lines);
            if (scoring)
            {
                // Name entry is marked while the field is empty, in both halves of the caret's blink.
                Assert.All(Enumerable.Range(0, 60), _ => { Player.Frame(); Assert.Contains(Lines(), l => l.StartsWith("> Name")); });
                Do("type Ann");
                Assert.Contains(Lines(), l => l.StartsWith("> Name Ann"));
                // The focused name field's caret blinks: shown in some frames, hidden in others.
                var caret = Enumerable.Range(0, 60).Select(_ => { Player.Frame(); return Lines().Contains("> Name Ann_"); });
                Assert.Equal(new[] { false, true }, caret.Distinct().OrderBy(c => c));
                Do("Submit");
                // Submitting stores the row as rank 1, Ann, Classic, score 164, level 1, 2 lines,
                // followed by the time columns.
                Assert.Contains(Lines(), l => l.StartsWith("  1 Ann Classic 164 1 2 "));
                Do("Submit");
            }
            else
            {
                // Without a score the name is fixed to Nobody and only OK is offered; after Cancel
                // the table has no Ann row.
                Assert.Contains("  Name Nobody", lines);
                Assert.Contains("> [OK]", lines);
                Do("Cancel");
            }
            Assert.Contains("> [New game]", Lines());
            Do("click HiscoresButton");
            Assert.Equal(scoring, Lines().Any(l => l.StartsWith("  1 Ann Classic 164 1 2 ")));
        }

        [Fact]
        public void HiscoresShowSavedTable()
        {
            Load();
            var table = new HighscoreManager();
            foreach (var (name, score) in new[] { ("Bob", 50), ("Cid", 80) })
            {
                table.Add(new HighscoresItem { Name = name, Score = score, Level = 2, Lines = 15 });
            }
            table.Add(new HighscoresItem
            {
                Name = "Ann", Score = 120, Level = 3, Lines = 25, GameMode = GameMode.Casual,
                GameFinishedAt = new DateTime(2024, 5, 6, 7, 8, 9), GamePlayTime = new TimeSpan(0, 1, 2, 3, 400)
            });
            table.SaveHighscores();
            Do("click HiscoresButton");
            // Table rows are the unselected lines whose third character is a digit, the rank.
            var rows = Lines().Where(l => l.StartsWith("  ") && char.IsDigit(l[2])).ToArray();
            // Rows are ranked by score, highest first (120, 80, 50), not in the order they were
            // added.
            Assert.Equal(new[] { "1 Ann", "2 Cid", "3 Bob" }, rows.Select(r => r[2..7]));
            // The columns are rank, name, mode, score, level, lines, the date as yyyy-MM-dd and
            // the play time as h:mm:ss.f, so 1 h 2 min 3.4 s prints as 1:02:03.4.
            Assert.Equal("  1 Ann Casual 120 3 25 2024-05-06 1:02:03.4", rows[0]);
            // An unset date and play time print as the DateTime and TimeSpan defaults, and an
            // unset mode prints as Classic.
            Assert.Equal("  3 Bob Classic 50 2 15 0001-01-01 0:00:00.0", rows[2]);
            Assert.DoesNotContain("  Results", Lines());
            Do("Cancel");
            Assert.Contains("> [Hiscores]", Lines());
        }

        [Theory]
        [InlineData("Submit")]
        [InlineData("Cancel")]
        public void HowToPlayOpensAndGoesBack(string back)
        {
            Load();
            Do("click HowToPlayButton");
            Assert.Contains("> [OK]", Lines());
            // Both Submit on OK and Cancel return to the menu with How to play selected.
            Do(back);
            Assert.Contains("> [How to play]", Lines());
        }

        [Fact]
        public void SettingsChangeAndSave()
        {
            // Screen is static and outlives each scene load, so the resolution is reset to
            // 1920x1080 here and again at the end.
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow, 60);
            Load();
            var audio = All<AudioManager>()[0];
            // Reads settings.json afresh on each call, so it shows what the game saved last.
            GameSettings Saved()
            {
                using var deserializer = new SimpleDeserializer(TestSetup.DataFile("settings.json"));
                return deserializer.Load<GameSettings>();
            }
            // Entered as a user does, and left at once: nothing changes.
            Do("Navigate down", "Navigate down", "Navigate down", "Navigate down", "Submit");
            Assert.Contains("> Resolution 1920x1080 60Hz", Lines());
            Do("Cancel");
            Assert.StartsWith("1920 x 1080 ", Lines()[0]);
            Assert.Equal(1920, Saved().DisplayMode.Width);
            Do("Submit", "Navigate right", "Navigate down", "Submit", "Navigate down", "Navigate right",
                "Navigate down", "Navigate left", "Navigate down", "Navigate down", "Navigate up", "Navigate left",
                "Navigate down", "Navigate left", "Navigate left");
            // Still inside the menu, the status line keeps 1920 x 1080 FullScreenWindow; the new
            // choices show only in the menu rows.
            Assert.Equal(new[] { "1920 x 1080 @ 60Hz FullScreenWindow vSync 1 fps 122 cursor None visible", "  Settings",
                "  Resolution 2560x1440 60Hz", "  VSync On", "  Frame rate limit [122]", "  Fullscreen Off",
                "  Music volume [>> ]", "> Sfx volume [>  ]", "  [Back]" }, Lines());
            // Volumes go in thirds: two steps, drawn as >>, give 2/3, and one step gives 1/3. They
            // are saved as the step counts 2 and 1.
            Assert.Equal((2 / 3f, 1 / 3f), (audio.music.volume, audio.sfx.volume));
            Do("click QuitSettingsButton");
            // Leaving through the button applies the choices, so the display becomes 2560 x 1440
            // Windowed because Fullscreen is Off.
            Assert.Equal("2560 x 1440 @ 60Hz Windowed vSync 1 fps 122 cursor None visible", Lines()[0]);
            Assert.Contains("> [Settings]", Lines());
            var s = Saved();
            Assert.Equal((2560, true, 122, false, 2, 1),
                (s.DisplayMode.Width, s.VSync, s.FrameRateLimit, s.Fullscreen, s.MusicVolume, s.SfxVolume));
            // Cancel also keeps and saves a change: one step left from 2560x1440 in the resolution
            // list is 1920x1080, and that width is what gets stored.
            Do("click SettingsButton", "Navigate left", "Cancel");
            Assert.Equal(1920, Saved().DisplayMode.Width);
            Screen.SetResolution(1920, 1080, FullScreenMode.FullScreenWindow, 60);
        }

        [Fact]
        public void QuitEndsHalfASecondLater()
        {
            Load();
            Do("click QuitButton");
            // Once Quit is clicked only the status line is drawn. The quit flag comes between 0.4
            // and 0.55 s later.
            Assert.Single(Lines());
            Player.Wait(0.4f);
            Assert.False(Player.Quit);
            Player.Wait(0.15f);
            Assert.True(Player.Quit);
        }

        [Fact]
        public void StarfieldWidensAndNarrows()
        {
            Load();
            var star = All<StarfieldAnimation>()[0].transform;
            Do("click HowToPlayButton", "wait 0.5");
            // How to play stretches the star's y scale toward 50: it is partway there after 0.5 s,
            // fully there by 1.1 s, and back at 1 within 1.1 s of going back.
            Assert.InRange(star.localScale.y, 2, 49);
            Do("wait 0.6");
            Assert.Equal(50, star.localScale.y);
            Do("Cancel", "wait 1.1");
            Assert.Equal(1, star.localScale.y);
        }

        private static void Hears(string clips, Action act)
        {
            var error = Console.Error;
            // The audio stub writes each play to Console.Error, so that stream is swapped for a
            // buffer while act runs and put back afterwards.
            var captured = new StringWriter();
            Console.SetError(captured);
            act();
            Console.SetError(error);
            // Each space-separated clip must appear. The trailing space keeps a clip name from
            // matching a longer name that starts with it.
            Assert.All(clips.Split(' '), clip => Assert.Contains("sound " + clip + " ", captured.ToString()));
        }

        private static void Hears(string clips, params string[] commands) => Hears(clips, () => Do(commands));

        [Fact]
        public void EventsPlaySounds()
        {
            var t = Load(Preset("##########"));
            t.rowsPerLevel = t.levelsPerRemoveLastFigure = 1;
            Hears("menuSelectSound", "Navigate down");
            Hears("menuClickSound", "click SettingsButton");
            Hears("settingsChangeSound", "Navigate right");
            Hears("menuClickSound", "Cancel");
            Hears("menuClickSound", "click NewCasualGameButton", "wait 1.5");
            t.figures = new[] { Preset("#") };
            Hears("softDropSound", "SoftDrop");
            // The full-row figure that was already falling lands during this wait, so one wait
            // hears its freeze, the line clear, the perfect clear of the now empty board, the
            // level up and the bonus.
            Hears("freezeSound clearSound perfectClearSound levelUpSound removeLastFigureBonusSound", "wait 0.5");
            // The preview was also a full row, so a hard drop freezes it and clears another line.
            Hears("hardDropSound freezeSound clearSound", "HardDrop", "wait 0.2");
            Hears("moveSound", "Move 1", "Move 0");
            Hears("rotateSound", "Rotate");
            // The single cells dropped from here on leave something on the board, so
            // RemoveLastFigure has a figure to take.
            Hears("removeLastFigureSound", "HardDrop", "wait 0.2", "RemoveLastFigure");
            Hears("togglePauseSound", "Pause");
            Hears("togglePauseSound", "Cancel");
            // Passing DropToTop as the action keeps dropping until game over and checks that its
            // sound plays.
            Hears("gameOverSound", DropToTop);
        }
    }
}
