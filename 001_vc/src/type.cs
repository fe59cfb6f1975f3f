/*
 * Opaque value types that each reserve a fixed number of bytes, from 35 to 68, for native C++ data
 * held by managed code. Every struct declares a single 8-byte long field and uses
 * StructLayout.Size to ask for its full size, so the bytes past the first 8 have no managed field.
 * UnsafeValueType marks each as a buffer whose bytes may be written past its declared field.
 */
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;

#pragma warning disable 0105
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
#pragma warning restore 0105

/// <summary>
/// Size 35 with one long gives 8 named bytes and 27 unnamed ones.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 35)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock35
{
	/// <summary>
	/// The field is private and unread by these types, and it only gives the struct its first 8
	/// bytes and its 8-byte field alignment.
	/// </summary>
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 36)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock36
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 37)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock37
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 38)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock38
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 39)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock39
{
	private long @__ptr64;
}

/// <summary>
/// This block asks for 40 bytes, the room of five longs, though only one is declared.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 40)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock40
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 41)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock41
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 42)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock42
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 43)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock43
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 44)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock44
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 45)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock45
{
	private long @__ptr64;
}

/// <summary>
/// This block asks for 47 bytes: 8 in the long and 39 after it.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 47)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock47
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 49)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock49
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 50)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock50
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 51)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock51
{
	private long @__ptr64;
}

/// <summary>
/// This block asks for 52 bytes: the long plus 44 unnamed bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 52)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock52
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 53)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock53
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 54)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock54
{
	private long @__ptr64;
}

/// <summary>
/// This block asks for 58 bytes, 50 of them beyond the field.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 58)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock58
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 61)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock61
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 62)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock62
{
	private long @__ptr64;
}

/// <summary>
/// This block asks for 66 bytes: 8 named and 58 unnamed.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 66)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock66
{
	private long @__ptr64;
}

[StructLayout(LayoutKind.Sequential, Size = 67)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock67
{
	private long @__ptr64;
}

/// <summary>
/// The largest block here asks for 68 bytes, 60 of them after the long.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 68)]
[NativeCppClass, UnsafeValueType]
internal struct FixedBlock68
{
	private long @__ptr64;
}
