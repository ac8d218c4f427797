/*
 * Drives the run of cities. It spawns the current city and the next one ahead, moves to the next
 * city with a timed coroutine, and handles game over, restart and continue. Score, best score and
 * level are kept in PlayerPrefs, and setting Level raises LevelChanged. Each new city is placed at
 * the previous city's end marker, so the cities form a chain. The transition stops the old
 * traffic, raises the level, pans the camera, spawns the following city, restarts traffic in
 * stages and finally destroys the old city.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GameCore;
using GameCore.Extensions;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CrossRoad
{
	public class GameManager : MonoBehaviour
	{
		public static GameManager Ins;
		public GameObject testCity;
		public List<GameObject> citiesPrefabs;
		public City CurrentCity;
		public City LastSpawnedCity;
		public City PrevCity;
		public List<City> cities;

		public static event System.Action<int> LevelChanged;

		public static event System.Action<int> OnLevelPassed;

		public static ParticleContainer Particles
		{
			get { return Ins.particles; }
		}

		public ParticleContainer particles;

		public int Score
		{
			get { return PlayerPrefs.GetInt("Score", 0); }
			set
			{
				PlayerPrefs.SetInt("Score", value);
				scoreText.text = "" + value;

				// Every assignment raises LevelScore, including Start's self-assignment, which is
				// why Start resets LevelScore to 0 afterwards.
				LevelScore++;
			}
		}

		public int LevelScore;
		public int StartLevelScore;

		public int BestScore
		{
			get { return PlayerPrefs.GetInt("BestScore", 0); }
			set { PlayerPrefs.SetInt("BestScore", value); }
		}

		static public int LevelLocal;

		public static int Level
		{
			get { return PlayerPrefs.GetInt("Level", 0); }
			set
			{
				PlayerPrefs.SetInt("Level", value);

				// Static copy of the stored level, kept for reading without PlayerPrefs.
				LevelLocal = Level;

				if (LevelChanged != null)
				{
					LevelChanged(value);
				}
			}
		}

		public int SpawnedCitiesAmount;
		public LaneInfo lane;
		public PlayerTraffic playerTraffic;
		public Text scoreText;

		public static event System.Action OnContinue;
		public static event System.Action<int> OnNextLevel;
		public static event System.Action<int> OnNextLevelTransition;
		public static event System.Action<City> OnCityChanged;
		public int startingLevel = -1;

		public int cityID;
		public Sliders sliders;

		public void CheckNextLevel()
		{
			// For example, a score of 40 triggers a move and a score of 0 does not.
			if (Score % 20 == 0 && Score > 0)
			{
				MoveToNextCity();
			}
		}

		void Awake()
		{
			Ins = this;
			IsGameOver = false;
			cities = new List<City>();
			// Self-assignment raises LevelChanged with the stored level at scene start.
			Level = Level;
			LevelLocal = Level;
			Input.multiTouchEnabled = false;
		}

		void Start()
		{
			ShowLevel(Level);
			sliders.Hide();
			Score = Score;
			LevelScore = 0;
			HideSlider();
		}

		public void GreenLight()
		{
			// During a city change, a green request is turned red instead, so player traffic stays
			// stopped.
			if (changeCityAnimation)
			{
				RedLight();
			}
			else
			{
				Ins.CurrentCity.PlayerLights(true);
				playerTraffic.GreenLights();
			}
		}

		public void RedLight()
		{
			Ins.CurrentCity.PlayerLights(false);
			playerTraffic.RedLights();
		}

		void ShowLevel(int lvl)
		{
			// LastSpawnedCity is still null here, so the current city spawns at the origin. The
			// city for the next level then spawns at its end with traffic off.
			LastSpawnedCity = CurrentCity = SpawnCity(Level);
			CurrentCity.StartTraffic();

			playerTraffic.NewTraffic(CurrentCity.playerLanes, CurrentCity.cityData.playerLanesData);
			playerTraffic.SpawningEnabled = true;

			LastSpawnedCity = SpawnCity(Level + 1);
			LastSpawnedCity.StopTraffic();

			StartLevelScore = Score;

			if (OnCityChanged != null)
			{
				OnCityChanged(CurrentCity);
			}

			if (OnNextLevel != null)
			{
				OnNextLevel(Level);
			}

			if (OnNextLevelTransition != null)
			{
				OnNextLevelTransition(Level);
			}

			CameraFollow.Ins.SetTarget(CurrentCity.transform.position);
		}

		public void MoveToNextCity()
		{
			if (movingToNextCity)
				return;

			HideSlider();
			StopCoroutine(MoveToNextCityCoro());
			StartCoroutine(MoveToNextCityCoro());
		}

		bool movingToNextCity;
		bool changeCityAnimation;

		IEnumerator MoveToNextCityCoro()
		{
			var animTime = 5f;
			
			changeCityAnimation = true;
			movingToNextCity = true;
			CurrentCity.ShowWinConfetti();
			CurrentCity.BlockOnRedLight(true);

			PrevCity = CurrentCity;
			CurrentCity.StopTraffic();
			CurrentCity = LastSpawnedCity;
			var newCity = LastSpawnedCity;

			// The increment is saved to PlayerPrefs and raises LevelChanged.
			Level++;
			if (OnNextLevel != null)
			{
				OnNextLevel(Level);
			}

			CameraFollow.Ins.MoveTo(newCity.transform.position, animTime);

			// Spawns the city after the new current one. For example, moving from level 3 to level
			// 4 spawns level 5.
			LastSpawnedCity = SpawnCity(Level <= 0 ? 0 : Level + 1);

			LastSpawnedCity.StopTraffic();
			playerTraffic.NewTraffic(CurrentCity.playerLanes, CurrentCity.cityData.playerLanesData);
			playerTraffic.SpawningEnabled = false;
			// With animTime 5, enemy traffic starts at 1 s, the transition event fires at 2.5 s,
			// player spawning resumes at 3.75 s and the old city is destroyed at 5 s, when the
			// camera tween ends.
			yield return new WaitForSeconds(1);
			newCity.StartEnemyTraffic();

			yield return new WaitForSeconds(animTime * 0.5f-1);
			if (OnNextLevelTransition != null)
			{
				OnNextLevelTransition(Level);
			}

			LevelScore = 0;
			StartLevelScore = Score;
			
			changeCityAnimation = false;
			newCity.scoreGate.SetActive(true);
			yield return new WaitForSeconds(animTime * 0.25f);
			playerTraffic.SpawningEnabled = true;
			newCity.StartTraffic();
			PrevCity.StopTraffic();
			yield return new WaitForSeconds(animTime * 0.25f);
			Destroy(PrevCity.gameObject);

			if (OnCityChanged != null)
			{
				OnCityChanged(CurrentCity);
			}

			if (OnLevelPassed != null)
			{
				OnLevelPassed(Level - 1);
			}

			movingToNextCity = false;
			changeCityAnimation = false;
		}

		public GameObject GetCity(int lvl)
		{
			if (testCity != null)
			{
				return testCity;
			}

			// Wraps around the prefab list. With 4 prefabs, level 6 uses index 2. A set testCity
			// overrides this choice.
			return citiesPrefabs[lvl % citiesPrefabs.Count];
		}

		private City SpawnCity(int level = 0)
		{
			var pos = Vector3.zero;
			if (LastSpawnedCity != null)
			{
				// Each new city starts at the previous city's end marker.
				pos = LastSpawnedCity.end.position;
			}

			GameObject cityPrefab = GetCity(level);
			var city = GameObjectUtility.Clone(cityPrefab, null, pos).GetComponent<City>();
			city.name = "city " + level;
			city.level = level;
			cities.Add(city);
			SpawnedCitiesAmount++;
			return city;
		}

		public void Restart()
		{
			PM.GamesAdsCounter++;
			PM.Instance.TryShowGameAds();
			IsGameOver = false;
			PlayerTraffic.NitroCurrency = 0;
			// Reloads the current scene. Static fields survive the reload, so IsGameOver and the
			// nitro currency are reset explicitly.
			Application.LoadLevel(Application.loadedLevelName);
		}

		public static bool IsGameOver;

		public void GameOver()
		{
			// The guard makes repeated calls count once and start only one coroutine.
			if (!IsGameOver)
			{
				IsGameOver = true;
				PM.DeadsAdsCounter++;
				StartCoroutine(GameOverCoro());
			}
		}

		IEnumerator GameOverCoro()
		{
			yield return new WaitForSeconds(1);
			UI.Instance.SetState(UI.States.GameOver);
		}

		public void ContinueGame()
		{
			IsGameOver = false;

			// Half a second after continuing, nitro is activated with an argument of 4.
			Host.Execute(gameObject, .5f, () => { playerTraffic.ActivateNitro(4); });
		}

		public void NextCity()
		{
			if (movingToNextCity)
				return;

			MoveToNextCity();
		}

		public void HideSlider()
		{
			sliders.Hide();
			logs.gameObject.SetActive(false);
		}

		public Text logs;

		public void PrintLogs()
		{
			logs.gameObject.SetActive(true);
			logs.text = CurrentCity.GetLogsParameters();
		}
	}
}
