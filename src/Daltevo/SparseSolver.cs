using System;
using System.Collections.Generic;
using System.Linq;

namespace Daltevo
{
    /// <interface type="user" name="SparseSolver"> SparseSolver Class <summary> This is the solver class. This is where the functionality of the solver is based on. This is used for solving matrices. </summary> </interface>
    public partial class SparseSolver : IDisposable
    {

        // vars for the known and unkown vectors
        public double[] RightHandSide = null, Solution = null;

        
        /// <summary>
        /// Size of the last Initialize call; a change in it is what makes Initialize allocate new
        /// arrays.
        /// </summary>
        private int NumberOfXs = 0;
        
        /// <summary>
        /// The native matrix is created here, so every instance owns native memory until Dispose
        /// runs.
        /// </summary>
        public unsafe SparseSolver()
        {
            m_spmatrix = sparse_M_New();

            RightHandSide = null;
            Solution = null;
            this.NumberOfXs = 0;
            this.GradientCallbackDelegate = null;
            this.Messages = new List<string>();
        }

        private void OnDestroy()
        {
            OnNativeFree();
        }

        /// <summary> Frees the native matrix; a second call does nothing. </summary>
        private unsafe void OnNativeFree()
        {
            sparse_M_Delete(m_spmatrix);
            m_spmatrix = null;
        }

        /// <summary> Initialize </summary>
        /// <param name="_NumberOfXs"> Number of variables </param>
        public unsafe void Initialize(int _NumberOfXs)
        {
            // The arrays are only reallocated when the size changes; calling again with the same
            // size reuses them and the loop below zeroes them.
            if (this.NumberOfXs != _NumberOfXs)
            {
                this.NumberOfXs = _NumberOfXs;
                Solution = new double[_NumberOfXs];
                RightHandSide = new double[_NumberOfXs];
            }

            // The native matrix is reset on every call, even when the size is unchanged.
            C_initialize(m_spmatrix, (uint)this.NumberOfXs);

            for (int i = 0; i < this.NumberOfXs; i++)
            {
                Solution[i] = 0;
                RightHandSide[i] = 0;
            }
        }

        /// <summary> Lock Variable Values: Row = _i, Value _d </summary>
        /// <param name="_i"> variable    </param>
        /// <param name="_d"> Value       </param>
        /// <param name="_rowvalues"> LinkedList Value </param>
        public unsafe void LockVariableValue(uint _i, double _d, ref LinkedList<Daltevo.S_entry> _rowvalues)
         {
            // Before Initialize there are no arrays, so locking a variable does nothing.
            if (Solution == null)
                return;

            double dVal;
            Daltevo.S_entry rowVal = new Daltevo.S_entry();
            rowVal.value = 0;
            rowVal.index = 0;

            // Moves column _i times _d to the right-hand side and clears it from the matrix: with
            // entry 2 at row 3 and _d = 5, RightHandSide[3] drops by 10 and entry (3, _i) becomes 0.
            for (uint jj = 0; jj < NumberOfXs; jj++)
            {
                dVal = C_getvalue(m_spmatrix, rowVal.index, _i);
                rowVal.value = dVal;
                if (dVal != 0)
                {
                    RightHandSide[rowVal.index] = RightHandSide[rowVal.index] - dVal * _d;
                    *get_ptr_to_val(m_spmatrix, rowVal.index, _i) = 0;
                    // S_entry is a struct, so each AddLast stores the current index and value, not
                    // a shared reference.
                    _rowvalues.AddLast(rowVal);
                }

                rowVal.index = rowVal.index + 1;
            }

            // The diagonal becomes 1 and the right-hand side below becomes _d, so the solved row
            // gives x[_i] = _d.
            var dPr = Get_Pointer_To_Value(m_spmatrix, _i, _i);

            if (dPr != null)
            {
                *dPr = 1;
            }

            // This must come after the loop, which also subtracted the diagonal term from this
            // row.
            RightHandSide[_i] = _d;
        }

