/*
 * A static front end over one native object, plus the package type that wraps each package's
 * graphs. Initialize must run first: it allocates the native object and hands it to native setup,
 * makes the callback delegates and their function pointers, and creates the package list that
 * Unload and GetFromPackageId use. Render and Cancel pass the native object to native calls while
 * holding lockObject, which OutputInstance.Invalidate also takes through GetLockObject.
 * SubstancePackage wraps each native graph in a GraphInstance, and it finds the managed output for
 * a native output pointer by asking each graph in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using msclr;
using SubstanceAir;
using SubstanceAir.Native;

#pragma warning disable 0105
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
#pragma warning restore 0105

namespace SubstanceWrapper
{
	// Substance
	public static partial class Substance
	{
		// Methods
		public static unsafe void Initialize()
		{
			// Allocates 48 bytes for the native object before handing them to Module1.czx.
			NativeSubstance* allocated = (NativeSubstance*)Module1.@new(48uL);
			// saveFlag stays false only if czx throws, and the finally then frees the 48 bytes
			// before the exception leaves, so a failed setup does not leak them.
			bool saveFlag = false;
			NativeSubstance* created;
			try
			{
				if (allocated != null)
				{
					created = Module1.czx(allocated);
					saveFlag = true;
				}
				else
				{
					// A null allocation is stored as a null instance rather than raised as an
					// error.
					created = null;
					saveFlag = true;
				}
			}
			finally
			{
				if (!saveFlag)
				{
					Module1.delete((void*)allocated, 48uL);
				}
			}
			Substance.instance = created;
			Module1.dab(Substance.instance);
			// The delegates sit in static fields because a function pointer from
			// GetFunctionPointerForDelegate is valid only while its delegate is alive.
			Substance.outputDelegate = new OutputDelegate(Substance.OutputCallback);
			Substance.jobFinishedDelegate = new JobFinishedDelegate(Substance.JobFinishedCallback);
			Substance.outputDelegatePtr = Marshal.GetFunctionPointerForDelegate<OutputDelegate>(Substance.outputDelegate);
			Substance.jobFinishedDelegatePtr = Marshal.GetFunctionPointerForDelegate<JobFinishedDelegate>(Substance.jobFinishedDelegate);
			Substance.loadedPackages = new List<SubstancePackage>();
			Substance.packageId = 0u;
		}

		public static unsafe void Cancel()
		{
			using (new @lock(Substance.lockObject))
			{
				Module1.dad(Substance.instance);
			}
		}

		public static unsafe uint Render(GraphInstance instance)
		{
			uint jobId;
			using (new @lock(Substance.lockObject))
			{
				jobId = Module1.dac(Substance.instance, instance.GetNativeObject());
			}
			return jobId;
		}

		/// <summary>
		/// Removes the first reference-equal entry, since SubstancePackage does not override
		/// Equals. An unknown package is ignored, and this call makes no native call and takes no
		/// lock.
		/// </summary>
		public static void Unload(SubstancePackage package)
		{
			Substance.loadedPackages.Remove(package);
		}

		/// <summary>
		/// Linear search that returns the first package with a matching id, or null when none
		/// matches or the list is empty. It throws if Initialize has not yet created the list.
		/// </summary>
		public static SubstancePackage GetFromPackageId(uint packageId)
		{
			int i = 0;
			if (0 < Substance.loadedPackages.Count)
			{
				while (Substance.loadedPackages[i].GetPackageId() != packageId)
				{
					i++;
					if (i >= Substance.loadedPackages.Count)
						return null;
				}
				return Substance.loadedPackages[i];
			}
			return null;
		}

		public static object GetLockObject()
		{
			return Substance.lockObject;
		}

		private static void JobFinishedCallback(uint jobId)
		{
			// When no subscriber is set, finished-job notifications are dropped.
			if (Substance.jobFinishedCallback != null)
			{
				Substance.jobFinishedCallback.Invoke(jobId);
			}
		}

		// Fields
		private static IntPtr outputDelegatePtr;
		private static IntPtr jobFinishedDelegatePtr;
		private static unsafe NativeSubstance* instance;
		private static uint packageId;
		private static object lockObject = new object();
		private static OutputDelegate outputDelegate;
		private static JobFinishedDelegate jobFinishedDelegate;
		private static Action<OutputInstance> outputCallback;
		private static Action<uint> jobFinishedCallback;
		private static List<SubstancePackage> loadedPackages;
	}

	// SubstancePackage
	public class SubstancePackage
	{
		// Instance constructors
		public unsafe SubstancePackage(NativeSubstancePackage* package, uint packageId)
		{
			this.packageId = packageId;
			this.graphInstances = new List<GraphInstance>();
			int i = 0;
			// The graph count is asked of native code before each pass, so i runs from 0 to
			// count-1. With a count of 2, graphs 0 and 1 are wrapped in order, and a count of 0 or
			// less wraps none.
			if (0 < Module1.daq(package))
			{
				do
				{
					GraphInstance graphInstance = new GraphInstance(this, Module1.dap(package, i));
					this.graphInstances.Add(graphInstance);
					i++;
				}
				while (i < Module1.daq(package));
			}
			// Keeps this object reachable until the native calls in the loop have finished.
			GC.KeepAlive(this);
		}

		// Methods
		public IEnumerable<GraphInstance> GetInstances()
		{
			return this.graphInstances;
		}

		/// <summary>
		/// Returns the first graph's match for the native output pointer, or null when no graph
		/// holds it.
		/// </summary>
		public unsafe OutputInstance FindManagedOutputInstance(SubstanceAir.OutputInstance* inst)
		{
			int i = 0;
			if (0 < this.graphInstances.Count)
			{
				OutputInstance found;
				while ((found = this.graphInstances[i].GetOutputFromNativeObject(inst)) == null)
				{
					i++;
					if (i >= this.graphInstances.Count)
						return null;
				}
				return found;
			}
			return null;
		}

		public uint GetPackageId()
		{
			return this.packageId;
		}

		// Fields
		private List<GraphInstance> graphInstances;
		private uint packageId;
	}
}
