/*
 * Finds eigenvalues and eigenvectors of a real symmetric n x n matrix with LAPACK's dsyevr.
 * Dimension or a Calculate overload sizes Matrix and EigenVectors as flat row-major arrays of n*n
 * doubles, and EigenValues as n doubles. The Calculate overloads copy input into Matrix, and
 * ComputeEigenVectors solves a clone of it, either for all pairs or for the k smallest. isuppz and
 * the two work buffers are kept between solves: Create replaces isuppz only when n changes, and
 * the work buffers grow to LAPACK's reported sizes. Clear, run by Dispose and by a change of
 * dimension, frees them all and nulls the arrays.
 */
using System;

using System.Collections.Generic;

using System.Runtime.ExceptionServices;

using System.Runtime.InteropServices;


namespace Daltevo

{

    public partial class C_eigensystemRSymD : IDisposable

    {

        /// <summary>
        /// m_n mirrors Dimension and sizes every array. m_numberofvectors holds the count from the
        /// last solve.
        /// </summary>
        private int m_n;
        private int m_numberofvectors;

        /// <summary>
        /// 2*n ints that dsyevr fills with the first and last nonzero index of each eigenvector.
        /// </summary>
        unsafe private Int32* isuppz;



        /// <summary>
        /// Byte size of count elements, clamped to ulong.MaxValue where the product would overflow.
        /// For example, 8 ints give 32 bytes.
        /// </summary>
        private static ulong ByteCount(int count, ulong elementSize)

        {

            ulong n = (ulong)count;

            return n <= ulong.MaxValue / elementSize ? n * elementSize : ulong.MaxValue;

        }



        /// <summary>
        /// m_n is reset to 0, so Create with any other size rebuilds everything. Nulling each freed
        /// pointer makes a repeat call free nothing twice.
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
        /// Only a change of size rebuilds. For n = 4, Matrix and EigenVectors get 16 doubles each,
        /// EigenValues 4 and isuppz 8 ints. Repeating the current size keeps the old contents.
        /// </summary>
        unsafe private void Create(int _n)

        {

            if (m_n != _n)

            {

                Clear();



                m_n = _n;



                Matrix = new double[m_n * m_n];

                EigenVectors = new double[m_n * m_n];

                EigenValues = new double[m_n];



                isuppz = (Int32*)NativeMethods.@new(ByteCount(2 * m_n, sizeof(Int32)));

            }

        }
        /// <summary>
        /// Same as ComputeEigenVectors(-1), range 'A'.
        /// </summary>
        unsafe private int ComputeAllEigenVectors()

        {

            return ComputeEigenVectors(-1);

        }

        /// <summary>
        /// LAPACK's dsyevr on a copy of Matrix, so Matrix stays as it is: -1 computes all pairs,
        /// k from 1 to n the k smallest. Returns LAPACK's info, 0 on success.
        /// </summary>
        unsafe private int ComputeEigenVectors(int _numberofvectors)
        {
            // For example, with n = 5 and a count of 3, range 'I' with il = 1 and iu = 3 returns
            // the three smallest eigenvalues, ascending, and their vectors in the first three
            // columns.
            byte range = (byte)(_numberofvectors == -1 ? 'A' : 'I');
            // dsyevr overwrites the triangle it reads, so the clone keeps Matrix reusable for
            // another solve.
            double[] a = (double[])Matrix?.Clone();
            int m = 0;
            int info;

            InitWorkArrays();

            // The pinned flat arrays are passed with leading dimension n, matching row-major
            // indexing r*n + c.
            fixed (double* pa = a, pw = EigenValues, pz = EigenVectors)
            {
                // Size query first, then the solve with work arrays of the sizes it gave.
                info = NativeMethods.LAPACKE_dsyevr_work(NativeMethods.LAPACK_ROW_MAJOR, (byte)'V', range, (byte)'U', m_n, pa, m_n,
                    0, 0, 1, _numberofvectors, Precision, &m, pw, pz, m_n, isuppz, m_work, -1, m_iwork, -1);

                if (info == 0)
                {
                    // The query stores the optimal lengths in m_work[0] as a double and in
                    // m_iwork[0]. The buffers are grown to at least those lengths before the
                    // solve.
                    UpdateWorkArrays((int)m_work[0], m_iwork[0]);

                    info = NativeMethods.LAPACKE_dsyevr_work(NativeMethods.LAPACK_ROW_MAJOR, (byte)'V', range, (byte)'U', m_n, pa,
                        m_n, 0, 0, 1, _numberofvectors, Precision, &m, pw, pz, m_n, isuppz, m_work, m_lwork, m_iwork,
                        m_liwork);
                }
            }

            // m stays 0 unless LAPACK reports a count.
            m_numberofvectors = m;

            return info;
        }

