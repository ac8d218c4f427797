/*
 * Provides a tuning panel for lane traffic: clicking a lane or the player lane selects its data
 * and shows the matching group of sliders. Slider changes write straight into the selected
 * LaneData or PlayerLaneData. UpdateEnemySliderValues or UpdatePlayerSliderValues then round the
 * sliders, refresh the labels and call GameManager.PrintLogs.
 */
using UnityEngine;
using UnityEngine.UI;
using GameCore;
using System;
using DG.Tweening;

namespace CrossRoad
{
    public class Sliders : MonoBehaviour
    {
        public Text minText;
        public Slider min;
        public Text maxText;
        public Slider max;
        public Text speedText;
        public Slider speed;
        public Camera camera;
        public Transform enemyContainer;

        /// <summary>
        /// Data of the selected enemy lane, replaced on each click on a Lane; the enemy slider
        /// handlers write into this field.
        /// </summary>
        public LaneData data;

        public Transform playerContainer;
        public PlayerLaneData playerData;
        public Text playerSpeedText;
        public Slider playerSpeed;
        public Text playerIntervalText;
        public Slider playerIntervalSlider;

        void Awake()
        {
            // The handlers ignore the value passed in and read the slider directly.
            min.onValueChanged.AddListener((float a) => MinValueChanged());
            max.onValueChanged.AddListener((float a) => MaxValueChanged());
            speed.onValueChanged.AddListener((float a) => SpeedValueChanged());
            playerSpeed.onValueChanged.AddListener((float a) => PlayerSpeedValueChanged());
            playerIntervalSlider.onValueChanged.AddListener((float a) => PlayerIntervalValueChanged());
        }

        public void MinValueChanged()
        {
            // Raising min above max drags max up with it: min 3 with max 2 stores 3 for both, and
            // the next refresh moves the max slider to match.
            data.minInterval = min.value;
            data.maxInterval = Mathf.Max(min.value, max.value);

            UpdateEnemySliderValues(data);
        }

        public void MaxValueChanged()
        {
            data.maxInterval = max.value;
            // Mirror of MinValueChanged: lowering max below min pulls min down, so minInterval
            // never exceeds maxInterval.
            data.minInterval = Mathf.Min(min.value, max.value);

            UpdateEnemySliderValues(data);
        }

        public void SpeedValueChanged()
        {
            data.Speed = speed.value;

            UpdateEnemySliderValues(data);
        }

        public void PlayerSpeedValueChanged()
        {
            playerData.Speed = playerSpeed.value;
            UpdatePlayerSliderValues(playerData);
        }

        public void PlayerIntervalValueChanged()
        {
            playerData.Interval = playerIntervalSlider.value;
            UpdatePlayerSliderValues(playerData);
        }

        void UpdateEnemySliderValues(LaneData data)
        {
            // SetValueWithoutNotify keeps the refresh from firing onValueChanged and looping back
            // into the handlers. Values are rounded to two decimals, and the format 0.0# prints
            // 1.5 as 1.5 and 1.257 as 1.26.
            min.SetValueWithoutNotify((float)Math.Round(data.minInterval, 2));
            minText.text = "Min: " + string.Format("{0:0.0#}", data.minInterval);
            max.SetValueWithoutNotify((float)Math.Round(data.maxInterval, 2));
            maxText.text = "Max: " + string.Format("{0:0.0#}", data.maxInterval);

            speed.SetValueWithoutNotify((float)Math.Round(data.Speed, 2));
            speedText.text = "Speed: " + string.Format("{0:0.0#}", data.Speed);

            GameManager.Ins.PrintLogs();
        }

        void UpdatePlayerSliderValues(PlayerLaneData data)
        {
            playerIntervalSlider.SetValueWithoutNotify((float)Math.Round(data.Interval, 2));
            playerIntervalText.text = "Inteval: " + string.Format("{0:0.0#}", data.Interval);

            playerSpeed.SetValueWithoutNotify((float)Math.Round(data.Speed, 2));
            // Reads the slider after it was set, so the label shows the rounded value.
            playerSpeedText.text = "Speed: " + string.Format("{0:0.0#}", playerSpeed.value);

            GameManager.Ins.PrintLogs();
        }

        public void Hide()
        {
            enemyContainer.gameObject.SetActive(false);
            playerContainer.gameObject.SetActive(false);
        }

        void Update()
        {
            if (Input.GetMouseButtonDown(0))
            {
                // Only colliders on the Lane layer within 1000 units can be hit.
                RaycastHit hit = RaycastHelper.RayCast(camera,
                                                       LayerMask.GetMask("Lane"),
                                                       1000);

                Transform obj = hit.transform;

                if (obj != null)
                {
                    Lane lane = obj.gameObject.GetComponent<Lane>();

                    if (lane != null)
                    {
                        enemyContainer.gameObject.SetActive(true);
                        playerContainer.gameObject.SetActive(false);

                        data = lane.laneData;
                        UpdateEnemySliderValues(data);
                    }

                    // Checked separately from Lane, so if an object had both components the player
                    // group would end up shown, since it is handled last.
                    PlayerTraffic playerLane = obj.gameObject.GetComponent<PlayerTraffic>();

                    if (playerLane != null)
                    {
                        enemyContainer.gameObject.SetActive(false);
                        playerContainer.gameObject.SetActive(true);

                        playerData = playerLane.laneData;
                        UpdatePlayerSliderValues(playerData);
                    }
                }
            }
        }
    }
}
