// Stand-in for the You42 backend SDK (and its server): delayed calls on the main loop. Not the vendor's code.
using System;
using System.Collections;
using UnityEngine;

namespace You42.Core.Client.Utilities
{
    public static class ThreadedDelegate
    {
        static DelayedCallRunner runner;

        /// <summary>Runs the action on the main loop after that many seconds of (scaled) game time.</summary>
        public static void ExecuteDelayed(float seconds, Action action)
        {
            if (runner == null)
            {
                GameObject obj = new GameObject("You42 ThreadedDelegate");
                UnityEngine.Object.DontDestroyOnLoad(obj);
                runner = obj.AddComponent<DelayedCallRunner>();
            }

            runner.StartCoroutine(DelayedCall(seconds, action));
        }

        static IEnumerator DelayedCall(float seconds, Action action)
        {
            yield return new WaitForSeconds(seconds);
            action();
        }
    }

    /// <summary>The hidden behaviour whose coroutines run the delayed calls.</summary>
    internal class DelayedCallRunner : MonoBehaviour
    {
    }
}
