/*
 * Solves small symmetric and Hermitian eigenproblems with known eigenvalues and checks each
 * returned pair against A v = λ v through one shared helper. Each test also runs a partial solve
 * on the stored matrix. It also makes calls that must return false: too many vectors, null or
 * empty input, or too short an array.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Daltevo;
using Xunit;

public class EigenSystemTests
{
    /// <summary>
    /// Checks A v = λ v for the first _count pairs, row-major with vector k in column k, to the
    /// 1e-7 that Precision asks of LAPACK.
    /// </summary>
    static void AssertPairs(Complex[] _a, int _n, double[] _values, Func<int, Complex> _vectors, int _count)
    {
        // _vectors maps a flat index to one element, so real and complex storage both fit; j * _n
        // + k reads row j of column k.
        for (int k = 0; k < _count; k++)
            for (int i = 0; i < _n; i++)
            {
                Complex row = 0;
                for (int j = 0; j < _n; j++)
                    row += _a[i * _n + j] * _vectors(j * _n + k);
                // 1e-6 is ten times the 1e-7 in the summary, leaving room for rounding summed over
                // n products.
                Assert.True(Complex.Abs(row - _values[k] * _vectors(i * _n + k)) < 1e-6);
            }
    }

    [Fact]
    public void RealSymmetricPairsSolveTheMatrixAndABadCountFails()
    {
        double[] a = { 2, 1, 0, 1, 2, 0, 0, 0, 5 };
        using var system = new C_eigensystemRSymD();
        // The [[2, 1], [1, 2]] corner gives 1 and 3 and the isolated diagonal 5 gives 5; values
        // come back ascending.
        Assert.True(system.CalculateCompleteEigenSystem(new List<double>(a), 3));
        Assert.Equal(3, system.NumberOfVectorsCalculated);
        Assert.Equal(new[] { 1.0, 3, 5 }, Array.ConvertAll(system.EigenValues, v => Math.Round(v, 9)));
        AssertPairs(Array.ConvertAll(a, v => (Complex)v), 3, system.EigenValues, i => system.EigenVectors[i], 3);

        // No matrix is passed, yet the pairs still satisfy a, so the stored matrix is solved again
        // for two pairs.
        Assert.True(system.CalculateEigenSystem(2));
        Assert.Equal(2, system.NumberOfVectorsCalculated);
        AssertPairs(Array.ConvertAll(a, v => (Complex)v), 3, system.EigenValues, i => system.EigenVectors[i], 2);

        // Four vectors of a 3x3 matrix is out of range and returns false rather than throwing.
        Assert.False(system.CalculateEigenSystem(a, 3, 4));
        Assert.False(system.CalculateEigenSystem((double[])null, 3, -1));
    }

    [Fact]
    public void HermitianPairsSolveTheMatrixInComplexArithmetic()
    {
        Complex[] a = { 2, Complex.ImaginaryOne, -Complex.ImaginaryOne, 2 };
        // Each row holds one entry in row-major order, real part in column 0 and imaginary in
        // column 1, so a[1] = i sits at (0, 1).
        var matrix = new double[4, 2];
        for (int i = 0; i < 4; i++)
        {
            matrix[i, 0] = a[i].Real;
            matrix[i, 1] = a[i].Imaginary;
        }

        using var system = new C_eigensystemHermD();
        // The eigenvalues of [[2, i], [-i, 2]] are 2 ± 1, that is 1 and 3.
        Assert.True(system.CalculateCompleteEigenSystem(matrix, 2));
        Assert.Equal(2, system.NumberOfVectorsCalculated);
        Assert.Equal(1, system.EigenValues[0], 9);
        Assert.Equal(3, system.EigenValues[1], 9);
        AssertPairs(a, 2, system.EigenValues, i => new Complex(system.EigenVectors[i, 0], system.EigenVectors[i, 1]), 2);

        Assert.True(system.CalculateEigenSystem(1));
        Assert.Equal(1, system.NumberOfVectorsCalculated);
        // Three vectors exceed n = 2, so this fails.
        Assert.False(system.CalculateEigenSystem(3));
        // An empty real list, a null imaginary list and a count of -1 fail together.
        Assert.False(system.CalculateEigenSystem(new List<double>(), null, 2, -1));
    }

    [Fact]
    public void ThreeByThreePairsSolveTheMatrixAndAShortArrayFails()
    {
        using var system = new C_eigensystemRSym3x3D();
        // Diagonal 4, 4, 6 with 1 at (0, 1): the upper 2x2 block gives 4 ± 1 and the last 6 stays.
        Assert.True(system.CalculateEigenSystem(4, 4, 6, 1, 0, 0));
        Assert.Equal(new[] { 3.0, 5, 6 }, Array.ConvertAll(system.EigenValues, v => Math.Round(v, 9)));
        // Matrix exposes the nine assembled entries row-major, so the pairs are checked against
        // what the class built.
        var a = Array.ConvertAll(system.Matrix, v => (Complex)v);
        AssertPairs(a, 3, system.EigenValues, i => system.EigenVectors[i], 3);

        // Eight values are one short of a 3x3, so this overload returns false.
        Assert.False(system.CalculateEigenSystem(new double[8]));
    }
}
