/*
 * These tests run the CrossRoad game in simulated time and check what the player sees and what
 * gets saved. Each test first calls Game.Load, optionally with a level, a score and a configure
 * callback such as Game.NoEnemies. It then advances time with Engine.Step, Engine.Run or
 * Game.RunUntil, presses or releases input through Game.Hold, and checks the result through the
 * singletons (GameManager.Ins, PlayerTraffic.Ins, UI.Instance, AudioManager.Instance,
 * CameraFollow.Ins) and through PlayerPrefs. The areas covered are the traffic light queue, car
 * spawning and tiers, scoring and city changes, crashes and the game over panel, near misses and
 * nitro.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Xunit;

namespace CrossRoad.Tests
{
    /// <summary>
    /// xUnit runs tests in the same collection one after another, which matters because they share
    /// static state such as PlayerTraffic.NitroCurrency, GameManager.Level and PlayerPrefs.
    /// </summary>
    [Collection("Engine")]
    public class GameTests
    {
        [Fact]
        public void LevelStartShowsTheSavedCityWithTrafficCameraAndHud()
        {
            // Loading level 2 with score 41 sets the expectations below: the current city is "city
            // 2" and the next one is "city 3". The progress bar shows the level plus one and plus
            // two ("3" and "4"), and the score text is "41".
            Game.Load(level: 2, score: 41);

            var manager = GameManager.Ins;
            var city = manager.CurrentCity;
            Assert.Equal("city 2", city.name);
            Assert.Equal("city 3", manager.LastSpawnedCity.name);
            // The next city is placed at the current city's end point, so the road continues
            // without a gap.
            Assert.Equal(city.end.position, manager.LastSpawnedCity.transform.position);
            Assert.All(city.enemyLanes, lane => Assert.True(lane.trafficStarted));
            Assert.NotEmpty(city.enemyLanes[0].cars);
            // Only the current city's enemy lanes have traffic, and the next city's lanes stay
            // empty until it becomes current.
            Assert.All(manager.LastSpawnedCity.enemyLanes, lane => Assert.Empty(lane.cars));
            Assert.Same(city.playerLanes[0], PlayerTraffic.Ins.lane);
            Assert.Equal(city.transform.position + CameraFollow.Ins.offset, CameraFollow.Ins.transform.position);
            var panel = (GamePanel)UI.Instance.gamePanel;
            Assert.Equal("41", panel.score.text);
            Assert.Equal("3", panel.progressBar.lvl1.text);
            Assert.Equal("4", panel.progressBar.lvl2.text);
            // A fill scale of 0 means no progress has been counted toward the next level yet.
            Assert.Equal(0, panel.progressBar.fillBar.transform.localScale.x);
            Assert.True(panel.soundOn.activeSelf);
            Assert.False(panel.soundOff.activeSelf);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ReleasedCarsQueueAtTheRedLightAndHoldingSendsThemToTheLaneEnd()
        {
            Game.Load(configure: Game.NoEnemies);
            var lane = GameManager.Ins.CurrentCity.playerLanes[0];
            var traffic = PlayerTraffic.Ins;
            // Six seconds without input gives released cars time to drive up and stop at the red
            // light.
            Engine.Run(6);

            Assert.True(lane.redLight.activeSelf);
            // Cars are sorted by descending z so that queue[0] is the car nearest the light and
            // each later car is behind the one before it.
            var queue = traffic.cars.OrderByDescending(c => c.transform.position.z).ToList();
            Assert.True(queue.Count >= 2);
            // The lead car's front edge (centre z plus half its depth) must sit at the light
            // within one decimal place.
            Assert.Equal(lane.LightPos.z, queue[0].transform.position.z + queue[0].bounds.extents.z, 1);
            for (var i = 1; i < queue.Count; i++)
            {
                // Each gap runs from the rear of the car ahead to the front of the car behind, and
                // it must equal minCarDistance, so the queue packs tightly.
                var gap = queue[i - 1].bounds.min.z - queue[i].bounds.max.z;
                Assert.Equal(traffic.minCarDistance, gap, 1);
            }
            var first = queue[0].transform.position;
            Engine.Run(1);
            // One more second must not move the lead car, which shows it is really stopped and not
            // still creeping forward.
            Assert.Equal(first, queue[0].transform.position);

            // A press over UI keeps the light red.
            Engine.SetMouse(true, Game.Pointer, true);
            Engine.Run(0.5f);
            Assert.True(lane.redLight.activeSelf);
            Assert.Equal(first, queue[0].transform.position);

            Game.Hold(true);
            // A single frame of holding is enough to switch the light to green and start the
            // engine sound.
            Engine.Step();
            Assert.True(lane.greenLight.activeSelf);
            Assert.False(lane.redLight.activeSelf);
            Assert.Contains(AudioManager.Instance.carsStart, s => s.isPlaying);
            Engine.Run(3);
            Assert.True(queue[0].transform.position.z > lane.EndPos.z);
            // Once released, every queued car is heading to the lane end, not to the light.
            Assert.All(queue, c => Assert.Equal(lane.EndPos, c.target));
        }

        [Fact]
        public void PlayerCarsSpawnAtTheirIntervalAndAreRemovedAfter300Units()
        {
            Game.Load(configure: Game.NoEnemies);
            Game.Hold(true);
            var traffic = PlayerTraffic.Ins;
            var spawns = new List<float>();
            Vehicle last = null, first = null;
            // Every frame is stepped one at a time so that each new lastSpawnedCar is noticed and
            // its spawn time recorded.
            while (Time.time < 12)
            {
                Engine.Step();
                if (traffic.lastSpawnedCar != null && traffic.lastSpawnedCar != last)
                {
                    last = traffic.lastSpawnedCar;
                    first = first ?? last;
                    spawns.Add(Time.time);
                }
            }

            var interval = traffic.laneData.Interval;
            // Over 12 seconds, cars spawning no more often than once per interval give at most
            // 12/interval + 1 spawns; with an interval of 1 that is 13.
            Assert.InRange(spawns.Count, 10, 12 / interval + 1);
            Assert.All(spawns.Zip(spawns.Skip(1), (a, b) => b - a), d => Assert.True(d >= interval));
            // Under Unity's overloaded equality, a destroyed object compares equal to null, so
            // this confirms the first car was destroyed after travelling far enough.
            Assert.True(first == null);
            Assert.DoesNotContain(first, traffic.cars);
        }

        [Fact]
        public void PlayerCarTiersDependOnTheLevel()
        {
            Game.Load();
            var container = VehiclesContainer.Ins;
            // Draws one random player car and reads its tier; 200 draws make it very likely that
            // every tier allowed at the current level shows up.
            int Tier() => container.GetPlayerCar().GetComponent<Tier>().tier;

            var early = Enumerable.Range(0, 200).Select(_ => Tier()).Distinct().OrderBy(t => t);
            Assert.Equal(new[] { 1, 2 }, early);
            // Setting the static level directly changes the tier pool without reloading.
            GameManager.Level = 8;
            var later = Enumerable.Range(0, 200).Select(_ => Tier()).Distinct().OrderBy(t => t);
            Assert.Equal(new[] { 1, 2, 3, 4 }, later);
        }

        [Fact]
        public void EnemyLanesGetTheOddCisternAtMostOnceInFourSecondsAndTramLanesTrams()
        {
            Game.Load();
            var container = VehiclesContainer.Ins;

            var cisterns = new List<float>();
            while (Time.time < 30)
            {
                Engine.Step();
                // GetRndCar is called 20 times in each frame, and the time of each cistern is
                // recorded. Because gaps of zero would fail the check below, at most one cistern
                // may come out even within a single frame.
                cisterns.AddRange(Enumerable.Range(0, 20).Where(_ => container.GetRndCar() == container.cisternePrefab).Select(_ => Time.time));
            }
            Assert.True(cisterns.Count >= 2);
            // Consecutive cistern times must be at least 4 seconds apart.
            Assert.All(cisterns.Zip(cisterns.Skip(1), (a, b) => b - a), d => Assert.True(d >= 4));
            // Passing true always yields the tram prefab.
            Assert.Same(container.tramPrefab, container.GetRndCar(true));
        }

        [Fact]
        public void EnemyLanesSpawnTheirCarsAtTheirDistanceAndDisabledLanesStayEmpty()
        {
            Game.Load();
            var city = GameManager.Ins.CurrentCity;
            // Twenty seconds lets each active enemy lane spawn several cars.
            Engine.Run(20);

            var lane = city.enemyLanes[0];
            // The lane's current speed equals the x component of its SpeedSection.
            Assert.Equal(lane.laneData.Speed, lane.laneData.SpeedSection.x);
            var xs = lane.cars.Select(c => c.transform.position.x).OrderBy(x => x).ToList();
            Assert.True(xs.Count >= 2);
            // Cars in the same lane are at least 3 units apart along x, the direction enemy
            // traffic is spread along.
            Assert.All(xs.Zip(xs.Skip(1), (a, b) => b - a), d => Assert.True(d >= 3));
            Assert.All(lane.cars, c => Assert.Equal(LayerMask.NameToLayer("VehicleEnemy"), c.gameObject.layer));
            Assert.True(city.enemyLanes[1].disable);
            Assert.Empty(city.enemyLanes[1].cars);
            Assert.NotEmpty(city.enemyLanes[2].cars);
            // Every car in lane 2 is 12 units wide along x, to one decimal place.
            Assert.All(city.enemyLanes[2].cars, c => Assert.Equal(12, c.bounds.size.x, 1));
        }

        [Fact]
        public void ACarThroughTheScoreGateScoresAndTheTwentiethMovesToTheNextCity()
        {
            // Starting at score 18 means two cars through the gate reach 20 and trigger the move
            // to the next city.
            Game.Load(score: 18, configure: Game.NoEnemies);
            var manager = GameManager.Ins;
            var first = manager.CurrentCity;
            var next = manager.LastSpawnedCity;
            var bar = ((GamePanel)UI.Instance.gamePanel).progressBar;
            Game.Hold(true);

            Assert.True(Game.RunUntil(() => manager.Score == 19, 10));
            // Scoring 19 does not change the level; only the twentieth point does.
            Assert.Equal(0, GameManager.Level);
            Assert.Equal("19", manager.scoreText.text);
            // The fill bar updates a little after the score, so a short run comes before its
            // check.
            Engine.Run(0.1f);
            Assert.True(bar.fillBar.transform.localScale.x > 0);

            Assert.True(Game.RunUntil(() => manager.Score == 20, 5));
            // Reaching 20 saves both the score and the new level (0 becomes 1) to PlayerPrefs.
            Assert.Equal(20, PlayerPrefs.GetInt("Score"));
            Assert.Equal(1, PlayerPrefs.GetInt("Level"));
            Assert.Same(next, manager.CurrentCity);
            Assert.True(AudioManager.Instance.fanfar.isPlaying);
            // After the switch, a further city is spawned at the new current city's end, and it is
            // named after the next level.
            Assert.Equal("city 2", manager.LastSpawnedCity.name);
            Assert.Equal(next.end.position, manager.LastSpawnedCity.transform.position);
            var camera = CameraFollow.Ins.transform;
            Engine.Run(2.5f);
            // After 2.5 seconds the camera is partway through its move, at least one unit past the
            // old city and one unit short of its final z.
            Assert.InRange(camera.position.z, first.transform.position.z + 1, next.transform.position.z + CameraFollow.Ins.offset.z - 1);
            Engine.Run(2.6f);
            // By 5.1 seconds the camera sits exactly at the new city plus the follow offset, and
            // the old city has been destroyed.
            Assert.Equal(next.transform.position + CameraFollow.Ins.offset, camera.position);
            Assert.True(first == null);
            Assert.Equal("3", bar.lvl2.text);
        }

        // Holds the button until the first player car is on its way, and parks a car of the given
        // prefab ahead of it at that x offset.
        static Vehicle SendCarAt(GameObject prefab, float x, float ahead = 20)
        {
            Game.Hold(true);
            Assert.True(Game.RunUntil(() => PlayerTraffic.Ins.cars.Count > 0, 3));
            var car = PlayerTraffic.Ins.cars[0];
            Game.Enemy(prefab, new Vector3(x, 0, car.transform.position.z + ahead));
            return car;
        }

        [Fact]
        public void ACrashExplodesTheCarAndShowsTheGameOverPanelASecondLater()
        {
            Game.Load(score: 3, configure: Game.NoEnemies);
            var car = SendCarAt(VehiclesContainer.Ins.tier1[0], 0);
            // Driving into a parked tier-1 car at the same x sets IsGameOver within two seconds.
            Assert.True(Game.RunUntil(() => GameManager.IsGameOver, 2));

            Assert.True(car.isDamaged);
            Assert.False(car.view.normalModel.activeSelf);
            Assert.Contains(AudioManager.Instance.collisions, s => s.isPlaying);
            Assert.Contains(AudioManager.Instance.explosions, s => s.isPlaying);
            var panel = (GameOverPanel)UI.Instance.gameoverPanel;
            Engine.Run(0.9f);
            // The game over panel is still hidden at 0.9 seconds and shows at 1.1 seconds, one
            // second after the crash.
            Assert.False(panel.gameObject.activeSelf);
            Engine.Run(0.2f);
            Assert.True(panel.background.activeSelf);
            Assert.Equal("LEVEL 1", panel.levelText.text);
            Engine.Run(0.2f);
            // The score on the panel counts up, so at 1.3 seconds it reads 1 or 2 before settling
            // on 3 at 1.8 seconds.
            Assert.InRange(int.Parse(panel.score.text), 1, 2);
            Engine.Run(0.5f);
            Assert.Equal("3", panel.score.text);
            // A score of 3 becomes the best score here, so the new-best badge is shown, and an
            // ordinary crash adds no nitro.
            Assert.Equal(3, GameManager.Ins.BestScore);
            Assert.True(panel.newbest.gameObject.activeSelf);
            Assert.Equal(0, PlayerTraffic.NitroCurrency);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void ACrashWithACisternEndsNothingAndGivesNitro()
        {
            Game.Load(configure: Game.NoEnemies);
            var cistern = VehiclesContainer.Ins.cisternePrefab;
            var car = SendCarAt(cistern, 0);
            Assert.True(Game.RunUntil(() => car.isDamaged, 2));
            Engine.Run(0.5f);

            Assert.False(GameManager.IsGameOver);
            // A cistern crash damages the car but leaves the game running and adds exactly the
            // cistern prefab's nitroBonus.
            Assert.Equal(cistern.GetComponent<Vehicle>().nitroBonus, PlayerTraffic.NitroCurrency);
        }

        [Fact]
        public void AfterGameOverTheContinueBarFillsAndTheLevelRestartsFromItsStartScore()
        {
            Game.Load(score: 7, configure: Game.NoEnemies);
            // Starting with 4 nitro lets the test show that restarting the level clears it.
            PlayerTraffic.NitroCurrency = 4;
            var manager = GameManager.Ins;
            // Parking the obstacle 100 units ahead lets the car score once, taking the score from
            // 7 to 8, before it crashes.
            SendCarAt(VehiclesContainer.Ins.tier1[0], 0, 100);
            Assert.True(Game.RunUntil(() => manager.Score == 8, 5));
            Assert.True(Game.RunUntil(() => GameManager.IsGameOver, 2));
            Game.Hold(false);
            var panel = (GameOverPanel)UI.Instance.gameoverPanel;
            Engine.Run(3);
            // Three seconds after game over, the continue bar is partly filled and the game is
            // still loaded.
            Assert.InRange(panel.continueFill.fillAmount, 0.1f, 0.9f);
            Assert.True(manager != null);

            // Once the bar runs out, the manager is destroyed; after one more frame a new one
            // exists.
            Assert.True(Game.RunUntil(() => manager == null, 3.5f));
            Engine.Step();
            Assert.NotNull(GameManager.Ins);
            // The new game restores score 7, the score the level was loaded with, not the 8
            // reached before the crash. It also clears nitro and counts one game toward ads.
            Assert.Equal(7, GameManager.Ins.Score);
            Assert.Equal(0, PlayerTraffic.NitroCurrency);
            Assert.Equal(1, PM.GamesAdsCounter);
        }

        [Fact]
        public void TheResetAndContinueButtonsRestartTheGame()
        {
            // Each button is tried on a fresh load, and either one must destroy the manager within
            // half a second.
            foreach (var button in new System.Action<GameOverPanel>[] { p => p.ResetButton(), p => p.Continue() })
            {
                Game.Load(score: 7);
                var manager = GameManager.Ins;
                manager.Score = 9;
                button((GameOverPanel)UI.Instance.gameoverPanel);
                Assert.True(Game.RunUntil(() => manager == null, 0.5f));
            }
            // The last button pressed in the loop was Continue, and afterwards the saved score is
            // 9, the in-memory score.
            Assert.Equal(9, PlayerPrefs.GetInt("Score"));
            Game.Load(score: 7);
            GameManager.Ins.Score = 9;
            ((GameOverPanel)UI.Instance.gameoverPanel).ResetButton();
            // ResetButton instead writes the level's starting score 7, before any frame runs.
            Assert.Equal(7, PlayerPrefs.GetInt("Score"));
        }

        [Fact]
        public void ANearMissGivesTwoNitroAfterAFifthOfASecondWithItsBannerAndFuel()
        {
            Game.Load(configure: Game.NoEnemies);
            var misses = new List<Vehicle>();
            System.Action<Vehicle> onMiss = v => misses.Add(v);
            // OnNearMiss is static, so the handler is removed in finally to keep it from reaching
            // later tests.
            PlayerTraffic.OnNearMiss += onMiss;
            try
            {
                // Parking the obstacle 5 units to the side makes the player car pass close by
                // without colliding.
                var car = SendCarAt(VehiclesContainer.Ins.tier1[0], 5);
                Assert.True(Game.RunUntil(() => car.nearMissOther != null, 2));
                Engine.Run(0.15f);
                // The reward is delayed: there is still no nitro at 0.15 seconds after the near
                // miss, and 2 nitro by 0.25 seconds.
                Assert.Equal(0, PlayerTraffic.NitroCurrency);
                Engine.Run(0.1f);

                Assert.Equal(2, PlayerTraffic.NitroCurrency);
                Assert.Equal(new[] { car }, misses);
                Assert.False(car.isDamaged);
                var progress = Object.FindObjectOfType<NitroProgress>();
                Assert.Contains(progress.nearMissesBanners, b => b.activeSelf);
                Assert.Contains(progress.nitroFuel, f => f.activeSelf);
                Engine.Run(0.5f);
                // With 2 nitro, the first two progress bars are lit and the next two are not.
                Assert.Equal(new[] { true, true, false, false }, progress.bars.Take(4).Select(b => b.activeSelf));
            }
            finally
            {
                PlayerTraffic.OnNearMiss -= onMiss;
            }
        }

        [Fact]
        public void NitroRunsForFourSecondsAndEndsWhenNoNitroCarIsLeft()
        {
            Game.Load(configure: Game.NoEnemies);
            var environment = Object.FindObjectOfType<EnviromentManager>();
            var progress = Object.FindObjectOfType<NitroProgress>();
            PlayerTraffic.NitroCurrency = 8;
            // 8 plus 5 passes 10, which starts nitro and resets the currency to 0.
            PlayerTraffic.Ins.AddNitro(5);

            Assert.Equal(0, PlayerTraffic.NitroCurrency);
            Assert.True(PlayerTraffic.NitroActivated);
            // Nitro swaps the city and water textures, turns on the nitro light and the rage
            // banner, and plays the rampage sound.
            Assert.Same(environment.cityNitroTexture, environment.cityMaterial.mainTexture);
            Assert.Same(environment.waterNitroTexture, environment.waterMaterial.mainTexture);
            Assert.True(environment.lightNitro.activeSelf);
            Assert.True(progress.rage.gameObject.activeSelf && progress.mode.gameObject.activeSelf);
            Assert.True(AudioManager.Instance.rampage.isPlaying);
            Game.Hold(true);
            Assert.True(Game.RunUntil(() => PlayerTraffic.Ins.lastSpawnedCar != null, 2));
            var car = PlayerTraffic.Ins.lastSpawnedCar;
            Assert.True(car.nitroEnabled);
            Assert.Same(car.view.nitroMaterial, car.view.MR.sharedMaterial);
            // The camera's local position is moved off zero while nitro runs.
            Assert.NotEqual(Vector3.zero, CameraFollow.Ins.camera.transform.localPosition);
            Assert.True(Game.RunUntil(() => car.nitroGatePassed, 3));
            // A car that passes the nitro gate is removed from the traffic list.
            Assert.DoesNotContain(car, PlayerTraffic.Ins.cars);

            Engine.Run(3);
            Assert.True(PlayerTraffic.NitroActivated);
            // Nitro is still on after these runs and switches off within three more seconds. After
            // that the normal textures come back, the sound stops and newly spawned cars are not
            // nitro cars.
            Assert.True(Game.RunUntil(() => !PlayerTraffic.NitroActivated, 3));
            Assert.Same(environment.cityNormalTexture, environment.cityMaterial.mainTexture);
            Assert.False(AudioManager.Instance.rampage.isPlaying);
            Assert.False(PlayerTraffic.Ins.lastSpawnedCar.nitroEnabled);
        }

        [Fact]
        public void TheNitroButtonAndAContinueRunNitroOnlyWhenTheBarIsFull()
        {
            Game.Load(configure: Game.NoEnemies);
            // Nine is one short of the full bar, so the nitro button does nothing.
            PlayerTraffic.NitroCurrency = 9;
            ((GamePanel)UI.Instance.gamePanel).ActivateNitro();
            Assert.False(PlayerTraffic.NitroActivated);

            PlayerTraffic.NitroCurrency = 10;
            GameManager.Ins.ContinueGame();
            // With exactly 10, ContinueGame starts nitro between 0.4 and 0.6 seconds later, not
            // straight away.
            Engine.Run(0.4f);
            Assert.False(PlayerTraffic.NitroActivated);
            Engine.Run(0.2f);
            Assert.True(PlayerTraffic.NitroActivated);
        }
    }
}
