/*
 * Switches the scene's PlayerInput between the "Player" gameplay map and the "UI" menu map,
 * looking up the first PlayerInput again on each call.
 */
using UnityEngine;
using UnityEngine.InputSystem;

namespace Spacetris
{
    public static class Global
    {
        public static void SetPlayerInput() => SwitchActionMap("Player");

        public static void SetUIInput() => SwitchActionMap("UI");

        private static void SwitchActionMap(string map)
        {
            Object.FindFirstObjectByType<PlayerInput>().SwitchCurrentActionMap(map);
        }
    }
}
