/*
 * Exercises the sparse solver end to end. It covers entry assembly under the rules for zeros,
 * out-of-range and mirrored indices, locking variables by three routes, the direct Pardiso solve
 * on an indefinite and a singular matrix, and conjugate gradients with and without
 * preconditioning. Assemble builds each system from the upper triangle of a full row-major matrix,
 * and AssertSolves multiplies the full matrix back against the solution.
 */
using System;
using System.Collections.Generic;
using Daltevo;
using Xunit;

public class SparseSolverTests
{
    /// <summary> A built solver holding the upper triangle of a row-major symmetric matrix and b. </summary>
    static SparseSolver Assemble(double[] _a, params double[] _b)
    {
        var solver = new SparseSolver();
        solver.Initialize(_b.Length);
        for (uint i = 0; i < _b.Length; i++)
        {
            solver.RightHandSide[i] = _b[i];
            // Starting j at i stores the diagonal and upper triangle only; since (i, j) and (j, i)
            // reach one entry, also adding the lower half would double each off-diagonal.
            for (uint j = i; j < _b.Length; j++)
                solver.AddValue(i, j, _a[i * _b.Length + j]);
        }
        solver.BuildSparseMatrix();
        return solver;
    }

    static void AssertSolves(double[] _a, double[] _b, double[] _x)
    {
        for (int i = 0; i < _b.Length; i++)
        {
            double row = 0;
            for (int j = 0; j < _b.Length; j++)
                row += _a[i * _b.Length + j] * _x[j];
            // The full matrix is used here, so a lost mirrored entry would show up as a residual.
            Assert.Equal(_b[i], row, 8);
        }
    }

    [Fact]
    public void AssembledValuesReadBackUnderTheZeroRules()
    {
        using var solver = new SparseSolver();
        solver.Initialize(3);
        solver.SetValue(0, 1, 4);
        solver.AddValue(1, 0, 1);
        // (1, 0) adds onto the 4 set at (0, 1), since both orders name one entry: 4 + 1 = 5.
        Assert.Equal(5, solver.GetValue(0, 1));
        solver.MultiplyValue(1, 0, 2);
        // Scaling through the mirrored index changes that same entry: 5 x 2 = 10.
        Assert.Equal(10, solver.GetValue(1, 0));

        // Writing or multiplying by 0 leaves the entry; a missing entry is not scaled into being.
        solver.SetValue(0, 1, 0);
        solver.MultiplyValue(0, 1, 0);
        solver.MultiplyValue(2, 1, 3);
        // Both the zero write and the multiply by 0 were skipped, so the 10 survives.
        Assert.Equal(10, solver.GetValue(0, 1));
        // (2, 1) was never stored, so scaling it by 3 created nothing and it reads back as 0.
        Assert.Equal(0, solver.GetValue(2, 1));

        // An index outside n x n is ignored.
        solver.SetValue(0, 3, 7);
        solver.AddValue(3, 3, 7);
        Assert.Equal(0, solver.GetValue(0, 3));

        solver.Initialize(3);
        // Initialize clears what was assembled, so a reused solver starts empty.
        Assert.Equal(0, solver.GetValue(0, 1));
    }

    [Fact]
    public void LockedVariablesKeepTheirValueAndTheRestSolves()
    {
        double[] a = { 2, 1, 1, 2 };

        using var listed = Assemble(a, 0, 0);
        var column = new LinkedList<S_entry>();
        // With [[2, 1], [1, 2]] and b = 0, fixing x0 = 1 leaves 2 x1 = -1, so x1 = -0.5; the list
        // receives column 0 of A as (0, 2) and (1, 1).
        listed.LockVariableValue(0, 1, ref column);
        Assert.Equal(new[] { new S_entry(0, 2), new S_entry(1, 1) }, column);
        Assert.Equal(0, listed.CallPardisoSolver());
        // The two routes above are compared exactly.
        Assert.Equal(new[] { 1, -0.5 }, listed.Solution);

        using var plain = Assemble(a, 0, 0);
        plain.LockVariableValue(0, 1);
        plain.CallPardisoSolver();
        Assert.Equal(new[] { 1, -0.5 }, plain.Solution);

        using var fast = Assemble(a, 0, 0);
        // This route is checked only to eight places.
        fast.LockVariableValueFast(0, 1, 1e10);
        fast.CallPardisoSolver();
        Assert.Equal(1, fast.Solution[0], 8);
        Assert.Equal(-0.5, fast.Solution[1], 8);
    }

    [Fact]
    public void PardisoSolvesAnIndefiniteSystemAndReportsASingularOne()
    {
        // The diagonal 1, 1, -1 has both signs, so the matrix is indefinite; its determinant is
        // -6, so x is unique.
        double[] a = { 1, 2, 0, 2, 1, 3, 0, 3, -1 };
        double[] b = { 1, 2, 3 };
        using var solver = Assemble(a, b);
        Assert.Equal(0, solver.CallPardisoSolver());
        AssertSolves(a, b, solver.Solution);
        Assert.True(solver.SolverMemoryUsage > 0);
        Assert.True(solver.RunTime >= 0);
        Assert.Empty(solver.Messages);

        // [[1, 1], [1, 1]] has determinant 0.
        using var singular = Assemble(new double[] { 1, 1, 1, 1 }, 1, 2);
        Assert.NotEqual(0, singular.CallPardisoSolver());
        Assert.Single(singular.Messages);
    }

    [Fact]
    public void ConjugateGradientsSolveWithAndWithoutPreconditionerAndTellWhenStopped()
    {
        // Diagonally dominant with a positive diagonal (4 > 1, 3 > 2, 100 > 1), so the matrix is
        // symmetric positive definite, as CG needs.
        double[] a = { 4, 1, 0, 1, 3, 1, 0, 1, 100 };
        double[] b = { 1, 2, 3 };
        foreach (bool precondition in new[] { false, true })
        {
            using var solver = Assemble(a, b);
            int calls = 0;
            // The callback counts iterations, which must match the number in the message.
            solver.GradientCallbackDelegate = s => calls++;
            solver.SolveByCG(10, precondition);
            AssertSolves(a, b, solver.Solution);
            Assert.Matches("^CG converged in " + calls + " iterations", Assert.Single(solver.Messages));
            // In exact arithmetic CG finishes an n = 3 system in at most three steps.
            Assert.InRange(calls, 1, 3);
        }

        using var limited = Assemble(a, b);
        // One iteration does not reach convergence here, so the message reports the limit instead.
        limited.SolveByCG(1);
        Assert.StartsWith("CG stopped at its limit of 1 iterations", Assert.Single(limited.Messages));
    }
}
