/*
 * Extension helpers for picking a random list element and for setting one material on an object's
 * renderers.
 */
namespace GameCore.Extensions
{
    using System.Collections.Generic;
    using UnityEngine;

    public static class Methods
    {
        /// <summary>
        /// Picks through UnityEngine.Random; an empty list throws.
        /// </summary>
        public static T PickRandom<T>(this IList<T> list)
        {
            return list[Random.Range(0, list.Count)];
        }

        /// <summary>
        /// With includeChildren the object's own renderers and those of its active descendants get
        /// the material, since GetComponentsInChildren without true skips inactive ones; otherwise
        /// only the object's own renderers do.
        /// </summary>
        public static void SetMaterial(this GameObject go, Material material, bool includeChildren)
        {
            foreach (Renderer r in includeChildren ? go.GetComponentsInChildren<Renderer>() : go.GetComponents<Renderer>())
                r.material = material;
        }
    }
}
