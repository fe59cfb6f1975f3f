// Stand-in for the C++ runtime that the mixed-mode wrapper was compiled against (outside native code
// that can't be had here): the opaque std:: structures (decompiled under short names), the C++
// exception and start-up records, the placement-new tags, msclr's lock and the C++ runtime helpers
// that Module1 calls. The std structures are only handled by pointer in Module1's own C++ glue, which
// the wrapper's jobs do not reach, so they are empty; the helpers that would empty them free nothing,
// and those that would have to read or copy one throw NotSupportedException. This machine has no native
// part to start or stop, so the module start-up and exit steps have nothing to do. The engine itself
// stands in Engine.cs.
using System.Runtime.InteropServices;

namespace std
{
	internal struct _Container_base0 { } internal struct _Fake_allocator { } internal struct _Fake_proxy_ptr_impl { } internal struct _Iterator_base0 { }
	internal struct _Iterator_base12 { } internal struct _One_then_variadic_args_t { } internal struct di { } internal struct dj { }
	internal struct dt { } internal struct du { } internal struct dv { } internal struct dx { }
	internal struct ec { } internal struct ed { } internal struct ei { } internal struct ej { }
	internal struct ek { } internal struct em { } internal struct eq { } internal struct es { }
	internal struct fa { } internal struct fk { } internal struct fo { } internal struct ft { }
	internal struct fu { } internal struct fv { } internal struct fw { } internal struct gp { }
	internal struct gy { } internal struct gz { } internal struct ha { } internal struct hb { }
	internal struct hv { } internal struct ii { } internal struct ik { } internal struct ios_base { }
	internal struct lt { } internal struct lx { } internal struct lz { } internal struct mf { }
	internal struct mh { } internal struct ml { } internal struct mo { } internal struct mp { }
	internal struct mq { } internal struct mr { } internal struct ms { } internal struct mz { }
	internal struct na { } internal struct ne { } internal struct nf { } internal struct ng { }
	internal struct nh { } internal struct ni { } internal struct nj { } internal struct nothrow_t { }
	internal struct nq { } internal struct nr { } internal struct ny { } internal struct nz { }
	internal struct od { } internal struct oe { } internal struct of { } internal struct og { }
	internal struct oh { } internal struct oi { } internal struct oj { } internal struct ok { }
	internal struct ol { } internal struct om { } internal struct op { } internal struct qm { }
	internal struct qn { } internal struct qo { } internal struct qr { } internal struct qu { }
	internal struct qv { }
	internal struct eo { internal struct _Sentry_base { } internal struct sentry { } }
	internal struct fp { internal struct _Bxty { } }
}

internal struct _EXCEPTION_POINTERS { }
internal struct __std_exception_data { }
internal struct _s__ThrowInfo { }
internal struct SubstanceAirMallocDummy { }
internal struct SubstanceTexture_ { }
/// <summary>A GCHandle slot (Module1.AllocateHandle and its siblings read its first 8 bytes).</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct rb { }

internal enum __scrt_native_startup_state { uninitialized }

namespace u { internal struct __clr_placement_new_t { } }
namespace g { internal struct __clr_placement_new_t { } }
namespace h { internal struct __clr_placement_new_t { } }
namespace m { internal struct __clr_placement_new_t { } }
namespace ab { internal struct __clr_placement_new_t { } }
namespace r { internal struct __clr_placement_new_t { } }
namespace ac { internal struct __clr_placement_new_t { } }
namespace e { internal struct __clr_placement_new_t { } }
namespace l { internal struct __clr_placement_new_t { } }

namespace d
{
	/// <summary>The module start-up record: its first 8 bytes hold the GCHandle of the stage message.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport { }

	internal enum Progress { NotStarted }

	/// <summary>Marks this module; Module1.GetThisModuleHandle takes its Module.</summary>
	internal class ThisModule { }
}

namespace msclr
{
	/// <summary>msclr::lock: holds the object's monitor from construction until disposal.</summary>
	internal sealed class @lock : IDisposable
	{
		private readonly object target;

		public @lock(object target)
		{
			this.target = target;
			Monitor.Enter(target);
		}

		public void Dispose()
		{
			Monitor.Exit(target);
		}
	}
}

internal partial class Module1
{
	// Module start-up state of the C runtime.
	internal static uint __scrt_native_dllmain_reason;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	internal static bool bqt, bqv, bqy, brb;
	internal static int bqw;
	internal static unsafe delegate*<void>* btc, btg;
	internal static ulong btd;

	/// <summary>No native part needs starting: neither check reports work.</summary>
	internal static bool dcu() => false;
	internal static bool dcv() => false;
	internal static void dcy() { }
	internal static unsafe void ddm(d.LanguageSupport* self) { }
	internal static void ddp() { }
	internal static void _app_exit_callback() { }
	internal static void _exit_callback() { }

