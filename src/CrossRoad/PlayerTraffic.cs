/*
 * Drives the player's lane of traffic. It spawns player cars at the lane start and splits cars
 * into those past the lane's light point and those before it. On red it queues the cars before the
 * light in a line. Update spawns a car once the start is clear and the interval has passed. Nitro
 * currency is saved and capped at 10. Reaching 10 spends it on a timed coroutine that gives queued
 * and new cars nitro, shakes the camera, and waits until no car still has nitro.
 */
using System.Linq;
using System.Collections;
using UnityEngine;
using System;
using System.Collections.Generic;
using GameCore;

namespace CrossRoad
{
	public class PlayerTraffic : MonoBehaviour, ICarController
	{
        public static PlayerTraffic Ins;

		public static event Action<int, bool> OnNitroAdded;
		public static event Action<int> OnNitroTaken;
		public static event Action<bool> OnNitroStateChanged;

		public static event Action<Vehicle> OnNearMiss;

        #region Props

		public List<Vehicle> cars;

        public PlayerLaneData laneData;

        public LaneInfo lane;
        public Vehicle lastSpawnedCar;
        public Vehicle carToSpawn;        

        public bool trafficStarted;
        public float interval;
        public float minDistance;
        public float nextSpawnTime;

        public bool BlockOnRed;

        public Vector3 direction;

        // -----

        private List<Vehicle> carsAfter = new List<Vehicle>();
        private List<Vehicle> carsBefore = new List<Vehicle>();

		public bool SpawningEnabled = false;

		public float minCarDistance = 8f;

		public static bool NitroActivated;
		public static bool SpawnNitroCars;

        /// <summary>
        /// The getter reads PlayerPrefs; the setter clamps to 0..10 and mirrors the result in
        /// nitroCurrencyLocal, e.g. setting 13 stores 10.
        /// </summary>
        public static int NitroCurrency
        {
            get
            {
				return PlayerPrefs.GetInt("NitroCurrency", 0);
            }
            set
            {
				nitroCurrencyLocal = Mathf.Clamp(value, 0, 10);
				PlayerPrefs.SetInt("NitroCurrency", nitroCurrencyLocal);
            }
        }
		public static int nitroCurrencyLocal;

		/// <summary>
		/// Judged from the cached copy, so it is only true at exactly 10.
		/// </summary>
		public static bool NitroAvailable { get { return nitroCurrencyLocal == 10; } }

		#endregion // Props

		private int counter;

		private void OnDestroy()
		{
			GameManager.OnNextLevel -= GameManager_OnNextLevel;
		}

		private void Awake()
		{
			NitroActivated = false;
			SpawnNitroCars = false;
			cars = new List<Vehicle>();
			carsBefore = new List<Vehicle>();
			Ins = this;
			// Self-assignment runs the setter so nitroCurrencyLocal matches the saved value from
			// the start.
			NitroCurrency = NitroCurrency;
			GameManager.OnNextLevel += GameManager_OnNextLevel;
        }

		//Проезжаем ворота с нитро, выключаем у всех машин
		private void GameManager_OnNextLevel(int level)
		{
			// Only cars already past the light are touched.
			for (int i = 0; i < carsAfter.Count; i++)
			{
				if (carsAfter[i].nitroEnabled)
					carsAfter[i].PassedNitroGate();
			}
		}

		private void Start()
		{
			if (OnNitroStateChanged != null)
				OnNitroStateChanged(false);
		}

		public void NewTraffic(List<LaneInfo> playerLanes, List<PlayerLaneData> data)
		{
			// Cars still queued before the old light are discarded, then the rest are re-split
			// against index 0 of the new lane and data lists.
			DestroyCarsBeforeLight();

			lane = playerLanes[0];
			laneData = data[0];

			DivisionCars();

			carToSpawn = VehiclesContainer.Ins.GetPlayerCar().GetComponent<Vehicle>();

			trafficStarted = true;

			CalculateMinDistance();

			cars.ForEach(x => x.controller = this);

			foreach (var car in cars)
			{
				car.transform.parent = this.transform;
				car.startPosition = lane.start.transform.position;
			}
		}

		public void NearMiss(Vehicle vehicle)
		{
            if (OnNearMiss != null)
                OnNearMiss(vehicle);
		}

