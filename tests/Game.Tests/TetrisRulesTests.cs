/*
 * Plays real games in the loaded scene through Player input and frames and reads the well from
 * transforms under cellsHolder. Each test reloads the scene through TestSetup.LoadScene, places
 * its chosen presets in Tetris.figures and presses Submit to start. Cells turns child positions
 * relative to cellsHolder into rounded integer grid coordinates. Frozen keeps the settled cells
 * that are not part of the falling figure. The tests cover spawn placement, preview centring, wall
 * stops and kicks, natural landing, stacking to game over, and scoring and levels.
 */
using System.Collections.Generic;
using System.Linq;
using Spacetris;
using UnityEngine;
using Xunit;
using static Game.Tests.TestSetup;
using Object = UnityEngine.Object;

namespace Game.Tests
{
    public class TetrisRulesTests
    {
        /// <summary>
        /// Every call reloads the scene, so each test, and each loop pass in the spawn test, starts
        /// from an empty well. Inactive objects are included in the search.
        /// </summary>
        private static Tetris Load()
        {
            TestSetup.LoadScene();
            return Object.FindFirstObjectByType<Tetris>(FindObjectsInactive.Include);
        }

        // Starts a classic game with these figures and waits for the first spawn.
        private static Figure Begin(Tetris t, params FigurePreset[] figures)
        {
            // The presets are set before Submit so that the first spawn and preview draw from
            // them.
            t.figures = figures;
            Player.Do("Submit");
            return Spawn(t, null);
        }

        /// <summary>
        /// The falling figure is the active Figure parented directly to cellsHolder. The check on
        /// the parent excludes the preview under nextHolder.
        /// </summary>
        private static Figure Falling(Tetris t) =>
            Object.FindObjectsByType<Figure>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .FirstOrDefault(f => f.transform.parent == t.cellsHolder);

        // Frames until a figure other than old falls; null if none comes.
        private static Figure Spawn(Tetris t, Figure old)
        {
            // After 600 frames with no new figure it returns null, so the test fails instead of
            // looping forever.
            for (var i = 0; i < 600; i++)
            {
                var f = Falling(t);
                if (f != null && f != old)
                    return f;
                Player.Frame();
            }
            return null;
        }

        // Cells in well coordinates, sorted.
        private static Vector2Int[] Cells(Tetris t, IEnumerable<Transform> cells) => cells
            .Select(c => c.position - t.cellsHolder.position)
            .Select(p => new Vector2Int(Mathf.RoundToInt(p.x), Mathf.RoundToInt(p.y)))
            .OrderBy(v => v.x).ThenBy(v => v.y).ToArray();

        /// <summary>
        /// A figure's cells are its child transforms.
        /// </summary>
        private static Vector2Int[] Cells(Tetris t, Figure f) => Cells(t, f.transform.Cast<Transform>());

        /// <summary>
        /// Excludes children carrying a Figure and cells whose clear animation is enabled.
        /// </summary>
        private static Vector2Int[] Frozen(Tetris t) =>
            Cells(t, t.cellsHolder.Cast<Transform>().Where(c => !c.GetComponent<Figure>() && !c.GetComponent<Sprites.CellClearAnimation>().enabled));

