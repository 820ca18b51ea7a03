/*
 * Finds eigenvalues and eigenvectors of a complex Hermitian matrix with LAPACK's zheevr. Dimension
 * or a Calculate overload sizes Matrix and EigenVectors as n*n rows of (real, imaginary) pairs in
 * row-major order, and EigenValues as n doubles. The Calculate overloads copy input into Matrix,
 * and ComputeEigenVectors then solves a clone of it. The native buffers (isuppz and the three work
 * arrays) live between calls: Create replaces them only when the dimension changes, and the work
 * arrays grow to the sizes LAPACK's query reports. Clear, run by Dispose and by a change of
 * dimension, frees every native buffer and nulls the managed arrays.
 */
using System;

using System.Collections.Generic;

using System.Runtime.ExceptionServices;

using System.Runtime.InteropServices;


namespace Daltevo

{

    public partial class C_eigensystemHermD : IDisposable

    {

        private int m_n;

        private int m_numberofvectors;



        /// <summary>
        /// Native array of 2*n ints that zheevr fills with the support (first and last nonzero
        /// index) of each eigenvector. It is allocated in Create and freed in Clear.
        /// </summary>
        unsafe private Int32* isuppz;



        /// <summary>
        /// Multiplies an element count by the element size for a native allocation, giving
        /// ulong.MaxValue instead of wrapping when the product would overflow. For example, 6 ints
        /// of 4 bytes gives 24.
        /// </summary>
        private static ulong ByteCount(int count, ulong elementSize)

        {

            ulong n = (ulong)count;

            return n <= ulong.MaxValue / elementSize ? n * elementSize : ulong.MaxValue;

        }



        /// <summary>
        /// Zeroing m_n means the next Create with any other size rebuilds everything. Each pointer
        /// is nulled after it is freed, so a repeated call frees nothing twice.
        /// </summary>
        unsafe void Clear()

        {

            m_n = 0;



            m_numberofvectors = 0;



            Matrix = null;

            EigenVectors = null;

            EigenValues = null;



            // work arrays

            if (isuppz != null)

            {

                NativeMethods.delete(isuppz);

                isuppz = null;

            }



            ClearWorkArrays();

        }
        /// <summary>
        /// Rebuilds only when the size changes, so asking again for the current dimension keeps the
        /// arrays, their contents and the grown work buffers. For n = 3, Matrix and EigenVectors
        /// each get 9 rows of two doubles, EigenValues gets 3 and isuppz gets 6 ints. The work
        /// arrays are left for InitWorkArrays.
        /// </summary>
        unsafe private void Create(int _n)

        {

            if (m_n != _n)

            {

                Clear();



                m_n = _n;



                Matrix = new double[m_n * m_n, 2];



                EigenVectors = new double[m_n * m_n, 2];

                EigenValues = new double[m_n];



                isuppz = (Int32*)NativeMethods.@new(ByteCount(2 * m_n, sizeof(Int32)));

            }
        }
        unsafe private int ComputeAllEigenVectors()

        {

            return ComputeEigenVectors(-1);

        }
        /// <summary>
        /// LAPACK's zheevr on a copy of Matrix, so Matrix stays as it is: -1 computes all pairs,
        /// k from 1 to n the k smallest. Returns LAPACK's info, 0 on success.
        /// </summary>
        unsafe private int ComputeEigenVectors(int _numberofvectors)
        {
            // For example, with n = 4 and a count of 2, range 'I' with il = 1 and iu = 2 returns
            // the two smallest eigenvalues in ascending order, together with their vectors.
            byte range = (byte)(_numberofvectors == -1 ? 'A' : 'I');
            // zheevr overwrites the triangle of the input it reads, so solving a clone lets the
            // same Matrix be solved again, for instance with another count.
            double[,] a = (double[,])Matrix?.Clone();
            int m = 0;
            int info;

            InitWorkArrays();

            // Pinning gives LAPACK fixed addresses. A double[n*n, 2] lies in memory as real,
            // imaginary, real, …, which is read as n*n complex values in row-major order.
            fixed (double* pa = a, pw = EigenValues, pz = EigenVectors)
            {
                // Size query first, then the solve with work arrays of the sizes it gave.
                info = NativeMethods.LAPACKE_zheevr_work(NativeMethods.LAPACK_ROW_MAJOR, (byte)'V', range, (byte)'U', m_n,
                    (_MKL_Complex16*)pa, m_n, 0, 0, 1, _numberofvectors, Precision, &m, pw, (_MKL_Complex16*)pz, m_n,
                    isuppz, m_work, -1, m_rwork, -1, m_iwork, -1);

                if (info == 0)
                {
                    // The query leaves each optimal length in the first element of its work array,
                    // held in the real part for the complex array. UpdateWorkArrays makes each
                    // buffer at least that long before the real solve uses them.
                    UpdateWorkArrays((int)m_work[0].real, (int)m_rwork[0], m_iwork[0]);

                    info = NativeMethods.LAPACKE_zheevr_work(NativeMethods.LAPACK_ROW_MAJOR, (byte)'V', range, (byte)'U', m_n,
                        (_MKL_Complex16*)pa, m_n, 0, 0, 1, _numberofvectors, Precision, &m, pw, (_MKL_Complex16*)pz,
                        m_n, isuppz, m_work, m_lwork, m_rwork, m_lrwork, m_iwork, m_liwork);
                }
            }

            // m starts at 0, so if LAPACK never reports a count, NumberOfVectorsCalculated reads
            // 0.
            m_numberofvectors = m;

            return info;
        }

