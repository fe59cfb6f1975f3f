// Stand-in for the native material engine (SubstanceAir) and for the wrapper's native half: the engine
// functions that Module1 declares and the native helpers that the wrapper calls (outside native code
// that can't be had here). It reads a package's description, keeps its graphs with their inputs,
// outputs and presets, sets input values, fills, writes, reads and applies presets and runs render
// jobs. It renders nothing: a job computes no output, so no output is ever reported computed and none
// holds a result; the job is reported finished at once. Bytes that are not a description as below (a
// real binary package among them) give a package without graphs, which the wrapper does not load.
//
// The package description (plain XML; a value lists its components separated by spaces):
// <package>
//   <graph>
//     <input identifier="tiles" label="Tiles" type="Int" value="1" min="1" max="8" step="1"
//            widget="List" group="Surface/Detail" visibleif="useTiles" alters="basecolor">
//       <item label="One" value="1" />
//     </input>
//     <output identifier="basecolor" label="Base Color" use="BASE_COLOR" />
//     <preset label="Wet"><input identifier="tiles" value="2" /></preset>
//   </graph>
// </package>
// type names a SubstanceAir.InputType, widget a SubstanceWrapper.InputWidget and use a
// SubstanceAir.ChannelUse. alters lists the outputs that an input changes (all when missing);
// visibleif names the input that must be non-zero for this one to show. Presets are read and written
// in the <preset> form above.
using System.Globalization;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Linq;

internal unsafe partial class Module1
{
	private sealed class EngineInput
	{
		public IntPtr Block;
		public EngineGraph Graph;
		public SubstanceAir.InputType Type;
		public string Identifier, Label, Group, VisibleIf, Widget;
		public string[] Alters;
		public double[] Value, Default, Min, Max;
		public double Step;
		public readonly List<(string Label, int[] Value)> Items = new();
	}

	private sealed class EngineOutput
	{
		public IntPtr Block;
		public string Identifier, Label;
		public SubstanceAir.ChannelUse Use;
		public bool Enabled = true;
		public int Format;
	}

	private sealed class EngineGraph
	{
		public IntPtr Block;
		public readonly List<EngineInput> Inputs = new();
		public readonly List<EngineOutput> Outputs = new();
		public readonly List<string> Presets = new();

		public EngineInput Find(string identifier) => Inputs.Find(input => input.Identifier == identifier);
	}

	private sealed class EnginePreset
	{
		public string Label = "";
		public List<(string Identifier, double[] Value)> Values = new();
	}

	private sealed class EngineCallbacks
	{
		public IntPtr Output, JobFinished;
	}

	private sealed class EngineRenderer
	{
		public uint LastJob;
		public readonly List<IntPtr> Pending = new();
		public EngineCallbacks Callbacks;
	}

	private sealed class EngineSubstance
	{
		public SubstanceAir.Renderer* Renderer;
		public Native.NativeSubstance.Callback* Callbacks;
	}

	// Each object is a native block whose first 8 bytes hold the handle of its state.
	private static T* Bind<T>(T* block, object state) where T : unmanaged
	{
		*(IntPtr*)block = GCHandle.ToIntPtr(GCHandle.Alloc(state));
		return block;
	}

	private static T* Create<T>(object state) where T : unmanaged => Bind((T*)@new(8uL), state);

	private static S State<S>(void* block) => (S)GCHandle.FromIntPtr(*(IntPtr*)block).Target;

	private static void Release(void* block) => GCHandle.FromIntPtr(*(IntPtr*)block).Free();

	private static void Free(IntPtr block)
	{
		Release((void*)block);
		delete((void*)block, 8uL);
	}

