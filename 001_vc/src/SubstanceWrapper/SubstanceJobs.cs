using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using SubstanceAir.Native;

namespace SubstanceWrapper
{
	// Substance: loading packages and the engine's callbacks
	public static partial class Substance
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private unsafe delegate void OutputDelegate(SubstanceAir.OutputInstance* output);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void JobFinishedDelegate(uint jobId);

		/// <summary>
		/// Loads a package from its bytes and keeps it until Unload. Returns null when the engine finds
		/// no graph in the bytes.
		/// </summary>
		public static unsafe SubstancePackage Load(byte[] data)
		{
			NativeSubstancePackage* package;
			fixed (byte* bytes = data)
			{
				package = Module1.LoadPackage(Substance.instance, bytes, (uint)data.Length);
			}
			if (package == null)
			{
				return null;
			}
			if (Module1.daq(package) == 0)
			{
				Module1.Destroy(package);
				Module1.delete((void*)package, 40uL);
				return null;
			}
			SubstancePackage loaded = new SubstancePackage(package, Substance.packageId++);
			Substance.loadedPackages.Add(loaded);
			return loaded;
		}

		/// <summary>
		/// Sets the one receiver of computed outputs and hands the engine both callbacks.
		/// </summary>
		public static unsafe void RegisterCallback(Action<OutputInstance> callback)
		{
			Substance.outputCallback = callback;
			Module1.SetCallbacks(Substance.instance, Substance.outputDelegatePtr, Substance.jobFinishedDelegatePtr);
		}

		private static unsafe void OutputCallback(SubstanceAir.OutputInstance* output)
		{
			// The output is looked up in the loaded packages; one of an unloaded package is dropped.
			foreach (SubstancePackage package in Substance.loadedPackages)
			{
				OutputInstance found = package.FindManagedOutputInstance(output);
				if (found != null)
				{
					if (Substance.outputCallback != null)
					{
						Substance.outputCallback.Invoke(found);
					}
					return;
				}
			}
		}
	}

	// GraphInstance: the managed views of one graph's inputs, outputs and presets
	public partial class GraphInstance
	{
		public unsafe GraphInstance(SubstancePackage containingPackage, SubstanceAir.GraphInstance* graphInstance)
		{
			this.containingPackage = containingPackage;
			this.graphInstance = graphInstance;
			this.inputs = new List<InputInstance>();
			for (int i = 0; i < Module1.InputCount(graphInstance); i++)
			{
				SubstanceAir.InputInstanceBase* input = Module1.InputAt(graphInstance, i);
				switch (Module1.GetInputType(input))
				{
				case SubstanceAir.InputType.Int:
					this.inputs.Add(new InputInstanceNumericalInt(input));
					break;
				case SubstanceAir.InputType.Int2:
					this.inputs.Add(new InputInstanceNumericalInt2(input));
					break;
				case SubstanceAir.InputType.Float:
					this.inputs.Add(new InputInstanceNumericalFloat(input));
					break;
				case SubstanceAir.InputType.Float2:
					this.inputs.Add(new InputInstanceNumericalFloat2(input));
					break;
				case SubstanceAir.InputType.Float3:
					this.inputs.Add(new InputInstanceNumericalFloat3(input));
					break;
				case SubstanceAir.InputType.Float4:
					this.inputs.Add(new InputInstanceNumericalFloat4(input));
					break;
				default:
					this.inputs.Add(new InputInstance(input));
					break;
				}
			}
			this.outputs = new List<OutputInstance>();
			for (int i = 0; i < Module1.OutputCount(graphInstance); i++)
			{
				this.outputs.Add(new OutputInstance(Module1.OutputAt(graphInstance, i)));
			}
			this.presets = new List<Preset>();
			foreach (string preset in Module1.GetPresets(graphInstance))
			{
				this.presets.Add(new Preset(preset));
			}
		}

		/// <summary>
		/// The inputs changed from their defaults, as preset text that Preset.ParsePreset reads back.
		/// </summary>
		public unsafe string SavePreset()
		{
			NativePreset* preset = Module1.Construct((NativePreset*)Module1.@new(120uL));
			try
			{
				Module1.FillPresetFromGraph(Module1.czn(preset), this.graphInstance);
				return Module1.GetText(Module1.czn(preset));
			}
			finally
			{
				Module1.Delete(preset, 1u);
				GC.KeepAlive(this);
			}
		}
	}

	// Preset: made from preset text
	public partial class Preset
	{
		/// <summary>
		/// Text the engine cannot read gives an empty preset, which changes no input when applied.
		/// </summary>
		public unsafe Preset(string xmlString)
		{
			NativePreset* created = Module1.Construct((NativePreset*)Module1.@new(120uL));
			sbyte* text = Module1.ToAnsi(xmlString);
			try
			{
				Module1.ParsePreset(Module1.czn(created), text);
			}
			finally
			{
				Marshal.FreeHGlobal((IntPtr)text);
			}
			this.preset = created;
			this.label = Module1.GetLabel(Module1.czn(created));
		}

		~Preset()
		{
			Dispose(false);
		}
	}
}
