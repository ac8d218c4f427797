/*
 * Merges Unity's pause and focus callbacks into one static pause flag. ApplicationPausedEvent is
 * raised only when that flag actually changes. Losing focus counts as pausing, so a pause that
 * also loses focus raises the event once.
 */
using UnityEngine;

namespace Utils
{
    public class ApplicationPauseHelper : MonoBehaviour
    {
        public delegate void ApplicationPausedDelegate(bool paused);
        public static event ApplicationPausedDelegate ApplicationPausedEvent;
        public static bool IsApplicationPaused { get; private set; }

        private void OnApplicationPause(bool pause)
        {
            SetPauseState(pause);
        }
        
        /// <param name="hasFocus">True if the application becomes the foreground application.</param>
        private void OnApplicationFocus(bool hasFocus)
        {
            SetPauseState(!hasFocus);
        }

        private void SetPauseState(bool paused)
        {
            if (IsApplicationPaused != paused)
            {
                IsApplicationPaused = paused;

                if (ApplicationPausedEvent != null)
                {
                    ApplicationPausedEvent(paused);
                }                
            }
        }
    }
}
