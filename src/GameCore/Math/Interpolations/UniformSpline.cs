/*
 * Resamples a HermitSpline into points roughly a fixed distance apart and runs a second
 * Catmull-Rom curve through them, so that equal steps of t cover about equal distance. Initialze
 * walks the source curve in small parameter steps and records a point each time the curve has
 * moved more than a 1024th of its length from the last recorded point. It pads both ends the way
 * HermitSpline does. GetPoint then interpolates over these points with HermitSpline.Interpolate.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore.Math.Interpolations
{
    [System.Serializable]
    public class UniformSpline
    {
        public Vector3[] linearPoints; //points of the curve evenly spaced
        public HermitSpline spline;
        public int ControlPointCount => spline.ControlPointCount;

        public UniformSpline(HermitSpline spline)
        {
            this.spline = spline;
            Initialze();
        }

        public void Initialze()
        {
            float splineIteration = 0.0001f;
            float length = spline.GetLength(splineIteration);
            
            // Only sets the list's starting capacity: two entries per unit of length.
            int maxPasses = Mathf.FloorToInt(length * 2);
            List<Vector3> uniformPointsList = new List<Vector3>(maxPasses);

            float t = 0;
            // The target spacing is length / 1024; comparing squared distances against its square
            // avoids a square root.
            float iteration = length / 1024;
            float minIterationSqr = Mathf.Pow(iteration, 2);
            Vector3 prevPointOnCurve = spline.GetNonUniformPoint(0);
            
            // The start is added twice as padding, so the first segment has a leading neighbour.
            uniformPointsList.Add(prevPointOnCurve);
            uniformPointsList.Add(prevPointOnCurve);

            while (t <= 1)
            {
                Vector3 pointOnCurve = spline.GetNonUniformPoint(t);

                // Steps t forward by 0.0001 until the curve has moved more than the spacing; the
                // first point past it is recorded, so gaps slightly exceed the spacing.
                while ((pointOnCurve - prevPointOnCurve).sqrMagnitude <= minIterationSqr)
                {
                    t += splineIteration;
                    pointOnCurve = spline.GetNonUniformPoint(t);
                }

                prevPointOnCurve = pointOnCurve;
                uniformPointsList.Add(pointOnCurve);
            }
            
            // Repeats the last point as trailing padding.
            uniformPointsList.Insert(uniformPointsList.Count, uniformPointsList.Last());

            linearPoints = uniformPointsList.ToArray();
        }

        public Vector3 GetPoint(float t)
        {
            // Uses the same segment choice as HermitSpline.Hermite: 1027 points give 1024
            // segments, so t = 0.5 lands on segment 512 with u = 0.
            var segmentCount = linearPoints.Length - 3;
            int segment = Mathf.Min(Mathf.FloorToInt(t * segmentCount), segmentCount - 1);

            var count = linearPoints.Length;
            float u = t * segmentCount - segment;

            // A negative t makes the segment negative; adding count here and the modulo below keep
            // the indices in range.
            if (segment < 0) {
                segment += count;
            }
            
            Vector3 p0 = linearPoints[(segment + 0) % count];
            Vector3 p1 = linearPoints[(segment + 1) % count];
            Vector3 p2 = linearPoints[(segment + 2) % count];
            Vector3 p3 = linearPoints[(segment + 3) % count];

            return HermitSpline.Interpolate(p0, p1, p2, p3, u);
        }
    }
}
