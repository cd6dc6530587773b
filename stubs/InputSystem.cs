// Stand-in for Unity's Input System package: action assets, maps and actions with their
// started/performed/canceled events, and PlayerInput. The stand-in player fires the actions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public static class InputSystem
    {
        /// <summary>
        /// Polls per second; the stand-in player has no devices to poll, so it is only kept.
        /// </summary>
        public static float pollingFrequency { get; set; } = 60f;
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap { name = name };
            maps.Add(map);
            return map;
        }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> actions = new List<InputAction>();

        public string name { get; internal set; }

        public InputAction AddAction(string name)
        {
            var action = new InputAction { name = name };
            actions.Add(action);
            return action;
        }

        internal InputAction Find(string actionName) =>
            actions.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
    }

    public class InputAction
    {
        public string name { get; internal set; }

        /// <summary>
        /// Pressed and not yet released.
        /// </summary>
        internal bool held;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>
        /// A press (non-zero value) fires started, then performed; zero is a release: canceled.
        /// </summary>
        internal void Fire(float value)
        {
            held = value != 0;
            if (value != 0)
            {
                started?.Invoke(new CallbackContext { started = true, _value = value });
                performed?.Invoke(new CallbackContext { performed = true, _value = value });
            }
            else
            {
                canceled?.Invoke(new CallbackContext { canceled = true });
            }
        }

        public struct CallbackContext
        {
            internal float _value;

            public bool started { get; internal set; }
            public bool performed { get; internal set; }
            public bool canceled { get; internal set; }

            public T ReadValue<T>() where T : struct => (T)Convert.ChangeType(_value, typeof(T));
        }
    }

    public class PlayerInput : MonoBehaviour
    {
        public InputActionAsset actions;

        public InputActionMap currentActionMap { get; private set; }

        /// <summary>
        /// Disabling the map it leaves cancels the actions still held there, as in Unity.
        /// </summary>
        public void SwitchCurrentActionMap(string mapNameOrId)
        {
            foreach (var action in currentActionMap?.actions.Where(a => a.held).ToArray() ?? new InputAction[0])
            {
                action.Fire(0);
            }
            currentActionMap = actions.maps.First(m => m.name == mapNameOrId);
        }
    }
}

namespace UnityEngine.InputSystem.Layouts
{
    /// <summary>
    /// The namespace only has to exist: SystemSetup imports it.
    /// </summary>
    internal static class InputControlLayouts
    {
    }
}
