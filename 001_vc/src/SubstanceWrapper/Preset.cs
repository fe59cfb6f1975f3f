using System;
using System.Runtime.InteropServices;

namespace SubstanceWrapper
{
    public partial class Preset : IDisposable
    {

        /// <summary>
        /// Owned pointer to the native preset; null means it has been released, and each method
        /// below checks it before touching native code.
        /// </summary>
        private unsafe Native.NativePreset* preset;
        private string label;
        /// <summary>
        /// Called from Dispose(true); clearing the pointer after the release makes a second Dispose
        /// do nothing instead of freeing the same memory twice.
        /// </summary>
        private unsafe void ReleaseNativeDisposing()
        {
            Native.NativePreset* ptr;
            Native.NativePreset* intPtr = preset;
            if (intPtr != null)
            {
                ptr = intPtr;
                Module1.bxe((SubstanceAir.Preset*)ptr);
                Module1.delete((void*)ptr, 120ul);
                preset = null;
            }
            // Keeps this object reachable until the native calls above finish, so finalization
            // cannot start while they run.
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Same release steps as ReleaseNativeDisposing, reached through Dispose(false).
        /// </summary>
        private unsafe void ReleaseNativeFinalizing()
        {
            Native.NativePreset* ptr;
            Native.NativePreset* intPtr = preset;
            if (intPtr != null)
            {
                ptr = intPtr;
                Module1.bxe((SubstanceAir.Preset*)ptr);
                Module1.delete((void*)ptr, 120ul);
                preset = null;
            }
            GC.KeepAlive(this);
        }
        public string GetLabel()
        {
            return label;
        }

        /// <summary>
        /// Passes the Apply_Merge mode to the native call; after Dispose the pointer is null and
        /// the call is skipped.
        /// </summary>
        public unsafe void Apply(GraphInstance graphInstance)
        {
            if (preset != null)
            {
                Module1.dgz(Module1.czn(preset), graphInstance.GetNativeObject(), SubstanceAir.Preset.ApplyMode.Apply_Merge);
            }
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Same as Apply, but with the Apply_Reset mode.
        /// </summary>
        public unsafe void Reset(GraphInstance graphInstance)
        {
            if (preset != null)
            {
                Module1.dgz(Module1.czn(preset), graphInstance.GetNativeObject(), SubstanceAir.Preset.ApplyMode.Apply_Reset);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// A null or empty string yields null rather than a Preset, so callers must check the
        /// result.
        /// </summary>
        public static Preset ParsePreset(string xmlString)
        {
            if (!string.IsNullOrEmpty(xmlString))
            {
                return new Preset(xmlString);
            }
            return null;
        }

        public override string ToString()
        {
            return label;
        }

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing)
            {
                ReleaseNativeDisposing();
            }
            else
            {
                ReleaseNativeFinalizing();
            }
        }
        /// <summary>
        /// Releases native memory now and suppresses the finalizer.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

    }
}
