using System;
using System.Runtime.InteropServices;

namespace Daltevo
{
    public partial class SparseSolver : IDisposable
    {
        // vars for a struct holding a pointer for a symmetric sparse matrix
        private unsafe C_sparse_matrixsym* m_spmatrix = null;
    }
}

/// <summary>
/// Opaque block the size of the native struct; only used through pointers, so the field is never
/// read here.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 80)]
internal struct C_sparse_matrixsym
{
    private long data;
}
