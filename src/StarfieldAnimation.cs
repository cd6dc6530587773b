/*
 * Animates this object's local scale between the scale it had at Awake and maxScale over duration
 * seconds. Each public method stops any running transition and starts a coroutine. Once per frame,
 * the coroutine interpolates by the fraction of elapsed time, then sets the exact end scale. A
 * transition always starts from its own fixed start scale, not from the current scale, so
 * interrupting a transition partway makes the scale jump.
 */
using UnityEngine;
using System.Collections;

namespace Spacetris
{
    public class StarfieldAnimation : MonoBehaviour
    {
        public float duration = 1.0f;

        public Vector3 maxScale = new Vector3(1f, 50f, 1f);
        
        Vector3 _initialScale;
        
        void Awake()
        {
            // Captured once; both transitions use it as the normal scale.
            _initialScale = gameObject.transform.localScale;
        }

        private void SetScale(Vector3 newScale)
        {
            gameObject.transform.localScale = newScale;
        }

        public void TransitToNormal()
        {
            // Stopping the other coroutine first keeps two transitions from writing the scale in
            // the same frame.
            StopAllCoroutines();
            StartCoroutine(TransitToNormalCoroutine());
        }
        
        IEnumerator TransitToNormalCoroutine()
        {
            var animationStep = 0.0f;
        
            var animationStartTime = Time.time;

            while (animationStep < 1)
            {
                // For example, with duration 2 and 0.5 s elapsed, the step is 0.25, so the scale
                // is a quarter of the way along. Clamping holds the step at 1 once time overruns,
                // which ends the loop.
                animationStep = Mathf.Clamp01((Time.time - animationStartTime) / duration);
                var nextFrameScale = Vector3.Lerp(maxScale, _initialScale, animationStep);
                SetScale(nextFrameScale);
                yield return new WaitForEndOfFrame();
            }

            SetScale(_initialScale);
        }
        
        public void TransitToWide()
        {
            StopAllCoroutines();
            StartCoroutine(TransitToWideCoroutine());
        }
        
        IEnumerator TransitToWideCoroutine()
        {
            var animationStep = 0.0f;
        
            var animationStartTime = Time.time;

            while (animationStep < 1)
            {
                animationStep = Mathf.Clamp01((Time.time - animationStartTime) / duration);
                var nextFrameScale = Vector3.Lerp(_initialScale, maxScale, animationStep);
                SetScale(nextFrameScale);
                yield return new WaitForEndOfFrame();
            }

            SetScale(maxScale);
        }
    }
}