        /// <summary> Lock Variable Values: Row = _i, Value _d </summary>
        /// <param name="_i"> variable    </param>
        /// <param name="_d"> Value       </param>
        public unsafe void LockVariableValue(uint _i, double _d)
        {
            if (Solution == null)
                return;

            // Same as the overload above, but the removed column entries are not recorded.
            for (uint j = 0; j < NumberOfXs; j++)
            {
                RightHandSide[j] -= C_getvalue(m_spmatrix, j, _i) * _d;
                double* dCol = get_ptr_to_val(m_spmatrix, j, _i);
                if (dCol != null)
                    *dCol = 0;
            }

            var dPr = Get_Pointer_To_Value(m_spmatrix, _i, _i);

            if (dPr != null)
            {
                *dPr = 1;
            }

            RightHandSide[_i] = _d;
        }

        /// <summary> Lock Variable Values: pass controlled magnitude </summary>
        /// <param name="_i"> Variable    </param>
        /// <param name="_d"> Value       </param>
        /// <param name="_mag"> Magnitude </param>
        public unsafe void LockVariableValueFast(uint _i, double _d, double _mag)
        {
            if (Solution == null)
                return;

            // A zero magnitude leaves the diagonal untouched and only reads it.
            if (_mag == 0)
                C_getvalue(m_spmatrix, _i, _i);
            else
            {
                // Scales the diagonal instead of clearing the column: with _mag = 1e6 and _d = 2
                // the row reads 1e6 x = 2e6, so x = 2.
                var dPr = Get_Pointer_To_Value(m_spmatrix, _i, _i);
                if (dPr != null)
                    *dPr = _mag;
            }

            RightHandSide[_i] = _d * _mag;
        }

        /// <summary> Get value from C++ matrix. </summary>
        /// <returns> 'double'      </returns>
        /// <param name="i"> Row     </param>
        /// <param name="j"> Column  </param>
        public unsafe double GetValue(uint i, uint j)
        {
            // Uses the lookup that does not add an entry, so a missing entry reads as 0.
            double* dPtr = get_ptr_to_val(m_spmatrix, i, j);
            if (dPtr == null)
                return 0;

            return *dPtr;
        }

        /// <summary> Set value to C++ matrix. </summary>
        /// <param name="_i"> Row     </param>
        /// <param name="_j"> Column  </param>
        /// <param name="_d"> Value   </param>
        public unsafe void SetValue(uint _i, uint _j, double _d)
        {
            // A zero value only reads the entry, so writing 0 neither stores nor clears anything.
            if (_d == 0)
                C_getvalue(m_spmatrix, _i, _j);
            else
            {
                var dPtr = Get_Pointer_To_Value(m_spmatrix, _i, _j);
                if (dPtr != null)
                    *dPtr = _d;
            }

        }

        /// <summary> Add value to C++ matrix. </summary>
        /// <param name="_i"> Row     </param>
        /// <param name="_j"> Column  </param>
        /// <param name="_d"> Value   </param>
        public unsafe void AddValue(uint _i, uint _j, double _d)
        {
            // Adding 0 is skipped, so no entry is touched for zero contributions.
            if (_d != 0)
            {
                var dPtr = Get_Pointer_To_Value(m_spmatrix, _i, _j);
                if (dPtr != null)
                    *dPtr += _d;
            }

        }

        /// <summary> Multiply value to C++ matrix. </summary>
        /// <param name="_i"> Row     </param>
        /// <param name="_j"> Column  </param>
        /// <param name="_d"> Value   </param>
        public unsafe void MultiplyValue(uint _i, uint _j, double _d)
        {
            // Multiplying by 0 only reads the entry and does not scale the stored value.
            if (_d == 0)
                C_getvalue(m_spmatrix, _i, _j);
            else
            {
                // Only entries that already exist are scaled; a missing entry stays missing.
                var dPtr = get_ptr_to_val(m_spmatrix, _i, _j);
                if (dPtr != null)
                    *dPtr *= _d;
            }
        }

        /// <summary> BuildSparseMatrix </summary>
        public unsafe void BuildSparseMatrix()
        {
            C_build_while_mapping(m_spmatrix);
        }

