/*
 * Extends the module-load exception with a second, nested exception carried beside the usual inner
 * one. The nested exception is written to and read from serialization data under the key
 * NestedException. ToString prints the type, message, inner text and nested text in marked
 * sections.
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
	// ModuleLoadExceptionHandlerException
	[Serializable]
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// Reads the same key that GetObjectData writes, so the two must stay in step.
			NestedException = (Exception) info.GetValue("NestedException", typeof(Exception));
		}

		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}

		public Exception NestedException
		{
			get;
			set;
		}

		public override string ToString()
		{
			// A missing inner or nested exception prints as an empty section between its markers,
			// and base.GetType() still gives the runtime type.
			string innerText = base.InnerException != null ? base.InnerException.ToString() : string.Empty;
			string nestedText = this.NestedException != null ? this.NestedException.ToString() : string.Empty;
			
			object[] args = new object[4];
			args[0] = base.GetType();
			args[1] = ((this.Message != null) ? this.Message : string.Empty);
			args[2] = ((innerText != null) ? innerText : string.Empty);
			args[3] = ((nestedText != null) ? nestedText : string.Empty);
			return string.Format(formatString, args);
		}

		[SecurityCritical]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// The base data is written first, so the message and inner exception are kept along
			// with NestedException.
			base.GetObjectData(info, context);
			info.AddValue("NestedException", this.NestedException, typeof(Exception));
		}

		private const string formatString = "\n{0}: {1}\n--- Start of primary exception ---\n{2}\n--- End of primary exception ---\n\n--- Start of nested exception ---\n{3}\n--- End of nested exception ---\n";
	}
}
