/*
 * Passes each trigger entry whose object sits on the layer named by triggerLayer to the owning
 * vehicle's near-miss check.
 */
namespace CrossRoad
{
    using UnityEngine;

    public class NearMissTrigger : MonoBehaviour
    {
        public Vehicle vehicle;

        public string triggerLayer = "VehicleEnemy";

        private void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer(triggerLayer))
            {
                vehicle.TryNearMiss(other.gameObject);
            }
        }
    }
}
