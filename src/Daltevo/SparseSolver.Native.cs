using System;
using System.Runtime.InteropServices;

namespace Daltevo
{
    public partial class SparseSolver : IDisposable
    {
        // Initialize all C++ sparse matrix values to 0
        [DllImport("Talvinosolvers.dll")]
        private static extern unsafe void C_initialize(C_sparse_matrixsym* pspm, uint n);

        /// <summary>
        /// Sequential layout keeps the field order in memory as declared, index then value.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct S_entry
        {
            public uint index;
            public double value;
        }

        // jump to value relating to row, col
        [DllImport("Talvinosolvers.dll")]
        private static extern unsafe double* Get_Pointer_To_Value(C_sparse_matrixsym* pspm, uint row, uint col);

        // pointer to an existing value at row, col, or null
        [DllImport("Talvinosolvers.dll")]
        private static extern unsafe double* get_ptr_to_val(C_sparse_matrixsym* pspm, uint row, uint col);

        // get value as per indicated row, col
        [DllImport("Talvinosolvers.dll")]
        private static extern unsafe double C_getvalue(C_sparse_matrixsym* pspm, uint row, uint col);

        // Create sparse matrix
        [DllImport("Talvinosolvers.dll")]
        static unsafe extern C_sparse_matrixsym* sparse_M_New();

        // Build the sparse matrix structure
        [DllImport("Talvinosolvers.dll")]
        static unsafe extern void C_build_while_mapping(C_sparse_matrixsym* pspm);

        // Free the sparse matrix
        [DllImport("Talvinosolvers.dll")]
        static unsafe extern void sparse_M_Delete(C_sparse_matrixsym* pspm);

        // Solve matrix * x = b by pardiso; returns its error and its memory in KB
        [DllImport("Talvinosolvers.dll")]
        static unsafe extern int C_pardiso_solve(C_sparse_matrixsym* pspm, double* b, double* x, int msglvl, int* memory);

        // y = matrix * x
        [DllImport("Talvinosolvers.dll")]
        static unsafe extern void C_multiply(C_sparse_matrixsym* pspm, double* x, double* y);
    }
}
