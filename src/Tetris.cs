/*
 * Runs a falling-block puzzle on a grid of GameObject cells. StartNewGame resets state and
 * animates the well into place, then AdvanceFigure spawns pieces from a shuffled bag while
 * DropCoroutine moves the current piece down at a rate set by level and drop mode. When a drop
 * step collides, the piece is frozen into _grid, CheckRows clears full rows and scores them
 * through IncreaseScore, and the next piece spawns; a spawn that collides ends the game. Input
 * System callbacks drive repeat coroutines that test every move with CheckCollision first, and
 * casual mode adds column highlight lines and a one-shot removal of the last frozen piece.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Spacetris.UI;
using Sprites;
using Unity.Properties;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.InputSystem;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using Time = UnityEngine.Time;

namespace Spacetris
{
    public class Tetris : MonoBehaviour
    {
        public GameObject cellPrefab;
        public Transform cellsHolder;
        public Transform nextHolder;
        public FigurePreset[] figures;
        public Theme classicTheme;
        public Theme casualTheme;

        /// <summary>
        /// Grid coordinates run x from 0 at the left to gridWidth - 1, and y from 0 at the bottom
        /// upward, since a drop step adds Vector2Int.down and y below 0 counts as floor.
        /// </summary>
        public int gridWidth = 10;
        public int gridHeight = 20;

        [Header("Level settings")] 
        public int rowsPerLevel = 10;
        /// <summary>
        /// Casual mode grants the remove-last-figure bonus whenever the new level is a multiple of
        /// this, e.g. 5 gives it at levels 5, 10, 15.
        /// </summary>
        public int levelsPerRemoveLastFigure = 5;

        [Header("Default score settings")]
        public int singleScore = 10;
        public int doubleScore = 30;
        public int tripleScore = 50;
        public int tetrisScore = 80;
        
        [Header("Perfect clear score settings")]
        public int singlePerfectScore = 80;
        public int doublePerfectScore = 120;
        public int triplePerfectScore = 180;
        public int tetrisPerfectScore = 200;

        [Header("Bonus multipliers")]
        public int softDropScoreMultiplier = 1;
        public int hardDropScoreMultiplier = 2;

        [Header("Speed settings")]
        public float initialSpeed = 3f; // cells per second
        
        /// <summary>
        /// Compounds per level: with 3 cells/s and 10, speed becomes 3.3 at level 2 and 3.63 at
        /// level 3.
        /// </summary>
        [Range(0, 100)]
        public float levelSpeedIncreasePercentage = 10f; // in percent of current speed
        
        /// <summary>
        /// Multiply the fall speed in FallDuration while the matching DropMode is active.
        /// </summary>
        public float softDropSpeedMultiplier = 20f;
        public float hardDropSpeedMultiplier = 100f;
        /// <summary>
        /// Held-move timing: the first repeat waits moveFirstRepeatDuration, later ones
        /// moveRepeatDuration; the rotate pair works the same way.
        /// </summary>
        public float moveRepeatDuration = 0.05f;
        public float moveFirstRepeatDuration = 0.25f;
        public float rotateRepeatDuration  = 0.25f;
        public float rotateFirstRepeatDuration  = 0.5f;
        
        [Header("Cell animation settings")]
        public float cellMinRotationSpeed = -100f;
        public float cellMaxRotationSpeed = 100f;
        public float cellMinFallSpeed = 2f;
        public float cellMaxFallSpeed = 5f;
        public float cellFallAccel = 1f;
        public float cellSideSpeedMultiplier = 1f;
        public float cellDestroyY = -2f;
        public float cellZ = -1f;
        public float cellLightMultiplier = 3f;
        public float cellTransparencyIncreaseSpeed = 2f;

        
        [Header("Debug options")] 
        public bool debugFillGrid = false;
        public int figureStartXOffset = 0;
        public int figureStartYOffset = 0;
        
        [Header("UI settings")]
        public float wellAnimationSpeed = 1f;
        /// <summary>
        /// Height the whole well is moved to at game over and moved back from at game start, shaped
        /// by wellAnimationCurve.
        /// </summary>
        public float gameOverWellPosition = 25f;
        public AnimationCurve wellAnimationCurve;
        public GameObject highlightLinePrefab;

        /// <summary>
        /// Row indices found full by CheckRows, stored from the top row downward.
        /// </summary>
        private readonly List<int> _fullRows = new List<int>();
        /// <summary>
        /// Grid cells of the most recently frozen piece; filled only while the casual removal bonus
        /// is held, and cleared whenever rows collapse so stale coordinates are never removed.
        /// </summary>
        private readonly List<Vector2Int> _lastFigureCoords = new List<Vector2Int>();
        private Vector3 _cellsPositionOrigin;
        /// <summary>
        /// Wall-kick offsets tried in this order when a rotation hits a wall: one left, one right,
        /// then one to three down.
        /// </summary>
        private Vector2Int[] _collisionMoveCheck = {Vector2Int.left, Vector2Int.right, Vector2Int.down, Vector2Int.down * 2, Vector2Int.down * 3};
        private Figure _currentFigure;
        /// <summary>
        /// Cursors into the shuffled bags; each call advances first, then reads.
        /// </summary>
        private int _currentRandomFigureIndex;
        private int _currentSpriteVariantIndex;

        private Theme _currentTheme;
        private Coroutine _dropCoroutine;
        /// <summary>
        /// Seconds accumulated toward the next drop step; reset to 0 when DropMode changes.
        /// </summary>
        private double _dropElapsed;

        private DropMode _dropMode = DropMode.Normal;
        private Stopwatch _dropStopwatch = new Stopwatch();
        private float _fallSpeed;
        private bool _gameOver;
        /// <summary>
        /// Frozen cells by [x, y]; null means empty.
        /// </summary>
        private GameObject[,] _grid;
        private GameObject[] _highlightLines;
        private Coroutine _moveCoroutine;
        /// <summary>
        /// -1, 0 or 1 as read from the move action's float value.
        /// </summary>
        private int _moveDirection;
        private Figure _nextFigure;
        private int _nextFigureIndex;
        private Transform _nextWindow;
        private int[] _randomFiguresBag;
        private bool _rotate;
        private Coroutine _rotateCoroutine;
        /// <summary>
        /// Rows cleared since the last level-up; the overflow carries into the next level.
        /// </summary>
        private int _rowsAtCurrentLevel;
        private int[] _spriteVariantsBag;


        /// <summary>
        /// Setting the mode, even to the same value, restarts DropCoroutine with zero elapsed time,
        /// so the new fall rate applies from a fresh interval.
        /// </summary>
        public DropMode DropMode
        {
            get => _dropMode;
            private set
            {
                _dropMode = value;
                _dropStopwatch.Restart();
                _dropElapsed = 0;

                if (_dropCoroutine != null)
                {
                    StopCoroutine(_dropCoroutine);
                    _dropCoroutine = null;
                }

                _dropCoroutine = StartCoroutine(DropCoroutine());
            }
        }

        /// <summary>
        /// CreateProperty marks members for UI Toolkit runtime data binding through
        /// Unity.Properties.
        /// </summary>
        [CreateProperty] public GameMode GameMode { get; private set; }

        public float GameStartTime { get; private set; }
        public float GameEndTime { get; private set; }

        /// <summary>
        /// Built from scaled Time.time, which does not advance while timeScale is 0, so paused
        /// spans are left out of the play time.
        /// </summary>
        [CreateProperty]
        public TimeSpan GamePlayTime => TimeSpan.FromSeconds(GameEndTime - GameStartTime);

        [CreateProperty] public DateTime GameStartedAt { get; private set; }
        [CreateProperty] public DateTime GameFinishedAt { get; private set; }

        /// <summary>
        /// Sets the finish stamp equal to the start so the pair never shows the previous game's
        /// end.
        /// </summary>
        private void SetStartTime()
        {
            GameStartedAt = DateTime.UtcNow;
            GameFinishedAt = GameStartedAt;
            
            GameStartTime = Time.time;
        }
        
        private void SetFinishTime()
        {
            GameFinishedAt = DateTime.UtcNow;
            
            GameEndTime = Time.time;
        }

        [CreateProperty] public int Level { get; private set; }
        [CreateProperty] public int Score { get; private set; }
        [CreateProperty] public int Lines { get; private set; }

        /// <summary>
        /// Seconds per one-cell drop: at speed 3, Normal gives 1/3 s and Soft with multiplier 20
        /// gives 1/60 s.
        /// </summary>
        private float FallDuration
        {
            get
            {
                var multiplier = DropMode switch
                {
                    DropMode.Normal => 1,
                    DropMode.Soft => softDropSpeedMultiplier,
                    DropMode.Hard => hardDropSpeedMultiplier,
                    _ => throw new ArgumentOutOfRangeException()
                };
                return 1f / (_fallSpeed * multiplier);
            }
        }

        /// <summary>
        /// Set when the casual bonus is earned, cleared when used or when a new game starts.
        /// </summary>
        [CreateProperty] public bool RemoveLastFigureAccessible { get; private set; }

        /// <summary>
        /// True only in casual mode with the bonus held and a frozen piece recorded.
        /// </summary>
        [CreateProperty]
        public bool RemoveLastFigureAvailable => GameMode == GameMode.Casual && RemoveLastFigureAccessible &&
                                                 _lastFigureCoords.Count > 0;

        [CreateProperty]
        public DisplayStyle RemoveLastFigureAvailableStyle => RemoveLastFigureAvailable
            ? DisplayStyle.Flex
            : DisplayStyle.None;

        /// <summary>
        /// Blocks input after game over, during a hard drop and while paused.
        /// </summary>
        public bool CanPerformUserAction => !_gameOver && DropMode != DropMode.Hard && !Paused;

        [CreateProperty] public bool Paused { get; private set; } = false;

        /// <summary>
        /// Caches the holder's world position; every cell and highlight line is placed relative to
        /// it.
        /// </summary>
        private void Awake()
        {
            _cellsPositionOrigin = cellsHolder.transform.position;
            _nextWindow = nextHolder;
        }

        /// <summary>
        /// Switches input through Global on enable and back on disable, so the two calls come in
        /// pairs.
        /// </summary>
        private void OnEnable()
        {
            Global.SetPlayerInput();
        }

        private void OnDisable()
        {
            Global.SetUIInput();
        }

        /// <summary>
        /// Each frame runs action once per whole duration found in the stopwatch time, then
        /// restarts the stopwatch, so any remainder under one duration is dropped; ends as soon as
        /// breakPredicate returns true.
        /// </summary>
        private IEnumerator RunWithInterval(Action action, float duration, Func<bool> breakPredicate)
        {
            var sw = new Stopwatch();
            while (!breakPredicate())
            {
                var elapsed = sw.Elapsed.TotalSeconds;
                while (elapsed >= duration && !breakPredicate())
                {
                    action();
                    elapsed -= duration;
                }

                sw.Restart();
                yield return new WaitForEndOfFrame();
            }
        }

        /// <summary>
        /// Turns the preview figure into the playing figure: clones it into the grid holder, places
        /// it at the top centre, builds a new preview and restarts dropping in Normal mode.
        /// </summary>
        private void AdvanceFigure()
        {
            // create next figure if there isn't any
            if (_nextFigure == null)
                SetNextFigure();

            ClearCurrentFigure();

            _currentFigure = Instantiate<Figure>(_nextFigure, cellsHolder);

            var figureTopLeft = _currentFigure.shapes[_nextFigure.Rotation].topLeft;
            var figureSize = _currentFigure.shapes[_nextFigure.Rotation].size;
            // Odd widths shift one column left: with width 10, a 3-wide shape and topLeft.x 0, x =
            // 5 - 1 - 0 - 1 = 3.
            var xOffset = figureSize.x % 2 == 1 ? -1 : 0;

            _currentFigure.Position = new Vector2Int(
                figureStartXOffset + gridWidth / 2 - figureSize.x / 2 - figureTopLeft.x + xOffset,
                figureStartYOffset + gridHeight - figureTopLeft.y
            );
            _currentFigure.Rotation = _nextFigure.Rotation;
            SetHighlightLines();

            // The preview object is destroyed only after it has been cloned, then replaced with a
            // fresh one.
            Destroy(_nextFigure.gameObject);
            SetNextFigure();

            DropMode = DropMode.Normal;

            // Builds the preview from the next bag entries for shape and sprite, with a random
            // starting rotation.
            void SetNextFigure()
            {
                _nextFigureIndex = GetPseudoRandomFigureIndex();
                var nextFigureObject = new GameObject { transform = { parent = _nextWindow } };
                var spriteVariant = GetPseudoRandomSpriteVariant();

                _nextFigure = nextFigureObject.AddComponent<Figure>();
                _nextFigure.SetSprite(_currentTheme.cellSprites[spriteVariant]);
                _nextFigure.InitFromPreset(figures[_nextFigureIndex]);
                _nextFigure.SetRandomRotation();

                var nextSize = _nextFigure.CurrentShape.size;
                var nextTopLeft = _nextFigure.CurrentShape.topLeft;
                // Centres the shape's occupied box in the preview window: a 4x1 box with topLeft
                // (0,0) gives offset (-1.5, 1).
                var offset = new Vector2(0.5f - nextTopLeft.x - nextSize.x / 2f, 0.5f + nextSize.y / 2f - nextTopLeft.y);
                nextFigureObject.transform.localPosition = new Vector3(offset.x, offset.y, -1f);
            }
        }

        /// <summary>
        /// Tests the shape in the given rotation at a position; cells below the grid report Floor,
        /// cells beyond the sides or top report Wall, occupied cells report Grid. The first filled
        /// shape cell that hits anything decides the result, scanning from the bottom row.
        /// </summary>
        private CollisionType CheckCollision(Vector2Int figurePosition, int rotation)
        {
            var shapeSize = _currentFigure.CurrentShape.shape.GridSize;
            for (var j = 0; j < shapeSize.y; j++)
            {
                for (var i = 0; i < shapeSize.x; i++)
                {
                    var cellPos = figurePosition + new Vector2Int(i, j);

                    if (cellPos.y < 0)
                    {
                        // Shape rows are indexed from the top while grid rows grow upward, so row
                        // j of the grid maps to shape row size.y - j - 1.
                        if (_currentFigure.shapes[rotation].shape[i, shapeSize.y - j - 1])
                        {
                            return CollisionType.Floor;
                        }
                    }
                    else if (cellPos.y >= gridHeight || cellPos.x >= gridWidth || cellPos.x < 0)
                    {
                        if (_currentFigure.shapes[rotation].shape[i, shapeSize.y - j - 1])
                        {
                            return CollisionType.Wall;
                        }
                    }
                    else if (_grid[cellPos.x, cellPos.y] != null)
                    {
                        if (_currentFigure.shapes[rotation].shape[i, shapeSize.y - j - 1])
                        {
                            return CollisionType.Grid;
                        }
                    }
                }
            }

            return CollisionType.None;
        }

        /// <summary>
        /// Finds full rows, removes them with the rows above shifting down, scores the clear and
        /// resets the drop mode.
        /// </summary>
        private void CheckRows()
        {
            _fullRows.Clear();

            // Scans from the top so _fullRows holds higher rows first.
            for (var j = gridHeight - 1; j >= 0; j--)
            {
                var count = 0;

                for (var i = 0; i < gridWidth; i++)
                {
                    if (_grid[i, j] != null)
                        count++;
                }
                
                if (count == gridWidth)
                {
                    _fullRows.Add(j);
                }
            }

            if (_fullRows.Count > 0)
            {
                _lastFigureCoords.Clear();
                
                AudioManager.PlayClearSound();
                
                // Removing higher rows first keeps lower indices valid: with rows 5 and 3 full,
                // collapsing row 5 leaves row 3 in place, while collapsing 3 first would move row
                // 5 down to 4.
                foreach (var row in _fullRows)
                {
                    // destroy grid cells references
                    for (var i = 0; i < gridWidth; i++)
                    {
                        StartCellDestroy(i, row);
                        _grid[i, row] = null;
                    }

                    RemoveRow(row);
                }

                // A perfect clear means no frozen cell remains anywhere after the rows are
                // removed.
                var perfectClear = true;

                for (var j = 0; j < gridHeight; j++)
                {
                    var exit = false;
                    
                    for (var i = 0; i < gridWidth; i++)
                    {
                        if (_grid[i, j] != null)
                        {
                            perfectClear = false;
                            exit = true;
                            break;
                        }
                    }

                    if (exit)
                        break;
                }

                // Scored before DropMode is reset so the soft or hard drop bonus still sees the
                // mode the piece landed in.
                IncreaseScore(_fullRows.Count, perfectClear);
            }

            DropMode = DropMode.Normal;
        }

        private void ClearCurrentFigure()
        {
            if (_currentFigure)
                Destroy(_currentFigure.gameObject);
        }

        private void ClearNextFigure()
        {
            if (_nextFigure)
                Destroy(_nextFigure.gameObject);

            _nextFigure = null;
        }

        /// <summary>
        /// Adds elapsed Time.time each fixed update and runs one DropStep per whole FallDuration;
        /// the interval is re-read every pass so level speed-ups apply at once.
        /// </summary>
        private IEnumerator DropCoroutine()
        {
            var t = Time.time;
            _dropElapsed = 0f;

            while (!_gameOver)
            {
                var interval = FallDuration;
                // Several steps can run in one pass at high rates: a hard drop at speed 3 with
                // multiplier 100 falls 300 cells per second.
                while (_dropElapsed >= interval && !_gameOver && !Paused)
                {
                    DropStep();
                    _dropElapsed -= interval;
                }

                var now = Time.time;
                _dropElapsed += now - t;
                t = now;

                yield return new WaitForFixedUpdate();
            }
        }

        /// <summary>
        /// Moves the piece down one row; on any collision it freezes the piece one row higher,
        /// clears rows and spawns the next piece.
        /// </summary>
        private void DropStep()
        {
            _currentFigure.Position += Vector2Int.down;
            var collision = CheckCollision(
                _currentFigure.Position,
                _currentFigure.Rotation
            );

            if (collision == CollisionType.None)
                return;
            
            // Stops held move and rotate repeats so they do not act on the newly spawned piece.
            StopAllTimers();

            Freeze(_currentFigure.Position + Vector2Int.up, _currentFigure.Rotation);
            CheckRows();

            AdvanceFigure();
            // A new piece that collides where it spawns ends the game after being frozen one row
            // up.
            collision = CheckCollision(
                _currentFigure.Position,
                _currentFigure.Rotation
            );
            
            if (collision != CollisionType.None)
            {
                Freeze(_currentFigure.Position + Vector2Int.up, _currentFigure.Rotation);
                GameOver();
            }
        }

        /// <summary>
        /// Creates a cell object, gives it the sprite and particle colour, stores it in _grid and
        /// places it in world space.
        /// </summary>
        private void FillCell(Vector2Int pos, SpriteData spriteData)
        {
            var go = Instantiate(cellPrefab, cellsHolder);
            go.GetComponent<SpriteRenderer>().sprite = spriteData.sprite;

            var particlesMain = go.GetComponentInChildren<ParticleSystem>().main;
            particlesMain.startColor = spriteData.particlesColor;
            
            _grid[pos.x, pos.y] = go;

            SetCellPosition(go.transform, pos);
        }

        /// <summary>
        /// Copies every filled cell of the shape into _grid at the given position; cells outside
        /// the grid are skipped.
        /// </summary>
        private void Freeze(Vector2Int figurePosition, int rotation)
        {
            AudioManager.PlayFreezeSound();
            
            // Replaced with this piece's cells, so only the newest frozen piece can be removed.
            _lastFigureCoords.Clear();
            
            var shapeSize = _currentFigure.CurrentShape.shape.GridSize;
            for (var j = 0; j < shapeSize.y; j++)
            {
                for (var i = 0; i < shapeSize.x; i++)
                {
                    var cellPos = figurePosition + new Vector2Int(i, j);

                    if (cellPos.x < gridWidth &&
                        cellPos.y < gridHeight &&
                        cellPos.x >= 0 &&
                        cellPos.y >= 0 &&
                        _currentFigure.shapes[rotation].shape[i, shapeSize.y - 1 - j]
                    )
                    {
                        FillCell(cellPos, _currentFigure.spriteData);
                        
                        if (RemoveLastFigureAccessible && GameMode == GameMode.Casual)
                        {
                            _lastFigureCoords.Add(cellPos);
                        }
                    }
                }
            }
        }

        public void CancelGame()
        {
            GameOver(isCancelled: true);
        }

        /// <summary>
        /// Ends the game once: later calls only unpause. All frozen cells start their clear
        /// animation, input repeats and coroutines stop, and GameOverCoroutine finishes the
        /// sequence.
        /// </summary>
        public void GameOver(bool isCancelled = false)
        {
            // Runs before the early return so a repeated call still restores timeScale.
            Unpause();

            if (_gameOver)
                return;
            
            AudioManager.PlayGameOverSound();
            
            _gameOver = true;
            SetFinishTime();

            for (var j = 0; j < gridHeight; j++)
            {
                for (var i = 0; i < gridWidth; i++)
                {
                    if (_grid[i, j] != null)
                    {
                        StartCellDestroy(i, j);
                    }
                }
            }

            // Enables CellClearAnimation on every object that has one, inactive ones included.
            var animatedCells = FindObjectsByType<CellClearAnimation>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var animatedCell in animatedCells)
            {
                animatedCell.enabled = true;
            }

            StopAllTimers();
            ClearCurrentFigure();
            ClearNextFigure();
            // Also stops DropCoroutine, so no drop step runs after game over.
            StopAllCoroutines();
            StartCoroutine(GameOverCoroutine(isCancelled));
        }

        /// <summary>
        /// Waits until no CellClearAnimation objects are found, then moves the well to
        /// gameOverWellPosition along the curve and raises OnGameOver with the cancel flag.
        /// </summary>
        private IEnumerator GameOverCoroutine(bool isCancelled)
        {
            CellClearAnimation[] animatedCells;

            do
            {
                animatedCells =
                    FindObjectsByType<CellClearAnimation>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                yield return new WaitForEndOfFrame();
            } while (animatedCells.Length > 0);

            var animationStep = 0f;

            // animationStep grows by deltaTime times wellAnimationSpeed, so a speed of 1 takes
            // about one second.
            while (animationStep < 1)
            {
                animationStep += Time.deltaTime * wellAnimationSpeed;

                var t = transform.position;
                t.y = gameOverWellPosition * wellAnimationCurve.Evaluate(animationStep);
                transform.position = t;

                yield return new WaitForEndOfFrame();
            }

            GameEvents.OnGameOver?.Invoke(isCancelled);
        }

        /// <summary>
        /// Bag picker: advances the cursor and, past the last entry, wraps to 0 after calling
        /// Shuffle on the bag.
        /// </summary>
        private int GetPseudoRandomFigureIndex()
        {
            _currentRandomFigureIndex++;

            if (_currentRandomFigureIndex > _randomFiguresBag.Length - 1)
            {
                _currentRandomFigureIndex = 0;
                _randomFiguresBag.Shuffle();
            }

            return _randomFiguresBag[_currentRandomFigureIndex];
        }

        private int GetPseudoRandomSpriteVariant()
        {
            _currentSpriteVariantIndex++;

            if (_currentSpriteVariantIndex > _spriteVariantsBag.Length - 1)
            {
                _currentSpriteVariantIndex = 0;
                _spriteVariantsBag.Shuffle();
            }

            return _spriteVariantsBag[_currentSpriteVariantIndex];
        }

        /// <summary>
        /// Only the started phase switches to Hard; CanPerformUserAction then rejects further input
        /// until the piece lands.
        /// </summary>
        public void HardDrop(InputAction.CallbackContext context)
        {
            if (!CanPerformUserAction)
                return;
            
            if (context.started)
            {
                AudioManager.PlayHardDropSound();
                DropMode = DropMode.Hard;
            }
        }

        /// <summary>
        /// Adds lines, score and level progress for one clear; zero or negative counts change
        /// nothing. Four or more rows use the tetris values.
        /// </summary>
        private void IncreaseScore(int rowsCount, bool perfectClear)
        {
            if (rowsCount <= 0)
                return;

            Lines += rowsCount;
            _rowsAtCurrentLevel += rowsCount;

            if (!perfectClear)
            {
                AudioManager.PlayClearSound();
                
                // A double at level 3 scores 30 * 3 = 90; if landed by a hard drop, 2 rows * 3 * 2
                // = 12 more gives 102.
                Score += rowsCount switch
                {
                    1 => singleScore * Level,
                    2 => doubleScore * Level,
                    3 => tripleScore * Level,
                    _ => tetrisScore * Level
                };
            }
            else
            {
                AudioManager.PlayPerfectClearSound();
                
                Score += rowsCount switch
                {
                    1 => singlePerfectScore * Level,
                    2 => doublePerfectScore * Level,
                    3 => triplePerfectScore * Level,
                    _ => tetrisPerfectScore * Level
                };
            }

            switch (DropMode)
            {
                case DropMode.Soft:
                    Score += rowsCount * Level * softDropScoreMultiplier;
                    break;
                case DropMode.Hard:
                    Score += rowsCount * Level * hardDropScoreMultiplier;
                    break;
            }

            // At most one level per call: 9 rows held plus 3 cleared makes 12, so level rises and
            // 2 rows carry over.
            if (_rowsAtCurrentLevel >= rowsPerLevel)
            {
                AudioManager.PlayLevelUpSound();
                
                _rowsAtCurrentLevel -= rowsPerLevel;
                Level++;

                _fallSpeed *= 1 + levelSpeedIncreasePercentage / 100f;
                
                // Clearing the coordinates makes the bonus apply to the next frozen piece rather
                // than one frozen earlier.
                if (GameMode == GameMode.Casual && Level % levelsPerRemoveLastFigure == 0)
                {
                    AudioManager.PlayRemoveLastFigureBonusSound();
                    RemoveLastFigureAccessible = true;
                    _lastFigureCoords.Clear();
                }
            }
        }

        /// <summary>
        /// Fills the bag with every preset index once before the first Shuffle call.
        /// </summary>
        private void InitializeRandomFiguresBag()
        {
            _randomFiguresBag = new int[figures.Length];

            for (var i = 0; i < _randomFiguresBag.Length; i++)
            {
                _randomFiguresBag[i] = i;
            }

            _randomFiguresBag.Shuffle();
        }

        private void InitializeRandomSpriteVariantsBag()
        {
            _spriteVariantsBag = new int[_currentTheme.cellSprites.Length];

            for (var i = 0; i < _spriteVariantsBag.Length; i++)
            {
                _spriteVariantsBag[i] = i;
            }

            _spriteVariantsBag.Shuffle();
        }

        /// <summary>
        /// Starts the repeating move coroutine on a non-zero direction and stops it when the value
        /// returns to 0.
        /// </summary>
        public void Move(InputAction.CallbackContext context)
        {
            // A release still counts while paused, or the piece slides on after the pause.
            if (!CanPerformUserAction && !context.canceled)
                return;
            
            _moveDirection = (int)context.ReadValue<float>();

            if (_moveDirection != 0 && _moveCoroutine == null)
            {
                _moveCoroutine = StartCoroutine(MoveCoroutine());
            }

            if (_moveDirection == 0 && _moveCoroutine != null)
            {
                StopCoroutine(_moveCoroutine);
                _moveCoroutine = null;
            }
        }

        /// <summary>
        /// Moves at once, waits the first repeat delay, then repeats at the shorter interval; while
        /// a move is blocked it retries every frame.
        /// </summary>
        private IEnumerator MoveCoroutine()
        {
            if (DoMove())
            {
                yield return new WaitForSeconds(moveFirstRepeatDuration);
            }
            else
            {
                yield return null;
            }
            
            while (true)
            {
                if (DoMove())
                {
                    yield return new WaitForSeconds(moveRepeatDuration);
                }
                else
                {
                    yield return null;
                }
            }
        }


        /// <summary>
        /// Casual-only: deletes the cells of the last frozen piece once and uses up the bonus; rows
        /// above are not shifted.
        /// </summary>
        public void RemoveLastFigure()
        {
            if (!CanPerformUserAction || GameMode != GameMode.Casual)
                return;
            
            if (RemoveLastFigureAccessible && _lastFigureCoords.Count > 0)
            {
                RemoveLastFigureAccessible = false;
                
                AudioManager.PlayRemoveLastFigureSound();

                foreach (var cellCoords in _lastFigureCoords)
                {
                    StartCellDestroy(cellCoords.x, cellCoords.y);
                    _grid[cellCoords.x, cellCoords.y] = null;
                }
            }
        }

        /// <summary>
        /// Shifts every row above rowNum down one and repositions the moved cells; the top row is
        /// then emptied. The caller has already released rowNum's cells.
        /// </summary>
        private void RemoveRow(int rowNum)
        {
            // The top row has nothing above it to shift.
            if (rowNum >= gridHeight - 1)
                return;

            for (var j = rowNum; j < gridHeight - 1; j++)
            {
                for (var i = 0; i < gridWidth; i++)
                {
                    _grid[i, j] = _grid[i, j + 1];

                    if (_grid[i, j])
                    {
                        SetCellPosition(_grid[i, j].transform, new Vector2Int(i, j));
                    }
                }
            }

            for (var i = 0; i < gridWidth; i++)
            {
                _grid[i, gridHeight - 1] = null;
            }
        }

        /// <summary>
        /// The started phase starts rotating and the performed phase stops the repeat coroutine.
        /// </summary>
        public void Rotate(InputAction.CallbackContext context)
        {
            if (!CanPerformUserAction)
                return;
            
            if (context.started)
            {
                _rotateCoroutine = StartCoroutine(RotateCoroutine());
            }
            
            if (!context.performed || _rotateCoroutine == null) 
                return;
            
            StopCoroutine(_rotateCoroutine);
            _rotateCoroutine = null;
        }

        /// <summary>
        /// Rotates at once, waits the first repeat delay, then keeps rotating at the repeat
        /// interval until stopped.
        /// </summary>
        private IEnumerator RotateCoroutine()
        {
            DoRotation();
            
            yield return new WaitForSeconds(rotateFirstRepeatDuration);

            while (true)
            {
                DoRotation();
                
                yield return new WaitForSeconds(rotateRepeatDuration);
            }
        }

        /// <summary>
        /// Cells sit at z -2 relative to the holder origin, one world unit per grid cell.
        /// </summary>
        private void SetCellPosition(Transform t, Vector2Int pos)
        {
            t.position = new Vector3(pos.x, pos.y, -2) + _cellsPositionOrigin;
        }

        /// <summary>
        /// Casual-only: shows one highlight line under each column the current shape spans and
        /// hides the rest.
        /// </summary>
        private void SetHighlightLines()
        {
            if (GameMode != GameMode.Casual)
                return;

            var figureTopLeft = _currentFigure.shapes[_currentFigure.Rotation].topLeft;
            var figureSize = _currentFigure.shapes[_currentFigure.Rotation].size;

            for (var i = 0; i < figureSize.x; i++)
            {
                _highlightLines[i].SetActive(true);
                // Column x is the piece position plus the shape's left offset plus i.
                _highlightLines[i].transform.position =
                    new Vector3(_currentFigure.Position.x + figureTopLeft.x + i, 0, 1) + _cellsPositionOrigin;
            }

            if (figureSize.x < _highlightLines.Length)
            {
                for (var i = figureSize.x; i < _highlightLines.Length; i++)
                {
                    _highlightLines[i].SetActive(false);
                }
            }
        }

        /// <summary>
        /// Creates enough hidden lines for the widest shape dimension among all presets, so any
        /// rotation fits.
        /// </summary>
        private void SetupHighlightLines()
        {
            if (GameMode != GameMode.Casual)
                return;

            var maxLineLength = figures.SelectMany(f => f.shapes).Max(s => Mathf.Max(s.size.x, s.size.y));
            _highlightLines = new GameObject[maxLineLength];
            for (var i = 0; i < maxLineLength; i++)
            {
                _highlightLines[i] = Instantiate(highlightLinePrefab, cellsHolder.transform);
                _highlightLines[i].SetActive(false);
            }
            
        }

        /// <summary>
        /// Ignored while already soft dropping, so a repeated press does not restart the drop
        /// timer.
        /// </summary>
        public void SoftDrop(InputAction.CallbackContext context)
        {
            if (!CanPerformUserAction)
                return;
            
            if (DropMode == DropMode.Soft)
                return;

            if (context.started)
            {
                AudioManager.PlaySoftDropSound();
                DropMode = DropMode.Soft;
            }
        }

        /// <summary>
        /// Starts the cell's clear animation and removes its particle system component; callers
        /// that keep playing also null the grid slot.
        /// </summary>
        private void StartCellDestroy(int x, int y)
        {
            _grid[x, y].GetComponent<CellClearAnimation>().enabled = true;
            Destroy(_grid[x, y].GetComponentInChildren<ParticleSystem>());
        }

        /// <summary>
        /// Resets mode, theme, bags, grid, score, level and speed, then animates the well in and
        /// spawns the first piece.
        /// </summary>
        public void StartNewGame(GameMode mode)
        {
            Unpause();
            
            _lastFigureCoords.Clear();
            RemoveLastFigureAccessible = false;
            
            SetStartTime();
            // Only the held move and rotate repeats stop here; StopAllCoroutines later ends
            // everything else.
            StopAllTimers();

            GameMode = mode;
            _currentTheme = mode switch
            {
                GameMode.Classic => classicTheme,
                GameMode.Casual => casualTheme,
                _ => throw new ArgumentOutOfRangeException(nameof(mode), mode, null)
            };

            _gameOver = false;
            transform.position = Vector3.zero;

            _currentRandomFigureIndex = 0;
            InitializeRandomFiguresBag();
            InitializeRandomSpriteVariantsBag();

            _grid = new GameObject[gridWidth, gridHeight];
            // Removes all cells and old highlight lines; Unity destroys them at the end of the
            // frame, so the loop is not disturbed.
            foreach (Transform childTransform in cellsHolder)
            {
                Destroy(childTransform.gameObject);
            }
            
            SetupHighlightLines();

            if (debugFillGrid)
            {
                for (var j = 0; j < gridHeight; j++)
                {
                    for (var i = 0; i < gridWidth; i++)
                    {
                        FillCell(new Vector2Int(i, j), _currentTheme.cellSprites[0]);
                    }
                }
            }

            Score = 0;
            Lines = 0;
            Level = 1;
            _rowsAtCurrentLevel = 0;
            _fallSpeed = initialSpeed;

            ClearCurrentFigure();
            ClearNextFigure();

            // Stops a running game-over or start animation and the drop coroutine before the new
            // start sequence.
            StopAllCoroutines();
            StartCoroutine(StartNewGameCoroutine());
        }
        
        /// <summary>
        /// Plays the well animation backwards, from gameOverWellPosition to the curve's start, then
        /// spawns the first piece.
        /// </summary>
        private IEnumerator StartNewGameCoroutine()
        {
            var animationStep = 0f;

            while (animationStep < 1)
            {
                animationStep += Time.deltaTime * wellAnimationSpeed;

                var t = transform.position;
                t.y = gameOverWellPosition * wellAnimationCurve.Evaluate(1f-animationStep);
                transform.position = t;

                yield return new WaitForEndOfFrame();
            }

            AdvanceFigure();
        }

        /// <summary>
        /// Stops only the held move and rotate repeats, leaving dropping running.
        /// </summary>
        private void StopAllTimers()
        {
            if (_moveCoroutine != null)
            {
                StopCoroutine(_moveCoroutine);
                _moveCoroutine = null;
            }

            if (_rotateCoroutine != null)
            {
                StopCoroutine(_rotateCoroutine);
                _rotateCoroutine = null;
            }
        }

        /// <summary>
        /// Casual mode pauses on the performed phase; classic mode raises OnGameOver as cancelled
        /// instead.
        /// </summary>
        public void TogglePauseInputAction(InputAction.CallbackContext context)
        {
            if (context.performed)
            {
                if (GameMode == GameMode.Casual)
                {
                    TogglePause();
                    return;
                }
                 
                GameEvents.OnGameOver?.Invoke(true);
            }
        }
        
        /// <summary>
        /// timeScale 0 stops Time.time and the scaled WaitForSeconds repeats, so dropping and held
        /// input stall until unpaused.
        /// </summary>
        public void TogglePause()
        {
            Paused = !Paused;

            Time.timeScale = Paused ? 0 : 1;
            
            AudioManager.PlayTogglePauseSound();
            GameEvents.OnPause?.Invoke(Paused);
        }
        
        private void Unpause()
        {
            Paused = false;
            Time.timeScale = 1f;
        }

        /// <summary>
        /// Shifts the piece one column in _moveDirection when the target is free; returns false
        /// when blocked or input is not allowed.
        /// </summary>
        private bool DoMove()
        {
            if (!CanPerformUserAction)
                return false;
            
            var dirPos = new Vector2Int(_moveDirection, 0);
            
            var collision = CheckCollision(_currentFigure.Position + dirPos, _currentFigure.Rotation);

            if (collision == CollisionType.None)
            {
                AudioManager.PlayMoveSound();
                _currentFigure.Position += dirPos;
                SetHighlightLines();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rotates in place when free; on a Wall hit it tries each kick offset in turn and applies
        /// the first free one. Floor and Grid hits cancel the rotation.
        /// </summary>
        private void DoRotation()
        {
            if (!CanPerformUserAction)
                return;
            
            var collision = CheckCollision(_currentFigure.Position,
                _currentFigure.NextRotation);

            switch (collision)
            {
                case CollisionType.None:
                    AudioManager.PlayRotateSound();
                    _currentFigure.Rotate();
                    SetHighlightLines();
                    break;

                case CollisionType.Wall:
                    foreach (var dirPos in _collisionMoveCheck)
                    {
                        // The first offset that clears the collision is taken and the rest are
                        // skipped.
                        if (CheckCollision(_currentFigure.Position + dirPos, _currentFigure.NextRotation) == CollisionType.None)
                        {
                            AudioManager.PlayRotateSound();
                            _currentFigure.Rotate();
                            _currentFigure.Position += dirPos;
                            SetHighlightLines();
                            break;
                        }
                    }
                    break;

                case CollisionType.Floor:
                    break;

                case CollisionType.Grid:
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
