/*
 * Reports a vehicle crossing this trigger by calling PassedScoreGate on the Vehicle found on the
 * entering collider's parent.
 */
using DG.Tweening;
using UnityEngine;

namespace CrossRoad
{
    public class ScoreCounter : MonoBehaviour
    {
        public City city;

        void OnTriggerEnter(Collider other)
        {
            if (other.gameObject.layer == LayerMask.NameToLayer("Vehicle") && other.isTrigger == false)
            {
                other.transform.parent.GetComponent<Vehicle>().PassedScoreGate();
            }
        }
    }
}
