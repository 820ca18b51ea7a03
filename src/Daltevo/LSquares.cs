using System;

using System.Runtime.ExceptionServices;

using System.Runtime.InteropServices;




namespace Daltevo

{

    public class LSquares : IDisposable

    {

        unsafe private LeastSquares* lsqr;



        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] Boolean b)

        {

            if (b)

            {

                LeastSquares* fit;

                LeastSquares* current;

                // Copies the pointer first, releases the fit's contents, then deletes it
                // and nulls the field so a second Dispose does nothing.
                current = lsqr;

                if (current != null)

                {

                    fit = current;
                    NativeMethods.ReleaseLeastSquares(fit);
                    NativeMethods.delete(fit);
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
    /// Same teardown as the disposing path, used when called without disposing.
    /// </summary>
    unsafe void ReleaseResources()
    {
        LeastSquares* fit;
        LeastSquares* current;

        current = lsqr;
        if (current != null)
        {
            fit = current;
            NativeMethods.ReleaseLeastSquares(fit);
            NativeMethods.delete(fit);
        }

        lsqr = null;
    }
    }

}
