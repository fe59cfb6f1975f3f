/*
 * Managed wrappers that pair a native Substance object pointer with stored strings and lists,
 * exposed mostly through plain getters. InputInstance and OutputInstance return their stored
 * label, identifier and GUI or channel fields without calling native code. Only GetIsVisible and
 * Invalidate call into native code, and Invalidate holds the lock that Substance also takes in
 * Render and Cancel. GraphInstance keeps the input, output and preset lists of one graph, and maps
 * a native output pointer back to its managed OutputInstance by comparing addresses. The two enum
 * value classes pair a label with one or two integers and format as the label.
 */
using System;
using System.Collections.Generic;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using msclr;
using SubstanceAir;
using SubstanceAir.Native;

#pragma warning disable 0105
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
#pragma warning restore 0105

namespace SubstanceWrapper
{
	// InputInstance
	public partial class InputInstance
	{
		// Methods
		public string GetLabel()
		{
			return this.label;
		}

		public string GetIdentifier()
		{
			return this.identifier;
		}

		public string GetGuiGroup()
		{
			return this.guiGroup;
		}

		public string GetGuiVisibleIf()
		{
			return this.guiVisibleIf;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool GetIsVisible()
		{
			// Unlike the string getters, visibility is asked of native code on every call, using
			// the stored pointer.
			bool isVisible = Module1.dgj(this.instance);
			// Keeps this wrapper reachable until the native call has returned, so it cannot be
			// collected while its pointer is still in use.
			GC.KeepAlive(this);
			return isVisible;
		}

		// Fields
		private unsafe InputInstanceBase* instance;
		/// <summary>
		/// label, identifier, guiGroup and guiVisibleIf are returned as stored, and the getters
		/// never refresh them from the native object.
		/// </summary>
		private string label;
		private string identifier;
		private string guiGroup;
		private string guiVisibleIf;
	}

    // InputInstanceNumerical
    public class InputInstanceNumerical : InputInstance
    {
        // Methods
        protected unsafe InputInstanceNumerical(InputInstanceBase* inputInstance) : base(inputInstance)
        {
        }
    }

    // EnumValueInt
    public class EnumValueInt
    {
        // Instance constructors
        public EnumValueInt(string label, int value)
        {
            this.Label = label;
            this.Value = value;
        }

        // Methods
        public override string ToString()
        {
            // Because only the label is returned, formatting an EnumValueInt as text shows its
            // label and never the number, so Value must be read directly.
            return this.Label;
        }

        // Fields
        public string Label;
        public int Value;
    }

    // InputInstanceNumericalInt
    public partial class InputInstanceNumericalInt : InputInstanceNumerical
    {
        // Methods
        public IEnumerable<EnumValueInt> GetEnumValues()
        {
            // Returns the list object itself, not a copy.
            return this.enumValues;
        }

        // Fields
        private unsafe NativeInputInstanceInt* instance;
        private List<EnumValueInt> enumValues;
    }

    // EnumValueInt2
    public class EnumValueInt2
    {
        // Instance constructors
        public EnumValueInt2(string label, int valueX, int valueY)
        {
            this.Label = label;
            this.ValueX = valueX;
            this.ValueY = valueY;
        }

        // Methods
        public override string ToString()
        {
            // Formats as the label alone, so the pair ValueX and ValueY (for example 4 and 8)
            // stays out of the text.
            return this.Label;
        }

        // Fields
        public string Label;
        public int ValueX;
        public int ValueY;
    }

    // InputInstanceNumericalInt2
    public partial class InputInstanceNumericalInt2 : InputInstanceNumerical
    {
        // Methods
        public IEnumerable<EnumValueInt2> GetEnumValues()
        {
            return this.enumValues;
        }

        // Fields
        private unsafe NativeInputInstanceInt2* instance;
        private List<EnumValueInt2> enumValues;
    }

    // OutputInstance
    public partial class OutputInstance
    {
        // Methods
        public string GetLabel()
        {
            return this.label;
        }

        public string GetIdentifier()
        {
            return this.identifier;
        }

        public SubstanceChannelUse GetChannelUse()
        {
            return this.channelUse;
        }

        /// <summary>
        /// Exposes the raw pointer, which GraphInstance.GetOutputFromNativeObject compares by
        /// address to find this wrapper.
        /// </summary>
        public unsafe SubstanceAir.OutputInstance* GetNativeObject()
        {
            return this.instance;
        }

        public unsafe void Invalidate()
        {
            // Locks the same object as Substance.Render and Cancel, so this native call cannot run
            // at the same time as theirs on another thread.
            using (new @lock(Substance.GetLockObject()))
            {
                Module1.dgx(this.instance);
            }
            // Runs after the lock is released and only keeps the wrapper reachable through the
            // native call.
            GC.KeepAlive(this);
        }

        // Fields
        private unsafe SubstanceAir.OutputInstance* instance;
        private string label;
        private string identifier;
        private SubstanceChannelUse channelUse;
    }

    // GraphInstance
    public partial class GraphInstance
    {
        // Methods
        public IEnumerable<InputInstance> GetInputs()
        {
            // GetInputs, GetOutputs and GetPresets hand out the stored lists directly, without
            // copying.
            return this.inputs;
        }

        public IEnumerable<OutputInstance> GetOutputs()
        {
            return this.outputs;
        }

        public IEnumerable<Preset> GetPresets()
        {
            return this.presets;
        }
	
        public unsafe SubstanceAir.GraphInstance* GetNativeObject()
        {
            return this.graphInstance;
        }
	
        /// <summary>
        /// Linear search by pointer identity that returns the first output whose native pointer
        /// equals nativeObject, or null when the list is empty or nothing matches. With three
        /// outputs and a match at index 1, i goes 0 then 1 and outputs[1] is returned. With no
        /// match, i reaches 3 and the method returns null.
        /// </summary>
        public unsafe OutputInstance GetOutputFromNativeObject(SubstanceAir.OutputInstance* nativeObject)
        {
            int i = 0;
            // Guards the first outputs[i] read, which would throw on an empty list.
            if (0 < this.outputs.Count)
            {
                // Casting to IntPtr compares addresses only, so a match means the same native
                // object, not equal contents.
                while ((IntPtr) this.outputs[i].GetNativeObject() != (IntPtr) nativeObject)
                {
                    i++;
                    if (i >= this.outputs.Count)
                        return null;
                }
                return this.outputs[i];
            }
            return null;
        }

        // Fields
        private SubstancePackage containingPackage;
        /// <summary>
        /// This is the pointer that GetNativeObject returns and that Substance.Render passes to
        /// native code.
        /// </summary>
        private unsafe SubstanceAir.GraphInstance* graphInstance;
        private List<InputInstance> inputs;
        private List<OutputInstance> outputs;
        private List<Preset> presets;
    }
}
