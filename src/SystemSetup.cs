/*
 * Applies an Inspector-set device polling rate to the Input System each time the component is
 * enabled, then logs the rate.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Layouts;

namespace Spacetris
{
    public class SystemSetup : MonoBehaviour
    {
        public float inputPollingFrequency = 120;

        void OnEnable()
        {
            InputSystem.pollingFrequency = inputPollingFrequency;
            Debug.Log($"InputSystem.pollingFrequency: {InputSystem.pollingFrequency}");
        }
    }
}