        /// <summary>
        /// Allocates 5-element starting buffers only when m_work is null, so buffers grown by
        /// earlier solves are reused. The query writes only the first element of each.
        /// </summary>
        unsafe void InitWorkArrays()

        {

            if (m_work == null)

            {

                m_lwork = 5;

                m_lrwork = 5;

                m_liwork = 5;

                m_work = (_MKL_Complex16*)NativeMethods.@new(ByteCount(m_lwork, (ulong)sizeof(_MKL_Complex16)));

                m_rwork = (double*)NativeMethods.@new(ByteCount(m_lrwork, sizeof(double)));

                m_iwork = (Int32*)NativeMethods.@new(ByteCount(m_liwork, sizeof(Int32)));

            }

        }
        unsafe void ClearWorkArrays()

        {

            if (m_work != null)

                NativeMethods.delete(m_work);

            if (m_rwork != null)

                NativeMethods.delete(m_rwork);

            if (m_iwork != null)

                NativeMethods.delete(m_iwork);



            m_work = null;

            m_rwork = null;

            m_iwork = null;

            m_lwork = 0;

            m_lrwork = 0;

            m_liwork = 0;

        }
        /// <summary>
        /// Each buffer is replaced by a fresh one of the requested length when that length is at
        /// least the current one, and kept otherwise. For example, with m_lwork = 5 a request of 66
        /// reallocates to 66, and a later request of 40 keeps 66. Old contents are not carried
        /// over.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private unsafe Boolean UpdateWorkArrays(int _lwork, int _lrwork, int _liwork)

        {

            if (m_work == null)

                InitWorkArrays();



            if (m_lwork <= _lwork)

            {

                m_lwork = _lwork;



                NativeMethods.delete(m_work);

                m_work = (_MKL_Complex16*)NativeMethods.@new(ByteCount(m_lwork, (ulong)sizeof(_MKL_Complex16)));

            }



            if (m_lrwork <= _lrwork)

            {

                m_lrwork = _lrwork;



                NativeMethods.delete(m_rwork);

                m_rwork = (double*)NativeMethods.@new(ByteCount(m_lrwork, sizeof(double)));

            }



            if (m_liwork <= _liwork)

            {

                m_liwork = _liwork;



                NativeMethods.delete(m_iwork);

                m_iwork = (Int32*)NativeMethods.@new(ByteCount(m_liwork, sizeof(Int32)));

            }



            // All three pointers must be non-null for success; otherwise all are freed, nulled and
            // sizes zeroed.
            if (m_work != null && m_rwork != null && m_iwork != null)

                return true;



            if (m_work != null)

                NativeMethods.delete(m_work);

            if (m_rwork != null)

                NativeMethods.delete(m_rwork);

            if (m_iwork != null)

                NativeMethods.delete(m_iwork);



            m_work = null;

            m_rwork = null;

            m_iwork = null;

            m_lwork = 0;

            m_lrwork = 0;

            m_liwork = 0;



            return false;

        }

        /// <summary>
        /// Element counts of the three work buffers. They follow each allocation and are zeroed
        /// whenever the buffers are freed.
        /// </summary>
        private unsafe int m_lwork;

        private unsafe int m_liwork;

        private unsafe int m_lrwork;

