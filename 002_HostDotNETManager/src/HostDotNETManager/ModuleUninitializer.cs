/*
 * A process-wide singleton stack of EventHandlers that run when the AppDomain unloads or the
 * process exits. The static field creates the one instance, and its constructor subscribes to both
 * events. AddHandler pushes under a shared lock, and SingletonDomainUnload calls the handlers
 * under the same lock, newest first, because a Stack enumerates from the top.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Security;
using System.Threading;
using System.Diagnostics.CodeAnalysis;

namespace HostDotNETManager
{
	internal class ModuleUninitializer : Stack
	{
		static private Object lock_ = new Object();

		internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // The ref lockTaken form lets finally release the lock only if it was actually
                // taken.
                Monitor.Enter(lock_, ref lockTaken);
#pragma warning disable CS0618 // Typ oder Element ist veraltet.
                // Prepares the handler ahead of time so that calling it at shutdown needs no
                // further preparation.
                RuntimeHelpers.PrepareDelegate(handler);
#pragma warning restore CS0618 // Typ oder Element ist veraltet.
                Push(handler);
            }
            finally
            {
                if (lockTaken) Monitor.Exit(lock_);
            }
        }

		[SecurityCritical]
		static ModuleUninitializer()
		{
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler eventHandler = new EventHandler(this.SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += eventHandler;
			AppDomain.CurrentDomain.ProcessExit += eventHandler;
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(
			Object source,
			EventArgs arguments)
		{
            bool lockTaken = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(lock_, ref lockTaken);
                // A handler that throws stops the loop, so handlers registered earlier do not run.
                foreach (EventHandler eventHandler in this)
                {
                    eventHandler(source, arguments);
                }
            }
            finally
            {
                if (lockTaken) Monitor.Exit(lock_);
            }
        }
	}
}