		public void AddNitro(int amount)
		{
			NitroCurrency += amount;
            if (OnNitroAdded != null) {
                OnNitroAdded(amount, NitroCurrency >= 10);
            }
			
			// Activation spends all 10, so the currency returns to 0.
			if (NitroCurrency >= 10 && !GameManager.IsGameOver)
			{
				ActivateNitro();
			}
		}

		public bool TryGetNitro(int amount)
		{
			// Leaves the currency unchanged when short, e.g. 7 with amount 10 returns false.
			if (NitroCurrency >= amount)
			{
				NitroCurrency -= amount;
				if (OnNitroTaken != null)
					OnNitroTaken(amount);
				return true;
			}
			return false;
		}

		public void RemoveCar(Vehicle car)
		{
			// A car is dropped from every list, since it may sit in either split list.
			carsBefore.Remove(car);
			cars.Remove(car);
			carsAfter.Remove(car);

            if (car == lastSpawnedCar) lastSpawnedCar = null;
        }

		public void AddCar(Vehicle car)
		{
			cars.Add(car);

			// Needs a light point on the lane; cars ahead of it in z count as after the light.
			if (lane.lightPoint.transform.position.z < car.transform.position.z)
			{
				carsAfter.Add(car);
			}
			else
			{
				carsBefore.Add(car);
			}
		}

		public void StopTraffic()
		{
			trafficStarted = false;
		}

		public void Spawn()
		{
			CalculateMinDistance();

			var vGO = VehiclesContainer.Ins.GetPlayerCar();

			var v = GameObjectUtility.Clone(vGO).GetComponent<Vehicle>();
			v.transform.parent = transform;

			direction = (lane.end.transform.position - lane.start.transform.position).normalized;

			v.Spawn(this, lane.start.transform.position, direction, laneData.Speed, "Vehicle", isPlayer: true);
			v.DestroyAfterDistance(300f);
			lastSpawnedCar = v;
			carToSpawn = VehiclesContainer.Ins.GetPlayerCar().GetComponent<Vehicle>();

			// The next spawn waits at least interval seconds, on top of Update's clear-start
			// check.
			nextSpawnTime = Time.timeSinceLevelLoad + interval;

			// Names cars with a running number, e.g. 0, 1, 2.
			v.name = string.Empty + counter++;
			v.SetNitro(SpawnNitroCars);
		}

		private void CalculateMinDistance()
		{
			interval = laneData.Interval;
			// e.g. interval 0.5 and speed 0.2 give 6, while anything below 3 is raised to 3.
			minDistance = interval * laneData.Speed * 60f;
			minDistance = Mathf.Max(3.0f, minDistance);
		}

		public void Stop()
		{
			Host.Stop(gameObject);
			trafficStarted = false;
		}

		public void GreenLights()
		{
			if (BlockOnRed) return;

			cars.ForEach(x => x.RedLight = false);
			cars.ForEach(x => x.MoveToward(lane.end.transform.position));

			// Re-splitting after release updates carsAfter, which the nitro loop below depends on.
			DivisionCars();

			if (NitroActivated)
			{
				for (int i = 0; i < carsAfter.Count; i++)
				{
					if (carsAfter[i].nitroEnabled)
						carsAfter[i].PassedNitroGate();
				}
			}
			// The start sound plays at most once per 0.2 seconds, and only when cars were waiting.
			if (carsBefore.Count > 0 && releaseCarSoundDelay < Time.timeSinceLevelLoad)
            {
				AudioManager.Instance.Sound(AudioManager.Sounds.carsStart);
				releaseCarSoundDelay = Time.timeSinceLevelLoad + .2f;
            }
		}

		float releaseCarSoundDelay = 0;