	/// <summary>The module lock lives behind a GCHandle in lockHandle (see GetLockHandle).</summary>
	internal static unsafe void dec(object value)
	{
		lockHandle = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(value));
	}

	internal static unsafe object ded()
	{
		return lockHandle == null ? null : GCHandle.FromIntPtr((IntPtr)lockHandle).Target;
	}

	internal static unsafe void dee()
	{
		if (lockHandle != null)
		{
			GCHandle.FromIntPtr((IntPtr)lockHandle).Free();
			lockHandle = null;
		}
	}

	/// <summary>Destroys count elements of size bytes each, last first.</summary>
	internal static unsafe void __ehvec_dtor(void* ptr, ulong size, ulong count, delegate*<void*, void> destructor)
	{
		for (ulong i = count; i > 0; i--)
			destructor((byte*)ptr + (i - 1) * size);
	}

	internal static unsafe void* cew(ulong bytes) => @new(bytes);

	// Moving a range of elements into uninitialised storage: the bytes move, the end of the copy is returned.
	private static unsafe T* Relocate<T>(T* first, T* last, T* dest) where T : unmanaged
	{
		long bytes = (byte*)last - (byte*)first;
		Buffer.MemoryCopy(first, dest, bytes, bytes);
		return (T*)((byte*)dest + bytes);
	}

	internal static unsafe SubstanceAir.Preset.InputValue* cef(SubstanceAir.Preset.InputValue* first, SubstanceAir.Preset.InputValue* last, SubstanceAir.Preset.InputValue* dest, SubstanceAir.fx* al) => Relocate(first, last, dest);
	internal static unsafe SubstanceAir.ChannelUse* cei(SubstanceAir.ChannelUse* first, SubstanceAir.ChannelUse* last, SubstanceAir.ChannelUse* dest, SubstanceAir.ga* al) => Relocate(first, last, dest);
	internal static unsafe std.dt* cel(std.dt* first, std.dt* last, std.dt* dest, SubstanceAir.gd* al) => Relocate(first, last, dest);
	internal static unsafe uint* ceo(uint* first, uint* last, uint* dest, SubstanceAir.gg* al) => Relocate(first, last, dest);
	internal static unsafe std.lz* ctf(std.lz* first, std.lz* last, std.lz* dest, SubstanceAir.mt* al) => Relocate(first, last, dest);
	internal static unsafe std.lx* cti(std.lx* first, std.lx* last, std.lx* dest, SubstanceAir.mw* al) => Relocate(first, last, dest);
	internal static unsafe std.nz* ctl(std.nz* first, std.nz* last, std.nz* dest, SubstanceAir.nb* al) => Relocate(first, last, dest);
	internal static unsafe std.oe* cto(std.oe* first, std.oe* last, std.oe* dest, SubstanceAir.nk* al) => Relocate(first, last, dest);
	internal static unsafe std.og* ctr(std.og* first, std.og* last, std.og* dest, SubstanceAir.nn* al) => Relocate(first, last, dest);
	internal static unsafe std.oi* ctu(std.oi* first, std.oi* last, std.oi* dest, SubstanceAir.ns* al) => Relocate(first, last, dest);
	internal static unsafe std.ok* ctx(std.ok* first, std.ok* last, std.ok* dest, SubstanceAir.nv* al) => Relocate(first, last, dest);
	internal static unsafe std.om* cua(std.om* first, std.om* last, std.om* dest, SubstanceAir.oa* al) => Relocate(first, last, dest);

	// Destructors of std containers: the stand-in never fills one, so none holds anything to free.
	internal static unsafe void bzb(std.ed* self) { }
	internal static unsafe void bzf(std.ei* self) { }
	internal static unsafe void bzj(std.ej* self) { }
	internal static unsafe void bzn(std.ek* self) { }
	internal static unsafe void ckr(std.mf* self) { }
	internal static unsafe void ckv(std.mh* self) { }
	internal static unsafe void cld(std.ml* self) { }
	internal static unsafe void clq(std.mr* self) { }
	internal static unsafe void clu(std.ms* self) { }
	internal static unsafe void cmi(std.mz* self) { }
	internal static unsafe void cmm(std.na* self) { }
	internal static unsafe void cmv(std.ne* self) { }
	internal static unsafe void dax(std.qn* self) { }
	internal static unsafe void cvr(std.eo._Sentry_base* self) { }
	internal static unsafe void cgb(SubstanceAir.Preset.InputValue* self, uint flags) { }

	// What would read or copy a std string, stream or element has none to work on.
	private static NotSupportedException NoStd() => new NotSupportedException("The C++ runtime stand-in holds no std strings, streams or elements.");
	internal static unsafe void cgq(SubstanceAir.Preset.InputValue* self, SubstanceAir.Preset.InputValue* other) => throw NoStd();
	internal static unsafe void chc(std.lx* self, std.lx* other) => throw NoStd();
	internal static unsafe void czk(std.om* self, std.om* other) => throw NoStd();
	internal static unsafe bool crv(std.dt* left, sbyte* right) => throw NoStd();
	internal static unsafe void cye(std.dt* self, sbyte ch) => throw NoStd();
	internal static unsafe std.eo* dzm(std.eo* stream, std.dt* str, sbyte delim) => throw NoStd();
}
