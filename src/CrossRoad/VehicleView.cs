/*
 * Handles a car's looks: mesh bounds found on first use for spacing checks, the nitro material,
 * streak and force field, and the explosion that swaps the intact model for a physics-driven
 * wreck. Explosion also removes the root Rigidbody and the model's collider, then after 5 s a
 * coroutine strips the remaining box colliders. Vehicle calls NormalView on spawn, NitroView
 * through SetNitro, and Explosion on a crash.
 */
namespace CrossRoad
{
    using System.Collections;
    using System.Linq;
    using UnityEngine;
    using GameCore.Extensions;

    public class VehicleView : MonoBehaviour
    {
        private MeshRenderer mr;

        public GameObject destroyedCar;
        public GameObject normalModel;
        public ParticleSystem nitroStreak;

        public GameObject forceField;

        public Material normalMaterial;
        public Material nitroMaterial;

        private bool nitroActivated;
        private Coroutine destroyCoro;

        public GameObject explosion;

        public bool dontChangeMaterials;

        public float explosionRadius = 20f;
        public float explosionForce = 150f;

        public Bounds bounds
        {
            get
            {
                return MR.bounds;
            }
        }

        public Bounds boundsHorizontal
        {
            get
            {
                // X and Z sizes swapped, so (2, 1.5, 5) becomes (5, 1.5, 2).
                return new Bounds(MR.bounds.center, new Vector3( bounds.size.z, bounds.size.y, bounds.size.x));
            }
        }

        public MeshRenderer MR
        {
            get
            {
                // Cached on first use; this is the first MeshRenderer found under the normal
                // model.
                if(mr == null)
                {
                    mr = normalModel.GetComponentInChildren<MeshRenderer>();
                }

                return mr;
            }
        }

        void OnDestroy()
        {
            StopAllCoroutines();
        }

        public void NormalView()
        {
            normalModel.SetActive(true);

            if (destroyedCar != null)
            {
                destroyedCar.SetActive(false);
            }

            NitroView(false);
        }

        public void Explosion(float duration = 6)
        {
            normalModel.SetActive(true);

            NitroView(false);

            GameObject particles;

            if (explosion != null)
            {
                particles = Instantiate(explosion);
            }
            else
            {
                particles = Instantiate(GameManager.Particles.carExplosionParticle);
                // The shared particle prefab is given a random size between 1 and 3.5 times.
                particles.transform.localScale = Vector3.one * Random.Range(1, 3.5f);
            }

            var particlesPosition = transform.position;
            // Particles sit just above the ground, at y 0.05, under the car.
            particlesPosition.y = 0.05f;
            particles.transform.position = particlesPosition;

            normalModel.SetActive(false);

            if (destroyedCar != null)
            {
                destroyedCar.SetActive(true);
                var rigidbodies = destroyedCar.GetComponentsInChildren<Rigidbody>();

                foreach(var rb in rigidbodies)
                {
                    // Each wreck piece gets a random force between half of explosionForce and all
                    // of it, pushed out from the car's position.
                    rb.AddExplosionForce(Random.Range(explosionForce * 0.5f, explosionForce), transform.position, explosionRadius);
                }
            }

            // Passing true includes inactive children, which is needed because the model was just
            // hidden.
            normalModel.GetComponentInChildren<BoxCollider>(true).enabled = false;
            // Without this Rigidbody the root is no longer simulated as a rigid body.
            Destroy(GetComponent<Rigidbody>());

            // Restarting rather than stacking keeps one collider-removal timer per car.
            if (destroyCoro != null)
            {
                StopCoroutine(destroyCoro);
            }
            destroyCoro = StartCoroutine(DestroyCoro());
        }

        public void ForceFieldState(bool turnOn = false)
        {
            // Acts only while the nitro look is on.
            if (nitroActivated && forceField != null)
            {
                forceField.SetActive(turnOn);
            }
        }

        public void NitroView(bool on, bool forceFieldOn = false)
        {
            // With this flag set, nitro calls change nothing, not even the force field.
            if (dontChangeMaterials)
            {
                return;
            }

            if (on)
            {
                if (forceField != null)
                {
                    // The force field turns on only when requested, but every deactivation turns
                    // it off.
                    if (forceFieldOn)
                    {
                        forceField.SetActive(true);
                    }
                }

                // The nitro material is applied only to cars that have a streak.
                if (nitroStreak != null)
                {
                    nitroStreak.gameObject.SetActive(true);
                    normalModel.SetMaterial(nitroMaterial, false);
                    nitroStreak.Play();
                }

                nitroActivated = true;
            }
            else
            {
                if (forceField != null)
                {
                    forceField.SetActive(false);
                }

                normalModel.SetMaterial(normalMaterial, false);

                if (nitroStreak != null)
                {
                    nitroStreak.gameObject.SetActive(false);
                }

                nitroActivated = false;
            }
        }

        public IEnumerator DestroyCoro()
        {
            yield return new WaitForSeconds(5);
            // GetComponentsInChildren skips inactive objects by default, so colliders under hidden
            // parts, such as the disabled intact model, are left in place.
            var colliders = gameObject.GetComponentsInChildren<BoxCollider>().ToList();
            colliders.ForEach(x =>
            {
                Destroy(x);
            });
        }
    }
}
