/*
 * Fits a natural cubic spline through the base class's X and Y nodes and evaluates it at one query
 * value. The constructor only checks that at least two nodes survived the base constructor and
 * keeps a List copy of X for index lookup. Interpolate rebuilds every coefficient on each call: it
 * solves a tridiagonal system for the interior curvature terms, holds both end terms at zero, and
 * evaluates the cubic of the segment that contains the query. An unusable node set, or a query
 * past the last node, returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore.Math.Interpolations {
    sealed class CubicSplineInterpolation : Interpolation {
        /// <summary>
        /// True only when the constructor saw at least two nodes; Interpolate returns null while it
        /// is false.
        /// </summary>
        bool baseset;
        int len;
        /// <summary>
        /// List copy of X, used only for IndexOf when locating the query's segment.
        /// </summary>
        List<double> lX;

        public CubicSplineInterpolation(Double[] _x, Double[] _y) : base(_x, _y, true) {
            len = X == null ? 0 : X.Length; // rejected nodes leave X null
            if(len > 1) {
                baseset = true; //can interpolate
                lX = X.ToList();
            } else {
                Debug.Log("Ensure x and y are the same length and have at least 2 elements. All x values must be unique. X-values must be in ascending order.");
            }
        }

        public override double? Interpolate(Double p) {
            if(baseset) {
                // n is the segment count: three nodes give n = 2 and a 1x1 system for the single
                // interior node.
                int n = len - 1;
                double[] h = X.Diff();
                double[] F = Y.Diff().Scale(h, false);

                double[] CT = Enumerable.Repeat(3D, F.Length).ToArray();

                double[] _d = F.Diff().Scale(CT, true);

                double[,] A = new double[n - 1, n - 1];
                double[] Ad = new double[n - 1];// 2*sum of adjacent h from 1 to n
                for(int i = 1; i < n; i++) {
                    Ad[i - 1] = 2 * (h[i - 1] + h[i]);
                }
                A = A.Diag(Ad);

                if(A != null) {
                    // Off-diagonals are symmetric: rows i and i+1 share h[i+1], the width of the
                    // segment between their nodes.
                    for(int i = 0; i < n - 2; i++) {
                        A[i, i + 1] = h[i + 1];
                        A[i + 1, i] = h[i + 1];
                    }
                    // Di holds the quadratic coefficient per node; entries 0 and n stay zero,
                    // which is the natural end condition.
                    double[] Di = Enumerable.Repeat(0D, n + 1).ToArray();

                    Tridiagonal T = new Tridiagonal();

                    double[] s = T.Solve(A, _d); // excluding the 0 and the Nth first coefficient 's' of the spline. 

                    for(int i = 1; i < n; i++) {
                        Di[i] = s[i - 1];
                    }

                    double[] b = new double[n];
                    double[] d = new double[n];

                    // Each segment's linear and cubic coefficients follow from its slope F[i], its
                    // width h[i] and the Di at both of its ends.
                    for(int i = 0; i < n; i++) {
                        b[i] = F[i] - (h[i]*(Di[i + 1] + 2*Di[i])/3);
                        d[i] = (Di[i + 1] - Di[i])/(3*h[i]);
                    }
                    double? NearestNx;
                    try {
                        // First throws when every node is below p, so a query past the last node
                        // lands in the catch and returns null.
                        NearestNx = X.First(m => m >= p);
                    } catch {
                        return null;
                    }
                    
                    int i_ = lX.IndexOf((double)NearestNx);
                    
                    // With X = {0, 1, 2}, p = 2 hits the last node and returns Y[2] directly, and
                    // any p at or below 0 finds index 0 and returns Y[0], so queries are clamped
                    // below but not above.
                    if(i_== -1)
                        return null;
                    else if (i_ == len - 1 && X[i_] == p)
                        return Y[len - 1];
                    else if (i_ == 0)
                        return Y[0];

                    // The segment starts at the node before the first one at or above p; p = 1.5
                    // finds index 2, giving segment 1 with offset 0.5.
                    i_ = lX.IndexOf((double)NearestNx) - 1;
                    NearestNx = p - X[i_];
                    
                    // Horner form of Y + b·dx + Di·dx² + d·dx³ for the chosen segment.
                    return (Y[i_] + (double)NearestNx * (b[i_] + (double)NearestNx * (Di[i_] + (double)NearestNx * d[i_])));
                } else {
                    return null;
                }
            } else {
                return null;
            }
        }
    }
}
