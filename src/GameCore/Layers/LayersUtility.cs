/*
 * Checks whether a LayerMask contains every listed layer, given by name or by index; an empty list
 * gives true. The extension methods only forward their arguments.
 */
namespace GameCore.Layers
{
    using UnityEngine;

    public static class LayersUtility
    {
        public static bool Include(LayerMask mask, params string[] layerNames)
        {
            for (int i = 0; i < layerNames.Length; i++)
            {
                // An unknown name gives -1 and is never in the mask.
                int layer = LayerMask.NameToLayer(layerNames[i]);
                if (layer < 0 || (mask.value & 1 << layer) == 0) return false;
            }
            return true;
        }

        public static bool Include(LayerMask mask, params int[] layers)
        {
            for (int i = 0; i < layers.Length; i++)
            {
                // C# takes int shift counts modulo 32, so an index outside 0–31 tests a different
                // bit.
                int layerValue = 1 << layers[i];
                if ((mask.value & layerValue) == 0) return false;
            }
            return true;
        }

        public static bool IncludeLayers(this LayerMask mask, params string[] layerNames)
        {
            return Include(mask, layerNames);
        }

        public static bool IncludeLayers(this LayerMask mask, params int[] layers)
        {
            return Include(mask, layers);
        }

    }
}
