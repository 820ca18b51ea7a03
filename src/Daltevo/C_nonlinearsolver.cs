/*
 * Holds the settings, managed arrays and native buffers of a nonlinear solver whose objective is a
 * SolverObjective callback. The constructor sets iteration limits of 1000 and 100, six tolerances
 * of 0.0001 and both flags false, with every native pointer null. Clear, run by both Dispose
 * paths, frees each native buffer that is set, nulls the managed arrays and the callback, and
 * zeroes both sizes.
 */
using System;

using System.Runtime.ExceptionServices;

using System.Runtime.InteropServices;


namespace Daltevo

{

    public class C_nonlinearsolver : IDisposable

    {

        /// <summary>
        /// The callback returns nothing, so any result must be written into the arrays it receives.
        /// </summary>
        public delegate void SolverObjective(double[] solx, double[] funy);



        private int m_ym;

        private int m_xn;



        public int m_maxiter1;



        public int m_maxiter2;



        /// <summary>
        /// Native buffers that start null and are freed and nulled again in Clear.
        /// </summary>
        unsafe private double* m_x;

        unsafe private double* m_f;

        unsafe private double* m_j;

        unsafe private double* m_consLow;

        unsafe private double* m_consUpper;



        /// <summary>
        /// Each pointer is checked before freeing and nulled after, so a second call frees nothing.
        /// Dropping the callback leaves the object without an objective until one is assigned
        /// again.
        /// </summary>
        unsafe void Clear()

        {

            Solutionx = null;

            ConsLowerx = null;

            ConsUpperx = null;

            FunctionValuey = null;



            ObjectiveFunctionDelegate = null;



            // Unmanaged structures



            if (m_x != null)

                NativeMethods.delete(m_x);

            if (m_f != null)

                NativeMethods.delete(m_f);

            if (m_j != null)

                NativeMethods.delete(m_j);



            if (m_consLow != null)

                NativeMethods.delete(m_consLow);

            if (m_consUpper != null)

                NativeMethods.delete(m_consUpper);



            m_ym = 0;

            m_xn = 0;



            m_x = null;

            m_f = null;

            m_j = null;



            m_consLow = null;

            m_consUpper = null;

        }
        unsafe public C_nonlinearsolver()

        {

            {

                int i;



                m_ym = 0;

                m_xn = 0;



                m_maxiter1 = 1000;



                m_maxiter2 = 100;



                m_x = null;

                m_f = null;

                m_j = null;



                m_consLow = null;

                m_consUpper = null;



                // Six tolerances, each defaulting to 0.0001.
                EpsilonCrit = new double[6];



                i = 0;

                do
                {

                    EpsilonCrit[i] = 0.0001;
                    i = i + 1;

                } while (i < 6);



                TerminateFlag = false;



                JacobiEvaluation = false;

            }

        }

        /// <summary>
        /// Both branches run Clear, so either kind of call ends in the same state.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)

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

        public double[] Solutionx;

        public double[] ConsLowerx;

        public double[] ConsUpperx;

        public double[] FunctionValuey;

        public double[] EpsilonCrit;

        public SolverObjective ObjectiveFunctionDelegate;



        /// <summary>
        /// Static and public, so one reference is shared across all instances and any code can set
        /// it.
        /// </summary>
        public static C_nonlinearsolver CurrentSolver;

        public bool JacobiEvaluation;

        public bool TerminateFlag;

    }

}
