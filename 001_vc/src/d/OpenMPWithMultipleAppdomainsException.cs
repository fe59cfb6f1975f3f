/*
 * An exception with no message or data of its own, offering only a parameterless constructor and
 * the constructor that rebuilds it from serialized data.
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
	// OpenMPWithMultipleAppdomainsException
	[Serializable]
	internal class OpenMPWithMultipleAppdomainsException : Exception
	{
		protected OpenMPWithMultipleAppdomainsException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
		}

		public OpenMPWithMultipleAppdomainsException()
		{
		}
	}
}
