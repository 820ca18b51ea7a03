/*
 * Owns a pointer to a native LeastSquares structure and releases it on disposal.
 * ReleaseLeastSquares first frees what the structure holds, then the structure itself is deleted
 * and the pointer nulled.
 */
using System;

using System.Runtime.ExceptionServices;

using System.Runtime.InteropServices;




namespace Daltevo

{

    public class LSquares : IDisposable

    {

        unsafe private LeastSquares* lsqr;



        /// <summary>
        /// Dispose(false) runs the same release steps through ReleaseResources.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)

        {

            if (disposing)

            {

                // Releases the fit's contents, then deletes it and nulls the field so a second
                // Dispose does nothing.
                if (lsqr != null)

                {

                    NativeMethods.ReleaseLeastSquares(lsqr);
                    NativeMethods.delete(lsqr);
                }

                lsqr = null;



            }

            else

            {

                ReleaseResources();

            }

        }

    public void Dispose()
    {
        Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Repeats the steps of Dispose(true), so a null pointer skips both native calls.
    /// </summary>
    unsafe void ReleaseResources()
    {
        if (lsqr != null)
        {
            NativeMethods.ReleaseLeastSquares(lsqr);
            NativeMethods.delete(lsqr);
        }

        lsqr = null;
    }
    }

}
