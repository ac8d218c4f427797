/*
 * Persistent singleton that wraps the ad and notification plugin. The first instance survives
 * scene loads and subscribes to plugin ad events, and later copies destroy themselves in Start.
 * Remote parameters read as bool or int fall back to false or 0 when missing or unparsable.
 * Interstitials show only when enabled remotely and a static counter divides evenly by a remote
 * interval. A finished or failed interstitial caches the next one, and a successful rewarded video
 * raises VideoWatched.
 */
using System;
using UnityEngine;

namespace CrossRoad
{
    public class PM : MonoBehaviour
    {
        public static PM Instance;

        public static event Action VideoWatched;


        public static int GamesAdsCounter = 0;
        public static int DeadsAdsCounter = 0;

        private bool test;

        public static bool GetRemoteParameterBool(string key)
        {
            var val = PluginManager.GetRemoteParameter(key);
            bool value = false;

            bool.TryParse(val, out value);

            return value;
        }

        public static int GetRemoteParameterInt(string key)
        {
            var val = PluginManager.GetRemoteParameter(key);
            int value = 0;

            int.TryParse(val, out value);

            return value;
        }

        private void Start()
        {
            // Awake registers only the first instance, so a duplicate from a later scene load
            // removes its whole GameObject here.
            if (Instance != this)
            {
                Destroy(gameObject);
            }
        }

        private void Awake()
        {
            if (Instance == null)
            {
                DontDestroyOnLoad(this.gameObject);
                Instance = this;

                // Only the registered instance subscribes, so each plugin event reaches a single
                // handler.
                PluginManager.VideoWatchedWithSuccessEvent   += PluginManager_VideoWatchedWithSuccessEvent;
                PluginManager.FailWhileWathchingVideoEvent   += PluginManager_FailWhileWathchingVideoEvent;
                PluginManager.VideoWatchingCancelledEvent    += PluginManager_VideoWatchingCancelledEvent;
                PluginManager.EndOfAdEvent += PluginManager_EndOfAdEvent;
                PluginManager.AdFailEvent += PluginManager_AdFailEvent;
            }
        }

        private void PluginManager_AdFailEvent()
        {
            // Re-caching after an ad ends or fails prepares the next interstitial for
            // TryShowGameAds and TryShowDeadAds.
            CacheAds();
            Debug.Log("PluginManager_AdFailEvent");
        }

        private void PluginManager_EndOfAdEvent()
        {
            CacheAds();
            Debug.Log("PluginManager_EndOfAdEvent");
        }

        private void PluginManager_VideoWatchingCancelledEvent()
        {
            
            Debug.Log("PluginManager_VideoWatchingCancelledEvent");
        }

        private void PluginManager_FailWhileWathchingVideoEvent()
        {
            Debug.Log("PluginManager_VideoWatchingCancelledEvent");
        }

        /// <summary>
        /// The int argument is ignored; subscribers only learn that a video completed.
        /// </summary>
        private void PluginManager_VideoWatchedWithSuccessEvent(int arg1)
        {
            Debug.Log("PluginManager_VideoWatchedWithSuccessEvent");
            if (VideoWatched != null)
                VideoWatched();
        }

        public void TryShowVideo()
        {
            // Without an available video the player gets a popup instead of a reward.
            if (PluginManager.IsAnyVideoAdAvaileable(ADSPluginVideoAdPosition))
            {
                PluginManager.ShowVideoForCoin(ADSPluginVideoAdPosition);
            }
            else
                PluginManager.ShowPopup("Video", "No video ads.","OK");
        }

        public void CacheAds()
        {
            PluginManager.CacheAdWithVariant(ADSPluginInterstitialAdPosition);
            PluginManager.IsAnyVideoAdAvaileable(ADSPluginVideoAdPosition);
        }

        // Any game specific string key to identify the ad location. Will be used for network optmization.
        private const string ADSPluginVideoAdPosition = "GAME";

        // Any game specific string key to identify the ad location. Will be used for network optimization.
        private const string ADSPluginInterstitialAdPosition = "GAME";

        public void TryShowGameAds()
        {
            if (!GetRemoteParameterBool("ENABLE_INTERESTITIALS"))
                return;

            // The counter shows an ad at 0 or any multiple of the remote interval, e.g. interval 3
            // shows at 0, 3 or 6, and then restarts at 0.
            if (GamesAdsCounter % GetRemoteParameterInt("GAME_GAMES_ADS_COUNTER") == 0)
            {
                Debug.LogError("TryShowGameAds "+GamesAdsCounter);
                GamesAdsCounter = 0;
                PluginManager.ShowCachedAdWithVariant(ADSPluginInterstitialAdPosition);
            }
        }

        public void TryShowDeadAds()
        {
            if (!GetRemoteParameterBool("ENABLE_INTERESTITIALS"))
                return;

            if (DeadsAdsCounter % GetRemoteParameterInt("GAME_DEAD_ADS_COUNTER") == 0)
            {
                Debug.LogError("TryShowDeadAds " + DeadsAdsCounter);
                DeadsAdsCounter = 0;
                PluginManager.ShowCachedAdWithVariant(ADSPluginInterstitialAdPosition);
            }
        }

        public void RegisterNotification()
        {
            // With test set, reminders come after 60 and 120 seconds instead of 24 and 48 hours.
            if (test)
            {
                LevelWinNotificationSeconds();
                return;
            }
            LevelWinNotification();
        }


        public void LevelWinNotification()
        {
            // Elapsed time since the Unix epoch in UTC, used to store an epoch-seconds due time.
            var ts = DateTime.UtcNow - new DateTime(1970, 1, 1);

            PluginManager.RegisterPush();

            // Stores the due time of the first reminder as whole epoch seconds, one day ahead.
            PlayerPrefs.SetInt("SheduledLocalNotificationTime", (int)(ts + TimeSpan.FromHours(24)).TotalSeconds);

            var message = "Don't you wanna crash something today? It's time to hit the road... And everything on it!";
            Debug.LogError("Notification registered " + DateTime.Now.AddHours(24));

            // Two reminders, one and two days out; these use local time while the stored value
            // uses UTC.
            PluginManager.ScheduleGameNotification(message, DateTime.Now.AddHours(24));
            PluginManager.ScheduleGameNotification(message, DateTime.Now.AddHours(48));
        }


        /// <summary>
        /// Mirrors LevelWinNotification with 60 and 120 seconds as the delays.
        /// </summary>
        public void LevelWinNotificationSeconds()
        {
            var ts = DateTime.UtcNow - new DateTime(1970, 1, 1);

            PluginManager.RegisterPush();

            PlayerPrefs.SetInt("SheduledLocalNotificationTime", (int)(ts + TimeSpan.FromSeconds(60)).TotalSeconds);

            var message = "Don't you wanna crash something today? It's time to hit the road... And everything on it!";
            Debug.LogError("Notification registered " + DateTime.Now.AddSeconds(60));

            PluginManager.ScheduleGameNotification(message, DateTime.Now.AddSeconds(60));
            PluginManager.ScheduleGameNotification(message, DateTime.Now.AddSeconds(120));
        }
    }
}