        [Fact]
        public void EveryPresetAndRotationSpawnsTopCentreAndPreviewsCentred()
        {
            var presets = Load().figures;
            Assert.Equal(7, presets.Length);
            for (var p = 0; p < presets.Length; p++)
            {
                for (var r = 0; r < presets[p].shapes.Length; r++)
                {
                    var shape = presets[p].shapes[r];
                    var t = Load();
                    // Each rotation is wrapped in its own one-shape preset, so it spawns exactly
                    // as stored.
                    var cells = Cells(t, Begin(t, Preset(shape.shape.rows)));
                    // Expected left column in a 10-wide well: width 4 gives 5-2=3, width 3 gives
                    // 5-1-1=3, and width 1 gives 5-0-1=4.
                    var left = t.gridWidth / 2 - shape.size.x / 2 + (shape.size.x % 2 == 1 ? -1 : 0);
                    // p and r sit in the tuple so that a failure names the preset and the
                    // rotation. The top cell must be on row gridHeight-1.
                    Assert.Equal((p, r, t.gridHeight - 1, left), (p, r, cells.Max(c => c.y), cells.Min(c => c.x)));

                    // The preview's bounding box (not the cells' mean, off for T, J, L) is centred.
                    var preview = t.nextHolder.Cast<Transform>().Single().Cast<Transform>()
                        .Select(c => c.position).ToArray();
                    var centre = new Vector2((preview.Min(c => c.x) + preview.Max(c => c.x)) / 2,
                        (preview.Min(c => c.y) + preview.Max(c => c.y)) / 2);
                    // nextHolder holds a single preview object whose four children are the cells.
                    Assert.Equal((p, r, 4), (p, r, preview.Length));
                    Assert.True(System.Math.Abs(centre.x - t.nextHolder.position.x) < 1e-3f &&
                                System.Math.Abs(centre.y - t.nextHolder.position.y) < 1e-3f,
                        $"preset {p} rotation {r}: preview centre {centre.x},{centre.y}");
                }
            }
        }

        [Fact]
        public void HeldMoveStopsAtTheWallAndRotationThereIsKickedInside()
        {
            // The I upright in its column 1 (rotation 3): turning at the left wall needs a kick of +1.
            var t = Load();
            // Plays only the first preset, which the next line checks is the I.
            var f = Begin(t, t.figures[0]);
            Assert.Equal("####", t.figures[0].shapes[0].shape.rows[1]);
            // Rotates at most three times to reach rotation 3.
            for (var i = 0; i < 3 && f.Rotation != 3; i++)
                Player.Do("Rotate");
            Assert.Equal(3, f.Rotation);

            // Holds left for one second, then releases. The figure must stop at column 0 with all
            // four cells there.
            Player.Do("Move -1");
            Player.Wait(1);
            Player.Do("Move 0");
            var cells = Cells(t, f);
            Assert.Equal(0, cells.Min(c => c.x));
            Assert.Equal(4, cells.Count(c => c.x == 0));

            Player.Do("Rotate");
            cells = Cells(t, f);
            // The rotation wraps from 3 to 0, and the cells lie flat in one row on columns 0 to 3.
            Assert.Equal(0, f.Rotation);
            Assert.Equal(new[] { 0, 1, 2, 3 }, cells.Select(c => c.x));
            Assert.Single(cells.Select(c => c.y).Distinct());
        }

        [Fact]
        public void FigureFallingUntouchedFreezesOnTheFloorAndTheNextSpawns()
        {
            var t = Load();
            // A fixed seed makes the random choice among all presets repeat on every run.
            Random.InitState(3);
            var f = Begin(t, t.figures);
            var last = Cells(t, f);
            // Cells are recorded before each frame, so last holds the figure's final position
            // before another figure replaces it.
            for (var i = 0; i < 600 && Falling(t) == f; i++)
            {
                last = Cells(t, f);
                Player.Frame();
            }

            var next = Falling(t);
            Assert.NotNull(next);
            // It landed on row 0, its cells are exactly the frozen ones, and the next figure
            // appears on the top row.
            Assert.Equal(0, last.Min(c => c.y));
            Assert.Equal(last, Frozen(t));
            Assert.Equal(t.gridHeight - 1, Cells(t, next).Max(c => c.y));
        }

