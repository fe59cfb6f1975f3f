// Stand-in for the types of the native material engine (SubstanceAir) and of the wrapper's own native
// classes (SubstanceAir.Native), outside native code that can't be had here. The wrapper only handles
// them by pointer: each block the engine stand-in owns holds, in its first 8 bytes, the handle of the
// stand-in's state (see Engine.cs), so the structures themselves are empty.
// The decompiled code names the wrapper's native classes both as Native.X and, after
// `using SubstanceAir.Native;`, as X.
global using Native = SubstanceAir.Native;

namespace SubstanceAir
{
	public struct GraphInstance { }
	public struct InputDescBase { }
	public struct InputDescImage { }
	public struct InputDescNumericalBase { }
	public struct InputDescString { }
	public struct InputInstanceBase { }
	public struct InputInstanceNumericalBase { }
	public struct OutputDesc { }
	/// <summary>The format an output is to be rendered in (a SubstanceWrapper.SubstanceFormat value).</summary>
	public struct OutputFormat { public int format; }
	public struct OutputInstance { }
	public struct OutputOptions { }
	public struct PackageDesc { }
	public struct RenderCallbacks { }
	public struct RenderOptions { }
	public struct RenderResultBase { }
	public struct Renderer { }
	public struct TextureAgnostic { }
	public struct ProfileEvent { }

	public struct Preset
	{
		/// <summary>Reset first sets every input to its default; Merge leaves inputs the preset does not name.</summary>
		public enum ApplyMode { Apply_Reset, Apply_Merge }

		public struct InputValue { }
	}

	/// <summary>Value type of an input; Other covers the types the wrapper shows no control for.</summary>
	public enum InputType { Other, Int, Int2, Float, Float2, Float3, Float4 }

	/// <summary>What an output is meant for (same members and order as SubstanceWrapper.SubstanceChannelUse).</summary>
	public enum ChannelUse { UNKNOWN, BASE_COLOR, NORMAL, ROUGHNESS, HEIGHT, AMBIENT_OCCLUSION }

	// Allocators, input and output instance templates of the engine (decompiled under short names).
	public struct ef { } public struct fx { } public struct ga { } public struct gd { } public struct gg { } public struct gj { }
	public struct lj { } public struct lk { } public struct ll { } public struct lm { } public struct ln { } public struct lo { }
	public struct lp { } public struct lq { } public struct lr { } public struct mt { } public struct mw { } public struct nb { }
	public struct nk { } public struct nn { } public struct ns { } public struct nv { } public struct oa { } public struct qp { }
	public struct qw { }
}

namespace SubstanceAir.Math
{
	public struct eh { } public struct mc { } public struct me { } public struct mg { } public struct mk { } public struct mm { }
}

namespace SubstanceAir.Native
{
	/// <summary>The wrapper's engine instance: a renderer and the callbacks it reports to (48 bytes).</summary>
	public struct NativeSubstance
	{
		public struct Callback { }
	}

	public struct NativeSubstancePackage { }
	public struct NativePreset { }
	public struct NativeInputInstanceInt { }
	public struct NativeInputInstanceInt2 { }
	public struct NativeInputInstanceFloat { }
	public struct NativeInputInstanceFloat2 { }
	public struct NativeInputInstanceFloat3 { }
	public struct NativeInputInstanceFloat4 { }
}
