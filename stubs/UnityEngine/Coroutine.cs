// Stand-in for Unity's coroutines and yield instructions. The stand-in player resumes them in the
// frame phases that Unity's player loop does.
using System;
using System.Collections;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator _routine;
        internal bool stopped;
        private int _yieldFrame;
        private double _resumeAt;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _routine = routine;
        }

        private object Waiting => _routine.Current;

        /// <summary>
        /// Runs up to the next yield. Stopped during the step (even from inside), it is never resumed.
        /// </summary>
        internal void Step()
        {
            if (stopped)
                return;
            bool more;
            try
            {
                more = _routine.MoveNext();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                more = false;
            }
            if (!more)
                stopped = true;
            _yieldFrame = Time.frameCount;
            if (Waiting is WaitForSeconds wait)
                _resumeAt = Time.timeAsDouble + wait.seconds;
        }

        private static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (var coroutine in Scene.coroutines.ToArray())
            {
                if (!coroutine.stopped && !coroutine.owner.destroyed && ready(coroutine))
                    coroutine.Step();
            }
            Scene.coroutines.RemoveAll(c => c.stopped);
        }

        internal static void ResumeFixedUpdate() =>
            Resume(c => c.Waiting is WaitForFixedUpdate && c._yieldFrame < Time.frameCount && Time.timeScale > 0);

        /// <summary>
        /// A yielded Coroutine or nested IEnumerator is resumed on the next frame here, like null;
        /// Unity instead waits until that routine has finished.
        /// </summary>
        internal static void ResumeAfterUpdate() => Resume(c => c._yieldFrame < Time.frameCount &&
            (c.Waiting is WaitForSeconds ? Time.timeAsDouble >= c._resumeAt - 1e-6
                : !(c.Waiting is WaitForEndOfFrame || c.Waiting is WaitForFixedUpdate)));

        internal static void ResumeEndOfFrame() => Resume(c => c.Waiting is WaitForEndOfFrame);
    }
}
