/*
 * Collects the managed helpers a C++ module runs on. It declares native entry points for streams,
 * exceptions, memory and the preset, graph and renderer API, and it adds small pointer-level
 * helpers that act as container, allocator, iterator and owning-pointer operations on native
 * memory. Most containers whose data is read here keep their element pointer in their first eight
 * bytes. The allocators pair AlignedAllocate at 16-byte alignment with AlignedFree, with each
 * element size fixed in its Allocate multiplier. Initialize stores a failure message in a GCHandle
 * slot, raises the shared bqw count and calls ddm. OnDomainUnload runs once per domain, lowers
 * that count and calls ddp when the count reaches zero.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1
{
	/// <summary>
	/// The first OnDomainUnload call that finds the module initialized sets this to 1 through
	/// Interlocked.Exchange, so the unload work runs at most once per domain. ResetUninitialized
	/// sets it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitialized;
	/// <summary>
	/// These progress markers are cleared to 0 by the matching Reset methods. FixedAddressValueType
	/// keeps each field at one address for the life of the domain, so native code can hold a
	/// pointer to it.
	/// </summary>
	[FixedAddressValueType]
	internal static d.Progress progressVtables;
	[FixedAddressValueType]
	internal static d.Progress progressNative;
	/// <summary>
	/// OnDomainUnload does nothing while this is 0, so unload cleanup only runs after
	/// initialization has set it to a non-zero value. ResetInitialized clears it.
	/// </summary>
	[FixedAddressValueType]
	internal static int initialized;
	[FixedAddressValueType]
	internal static bool isDefaultDomain;
	[FixedAddressValueType]
	internal static d.Progress progressPerProcess;
	[FixedAddressValueType]
	internal static d.Progress progressPerAppDomain;
	/// <summary>
	/// _initatexit_app_domain sets this equal to the begin pointer, so a new exit list starts
	/// empty. Both pointers hold encoded values, not raw addresses.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;
	/// <summary>
	/// This is the raw form of the GCHandle for the lock object. GetLockHandle returns null while
	/// it is null, and SetLockObject clears it before handing the new object to dec.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* lockHandle;
	/// <summary>
	/// This counts InitializeLock calls not yet balanced by ReleaseLock. When RemoveLockReference
	/// brings it to 0, it calls dee.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockReferenceCount;
	/// <summary>
	/// This is the capacity of the app-domain exit list in entries: 32, because 256 bytes are
	/// allocated at eight bytes per function pointer.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// DecodePointer reverses EncodePointer. The exit-list pointers stored by the _initatexit
	/// methods are encoded and must pass through it before they are dereferenced.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	public static extern unsafe void* DecodePointer(void* _Ptr);

	/// <summary>
	/// EncodePointer encodes a pointer for the current process. The result is only usable as an
	/// address after DecodePointer.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[SecurityCritical]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	public static extern unsafe void* EncodePointer(void* _Ptr);

	/// <summary>
	/// The imports from here on use the C calling convention with SetLastError set, and they take
	/// every native object by raw pointer into storage the caller supplies.
	/// </summary>
	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DestroyInputStream(std.em* stream);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DestroyStreamState(std.es* state);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void DestroyStreamBuffer(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.em* ConstructInputStream(std.em* stream, std.fa* buffer, int mode);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.es* ConstructStreamState(std.es* state);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* GetPutBase(std.fa* buffer);

	/// <summary>
	/// This overload takes separate first, next and last positions. The overload further down takes
	/// only first and last.
	/// </summary>
	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetPutArea(std.fa* buffer, sbyte* first, sbyte* next, sbyte* last);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* GetGetBase(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetGetArea(std.fa* buffer, sbyte* first, sbyte* next, sbyte* last);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void BumpPointer(std.fa* buffer, int offset);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* GetGetCurrent(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* GetGetEnd(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* GetPutCurrent(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* GetPutEnd(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetPutArea(std.fa* buffer, sbyte* first, sbyte* last);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.fa* ConstructStreamBuffer(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte* GetBufferLimit(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _invalid_parameter_noinfo_noreturn();

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrDestroy(void* exceptionPtr);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void delete(void* pointer, ulong size);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_copy(__std_exception_data* source, __std_exception_data* destination);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ThrowLengthError(sbyte* message);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __ExceptionPtrCopy(void* destination, void* source);

	/// <summary>
	/// This is the general allocation used by AllocateBytes, by AllocateBlock and Allocate for
	/// requests from 1 to 4095 bytes, and by LoadPackage.
	/// </summary>
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void* @new(ulong size);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void FillPresetFromGraph(SubstanceAir.Preset* preset, SubstanceAir.GraphInstance* graph);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial std.eq* WritePreset(std.eq* stream, SubstanceAir.Preset* preset);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void DestroyInputDesc(SubstanceAir.InputDescBase* desc);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void* AlignedAllocate(ulong size, ulong alignment);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void AlignedFree(void* pointer);

	/// <summary>
	/// memmove copies count bytes and still gives the right result when source and destination
	/// overlap. MoveChars depends on this.
	/// </summary>
	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* memmove(void* destination, void* source, ulong count);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void DeallocateSized(void* pointer, ulong size);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __std_exception_destroy(__std_exception_data* data);

	/// <summary>
	/// UnmanagedType.U1 marshals the return as a single byte, so only one byte of the native result
	/// is read as the bool. The other bool imports and bool-returning helpers in this file use the
	/// same attribute for the same reason.
	/// </summary>
	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool IsStreamGood(std.ios_base* stream);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool IsStreamFailed(std.ios_base* stream);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int GetStreamFlags(std.ios_base* stream);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe long StreamWidth(std.ios_base* stream);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe long StreamWidth(std.ios_base* stream, long width);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int PutChar(std.fa* buffer, sbyte character);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int PeekChar(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int NextChar(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.eo* ReadValue(std.eo* stream, float* value);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.eo* ReadValue(std.eo* stream, int* value);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.eq* WriteValue(std.eq* stream, float value);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.eq* WriteValue(std.eq* stream, int value);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe sbyte GetFillChar(std.es* state);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.fa* GetStreamBuffer(std.es* state);

	/// <summary>
	/// The reraise flag is also marshalled as one byte, through U1 on the parameter.
	/// </summary>
	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void SetStreamState(std.es* state, int flags, [MarshalAs(UnmanagedType.U1)] bool reraise);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.eq* FlushOutputStream(std.eq* stream);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void FinishOutput(std.eq* stream);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe std.eq* GetTiedStream(std.es* state);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe long ReadChars(std.fa* buffer, sbyte* destination, long count);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern unsafe bool PrepareInput(std.eo* stream, [MarshalAs(UnmanagedType.U1)] bool noSkip);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int TakeChar(std.fa* buffer);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxDetectRethrow(void* exceptionPointers);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void __CxxUnregisterExceptionObject(void* storage, int rethrow);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* buildObject);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void* __RTDynamicCast(void* source, int offset, void* sourceType, void* targetType, int isReference);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void ThrowOutOfRange(sbyte* message);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ThrowBadAlloc();

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static extern bool IsExceptionUncaught();

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial SubstanceAir.InputInstanceNumericalBase* ConstructNumericalInput(SubstanceAir.InputInstanceNumericalBase* input, SubstanceAir.InputDescBase* desc, SubstanceAir.GraphInstance* graph);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe partial bool IsInputInstanceModified(SubstanceAir.InputInstanceBase* input);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void DestroyInputInstance(SubstanceAir.InputInstanceBase* input);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void ResetInputInstance(SubstanceAir.InputInstanceBase* input);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void DestroyRenderCallbacks(SubstanceAir.RenderCallbacks* callbacks);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial SubstanceAir.Renderer* ConstructRenderer(SubstanceAir.Renderer* renderer, SubstanceAir.RenderOptions* options, void* module);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void DestroyRenderer(SubstanceAir.Renderer* renderer);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void PushGraph(SubstanceAir.Renderer* renderer, SubstanceAir.GraphInstance* graph);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial uint RunRenderer(SubstanceAir.Renderer* renderer, uint flags, ulong userData);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void StopRenderer(SubstanceAir.Renderer* renderer);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void SetRenderCallbacks(SubstanceAir.Renderer* renderer, SubstanceAir.RenderCallbacks* callbacks);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _sleep(uint milliseconds);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial SubstanceAir.PackageDesc* ConstructPackageDesc(SubstanceAir.PackageDesc* package, void* data, ulong size, SubstanceAir.OutputOptions* options);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void InstantiateGraphs(std.qn* graphs, SubstanceAir.PackageDesc* package);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void OverrideOutputFormat(SubstanceAir.OutputInstance* output, SubstanceAir.OutputFormat* format);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial std.qu* GrabOutputResult(SubstanceAir.OutputInstance* output, std.qu* result);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void InvalidateOutput(SubstanceAir.OutputInstance* output);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial SubstanceAir.ChannelUse GetDefaultChannelUse(SubstanceAir.OutputDesc* desc);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe partial bool ApplyPreset(SubstanceAir.Preset* preset, SubstanceAir.GraphInstance* graph, SubstanceAir.Preset.ApplyMode mode);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe partial bool ParsePreset(SubstanceAir.Preset* preset, sbyte* text);

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static unsafe partial void* _getFiberPtrId();

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint milliseconds);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void abort();

	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static partial void __security_init_cookie();

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void** __current_exception_context();

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	[DllImport("msvcp140", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern unsafe void** __current_exception();

	/// <summary>
	/// This placement form returns the storage the caller supplied and allocates nothing, so size
	/// and tag are ignored. Every placement overload below with a different tag type behaves the
	/// same way.
	/// </summary>
	internal static unsafe void* @new(ulong size, void* _Where, u.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal static unsafe void* @new(ulong _Size, void* _Where)
	{
		return _Where;
	}

	internal static long MaxInt64()
	{
		return long.MaxValue;
	}

	internal static ulong MaxUInt64()
	{
		return ulong.MaxValue;
	}

	internal unsafe static void Destroy(std.exception_ptr* self)
	{
		__ExceptionPtrDestroy((void*)self);
	}

	[SpecialName]
	internal unsafe static std.exception_ptr* Assign(std.exception_ptr* self, std.exception_ptr* _Rhs)
	{
		// The copy goes through __ExceptionPtrCopy instead of copying bytes. Returning self lets
		// assignments chain.
		__ExceptionPtrCopy((void*)self, (void*)_Rhs);
		return self;
	}

	internal unsafe static void* AllocateBytes(ulong _Bytes)
	{
		return @new(_Bytes);
	}

	internal static ulong SizeOfLength(ulong _Len)
	{
		return _Len;
	}

	internal unsafe static void OrphanAll(std._Container_base0* self)
	{
	}

	internal unsafe static void SwapProxies(std._Container_base0* self, std._Container_base0* other)
	{
	}

	internal unsafe static void AllocateProxy(std._Container_base0* self, std._Fake_allocator* allocator)
	{
	}

	/// <summary>
	/// Only the first eight bytes are copied; this assignment treats them as the whole iterator
	/// state.
	/// </summary>
	internal unsafe static std._Iterator_base12* Assign(std._Iterator_base12* self, std._Iterator_base12* _Right)
	{
		*(long*)self = *(long*)_Right;
		return self;
	}

	internal unsafe static std._Fake_proxy_ptr_impl* Construct(std._Fake_proxy_ptr_impl* self, std._Fake_allocator* allocator, std._Container_base0* container)
	{
		return self;
	}

	internal unsafe static void Destroy(std._Fake_proxy_ptr_impl* self)
	{
	}

	[SpecialName]
	internal unsafe static std.di* Assign(std.di* self, std.di* other)
	{
		return self;
	}

	internal unsafe static void* @new(ulong size, SubstanceAirMallocDummy* dummy, std.nothrow_t* tag)
	{
		// The tag and the dummy argument are ignored. The result is a 16-byte aligned block, the
		// same alignment the SubstanceAir allocators below use.
		return AlignedAllocate(size, 16ul);
	}

	internal unsafe static void delete(void* pointer, SubstanceAirMallocDummy* dummy, std.nothrow_t* tag)
	{
	}

	/// <summary>
	/// For the base descriptor, each kind test returns false and GetRawDefault returns null. The
	/// InputDescImage, InputDescString and InputDescNumericalBase overloads further down return
	/// true for their own kind.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNumerical(SubstanceAir.InputDescBase* self)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsImage(SubstanceAir.InputDescBase* self)
	{
		return false;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsString(SubstanceAir.InputDescBase* self)
	{
		return false;
	}

	internal unsafe static void* GetRawDefault(SubstanceAir.InputDescBase* self)
	{
		return null;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsImage(SubstanceAir.InputDescImage* self)
	{
		return true;
	}

	internal unsafe static void Destroy(SubstanceAir.InputDescImage* self)
	{
		// The image descriptor is torn down through its base part, so the base teardown must
		// handle the whole object.
		DestroyInputDesc((SubstanceAir.InputDescBase*)self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsString(SubstanceAir.InputDescString* self)
	{
		return true;
	}

	/// <summary>
	/// Reads the container's first eight bytes as a pointer to its array of InputInstanceBase
	/// pointers. The Data overloads for ec, du, mf and mh assume the same layout.
	/// </summary>
	internal unsafe static SubstanceAir.InputInstanceBase** Data(std.dv* self)
	{
		return *(SubstanceAir.InputInstanceBase***)self;
	}

	internal unsafe static SubstanceAir.Preset* Data(std.ec* self)
	{
		return *(SubstanceAir.Preset**)self;
	}

	internal unsafe static void Destroy(std.ed* self)
	{
		bzb(self);
	}

	internal unsafe static SubstanceAir.OutputInstance** Data(std.du* self)
	{
		return *(SubstanceAir.OutputInstance***)self;
	}

	internal unsafe static void Destroy(std.ei* self)
	{
		bzf(self);
	}

	internal unsafe static void Destroy(std.ej* self)
	{
		bzj(self);
	}

	internal unsafe static void Destroy(std.ek* self)
	{
		bzn(self);
	}

	internal unsafe static void Destroy(std.fk* self)
	{
	}

	internal unsafe static void Destroy(std.fo* self)
	{
	}

	internal unsafe static void Destroy(std.fp* self)
	{
	}

	/// <summary>
	/// This is an owning holder whose first field points to a container. Teardown is skipped when
	/// that pointer is null, so an empty holder destroys nothing. The Destroy overloads for fu, fv,
	/// fw and the later mo, mp, mq, nf, ng, nh, ni and nj follow the same pattern.
	/// </summary>
	internal unsafe static void Destroy(std.ft* self)
	{
		std.ek* owned = *(std.ek**)self;
		if (owned != null)
		{
			bzn(owned);
		}
	}

	internal unsafe static void Destroy(std.fu* self)
	{
		std.ej* owned = *(std.ej**)self;
		if (owned != null)
		{
			bzj(owned);
		}
	}

	internal unsafe static void Destroy(std.fv* self)
	{
		std.ei* owned = *(std.ei**)self;
		if (owned != null)
		{
			bzf(owned);
		}
	}

	internal unsafe static void Destroy(std.fw* self)
	{
		std.ed* owned = *(std.ed**)self;
		if (owned != null)
		{
			bzb(owned);
		}
	}

	/// <summary>
	/// Treats the container's own address as its allocator. The allocator methods shown in this
	/// file never read through self, so this address only has to be a valid pointer, not real
	/// allocator state.
	/// </summary>
	internal unsafe static SubstanceAir.fx* GetAllocator(std.ed* self)
	{
		return (SubstanceAir.fx*)self;
	}

	internal unsafe static SubstanceAir.fx* GetAllocatorConst(std.ed* self)
	{
		return (SubstanceAir.fx*)self;
	}

	/// <summary>
	/// Copying this allocator copies nothing, because none of the allocator methods here read any
	/// state from the allocator. The other allocator Construct and Assign overloads that just
	/// return self work the same way.
	/// </summary>
	internal unsafe static SubstanceAir.fx* Construct(SubstanceAir.fx* self, SubstanceAir.fx* _Al)
	{
		return self;
	}

	internal unsafe static SubstanceAir.ga* GetAllocator(std.ei* self)
	{
		return (SubstanceAir.ga*)self;
	}

	internal unsafe static SubstanceAir.ga* Construct(SubstanceAir.ga* self, SubstanceAir.ga* _Al)
	{
		return self;
	}

	internal unsafe static SubstanceAir.gd* GetAllocator(std.ej* self)
	{
		return (SubstanceAir.gd*)self;
	}

	internal unsafe static SubstanceAir.gd* Construct(SubstanceAir.gd* self, SubstanceAir.gd* _Al)
	{
		return self;
	}

	internal unsafe static SubstanceAir.gg* GetAllocator(std.ek* self)
	{
		return (SubstanceAir.gg*)self;
	}

	internal unsafe static SubstanceAir.gg* Construct(SubstanceAir.gg* self, SubstanceAir.gg* _Al)
	{
		return self;
	}

	internal unsafe static SubstanceAir.gj* GetAllocator(std.dt* self)
	{
		return (SubstanceAir.gj*)self;
	}

	internal unsafe static SubstanceAir.gj* GetAllocatorConst(std.dt* self)
	{
		return (SubstanceAir.gj*)self;
	}

	internal unsafe static SubstanceAir.gj* Construct(SubstanceAir.gj* self, SubstanceAir.gj* _Al)
	{
		return self;
	}

	internal unsafe static sbyte* Forward(sbyte* _Val)
	{
		return _Val;
	}

	internal unsafe static std.gp* GetAllocator(std.dj* self)
	{
		return (std.gp*)self;
	}

	internal unsafe static std.gp* GetAllocatorConst(std.dj* self)
	{
		return (std.gp*)self;
	}

	internal unsafe static void Destroy(std.fp._Bxty* self)
	{
	}

	internal unsafe static std.gp* Construct(std.gp* self, std.gp* _Al)
	{
		return self;
	}

	/// <summary>
	/// Chooses an allocation route by byte count. Zero bytes yields null without allocating.
	/// </summary>
	internal unsafe static sbyte* Allocate(std.gp* self, ulong _Count)
	{
		void* block;
		// Requests of 4096 bytes or more go to cew, for example 5000 → cew(5000). Requests from 1
		// to 4095 go to @new, for example 100 → @new(100).
		if (_Count >= 4096ul)
		{
			block = cew(_Count);
		}
		else if (_Count != 0ul)
		{
			block = @new(_Count);
		}
		else
		{
			block = null;
		}
		return (sbyte*)block;
	}

	/// <summary>
	/// Compares the two pointed-to values as unsigned 64-bit numbers and returns a pointer to the
	/// larger one. On a tie it returns _Left: 7 and 7 → _Left, 3 and 9 → _Right.
	/// </summary>
	internal unsafe static ulong* Max(ulong* _Left, ulong* _Right)
	{
		ulong* result;
		if ((ulong)(*(long*)_Left) >= (ulong)(*(long*)_Right))
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal static int Eof()
	{
		return -1;
	}

	/// <summary>
	/// Maps the end-of-file marker -1 to 0, so the result can never be mistaken for end-of-file.
	/// Any other value passes through: 65 → 65, -1 → 0.
	/// </summary>
	internal unsafe static int NotEof(int* _Meta)
	{
		int value = *_Meta;
		int result;
		if (value == -1)
		{
			result = 0;
		}
		else
		{
			result = value;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool EqIntType(int* _Left, int* _Right)
	{
		return (byte)(*_Left == *_Right ? 1 : 0) != 0;
	}

	/// <summary>
	/// The value passes through byte, so negative characters become 128 to 255; for example
	/// (sbyte)-1 becomes 255. This keeps every real character distinct from the -1 returned by Eof.
	/// </summary>
	internal unsafe static int ToIntType(sbyte* _Ch)
	{
		return (byte)(*_Ch);
	}

	/// <summary>
	/// Keeps only the low eight bits as a signed character, so 255 comes back as -1, reversing
	/// ToIntType.
	/// </summary>
	internal unsafe static sbyte ToCharType(int* _Meta)
	{
		return (sbyte)(*_Meta);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool CharEq(sbyte* _Left, sbyte* _Right)
	{
		return (byte)(*_Left == *_Right ? 1 : 0) != 0;
	}

	internal static int TranslateMode(int _Mode)
	{
		int flags = 0;
		int initial;
		// The result starts from 4 unless bit 1 of _Mode is set, in which case it starts from 0.
		if ((_Mode & 1) != 0)
		{
			initial = flags;
		}
		else
		{
			initial = 4;
		}
		flags = initial;
		// A clear bit 2 adds 2, bit 8 carries over as 8, and bit 4 becomes 16. Examples: _Mode 1 →
		// 0 | 2 = 2; _Mode 2 → 4; _Mode 3 → 0; _Mode 9 → 2 | 8 = 10; _Mode 6 → 4 | 16 = 20.
		if ((_Mode & 2) == 0)
		{
			flags = flags | 2;
		}
		if ((_Mode & 8) != 0)
		{
			flags = flags | 8;
		}
		if ((_Mode & 4) != 0)
		{
			flags = flags | 16;
		}
		return flags;
	}

	internal unsafe static SubstanceAir.fx* GetAllocator(std.gy* self)
	{
		return (SubstanceAir.fx*)self;
	}

	internal unsafe static SubstanceAir.fx* GetAllocatorConst(std.gy* self)
	{
		return (SubstanceAir.fx*)self;
	}

	/// <summary>
	/// The count parameter is not used; the block goes to AlignedFree by address alone. Every
	/// Deallocate in this file ignores count in the same way.
	/// </summary>
	internal unsafe static void Deallocate(SubstanceAir.fx* self, SubstanceAir.Preset.InputValue* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	/// <summary>
	/// Each InputValue slot is 80 bytes, so n = 3 requests 240 bytes at 16-byte alignment. The
	/// Allocate methods below use their own strides: 4 for ChannelUse and uint, 32 for dt, 1 for
	/// sbyte, 40 for lz, lx, nz and om, and 48 for oe, og, oi and ok.
	/// </summary>
	internal unsafe static SubstanceAir.Preset.InputValue* Allocate(SubstanceAir.fx* self, ulong n)
	{
		return (SubstanceAir.Preset.InputValue*)AlignedAllocate(n * 80ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.fx* Assign(SubstanceAir.fx* self, SubstanceAir.fx* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.ga* GetAllocator(std.gz* self)
	{
		return (SubstanceAir.ga*)self;
	}

	internal unsafe static SubstanceAir.ga* GetAllocatorConst(std.ei* self)
	{
		return (SubstanceAir.ga*)self;
	}

	internal unsafe static void DestroyRange(std.ei* self, SubstanceAir.ChannelUse* _First, SubstanceAir.ChannelUse* _Last)
	{
	}

	internal unsafe static void Deallocate(SubstanceAir.ga* self, SubstanceAir.ChannelUse* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static SubstanceAir.ChannelUse* Allocate(SubstanceAir.ga* self, ulong n)
	{
		return (SubstanceAir.ChannelUse*)AlignedAllocate(n * 4ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.ga* Assign(SubstanceAir.ga* self, SubstanceAir.ga* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.gd* GetAllocator(std.ha* self)
	{
		return (SubstanceAir.gd*)self;
	}

	internal unsafe static SubstanceAir.gd* GetAllocatorConst(std.ej* self)
	{
		return (SubstanceAir.gd*)self;
	}

	internal unsafe static void Deallocate(SubstanceAir.gd* self, std.dt* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static std.dt* Allocate(SubstanceAir.gd* self, ulong n)
	{
		return (std.dt*)AlignedAllocate(n * 32ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.gd* Assign(SubstanceAir.gd* self, SubstanceAir.gd* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.gg* GetAllocator(std.hb* self)
	{
		return (SubstanceAir.gg*)self;
	}

	internal unsafe static SubstanceAir.gg* GetAllocatorConst(std.ek* self)
	{
		return (SubstanceAir.gg*)self;
	}

	internal unsafe static void DestroyRange(std.ek* self, uint* _First, uint* _Last)
	{
	}

	internal unsafe static void Deallocate(SubstanceAir.gg* self, uint* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static uint* Allocate(SubstanceAir.gg* self, ulong n)
	{
		return (uint*)AlignedAllocate(n * 4ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.gg* Assign(SubstanceAir.gg* self, SubstanceAir.gg* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.gj* GetAllocator(std.fk* self)
	{
		return (SubstanceAir.gj*)self;
	}

	internal unsafe static SubstanceAir.gj* GetAllocatorConst(std.fk* self)
	{
		return (SubstanceAir.gj*)self;
	}

	internal unsafe static void SwapProxies(std.dt* self, std.dt* _Right)
	{
	}

	/// <summary>
	/// This caps the size at 2^63 − 1, lower than the ulong.MaxValue from TraitsMaxSize, so any
	/// accepted size can also be held as a non-negative long.
	/// </summary>
	internal unsafe static ulong MaxSize(std.dt* self)
	{
		return 9223372036854775807ul;
	}

	internal unsafe static void Deallocate(SubstanceAir.gj* self, sbyte* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static sbyte* Allocate(SubstanceAir.gj* self, ulong n)
	{
		return (sbyte*)AlignedAllocate(n, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.gj* Assign(SubstanceAir.gj* self, SubstanceAir.gj* other)
	{
		return self;
	}

	internal unsafe static std.gp* GetAllocator(std.fo* self)
	{
		return (std.gp*)self;
	}

	internal unsafe static std.gp* GetAllocatorConst(std.fo* self)
	{
		return (std.gp*)self;
	}

	internal unsafe static void SwapProxies(std.dj* self, std.dj* _Right)
	{
	}

	internal unsafe static ulong MaxSize(std.dj* self)
	{
		return 9223372036854775807ul;
	}

	internal unsafe static std.gp* SelectOnContainerCopy(std.gp* self)
	{
		return self;
	}

	internal unsafe static void AssignChar(sbyte* _Left, sbyte* _Right)
	{
		*_Left = *_Right;
	}

	/// <summary>
	/// Uses memmove, so overlapping ranges copy correctly, for example when characters shift within
	/// one string. It returns the destination so calls can chain.
	/// </summary>
	internal unsafe static sbyte* MoveChars(sbyte* _First1, sbyte* _First2, ulong _Count)
	{
		memmove((void*)_First1, (void*)_First2, _Count);
		return _First1;
	}

	internal unsafe static SubstanceAir.ga* GetAllocatorConst(std.gz* self)
	{
		return (SubstanceAir.ga*)self;
	}

	internal unsafe static SubstanceAir.gd* GetAllocatorConst(std.ha* self)
	{
		return (SubstanceAir.gd*)self;
	}

	internal unsafe static SubstanceAir.gg* GetAllocatorConst(std.hb* self)
	{
		return (SubstanceAir.gg*)self;
	}

	internal unsafe static ulong TraitsMaxSize(SubstanceAir.gj* _Al)
	{
		return ulong.MaxValue;
	}

	internal unsafe static ulong TraitsMaxSize(std.gp* allocator)
	{
		return ulong.MaxValue;
	}

	internal unsafe static ulong MaxSize(SubstanceAir.gj* self)
	{
		return ulong.MaxValue;
	}

	/// <summary>
	/// Compares the two stored pointers as unsigned addresses and returns the slot holding the
	/// higher one. A tie returns _Left.
	/// </summary>
	internal unsafe static sbyte** Max(sbyte** _Left, sbyte** _Right)
	{
		sbyte** result;
		if ((ulong)(*(long*)_Left) >= (ulong)(*(long*)_Right))
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal unsafe static sbyte* Unfancy(sbyte* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.dx* AddressOf(std.dx* _Val)
	{
		return _Val;
	}

	internal unsafe static SubstanceAir.fx* Forward(SubstanceAir.fx* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Writes the new pointer into the slot and returns the old one, so the caller takes over the
	/// previous block. For example, a slot holding A given B ends up holding B, and A is returned.
	/// </summary>
	internal unsafe static SubstanceAir.Preset.InputValue* Exchange(SubstanceAir.Preset.InputValue** _Val, void** _New_val)
	{
		long previous = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (SubstanceAir.Preset.InputValue*)previous;
	}

	/// <summary>
	/// Moves the range into raw storage at _Dest through cef, passing the container's own address
	/// as the allocator. The three overloads that follow do the same for ChannelUse, dt and uint
	/// elements.
	/// </summary>
	internal unsafe static SubstanceAir.Preset.InputValue* MoveUninitialized(std.ed* self, SubstanceAir.Preset.InputValue* _First, SubstanceAir.Preset.InputValue* _Last, SubstanceAir.Preset.InputValue* _Dest)
	{
		return cef(_First, _Last, _Dest, (SubstanceAir.fx*)self);
	}

	internal unsafe static SubstanceAir.ChannelUse* MoveUninitialized(std.ei* self, SubstanceAir.ChannelUse* _First, SubstanceAir.ChannelUse* _Last, SubstanceAir.ChannelUse* _Dest)
	{
		return cei(_First, _Last, _Dest, (SubstanceAir.ga*)self);
	}

	internal unsafe static std.dt* MoveUninitialized(std.ej* self, std.dt* _First, std.dt* _Last, std.dt* _Dest)
	{
		return cel(_First, _Last, _Dest, (SubstanceAir.gd*)self);
	}

	internal unsafe static uint* MoveUninitialized(std.ek* self, uint* _First, uint* _Last, uint* _Dest)
	{
		return ceo(_First, _Last, _Dest, (SubstanceAir.gg*)self);
	}

	internal unsafe static SubstanceAir.gj* Forward(SubstanceAir.gj* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Returns _Left unless _Right holds a strictly smaller unsigned value, so ties favour _Left as
	/// in Max: 4 and 4 → _Left, 9 and 2 → _Right.
	/// </summary>
	internal unsafe static ulong* Min(ulong* _Left, ulong* _Right)
	{
		ulong* result;
		if ((ulong)(*(long*)_Right) >= (ulong)(*(long*)_Left))
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal unsafe static std.gp* Forward(std.gp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void Destroy(sbyte** _Obj)
	{
	}

	/// <summary>
	/// Construct and ConstructCopy both copy the eight-byte pointer value into the uninitialized
	/// slot. Destroy for a pointer slot above does nothing, because a pointer needs no teardown.
	/// </summary>
	internal unsafe static void Construct(sbyte** _Obj, sbyte** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	internal unsafe static void ConstructCopy(sbyte** _Obj, sbyte** value)
	{
		*(long*)_Obj = *(long*)value;
	}

	internal unsafe static sbyte* Move(sbyte* _Val)
	{
		return _Val;
	}

	internal static ulong GetSizeOfCount(ulong _Count)
	{
		return _Count;
	}

	internal unsafe static void* AllocateBlock(ulong _Bytes)
	{
		if (_Bytes >= 4096ul)
		{
			return cew(_Bytes);
		}
		if (_Bytes != 0ul)
		{
			return @new(_Bytes);
		}
		return null;
	}

	internal unsafe static void DestroyRange(SubstanceAir.ChannelUse* _First, SubstanceAir.ChannelUse* _Last, SubstanceAir.ga* _Al)
	{
	}

	internal unsafe static void DestroyRange(uint* _First, uint* _Last, SubstanceAir.gg* _Al)
	{
	}

	internal unsafe static std.fp* AddressOf(std.fp* _Val)
	{
		return _Val;
	}

	internal unsafe static std.fp* Move(std.fp* _Val)
	{
		return _Val;
	}

	internal unsafe static SubstanceAir.fx* Construct(SubstanceAir.fx* self)
	{
		return self;
	}

	internal unsafe static SubstanceAir.gj* Construct(SubstanceAir.gj* self)
	{
		return self;
	}

	/// <summary>
	/// Zeroes the first eight bytes, so a newly constructed value reads as a null pointer through
	/// its first field.
	/// </summary>
	internal unsafe static std.fp._Bxty* Construct(std.fp._Bxty* self)
	{
		*(long*)self = 0L;
		return self;
	}

	internal unsafe static SubstanceAir.fx* Move(SubstanceAir.fx* _Arg)
	{
		return _Arg;
	}

	internal unsafe static SubstanceAir.Preset.InputValue** Forward(SubstanceAir.Preset.InputValue** _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Turns the pointer slot into a plain element pointer. The GetUnwrapped overloads below work
	/// the same way for their own element types.
	/// </summary>
	internal unsafe static SubstanceAir.Preset.InputValue* GetUnwrapped(SubstanceAir.Preset.InputValue** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.ga* Forward(SubstanceAir.ga* _Arg)
	{
		return _Arg;
	}

	internal unsafe static SubstanceAir.ChannelUse* GetUnwrapped(SubstanceAir.ChannelUse** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.gd* Forward(SubstanceAir.gd* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.dt* GetUnwrapped(std.dt** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.gg* Forward(SubstanceAir.gg* _Arg)
	{
		return _Arg;
	}

	internal unsafe static uint* GetUnwrapped(uint** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.gj* Move(SubstanceAir.gj* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.gp* Move(std.gp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static sbyte** AddressOf(sbyte** _Val)
	{
		return _Val;
	}

	internal unsafe static void* Voidify(sbyte** _It)
	{
		return (void*)_It;
	}

	internal unsafe static sbyte** Forward(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static sbyte** Move(sbyte** _Arg)
	{
		return _Arg;
	}

	internal unsafe static SubstanceAir.Preset.InputValue* Unfancy(SubstanceAir.Preset.InputValue* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// InputValue elements are destroyed through cgb. The ChannelUse and uint overloads do nothing,
	/// because those elements are 4-byte values copied bit for bit.
	/// </summary>
	internal unsafe static void TraitsDestroy(SubstanceAir.fx* _Al, SubstanceAir.Preset.InputValue* _Ptr)
	{
		cgb(_Ptr, 0u);
	}

	internal unsafe static SubstanceAir.ChannelUse* Unfancy(SubstanceAir.ChannelUse* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void TraitsDestroy(SubstanceAir.ga* _Al, SubstanceAir.ChannelUse* _Ptr)
	{
	}

	internal unsafe static std.dt* Unfancy(std.dt* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static uint* Unfancy(uint* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void TraitsDestroy(SubstanceAir.gg* _Al, uint* _Ptr)
	{
	}

	internal unsafe static std.gp* AddressOf(std.gp* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void Destroy(std.ii* self)
	{
	}

	internal unsafe static void Destroy(std.ik* self)
	{
	}

	[SpecialName]
	internal unsafe static SubstanceAir.ef* Assign(SubstanceAir.ef* self, SubstanceAir.ef* other)
	{
		return self;
	}

	internal unsafe static void Destroy(SubstanceAir.ga* self, SubstanceAir.ChannelUse* p)
	{
	}

	internal unsafe static void Destroy(SubstanceAir.gg* self, uint* p)
	{
	}

	internal unsafe static void Destroy(SubstanceAir.fx* self, SubstanceAir.Preset.InputValue* p)
	{
		cgb(p, 0u);
	}

	internal unsafe static SubstanceAir.Preset.InputValue* Forward(SubstanceAir.Preset.InputValue* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// InputValue elements are copy-constructed through cgq, not copied as raw bytes.
	/// </summary>
	internal unsafe static void TraitsConstruct(SubstanceAir.fx* _Al, SubstanceAir.Preset.InputValue* _Ptr, SubstanceAir.Preset.InputValue* value)
	{
		cgq(_Ptr, value);
	}

	internal unsafe static SubstanceAir.ChannelUse* Forward(SubstanceAir.ChannelUse* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Copies the element as a 4-byte integer, which matches the 4-byte stride used when ChannelUse
	/// arrays are allocated.
	/// </summary>
	internal unsafe static void TraitsConstruct(SubstanceAir.ga* _Al, SubstanceAir.ChannelUse* _Ptr, SubstanceAir.ChannelUse* value)
	{
		*(int*)_Ptr = *(int*)value;
	}

	internal unsafe static std.dt* Forward(std.dt* _Arg)
	{
		return _Arg;
	}

	internal unsafe static uint* Forward(uint* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void TraitsConstruct(SubstanceAir.gg* _Al, uint* _Ptr, uint* value)
	{
		*(int*)_Ptr = *(int*)value;
	}

	internal unsafe static void Construct(SubstanceAir.ga* self, SubstanceAir.ChannelUse* p, SubstanceAir.ChannelUse* value)
	{
		*(int*)p = *(int*)value;
	}

	internal unsafe static void Construct(SubstanceAir.gg* self, uint* p, uint* value)
	{
		*(int*)p = *(int*)value;
	}

	internal unsafe static void Construct(SubstanceAir.fx* self, SubstanceAir.Preset.InputValue* p, SubstanceAir.Preset.InputValue* value)
	{
		cgq(p, value);
	}

	internal unsafe static void* @new(ulong size, void* _Where, g.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void Adopt(std._Iterator_base0* self, void* parent)
	{
	}

	/// <summary>
	/// The numerical descriptor overrides the base answer of false shown earlier.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNumerical(SubstanceAir.InputDescNumericalBase* self)
	{
		return true;
	}

	/// <summary>
	/// Each value type reports a fixed size in bytes: lq and lm report 16, lp and ll 12, lo and lk
	/// 8, and ln and lj 4.
	/// </summary>
	internal unsafe static ulong ValueSize(SubstanceAir.lq* self)
	{
		return 16ul;
	}

	internal unsafe static ulong ValueSize(SubstanceAir.lp* self)
	{
		return 12ul;
	}

	internal unsafe static std.lz* Data(std.mf* self)
	{
		return *(std.lz**)self;
	}

	/// <summary>
	/// Tears the container down through ckr. The mh, ml, mr, ms, mz, na and ne overloads forward in
	/// the same way to their own routines.
	/// </summary>
	internal unsafe static void Destroy(std.mf* self)
	{
		ckr(self);
	}

	internal unsafe static ulong ValueSize(SubstanceAir.lo* self)
	{
		return 8ul;
	}

	internal unsafe static std.lx* Data(std.mh* self)
	{
		return *(std.lx**)self;
	}

	internal unsafe static void Destroy(std.mh* self)
	{
		ckv(self);
	}

	internal unsafe static ulong ValueSize(SubstanceAir.ln* self)
	{
		return 4ul;
	}

	internal unsafe static ulong ValueSize(SubstanceAir.lm* self)
	{
		return 16ul;
	}

	internal unsafe static ulong ValueSize(SubstanceAir.ll* self)
	{
		return 12ul;
	}

	internal unsafe static void Destroy(std.ml* self)
	{
		cld(self);
	}

	internal unsafe static ulong ValueSize(SubstanceAir.lk* self)
	{
		return 8ul;
	}

	internal unsafe static ulong ValueSize(SubstanceAir.lj* self)
	{
		return 4ul;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool NotEquals(std.lt* self, std.lt* _Right)
	{
		// Two iterators are compared by their stored element pointer alone, so iterators that hold
		// the same address compare equal whatever container they came from.
		return (byte)((byte)(*(long*)self == *(long*)_Right ? 1 : 0) == 0 ? 1 : 0) != 0;
	}

	/// <summary>
	/// Copies the container's first eight bytes, its element pointer, into result and returns
	/// result.
	/// </summary>
	internal unsafe static std.lt* Begin(std.ek* self, std.lt* result)
	{
		*(long*)result = *(long*)self;
		return result;
	}

	internal unsafe static void Destroy(std.mo* self)
	{
		std.ml* owned = *(std.ml**)self;
		if (owned != null)
		{
			cld(owned);
		}
	}

	internal unsafe static void Destroy(std.mp* self)
	{
		std.mh* owned = *(std.mh**)self;
		if (owned != null)
		{
			ckv(owned);
		}
	}

	internal unsafe static void Destroy(std.mq* self)
	{
		std.mf* owned = *(std.mf**)self;
		if (owned != null)
		{
			ckr(owned);
		}
	}

	internal unsafe static void Destroy(std.mr* self)
	{
		clq(self);
	}

	internal unsafe static void Destroy(std.ms* self)
	{
		clu(self);
	}

	internal unsafe static SubstanceAir.mt* GetAllocator(std.mf* self)
	{
		return (SubstanceAir.mt*)self;
	}

	internal unsafe static SubstanceAir.mt* Construct(SubstanceAir.mt* self, SubstanceAir.mt* _Al)
	{
		return self;
	}

	internal unsafe static SubstanceAir.mw* GetAllocator(std.mh* self)
	{
		return (SubstanceAir.mw*)self;
	}

	internal unsafe static SubstanceAir.mw* Construct(SubstanceAir.mw* self, SubstanceAir.mw* _Al)
	{
		return self;
	}

	internal unsafe static void Destroy(std.mz* self)
	{
		cmi(self);
	}

	internal unsafe static void Destroy(std.na* self)
	{
		cmm(self);
	}

	internal unsafe static SubstanceAir.nb* GetAllocator(std.ml* self)
	{
		return (SubstanceAir.nb*)self;
	}

	internal unsafe static SubstanceAir.nb* Construct(SubstanceAir.nb* self, SubstanceAir.nb* _Al)
	{
		return self;
	}

	internal unsafe static void Destroy(std.ne* self)
	{
		cmv(self);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool AreEqual(std.lt* self, std.lt* _Right)
	{
		return (byte)(*(long*)self == *(long*)_Right ? 1 : 0) != 0;
	}

	/// <summary>
	/// Stores only the element pointer. The container argument is not recorded, so the iterator
	/// keeps no link back to its container.
	/// </summary>
	internal unsafe static std.lt* Construct(std.lt* self, uint* _Parg, std._Container_base0* _Pvector)
	{
		*(long*)self = (long)_Parg;
		return self;
	}

	internal unsafe static void Destroy(std.nf* self)
	{
		std.ne* owned = *(std.ne**)self;
		if (owned != null)
		{
			cmv(owned);
		}
	}

	internal unsafe static void Destroy(std.ng* self)
	{
		std.na* owned = *(std.na**)self;
		if (owned != null)
		{
			cmm(owned);
		}
	}

	internal unsafe static void Destroy(std.nh* self)
	{
		std.mz* owned = *(std.mz**)self;
		if (owned != null)
		{
			cmi(owned);
		}
	}

	internal unsafe static void Destroy(std.ni* self)
	{
		std.ms* owned = *(std.ms**)self;
		if (owned != null)
		{
			clu(owned);
		}
	}

	internal unsafe static void Destroy(std.nj* self)
	{
		std.mr* owned = *(std.mr**)self;
		if (owned != null)
		{
			clq(owned);
		}
	}

	internal unsafe static SubstanceAir.nk* GetAllocator(std.mr* self)
	{
		return (SubstanceAir.nk*)self;
	}

	internal unsafe static SubstanceAir.nk* Construct(SubstanceAir.nk* self, SubstanceAir.nk* _Al)
	{
		return self;
	}

	internal unsafe static SubstanceAir.nn* GetAllocator(std.ms* self)
	{
		return (SubstanceAir.nn*)self;
	}

	internal unsafe static SubstanceAir.nn* Construct(SubstanceAir.nn* self, SubstanceAir.nn* _Al)
	{
		return self;
	}

	internal unsafe static SubstanceAir.mt* GetAllocator(std.nq* self)
	{
		return (SubstanceAir.mt*)self;
	}

	internal unsafe static SubstanceAir.mt* GetAllocatorConst(std.mf* self)
	{
		return (SubstanceAir.mt*)self;
	}

	internal unsafe static void Deallocate(SubstanceAir.mt* self, std.lz* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static std.lz* Allocate(SubstanceAir.mt* self, ulong n)
	{
		return (std.lz*)AlignedAllocate(n * 40ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.mt* Assign(SubstanceAir.mt* self, SubstanceAir.mt* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.mw* GetAllocator(std.nr* self)
	{
		return (SubstanceAir.mw*)self;
	}

	internal unsafe static SubstanceAir.mw* GetAllocatorConst(std.mh* self)
	{
		return (SubstanceAir.mw*)self;
	}

	internal unsafe static void Deallocate(SubstanceAir.mw* self, std.lx* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static std.lx* Allocate(SubstanceAir.mw* self, ulong n)
	{
		return (std.lx*)AlignedAllocate(n * 40ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.mw* Assign(SubstanceAir.mw* self, SubstanceAir.mw* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.ns* GetAllocator(std.mz* self)
	{
		return (SubstanceAir.ns*)self;
	}

	internal unsafe static SubstanceAir.ns* Construct(SubstanceAir.ns* self, SubstanceAir.ns* _Al)
	{
		return self;
	}

	internal unsafe static SubstanceAir.nv* GetAllocator(std.na* self)
	{
		return (SubstanceAir.nv*)self;
	}

	internal unsafe static SubstanceAir.nv* Construct(SubstanceAir.nv* self, SubstanceAir.nv* _Al)
	{
		return self;
	}

	internal unsafe static SubstanceAir.nb* GetAllocator(std.ny* self)
	{
		return (SubstanceAir.nb*)self;
	}

	internal unsafe static SubstanceAir.nb* GetAllocatorConst(std.ml* self)
	{
		return (SubstanceAir.nb*)self;
	}

	internal unsafe static void Deallocate(SubstanceAir.nb* self, std.nz* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static std.nz* Allocate(SubstanceAir.nb* self, ulong n)
	{
		return (std.nz*)AlignedAllocate(n * 40ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.nb* Assign(SubstanceAir.nb* self, SubstanceAir.nb* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.oa* GetAllocator(std.ne* self)
	{
		return (SubstanceAir.oa*)self;
	}

	internal unsafe static SubstanceAir.oa* Construct(SubstanceAir.oa* self, SubstanceAir.oa* _Al)
	{
		return self;
	}

	internal unsafe static void SwapProxies(std.lt* self, std.lt* _Right)
	{
	}

	internal unsafe static SubstanceAir.nk* GetAllocator(std.od* self)
	{
		return (SubstanceAir.nk*)self;
	}

	internal unsafe static SubstanceAir.nk* GetAllocatorConst(std.mr* self)
	{
		return (SubstanceAir.nk*)self;
	}

	internal unsafe static void Deallocate(SubstanceAir.nk* self, std.oe* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static std.oe* Allocate(SubstanceAir.nk* self, ulong n)
	{
		return (std.oe*)AlignedAllocate(n * 48ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.nk* Assign(SubstanceAir.nk* self, SubstanceAir.nk* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.nn* GetAllocator(std.of* self)
	{
		return (SubstanceAir.nn*)self;
	}

	internal unsafe static SubstanceAir.nn* GetAllocatorConst(std.ms* self)
	{
		return (SubstanceAir.nn*)self;
	}

	internal unsafe static void Deallocate(SubstanceAir.nn* self, std.og* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static std.og* Allocate(SubstanceAir.nn* self, ulong n)
	{
		return (std.og*)AlignedAllocate(n * 48ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.nn* Assign(SubstanceAir.nn* self, SubstanceAir.nn* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.mt* GetAllocatorConst(std.nq* self)
	{
		return (SubstanceAir.mt*)self;
	}

	internal unsafe static SubstanceAir.mw* GetAllocatorConst(std.nr* self)
	{
		return (SubstanceAir.mw*)self;
	}

	internal unsafe static SubstanceAir.ns* GetAllocator(std.oh* self)
	{
		return (SubstanceAir.ns*)self;
	}

	internal unsafe static SubstanceAir.ns* GetAllocatorConst(std.mz* self)
	{
		return (SubstanceAir.ns*)self;
	}

	internal unsafe static void Deallocate(SubstanceAir.ns* self, std.oi* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static std.oi* Allocate(SubstanceAir.ns* self, ulong n)
	{
		return (std.oi*)AlignedAllocate(n * 48ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.ns* Assign(SubstanceAir.ns* self, SubstanceAir.ns* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.nv* GetAllocator(std.oj* self)
	{
		return (SubstanceAir.nv*)self;
	}

	internal unsafe static SubstanceAir.nv* GetAllocatorConst(std.na* self)
	{
		return (SubstanceAir.nv*)self;
	}

	internal unsafe static void Deallocate(SubstanceAir.nv* self, std.ok* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static std.ok* Allocate(SubstanceAir.nv* self, ulong n)
	{
		return (std.ok*)AlignedAllocate(n * 48ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.nv* Assign(SubstanceAir.nv* self, SubstanceAir.nv* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.nb* GetAllocatorConst(std.ny* self)
	{
		return (SubstanceAir.nb*)self;
	}

	internal unsafe static SubstanceAir.oa* GetAllocator(std.ol* self)
	{
		return (SubstanceAir.oa*)self;
	}

	internal unsafe static SubstanceAir.oa* GetAllocatorConst(std.ne* self)
	{
		return (SubstanceAir.oa*)self;
	}

	internal unsafe static void Deallocate(SubstanceAir.oa* self, std.om* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static std.om* Allocate(SubstanceAir.oa* self, ulong n)
	{
		return (std.om*)AlignedAllocate(n * 40ul, 16ul);
	}

	[SpecialName]
	internal unsafe static SubstanceAir.oa* Assign(SubstanceAir.oa* self, SubstanceAir.oa* other)
	{
		return self;
	}

	internal unsafe static SubstanceAir.nk* GetAllocatorConst(std.od* self)
	{
		return (SubstanceAir.nk*)self;
	}

	internal unsafe static SubstanceAir.nn* GetAllocatorConst(std.of* self)
	{
		return (SubstanceAir.nn*)self;
	}

	internal unsafe static SubstanceAir.ns* GetAllocatorConst(std.oh* self)
	{
		return (SubstanceAir.ns*)self;
	}

	internal unsafe static SubstanceAir.nv* GetAllocatorConst(std.oj* self)
	{
		return (SubstanceAir.nv*)self;
	}

	internal unsafe static SubstanceAir.oa* GetAllocatorConst(std.ol* self)
	{
		return (SubstanceAir.oa*)self;
	}

	/// <summary>
	/// Unwrap, Peek and Get all read the iterator's stored pointer without changing it.
	/// </summary>
	internal unsafe static uint* Unwrap(std.lt* _It)
	{
		return *(uint**)_It;
	}

	internal unsafe static uint* Peek(std.lt* _It)
	{
		return *(uint**)_It;
	}

	/// <summary>
	/// The comparison is done by crv, which takes the string object and a character pointer.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool StringEquals(std.dt* _Left, sbyte* _Right)
	{
		return crv(_Left, _Right);
	}

	/// <summary>
	/// These MoveUninitialized overloads each pass the range and destination to their own routine
	/// and treat the container address as the allocator. This matches the earlier group for ed, ei,
	/// ej and ek.
	/// </summary>
	internal unsafe static std.lz* MoveUninitialized(std.mf* self, std.lz* _First, std.lz* _Last, std.lz* _Dest)
	{
		return ctf(_First, _Last, _Dest, (SubstanceAir.mt*)self);
	}

	internal unsafe static std.lx* MoveUninitialized(std.mh* self, std.lx* _First, std.lx* _Last, std.lx* _Dest)
	{
		return cti(_First, _Last, _Dest, (SubstanceAir.mw*)self);
	}

	internal unsafe static std.nz* MoveUninitialized(std.ml* self, std.nz* _First, std.nz* _Last, std.nz* _Dest)
	{
		return ctl(_First, _Last, _Dest, (SubstanceAir.nb*)self);
	}

	internal unsafe static std.hv* AddressOf(std.hv* _Val)
	{
		return _Val;
	}

	internal unsafe static std.oe* MoveUninitialized(std.mr* self, std.oe* _First, std.oe* _Last, std.oe* _Dest)
	{
		return cto(_First, _Last, _Dest, (SubstanceAir.nk*)self);
	}

	internal unsafe static std.og* MoveUninitialized(std.ms* self, std.og* _First, std.og* _Last, std.og* _Dest)
	{
		return ctr(_First, _Last, _Dest, (SubstanceAir.nn*)self);
	}

	internal unsafe static std.oi* MoveUninitialized(std.mz* self, std.oi* _First, std.oi* _Last, std.oi* _Dest)
	{
		return ctu(_First, _Last, _Dest, (SubstanceAir.ns*)self);
	}

	internal unsafe static std.ok* MoveUninitialized(std.na* self, std.ok* _First, std.ok* _Last, std.ok* _Dest)
	{
		return ctx(_First, _Last, _Dest, (SubstanceAir.nv*)self);
	}

	internal unsafe static std.om* MoveUninitialized(std.ne* self, std.om* _First, std.om* _Last, std.om* _Dest)
	{
		return cua(_First, _Last, _Dest, (SubstanceAir.oa*)self);
	}

	internal unsafe static SubstanceAir.Math.mc* Construct(SubstanceAir.Math.mc* self)
	{
		return self;
	}

	internal unsafe static SubstanceAir.Math.me* Construct(SubstanceAir.Math.me* self)
	{
		return self;
	}

	internal unsafe static SubstanceAir.Math.mg* Construct(SubstanceAir.Math.mg* self)
	{
		return self;
	}

	internal unsafe static SubstanceAir.Math.mm* Construct(SubstanceAir.Math.mm* self)
	{
		return self;
	}

	internal unsafe static uint* Get(std.lt* self)
	{
		return *(uint**)self;
	}

	internal unsafe static SubstanceAir.Math.mk* Construct(SubstanceAir.Math.mk* self)
	{
		return self;
	}

	internal unsafe static SubstanceAir.Math.eh* Construct(SubstanceAir.Math.eh* self)
	{
		return self;
	}

	/// <summary>
	/// Uses the same bit mapping as TranslateMode: _Mode 9 → 10, _Mode 6 → 20, _Mode 3 → 0.
	/// </summary>
	internal static int TranslateOpenMode(int _Mode)
	{
		int flags = 0;
		int initial;
		if ((_Mode & 1) != 0)
		{
			initial = flags;
		}
		else
		{
			initial = 4;
		}
		flags = initial;
		if ((_Mode & 2) == 0)
		{
			flags = flags | 2;
		}
		if ((_Mode & 8) != 0)
		{
			flags = flags | 8;
		}
		if ((_Mode & 4) != 0)
		{
			flags = flags | 16;
		}
		return flags;
	}

	/// <summary>
	/// Returns the caller's result storage unchanged; nothing from self is copied into it.
	/// </summary>
	internal unsafe static SubstanceAir.gj* GetAllocator(std.dt* self, SubstanceAir.gj* result)
	{
		return result;
	}

	internal unsafe static void VerifyRange(std.lt* _First, std.lt* _Last)
	{
	}

	/// <summary>
	/// Repositions the iterator by copying the pointer held in _UIt. The later Seek overload takes
	/// the pointer value directly.
	/// </summary>
	internal unsafe static void Seek(std.lt* _It, uint** _UIt)
	{
		*(long*)_It = *(long*)_UIt;
	}

	internal unsafe static SubstanceAir.mt* Forward(SubstanceAir.mt* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.lz* GetUnwrapped(std.lz** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.mw* Forward(SubstanceAir.mw* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.lx* GetUnwrapped(std.lx** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.nb* Forward(SubstanceAir.nb* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.nz* GetUnwrapped(std.nz** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.nk* Forward(SubstanceAir.nk* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.oe* GetUnwrapped(std.oe** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.nn* Forward(SubstanceAir.nn* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.og* GetUnwrapped(std.og** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.ns* Forward(SubstanceAir.ns* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.oi* GetUnwrapped(std.oi** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.nv* Forward(SubstanceAir.nv* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.ok* GetUnwrapped(std.ok** _It)
	{
		return *_It;
	}

	internal unsafe static SubstanceAir.oa* Forward(SubstanceAir.oa* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.om* GetUnwrapped(std.om** _It)
	{
		return *_It;
	}

	internal unsafe static std.lz* Unfancy(std.lz* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.lx* Unfancy(std.lx* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.nz* Unfancy(std.nz* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.oe* Unfancy(std.oe* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.og* Unfancy(std.og* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.oi* Unfancy(std.oi* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.ok* Unfancy(std.ok* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.om* Unfancy(std.om* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.op* AddressOf(std.op* _Val)
	{
		return _Val;
	}

	/// <summary>
	/// Reads into _Str up to _Delim through dzm and returns the stream so reads can chain.
	/// </summary>
	internal unsafe static std.eo* GetLine(std.eo* _Istr, std.dt* _Str, sbyte _Delim)
	{
		return dzm(_Istr, _Str, _Delim);
	}

	/// <summary>
	/// Each input instance type is destroyed through its base part using DestroyInputInstance. The
	/// overloads from lj to lq and the numerical base all do the same.
	/// </summary>
	internal unsafe static void Destroy(SubstanceAir.lj* self)
	{
		DestroyInputInstance((SubstanceAir.InputInstanceBase*)self);
	}

	internal unsafe static void Destroy(SubstanceAir.InputInstanceNumericalBase* self)
	{
		DestroyInputInstance((SubstanceAir.InputInstanceBase*)self);
	}

	internal unsafe static void Destroy(SubstanceAir.lk* self)
	{
		DestroyInputInstance((SubstanceAir.InputInstanceBase*)self);
	}

	internal unsafe static void Destroy(SubstanceAir.ll* self)
	{
		DestroyInputInstance((SubstanceAir.InputInstanceBase*)self);
	}

	internal unsafe static void Destroy(SubstanceAir.lm* self)
	{
		DestroyInputInstance((SubstanceAir.InputInstanceBase*)self);
	}

	internal unsafe static void Destroy(SubstanceAir.ln* self)
	{
		DestroyInputInstance((SubstanceAir.InputInstanceBase*)self);
	}

	internal unsafe static void Destroy(SubstanceAir.lo* self)
	{
		DestroyInputInstance((SubstanceAir.InputInstanceBase*)self);
	}

	internal unsafe static void Destroy(SubstanceAir.lp* self)
	{
		DestroyInputInstance((SubstanceAir.InputInstanceBase*)self);
	}

	internal unsafe static void Destroy(SubstanceAir.lq* self)
	{
		DestroyInputInstance((SubstanceAir.InputInstanceBase*)self);
	}

	internal unsafe static void Destroy(std.eo.sentry* self)
	{
		// The sentry is torn down through its base part using cvr.
		cvr((std.eo._Sentry_base*)self);
	}

	internal unsafe static void Seek(std.lt* self, uint* _It)
	{
		*(long*)self = (long)_It;
	}

	internal unsafe static uint** Forward(uint** _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.eo* Forward(std.eo* _Arg)
	{
		return _Arg;
	}

	internal unsafe static SubstanceAir.gj* AddressOf(SubstanceAir.gj* _Arg)
	{
		return _Arg;
	}

	internal unsafe static uint* ToAddress(uint* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static std.dt* Append(std.dt* self, sbyte _Ch)
	{
		// Appends one character through cye. Returning self lets appends chain.
		cye(self, _Ch);
		return self;
	}

	internal unsafe static std.lz* Forward(std.lz* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.lx* Forward(std.lx* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void TraitsConstruct(SubstanceAir.mw* _Al, std.lx* _Ptr, std.lx* value)
	{
		chc(_Ptr, value);
	}

	internal unsafe static std.nz* Forward(std.nz* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.oe* Forward(std.oe* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.og* Forward(std.og* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.oi* Forward(std.oi* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.ok* Forward(std.ok* _Arg)
	{
		return _Arg;
	}

	internal unsafe static std.om* Forward(std.om* _Arg)
	{
		return _Arg;
	}

	internal unsafe static void TraitsConstruct(SubstanceAir.oa* _Al, std.om* _Ptr, std.om* value)
	{
		czk(_Ptr, value);
	}

	internal unsafe static void Construct(SubstanceAir.mw* self, std.lx* p, std.lx* value)
	{
		chc(p, value);
	}

	internal unsafe static void Construct(SubstanceAir.oa* self, std.om* p, std.om* value)
	{
		czk(p, value);
	}

	internal unsafe static void* @new(ulong size, void* _Where, h.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static SubstanceAir.Preset* AsPreset(Native.NativePreset* self)
	{
		// Treats the NativePreset storage as a Preset that starts at the same address. Delete and
		// Destroy below rely on the same layout when they pass self to bxe.
		return (SubstanceAir.Preset*)self;
	}

	internal unsafe static void* @new(ulong size, void* _Where, m.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void OnProfileEvent(SubstanceAir.RenderCallbacks* self, SubstanceAir.ProfileEvent profileEvent)
	{
	}

	internal unsafe static void Destroy(Native.NativeSubstance.Callback* self)
	{
		// The callback object is torn down as render callbacks, starting at the same address.
		DestroyRenderCallbacks((SubstanceAir.RenderCallbacks*)self);
	}

	/// <summary>
	/// Always runs the renderer's teardown first. Bit 0 of flags then decides whether the 8-byte
	/// storage is also released: flags 1 destroys and frees, flags 0 only destroys. The original
	/// pointer is returned either way.
	/// </summary>
	internal unsafe static void* Delete(SubstanceAir.Renderer* self, uint flags)
	{
		DestroyRenderer(self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 8ul);
		}
		return (void*)self;
	}

	/// <summary>
	/// Allocates storage for a package, then builds the package in it from the given path bytes and
	/// size through dam. The returned pointer owns the storage.
	/// </summary>
	internal unsafe static Native.NativeSubstancePackage* LoadPackage(Native.NativeSubstance* self, byte* path, uint size)
	{
		// The storage is 40 bytes from @new, and the same size goes back to delete if construction
		// fails.
		Native.NativeSubstancePackage* memory = (Native.NativeSubstancePackage*)@new(40ul);
		bool constructed = false;
		Native.NativeSubstancePackage* package;
		try
		{
			// If the allocation returns null, dam is skipped and null is returned.
			if (memory != null)
			{
				package = dam(memory, path, size);
			}
			else
			{
				package = null;
			}
			// This flag is set only after dam returns. The finally block therefore frees the
			// storage only when dam threw, and on success the storage belongs to the returned
			// package.
			constructed = true;
		}
		finally
		{
			if (!constructed)
			{
				delete((void*)memory, 40ul);
			}
		}
		return package;
	}

	internal unsafe static void* @new(ulong size, void* _Where, ab.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static SubstanceAir.GraphInstance* GetGraph(std.qm* self)
	{
		return *(SubstanceAir.GraphInstance**)self;
	}

	internal unsafe static std.qo* At(std.qn* self, ulong _Pos)
	{
		// Elements sit 16 bytes apart, starting from the base pointer in the first field: position
		// 2 gives base + 32. The position is not checked here, so _Pos must be below the element
		// count.
		return (std.qo*)((long)(_Pos * 16ul) + *(long*)self);
	}

	internal unsafe static void Destroy(std.qn* self)
	{
		dax(self);
	}

	internal unsafe static SubstanceAir.qp* GetAllocator(std.qn* self)
	{
		return (SubstanceAir.qp*)self;
	}

	/// <summary>
	/// Like the other Deallocate methods, this ignores count and frees through AlignedFree.
	/// </summary>
	internal unsafe static void Deallocate(SubstanceAir.qp* self, std.qo* p, ulong count)
	{
		AlignedFree((void*)p);
	}

	internal unsafe static SubstanceAir.qp* GetAllocator(std.qr* self)
	{
		return (SubstanceAir.qp*)self;
	}

	internal unsafe static SubstanceAir.qp* GetFirst(SubstanceAir.qp* self)
	{
		return self;
	}

	internal unsafe static std.qo* Unfancy(std.qo* _Ptr)
	{
		return _Ptr;
	}

	internal unsafe static void* @new(ulong size, void* _Where, r.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static SubstanceTexture_* ToTexture(SubstanceAir.TextureAgnostic* texture, SubstanceAir.lr* _dummyParam)
	{
		return (SubstanceTexture_*)texture;
	}

	/// <summary>
	/// Works out bytes per pixel from two independent parts of the format: the channel layout and
	/// the width of each channel.
	/// </summary>
	internal static int GetPixelSize(SubstanceWrapper.SubstanceFormat format)
	{
		// Masking with Format_L keeps the channel-layout bits, which the second switch maps to a
		// channel count.
		SubstanceWrapper.SubstanceFormat channelFormat = format & SubstanceWrapper.SubstanceFormat.Format_L;
		int bytesPerChannel = 0;
		// Bits 16 and 64 decide the bytes per channel: neither bit gives 1, 16 alone or both bits
		// (80) give 2, and 64 alone gives 4.
		switch ((int)format & 80)
		{
		case 0:
			bytesPerChannel = 1;
			break;
		case 16:
		case 80:
			bytesPerChannel = 2;
			break;
		case 64:
			bytesPerChannel = 4;
			break;
		}
		int channelCount = 0;
		// RAW and RGBx count as 4 channels, RGB as 3 and L as 1. Any other layout leaves 0, which
		// makes the whole result 0. For example, RGB with bit 16 set gives 3 × 2 = 6 bytes per
		// pixel.
		switch (channelFormat)
		{
		case SubstanceWrapper.SubstanceFormat.Format_RAW:
		case SubstanceWrapper.SubstanceFormat.Format_RGBx:
			channelCount = 4;
			break;
		case SubstanceWrapper.SubstanceFormat.Format_RGB:
			channelCount = 3;
			break;
		case SubstanceWrapper.SubstanceFormat.Format_L:
			channelCount = 1;
			break;
		}
		return channelCount * bytesPerChannel;
	}

	internal unsafe static SubstanceAir.RenderResultBase* Get(std.qu* self)
	{
		return *(SubstanceAir.RenderResultBase**)self;
	}

	internal unsafe static SubstanceAir.RenderResultBase* Peek(std.qu* self)
	{
		return *(SubstanceAir.RenderResultBase**)self;
	}

	internal unsafe static SubstanceAir.qw* GetDeleter(std.qv* self)
	{
		return (SubstanceAir.qw*)self;
	}

	/// <summary>
	/// This is a move: the pointer is taken from _Right and _Right is set to null, so only self
	/// owns the result afterwards.
	/// </summary>
	internal unsafe static std.qu* Construct(std.qu* self, std.qu* _Right)
	{
		SubstanceAir.RenderResultBase* result = *(SubstanceAir.RenderResultBase**)_Right;
		*(long*)_Right = 0L;
		*(SubstanceAir.RenderResultBase**)self = result;
		return self;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool IsNull(std.qu* _Left, void* nullValue)
	{
		// Only checks whether the stored pointer is zero; the nullValue argument is never read.
		return (byte)(*(long*)_Left == 0L ? 1 : 0) != 0;
	}

	/// <summary>
	/// Gives up ownership: the pointer is returned and the slot is set to null, so the holder no
	/// longer frees it.
	/// </summary>
	internal unsafe static SubstanceAir.RenderResultBase* Release(std.qu* self)
	{
		long result = *(long*)self;
		*(long*)self = 0L;
		return (SubstanceAir.RenderResultBase*)result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static bool HasValue(std.qu* self)
	{
		byte flag;
		// A non-null stored pointer gives true and a null pointer gives false.
		if (*(long*)self == 0L)
		{
			flag = 0;
		}
		else
		{
			flag = 1;
		}
		byte result = flag;
		return result != 0;
	}

	internal unsafe static SubstanceAir.qw* GetDeleter(std.qu* self)
	{
		return (SubstanceAir.qw*)self;
	}

	internal unsafe static SubstanceAir.qw* Forward(SubstanceAir.qw* _Arg)
	{
		return _Arg;
	}

	/// <summary>
	/// Stores only the pointer. The deleter arguments are not kept, since the deleter shares the
	/// holder's address, as GetDeleter shows.
	/// </summary>
	internal unsafe static std.qv* Construct(std.qv* self, std._One_then_variadic_args_t tag, SubstanceAir.qw* _Val1, SubstanceAir.RenderResultBase** pointer)
	{
		*(long*)self = *(long*)pointer;
		return self;
	}

	/// <summary>
	/// Like the InputValue Exchange above, this stores the new pointer and returns the previous one
	/// to the caller.
	/// </summary>
	internal unsafe static SubstanceAir.RenderResultBase* Exchange(SubstanceAir.RenderResultBase** _Val, void** _New_val)
	{
		long previous = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (SubstanceAir.RenderResultBase*)previous;
	}

	internal unsafe static SubstanceAir.RenderResultBase** Forward(SubstanceAir.RenderResultBase** _Arg)
	{
		return _Arg;
	}

	internal unsafe static void* @new(ulong size, void* _Where, ac.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static sbyte* ToAnsi(string @string)
	{
		// Marshal.StringToHGlobalAnsi allocates unmanaged memory that must be released with
		// Marshal.FreeHGlobal. A null string gives a null pointer.
		IntPtr buffer = Marshal.StringToHGlobalAnsi(@string);
		return (sbyte*)buffer.ToPointer();
	}

	/// <summary>
	/// bxe always destroys the preset. Bit 0 of flags also frees its 120-byte storage; flags 0 only
	/// destroys.
	/// </summary>
	internal unsafe static void* Delete(Native.NativePreset* self, uint flags)
	{
		bxe((SubstanceAir.Preset*)self);
		if ((flags & 1u) != 0u)
		{
			delete((void*)self, 120ul);
		}
		return (void*)self;
	}

	internal unsafe static void Destroy(Native.NativePreset* self)
	{
		bxe((SubstanceAir.Preset*)self);
	}

	internal unsafe static void* @new(ulong size, void* _Where, e.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal unsafe static void* @new(ulong size, void* _Where, l.__clr_placement_new_t tag)
	{
		return _Where;
	}

	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		// Both exceptions are kept: innerException is what stopped the module from loading, and
		// nestedException is what failed during the cleanup that followed.
		throw new d.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new d.ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new d.ModuleLoadException(errorMessage, innerException);
	}

	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		// The handler is added to the module uninitializer list. RegisterUnloadHandlers uses this
		// to attach OnDomainUnload.
		d.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		// Reasons 0 and 1 return false; any other value, including ones not listed, returns true.
		uint reason = __scrt_native_dllmain_reason;
		switch (reason)
		{
		case 0:
		case 1:
			return false;
		}
		return true;
	}

	[SecuritySafeCritical]
	internal static unsafe int KeepAliveCallback(void* cookie)
	{
		// Passes a boxed constant to GC.KeepAlive and always returns 0; the cookie is not used.
		GC.KeepAlive((object)int.MaxValue);
		return 0;
	}

	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsNativeInitialization()
	{
		int result;
		// && binds more tightly than ||, so native initialization is needed when dcu() holds and
		// bqv is false, or when dcv() holds, brb is false and the startup state is still
		// uninitialized. The startup-state check applies only to the second case.
		if (dcu() && !bqv || dcv() && !brb && __scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return (byte)result != 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool GetStartupFlag()
	{
		return bqt;
	}

	internal static void ResetInitialized()
	{
		// Each Reset method puts one state field back to zero or false, so initialization can
		// start over from a clean state.
		initialized = 0;
	}

	internal static void ResetUninitialized()
	{
		uninitialized = 0;
	}

	internal static void ResetDefaultDomainFlag()
	{
		isDefaultDomain = false;
	}

	internal static void ResetProgressPerProcess()
	{
		progressPerProcess = (d.Progress)0;
	}

	internal static void ResetProgressVtables()
	{
		progressVtables = (d.Progress)0;
	}

	internal static void ResetProgressPerAppDomain()
	{
		progressPerAppDomain = (d.Progress)0;
	}

	internal static void ResetProgressNative()
	{
		progressNative = (d.Progress)0;
	}

	[SecuritySafeCritical]
	internal unsafe static void InitializeDefaultAppDomain(d.LanguageSupport* self)
	{
		// The message is set before dcy runs, so if dcy fails, Initialize reports this text
		// through GetHandleTarget.
		SetHandleTarget((rb*)self, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		dcy();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void RegisterUnloadHandlers(d.LanguageSupport* self)
	{
		// As above, the message is set first so that a failure while registering is reported with
		// this text.
		SetHandleTarget((rb*)self, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(new EventHandler(OnDomainUnload));
	}

	[SecurityCritical]
	internal static void UninitializeAppDomain()
	{
		// The app-domain exit callback runs here; OnDomainUnload and CleanupInitialization both
		// reach it through this method.
		_app_exit_callback();
	}

	[SecurityCritical]
	internal unsafe static int UninitializeDefaultDomain(void* cookie)
	{
		// Runs the exit callback, then clears bqv and brb. _cexit runs only when bqy is set, and
		// in that case the native startup state goes back to uninitialized and bqy is cleared, so
		// it runs at most once per initialization. Always returns 0.
		_exit_callback();
		bqv = false;
		if (bqy)
		{
			_cexit();
			__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			bqy = false;
		}
		brb = false;
		return 0;
	}

	[SecurityCritical]
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnDomainUnload(object sender, EventArgs e)
	{
		// Both conditions must hold: the module is initialized, and this call is the first to flip
		// uninitialized from 0 to 1. A repeated or concurrent unload therefore does nothing.
		if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
		{
			// The decrement undoes the increment made in Initialize. Only the call that brings bqw
			// to zero also calls ddp after the app-domain cleanup.
			bool isLast = Interlocked.Decrement(ref bqw) == 0;
			UninitializeAppDomain();
			if ((byte)(isLast ? 1 : 0) != 0)
			{
				ddp();
			}
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void CleanupInitialization(d.LanguageSupport* self, Exception innerException)
	{
		// Rolls back a partly completed Initialize: it lowers bqw, runs the app-domain cleanup,
		// and calls ddp if this was the last reference.
		try
		{
			bool isLast = (byte)(Interlocked.Decrement(ref bqw) == 0 ? 1 : 0) != 0;
			UninitializeAppDomain();
			if (isLast)
			{
				ddp();
			}
		}
		catch (Exception nestedException)
		{
			// Any failure during cleanup is rethrown as a nested module-load exception that
			// carries both the original failure and the cleanup failure. The bare catch below
			// covers exceptions that are not derived from Exception.
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[SecurityCritical]
	internal unsafe static d.LanguageSupport* ConstructLanguageSupport(d.LanguageSupport* self)
	{
		// Gives the slot a GCHandle with no target. SetHandleTarget and GetHandleTarget later
		// store and read the failure message through it, and DestroyLanguageSupport frees it.
		AllocateHandle((rb*)self);
		return self;
	}

	[SecurityCritical]
	internal unsafe static void DestroyLanguageSupport(d.LanguageSupport* self)
	{
		FreeHandle((rb*)self);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void Initialize(d.LanguageSupport* self)
	{
		bool countIncremented = false;
		// PrepareConstrainedRegions marks the following try as a constrained region, and the
		// finally block inside it runs without interruption by thread aborts.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleTarget((rb*)self, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				// The increment sits in the finally of an empty try, so the count and
				// countIncremented are always updated together. This prevents the catch blocks
				// from lowering a count that was never raised.
				Interlocked.Increment(ref bqw);
				countIncremented = true;
			}
			// ddm does the rest of the initialization; any exception from it reaches the catch
			// blocks below.
			ddm(self);
		}
		catch (Exception ex)
		{
			// Cleanup runs only if bqw was raised, which keeps the count balanced when the failure
			// happened before the increment.
			if (countIncremented)
			{
				CleanupInitialization(self, ex);
			}
			// The message is whatever the handle holds at this point. A SetHandleTarget call made
			// during ddm therefore changes which text is reported.
			ThrowModuleLoadException(GetHandleTarget((rb*)self), ex);
		}
		catch
		{
			if (countIncremented)
			{
				CleanupInitialization(self, null);
			}
			ThrowModuleLoadException(GetHandleTarget((rb*)self), null);
		}
	}

	[SecuritySafeCritical]
	internal unsafe static string GetHandleTarget(rb* self)
	{
		// The slot's first eight bytes are read as the GCHandle. AllocateHandle must have run, and
		// FreeHandle must not have run yet. The target is expected to be a string.
		IntPtr intPtr = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtr;
		return (string)gCHandle.Target;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static rb* SetHandleTarget(rb* self, string t)
	{
		IntPtr intPtr = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtr;
		// Replaces the handle's target in place, so the slot keeps the same handle value.
		gCHandle.Target = t;
		return self;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void FreeHandle(rb* self)
	{
		IntPtr intPtr = new IntPtr(*(long*)self);
		GCHandle gCHandle = (GCHandle)intPtr;
		// Frees the handle and zeroes the slot, so a later read through this slot finds no handle.
		gCHandle.Free();
		*(long*)self = 0L;
	}

	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static rb* AllocateHandle(rb* self)
	{
		// GCHandle.Alloc(null) creates a normal handle with no target yet. Its raw value is stored
		// in the slot's first eight bytes.
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(long*)self = (long)intPtr;
		return self;
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void __ehvec_dtor(void* ptr, ulong size, int count, delegate*<void*, void> destructor)
	{
		// The int count is widened to ulong and passed to the ulong overload of __ehvec_dtor,
		// together with the element size and destructor.
		__ehvec_dtor(ptr, size, (ulong)count, destructor);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static ValueType GetLockHandle()
	{
		// Rebuilds the GCHandle from the stored raw pointer and returns it boxed. While lockHandle
		// is null, the result is null.
		if (lockHandle != null)
		{
			IntPtr intPtr = new IntPtr(lockHandle);
			return (ValueType)GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		// lockHandle is cleared first and the new object is then passed to dec.
		lockHandle = null;
		dec(value);
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockCreated()
	{
		int result;
		// The lock counts as created whenever ded() returns a non-null object.
		if (ded() == null)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		return (byte)result != 0;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void AddLockReference()
	{
		// The first reference creates a new lock object and restarts the count at 0, so the first
		// reference takes the count to 1.
		if (!IsLockCreated())
		{
			SetLockObject(new object());
			lockReferenceCount = 0;
		}
		lockReferenceCount++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void RemoveLockReference()
	{
		// The count is lowered first. Only the call that reaches exactly 0 calls dee.
		lockReferenceCount--;
		if (lockReferenceCount == 0)
		{
			dee();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		// Monitor.Enter and Monitor.Exit both use the object from ded(), so the lock must already
		// exist; TryEnterLock and TryExitLock check that first.
		Monitor.Enter(ded());
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ExitLock()
	{
		Monitor.Exit(ded());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		// Returns false without locking when no lock object exists yet; otherwise it enters the
		// lock and returns true.
		bool entered = false;
		if (IsLockCreated())
		{
			EnterLock();
			entered = true;
		}
		return entered;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		// Matches TryEnterLock: it exits only when a lock object exists and reports whether it
		// did.
		bool exited = false;
		if (IsLockCreated())
		{
			ExitLock();
			exited = true;
		}
		return exited;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool InitializeLock()
	{
		// Adds a reference and reports whether the lock object now exists. The _initatexit methods
		// create their exit lists only when this returns true.
		AddLockReference();
		return IsLockCreated();
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ReleaseLock()
	{
		// Each InitializeLock call should be matched by one ReleaseLock, so that the count reaches
		// 0 and dee runs exactly once.
		RemoveLockReference();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_m()
	{
		bool flag = true;
		int result = 0;
		if (InitializeLock() == flag)
		{
			// Marshal.AllocHGlobal throws instead of returning null when it runs out of memory.
			// The 256 bytes give 32 entries of eight bytes each, which is the value stored in btd.
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			// The list start is stored encoded, and btg is set to the same value, so the list
			// starts empty. Either pointer must go through DecodePointer before it is used as an
			// address.
			btc = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			btg = btc;
			btd = 32uL;
			result = 1;
		}
		// Returns 1 only when the list was set up and 0 when InitializeLock reports no lock.
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static int _initatexit_app_domain()
	{
		bool flag = true;
		if (InitializeLock() == flag)
		{
			// Works like _initatexit_m but fills the app-domain fields: 256 bytes, begin and end
			// both set to the encoded start, and a capacity of 32. It returns 1 even when
			// InitializeLock reports no lock and the list is not created.
			IntPtr intPtr = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		// The handle comes from the module that defines the ThisModule type, so method tokens are
		// resolved against this module.
		return typeof(d.ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveFunction(delegate*<void*> methodToken)
	{
		// The function pointer value is taken as a method token, truncated to int, and resolved in
		// this module to its native entry point. The token must therefore fit in 32 bits and
		// belong to this module.
		IntPtr functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
