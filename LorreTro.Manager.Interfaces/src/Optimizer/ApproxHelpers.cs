using System;
using System.Collections.Generic;

namespace LorreTro.Manager.Interfaces.Optimizer
{
    /// <summary>
    /// Least-squares approximation of counter values by a polynomial of x (the OLE date): the
    /// normal equations are built (GetApproxMatrix), brought to triangle form by Gauss
    /// elimination (ToTriangleMatrix), checked (a zero determinant has no single solution) and
    /// solved (GaussResolve); the ratios a0..an then give a0 + a1*x + ... + an*x^n.
    /// The equations are set up in x less the first point's x (kept in a last column of row 0),
    /// since the OLE dates of samples seconds apart differ too little for sums of their powers;
    /// GaussResolve gives the ratios of x.
    /// </summary>
    public static class ApproxHelpers
    {
        /// <summary>
        /// The augmented matrix (degree + 1 rows, degree + 2 columns) of the normal equations for
        /// the points, each point weighted by its Count.
        /// </summary>
        public static double[,] GetApproxMatrix(IList<PerformanceCounterValue> points, int degree)
        {
            var size = degree + 1;
            var matrix = new double[size, size + 2];
            var origin = points.Count > 0 ? points[0].DateTimeStamp : 0;
            matrix[0, size + 1] = origin;
            foreach (var point in points)
            {
                var x = point.DateTimeStamp - origin;
                for (var row = 0; row < size; row++)
                {
                    for (var column = 0; column < size; column++)
                        matrix[row, column] += point.Count * Math.Pow(x, row + column);
                    matrix[row, size] += point.Count * point.PerfValue * Math.Pow(x, row);
                }
            }

            return matrix;
        }

        /// <summary>
        /// The matrix in triangle form (zeros below the diagonal); with <paramref name="inPlace"/>
        /// the given matrix is changed, else a copy.
        /// </summary>
        public static double[,] ToTriangleMatrix(double[,] matrix, bool inPlace)
        {
            var result = inPlace ? matrix : (double[,])matrix.Clone();
            var rows = result.GetLength(0);
            // The equations' columns; the origin's column after them stays as it is.
            var columns = rows + 1;
            for (var pivot = 0; pivot < rows; pivot++)
            {
                // The row with the largest value in the pivot column is taken, for precision.
                var best = pivot;
                for (var row = pivot + 1; row < rows; row++)
                    if (Math.Abs(result[row, pivot]) > Math.Abs(result[best, pivot]))
                        best = row;
                if (result[best, pivot] == 0)
                    continue;
                if (best != pivot)
                {
                    // A swap of two rows turns the determinant's sign; the pivot row is negated
                    // as well, which keeps it.
                    for (var column = 0; column < columns; column++)
                    {
                        var value = result[pivot, column];
                        result[pivot, column] = result[best, column];
                        result[best, column] = -value;
                    }
                }

                for (var row = pivot + 1; row < rows; row++)
                {
                    var factor = result[row, pivot] / result[pivot, pivot];
                    for (var column = pivot; column < columns; column++)
                        result[row, column] -= factor * result[pivot, column];
                }
            }

            return result;
        }

        /// <summary>
        /// The determinant of a triangle matrix: the product of its diagonal.
        /// </summary>
        public static double GetTriangleMatrixDeterminator(double[,] triangleMatrix)
        {
            var result = 1.0;
            for (var i = 0; i < triangleMatrix.GetLength(0); i++)
                result *= triangleMatrix[i, i];
            return result;
        }

        /// <summary>
        /// The solution of an augmented triangle matrix (its determinant must not be zero).
        /// </summary>
        public static double[] GaussResolve(double[,] triangleMatrix)
        {
            var size = triangleMatrix.GetLength(0);
            var result = new double[size];
            for (var row = size - 1; row >= 0; row--)
            {
                var sum = triangleMatrix[row, size];
                for (var column = row + 1; column < size; column++)
                    sum -= triangleMatrix[row, column] * result[column];
                result[row] = sum / triangleMatrix[row, row];
            }

            // From the ratios of x - origin to those of x: a_j = sum over k >= j of b_k C(k, j) (-origin)^(k - j).
            var origin = triangleMatrix.GetLength(1) > size + 1 ? triangleMatrix[0, size + 1] : 0;
            if (origin != 0)
            {
                var shifted = result;
                result = new double[size];
                for (var j = 0; j < size; j++)
                {
                    double binomial = 1;
                    for (var k = j; k < size; k++)
                    {
                        result[j] += shifted[k] * binomial * Math.Pow(-origin, k - j);
                        binomial = binomial * (k + 1) / (k + 1 - j);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The value of the polynomial with these ratios at <paramref name="x"/>.
        /// </summary>
        public static double GetApproximatedValue(this double[] ratios, double x)
        {
            var result = 0.0;
            for (var i = ratios.Length - 1; i >= 0; i--)
                result = result * x + ratios[i];
            return result;
        }
    }
}
