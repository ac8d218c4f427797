using System;
using System.Collections.Generic;
using System.IO;
using Quality;
using UnityEngine;

namespace CrossRoad.Tests
{
    // Starts the game as example/ does: the scene that example/ builds, loaded and run through the
    // engine stand-in's frame loop, with PlayerPrefs in a temporary folder.
    public static class Game
    {
        public static readonly List<string> Log = new List<string>();
        public static readonly Vector3 Pointer = new Vector3(540, 600, 0);

        static Game()
        {
            Engine.LogToConsole = false;
            Application.logMessageReceived += (text, stack, type) => Log.Add(text);
        }

        // Loads the scene with the saved level and score; Start runs on the first frame, so
        // `configure` may still change the prefabs' inspector values.
        public static void Load(int level = 0, int score = 0, Action configure = null)
        {
            Engine.Reset();
            PlayerPrefs.FilePath = Path.Combine(Path.GetTempPath(), "crossroad-tests", Guid.NewGuid() + ".json");
            PlayerPrefs.SetInt("Level", level);
            PlayerPrefs.SetInt("Score", score);
            UnityEngine.Random.InitState(1);
            QualitySettingsController.IsReady = false;
            PM.GamesAdsCounter = PM.DeadsAdsCounter = 0;
            Log.Clear();
            Example.Scene.Setup();
            Engine.SetMouse(false, Pointer);
            Engine.LoadScene(Example.Scene.Name);
            configure?.Invoke();
            Engine.Step();
        }

        // No cross traffic in the cities (every enemy lane disabled), for paths that must not crash.
        public static void NoEnemies()
        {
            foreach (var lane in GameManager.Ins.citiesPrefabs[0].GetComponent<City>().cityData.enemyLanesData)
            {
                lane.tillLevelDisable = 1000;
            }
        }

        public static void Hold(bool down)
        {
            Engine.SetMouse(down, Pointer);
        }

        // Runs frames until the condition holds, for at most the given seconds of game time.
        public static bool RunUntil(Func<bool> done, float seconds)
        {
            for (var t = 0f; t < seconds; t += Engine.FixedStep)
            {
                if (done())
                {
                    return true;
                }
                Engine.Step();
            }
            return done();
        }

        // An enemy car of the current city's first lane, spawned as Lane.Spawn does and parked at a
        // point.
        public static Vehicle Enemy(GameObject prefab, Vector3 position)
        {
            var car = UnityEngine.Object.Instantiate(prefab).GetComponent<Vehicle>();
            car.Spawn(GameManager.Ins.CurrentCity.enemyLanes[0], position, Vector3.right, 0, "VehicleEnemy", false);
            car.RedLight = true;
            return car;
        }
    }
}
