/*
 * Checks that disposing a nonlinear solver sets its arrays and objective delegate to null, and
 * that a second Dispose on it, or on each transform and least-squares object, does not throw.
 */
using Daltevo;
using Xunit;

public class DisposeTests
{
    [Fact]
    public void DisposeReleasesAndResetsAndTwiceIsSafe()
    {
        var solver = new C_nonlinearsolver
        {
            Solutionx = new double[2],
            ConsLowerx = new double[2],
            ConsUpperx = new double[2],
            FunctionValuey = new double[2],
            ObjectiveFunctionDelegate = (x, y) => { },
        };
        solver.Dispose();
        Assert.Null(solver.Solutionx);
        Assert.Null(solver.ConsLowerx);
        Assert.Null(solver.ConsUpperx);
        Assert.Null(solver.FunctionValuey);
        Assert.Null(solver.ObjectiveFunctionDelegate);
        // This call runs on the nulled fields, so Dispose must tolerate the state it leaves
        // behind.
        solver.Dispose();

        var objects = new System.IDisposable[] { new FFT1D(), new FFT2D(), new FFT3D(), new LSquares() };
        foreach (var o in objects)
        {
            o.Dispose();
            o.Dispose();
        }
    }
}
