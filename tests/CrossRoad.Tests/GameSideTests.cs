using System;
using System.Collections.Generic;
using System.Linq;
using Quality;
using TapjoyUnity.Internal;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace CrossRoad.Tests
{
    // The game's jobs G9-G18 of JOBS.md, through the scene that example/ builds and the frame loop.
    [Collection("Engine")]
    public class GameSideTests
    {
        /// <summary>
        /// The exact log line written when an interstitial is shown; Count matches only whole
        /// lines.
        /// </summary>
        const string Ad = "PluginManager.ShowCachedAdWithVariant(GAME)";
        /// <summary>
        /// Read by the game from the environment: whether interstitials are on, then the restart
        /// count and the death count that bring one.
        /// </summary>
        static readonly string[] AdSettings = { "ENABLE_INTERESTITIALS", "GAME_GAMES_ADS_COUNTER", "GAME_DEAD_ADS_COUNTER" };

        static int Count(string line) => Game.Log.Count(l => l == line);

        // A click where a world point shows on the screen.
        static void Click(Vector3 world)
        {
            // Finds the screen point of the world position under the main camera. It holds the
            // press for one frame and releases it on the next, so both press and release handling
            // see the click.
            Engine.SetMouse(true, Camera.main.WorldToScreenPoint(world));
            Engine.Step();
            Game.Hold(false);
            Engine.Step();
        }

        static void AdSettingsAre(params string[] values)
        {
            for (var i = 0; i < AdSettings.Length; i++)
            {
                // Values go to settings by position; any missing value is set to null, which
                // removes that variable, so AdSettingsAre() clears all three.
                Environment.SetEnvironmentVariable(AdSettings[i], i < values.Length ? values[i] : null);
            }
        }

        [Fact]
        public void G9_SoundButtonFlipsSavedSoundListenerAndIcons()
        {
            Game.Load();
            var panel = (GamePanel)UI.Instance.gamePanel;
            var audio = AudioManager.Instance;

            // Sound saves SoundsOn as 0, pauses the AudioListener and swaps the icons. A sound
            // requested while sound is off does not play.
            panel.Sound();
            Assert.Equal(0, PlayerPrefs.GetInt("SoundsOn"));
            Assert.True(AudioListener.pause);
            Assert.True(panel.soundOff.activeSelf && !panel.soundOn.activeSelf);
            audio.Sound(AudioManager.Sounds.fanfar);
            Assert.False(audio.fanfar.isPlaying);

            // The setting survives a restart: the new panel shows the off icon, and the listener
            // stays paused.
            GameManager.Ins.Restart();
            Engine.Step();
            Assert.True(((GamePanel)UI.Instance.gamePanel).soundOff.activeSelf);
            Assert.True(AudioListener.pause);

            // The panel is read again because the restart replaced it; pressing Sound a second
            // time turns everything back on.
            panel = (GamePanel)UI.Instance.gamePanel;
            panel.Sound();
            Assert.True(AudioManager.SoundsOn);
            Assert.False(AudioListener.pause);
            Assert.True(panel.soundOn.activeSelf && !panel.soundOff.activeSelf);
            audio.Sound(AudioManager.Sounds.fanfar);
            Assert.True(audio.fanfar.isPlaying);
        }

        [Fact]
        public void G10_ClickingALaneOpensItsSlidersAndMovingThemTunesTheLane()
        {
            Game.Load();
            var sliders = GameManager.Ins.sliders;
            var lane = GameManager.Ins.CurrentCity.enemyLanes[0];

            // A click 20 units to the right of enemy lane 0 opens the enemy sliders, bound to that
            // lane's laneData with its 5 to 8 interval range.
            Click(lane.transform.position + Vector3.right * 20);
            Assert.True(sliders.enemyContainer.gameObject.activeSelf);
            Assert.False(sliders.playerContainer.gameObject.activeSelf);
            Assert.Same(lane.laneData, sliders.data);
            Assert.Equal((5f, 8f), (lane.laneData.minInterval, lane.laneData.maxInterval));
            Assert.Equal(8f, sliders.max.value);

            // Slider changes write straight into the lane data and refresh the logs text, which
            // lists the city, the lane ID, the intervals and the speed.
            sliders.speed.value = 2;
            Assert.Equal(2f, lane.laneData.Speed);
            Assert.True(GameManager.Ins.logs.gameObject.activeSelf);
            Assert.StartsWith("City: 0\n\nEnemy, ID: 0 ,MinInterval: 5 ,MaxInterval: 8 ,Speed: 2\n\n", GameManager.Ins.logs.text);

            // A click on the road at (0, 0, 20) opens the player sliders instead; only one
            // container is shown at a time.
            Click(new Vector3(0, 0, 20));
            Assert.True(sliders.playerContainer.gameObject.activeSelf);
            Assert.False(sliders.enemyContainer.gameObject.activeSelf);
            Assert.Same(PlayerTraffic.Ins.laneData, sliders.playerData);
            sliders.playerIntervalSlider.value = 3;
            Assert.Equal(3f, PlayerTraffic.Ins.laneData.Interval);
            // The interval label shows one decimal, 3.0, while the logs print 3.
            Assert.Equal("Inteval: 3.0", sliders.playerIntervalText.text);
            Assert.EndsWith("Player, ID: 0 ,Interval: 3 ,Speed: 0.5\n\n", GameManager.Ins.logs.text);

            // From the 10th level on, speeds have more than two decimals: opening lanes keeps them.
            Game.Load(9);
            var city = GameManager.Ins.CurrentCity;
            city.cityData.playerLanesData[0].Interval = 0.805f;
            city.cityData.playerLanesData[0].Speed = 0.555f;
            // Opening lanes must leave the city's log parameters unchanged, so showing the sliders
            // must not round values such as 0.805 and 0.555.
            var before = city.GetLogsParameters();
            Click(city.enemyLanes[0].transform.position + Vector3.right * 20);
            Click(city.enemyLanes[2].transform.position + Vector3.right * 20);
            Click(new Vector3(0, 0, 20));
            Assert.True(GameManager.Ins.sliders.playerContainer.gameObject.activeSelf);
            Assert.Equal(before, city.GetLogsParameters());
        }

        [Fact]
        public void G10_SlidersKeepMinAtMostMax()
        {
            Game.Load();
            var sliders = GameManager.Ins.sliders;
            var data = GameManager.Ins.CurrentCity.enemyLanes[2].laneData;
            Click(GameManager.Ins.CurrentCity.enemyLanes[2].transform.position + Vector3.left * 20);
            // Lane 2 starts with a maximum interval of 12.
            Assert.Equal(12f, sliders.max.value);

            // Raising min to 9.5 leaves max alone. Setting min to 13, above max 12, pushes max up
            // to 13.
            sliders.min.value = 9.5f;
            Assert.Equal((9.5f, 12f), (data.minInterval, data.maxInterval));
            sliders.min.value = 13;
            Assert.Equal((13f, 13f), (data.minInterval, data.maxInterval));
            Assert.Equal(13f, sliders.max.value);

            // Lowering max to 2 pulls min down to 2, and the min label shows one decimal.
            sliders.max.value = 2;
            Assert.Equal((2f, 2f), (data.minInterval, data.maxInterval));
            Assert.Equal(2f, sliders.min.value);
            Assert.Equal("Min: 2.0", sliders.minText.text);
        }

        [Fact]
        public void G11_EscapeRestartsDownArrowSetsGapAndFirstTapStartsTheGame()
        {
            Game.Load();
            var panel = (GamePanel)UI.Instance.gamePanel;
            var sound = panel.soundContainer.transform;
            Engine.Run(0.5f);
            // Half a second after the load, the sound button is at full scale.
            Assert.Equal(Vector3.one, sound.localScale);
            // The third argument marks the press as over UI, so it does not start the game.
            Engine.SetMouse(true, Game.Pointer, true);
            Engine.Step();
            Assert.Equal(0, Count("PluginManager.SetGameState(GameStarted)"));
            Game.Hold(false);
            Engine.Step();

            Game.Hold(true);
            Engine.Step();
            // The first tap off UI logs GameStarted once and starts shrinking the sound button.
            // The button reaches zero scale within 0.2 s, and later clicks do not start the game
            // again.
            Assert.Equal(1, Count("PluginManager.SetGameState(GameStarted)"));
            Assert.InRange(sound.localScale.x, 0.01f, 0.99f);
            Engine.Run(0.2f);
            Assert.Equal(Vector3.zero, sound.localScale);
            Game.Hold(false);
            Engine.Step();
            Click(Vector3.zero);
            Assert.Equal(1, Count("PluginManager.SetGameState(GameStarted)"));

            var time = Time.timeSinceLevelLoad;
            Engine.PressKey(KeyCode.DownArrow);
            Engine.Step();
            // DownArrow sets the city's gap time to 6 s after the current time since level load.
            Assert.Equal(time + 6, GameManager.Ins.CurrentCity.gapTime, 3);

            var manager = GameManager.Ins;
            Engine.PressKey(KeyCode.Escape);
            Engine.Step();
            // Escape reloads the scene: a new GameManager takes over, and the level clock returns
            // to 0.
            Assert.NotSame(manager, GameManager.Ins);
            Assert.Equal(0f, Time.timeSinceLevelLoad);
            Assert.Empty(Engine.Errors);
        }

        [Fact]
        public void G12_InterstitialsFollowTheRestartAndDeathCountersAndAdsAreCached()
        {
            // Interstitials are on, with one every 3rd restart and one every 2nd death.
            AdSettingsAre("true", "3", "2");
            try
            {
                Game.Load();
                for (var i = 1; i <= 3; i++)
                {
                    GameManager.Ins.Restart();
                    Engine.Step();
                    // Integer division: i / 3 gives 0 ads after restarts 1 and 2, and 1 ad after
                    // restart 3.
                    Assert.Equal(i / 3, Count(Ad));
                }

                GameManager.Ins.GameOver();
                // The game-over panel shows within 1.2 s. The first death is below the death count
                // of 2, so the total stays at 1 ad; the second death brings it to 2.
                Engine.Run(1.2f);
                Assert.True(UI.Instance.gameoverPanel.gameObject.activeSelf);
                Assert.Equal(1, Count(Ad));
                GameManager.Ins.Restart();
                Engine.Step();
                GameManager.Ins.GameOver();
                Engine.Run(1.2f);
                Assert.Equal(2, Count(Ad));

                Game.Log.Clear();
                // The end of an ad and an ad failure each cache the next ad.
                PluginManager.RaiseEndOfAd();
                Assert.Contains("PluginManager.CacheAdWithVariant(GAME)", Game.Log);
                Game.Log.Clear();
                PluginManager.RaiseAdFail();
                Assert.Contains("PluginManager.CacheAdWithVariant(GAME)", Game.Log);

                // With no video ad to show, TryShowVideo opens a popup instead.
                PM.Instance.TryShowVideo();
                Assert.Contains("PluginManager.ShowPopup(Video, No video ads., OK)", Game.Log);
                Assert.Empty(Engine.Errors);
            }
            finally
            {
                AdSettingsAre();
            }
        }

        [Fact]
        public void G12_NoInterstitialWhenOff()
        {
            try
            {
                // With interstitials off, no ad is shown even though both counters are 1.
                AdSettingsAre("false", "1", "1");
                Game.Load();
                GameManager.Ins.Restart();
                Engine.Step();
                GameManager.Ins.GameOver();
                Engine.Run(1.2f);
                Assert.Equal(0, Count(Ad));
            }
            finally
            {
                AdSettingsAre();
            }
        }

        [Fact]
        public void G13_NotificationsClearedAtStartAndResumeAndScheduledOnPause()
        {
            Game.Load();
            Assert.Equal(1, Count("PluginManager.ClearGameNotifications()"));
            // Resuming clears notifications too, so the log is emptied after it to count only what
            // the pause itself does.
            Engine.SendPause(false);
            Game.Log.Clear();

            Engine.SendPause(true);
            // Pausing schedules two notifications, read back from the date at the end of each log
            // line: 24 and 48 hours ahead. It saves the first time as Unix seconds and clears
            // nothing.
            var times = Game.Log.Where(l => l.StartsWith("PluginManager.ScheduleGameNotification("))
                .Select(l => DateTime.Parse(l.Substring(l.LastIndexOf(", ") + 2).TrimEnd(')')) - DateTime.Now).ToList();
            Assert.Equal(2, times.Count);
            Assert.InRange(times[0].TotalHours, 23.99, 24);
            Assert.InRange(times[1].TotalHours, 47.99, 48);
            var saved = PlayerPrefs.GetInt("SheduledLocalNotificationTime") - DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            Assert.InRange(saved, 24 * 3600 - 60, 24 * 3600);
            Assert.Equal(0, Count("PluginManager.ClearGameNotifications()"));

            Engine.SendPause(false);
            // Resuming clears the notifications again, and so does a regain of focus.
            Assert.Equal(1, Count("PluginManager.ClearGameNotifications()"));
            Engine.SendFocus(false);
            Engine.SendFocus(true);
            Assert.Equal(2, Count("PluginManager.ClearGameNotifications()"));
        }

        [Fact]
        public void G13_PushIsRegisteredOnceWhenTheFirstLevelIsPassed()
        {
            // A restart first: the binding it replaces must not register a push too.
            Game.Load(score: 19);
            GameManager.Ins.Restart();
            // With no cross traffic and the pointer held down, level 1 is reached within 30 s.
            Game.NoEnemies();
            Game.Hold(true);

            Assert.True(Game.RunUntil(() => GameManager.Level == 1, 30));
            // Reaching level 1 does not register a push straight away. It follows within the next
            // 6 s, and still only once a frame later.
            Assert.Equal(0, Count("PluginManager.RegisterPush()"));
            Assert.True(Game.RunUntil(() => Count("PluginManager.RegisterPush()") > 0, 6));
            Engine.Step();
            Assert.Equal(1, Count("PluginManager.RegisterPush()"));
        }

        [Fact]
        public void G14_QualityStartsFromMemoryAndChangesWithFrameRateAndEvents()
        {
            Game.Load();
            var mem = SystemInfo.systemMemorySize;
            // The starting level follows system memory: up to 2048 MB gives 0, up to 3072 gives 1,
            // up to 4096 gives 2, and more gives 3. It is saved under the device name.
            var start = mem <= 2048 ? 0 : mem <= 3072 ? 1 : mem <= 4096 ? 2 : 3;
            Assert.Equal(start, QualitySettings.GetQualityLevel());
            Assert.Equal(start, PlayerPrefs.GetInt("QualityDataName_" + SystemInfo.deviceName, -1));

            var quality = Object.FindObjectOfType<QualitySettingsController>();
            var seen = new List<string>();
            QualitySettingsController.QualityLevelChanged level = l => seen.Add("level " + l);
            QualitySettingsController.QualityLevelTypeChanged type = t => seen.Add("type " + t);
            QualitySettingsController.OnQualityLevelChanged += level;
            QualitySettingsController.OnQualityLevelTypeChanged += type;
            try
            {
                // LOW sets the frame rate to 30, and the next level, MEDIUM, sets it to 60;
                // SwitchQualityLevel then goes back to LOW. Each change raises the level event and
                // then the type event, and saves the level.
                quality.SetQualityLevel(QualitySettingsController.QualityType.LOW);
                Assert.Equal(30, Application.targetFrameRate);
                quality.SetNextQualityLevel();
                Assert.Equal(60, Application.targetFrameRate);
                quality.SwitchQualityLevel();
                Assert.Equal(new[] { "level 0", "type LOW", "level 1", "type MEDIUM", "level 0", "type LOW" }, seen);
                Assert.Equal(0, QualitySettings.GetQualityLevel());
                Assert.Equal(0, PlayerPrefs.GetInt("QualityDataName_" + SystemInfo.deviceName));
            }
            finally
            {
                QualitySettingsController.OnQualityLevelChanged -= level;
                QualitySettingsController.OnQualityLevelTypeChanged -= type;
            }
        }

        [Fact]
        public void G14_QualityWrapsAroundIsClampedAndKeptForTheNextStart()
        {
            Game.Load();
            var quality = Object.FindObjectOfType<QualitySettingsController>();
            // From ULTRA, next wraps around to 0 and previous wraps back to 3. Asking for 9 is
            // clamped to 3.
            quality.SetQualityLevel(QualitySettingsController.QualityType.ULTRA);
            quality.SetNextQualityLevel();
            Assert.Equal(0, QualitySettings.GetQualityLevel());
            quality.SetPrevQualityLevel();
            Assert.Equal(3, QualitySettings.GetQualityLevel());
            quality.SetQualityLevel(9);
            Assert.Equal(3, QualitySettings.GetQualityLevel());

            // kept always differs from the memory-based start, so after the restart the level must
            // come from the saved value. The 1 set directly on QualitySettings does not survive
            // the restart.
            var kept = SystemInfo.systemMemorySize <= 2048 ? 2 : 0;
            quality.SetQualityLevel(kept);
            QualitySettings.SetQualityLevel(1);
            GameManager.Ins.Restart();
            Assert.Equal(kept, QualitySettings.GetQualityLevel());
        }

        [Fact]
        public void G15_CameraFollowPlacesGlidesAndShakes()
        {
            Game.Load();
            var follow = CameraFollow.Ins;
            follow.SetTarget(new Vector3(0, 0, 100));
            // SetTarget places the camera at once, offset by (0, 80, 45) from the target.
            GameCoreTests.Near(new Vector3(0, 80, 145), follow.transform.position);

            follow.MoveTo(new Vector3(20, 0, 200), 1);
            Engine.Run(0.5f);
            // MoveTo glides over 1 s. At 0.5 s the target point is halfway, (10, 0, 150), so the
            // camera is at (10, 80, 195); after 1.1 s it rests exactly at the new target plus the
            // offset.
            GameCoreTests.Near(new Vector3(10, 80, 195), follow.transform.position);
            Engine.Run(0.6f);
            Assert.Equal(new Vector3(20, 80, 245), follow.transform.position);

            var camera = follow.camera.transform;
            // While shaking, the camera child moves by less than 0.2 to a new offset each frame.
            // Turning shaking off freezes the last offset.
            follow.Shaking(true);
            Engine.Step();
            var shaken = camera.localPosition;
            Assert.InRange(shaken.magnitude, 1e-4f, 0.2f);
            Engine.Step();
            Assert.NotEqual(shaken, camera.localPosition);
            follow.Shaking(false);
            shaken = camera.localPosition;
            Engine.Run(0.2f);
            Assert.Equal(shaken, camera.localPosition);
        }

        [Fact]
        public void G15_SmoothFollowSettlesBehindTheTargetWithDamping()
        {
            Engine.Reset();
            // Built outside the scene, so SmoothFollow2 runs on its own.
            var follow = new GameObject("camera").AddComponent<SmoothFollow2>();
            follow.usedDistance = 20;
            var target = new Vector3(30, 2, 10);
            follow.SetTarget(target);
            follow.SetLookAtTarget(target);
            follow.SetMoveDirection(Vector3.right);

            Engine.Step();
            var p = follow.transform.position;
            // After one frame the camera is 7 high and 20 from the target in the ground plane,
            // somewhere between its start and its resting place.
            Assert.Equal(7, p.y, 3);
            Assert.Equal(20, Vector3.Distance(new Vector3(p.x, 0, p.z), new Vector3(30, 0, 10)), 3);
            Assert.InRange(p.x, 11f, 29f);

            Engine.Run(3);
            // After 3 s it settles 20 behind the target, against the move direction, at (10, 7,
            // 10), facing +x with a yaw of 90.
            GameCoreTests.Near(new Vector3(10, 7, 10), follow.transform.position, 0.01f);
            Assert.Equal(90, follow.transform.eulerAngles.y, 1);
        }

        [Fact]
        public void G16_ColliderButtonScalesOnPressMovesOnDragAndRestoresOnRelease()
        {
            // NoEnemies is passed as configure, so it runs before the first frame.
            Game.Load(configure: Game.NoEnemies);
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.transform.position = new Vector3(0, 70, 50);
            var button = cube.AddComponent<ColliderButton>();
            button.cam = Camera.main;
            button.pressedScale = Vector3.one * 0.8f;
            var moved = 0f;
            button.ActionMoveVerticalDelta += d => moved += d;
            var press = Camera.main.WorldToScreenPoint(cube.transform.position);
            // A second button nearby must not move with the first.
            var other = GameObject.CreatePrimitive(PrimitiveType.Cube);
            other.transform.position = new Vector3(20, 70, 50);
            other.AddComponent<ColliderButton>().cam = Camera.main;

            // A press and drag over UI leave the button where it was.
            Engine.SetMouse(true, press, true);
            Engine.Step();
            Engine.SetMouse(true, press + new Vector3(0, 100, 0), true);
            Engine.Step();
            Assert.Equal(new Vector3(0, 70, 50), cube.transform.position);
            Assert.Equal(Vector3.one, cube.transform.localScale);
            Game.Hold(false);
            Engine.Step();

            // A press off UI scales the button to pressedScale. Dragging up 100 pixels raises it
            // by the delta reported to ActionMoveVerticalDelta.
            Engine.SetMouse(true, press);
            Engine.Step();
            Assert.Equal(Vector3.one * 0.8f, cube.transform.localScale);
            Engine.SetMouse(true, press + new Vector3(0, 100, 0));
            Engine.Step();
            Assert.True(moved > 0);
            Assert.Equal(70 + moved, cube.transform.position.y, 3);

            // Releasing restores the position and the scale and clears isPressed.
            Game.Hold(false);
            Engine.Step();
            Assert.Equal(new Vector3(0, 70, 50), cube.transform.position);
            Assert.Equal(Vector3.one, cube.transform.localScale);
            Assert.False(button.isPressed);
            Assert.Equal(new Vector3(20, 70, 50), other.transform.position);

            // A release over UI ends the press too.
            Engine.SetMouse(true, press);
            Engine.Step();
            Engine.SetMouse(true, press + new Vector3(0, 100, 0));
            Engine.Step();
            // The release happens over UI; the move off UI that follows must not drag the button.
            Engine.SetMouse(false, press + new Vector3(0, 100, 0), true);
            Engine.Step();
            Engine.SetMouse(false, press + new Vector3(0, 300, 0));
            Engine.Step();
            Assert.Equal(new Vector3(0, 70, 50), cube.transform.position);
            Assert.Equal(Vector3.one, cube.transform.localScale);
        }

        [Fact]
        public void G17_TapjoyGetsTheSceneGettersAndEvents()
        {
            Game.Load();
            // The Tapjoy helpers see the single loaded scene, Game, and ToJson writes the fields
            // starting with ID.
            Assert.Equal(1, UnityDependency.sceneCount());
            Assert.Equal("Game", UnityDependency.GetActiveScene().name);
            Assert.True(UnityDependency.GetSceneAt(0).valid);
            Assert.StartsWith("{\"ID\":3,", UnityDependency.ToJson(new PlayerLaneData { ID = 3 }));
            Assert.Contains("Tapjoy: scene loaded 'Game' (index 0, path 'Assets/Scenes/Game.unity', valid), mode 0", Game.Log);

            GameManager.Ins.Restart();
            // A restart unloads the scene, and the unload is logged with the same index and path.
            Assert.Contains("Tapjoy: scene unloaded 'Game' (index 0, path 'Assets/Scenes/Game.unity', valid)", Game.Log);
        }

        [Fact]
        public void G18_GameObjectIdIsKeptAndBoundTestLogsItsBounds()
        {
            Engine.Reset();
            var go = new GameObject("a");
            // GameObjectID has an ID as soon as it is added. The ID stays after a frame and is
            // copied by Instantiate, while a new component gets a different one.
            var id = go.AddComponent<GameObjectID>().ID;
            Assert.False(string.IsNullOrEmpty(id));
            Engine.Step();
            Assert.Equal(id, go.GetComponent<GameObjectID>().ID);
            Assert.Equal(id, Object.Instantiate(go).GetComponent<GameObjectID>().ID);
            Assert.NotEqual(id, new GameObject("b").AddComponent<GameObjectID>().ID);

            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.transform.position = new Vector3(1, 2, 3);
            cube.transform.localScale = new Vector3(2, 4, 6);
            // On the next frame BoundTest logs two vectors, the cube's position and its scale; for
            // a unit cube these are its bounds' centre and size.
            cube.AddComponent<BoundTest>();
            Game.Log.Clear();
            Engine.Step();
            Assert.Equal(new[] { "(1.00, 2.00, 3.00)", "(2.00, 4.00, 6.00)" }, Game.Log);
        }
    }
}
