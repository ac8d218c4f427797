/*
 * Tells a vehicle it passed a nitro gate when a non-trigger collider on the Vehicle layer enters.
 */
using UnityEngine;

namespace CrossRoad
{
	public class NitroGate : MonoBehaviour
	{
		private void OnTriggerEnter(Collider other)
		{
			if (other.gameObject.layer == LayerMask.NameToLayer("Vehicle") && !other.isTrigger) {
				other.GetComponentInParent<Vehicle>().PassedNitroGate();
			}
		}
	}
}
