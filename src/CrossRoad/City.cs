/*
 * Serializable data classes describe each lane's traffic settings and a city's score target. City
 * manages one road segment: it toggles the player lane lights and hands each enemy lane its
 * LaneData by matching index. Before traffic starts, InterpolateParameters blends each enemy
 * lane's interval and speed according to the level. When score reaches ScoreToPass, GameManager
 * moves to the next city.
 */
using System.Collections.Generic;
using GameCore.Extensions;
using GameCore;
using UnityEngine;
using UnityEngine.UI;

namespace CrossRoad
{
	[System.Serializable]
	public class PlayerLaneData
	{
		public int ID;
		public float Interval = 2;
		public float Speed = 0.5f;

		public string GetLogs()
		{
			return $"Player, ID: {ID} ,Interval: {Interval} ,Speed: {Speed}\n\n";
		}
	}

	[System.Serializable]
	public class LaneData
	{
		public int ID;
		public Vector2 intervalSection1;
		public Vector2 intervalSection2;
		public Vector2 intervalSection3;
		/// <summary>
		/// After interpolation, x holds minInterval and y holds maxInterval.
		/// </summary>
		public Vector2 interval;
		[HideInInspector]
		public float minInterval;
		[HideInInspector]
		public float maxInterval;
		public float Speed = 0.5f; 
		/// <summary>
		/// x is the speed at interpolation time 0 and y is the speed at time 1.
		/// </summary>
		public Vector2 SpeedSection;
		public Vector2 randomGapSegment = new Vector2(4, 10);
		public Vector2 randomGapDuration = new Vector2(.5f, 1.5f);
		/// <summary>
		/// Lane disables itself while the current level is below this value.
		/// </summary>
		public int tillLevelDisable;

		public string GetLogs()
		{
			return $"Enemy, ID: {ID} ,MinInterval: {minInterval} ,MaxInterval: {maxInterval} ,Speed: {Speed}\n\n";
		}
	}

	[System.Serializable]
	public class CityData
	{
		public int ScoreToPass;

		public List<PlayerLaneData> playerLanesData;
		public List<LaneData> enemyLanesData;
	}

	public class City : MonoBehaviour
	{
		public int level;
		public int score;
		public CityData cityData;
		public List<LaneInfo> playerLanes;
		public List<Lane> enemyLanes;

		public Transform lights;
		public GameObject model;
		public Transform end;
		public GameObject scoreGate;

		public float gapTime;
		bool trafficStarted;
		public Vector2 randomGapSegment = new Vector2(4, 10);
		public float randomGapDuration = 2.5f;
		public List<float> gaps = new List<float>();

		public Vector3 LightPos
		{
			get { return lights.transform.position; }
		}

		public Vector3 Center
		{
			// Midpoint between the city origin and its end marker. Win confetti spawns here.
			get { return (end.position + transform.position) / 2f; }
		}


		/// <summary>
		/// The index is ignored, so every lane gets the same gapTime.
		/// </summary>
		public float GetGap(int index)
		{
			return gapTime;
		}

		public void PlayerLights(bool green = false)
		{
			for (var i = 0; i < playerLanes.Count; i++)
			{
				playerLanes[i].Lights(green);
			}
		}


		public void AddScore()
		{
			score++;
			if (score >= cityData.ScoreToPass)
			{
				GameManager.Ins.MoveToNextCity();
			}
		}


		/// <summary>
		/// The argument is ignored. PlayerLights defaults to false, so this always sets the player
		/// lights to red.
		/// </summary>
		public void BlockOnRedLight(bool block)
		{
			PlayerLights();
		}


		public void StartEnemyTraffic()
		{
			// Level 8 gives t = 0 and level 178 gives t = 1, for example level 93 gives 0.5.
			// Mathf.Lerp clamps t, so levels below 8 use the section1 values.
			InterpolateParameters((GameManager.Level - 8)/170f);
			for (var i = 0; i < cityData.enemyLanesData.Count; i++)
			{
				// enemyLanes is indexed by the count of enemyLanesData, so it needs at least that
				// many entries.
				enemyLanes[i].StartTraffic(cityData.enemyLanesData[i], this);
			}
		}
		
		/// <summary>
		/// Does the same as StartEnemyTraffic and also enables the score gate.
		/// </summary>
		public void StartTraffic()
		{
			InterpolateParameters((GameManager.Level - 8)/170f);
			for (var i = 0; i < cityData.enemyLanesData.Count; i++)
			{
				enemyLanes[i].StartTraffic(cityData.enemyLanesData[i], this);
			}
			scoreGate.SetActive(true);
		}


		public void StopTraffic()
		{
			for (var i = 0; i < cityData.enemyLanesData.Count; i++)
			{
				enemyLanes[i].StopTraffic();
			}

			scoreGate.SetActive(false);
		}

		public void ShowWinConfetti()
		{
			GameObjectUtility.Clone(GameManager.Particles.winParticle, Center);
			AudioManager.Instance.Sound(AudioManager.Sounds.fanfar);
		}


		public string GetLogsParameters()
		{
			var s = "City: " + level + "\n\n";
			for (var i = 0; i < enemyLanes.Count; i++)
			{
				s += enemyLanes[i].laneData.GetLogs();
			}
			for (var i = 0; i < cityData.playerLanesData.Count; i++)
			{
				s += cityData.playerLanesData[i].GetLogs();
			}

			return s;
		}

		public void InterpolateParameters(float time)
		{
			foreach (var ld in cityData.enemyLanesData)
			{
				// Only sections 1 and 2 are used. For example, section1.x = 2, section2.x = 1 and
				// t = 0.5 give a minInterval of 1.5.
				ld.interval.x = ld.minInterval = Mathf.Lerp(ld.intervalSection1.x, ld.intervalSection2.x, time);
				ld.interval.y = ld.maxInterval = Mathf.Lerp(ld.intervalSection1.y, ld.intervalSection2.y, time);

				ld.Speed = Mathf.Lerp(ld.SpeedSection.x, ld.SpeedSection.y, time);
			}
		}

		void Update()
		{
			if (Input.GetKeyDown(KeyCode.DownArrow))
			{
				// The down arrow stores a time six seconds ahead, which GetGap then returns.
				gapTime = Time.timeSinceLevelLoad + 6;
			}
		}
	}
}
