/*
 * Builds a Catmull-Rom curve through a list of 3D points and exposes it by a 0–1 progress value
 * that is spaced by distance rather than by segment. The constructor pads the points and then
 * builds a UniformSpline, which resamples this curve through GetNonUniformPoint and Hermite; only
 * after that does it measure length. GetPoint, and everything built on it (the closest-point
 * search, direction vectors and distance lookup), reads from that UniformSpline. GetLength and
 * GetNonUniformPoint read the raw padded control points. Past the end, GetPoint extends the curve
 * in a straight line.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore.Math.Interpolations
{
    [System.Serializable]
    public class HermitSpline
    {
        /// <summary>
        /// deltaT, deltaMovement and magnitude hold the values of the latest GetPoint call with t
        /// above 1 and are overwritten on each such call.
        /// </summary>
        private float deltaT;
        Vector3 deltaMovement = Vector3.zero;

        /// <summary>
        /// Arc length measured by GetLength with step 0.001; GetPointBy divides by it to turn a
        /// distance into progress.
        /// </summary>
        public float length;
        /// <summary>
        /// 400 divided by length; a 200-unit curve gives 2.
        /// </summary>
        public float lenghtFactor;

        public UniformSpline uniformSpline;
        public List<Vector3> points = new List<Vector3>();

        private float magnitude;
        
        public Vector3 FirstPoint => points.First();
        public Vector3 LastPoint => points.Last();
        public int ControlPointCount => points.Count;

        /// <summary>
        /// Samples 1025 progress values from 0 to 1 in steps of 1/1024 and keeps the first sample
        /// with the smallest squared distance, so the result is only as fine as that grid.
        /// </summary>
        public Point FindClosest(Vector3 worldPoint)
        {
            float closestDistance = float.MaxValue;

            float iteration = 0.0009765625f;

            Point closestPoint = new Point();

            for (var i = 0; i <= 1024; i++)
            {
                var point = GetPoint(i * iteration);

                var distance = (worldPoint - point).sqrMagnitude;

                if (distance < closestDistance)
                {
                    closestPoint.point = point;
                    closestPoint.progress = i * iteration;
                    closestDistance = distance;
                }
            }

            return closestPoint;
        }

        /// <summary>
        /// Same search as FindClosest, returning only the progress.
        /// </summary>
        public float FindProgress(Vector3 worldPoint)
        {
            float closestDistance = float.MaxValue;

            float iteration = 0.0009765625f;

            Point closestPoint = new Point();

            for (var i = 0; i <= 1024; i++)
            {
                var point = GetPoint(i * iteration);

                var distance = (worldPoint - point).sqrMagnitude;

                if (distance < closestDistance)
                {
                    closestPoint.point = point;
                    closestPoint.progress = i * iteration;
                    closestDistance = distance;
                }
            }

            return closestPoint.progress;
        }

        public HermitSpline(List<Vector3> points)
        {
            this.points = points.ToList();

            // Repeating the first and last point gives the end segments a neighbour, so the curve
            // starts and ends exactly on the original end points; an empty list throws here.
            this.points.Insert(0, this.points[0]);
            this.points.Insert(this.points.Count, this.points[this.points.Count - 1]);

            // UniformSpline must be built after padding because it samples this curve, and it
            // measures its own length because this.length is not yet set.
            uniformSpline = new UniformSpline(this);
            length = GetLength(0.001f);
            lenghtFactor = 400f / length;
        }

        /// <summary>
        /// Catmull-Rom form: u = 0 yields b and u = 1 yields c, while a and d shape the tangents.
        /// </summary>
        internal static Vector3 Interpolate(Vector3 a, Vector3 b, Vector3 c, Vector3 d, float u)
        {
            return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
        }

        public Vector3 GetForward(float t, float step = 0.001f)
        {
            Vector3 p0;
            Vector3 p1;

            // Near the start the backward sample would fall below 0, so a forward difference over
            // the same 2·step span is used; near the end, t + step above 1 reads the straight
            // extrapolation in GetPoint.
            if (t - step < 0)
            {
                p0 = GetPoint(t);
                p1 = GetPoint(t + 2 * step);
            }
            else
            {
                p0 = GetPoint(t - step);
                p1 = GetPoint(t + step);
            }
            return (p1 - p0).normalized;
        }

        public Vector3 GetBackward(float t)
        {
            return -GetForward(t);
        }

        public Vector3 GetDown(float t)
        {
            return -GetUp(t);
        }

        public Vector3 GetUp(float t)
        {
            Vector3 forward = GetForward(t);

            // Example: forward (0,0,1) and right (1,0,0) give up (0,1,0) under Unity's left-handed
            // cross product.
            return Vector3.Cross(forward, GetRight(t));
        }

        public Vector3 GetRight(float t)
        {
            Vector3 tangent = GetForward(t);

            // The tangent is turned about Y in the XZ plane and height is ignored, so a vertical
            // tangent normalizes to zero. Example: (0,0,1) gives (1,0,0).
            Vector3 right = new Vector3(tangent.z, 0, -tangent.x);
            return right.normalized;
        }

        public Vector3 GetLeft(float t)
        {
            return -GetRight(t);
        }

        public Vector3 GetControlPoint(int index)
        {
            return points[index];
        }

        /// <summary>
        /// Gets point by distance from beginning of spline
        /// </summary>
        /// <param name="distance"></param>
        /// <returns></returns>
        public Vector3 GetPointBy(float distance)
        {
            // A distance of 50 on a 200-unit curve reads progress 0.25.
            return uniformSpline.GetPoint(distance / length);
        }
        public Vector3 GetPoint(float t)
        {
            // Beyond 1, the curve continues straight along its end direction for as far as the
            // last deltaT of the curve spans; t = 1.1 moves |P(1) − P(0.9)| along P(1) − P(0.99).
            if(t > 1)
            {
                deltaT = t - 1;

                magnitude = (uniformSpline.GetPoint(1) - uniformSpline.GetPoint(1 - deltaT)).magnitude;

                deltaMovement = (uniformSpline.GetPoint(1) - uniformSpline.GetPoint(0.99f)).normalized * magnitude;

                return uniformSpline.GetPoint(1) + deltaMovement;
            }    
            else
                return uniformSpline.GetPoint(t);
        }

        /// <summary>
        /// Sums chord lengths between samples that are step apart in the raw parameter, so smaller
        /// steps come closer to the true length; the first pass adds zero.
        /// </summary>
        public float GetLength(float step = 0.001f)
        {
            float length = 0;
            Vector3 prev = GetNonUniformPoint(0);
            for(float t = 0; t < 1; t += step)
            {
                var p = GetNonUniformPoint(t);
                var delta = p - prev;
                length += delta.magnitude;
                prev = p;
            }

            return length;
        }

        public Vector3 GetNonUniformPoint(float t)
        {
            // Fewer than 4 padded points means fewer than 2 originals, which yields zero with a
            // logged error.
            if (points.Count < 4)
            {
                Debug.LogError($"not enough points");
                return Vector3.zero;
            }
            return Hermite(t);
        }
        
        public Vector3 Hermite(float t)
        {
            // With 3 original points (5 padded) there are 2 segments: t = 0.75 gives segment 1
            // with u = 0.5, and t = 1 is clamped to segment 1 with u = 1, which is the last
            // original point.
            var segmentCount = points.Count - 3;
            int segment = Mathf.Min(Mathf.FloorToInt(t * segmentCount), segmentCount - 1);
            float u = t * segmentCount - segment;

            Vector3 a = GetPointByIndex(segment + 0);
            Vector3 b = GetPointByIndex(segment + 1);
            Vector3 c = GetPointByIndex(segment + 2);
            Vector3 d = GetPointByIndex(segment + 3);


            return Interpolate(a, b, c, d, u);
        }

        /// <summary>
        /// Used for compute missing points
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        private Vector3 GetPointByIndex(int i)
        {

            // Negative indices wrap from the end and large ones wrap by modulo; for t in 0..1
            // neither happens.
            if (i < 0)
            {
                i += points.Count;
            }
            return points[i % points.Count];
        }
    }
}
