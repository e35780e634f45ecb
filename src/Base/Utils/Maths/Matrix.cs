using System;

namespace Base.Utils.Maths
{
    /// <summary>
    /// A dense matrix of floats with a given number of rows and columns, indexed [row, column].
    /// </summary>
    public class Matrix
    {
        private readonly float[,] _values;

        public int Rows => _values.GetLength(0);
        public int Columns => _values.GetLength(1);

        public Matrix(int rows, int columns)
        {
            _values = new float[rows, columns];
        }

        public float this[int row, int column]
        {
            get { return _values[row, column]; }
            set { _values[row, column] = value; }
        }

        /// <summary>
        /// Least squares fit of y = x * coefficients: x has one row per sample and one column per
        /// term, y one column of sample values, and the coefficients (one row per term) are written
        /// to result. Solves the normal equations (xT x) c = xT y by Gaussian elimination; a
        /// singular system leaves the undetermined coefficients at zero.
        /// </summary>
        public static void RegressLinear(Matrix x, Matrix y, Matrix result)
        {
            int terms = x.Columns;
            double[,] system = new double[terms, terms + 1];
            for (int i = 0; i < terms; i++)
            {
                for (int j = 0; j < terms; j++)
                {
                    double sum = 0;
                    for (int k = 0; k < x.Rows; k++)
                    {
                        sum += (double)x[k, i] * x[k, j];
                    }
                    system[i, j] = sum;
                }
                double rhs = 0;
                for (int k = 0; k < x.Rows; k++)
                {
                    rhs += (double)x[k, i] * y[k, 0];
                }
                system[i, terms] = rhs;
            }

            for (int col = 0; col < terms; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < terms; row++)
                {
                    if (Math.Abs(system[row, col]) > Math.Abs(system[pivot, col]))
                    {
                        pivot = row;
                    }
                }
                if (Math.Abs(system[pivot, col]) < 1e-12)
                {
                    continue;
                }
                for (int j = col; j <= terms; j++)
                {
                    double swap = system[col, j];
                    system[col, j] = system[pivot, j];
                    system[pivot, j] = swap;
                }
                for (int row = 0; row < terms; row++)
                {
                    if (row == col)
                    {
                        continue;
                    }
                    double factor = system[row, col] / system[col, col];
                    for (int j = col; j <= terms; j++)
                    {
                        system[row, j] -= factor * system[col, j];
                    }
                }
            }

            for (int i = 0; i < terms; i++)
            {
                result[i, 0] = Math.Abs(system[i, i]) < 1e-12 ? 0f : (float)(system[i, terms] / system[i, i]);
            }
        }
    }
}
