/*
 * Builds the game's scene in code and hands it to Player.Run, which reads commands from standard
 * input and writes the drawn screen to standard output. LoadScene creates four root objects
 * inactive, adds and wires their components, and loads figures and the UI layout from folders
 * beside the program. It then binds the input actions to Tetris and UIManager handlers and selects
 * the UI map. Only then does it activate the roots, leaving "Tetris" off.
 */
using System;
using System.IO;
using System.Linq;
using Spacetris.UI;
using Sprites;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace Spacetris
{
    /// <summary>
    /// The start: builds what the Unity scene held and runs it on the stand-in player.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            Player.Run(LoadScene, Console.In, Console.Out);
        }

        /// <summary>
        /// Each root object is created inactive, set up, then activated in the scene's order;
        /// "Tetris" stays inactive until UIManager starts a game.
        /// </summary>
        public static void LoadScene()
        {
            var systems = new GameObject("Systems");
            var starfield = new GameObject("Starfield");
            var tetrisObject = new GameObject("Tetris");
            var ui = new GameObject("UI");
            foreach (var root in new[] { systems, starfield, tetrisObject, ui })
            {
                // Keeping the roots inactive while they are built defers each added component's
                // Awake until activation, so it runs after the fields below are filled.
                root.SetActive(false);
            }

            var audio = systems.AddComponent<AudioManager>();
            audio.music = systems.AddComponent<AudioSource>();
            audio.sfx = systems.AddComponent<AudioSource>();
            // Every public AudioClip field of AudioManager gets a clip named after that field, so
            // each Play* method has a clip to pass to PlayOneShot.
            foreach (var clip in typeof(AudioManager).GetFields().Where(f => f.FieldType == typeof(AudioClip)))
            {
                clip.SetValue(audio, new AudioClip { name = clip.Name });
            }
            systems.AddComponent<SystemSetup>();
            var input = systems.AddComponent<PlayerInput>();
            input.actions = ScriptableObject.CreateInstance<InputActionAsset>();

            starfield.AddComponent<StarfieldAnimation>();

            var tetris = tetrisObject.AddComponent<Tetris>();
            tetris.cellsHolder = Child(tetrisObject, "Cells", Vector3.zero);
            // The preview is placed three cells right of the well's width and three below its top;
            // a 10 by 20 well would put it at (13, 17).
            tetris.nextHolder = Child(tetrisObject, "Next", new Vector3(tetris.gridWidth + 3, tetris.gridHeight - 3, 0));
            // Directory.GetFiles gives no fixed order, so sorting by path keeps the figure order,
            // and each figure's index, the same on every run.
            tetris.figures = Directory.GetFiles(DataPath("Figures"), "*.json").OrderBy(f => f).Select(LoadPreset).ToArray();
            tetris.classicTheme = CreateTheme("Red", "Orange", "Yellow", "Green", "Cyan", "Blue", "Violet");
            tetris.casualTheme = CreateTheme("Amber", "Jade", "Lime", "Mint", "Navy", "Plum", "Teal");
            tetris.wellAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
            tetris.cellPrefab = CreatePrefab("Cell");
            Child(tetris.cellPrefab, "Particles", Vector3.zero).gameObject.AddComponent<ParticleSystem>();
            // The component is added disabled on the prefab, so a cloned cell does not animate (or
            // run Start) until Tetris enables it.
            tetris.cellPrefab.AddComponent<CellClearAnimation>().enabled = false;
            tetris.highlightLinePrefab = CreatePrefab("HighlightLine");
            // Only this prefab gets a sprite here; the text renderer draws a sprite by its name's
            // first letter, so this line shows as H.
            tetris.highlightLinePrefab.GetComponent<SpriteRenderer>().sprite = new Sprite { name = "HighlightLine" };

            var document = ui.AddComponent<UIDocument>();
            document.visualTreeAsset = VisualTreeAsset.Load(Path.Combine(DataPath("UI"), "Main.uxml"));
            var uiManager = ui.AddComponent<UIManager>();

            // The scene's event bindings of PlayerInput.
            var playerMap = input.actions.AddActionMap("Player");
            Bind(playerMap, "Move", tetris.Move);
            Bind(playerMap, "Rotate", tetris.Rotate);
            Bind(playerMap, "SoftDrop", tetris.SoftDrop);
            Bind(playerMap, "HardDrop", tetris.HardDrop);
            Bind(playerMap, "Pause", tetris.TogglePauseInputAction);
            // Only performed is subscribed, so a press removes once and the release does nothing.
            playerMap.AddAction("RemoveLastFigure").performed += _ => tetris.RemoveLastFigure();
            var uiMap = input.actions.AddActionMap("UI");
            // Navigate gets no handler; Player handles it itself when the UI map is current.
            uiMap.AddAction("Navigate");
            Bind(uiMap, "Submit", uiManager.Submit);
            Bind(uiMap, "Cancel", uiManager.Cancel);
            // This must come after the AddActionMap calls: the map is looked up by name among the
            // maps already added.
            input.SwitchCurrentActionMap("UI");

            systems.SetActive(true);
            starfield.SetActive(true);
            ui.SetActive(true);
        }

        private static string DataPath(string folder) => Path.Combine(AppContext.BaseDirectory, folder);

        /// <summary>
        /// Subscribes the handler to started, performed and canceled, so the handler sees both
        /// press and release and has to check the phase itself.
        /// </summary>
        private static void Bind(InputActionMap map, string name, Action<InputAction.CallbackContext> handler)
        {
            var action = map.AddAction(name);
            action.started += handler;
            action.performed += handler;
            action.canceled += handler;
        }

        private static Transform Child(GameObject parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name).transform;
            child.SetParent(parent.transform, false);
            child.localPosition = localPosition;
            return child;
        }

        private static FigurePreset LoadPreset(string path)
        {
            var preset = ScriptableObject.CreateInstance<FigurePreset>();
            // JsonUtility cannot construct a ScriptableObject, so the instance is created first
            // and the file's fields are written into it.
            JsonUtility.FromJsonOverwrite(File.ReadAllText(path), preset);
            // The preset is named after its file, so Figures/T.json gives T.
            preset.name = Path.GetFileNameWithoutExtension(path);
            return preset;
        }

        /// <summary>
        /// Blank placeholder sprites, a distinct name each, with a particle colour per sprite.
        /// </summary>
        private static Theme CreateTheme(params string[] spriteNames)
        {
            var theme = ScriptableObject.CreateInstance<Theme>();
            // The particle colour fades red into green with the index: 0 gives (1, 0, 1), 3 gives
            // about (0.57, 0.43, 1), 6 gives about (0.14, 0.86, 1).
            theme.cellSprites = spriteNames.Select((name, i) => new SpriteData
            {
                sprite = new Sprite { name = name },
                particlesColor = new Color(1f - i / 7f, i / 7f, 1f)
            }).ToArray();
            return theme;
        }

        /// <summary>
        /// A prefab: flagged HideAndDontSave, so it gets no messages and is never found.
        /// </summary>
        private static GameObject CreatePrefab(string name)
        {
            var prefab = new GameObject(name) { hideFlags = HideFlags.HideAndDontSave };
            prefab.AddComponent<SpriteRenderer>();
            return prefab;
        }
    }
}
