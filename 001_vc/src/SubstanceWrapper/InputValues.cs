using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using msclr;
using SubstanceAir;
using SubstanceAir.Native;

namespace SubstanceWrapper
{
	// InputInstance: what the engine describes of an input
	public partial class InputInstance
	{
		/// <summary>
		/// Identifier, label, GUI group and visible-if condition are read once here, so later reads
		/// of those fields never go back to the engine.
		/// </summary>
		public unsafe InputInstance(InputInstanceBase* instance)
		{
			this.instance = instance;
			Module1.GetDesc(instance, out this.identifier, out this.label, out this.guiGroup, out this.guiVisibleIf);
		}

		/// <summary>
		/// True when the input changes an output that is enabled, so that changing it shows.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool AltersActiveOutput()
		{
			bool alters = Module1.AltersEnabledOutput(this.instance);
			// KeepAlive keeps this object reachable until the native call has returned. Only the
			// pointer field is used in the call, and without this the wrapper could be collected
			// while the engine still works on it.
			GC.KeepAlive(this);
			return alters;
		}

		public unsafe InputWidget GetWidgetType()
		{
			InputWidget widget = Module1.GetWidget(this.instance);
			GC.KeepAlive(this);
			return widget;
		}
	}

	public partial class InputInstanceNumericalInt
	{
		public unsafe InputInstanceNumericalInt(InputInstanceBase* inputInstance) : base(inputInstance)
		{
			this.instance = (NativeInputInstanceInt*)inputInstance;
			this.enumValues = new List<EnumValueInt>();
			// The list is empty when the input lists no enum values. Only the first element of
			// each value is kept.
			foreach ((string label, int[] value) in Module1.GetInputEnumValues(this.instance))
			{
				this.enumValues.Add(new EnumValueInt(label, value[0]));
			}
		}

		public unsafe void GetValue(out int value)
		{
			// The engine's value comes as a double, and the cast truncates toward zero: 2.9 gives
			// 2 and -2.9 gives -2.
			value = (int)Module1.GetInputValue(this.instance)[0];
			GC.KeepAlive(this);
		}

		public unsafe void SetValue(int value)
		{
			Module1.SetInputValue(this.instance, value);
			GC.KeepAlive(this);
		}

		public unsafe void GetDefaultValue(out int value)
		{
			value = (int)Module1.GetInputDefault(this.instance)[0];
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Minimum, maximum and step are all truncated, so a step of 0.5 comes back as 0.
		/// </summary>
		public unsafe void GetSliderValues(out int min, out int max, out int step)
		{
			Module1.GetInputRange(this.instance, out double[] minimum, out double[] maximum, out double stepSize);
			min = (int)minimum[0];
			max = (int)maximum[0];
			step = (int)stepSize;
			GC.KeepAlive(this);
		}
	}

	public partial class InputInstanceNumericalInt2
	{
		public unsafe InputInstanceNumericalInt2(InputInstanceBase* inputInstance) : base(inputInstance)
		{
			this.instance = (NativeInputInstanceInt2*)inputInstance;
			this.enumValues = new List<EnumValueInt2>();
			foreach ((string label, int[] value) in Module1.GetInputEnumValues(this.instance))
			{
				// Each enum value keeps its first two elements as X and Y. Any further elements
				// are dropped.
				this.enumValues.Add(new EnumValueInt2(label, value[0], value[1]));
			}
		}

		public unsafe void GetValue(out int valueX, out int valueY)
		{
			double[] value = Module1.GetInputValue(this.instance);
			valueX = (int)value[0];
			valueY = (int)value[1];
			GC.KeepAlive(this);
		}

		public unsafe void SetValue(int valueX, int valueY)
		{
			Module1.SetInputValue(this.instance, valueX, valueY);
			GC.KeepAlive(this);
		}

		public unsafe void GetDefaultValue(out int valueX, out int valueY)
		{
			double[] value = Module1.GetInputDefault(this.instance);
			valueX = (int)value[0];
			valueY = (int)value[1];
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Both minimums first, then both maximums.
		/// </summary>
		public unsafe void GetSliderValues(out int minX, out int minY, out int maxX, out int maxY)
		{
			// The step is read but thrown away. Two-component inputs give no step.
			Module1.GetInputRange(this.instance, out double[] minimum, out double[] maximum, out double _);
			minX = (int)minimum[0];
			minY = (int)minimum[1];
			maxX = (int)maximum[0];
			maxY = (int)maximum[1];
			GC.KeepAlive(this);
		}
	}

	// InputInstanceNumericalFloat
	public class InputInstanceNumericalFloat : InputInstanceNumerical
	{
		public unsafe InputInstanceNumericalFloat(InputInstanceBase* inputInstance) : base(inputInstance)
		{
			this.instance = (NativeInputInstanceFloat*)inputInstance;
		}

		public unsafe void GetValue(out float value)
		{
			// Casting double to float rounds to the nearest float, so values past float precision
			// lose their low digits.
			value = (float)Module1.GetInputValue(this.instance)[0];
			GC.KeepAlive(this);
		}

		public unsafe void SetValue(float value)
		{
			Module1.SetInputValue(this.instance, value);
			GC.KeepAlive(this);
		}

		public unsafe void GetDefaultValue(out float value)
		{
			value = (float)Module1.GetInputDefault(this.instance)[0];
			GC.KeepAlive(this);
		}

		public unsafe void GetSliderValues(out float min, out float max, out float step)
		{
			Module1.GetInputRange(this.instance, out double[] minimum, out double[] maximum, out double stepSize);
			min = (float)minimum[0];
			max = (float)maximum[0];
			step = (float)stepSize;
			GC.KeepAlive(this);
		}

		// Fields
		private unsafe NativeInputInstanceFloat* instance;
	}

