/*
 * Holds a compute pipeline description that callers fill in, and rebuilds the Veldrid pipeline
 * from it on demand. A failed build is logged and leaves Pipeline null. The implicit conversion
 * passes that Pipeline to any call expecting one, and it throws if the wrapper itself is null.
 */
using System;
using System.Diagnostics;
using Veldrid;
using WorldCreator3.Util;

namespace WorldCreator3.Render
{
    public class ManagedComputePipeline : IDisposable
    {
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public Pipeline Pipeline { get; private set; }
        public ComputePipelineDescription Description;
        [field: DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public SpecializationConstant[] SpecializationConstants { get; set; }

        public void Rebuild()
        {
            // The old pipeline is disposed and cleared first, so if creation throws, Pipeline
            // stays null rather than pointing at a disposed object.
            Pipeline?.Dispose();
            Pipeline = null;

            try
            {
                Description.Specializations = SpecializationConstants ?? null;
                Pipeline = WorldCreator.Renderer.Graphics.ResourceFactory.CreateComputePipeline(Description);
                WorldCreator.Renderer.Graphics.WaitForIdle();
            }
            catch (Exception e)
            {
                Logger.Log(e.Message + "\n" + e.StackTrace, LogType.Error);
            }
        }

        public static implicit operator Pipeline(ManagedComputePipeline managed) => managed.Pipeline;

        #region IDisposable Support

        public virtual void Dispose()
        {
            Pipeline?.Dispose();
        }

        #endregion
        
    }
}
