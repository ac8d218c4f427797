namespace GameCore
{
    using UnityEngine;

    public static class GameObjectUtility
    {
        public static GameObject Clone(GameObject original, Vector3 position)
        {
            return Clone(original, null, position);
        }

        /// <summary>
        /// A null parent puts the clone at the scene's root. A missing position or a
        /// default(Quaternion) rotation keeps the prefab's; Equals is used because Unity's ==
        /// on quaternions never matches the all-zero one.
        /// </summary>
        public static GameObject Clone(GameObject original, Transform parent = null, Vector3? position = null, Quaternion rotation = default(Quaternion))
        {
            Transform t = original.transform;
            return Object.Instantiate(original, position ?? t.position, rotation.Equals(default(Quaternion)) ? t.rotation : rotation, parent);
        }
    }
}
