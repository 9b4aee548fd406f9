using System;
using System.Collections;
using UnityEngine;

namespace JalveVio.Core.Utility
{
    /// <summary>
    /// Runs callbacks on the engine loop a frame or some seconds later, each from its own coroutine.
    /// </summary>
    public class DelayedCallManager : MonoBehaviour
    {
        /// <summary>
        /// A pending delayed call, which CancelCall can stop before it runs.
        /// </summary>
        public class Call
        {
            internal Coroutine coroutine;
        }

        private static DelayedCallManager _instance;

        /// <summary>
        /// Found in the scene on first access; null if the scene has none.
        /// </summary>
        public static DelayedCallManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindObjectOfType<DelayedCallManager>();
                }
                return _instance;
            }
        }

        public void NextFrameCall(Action action)
        {
            StartCoroutine(RunNextFrame(action));
        }

        public Call DelayedCall(float seconds, Action action)
        {
            Call call = new Call();
            call.coroutine = StartCoroutine(RunDelayed(seconds, action));
            return call;
        }

        /// <summary>
        /// Does nothing if the call has already run.
        /// </summary>
        public void CancelCall(Call call)
        {
            if (call != null && call.coroutine != null)
            {
                StopCoroutine(call.coroutine);
                call.coroutine = null;
            }
        }

        private IEnumerator RunNextFrame(Action action)
        {
            yield return null;
            action();
        }

        private IEnumerator RunDelayed(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }
}
