/*
 * Runs one enemy traffic lane. StartTraffic takes LaneData from City, computes the lane's
 * direction and length, and fills the lane with up to eleven non-overlapping vehicles at random
 * points. Update then spawns a car at the start once the last car has cleared the spacing, and
 * moves every car in the list along the direction. The list is filled through AddCar and emptied
 * through RemoveCar.
 */
using System.Collections.Generic;
using GameCore;
using UnityEngine;
using System.Linq;

namespace CrossRoad
{
	public class Lane : MonoBehaviour, ICarController
	{
		public Transform start;
		public Transform end;
		public LaneData laneData;
		public List<Vehicle> cars = new List<Vehicle>();
		public bool trafficStarted;
		public Vehicle lastCar;
		public float interval;
		bool canSpawn;
		public float minDistance;
		public Vector3 direction;
		public float distance;
		Vehicle carPref;
		public bool tram;
		public bool disable;
		public float timeToCenter;
		public City city;
		float randomGapDelay;
		float nextDelay;
		int gapIndex = 0;
		float gapTime;

		public bool debug;

		public void RemoveCar(Vehicle car)
		{
			// Clearing lastCar keeps a removed car from blocking the next spawn check in Update.
			direction = (end.position - start.position).normalized;
			if (lastCar == car)
			{
				lastCar = null;
			}

			cars.Remove(car);
		}

		public void AddCar(Vehicle car)
		{
			cars.Add(car);
		}

		public void StartTraffic(LaneData laneData, City city)
		{
			// Calls made while traffic runs are ignored. StopTraffic clears the flag so the city
			// can start it again.
			if (trafficStarted)
				return;

			// Nothing in this class clears disable once it is set.
			if (GameManager.Level < laneData.tillLevelDisable || laneData.Speed < 0)
			{
				disable = true;
			}

			this.city = city;
			nextDelay = Time.timeSinceLevelLoad + UnityEngine.Random.Range(laneData.randomGapSegment.x, laneData.randomGapSegment.y);

			this.laneData = laneData;

			trafficStarted = true;
			direction = (end.position - start.position).normalized;
			distance = Vector3.Distance(end.position, start.position);
			CalculateMinDistance();
			InitSpawns();
		}

		void InitSpawns()
		{
			carPref = VehiclesContainer.Ins.GetRndCar(tram).GetComponent<Vehicle>();

			if (disable)
				return;

			// iterations++ < 10 allows 11 attempts. Each attempt picks a random point and is
			// skipped if it overlaps any car already in the list.
			int iterations = 0;
			bool canSpawn = false;
			do
			{
				canSpawn = true;
				carPref = VehiclesContainer.Ins.GetRndCar(tram).GetComponent<Vehicle>();
				Vector3 random = Vector3.Lerp(start.position, end.position, UnityEngine.Random.value);

				foreach (var c in cars)
				{
					if (Vehicle.AreOverlapping(c.bounds90, carPref.bounds90, random, minDistance))
					{
						canSpawn = false;
						break;
					}
				}

				if (canSpawn)
					Spawn(random, carPref);
			}
			while (iterations++ < 10);

			// Sorting by x along the travel direction puts the car nearest the start first. That
			// car becomes lastCar, the one that spacing is checked against.
			if (direction.x > 0)
			{
				cars = cars.OrderBy((x) => x.transform.position.x).ToList();
			}
			else
			{
				cars = cars.OrderBy((x) => x.transform.position.x).Reverse().ToList();	
			}

			int i = 0;
			foreach (var c in cars)
			{
				c.gameObject.name = "" + i++;
			}
			
			carPref = VehiclesContainer.Ins.GetRndCar(tram).GetComponent<Vehicle>();

			lastCar = cars.First();
		}

		public void StopTraffic()
		{
			trafficStarted = false;
		}

		public void Stop()
		{
			Host.Stop(gameObject);
			trafficStarted = false;
		}

		void CalculateMinDistance()
		{
			interval = Random.Range(laneData.minInterval, laneData.maxInterval);
			// For example, an interval of 2 and a speed of 0.5 give 60, and the result is never
			// below 3.
			minDistance = interval * laneData.Speed * 60f;
			minDistance = Mathf.Max(3, minDistance);
			timeToCenter = Mathf.Abs(start.position.x - 2.7f) / (laneData.Speed * 1.5f * 60);
		}

		public float gapDelay;
		public float gapDuration;

		public float car1BoundsDelay;
		public float car2BoundsDelay;

		private void Spawn(Vector3 start, Vehicle carPref)
		{
			// A new interval is drawn for every spawn, so the spacing between cars varies.
			CalculateMinDistance();
			Vehicle car = GameObjectUtility.Clone(carPref.gameObject, null, Vector3.zero, default(Quaternion)).GetComponent<Vehicle>();
			car.transform.parent = transform;
			car.Spawn(this, start, direction, laneData.Speed / 2, "VehicleEnemy", false);
			car.DestroyAfterDistance(300);
			car.MoveToward(start + direction.normalized * distance, false);
			lastCar = car;
		}

		public float timeGap;

		bool isGap;

		float GapTime()
		{
			gapTime = city.GetGap(gapIndex);
			return gapTime;
		}

		void Update()
		{
			if (trafficStarted)
			{
				// Spawning waits until timeSinceLevelLoad has passed both gapDelay and
				// randomGapDelay.
				if (!disable && gapDelay < Time.timeSinceLevelLoad && randomGapDelay < Time.timeSinceLevelLoad)
				{
					isGap = false;
					// A car spawns when there is no lastCar, or when the next car's bounds90 at
					// the start point no longer overlaps lastCar within minDistance.
					if (lastCar == null || !Vehicle.AreOverlapping(lastCar.bounds, carPref.bounds90, start.position, minDistance))
					{
						Spawn(start.position, carPref);

						carPref = VehiclesContainer.Ins.GetRndCar(tram).GetComponent<Vehicle>();
					}
				}

				foreach (var car in cars)
				{
					// Multiplying by 60 makes Speed a per-frame step at 60 fps, so a speed of 0.5
					// moves cars 30 units per second.
					car.Position += direction * Time.smoothDeltaTime * 60 * laneData.Speed;
				}
			}
		}
	}
}
