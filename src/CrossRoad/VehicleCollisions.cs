/*
 * Forwards physical collisions with objects on the Vehicle or VehicleEnemy layers to the car's
 * Collision handler, which decides the outcome.
 */
namespace CrossRoad
{
    using UnityEngine;

    public class VehicleCollisions : MonoBehaviour
    {
        public Vehicle car;

        private void OnCollisionEnter(Collision collision)
        {
            if (collision.gameObject.layer == LayerMask.NameToLayer("VehicleEnemy") || 
                collision.gameObject.layer == LayerMask.NameToLayer("Vehicle"))
            {
                car.Collision(collision.gameObject);
            }
        }
    }
}
