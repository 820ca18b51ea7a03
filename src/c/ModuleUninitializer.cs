using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Permissions;
using System.Runtime.ConstrainedExecution;
using System.Threading;

namespace c
{
    /// <summary>
    /// Holds handlers that run once when the domain unloads or the process exits.
    /// </summary>
    internal class ModuleUninitializer : Stack
    {
        // Add a delegate to the list of delegates which will be invoked on singleton is domain unload
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool takenSpin = false;
            // Prepares the region ahead of time so the lock release in finally can run even under
            // resource pressure.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // takenSpin tells the finally block whether the lock was really taken before it
                // releases it.
                Monitor.Enter(lockObj, ref takenSpin);                
                // Prepares the handler now, so it can run later inside the unload handler.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
            }
            finally
            {
                if(takenSpin)
                    Monitor.Exit(lockObj);
            }                        
        }

        // lock object to protect modification on list of delgates and singleton creation
        static object lockObj;

        [System.Security.SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock must exist before the singleton is built, since handlers take it.
            lockObj = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        internal static ModuleUninitializer _ModuleUninitializer;

        // On singleton is created, it will register the handler on domain unload event
        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(SingletonDomainUnload);
            // Registered for both events, so the handlers may run twice.
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }

        // Invoke the registered handlers on the singleton is domain unloaded
        [System.Security.SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(Object source, EventArgs arguments)
        {
            bool takenSpin = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(lockObj, ref takenSpin);
                // The base Stack enumerates newest first, so handlers run in reverse order of
                // adding.
                foreach (EventHandler handler in this)
                    handler(source, arguments);
            }
            finally
            {
                if(takenSpin)
                    Monitor.Exit(lockObj);
            }                
        }
    }
}