	// InputInstanceNumericalFloat2
	public class InputInstanceNumericalFloat2 : InputInstanceNumerical
	{
		public unsafe InputInstanceNumericalFloat2(InputInstanceBase* inputInstance) : base(inputInstance)
		{
			this.instance = (NativeInputInstanceFloat2*)inputInstance;
		}

		/// <summary>
		/// Index 0 is X and 1 is Y. The array must hold at least two elements, or the read throws.
		/// </summary>
		public unsafe void GetValue(out float valueX, out float valueY)
		{
			double[] value = Module1.GetInputValue(this.instance);
			valueX = (float)value[0];
			valueY = (float)value[1];
			GC.KeepAlive(this);
		}

		public unsafe void SetValue(float valueX, float valueY)
		{
			Module1.SetInputValue(this.instance, valueX, valueY);
			GC.KeepAlive(this);
		}

		public unsafe void GetDefaultValue(out float valueX, out float valueY)
		{
			double[] value = Module1.GetInputDefault(this.instance);
			valueX = (float)value[0];
			valueY = (float)value[1];
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Both minimums first, then both maximums.
		/// </summary>
		public unsafe void GetSliderValues(out float minX, out float minY, out float maxX, out float maxY)
		{
			Module1.GetInputRange(this.instance, out double[] minimum, out double[] maximum, out double _);
			minX = (float)minimum[0];
			minY = (float)minimum[1];
			maxX = (float)maximum[0];
			maxY = (float)maximum[1];
			GC.KeepAlive(this);
		}

		// Fields
		private unsafe NativeInputInstanceFloat2* instance;
	}

	// InputInstanceNumericalFloat3
	public class InputInstanceNumericalFloat3 : InputInstanceNumerical
	{
		public unsafe InputInstanceNumericalFloat3(InputInstanceBase* inputInstance) : base(inputInstance)
		{
			this.instance = (NativeInputInstanceFloat3*)inputInstance;
		}

		public unsafe void GetValue(out float valueX, out float valueY, out float valueZ)
		{
			// Indices 0, 1 and 2 become X, Y and Z. Float4 reads index 3 as W in the same way.
			double[] value = Module1.GetInputValue(this.instance);
			valueX = (float)value[0];
			valueY = (float)value[1];
			valueZ = (float)value[2];
			GC.KeepAlive(this);
		}

		public unsafe void SetValue(float valueX, float valueY, float valueZ)
		{
			Module1.SetInputValue(this.instance, valueX, valueY, valueZ);
			GC.KeepAlive(this);
		}

		public unsafe void GetDefaultValue(out float valueX, out float valueY, out float valueZ)
		{
			double[] value = Module1.GetInputDefault(this.instance);
			valueX = (float)value[0];
			valueY = (float)value[1];
			valueZ = (float)value[2];
			GC.KeepAlive(this);
		}

		// Fields
		private unsafe NativeInputInstanceFloat3* instance;
	}

	// InputInstanceNumericalFloat4
	public class InputInstanceNumericalFloat4 : InputInstanceNumerical
	{
		public unsafe InputInstanceNumericalFloat4(InputInstanceBase* inputInstance) : base(inputInstance)
		{
			this.instance = (NativeInputInstanceFloat4*)inputInstance;
		}

		public unsafe void GetValue(out float valueX, out float valueY, out float valueZ, out float valueW)
		{
			double[] value = Module1.GetInputValue(this.instance);
			valueX = (float)value[0];
			valueY = (float)value[1];
			valueZ = (float)value[2];
			valueW = (float)value[3];
			GC.KeepAlive(this);
		}

		public unsafe void SetValue(float valueX, float valueY, float valueZ, float valueW)
		{
			Module1.SetInputValue(this.instance, valueX, valueY, valueZ, valueW);
			GC.KeepAlive(this);
		}

		public unsafe void GetDefaultValue(out float valueX, out float valueY, out float valueZ, out float valueW)
		{
			double[] value = Module1.GetInputDefault(this.instance);
			valueX = (float)value[0];
			valueY = (float)value[1];
			valueZ = (float)value[2];
			valueW = (float)value[3];
			GC.KeepAlive(this);
		}

		// Fields
		private unsafe NativeInputInstanceFloat4* instance;
	}

	// OutputInstance: enabling, format and result of one output
	public partial class OutputInstance
	{
		public unsafe OutputInstance(SubstanceAir.OutputInstance* instance)
		{
			this.instance = instance;
			// Identifier, label and channel use are copied once at construction.
			Module1.GetDesc(instance, out this.identifier, out this.label, out this.channelUse);
		}

		/// <summary>
		/// The engine renders only enabled outputs.
		/// </summary>
		public unsafe void SetEnabled([MarshalAs(UnmanagedType.U1)] bool enabled)
		{
			Module1.SetEnabled(this.instance, enabled);
			GC.KeepAlive(this);
		}

		public unsafe void OverrideFormat(SubstanceFormat format)
		{
			// default leaves every other field of OutputFormat zero. Only format is set, and it
			// takes the enum's number unchanged.
			OutputFormat outputFormat = default;
			outputFormat.format = (int)format;
			Module1.OverrideOutputFormat(this.instance, &outputFormat);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Takes the last image the engine rendered for this output; data is null when it holds none.
		/// </summary>
		public unsafe void GetResult(out byte[] data, out int width, out int height, out SubstanceFormat format, out SubstanceChannelsOrder channelsOrder)
		{
			// The result is taken while holding the object from Substance.GetLockObject. Disposing
			// the lock releases it, even when TakeResult throws.
			using (new @lock(Substance.GetLockObject()))
			{
				Module1.TakeResult(this.instance, out data, out width, out height, out format, out channelsOrder);
			}
			GC.KeepAlive(this);
		}
	}
}
