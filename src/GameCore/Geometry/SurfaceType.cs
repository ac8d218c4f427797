/*
 * Lists the two surface kinds, a plain plane or tiles.
 */
using UnityEngine;

namespace GameCore.Geometry
{
    public enum SurfaceType
    {
        Plane,
        Tiles
    }
}
