/*
 * Three holders for Fourier-transform state, one each for one, two and three dimensions. Each owns
 * a native complex data buffer and a DFTI descriptor pointer, plus integer sizes. The constructors
 * only null the pointers and zero the sizes. Dispose(true) calls Clear directly and Dispose(false)
 * reaches it through ReleaseResources, so both paths free the same two allocations. Clear's null
 * checks stop a repeated dispose from freeing anything twice.
 */
using System;

using System.Runtime.ExceptionServices;

using System.Runtime.InteropServices;




namespace Daltevo

{

    public partial class FFT1D : IDisposable

    {

        /// <summary>
        /// Zeroed together with the pointers whenever Clear runs.
        /// </summary>
        private int m_bsize;



        unsafe private mkl_double_complex* m_cdata;



        /// <summary>
        /// Released with NativeMethods.delete in Clear, the same way as m_cdata.
        /// </summary>
        unsafe private DFTI_DESCRIPTOR* m_desc;



        unsafe public FFT1D()

        {

            m_cdata = null;

            m_desc = null;



            m_bsize = 0;

        }

        /// <summary>
        /// Either branch ends in Clear, directly or through ReleaseResources.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)

        {

            if (disposing)

            {

                Clear();

                return;

            }



            ReleaseResources();

        }

    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only forwards to Clear.
    /// </summary>
    void ReleaseResources()
    {
        Clear();
    }

    /// <summary>
    /// Frees the data buffer and the descriptor where set and resets the sizes, so a second call
    /// does nothing.
    /// </summary>
    unsafe void Clear()
    {
        if (m_cdata != null)
            NativeMethods.delete(m_cdata);
        if (m_desc != null)
            NativeMethods.delete(m_desc);

        m_cdata = null;
        m_desc = null;
        m_bsize = 0;
    }
    }

    public partial class FFT2D : IDisposable

    {

        /// <summary>
        /// Both sizes start at 0 and are reset to 0 by Clear together with the buffers.
        /// </summary>
        private int m_rx;

        private int m_ry;



        private int m_bsize;



        unsafe private mkl_double_complex* m_cdata;



        unsafe private DFTI_DESCRIPTOR* m_desc;



        unsafe public FFT2D()

        {

            m_cdata = null;

            m_desc = null;



            m_rx = 0;

            m_ry = 0;



            m_bsize = 0;

        }

        /// <summary>
        /// Either branch ends in Clear, directly or through ReleaseResources.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)

        {

            if (disposing)

            {

                Clear();

                return;

            }



            ReleaseResources();

        }

    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    void ReleaseResources()
    {
        Clear();
    }

    /// <summary>
    /// Frees the data buffer and the descriptor where set and resets the sizes, so a second call
    /// does nothing.
    /// </summary>
    unsafe void Clear()
    {
        if (m_cdata != null)
            NativeMethods.delete(m_cdata);
        if (m_desc != null)
            NativeMethods.delete(m_desc);

        m_cdata = null;
        m_desc = null;
        m_bsize = 0;
        m_rx = 0;
        m_ry = 0;
    }
    }

    public partial class FFT3D : IDisposable

    {

        /// <summary>
        /// Three sizes that start at 0 and are reset by Clear with the buffers.
        /// </summary>
        private int m_rx;

        private int m_ry;

        private int m_rz;



        private int m_bsize;



        unsafe private mkl_double_complex* m_cdata;



        unsafe private DFTI_DESCRIPTOR* m_desc;



        unsafe public FFT3D()

        {

            m_cdata = null;

            m_desc = null;



            m_rx = 0;

            m_ry = 0;

            m_rz = 0;



            m_bsize = 0;

        }

        /// <summary>
        /// Either branch ends in Clear, directly or through ReleaseResources.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)

        {

            if (disposing)

            {

                Clear();

                return;

            }



            ReleaseResources();

        }

    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    void ReleaseResources()
    {
        Clear();
    }

    /// <summary>
    /// Frees the data buffer and the descriptor where set and resets the sizes, so a second call
    /// does nothing.
    /// </summary>
    unsafe void Clear()
    {
        if (m_cdata != null)
            NativeMethods.delete(m_cdata);
        if (m_desc != null)
            NativeMethods.delete(m_desc);

        m_cdata = null;
        m_desc = null;
        m_bsize = 0;
        m_rx = 0;
        m_ry = 0;
        m_rz = 0;
    }
    }

}
