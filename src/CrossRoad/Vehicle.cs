/*
 * Moves one car straight along its spawn direction and applies the game rules when it passes
 * gates, nearly misses another car or hits one. Spawn sets the layer, pose and speed and registers
 * the car with its ICarController; the gate, collision, timed and distance removal paths call
 * RemoveCar. Update moves the car only while it is neither at a red light nor damaged, and
 * switches to an easing approach once a downturn target is within 7 units. Near misses and
 * collisions feed nitro and score back through PlayerTraffic and GameManager.
 */
namespace CrossRoad
{
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using DG.Tweening;
    public class Vehicle : MonoBehaviour
    {
        public bool RedLight;
        public Vector3 startPosition;
        public Rigidbody rigidbody;
        public Vector3 direction;

        public float Speed = 0.5f;
        public float destroyDistance = 300;

        public ICarController controller;

        public Vector3 target;
        public VehicleView view;

        public bool nitroEnabled;
        public bool isDamaged;

        public bool downturn;

        public bool destroyAfterDistance;
        public float distancePerFrame;

        public bool ScoringAllowed = true;

        public bool isPlayer;

        public GameObject arrow;

        public NearMissTrigger nearMissTrigger;

        public int nitroBonus;

        public GameObject nearMissOther;
        public Vector3 nearMissPosition;

        public bool nitroGatePassed;

        /// <summary>
        /// World-space renderer bounds; bounds90 swaps the X and Z sizes for a car turned sideways.
        /// </summary>
        public Bounds bounds
        {
            get
            {
                return view.bounds;
            }
        }

        public Bounds bounds90
        {
            get
            {
                return view.boundsHorizontal;
            }
        }

        public Vector3 up
        {
            get
            {
                // Front and back offsets use world Z and the bounds' Z extent, whatever the car's
                // rotation.
                return transform.position + new Vector3(0, 0, bounds.extents.z);
            }
        }

        public Vector3 back
        {
            get
            { 
                return transform.position - new Vector3(0, 0, bounds.extents.z);
            }
        }

        public Vector3 center
        {
            get
            {
                return transform.position;
            }
        }

        public Vector3 Position
        {
            get
            {
                return transform.position;
            }
            set
            {
                // Writes are dropped while the car is stopped or wrecked, matching the checks in
                // Update.
                if (!RedLight && !isDamaged)
                {
                    transform.position = value;
                }
            }
        }

        public void SetNitro(bool enabled, bool forceFieldOn = false)
        {
            nitroEnabled = enabled;
            view.NitroView(enabled, forceFieldOn);
        }

        public void TryNearMiss(GameObject other)
        {
            // Near misses earn nothing while nitro is already active.
            if (!PlayerTraffic.NitroActivated)
            {
                nearMissOther = other;
                // Midpoint of the two cars, read by the HUD to place the near-miss banner.
                nearMissPosition = (transform.position + other.transform.position) / 2;

                // After 0.2 s the reward is given only if nitro is still off, but the near-miss
                // event is raised either way; Collision calls Host.Stop with this same object.
                GameCore.Host.Execute(gameObject, 0.2f, () =>
                {
                    if (!PlayerTraffic.NitroActivated)
                    {
                        PlayerTraffic.Ins.AddNitro(2);
                    }
                    PlayerTraffic.Ins.NearMiss(this);
                });
            }
        }

        public void PassedNitroGate()
        {
            // Runs once per nitro car: the car leaves the controller and loses its near-miss
            // trigger, but Update keeps moving it.
            if (nitroEnabled && !nitroGatePassed)
            {
                if (nearMissTrigger != null)
                {
                    nearMissTrigger.gameObject.SetActive(false);
                }
                controller.RemoveCar(this);
                nitroGatePassed = true;
            }
        }

        public void PassedScoreGate()
        {
            if (ScoringAllowed && !GameManager.IsGameOver)
            {
                GameManager.Ins.Score += 1;
                GameManager.Ins.CheckNextLevel();

                // A nitro car scores at most once; other cars score on every call.
                if (nitroEnabled)
                {
                    ScoringAllowed = false;
                }
            }
        }

        public void Collision(GameObject other)
        {
            // A car ignores objects on its own model's layer, which Spawn sets, and an already
            // damaged car ignores every hit.
            if (other.layer == view.normalModel.layer || isDamaged)
            {
                return;
            }

            // With nitro on, the car survives the hit; only the sounds and the trigger change
            // below apply.
            if (!nitroEnabled)
            {
                GameCore.Host.Stop(gameObject);

                // A player hitting an object tagged Cistern is not game over; a wrecked car with a
                // positive nitroBonus pays it out unless the game has ended.
                if (isPlayer && other.tag != "Cistern")
                {
                    GameManager.Ins.GameOver();
                }

                if (nitroBonus > 0 && !GameManager.IsGameOver)
                {
                    PlayerTraffic.Ins.AddNitro(nitroBonus);
                }

                // From here the car stops moving, leaves the controller, swaps to its wreck and is
                // destroyed 7 s later.
                isDamaged = true;

                if (arrow != null)
                {
                    arrow.SetActive(false);
                }
                controller.RemoveCar(this);
                GetComponent<VehicleView>().Explosion(6);
                DestroyAfterTime(7);
            }

            if (isPlayer)
            {
                AudioManager.Instance.Sound(AudioManager.Sounds.collision1);
                AudioManager.Instance.Sound(AudioManager.Sounds.explosion1);
            }

            if (nearMissTrigger != null)
            {
                nearMissTrigger.gameObject.SetActive(false);
            }
        }

