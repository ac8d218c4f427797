/*
 * Chooses which vehicle prefab to spawn. One instance, published through Ins in Awake, makes
 * weighted random picks from four tier lists. Player cars favour the low tiers before level 8.
 * Traffic cars can instead be the tram when asked for, or now and then the cisterne prefab, which
 * a time cooldown limits. The rnd and nitroInterval fields keep state from one call to the next.
 */
using TapjoyUnity;
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;
using CrossRoad;
using GameCore.Extensions;

namespace CrossRoad
{
    public class VehiclesContainer : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it is null until an instance wakes, and the latest instance to wake
        /// replaces it.
        /// </summary>
        public static VehiclesContainer Ins;
        public GameObject standardCar;
        public GameObject tramPrefab;
        public GameObject cisternePrefab;
        public List<GameObject> cars;
        public List<GameObject> tier1;
        public List<GameObject> tier2;
        public List<GameObject> tier3;
        public List<GameObject> tier4;

        /// <summary>
        /// Level time before which no cisterne may be returned; it starts at 0, so the first one
        /// can appear at once.
        /// </summary>
        private float nitroInterval;
        private float rnd;

        void Awake()
        {
            Ins = this;
        }

        public GameObject GetPlayerCar()
        {
            rnd = Random.value;
            // Before level 8 the split is 70% tier1 and 30% tier2. From level 8 it is 40/30/20/10
            // for tiers 1 to 4, so rnd 0.75 falls to tier3.
            if (GameManager.LevelLocal < 8)
            {
                if (rnd < 0.7f)
                {
                    return tier1.PickRandom();
                }
                return tier2.PickRandom();
            }
            else if (rnd < 0.4f)
            {
                return tier1.PickRandom();
            }
            else if (rnd < 0.7f)
            {
                return tier2.PickRandom();
            }
            else if (rnd < 0.9f)
            {
                return tier3.PickRandom();
            }
            else
            {
                return tier4.PickRandom();
            }
        }

        public GameObject GetTram()
        {
            return tramPrefab;
        }

        public GameObject GetRndCar(bool tram = false)
        {
            if (tram) return GetTram();
            // Four percent chance per call, and only once the cooldown has passed. A hit moves the
            // next allowed time 4 to 10 seconds ahead, so at 20 s it becomes somewhere from 24 to
            // 30 s.
            if (Random.value < 0.04f && nitroInterval <= Time.timeSinceLevelLoad)
            {
                nitroInterval = Time.timeSinceLevelLoad + Random.Range(4f, 10f);
                return cisternePrefab;
            }
            else
            {
                // A fresh roll, separate from the cisterne check, picks the tier with the same
                // 40/30/20/10 split as player cars from level 8.
                rnd = Random.value;
                if (rnd < 0.4f)
                {
                    return tier1.PickRandom();
                }
                else if (rnd < 0.7f)
                {
                    return tier2.PickRandom();
                }
                else if (rnd < 0.9f)
                {
                    return tier3.PickRandom();
                }
                else
                {
                    return tier4.PickRandom();
                }
            }
        }
    }
}
