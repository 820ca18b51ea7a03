/*
 * Solves a real symmetric 3x3 matrix for all three eigenvalues and eigenvectors with LAPACK's
 * dsyevr. The constructor allocates Matrix, EigenVectors, EigenValues and isuppz once at their
 * fixed sizes. Each CalculateEigenSystem overload loads Matrix, then ComputeEigenVectors solves a
 * clone of it, growing the work buffers to the sizes LAPACK's query returns. Dispose frees the
 * native buffers and nulls the arrays, after which a Calculate call throws on the null Matrix.
 */
using System;

using System.Runtime.ExceptionServices;

using System.Runtime.InteropServices;


namespace Daltevo

{

    public partial class C_eigensystemRSym3x3D : IDisposable

    {

        /// <summary>
        /// Nine doubles in row-major order, with element (r, c) at index r*3 + c. dsyevr with 'U'
        /// reads only indices 0, 1, 2, 4, 5 and 8.
        /// </summary>
        public double[] Matrix;

        /// <summary>
        /// Row-major 3x3. Column j is the eigenvector for EigenValues[j], and LAPACK returns the
        /// eigenvalues in ascending order.
        /// </summary>
        public double[] EigenVectors;

        public double[] EigenValues;



        public double Precision;



        /// <summary>
        /// Native array of 6 ints, two per eigenvector, that dsyevr fills with each vector's
        /// support.
        /// </summary>
        unsafe private Int32* isuppz;



        /// <summary>
        /// Multiplies a count by an element size and returns ulong.MaxValue where the product would
        /// overflow. For example, 5 doubles give 40 bytes.
        /// </summary>
        private static ulong ByteCount(int count, ulong elementSize)

        {

            ulong n = (ulong)count;

            return n <= ulong.MaxValue / elementSize ? n * elementSize : ulong.MaxValue;

        }



        /// <summary>
        /// Nothing reallocates the fixed arrays after this, so they stay null.
        /// </summary>
        unsafe void Clear()

        {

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
        /// LAPACK's dsyevr on a copy of Matrix, all three pairs. Returns LAPACK's info, 0 on
        /// success.
        /// </summary>
        unsafe private int ComputeEigenVectors()
        {
            // dsyevr overwrites the triangle it reads, so the clone keeps Matrix intact.
            double[] a = (double[])Matrix.Clone();
            int m = 0;
            int info;

            InitWorkArrays();

            fixed (double* pa = a, pw = EigenValues, pz = EigenVectors)
            {
                // Size query first, then the solve with work arrays of the sizes it gave.
                info = NativeMethods.LAPACKE_dsyevr_work(NativeMethods.LAPACK_ROW_MAJOR, (byte)'V', (byte)'A', (byte)'U', 3, pa, 3, 0,
                    0, 1, 3, Precision, &m, pw, pz, 3, isuppz, m_work, -1, m_iwork, -1);

                if (info == 0)
                {
                    // After the query, m_work[0] holds the optimal work length as a double and
                    // m_iwork[0] the integer length. Each buffer grows to at least that length
                    // before the solve.
                    UpdateWorkArrays((int)m_work[0], m_iwork[0]);

                    info = NativeMethods.LAPACKE_dsyevr_work(NativeMethods.LAPACK_ROW_MAJOR, (byte)'V', (byte)'A', (byte)'U', 3, pa, 3,
                        0, 0, 1, 3, Precision, &m, pw, pz, 3, isuppz, m_work, m_lwork, m_iwork, m_liwork);
                }
            }

            return info;
        }

        /// <summary>
        /// Creates 5-element buffers only when none exist yet. Later solves reuse whatever the last
        /// growth left.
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
        /// A buffer is replaced when the request is at least its current length and kept otherwise.
        /// For example, with m_liwork = 5 a request of 30 gives a 30-int buffer, and a later
        /// request of 20 keeps it.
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



            // Both buffers must exist for true. Otherwise both are freed and both counts zeroed,
            // so the next InitWorkArrays starts again at 5.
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
        /// isuppz gets 2*3 ints. The work buffers stay null until the first solve calls
        /// InitWorkArrays.
        /// </summary>
        unsafe public C_eigensystemRSym3x3D()

        {

            Precision = 1e-7;



            Matrix = new double[(3 * 3)];

            EigenVectors = new double[(3 * 3)];

            EigenValues = new double[3];



            isuppz = (Int32*)NativeMethods.@new(sizeof(Int32) * 2 * 3);



            m_lwork = 0;

            m_liwork = 0;

            m_work = null;

            m_iwork = null;

        }

        /// <summary>
        /// Both branches run Clear, so either kind of call frees the same buffers.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)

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
        /// Needs at least nine values and copies only the first nine. A shorter array returns false
        /// and leaves Matrix unchanged.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateEigenSystem(double[] _matrix)

        {

            if (_matrix == null)

                return false;



            if (_matrix.Length >= (3 * 3))

            {

                Int32 i = 0;

                do
                {

                    Matrix[i] = _matrix[i];
                    i = i + 1;

                } while (i < (3 * 3));



                return ComputeEigenVectors() == 0;

            }



            return false;

        }

        /// <summary>
        /// Each off-diagonal value is written into both triangles, so Matrix is fully symmetric
        /// although the solve reads only the upper one. For example, a12 goes to indices 1 and 3.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateEigenSystem(double a11, double a22, double a33, double a12, double a23, double a13)

        {

            Matrix[0] = a11;

            Matrix[(0 * 3) + 1] = a12;

            Matrix[(0 * 3) + 2] = a13;

            Matrix[(1 * 3) + 0] = a12;

            Matrix[(1 * 3) + 1] = a22;

            Matrix[(1 * 3) + 2] = a23;

            Matrix[(2 * 3) + 0] = a13;

            Matrix[(2 * 3) + 1] = a23;

            Matrix[(2 * 3) + 2] = a33;



            return ComputeEigenVectors() == 0;

        }

        /// <summary>
        /// Solves whatever Matrix holds now.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]

        public bool CalculateEigenSystem()

        {

            return ComputeEigenVectors() == 0;

        }

    }

}