        /// <summary> Call Pardiso solver </summary>
        /// <returns> 'int'     </returns>
        public int CallPardisoSolver()
        {
            return CallPardisoSolver(false);
        }

        /// <summary> Call Pardiso solver: solves matrix · Solution = RightHandSide. </summary>
        /// <returns> pardiso's error, 0 when solved </returns>
        /// <param name="_statistics"> true prints pardiso's statistics (msglvl 1) </param>
        public unsafe int CallPardisoSolver(bool _statistics)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            int memory = 0;
            int error;

            fixed (double* pB = RightHandSide, pX = Solution)
                error = C_pardiso_solve(m_spmatrix, pB, pX, _statistics ? 1 : 0, &memory);

            RunTime = watch.Elapsed.TotalSeconds;
            SolverMemoryUsage = memory;
            if (error != 0)
                Messages.Add("Pardiso solver failed with error " + error);

            return error;
        }

        /// <interface type="methodpublic" name="SolveByCG">Summary of SolveByCG method</interface>
        /// <summary> Solve by Conjugate Gradient. Parameters are constraint iterations. </summary>
        /// <param name="_iter"> nbr of constraint iterations </param>
        public void SolveByCG(int _iter)
        {
            SolveByCG(_iter, true);
        }

        /// <summary>
        /// Solve by Conjugate Gradient from the current Solution, for at most _iter iterations or
        /// until the residual is 1e-10 of the right-hand side.
        /// </summary>
        /// <param name="_iter"> nbr of constraint iterations </param>
        /// <param name="_precondition"> true scales by the inverse diagonal (Jacobi) </param>
        public unsafe void SolveByCG(int _iter, bool _precondition)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            int n = NumberOfXs;
            double[] r = new double[n], z = new double[n], p = new double[n], q = new double[n], d = new double[n];

            for (uint i = 0; i < n; i++)
            {
                double dDiag = C_getvalue(m_spmatrix, i, i);
                d[i] = _precondition && dDiag != 0 ? 1 / dDiag : 1;
            }

            Multiply(Solution, r);
            for (int i = 0; i < n; i++)
            {
                r[i] = RightHandSide[i] - r[i];
                p[i] = z[i] = d[i] * r[i];
            }

            double bNorm = Math.Max(Math.Sqrt(Dot(RightHandSide, RightHandSide)), double.Epsilon);
            double rz = Dot(r, z), residual = Math.Sqrt(Dot(r, r)) / bNorm;
            int k = 0;
            while (residual > 1e-10 && k < _iter)
            {
                Multiply(p, q);
                double alpha = rz / Dot(p, q);
                for (int i = 0; i < n; i++)
                {
                    Solution[i] += alpha * p[i];
                    r[i] -= alpha * q[i];
                    z[i] = d[i] * r[i];
                }

                k++;
                residual = Math.Sqrt(Dot(r, r)) / bNorm;
                GradientCallbackDelegate?.Invoke(this);

                double rzNew = Dot(r, z);
                for (int i = 0; i < n; i++)
                    p[i] = z[i] + rzNew / rz * p[i];
                rz = rzNew;
            }

            RunTime = watch.Elapsed.TotalSeconds;
            Messages.Add((residual > 1e-10 ? "CG stopped at its limit of " + _iter + " iterations" : "CG converged in " + k + " iterations") + ", relative residual " + residual);
        }

        private unsafe void Multiply(double[] _x, double[] _y)
        {
            fixed (double* pX = _x, pY = _y)
                C_multiply(m_spmatrix, pX, pY);
        }

        private static double Dot(double[] _a, double[] _b)
        {
            return _a.Zip(_b, (a, b) => a * b).Sum();
        }

        /// <summary> Dispose / Finalizer </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected unsafe virtual void Dispose(bool disposing)
        {
            // Both paths free the native memory, so the finalizer path frees it too.
            if (disposing)
            {
                OnNativeFree();

            }
            else
            {
                OnNativeFree();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // The native memory is already freed, so finalization is not needed.
            GC.SuppressFinalize(this);
        }
    }

}
