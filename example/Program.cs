// Runs each part of the library once on small input and prints what came back.
using System;
using System.Collections.Generic;
using Daltevo;

// [[4, 1, 0], [1, 3, 1], [0, 1, 2]] x = (1, 2, 3), with x2 locked to 1.
foreach (bool direct in new[] { true, false })
{
    // Each pass builds the same system afresh, solving it directly the first time and by conjugate
    // gradients the second; using var disposes the solver at the end of each pass.
    using var solver = new SparseSolver();
    solver.Initialize(3);
    solver.SetValue(0, 0, 4);
    solver.SetValue(0, 1, 1);
    solver.SetValue(1, 1, 3);
    // Index (2, 1) reaches the same stored entry as (1, 2), as the tests show with (1, 0) adding
    // onto (0, 1), so each mirrored pair is given once.
    solver.AddValue(2, 1, 1);
    solver.SetValue(2, 2, 2);
    for (uint i = 0; i < 3; i++)
        solver.RightHandSide[i] = i + 1;
    // The solution keeps x2 at 1, as a locked variable does in the tests.
    solver.LockVariableValue(2, 1);
    solver.BuildSparseMatrix();
    // A return of 0 means success, while a singular matrix gives a nonzero code and one message.
    if (direct)
        Console.WriteLine("Pardiso returned " + solver.CallPardisoSolver() + ", using " + solver.SolverMemoryUsage + " KB");
    else
        solver.SolveByCG(10);
    Console.WriteLine("x = " + string.Join(", ", solver.Solution) + " " + string.Join("; ", solver.Messages));
}

using (var real = new C_eigensystemRSymD())
{
    // Row-major flat list with n = 2; its eigenvalues are 1 and 3.
    real.CalculateCompleteEigenSystem(new List<double> { 2, 1, 1, 2 }, 2);
    Console.WriteLine("Real symmetric [[2, 1], [1, 2]]: " + string.Join(", ", real.EigenValues));
}

using (var hermitian = new C_eigensystemHermD())
{
    hermitian.CalculateCompleteEigenSystem(new List<double> { 2, 0, 0, 2 }, new List<double> { 0, 1, -1, 0 }, 2);
    Console.WriteLine("Hermitian [[2, i], [-i, 2]]: " + string.Join(", ", hermitian.EigenValues));
}

using (var small = new C_eigensystemRSym3x3D())
{
    small.CalculateEigenSystem(4, 4, 6, 1, 0, 0);
    Console.WriteLine("3x3 [[4, 1, 0], [1, 4, 0], [0, 0, 6]]: " + string.Join(", ", small.EigenValues));
}

foreach (IDisposable created in new IDisposable[] { new FFT1D(), new FFT2D(), new FFT3D(), new C_nonlinearsolver(), new LSquares() })
{
    created.Dispose();
    Console.WriteLine(created.GetType().Name + " created and disposed");
}
