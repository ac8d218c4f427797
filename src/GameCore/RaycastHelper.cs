namespace GameCore
{
    using UnityEngine;

    public static class RaycastHelper
    {
        /// <summary>
        /// The nearest hit under the pointer; with nothing hit, the default hit has a null transform.
        /// </summary>
        public static RaycastHit RayCast(Camera camera, int layerMask, float distance)
        {
            RaycastHit hit;
            Physics.Raycast(camera.ScreenPointToRay(Input.mousePosition), out hit, distance, layerMask);
            return hit;
        }
    }
}