        private unsafe _MKL_Complex16* m_work;

        private unsafe Int32* m_iwork;

        private unsafe double* m_rwork;

        /// <summary>
        /// Leaves Dimension at 0 and every array null. Dimension or a Calculate overload taking a
        /// matrix must size the object before the no-argument overloads have anything to solve.
        /// Precision is passed to zheevr as its absolute tolerance.
        /// </summary>
        public unsafe C_eigensystemHermD()

        {

            Precision = 1e-7;



            m_n = 0;

            m_numberofvectors = 0;



            Matrix = null;

            EigenVectors = null;

            EigenValues = null;



            m_lwork = 0;

            m_liwork = 0;

            m_work = null;

            m_iwork = null;

        }


        /// <summary>
        /// After a successful solve this equals n for range 'A' and the requested count for range
        /// 'I'.
        /// </summary>
        public int NumberOfVectorsCalculated
        {

            get
            {

                return m_numberofvectors;

            }

        }

        /// <summary>
        /// Row r*n + c holds element (r, c) as [real, imaginary]. The solve reads only the upper
        /// triangle, where c &gt;= r.
        /// </summary>
        public double[,] Matrix;

        /// <summary>
        /// Same layout as Matrix. Column j holds the eigenvector of EigenValues[j], for j below
        /// NumberOfVectorsCalculated.
        /// </summary>
        public double[,] EigenVectors;

        public double[] EigenValues;



        public double Precision;



        /// <summary>
        /// Setting a new value discards every array and native buffer through Clear and allocates
        /// fresh zeroed arrays. Setting the current value changes nothing.
        /// </summary>
        public int Dimension
        {

            get
            {

                return m_n;

            }

            set
            {

                Create(value);

            }

        }

        /// <summary>
        /// Both branches run Clear, so either kind of call ends in the same state.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]

        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)

        {

            if (disposing)

            {

                Clear();

                return;

            }



            Clear();

        }

    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

        /// <summary>
        /// A count of -1 selects range 'A', so every eigenpair is computed.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateCompleteEigenSystem(List<double> _real, List<double> _imag, int dimensions)

        {

            return CalculateEigenSystem(_real, _imag, dimensions, -1);

        }

        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateCompleteEigenSystem(double[,] _matrix, int dimensions)

        {

            return CalculateEigenSystem(_matrix, dimensions, -1);

        }

        /// <summary>
        /// Solves Matrix as it stands, so Dimension must be set and Matrix filled first.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateCompleteEigenSystem()

        {

            return ComputeEigenVectors(-1) == 0;

        }

        /// <summary>
        /// Entry i of the lists goes to Matrix row i, which is element (i / n, i % n). For n = 2,
        /// entry 1 is row 0, column 1. _real may hold at most n*n values, and _imag at least as
        /// many as _real. Rows past the end of the lists keep their previous values, which are zero
        /// after a change of dimension. Returns false for a null list or a nonzero LAPACK info.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateEigenSystem(List<double> _real, List<double> _imag, int dimensions, int _numberofvectors)

        {

            if (_real != null && _imag != null)

            {

                Create(dimensions);



                Int32 i = 0;

                if (0 < _real.Count)

                {

                    do
                    {

                        Matrix[i, 0] = _real[i];

                        Matrix[i, 1] = _imag[i];
                        i = i + 1;

                    } while (i < _real.Count);

                }



                return ComputeEigenVectors(_numberofvectors) == 0;

            }



            return false;

        }

        /// <summary>
        /// Copies columns 0 and 1 of each row, so _matrix uses the same n*n-by-2 layout as Matrix,
        /// and its row count may not exceed n*n.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateEigenSystem(double[,] _matrix, int dimensions, int _numberofvectors)

        {

            if (_matrix == null)

                return false;



            Create(dimensions);



            Int32 i = 0;

            if (0 < _matrix.GetLength(0))

            {

                do
                {

                    Matrix[i, 0] = _matrix[i, 0];

                    Matrix[i, 1] = _matrix[i, 1];
                    i = i + 1;

                } while (i < _matrix.GetLength(0));

            }



            return ComputeEigenVectors(_numberofvectors) == 0;

        }

        /// <summary>
        /// Solves the current Matrix for the given count without loading new input.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateEigenSystem(int _numberofvectors)

        {

            return ComputeEigenVectors(_numberofvectors) == 0;

        }

    }

}
