/*
 * Public solver state: SolveByCG invokes the callback after each iteration, and solves record run
 * time in seconds, messages and Pardiso memory.
 */
using System;
using System.Collections.Generic;

namespace Daltevo
{
    public partial class SparseSolver : IDisposable
    {
        public delegate void GradientCallback(SparseSolver Solver);

        public GradientCallback GradientCallbackDelegate;
        public int SolverMemoryUsage;
        public List<string> Messages;
        public double RunTime;
    }
}
