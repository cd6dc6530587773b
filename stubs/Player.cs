// Stand-in for Unity's player: the player loop (frames of 1/60 s), the input devices (typed
// commands) and the renderer (the screen drawn as text).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace UnityEngine
{
    public static class Player
    {
        private const float FrameLength = 1f / 60;

        // Unity's order for the methods that run before the scene loads.
        private static readonly RuntimeInitializeLoadType[] BeforeSceneLoad =
        {
            RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
            RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad
        };

        public static bool Quit { get; internal set; }

        /// <summary>
        /// Forgets every object of an earlier load, without messages, and resets time.
        /// </summary>
        public static void Load(Action loadScene)
        {
            // Objects of an earlier load are dropped without OnDisable or OnDestroy, which Unity
            // sends when a scene unloads.
            Scene.Clear();
            Scheduler.items.Clear();
            // Unity keeps Time.time and Time.frameCount running across scene loads; here every
            // Load starts them from zero again.
            Time.timeAsDouble = Time.unscaledTime = 0;
            Time.frameCount = 0;
            Time.deltaTime = 0;
            Time.timeScale = 1;
            Quit = false;
            // Unity runs RuntimeInitializeOnLoadMethod methods once when the game starts; here
            // each Load call runs them again.
            var initializers = AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a == typeof(Player).Assembly ||
                            a.GetReferencedAssemblies().Any(r => r.Name == typeof(Player).Assembly.GetName().Name))
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(m => m.attribute != null)
                .ToList();
            foreach (var loadType in BeforeSceneLoad)
            foreach (var (method, _) in initializers.Where(m => m.attribute.loadType == loadType))
                method.Invoke(null, null);
            loadScene();
            foreach (var (method, _) in initializers.Where(m => m.attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad))
                method.Invoke(null, null);
        }

        public static void Frame()
        {
            Time.frameCount++;
            // Each frame advances exactly 1/60 s of scaled time, however much real time passed;
            // Unity measures the real length of each frame.
            Time.deltaTime = FrameLength * Time.timeScale;
            Time.timeAsDouble += Time.deltaTime;
            Time.unscaledTime += FrameLength;

            foreach (var behaviour in Scene.LiveBehaviours().Where(b => !b.started))
            {
                behaviour.started = true;
                Messages.Send(behaviour, "Start");
            }
            Coroutine.ResumeFixedUpdate();
            // Only Start and Update are sent here; Unity also sends FixedUpdate, LateUpdate and
            // other messages, and runs zero or more fixed steps per frame rather than one.
            foreach (var behaviour in Scene.LiveBehaviours().Where(b => b.started))
            {
                if (!behaviour.destroyed && behaviour.enabled && behaviour.gameObject.Live)
                    Messages.Send(behaviour, "Update");
            }
            Coroutine.ResumeAfterUpdate();
            Scheduler.Run();
            foreach (var root in Roots())
                DataBinding.UpdateAll(root);
            Coroutine.ResumeEndOfFrame();
            Scene.ProcessDestroys();
        }

        public static void Wait(float seconds)
        {
            for (var i = (int)Math.Round(seconds / FrameLength); i > 0; i--)
                Frame();
        }

        /// <summary>
        /// One typed command, then one frame. An exception in a handler is logged, as Unity does.
        /// </summary>
        public static void Do(string command)
        {
            var parts = command.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var argument = parts.Length > 1 ? parts[1].Trim() : null;
            try
            {
                switch (parts.FirstOrDefault())
                {
                    case null:
                        break;
                    case "wait":
                        Wait(float.Parse(argument, CultureInfo.InvariantCulture));
                        break;
                    case "click":
                        var button = Roots().SelectMany(r => r.Descendants()).OfType<Button>()
                            .FirstOrDefault(b => b.name == argument && b.Displayed);
                        button?.Focus();
                        button?.Click();
                        break;
                    case "type":
                        if (Focused() is TextField field)
                            field.value += argument;
                        break;
                    default:
                        Act(parts[0], argument);
                        break;
                }
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }
            Frame();
        }

        private static void Act(string actionName, string argument)
        {
            var map = Object.FindFirstObjectByType<PlayerInput>()?.currentActionMap;
            if (map?.name == "UI" && actionName == "Navigate")
            {
                Navigate(argument);
                return;
            }
            var action = map?.Find(actionName);
            if (action == null)
                return;
            var value = argument == null ? 1f : float.Parse(argument, CultureInfo.InvariantCulture);
            // As in Unity's frame: the action callbacks run first, then the focused button gets the submit.
            action.Fire(value);
            if (map.name == "UI" && action.name == "Submit" && value != 0 && Focused() is Button button)
                button.Click();
        }

        private static void Navigate(string direction)
        {
            var root = Roots().FirstOrDefault();
            if (root == null)
                return;
            var move = direction switch
            {
                "up" => new Vector2(0, 1),
                "down" => new Vector2(0, -1),
                "left" => new Vector2(-1, 0),
                "right" => new Vector2(1, 0),
                _ => throw new ArgumentException($"Navigate takes up, down, left or right, not {direction}")
            };
            var focused = root.focusController.focusedElement;
            (focused ?? root).SendEvent(new NavigationMoveEvent { move = move });
            if (move.y == 0)
                return;
            var candidates = root.Descendants().Where(e => e.focusable && e.Displayed).ToList();
            if (candidates.Count == 0)
                return;
            var index = candidates.IndexOf(root.focusController.focusedElement);
            index = move.y < 0
                ? index < 0 ? 0 : Math.Min(index + 1, candidates.Count - 1)
                : index < 0 ? candidates.Count - 1 : Math.Max(index - 1, 0);
            candidates[index].Focus();
        }

        private static IEnumerable<VisualElement> Roots() =>
            Object.FindObjectsByType<UIDocument>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                .Select(d => d.rootVisualElement);

        private static VisualElement Focused() => Roots().FirstOrDefault()?.focusController.focusedElement;

        public static string Draw()
        {
            var text = new StringBuilder();
            text.AppendLine($"{Screen.currentResolution} {Screen.fullScreenMode} vSync {QualitySettings.vSyncCount} " +
                            $"fps {Application.targetFrameRate} cursor {Cursor.lockState} {(Cursor.visible ? "visible" : "hidden")}");
            foreach (var root in Roots())
            foreach (var (line, focused) in Lines(root, root.focusController.focusedElement))
                text.AppendLine((focused ? "> " : "  ") + line);
            DrawWorld(text);
            return text.ToString();
        }

        /// <summary>
        /// The displayed elements that show text, a line each; a row's children share one line.
        /// </summary>
        private static List<(string text, bool focused)> Lines(VisualElement element, VisualElement focused)
        {
            var lines = new List<(string text, bool focused)>();
            if (element.style.display == DisplayStyle.None)
                return lines;
            var own = element switch
            {
                Button button => $"[{button.text}]",
                TextElement label => label.text,
                TextField field => field.value + (field == focused && field.textSelection.cursorColor.a > 0 ? "_" : ""),
                _ => null
            };
            // A focused field marks its line even while it is empty and its caret hidden.
            if (!string.IsNullOrEmpty(own) || (own != null && element == focused))
                lines.Add((own, false));
            foreach (var child in element.Children())
                lines.AddRange(Lines(child, focused));
            if (element.style.flexDirection == FlexDirection.Row && lines.Count > 1)
                lines = new List<(string, bool)> { (string.Join(" ", lines.Select(l => l.text)), lines.Any(l => l.focused)) };
            if (element == focused && lines.Count > 0)
                lines[0] = (lines[0].text, true);
            return lines;
        }

        /// <summary>
        /// Every active SpriteRenderer with a sprite, as its sprite name's first letter on a grid
        /// over their bounding box, top row first; the nearest (lowest) z wins a cell.
        /// </summary>
        private static void DrawWorld(StringBuilder text)
        {
            var cells = Scene.objects
                .Where(go => go.Live)
                .SelectMany(go => go.components.OfType<SpriteRenderer>())
                .Where(r => r.sprite != null)
                .Select(r => (position: r.transform.position, letter: (r.sprite.name + "?")[0]))
                .GroupBy(c => (x: (int)Math.Floor(c.position.x + 0.5f), y: (int)Math.Floor(c.position.y + 0.5f)))
                .ToDictionary(g => g.Key, g => g.OrderBy(c => c.position.z).First().letter);
            if (cells.Count == 0)
                return;
            int minX = cells.Keys.Min(k => k.x), maxX = cells.Keys.Max(k => k.x);
            for (var y = cells.Keys.Max(k => k.y); y >= cells.Keys.Min(k => k.y); y--)
            {
                for (var x = minX; x <= maxX; x++)
                    text.Append(cells.TryGetValue((x, y), out var letter) ? letter : '.');
                text.AppendLine();
            }
        }

        public static void Run(Action loadScene, TextReader input, TextWriter output)
        {
            Load(loadScene);
            // Unity shows the scene after its first frame, when Start has run.
            Frame();
            output.WriteLine(Draw());
            string line;
            while (!Quit && (line = input.ReadLine()) != null)
            {
                Do(line);
                output.WriteLine(Draw());
            }
        }
    }
}
