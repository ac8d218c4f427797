/*
 * Holds one spline sample position and its 0–1 progress, as filled by HermitSpline.FindClosest;
 * the empty constructor starts at the origin.
 */
using UnityEngine;

namespace GameCore.Math.Interpolations
{
    public class Point
    {
        public Vector3 point;
        public float progress;
        public Point()
        {
            this.point = Vector3.zero;
            this.progress = 0f;
        }

        public Point(Vector3 point, float progress)
        {
            this.point = point;
            this.progress = progress;
        }
    }
}
