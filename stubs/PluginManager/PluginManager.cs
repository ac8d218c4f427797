// Stand-in for the publisher's plugin (ads, remote settings, notifications), in the global
// namespace as the game calls it. There are no ads here and nothing is ever paid for: no video is
// available, requests are only logged, and the remote settings are read from environment variables
// of the same names. On a device the plugin raises the ad events itself; here the host or a test
// raises the end or failure of an ad with RaiseEndOfAd and RaiseAdFail.
using System;
using UnityEngine;

public enum PMGameState
{
    GameBeforeLevelStart,
    GameStarted
}

public static class PluginManager
{
#pragma warning disable 0067 // raised by the plugin on a device; no video is ever watched here
    public static event Action<int> VideoWatchedWithSuccessEvent;
    public static event Action FailWhileWathchingVideoEvent;
    public static event Action VideoWatchingCancelledEvent;
    public static event Action DisableAllTouchesEvent;
    public static event Action EnableAllTouchesEvent;
#pragma warning restore 0067
    public static event Action EndOfAdEvent;
    public static event Action AdFailEvent;

    public static string GetRemoteParameter(string key)
    {
        return Environment.GetEnvironmentVariable(key);
    }

    public static bool IsAnyVideoAdAvaileable(string position)
    {
        return false;
    }

    public static void ShowVideoForCoin(string position)
    {
        Debug.Log("PluginManager.ShowVideoForCoin(" + position + ")");
    }

    public static void CacheAdWithVariant(string position)
    {
        Debug.Log("PluginManager.CacheAdWithVariant(" + position + ")");
    }

    public static void ShowCachedAdWithVariant(string position)
    {
        Debug.Log("PluginManager.ShowCachedAdWithVariant(" + position + ")");
    }

    public static void ShowPopup(string title, string message, string button)
    {
        Debug.Log("PluginManager.ShowPopup(" + title + ", " + message + ", " + button + ")");
    }

    public static void RegisterPush()
    {
        Debug.Log("PluginManager.RegisterPush()");
    }

    public static void ScheduleGameNotification(string message, DateTime time)
    {
        Debug.Log("PluginManager.ScheduleGameNotification(" + message + ", " + time.ToString("o") + ")");
    }

    public static void ClearGameNotifications()
    {
        Debug.Log("PluginManager.ClearGameNotifications()");
    }

    public static void SetGameState(PMGameState state)
    {
        Debug.Log("PluginManager.SetGameState(" + state + ")");
    }

    public static void StartPluginManager()
    {
        Debug.Log("PluginManager.StartPluginManager()");
    }

    public static void RaiseEndOfAd()
    {
        EndOfAdEvent?.Invoke();
    }

    public static void RaiseAdFail()
    {
        AdFailEvent?.Invoke();
    }
}
