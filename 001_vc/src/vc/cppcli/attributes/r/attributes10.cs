/*
 * Two identical assembly-level attributes, in namespaces r and ac, each repeatable and each taking
 * one string that its constructor does not keep.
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

namespace vc.cppcli.attributes.r
{
	// CppInlineNamespaceAttribute
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		/// <summary>
		/// The string stays only in the assembly metadata, and no field holds it.
		/// </summary>
		public CppInlineNamespaceAttribute(string A_0)
		{
		}
	}
}

namespace vc.cppcli.attributes.ac
{
	// CppInlineNamespaceAttribute
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	internal class CppInlineNamespaceAttribute : Attribute
	{
		/// <summary>
		/// Same as the attribute in r: the argument is accepted and discarded.
		/// </summary>
		public CppInlineNamespaceAttribute(string A_0)
		{
		}
	}
}
