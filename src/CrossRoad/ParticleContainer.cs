/*
 * Holds particle prefabs for car, cistern and win effects, assigned in the inspector.
 */
using UnityEngine;

namespace CrossRoad
{
	public class ParticleContainer : MonoBehaviour
	{
		public GameObject carExplosionParticle;
		public GameObject cisternExplosionParticle;
		public GameObject winParticle;
    }

}
