/*
 * An assembly-level attribute that may appear many times and takes one string its constructor
 * ignores.
 */
using System;
using System.Reflection;
using System.Security;
using System.Security.Permissions;

#pragma warning disable 0105
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
#pragma warning restore 0105

namespace vc.cppcli.attributes.ad
{
	// CppInlineNamespaceAttribute
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		/// <summary>
		/// The string is recorded only in metadata, and no member of the attribute exposes it.
		/// </summary>
		public CppInlineNamespaceAttribute(string A_0)
		{
		}
	}
}