		public void RedLights()
		{
			turnedGreen = false;
			foreach (var car in carsBefore)
			{
				car.RedLight = true;
			}
			// Sorts by z, largest first, so index 0 is the car nearest the light.
			this.carsBefore = carsBefore.OrderBy(x => x.transform.position.z).Reverse().ToList();
			var lastPos = Vector3.zero;

			if (carsBefore.Count > 0)
			{
				carsBefore[0].RedLight = false;

				// The front car stops half its length short of the light, on the lane start's x.
				lastPos = new Vector3(lane.start.transform.position.x, 0,
				lane.lightPoint.transform.position.z - carsBefore[0].bounds.size.z / 2);

				carsBefore[0].MoveToward(lastPos, true);
				// Only the front car gets ForceFieldState(true); the others get false.
				carsBefore[0].view.ForceFieldState(true);

                for (int i = 1; i < carsBefore.Count; i++)
                {
                    carsBefore[i].view.ForceFieldState(false);

					// Each car targets the previous target minus both half-lengths and the gap,
					// e.g. two 4-unit cars behind a target at 10 give 10 - 2 - 2 - 8 = -2.
					lastPos = new Vector3(lane.start.transform.position.x, 0,
					carsBefore[i - 1].target.z - carsBefore[i - 1].bounds.size.z / 2 -
					carsBefore[i].bounds.size.z / 2 - minCarDistance);

					carsBefore[i].MoveToward(lastPos, true);
					carsBefore[i].RedLight = false;
				}
			}
		}

		private void DivisionCars()
		{
			carsAfter.Clear();

			foreach (var car in cars)
			{
				// A car counts as after the light when its up.z exceeds the light's z; all others
				// are before it.
				if (car.up.z > lane.LightPos.z)
					carsAfter.Add(car);
			}
			carsBefore.Clear();

			foreach (var car in cars)
			{
				if (!carsAfter.Contains(car))
				{
					carsBefore.Add(car);
				}
			}
		}

		public void DestroyCarsBeforeLight()
		{
			// Queued cars leave the lists at once but stay on red until destroyed three seconds
			// later.
			foreach (var c in carsBefore)
			{
				cars.Remove(c);
				c.RedLight = true;
                c.DestroyAfterTime(3.0f);
			}
			carsBefore.Clear();
		}

		public void ActivateNitro(float time = 4f)
		{
			if (Ins.TryGetNitro(10))
			{
				// A running nitro coroutine is stopped, so a new activation restarts the timer.
				if (nitroCoro != null)
				{
					StopCoroutine(nitroCoro);
					nitroCoro = null;
				}
				nitroCoro = StartCoroutine(EnableNitroCoro(time));
			}
		}

		private Coroutine nitroCoro;

		private IEnumerator EnableNitroCoro(float time)
		{
			if (OnNitroStateChanged != null)
				OnNitroStateChanged(true);

			AudioManager.Instance.Sound(AudioManager.Sounds.rampage);

			NitroActivated = true;
			for (int i = 0; i < carsBefore.Count; i++)
			{
				// Only the front queued car gets the second argument set.
				carsBefore[i].SetNitro(true, i == 0);
			}
			CameraFollow.Ins.Shaking(true);
            SpawnNitroCars = true;
			// New spawns get nitro only during this window.
			yield return new WaitForSeconds(time);
			SpawnNitroCars = false;
			bool end = true;
			// Polls every half second until no car still has nitro, then resets shake, flag, event
			// and sound.
			do
			{
				end = true;
				foreach (var car in cars)
				{
					if (car.nitroEnabled)
					{
						end = false;
						break;
					}
				}
				yield return new WaitForSeconds(0.5f);
			} while (!end);
			CameraFollow.Ins.Shaking(false);
			NitroActivated = false;
			if (OnNitroStateChanged != null)
				OnNitroStateChanged(false);

			AudioManager.Instance.StopSound(AudioManager.Sounds.rampage);
        }

		bool allowSpawn = false;
		bool turnedGreen = false;

		private void Update()
		{
			// Red is reapplied every frame while blocked or game over, and nothing spawns.
			if (BlockOnRed || GameManager.IsGameOver)
			{
				RedLights();
				return;
			}

			if (trafficStarted)
            {
				allowSpawn = true;

				foreach (var c in cars)
				{
					// Spawning waits while any car overlaps the spawn car's bounds at the lane
					// start, or any car is still behind the start.
					if (Vehicle.AreOverlapping(c.bounds, carToSpawn.bounds, lane.StartPos, 4f) || c.Position.z < lane.StartPos.z)
					{
						allowSpawn = false;
						break;
					}
				}

				if (allowSpawn && nextSpawnTime < Time.timeSinceLevelLoad && SpawningEnabled)
				{
					Spawn();
				}
			}
		}
	}
}
