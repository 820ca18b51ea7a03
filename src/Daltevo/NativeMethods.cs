global using mkl_double_complex = Daltevo._MKL_Complex16;

using System;
using System.Runtime.InteropServices;

namespace Daltevo
{
    /// <summary>
    /// The module's native functions: native memory, the release of a LeastSquares block, and the
    /// LAPACKE functions the eigen systems call.
    /// </summary>
    internal static unsafe class NativeMethods
    {
        public const int LAPACK_ROW_MAJOR = 101;

        /// <summary> Native memory of _bytes bytes, freed by delete. </summary>
        public static void* @new(ulong _bytes)
        {
            return NativeMemory.Alloc((nuint)_bytes);
        }

        public static void delete(void* _p)
        {
            NativeMemory.Free(_p);
        }

        /// <summary>
        /// Releases what a LeastSquares block holds; nothing in the library fills one, so a block
        /// holds nothing of its own here and delete frees it whole.
        /// </summary>
        public static void ReleaseLeastSquares(LeastSquares* _fit)
        {
        }

        [DllImport("lapacke")]
        public static extern int LAPACKE_dsyevr_work(int matrix_layout, byte jobz, byte range, byte uplo, int n,
            double* a, int lda, double vl, double vu, int il, int iu, double abstol, int* m, double* w, double* z,
            int ldz, int* isuppz, double* work, int lwork, int* iwork, int liwork);

        [DllImport("lapacke")]
        public static extern int LAPACKE_zheevr_work(int matrix_layout, byte jobz, byte range, byte uplo, int n,
            _MKL_Complex16* a, int lda, double vl, double vu, int il, int iu, double abstol, int* m, double* w,
            _MKL_Complex16* z, int ldz, int* isuppz, _MKL_Complex16* work, int lwork, double* rwork, int lrwork,
            int* iwork, int liwork);
    }

    /// <summary> A complex double, real then imaginary; mkl_double_complex is its other name. </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct _MKL_Complex16
    {
        public double real;
        public double imag;
    }

    /// <summary> Opaque native transform descriptor, only used through pointers. </summary>
    internal struct DFTI_DESCRIPTOR
    {
    }

    /// <summary> Opaque native least-squares block, only used through pointers. </summary>
    internal struct LeastSquares
    {
    }
}
