/*
 * An exception for a C++ module that fails to load, with message, inner-exception and
 * serialization constructors, where Nested holds a fixed message about a second failure.
 */
using System;
using Microsoft.Win32;
using System.Security;
using System.Security.Permissions;

#pragma warning disable 0105
using System.Runtime.Remoting;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
#pragma warning restore 0105

namespace d
{
	// ModuleLoadException
	[Serializable]
	internal class ModuleLoadException : Exception
	{
		/// <summary>
		/// Used when a serialized instance is read back, and it adds no fields of its own.
		/// </summary>
		protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}

		public ModuleLoadException(string message) : base(message)
		{
		}

		// Fields
		public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
	}
}