	private static double[] Numbers(string text, int count)
	{
		string[] parts = (text ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
		double[] values = new double[count < 0 ? parts.Length : count];
		for (int i = 0; i < values.Length && i < parts.Length; i++)
			values[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
		return values;
	}

	private static int Components(SubstanceAir.InputType type) => type switch
	{
		SubstanceAir.InputType.Int or SubstanceAir.InputType.Float => 1,
		SubstanceAir.InputType.Int2 or SubstanceAir.InputType.Float2 => 2,
		SubstanceAir.InputType.Float3 => 3,
		SubstanceAir.InputType.Float4 => 4,
		_ => 0
	};

	private static EngineGraph ReadGraph(XElement element)
	{
		EngineGraph graph = new EngineGraph();
		foreach (XElement e in element.Elements("input"))
		{
			Enum.TryParse((string)e.Attribute("type"), true, out SubstanceAir.InputType type);
			int count = Components(type);
			EngineInput input = new EngineInput
			{
				Graph = graph,
				Type = type,
				Identifier = (string)e.Attribute("identifier") ?? "",
				Label = (string)e.Attribute("label") ?? "",
				Group = (string)e.Attribute("group") ?? "",
				VisibleIf = (string)e.Attribute("visibleif") ?? "",
				Widget = (string)e.Attribute("widget"),
				Alters = ((string)e.Attribute("alters"))?.Split(' ', StringSplitOptions.RemoveEmptyEntries),
				Default = Numbers((string)e.Attribute("value"), count),
				Min = Numbers((string)e.Attribute("min"), count),
				Max = Numbers((string)e.Attribute("max"), count),
				Step = Numbers((string)e.Attribute("step"), 1)[0]
			};
			input.Value = (double[])input.Default.Clone();
			foreach (XElement item in e.Elements("item"))
				input.Items.Add(((string)item.Attribute("label") ?? "", Array.ConvertAll(Numbers((string)item.Attribute("value"), count), v => (int)v)));
			graph.Inputs.Add(input);
		}
		foreach (XElement e in element.Elements("output"))
		{
			Enum.TryParse((string)e.Attribute("use"), true, out SubstanceAir.ChannelUse use);
			graph.Outputs.Add(new EngineOutput { Identifier = (string)e.Attribute("identifier") ?? "", Label = (string)e.Attribute("label") ?? "", Use = use });
		}
		foreach (XElement e in element.Elements("preset"))
			graph.Presets.Add(e.ToString(SaveOptions.DisableFormatting));
		return graph;
	}

	// Memory of the C++ heap.
	internal static unsafe partial void* @new(ulong size) => NativeMemory.Alloc((nuint)size);
	internal static unsafe partial void delete(void* pointer, ulong size) => NativeMemory.Free(pointer);
	internal static unsafe partial void DeallocateSized(void* pointer, ulong size) => NativeMemory.Free(pointer);
	internal static unsafe partial void* AlignedAllocate(ulong size, ulong alignment) => NativeMemory.AlignedAlloc((nuint)size, (nuint)alignment);
	internal static unsafe partial void AlignedFree(void* pointer) => NativeMemory.AlignedFree(pointer);
	internal static unsafe partial void* _getFiberPtrId() => (void*)Environment.CurrentManagedThreadId;
	internal static partial void __security_init_cookie() { }

	// Packages.
	/// <summary>Reads the description: its graphs, each instanced once; none when the bytes are not one.</summary>
	internal static unsafe partial SubstanceAir.PackageDesc* ConstructPackageDesc(SubstanceAir.PackageDesc* package, void* data, ulong size, SubstanceAir.OutputOptions* options)
	{
		List<EngineGraph> graphs = new List<EngineGraph>();
		try
		{
			XElement root = size == 0 ? null : XDocument.Load(new UnmanagedMemoryStream((byte*)data, (long)size)).Root;
			if (root?.Name == "package")
				foreach (XElement graph in root.Elements("graph"))
					graphs.Add(ReadGraph(graph));
		}
		catch (Exception e) when (e is XmlException || e is FormatException || e is OverflowException)
		{
			graphs.Clear();
		}
		return Bind(package, graphs);
	}

	internal static unsafe partial void InstantiateGraphs(std.qn* graphs, SubstanceAir.PackageDesc* package) => throw NoStd();

	/// <summary>Constructs the wrapper's package from the bytes of a package file.</summary>
	internal static Native.NativeSubstancePackage* dam(Native.NativeSubstancePackage* self, byte* data, uint size)
	{
		SubstanceAir.PackageDesc* desc = ConstructPackageDesc((SubstanceAir.PackageDesc*)@new(8uL), data, size, null);
		List<EngineGraph> graphs = State<List<EngineGraph>>(desc);
		Free((IntPtr)desc);
		foreach (EngineGraph graph in graphs)
		{
			graph.Block = (IntPtr)Create<SubstanceAir.GraphInstance>(graph);
			foreach (EngineInput input in graph.Inputs)
				input.Block = (IntPtr)Create<SubstanceAir.InputInstanceBase>(input);
			foreach (EngineOutput output in graph.Outputs)
				output.Block = (IntPtr)Create<SubstanceAir.OutputInstance>(output);
		}
		return Bind(self, graphs);
	}

	internal static void Destroy(Native.NativeSubstancePackage* self)
	{
		foreach (EngineGraph graph in State<List<EngineGraph>>(self))
		{
			foreach (EngineInput input in graph.Inputs)
				Free(input.Block);
			foreach (EngineOutput output in graph.Outputs)
				Free(output.Block);
			Free(graph.Block);
		}
		Release(self);
	}

	internal static int daq(Native.NativeSubstancePackage* self) => State<List<EngineGraph>>(self).Count;
	internal static SubstanceAir.GraphInstance* dap(Native.NativeSubstancePackage* self, int index) => (SubstanceAir.GraphInstance*)State<List<EngineGraph>>(self)[index].Block;

	// Graphs.
	internal static int InputCount(SubstanceAir.GraphInstance* graph) => State<EngineGraph>(graph).Inputs.Count;
	internal static SubstanceAir.InputInstanceBase* InputAt(SubstanceAir.GraphInstance* graph, int index) => (SubstanceAir.InputInstanceBase*)State<EngineGraph>(graph).Inputs[index].Block;
	internal static int OutputCount(SubstanceAir.GraphInstance* graph) => State<EngineGraph>(graph).Outputs.Count;
	internal static SubstanceAir.OutputInstance* OutputAt(SubstanceAir.GraphInstance* graph, int index) => (SubstanceAir.OutputInstance*)State<EngineGraph>(graph).Outputs[index].Block;
	internal static string[] GetPresets(SubstanceAir.GraphInstance* graph) => State<EngineGraph>(graph).Presets.ToArray();

	// Inputs.
	internal static SubstanceAir.InputType GetInputType(SubstanceAir.InputInstanceBase* input) => State<EngineInput>(input).Type;

	internal static void GetDesc(SubstanceAir.InputInstanceBase* input, out string identifier, out string label, out string guiGroup, out string guiVisibleIf)
	{
		EngineInput state = State<EngineInput>(input);
		identifier = state.Identifier;
		label = state.Label;
		guiGroup = state.Group;
		guiVisibleIf = state.VisibleIf;
	}

	internal static SubstanceWrapper.InputWidget GetWidget(SubstanceAir.InputInstanceBase* input)
	{
		Enum.TryParse(State<EngineInput>(input).Widget, true, out SubstanceWrapper.InputWidget widget);
		return widget;
	}

	internal static bool AltersEnabledOutput(SubstanceAir.InputInstanceBase* input)
	{
		EngineInput state = State<EngineInput>(input);
		return state.Graph.Outputs.Exists(output => output.Enabled && (state.Alters == null || Array.IndexOf(state.Alters, output.Identifier) >= 0));
	}

	/// <summary>Visible unless its visible-if names an input of the graph whose value is 0.</summary>
	internal static bool dgj(SubstanceAir.InputInstanceBase* input)
	{
		EngineInput state = State<EngineInput>(input);
		EngineInput condition = state.Graph.Find(state.VisibleIf);
		return condition == null || condition.Value.Length == 0 || condition.Value[0] != 0.0;
	}

	internal static double[] GetInputValue(void* input) => (double[])State<EngineInput>(input).Value.Clone();
	internal static double[] GetInputDefault(void* input) => (double[])State<EngineInput>(input).Default.Clone();

	internal static void GetInputRange(void* input, out double[] min, out double[] max, out double step)
	{
		EngineInput state = State<EngineInput>(input);
		min = (double[])state.Min.Clone();
		max = (double[])state.Max.Clone();
		step = state.Step;
	}

	internal static void SetInputValue(void* input, params double[] value)
	{
		double[] target = State<EngineInput>(input).Value;
		Array.Copy(value, target, System.Math.Min(value.Length, target.Length));
	}

	internal static List<(string Label, int[] Value)> GetInputEnumValues(void* input) => State<EngineInput>(input).Items;

	internal static unsafe partial bool IsInputInstanceModified(SubstanceAir.InputInstanceBase* input)
	{
		EngineInput state = State<EngineInput>(input);
		return !state.Value.AsSpan().SequenceEqual(state.Default);
	}

	internal static unsafe partial void ResetInputInstance(SubstanceAir.InputInstanceBase* input)
	{
		EngineInput state = State<EngineInput>(input);
		state.Value = (double[])state.Default.Clone();
	}

	internal static unsafe partial void DestroyInputInstance(SubstanceAir.InputInstanceBase* input) => Release(input);

	// Inputs are made while a package is read; no separate descriptions exist to make or free.
	internal static unsafe partial SubstanceAir.InputInstanceNumericalBase* ConstructNumericalInput(SubstanceAir.InputInstanceNumericalBase* input, SubstanceAir.InputDescBase* desc, SubstanceAir.GraphInstance* graph) => throw new NotSupportedException("The engine stand-in makes inputs only while it reads a package.");
	internal static unsafe partial void DestroyInputDesc(SubstanceAir.InputDescBase* desc) { }

	// Outputs (an output and its description share one block).
	internal static void GetDesc(SubstanceAir.OutputInstance* output, out string identifier, out string label, out SubstanceWrapper.SubstanceChannelUse channelUse)
	{
		EngineOutput state = State<EngineOutput>(output);
		identifier = state.Identifier;
		label = state.Label;
		channelUse = (SubstanceWrapper.SubstanceChannelUse)GetDefaultChannelUse((SubstanceAir.OutputDesc*)output);
	}

	internal static unsafe partial SubstanceAir.ChannelUse GetDefaultChannelUse(SubstanceAir.OutputDesc* desc) => State<EngineOutput>(desc).Use;
	internal static void SetEnabled(SubstanceAir.OutputInstance* output, bool enabled) => State<EngineOutput>(output).Enabled = enabled;
	internal static unsafe partial void OverrideOutputFormat(SubstanceAir.OutputInstance* output, SubstanceAir.OutputFormat* format) => State<EngineOutput>(output).Format = format->format;

	// Nothing is rendered, so no output holds a result and there is none to drop.
	internal static unsafe partial void InvalidateOutput(SubstanceAir.OutputInstance* output) { }
	internal static void dgx(SubstanceAir.OutputInstance* output) => InvalidateOutput(output);

	internal static unsafe partial std.qu* GrabOutputResult(SubstanceAir.OutputInstance* output, std.qu* result)
	{
		*(IntPtr*)result = IntPtr.Zero;
		return result;
	}

	/// <summary>Copies out the output's rendered image; the stand-in never holds one, so data is null.</summary>
	internal static void TakeResult(SubstanceAir.OutputInstance* output, out byte[] data, out int width, out int height, out SubstanceWrapper.SubstanceFormat format, out SubstanceWrapper.SubstanceChannelsOrder channelsOrder)
	{
		data = null;
		width = 0;
		height = 0;
		format = SubstanceWrapper.SubstanceFormat.Default;
		channelsOrder = SubstanceWrapper.SubstanceChannelsOrder.RGBA;
	}

	// Presets.
	internal static Native.NativePreset* Construct(Native.NativePreset* self) => Bind(self, new EnginePreset());
	internal static SubstanceAir.Preset* czn(Native.NativePreset* self) => AsPreset(self);
	internal static void bxe(SubstanceAir.Preset* self) => Release(self);
	internal static string GetLabel(SubstanceAir.Preset* preset) => State<EnginePreset>(preset).Label;

	internal static string GetText(SubstanceAir.Preset* preset)
	{
		EnginePreset state = State<EnginePreset>(preset);
		XElement text = new XElement("preset", new XAttribute("label", state.Label));
		foreach ((string identifier, double[] value) in state.Values)
			text.Add(new XElement("input", new XAttribute("identifier", identifier), new XAttribute("value", string.Join(" ", Array.ConvertAll(value, v => v.ToString(CultureInfo.InvariantCulture))))));
		return text.ToString(SaveOptions.DisableFormatting);
	}

	internal static unsafe partial std.eq* WritePreset(std.eq* stream, SubstanceAir.Preset* preset) => throw NoStd();

	/// <summary>False, and the preset unchanged, when the text is not a preset.</summary>
	internal static unsafe partial bool ParsePreset(SubstanceAir.Preset* preset, sbyte* text)
	{
		try
		{
			XElement root = XElement.Parse(Marshal.PtrToStringAnsi((IntPtr)text));
			if (root.Name != "preset")
				return false;
			List<(string, double[])> values = new List<(string, double[])>();
			foreach (XElement input in root.Elements("input"))
				values.Add(((string)input.Attribute("identifier") ?? "", Numbers((string)input.Attribute("value"), -1)));
			EnginePreset state = State<EnginePreset>(preset);
			state.Label = (string)root.Attribute("label") ?? "";
			state.Values = values;
			return true;
		}
		catch (Exception e) when (e is XmlException || e is FormatException || e is OverflowException)
		{
			return false;
		}
	}

	/// <summary>Keeps the inputs that differ from their defaults.</summary>
	internal static unsafe partial void FillPresetFromGraph(SubstanceAir.Preset* preset, SubstanceAir.GraphInstance* graph)
	{
		EnginePreset state = State<EnginePreset>(preset);
		state.Values = new List<(string, double[])>();
		foreach (EngineInput input in State<EngineGraph>(graph).Inputs)
			if (IsInputInstanceModified((SubstanceAir.InputInstanceBase*)input.Block))
				state.Values.Add((input.Identifier, (double[])input.Value.Clone()));
	}

	/// <summary>True when every value of the preset found its input.</summary>
	internal static unsafe partial bool ApplyPreset(SubstanceAir.Preset* preset, SubstanceAir.GraphInstance* graph, SubstanceAir.Preset.ApplyMode mode)
	{
		EngineGraph target = State<EngineGraph>(graph);
		if (mode == SubstanceAir.Preset.ApplyMode.Apply_Reset)
			foreach (EngineInput input in target.Inputs)
				ResetInputInstance((SubstanceAir.InputInstanceBase*)input.Block);
		bool complete = true;
		foreach ((string identifier, double[] value) in State<EnginePreset>(preset).Values)
		{
			EngineInput input = target.Find(identifier);
			if (input == null)
				complete = false;
			else
				Array.Copy(value, input.Value, System.Math.Min(value.Length, input.Value.Length));
		}
		return complete;
	}

	internal static bool dgz(SubstanceAir.Preset* preset, SubstanceAir.GraphInstance* graph, SubstanceAir.Preset.ApplyMode mode) => ApplyPreset(preset, graph, mode);

	// The engine instance and its renderer.
	internal static Native.NativeSubstance* czx(Native.NativeSubstance* self)
	{
		EngineSubstance substance = new EngineSubstance();
		substance.Renderer = ConstructRenderer((SubstanceAir.Renderer*)@new(8uL), null, null);
		substance.Callbacks = Create<Native.NativeSubstance.Callback>(new EngineCallbacks());
		return Bind(self, substance);
	}

	/// <summary>Has the renderer report to the instance's callbacks.</summary>
	internal static void dab(Native.NativeSubstance* self)
	{
		EngineSubstance substance = State<EngineSubstance>(self);
		SetRenderCallbacks(substance.Renderer, (SubstanceAir.RenderCallbacks*)substance.Callbacks);
	}

	internal static void SetCallbacks(Native.NativeSubstance* self, IntPtr output, IntPtr jobFinished)
	{
		EngineCallbacks callbacks = State<EngineCallbacks>(State<EngineSubstance>(self).Callbacks);
		callbacks.Output = output;
		callbacks.JobFinished = jobFinished;
	}

	/// <summary>Starts a render job for the graph and returns its id.</summary>
	internal static uint dac(Native.NativeSubstance* self, SubstanceAir.GraphInstance* graph)
	{
		SubstanceAir.Renderer* renderer = State<EngineSubstance>(self).Renderer;
		PushGraph(renderer, graph);
		return RunRenderer(renderer, 0u, 0uL);
	}

	internal static void dad(Native.NativeSubstance* self) => StopRenderer(State<EngineSubstance>(self).Renderer);

	internal static unsafe partial SubstanceAir.Renderer* ConstructRenderer(SubstanceAir.Renderer* renderer, SubstanceAir.RenderOptions* options, void* module) => Bind(renderer, new EngineRenderer());
	internal static unsafe partial void DestroyRenderer(SubstanceAir.Renderer* renderer) => Release(renderer);
	internal static unsafe partial void SetRenderCallbacks(SubstanceAir.Renderer* renderer, SubstanceAir.RenderCallbacks* callbacks) => State<EngineRenderer>(renderer).Callbacks = State<EngineCallbacks>(callbacks);
	internal static unsafe partial void DestroyRenderCallbacks(SubstanceAir.RenderCallbacks* callbacks) => Release(callbacks);
	internal static unsafe partial void PushGraph(SubstanceAir.Renderer* renderer, SubstanceAir.GraphInstance* graph) => State<EngineRenderer>(renderer).Pending.Add((IntPtr)graph);
	internal static unsafe partial void StopRenderer(SubstanceAir.Renderer* renderer) => State<EngineRenderer>(renderer).Pending.Clear();

	/// <summary>
	/// Runs a job over the pushed graphs. Nothing is rendered: no output is computed, so none is
	/// reported; the job is reported finished at once.
	/// </summary>
	internal static unsafe partial uint RunRenderer(SubstanceAir.Renderer* renderer, uint flags, ulong userData)
	{
		EngineRenderer state = State<EngineRenderer>(renderer);
		uint job = ++state.LastJob;
		state.Pending.Clear();
		if (state.Callbacks != null && state.Callbacks.JobFinished != IntPtr.Zero)
			((delegate* unmanaged[Cdecl]<uint, void>)state.Callbacks.JobFinished)(job);
		return job;
	}
}
