namespace GameCore
{
    using System.Collections;
    using UnityEngine;
    using UnityEngine.UI;

    public static class Animator
    {
        /// <summary>
        /// Counts the text up from 0 to value over time seconds, one step per frame, ending on value.
        /// </summary>
        public static IEnumerator IterateValue(Text text, int value, float time)
        {
            for (float t = 0; t < time; t += Time.deltaTime)
            {
                text.text = ((int)(value * t / time)).ToString();
                yield return null;
            }
            text.text = value.ToString();
        }
    }
}
