// The start: plays Unity's part for the game. It hands the project's layers to the engine stand-in,
// loads the scene that Scene.cs builds, and runs frames with a player who holds the button and lets
// go now and then, printing what the game's own events and state show.
using System;
using System.Globalization;
using CrossRoad;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Example
{
    /// <summary>
    /// Drives the loaded game frame by frame and keeps its own counters, which are read from the
    /// game's events, its static state and the UI objects that Scene builds.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Each line is stamped with game time, right-aligned to six characters with one decimal,
        /// so 12.34 s prints as "[  12.3s]".
        /// </summary>
        static void Say(string text)
        {
            Console.WriteLine($"[{Time.time,6:0.0}s] {text}");
        }

        /// <summary>
        /// Reports whether any enemy car is within 20 units of x = 0 on either side. For example,
        /// one car at x = -15 makes it false, while cars at x = 25 and x = -40 leave it true.
        /// </summary>
        static bool Clear()
        {
            var city = GameManager.Ins.CurrentCity;
            // Before a city exists there is nothing to dodge, so it counts as clear.
            if (city == null)
            {
                return true;
            }
            foreach (var lane in city.enemyLanes)
            {
                foreach (var car in lane.cars)
                {
                    if (Mathf.Abs(car.transform.position.x) < 20f)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public static int Main(string[] args)
        {
            // The optional first argument is parsed with the invariant culture, so "30.5" means
            // thirty and a half seconds under any locale. A non-number throws, and no argument
            // gives 60.
            var seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 60f;
            int loads = 0, nearMisses = 0, crashes = 0, levels = 0, scored = 0, spawned = 0, interstitials = 0;
            var nitro = false;

            Engine.LogToConsole = false;
            // The fixed seed makes every run draw the same UnityEngine.Random sequence.
            UnityEngine.Random.InitState(7);
            // Setup must come before LoadScene, because it registers the builder under Scene.Name.
            Scene.Setup();
            // The first load returns 0 from loads++ and is silent. Each later load is a restart,
            // which is why the summary prints loads - 1.
            SceneManager.sceneLoaded += (scene, mode) => { if (loads++ > 0) Say("restart: the scene is loaded again"); };
            // Levels are zero-based in the game and printed one-based.
            GameManager.OnNextLevel += level => Say($"level {level + 1}: the city is ready");
            GameManager.OnLevelPassed += level => { levels++; Say($"level {level + 1} passed, the old city is gone"); };
            PlayerTraffic.OnNearMiss += car => { nearMisses++; Say($"near miss, nitro {PlayerTraffic.nitroCurrencyLocal}/10"); };
            // "NITRO on" prints on every on event, and "nitro over" prints only when the last
            // known state was on. An off event at startup therefore prints nothing.
            PlayerTraffic.OnNitroStateChanged += on => { if (on || nitro) Say(on ? "NITRO on" : "nitro over"); nitro = on; };
            // The ads plugin's requests: an interstitial shown, an ad cached, a video asked for.
            Application.logMessageReceived += (text, stack, type) =>
            {
                if (text.StartsWith("PluginManager.Show") || text.StartsWith("PluginManager.Cache"))
                {
                    // ShowCachedAd also starts with "PluginManager.Show", so it is printed and
                    // also counted as an interstitial.
                    if (text.StartsWith("PluginManager.ShowCachedAd")) interstitials++;
                    Say("ads: " + text);
                }
            };

            // Loading runs Scene.Build, so the game's objects exist only after this call.
            Engine.LoadScene(Scene.Name);
            Say($"start: level {GameManager.Level + 1}, score {GameManager.Ins.Score}, best {GameManager.Ins.BestScore}");

            // The pointer sits at the horizontal centre, one third of the way up the screen.
            var pointer = new Vector3(Screen.width / 2f, Screen.height / 3f, 0);
            // This baseline lets the loop report only real score changes.
            var score = GameManager.Ins.Score;
            bool over = false, shown = false;
            Vehicle last = null;
            while (Time.time < seconds)
            {
                // Hold while the crossings look clear, let go for a second now and then, and grow
                // impatient for a few seconds every twenty.
                Engine.SetMouse(Time.time % 5f < 4f && (Clear() || Time.time % 20f > 16f), pointer);
                // The button state set just before is what this frame sees. At 4.5 s the
                // five-second cycle is past 4, so the button is released. At 12.3 s it is held
                // only if Clear() is true. At 17.0 s, 17 % 20 > 16, so it is held whatever the
                // traffic does.
                Engine.Step();

                var manager = GameManager.Ins;
                // A car is counted when the last spawned reference changes, so the same car seen
                // over many frames counts once.
                if (PlayerTraffic.Ins.lastSpawnedCar != null && PlayerTraffic.Ins.lastSpawnedCar != last)
                {
                    last = PlayerTraffic.Ins.lastSpawnedCar;
                    spawned++;
                }
                if (manager.Score != score)
                {
                    // A rise during game over, or any drop such as a reset, only moves the
                    // baseline and is not counted as scoring.
                    if (manager.Score > score && !GameManager.IsGameOver) scored++;
                    score = manager.Score;
                    Say($"score {score} (level {GameManager.Level + 1}, {manager.LevelScore}/20)");
                }
                // The cast holds because Scene assigns a GameOverPanel to this field.
                var panel = (GameOverPanel)UI.Instance.gameoverPanel;
                // Only changes in the panel's visibility are reported, not every frame it stays
                // shown.
                if (panel.background.activeSelf != shown)
                {
                    shown = panel.background.activeSelf;
                    if (shown)
                    {
                        Say($"game-over panel: {panel.levelText.text}, score {manager.Score}, best {manager.BestScore}{(panel.newbest.gameObject.activeSelf ? ", new best" : "")}");
                    }
                }
                // A crash is counted on the false-to-true change of IsGameOver, so a long
                // game-over screen counts once.
                if (GameManager.IsGameOver != over)
                {
                    over = GameManager.IsGameOver;
                    if (over)
                    {
                        crashes++;
                        Say("crash: game over");
                    }
                }
            }
            // The first scene load is not a restart, hence loads - 1.
            Say($"summary: {spawned} cars sent, {scored} scored, {levels} cities passed, {nearMisses} near misses, {crashes} crashes, {loads - 1} restarts, {interstitials} interstitials; level {GameManager.Level + 1}, score {GameManager.Ins.Score}, best {GameManager.Ins.BestScore}");
            return 0;
        }
    }
}