        /// <summary>
        /// Allocates 5-element buffers only if none exist. These are enough for the size query,
        /// which writes one element into each.
        /// </summary>
        unsafe void InitWorkArrays()

        {

            if (m_work == null)

            {

                m_lwork = 5;

                m_liwork = 5;

                m_work = (double*)NativeMethods.@new(ByteCount(m_lwork, sizeof(double)));

                m_iwork = (Int32*)NativeMethods.@new(ByteCount(m_liwork, sizeof(Int32)));

            }

        }
        unsafe void ClearWorkArrays()

        {

            if (m_work != null)

                NativeMethods.delete(m_work);

            if (m_iwork != null)

                NativeMethods.delete(m_iwork);



            m_work = null;

            m_iwork = null;

            m_lwork = 0;

            m_liwork = 0;

        }
        /// <summary>
        /// Reallocates a buffer when the request is at least its current length and otherwise keeps
        /// it. For example, with m_lwork = 5 a request of 130 gives 130, and a later request of 90
        /// keeps 130. Contents are not carried over.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe private Boolean UpdateWorkArrays(int _lwork, int _liwork)

        {

            if (m_work == null)

                InitWorkArrays();



            if (m_lwork <= _lwork)

            {

                m_lwork = _lwork;



                NativeMethods.delete(m_work);

                m_work = (double*)NativeMethods.@new(ByteCount(m_lwork, sizeof(double)));

            }



            if (m_liwork <= _liwork)

            {

                m_liwork = _liwork;



                NativeMethods.delete(m_iwork);

                m_iwork = (Int32*)NativeMethods.@new(ByteCount(m_liwork, sizeof(Int32)));

            }



            // On a failed allocation both buffers are freed, nulled and sizes zeroed, leaving the
            // object to reinitialise on the next call.
            if (m_work != null && m_iwork != null)

                return true;



            if (m_work != null)

                NativeMethods.delete(m_work);

            if (m_iwork != null)

                NativeMethods.delete(m_iwork);



            m_work = null;

            m_iwork = null;

            m_lwork = 0;

            m_liwork = 0;



            return false;

        }
        unsafe private int m_lwork;

        unsafe private int m_liwork;

        unsafe private double* m_work;

        unsafe private Int32* m_iwork;

        /// <summary>
        /// Starts with n = 0 and every array null. Precision becomes dsyevr's absolute tolerance.
        /// </summary>
        unsafe public C_eigensystemRSymD()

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
        /// After a successful solve this is n for range 'A' and the requested count for range 'I'.
        /// </summary>
        public int NumberOfVectorsCalculated
        {

            get
            {

                return m_numberofvectors;

            }

        }

        /// <summary>
        /// Element (r, c) is at index r*n + c. The solve reads only the upper triangle, where c
        /// &gt;= r.
        /// </summary>
        public double[] Matrix;

        /// <summary>
        /// Column j of this row-major array is the eigenvector for EigenValues[j].
        /// </summary>
        public double[] EigenVectors;

        public double[] EigenValues;



        public double Precision;



        /// <summary>
        /// Setting a different value discards every array and native buffer and allocates zeroed
        /// arrays. Setting the current value does nothing.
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
        /// Both branches run Clear, so the result is the same either way.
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
        /// -1 requests every eigenpair.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateCompleteEigenSystem(List<double> _matrix, int dimensions)

        {

            return CalculateEigenSystem(_matrix, dimensions, -1);

        }

        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateCompleteEigenSystem(double[] _matrix, int dimensions)

        {

            return CalculateEigenSystem(_matrix, dimensions, -1);

        }

        /// <summary>
        /// Solves the current Matrix, which Dimension or an earlier overload must have sized.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateCompleteEigenSystem()

        {

            return (ComputeEigenVectors(-1) == 0);

        }

        /// <summary>
        /// Entry i becomes Matrix[i], element (i / n, i % n). The list may hold at most n*n values.
        /// Missing trailing entries keep their previous values, or zero after a change of size.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateEigenSystem(List<double> _matrix, int dimensions, int _numberofvectors)

        {

            if (_matrix == null)

                return false;



            Create(dimensions);



            Int32 i = 0;

            if (0 < _matrix.Count)

            {

                do
                {

                    Matrix[i] = _matrix[i];
                    i = i + 1;

                } while (i < _matrix.Count);

            }



            return ComputeEigenVectors(_numberofvectors) == 0;

        }

        /// <summary>
        /// Same rules as the list overload: the array may hold at most n*n values, and a null array
        /// returns false before anything is resized.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateEigenSystem(double[] _matrix, int dimensions, int _numberofvectors)

        {

            if (_matrix == null)

                return false;



            Create(dimensions);



            Int32 i = 0;

            if (0 < _matrix.Length)

            {

                do
                {

                    Matrix[i] = _matrix[i];
                    i = i + 1;

                } while (i < _matrix.Length);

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
