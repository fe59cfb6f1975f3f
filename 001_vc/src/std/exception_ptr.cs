/*
 * A 16-byte opaque struct laid out to match a native C++ type, with static helpers that copy into
 * and destroy an instance through native routines.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

#pragma warning disable 0105
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
#pragma warning restore 0105

namespace std
{
	// exception_ptr
	[StructLayout(LayoutKind.Sequential, Size = 16)]
	[NativeCppClass]
	internal struct exception_ptr
	{
		[SpecialName]
		public static unsafe void CopyFrom(exception_ptr* A_0, exception_ptr* A_1)
		{
			{
				// A null destination makes the copy a no-op, and the source is passed on
				// unchecked.
				if (A_0 != null)
					Module1.__ExceptionPtrCopy((void*) A_0, (void*) A_1);
			}
		}

		[SpecialName]
		public static unsafe void Destroy(exception_ptr* A_0)
		{
			Module1.__ExceptionPtrDestroy((void*) A_0);
		}

		private long @__ptr64;
	}
}