        [Fact]
        public void StackBlocksMovesAndASpawnOnItEndsTheGame()
        {
            var t = Load();
            // A one-wide bar spawns in column 4, since 5-0-1=4.
            var f = Begin(t, Preset("#", "#", "#", "#"));
            // Four hard drops stack rows 0 to 15 in column 4. After the loop, f is the fifth
            // figure.
            for (var i = 0; i < 4; i++)
            {
                Player.Do("HardDrop");
                f = Spawn(t, f);
                Assert.NotNull(f);
            }
            Assert.Equal(Enumerable.Range(0, 16).Select(y => new Vector2Int(4, y)), Frozen(t));

            // The fifth spawns on the column: step aside, fall beside it, and try to step back.
            Player.Do("Move 1");
            Player.Do("Move 0");
            // Cells sort by x, then y, so index 0 is the figure's lowest cell.
            Assert.Equal(5, Cells(t, f)[0].x);
            // Waits until the figure is beside the stack, where stepping back to column 4 must be
            // blocked.
            while (Cells(t, f)[0].y > 15)
                Player.Frame();
            Player.Do("Move -1");
            Player.Do("Move 0");
            Assert.Equal(5, Cells(t, f)[0].x);

            // This figure drops in column 5, and the sixth is hard-dropped. After that, no figure
            // falls and the Tetris object goes inactive within 900 frames, with an [OK] prompt
            // drawn.
            Player.Do("HardDrop");
            f = Spawn(t, f);
            Assert.NotNull(f);
            Player.Do("HardDrop");
            Player.Wait(0.1f);
            Assert.Null(Falling(t));
            for (var i = 0; i < 900 && t.gameObject.activeSelf; i++)
                Player.Frame();
            Assert.False(t.gameObject.activeSelf);
            Assert.Contains("[OK]", Player.Draw());
        }

        [Fact]
        public void ClearsScoreByRowsPerfectionDropAndLevelAndLevelsSpeedTheFall()
        {
            var cell = Preset("#");
            var bars = Enumerable.Range(1, 4).Select(h => Preset(Enumerable.Repeat("##########", h).ToArray())).ToArray();
            var gap = Preset("####.#####", "####.#####", "####.#####");
            // Level 1: perfect clears up to level 2. Two cells stay at (4,0),(4,1); a bar with a
            // cell on top clears below it, and the cell drops to (4,2); bars clear above them (no
            // perfect clear) up to level 3, where the gapped bar empties the well.
            var seq = new[] { bars[0], bars[0], bars[1], bars[2], bars[3], cell, cell, Preset("....#.....", "##########"), bars[1], bars[2], bars[3], gap, bars[1], bars[3], bars[0], cell, cell };
            // Entry k of cmds, scores, lines and levels belongs to the k-th figure. A null command
            // lets the figure fall untouched. Scores and lines are running totals.
            var cmds = new[] { null, "HardDrop", "HardDrop", "HardDrop", "HardDrop", "HardDrop", "HardDrop", "SoftDrop", "HardDrop", "HardDrop", "HardDrop", "HardDrop", "HardDrop", "HardDrop", "SoftDrop" };
            var scores = new[] { 80, 162, 286, 472, 680, 680, 680, 702, 770, 882, 1058, 1616, 1988, 2612, 2936 };
            var lines = new[] { 1, 2, 4, 7, 11, 11, 11, 12, 14, 17, 21, 24, 26, 30, 31 };
            // Level is 1 + lines/10: 7 lines give level 1, 11 give 2, 21 give 3 and 30 give 4.
            var levels = new[] { 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 3, 3, 3, 4, 4 };
            var t = Load();
            var f = Begin(t, bars[0]);
            var fall = new List<int>();
            for (var k = 0; k < cmds.Length; k++)
            {
                // Sets the figure after the next one, because the next figure is already chosen
                // for the preview.
                t.figures = new[] { seq[k + 2] };
                // Counts frames for a ten-row fall at level 1 (k=0) and at level 2 (k=5).
                if (k == 0 || k == 5)
                {
                    var frames = 0;
                    for (var y = f.Position.y; f.Position.y > y - 10; frames++)
                        Player.Frame();
                    fall.Add(frames);
                }
                if (cmds[k] != null)
                    Player.Do(cmds[k]);
                f = Spawn(t, f);
                // k is in the tuple so that a failure names the step.
                Assert.Equal((k, scores[k], lines[k], levels[k]), (k, t.Score, t.Lines, t.Level));
            }
            Assert.Empty(Frozen(t));
            // Level 1 takes about 1.1 times as many frames as level 2 for the same ten rows.
            Assert.InRange(fall[0] / (double)fall[1], 1.08, 1.12);
        }
    }
}