        public void Spawn(ICarController controller, Vector3 startPosition, Vector3 direction, float speed = 0.5f, string layer = "Vehicle", bool isPlayer = false)
        {
            this.isPlayer = isPlayer;

            if (nearMissTrigger != null)
            {
                nearMissTrigger.gameObject.SetActive(isPlayer);
                // Only the player's trigger is active, and it is widened to an X scale of 9 so
                // cars passing alongside enter it.
                nearMissTrigger.transform.localScale = new Vector3(9, nearMissTrigger.transform.localScale.y, nearMissTrigger.transform.localScale.z);
            }

            this.controller = controller;
            this.Speed = speed;
            transform.position = startPosition;
            this.startPosition = startPosition;
            transform.rotation = Quaternion.LookRotation(direction, Vector3.up);
            this.direction = direction;

            // Model and root share this layer, which Collision compares against.
            var newLayer = LayerMask.NameToLayer(layer);
            view.normalModel.layer = newLayer;
            gameObject.layer = newLayer;

            view.NormalView();
            controller.AddCar(this);
        }

        
        public void DestroyImmediately()
        {
            if (controller != null)
            {
                controller.RemoveCar(this);
            }
            Destroy(gameObject);
            StopAllCoroutines();
        }
        

        public void MoveToward(Vector3 position, bool downturn = false)
        {
            target = position;
            this.downturn = downturn;
        }

        void Move()
        {
            Vector3 prev = transform.position;

            // Heads for a point 1000 units out along the spawn direction at 60 × Speed units per
            // second, so Speed 0.5 gives 30 units per second at any frame rate.
            transform.position = Vector3.MoveTowards(transform.position, startPosition + direction * 1000, Time.smoothDeltaTime * 60 * Speed);

            distancePerFrame = Vector3.Distance(transform.position, prev);
        }

        void Downturn()
        {
            // Covers a fixed share of the remaining gap each frame: with Speed 0.5 at 60 fps that
            // share is 1/60 × 60 × 0.5 / 7, about 7%.
            transform.position = Vector3.Lerp(transform.position, target, Time.smoothDeltaTime * 60 * Speed / 7);
        }

        public static bool AreOverlapping(Bounds v1Bound, Bounds v2Bounds, Vector3 v2Pos, float minDist = 2)
        {
            // v2 grows by minDist on every side and is centred on v2Pos rather than
            // v2Bounds.center, so a 4-unit width with minDist 2 becomes 8.
            var v2BoundsMinDist = new Bounds(v2Pos, new Vector3(v2Bounds.size.x + minDist*2, v2Bounds.size.y + minDist * 2, v2Bounds.size.z + minDist * 2));

            // V1 Vehicle current bounds with actual position
            return v1Bound.Intersects(v2BoundsMinDist);
        }

        void Update()
        {
            if (!RedLight && !isDamaged)
            {
                if (downturn)
                {
                    // Easing takes over only within 7 units of the target; farther out the car
                    // keeps driving straight.
                    if (Vector3.Distance(transform.position, target) < 7)
                    {
                        Downturn();
                    }
                    else
                    {
                        Move();
                    }
                }
                else
                {
                    Move();
                }
            }
        }

        #region Coroutines

        public void DestroyAfterTime(float delay)
        {
            StartCoroutine(DestroyAfterTimeCoro(delay));
        }

        IEnumerator DestroyAfterTimeCoro(float delay)
        {
            yield return new WaitForSeconds(delay);
            if (controller != null)
            {
                controller.RemoveCar(this);
            }
            Destroy(gameObject);
            StopAllCoroutines();
        }

        public void DestroyAfterDistance(float distance)
        {
            StartCoroutine(DestroyAfterDistanceCoro(distance));
        }

        IEnumerator DestroyAfterDistanceCoro(float distance)
        {
            while (true)
            {
                // Checked once per second, so the car may travel up to a second past the distance
                // before it is removed.
                if (Vector3.Distance(transform.position, startPosition) >= distance)
                {
                    DestroyImmediately();
                    break;
                }
                yield return new WaitForSeconds(1);
            }
            yield return 0;
        }

        #endregion Coroutines
    }
}
