namespace GameCore.Math.Interpolations
{
    /// <summary>
    /// Thomas algorithm; no pivoting, which suits the diagonally dominant spline systems.
    /// </summary>
    public class Tridiagonal
    {
        /// <summary>
        /// Solves A x = d for a tridiagonal A. An empty system gives an empty x.
        /// </summary>
        public double[] Solve(double[,] A, double[] d)
        {
            int n = d.Length;
            double[] c = new double[n], x = new double[n];
            for (int i = 0; i < n; i++)
            {
                double m = A[i, i] - (i > 0 ? A[i, i - 1] * c[i - 1] : 0);
                c[i] = i < n - 1 ? A[i, i + 1] / m : 0;
                x[i] = (d[i] - (i > 0 ? A[i, i - 1] * x[i - 1] : 0)) / m;
            }
            for (int i = n - 2; i >= 0; i--)
                x[i] -= c[i] * x[i + 1];
            return x;
        }
    }
}
