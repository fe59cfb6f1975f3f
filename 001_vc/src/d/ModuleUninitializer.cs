/*
 * Keeps a stack of EventHandler callbacks and runs them when the application domain unloads or the
 * process exits. The single instance is made in the static constructor and subscribes its
 * SingletonDomainUnload method to both events. AddHandler pushes callbacks under a static lock,
 * and the unload handler takes the same lock and calls them in stack order, last added first.
 */
using System;
using System.Collections;
using System.Threading;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Policy;
using System.Security.Permissions;

#pragma warning disable 0105
using System.Collections;
using System.Runtime.Versioning;
#pragma warning restore 0105

namespace d
{
	// ModuleUninitializer
	internal class ModuleUninitializer : Stack
	{
		// Methods
		[SecuritySafeCritical]
		internal void AddHandler(EventHandler handler)
		{
			bool lockTaken = false;
			// Marks the try and finally below as a constrained region, so the lock is released
			// even under low-resource failures.
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
				// Prepares the handler ahead of time, so invoking it at unload needs no new
				// compilation.
				RuntimeHelpers.PrepareDelegate(handler);
				base.Push(handler);
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(ModuleUninitializer.@lock);
				}
			}
		}

		// .cctor
		[SecurityCritical]
		static ModuleUninitializer()
		{
			ModuleUninitializer.@lock = new object();
			ModuleUninitializer._ModuleUninitializer = new ModuleUninitializer();
		}

		[SecuritySafeCritical]
		private ModuleUninitializer()
		{
			EventHandler handler = new EventHandler(this.SingletonDomainUnload);
			AppDomain.CurrentDomain.DomainUnload += handler;
			AppDomain.CurrentDomain.ProcessExit += handler;
		}

		[SecurityCritical]
		[PrePrepareMethod]
		private void SingletonDomainUnload(object source, EventArgs arguments)
		{
			bool lockTaken = false;
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
				Monitor.Enter(ModuleUninitializer.@lock, ref lockTaken);
				IEnumerator enumerator = GetEnumerator();
				try
				{
					while (enumerator.MoveNext())
					{
						EventHandler handler = (EventHandler)enumerator.Current;
						// Each handler receives the sender and arguments of the event that fired.
						handler(source, arguments);
					}
				}
				finally
				{
					IDisposable disposable = enumerator as IDisposable;
					if (disposable != null)
					{
						disposable.Dispose();
					}
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(ModuleUninitializer.@lock);
				}
			}
		}

		// Fields
		private static object @lock;
		internal static ModuleUninitializer _ModuleUninitializer;
	}
}
