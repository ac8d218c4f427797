namespace GameCore.Math.Interpolations
{
    using GameCore.Geometry;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;

    public static class Extensions
    {
        /// <summary>
        /// Sorts a copy with the default comparer, so the source array is left unchanged.
        /// </summary>
        public static List<T> SortedList<T>(this T[] array)
        {
            List<T> origList = array.ToList();
            origList.Sort();
            return origList;
        }

        /// <summary>
        /// Returns the gaps between neighbours, one fewer than the input; for example {1,4,9} gives
        /// {3,5}. An empty array gives a size of -1, and the allocation throws.
        /// </summary>
        public static double[] Diff(this double[] array)
        {
            int n = array.Length - 1;
            double[] retArray = new double[n];
            for (int i = 1; i <= n; i++)
            {
                retArray[i - 1] = array[i] - array[i - 1];
            }
            return retArray;
        }
        /// <summary>
        /// Purpose: scale an array A by another array B, element-wise
        /// </summary>
        /// <param name="array"> Array A </param>
        /// <param name="scalor"> Array B </param>
        /// <param name="mult"> Multiply when true, divide otherwise </param>
        /// <returns></returns>
        public static double[] Scale(this double[] array, double[] scalor, bool mult = true)
        {
            // scalor must be at least as long as array.
            int n = array.Length;
            double[] retArray = new double[n];
            if (mult)
            {
                for (int i = 0; i < n; i++)
                {
                    retArray[i] = array[i] * scalor[i];
                }
            }
            else
            {
                for (int i = 0; i < n; i++)
                {
                    // A zero divisor is also overwritten in the caller's scalor array, so 2 / 0
                    // yields 200000 and the array now holds 0.00001 there.
                    if (scalor[i] != 0)
                        retArray[i] = array[i] / scalor[i];
                    else
                    {
                        scalor[i] = 0.00001; // set eps
                        retArray[i] = array[i] / scalor[i];
                    }
                }
            }
            return retArray;
        }

        /// <summary>
        /// Only the shape of matrix is used; its values are ignored. diagVals needs at least one
        /// value per row. A non-square input logs a message and returns null.
        /// </summary>
        public static double[,] Diag(this double[,] matrix, double[] diagVals)
        {
            // First determine if the matrix is a squared matrix
            int numberRows = matrix.GetLength(0);
            int numberColumns = matrix.GetLength(1);

            if (numberRows == numberColumns)
            {
                double[,] result = new double[numberRows, numberColumns];

                // use index i for rows, j for columns, k for index traversing the diag vals
                for (int i = 0, k = 0; i < numberRows; i++)
                {
                    for (int j = 0; j < numberColumns; j++)
                    {
                        if (i == j)
                        {
                            result[i, j] = diagVals[k];
                            k++;
                        }
                        else
                        {
                            result[i, j] = 0;
                        }
                    }
                }

                return result;
            }
            else
            {
                Debug.Log("Diag should be used on square matrix only.");
                return null;
            }
        }
    }

    /// <summary>
    /// Base for interpolators over nodes with distinct x values. Subclasses return null from
    /// Interpolate when they cannot give a value.
    /// </summary>
    public abstract class Interpolation : IInterpolate
    {
        /// <summary>
        ///  x-axis values
        /// </summary>
        private double[] x;
        /// <summary>
        /// y-axis values
        /// </summary>
        private double[] y;

        /// <summary>
        /// child class will run the interpolation based on calcuated data fron setValues, and p
        /// </summary>
        /// <param name="p"> where we are interested in. </param>
        /// <returns></returns>
        public abstract double? Interpolate(double p);
        /// <summary>
        /// Keys and Values enumerate in the same order, so the pairs stay aligned. Dictionary order
        /// is not sorted, so the sort check can reject this input.
        /// </summary>
        public Interpolation(Dictionary<double, double> nodes, bool _checkSorted)
        {
            SetValues(nodes.Keys.ToArray(), nodes.Values.ToArray(), _checkSorted);
        }

        public Interpolation(double[] _x, double[] _y, bool _checkSorted)
        {
            SetValues(_x, _y, _checkSorted);
        }

        /// <summary>
        /// Nodes are kept only with equal lengths, at least 2 points, distinct x and, when checked,
        /// ascending x. Otherwise x and y stay null and X and Y return null. The arrays are stored
        /// by reference.
        /// </summary>
        private void SetValues(double[] _x, double[] _y, bool _checkSorted)
        {
            int n = _x.Length;
            if (_checkSorted)
            {
                if (n == _y.Length && n > 1 && (_x.Distinct().Count() == n) && (_x.SortedList().SequenceEqual(_x.ToList())))
                {
                    x = _x;
                    y = _y;
                }
            }
            else
            {
                if (n == _y.Length && n > 1 && (_x.Distinct().Count() == n))
                {
                    x = _x;
                    y = _y;
                }
            }
        }

        public double[] X {
            get
            {
                return x;
            }
        }
        public double[] Y {
            get
            {
                return y;
            }
        }

        /// <summary>
        /// Get XY plane position
        /// </summary>
        /// <param name="index"> Index of node </param>
        /// <returns></returns>
        public Vector3 GetNodeXY(int index)
        {
            // Out-of-range indices clamp to the first or last node; for example, -3 reads node 0.
            index = Mathf.Clamp(index, 0, this.X.Length - 1);
            return new Vector3((float)this.X[index], (float)this.Y[index], 0);
        }

        /// <summary>
        /// Relies on X and Y having equal length, which SetValues requires.
        /// </summary>
        public Vector3 GetLastNodeXY()
        {
            return new Vector3((float)this.X[this.X.Length - 1], (float)this.Y[this.Y.Length - 1], 0);
        }

        /// <summary>
        /// Get YX plane position
        /// </summary>
        /// <param name="index"> Index of node </param>
        /// <returns></returns>
        public Vector3 GetNodeYX(int index)
        {
            index = Mathf.Clamp(index, 0, this.X.Length - 1);
            // Same node as GetNodeXY, with x and y swapped.
            return new Vector3((float)this.Y[index], (float)this.X[index], 0);
        }

        public Vector3 GetLastNodeYX()
        {
            return new Vector3((float)this.Y[this.Y.Length - 1], (float)this.X[this.X.Length - 1], 0);
        }
    }

}
