/*
 * Schedules local notifications when the app is paused and clears them on start and on resume.
 * Start clears pending game notifications and subscribes to the shared pause event and to
 * GameManager's level-passed event. Pausing asks the PM singleton to schedule reminders, and
 * resuming clears them. The first level passed registers for push and then removes its own
 * subscription, so it fires at most once per subscription.
 */
using UnityEngine;

namespace Bindings
{
    public class LocalNotificationBinding : MonoBehaviour
    {
        public static bool test = true;

        private void OnDestroy()
        {
            Utils.ApplicationPauseHelper.ApplicationPausedEvent -= ApplicationPaused;
            CrossRoad.GameManager.OnLevelPassed -= GameManager_OnLevelPassed;
        }

        private void Start()
        {
            ClearNotifications();
            // Removing before adding keeps the handler from being attached twice.
            CrossRoad.GameManager.OnLevelPassed -= GameManager_OnLevelPassed;
            CrossRoad.GameManager.OnLevelPassed += GameManager_OnLevelPassed;
            Utils.ApplicationPauseHelper.ApplicationPausedEvent += ApplicationPaused;
        }

        private void GameManager_OnLevelPassed(int level)
        {
            Debug.LogError("OnLevelPassed");
            CrossRoad.GameManager.OnLevelPassed -= GameManager_OnLevelPassed;
            PluginManager.RegisterPush();
        }

        private void ApplicationPaused(bool paused)
        {
            Debug.LogError("ApplicationPaused " + paused);
            if (paused)
            {
                CrossRoad.PM.Instance.RegisterNotification();
            }
            else
                ClearNotifications();
        }

        private void ClearNotifications()
        {
            Debug.LogError("ClearNotifications");
            PluginManager.ClearGameNotifications();
        }
    }
}
