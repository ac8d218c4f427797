namespace GameCore
{
    using System;
    using System.Collections;
    using UnityEngine;

    /// <summary>
    /// Runs delayed actions as coroutines on a runner component of the given object, so they end
    /// with that object.
    /// </summary>
    public static class Host
    {
        public static void Execute(GameObject target, float delay, Action action)
        {
            Runner runner = target.GetComponent<Runner>();
            if (runner == null) runner = target.AddComponent<Runner>();
            runner.StartCoroutine(Run(delay, action));
        }

        /// <summary>
        /// Cancels only the actions still pending on the object; its other coroutines go on.
        /// </summary>
        public static void Stop(GameObject target)
        {
            Runner runner = target.GetComponent<Runner>();
            if (runner != null) runner.StopAllCoroutines();
        }

        private static IEnumerator Run(float delay, Action action)
        {
            yield return new WaitForSeconds(delay);
            action();
        }

        private class Runner : MonoBehaviour { }
    }
}
