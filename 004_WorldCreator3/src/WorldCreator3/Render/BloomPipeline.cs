/*
 * Runs a two-pass bloom compute shader over a rendered texture and keeps its output in two
 * textures sized to that input. Update is the entry point. On first use it builds the pipeline and
 * constant buffer. Whenever a different input texture arrives it recreates ResultA, ResultB and
 * the resource set. It then fills the constants from the scene settings and records two dispatches
 * that differ only in PassIndex. Result exposes ResultB, and Dispose waits for the device to go
 * idle before releasing everything, so a later Update starts from scratch.
 */
using System.Numerics;
using System.Runtime.InteropServices;
using Dispatch;
using Veldrid;
using WorldCreator3.Util;

namespace WorldCreator3.Render
{
    public class BloomPipeline
    {
        private ManagedComputePipeline _computePipeline;
        private ManagedConstantBuffer<BloomParams> _constantBuffer;
        private ManagedShader _computeShader;
        private ResourceSet _resourceSet;
        private bool _initialized;
        private Texture _resultA, _resultB;
        private Texture _resultAttached;
        public Texture Result => _resultB;

        /// <summary>
        /// Builds the state that every Update needs. The four layout entries are bound by position,
        /// so their order must match the resource set built in SetResultTextureSize and the
        /// bindings in bloom.comp. Update reads back the 32x32x1 group size to compute its dispatch
        /// counts.
        /// </summary>
        private void Init()
        {
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;
            string materialPath = WorldCreator.DataPath + "renderer/shaders/bloom/";

            _constantBuffer = new ManagedConstantBuffer<BloomParams>();
            _constantBuffer.Update(null); //Update for the first time to initalize

            _computePipeline = new ManagedComputePipeline();
            _computePipeline.Description.ThreadGroupSizeX = 32;
            _computePipeline.Description.ThreadGroupSizeY = 32;
            _computePipeline.Description.ThreadGroupSizeZ = 1;
            _computePipeline.Description.ResourceLayouts = new ResourceLayout[] {
                gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("CBuffer", ResourceKind.UniformBuffer, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                    new ResourceLayoutElementDescription("TextureSubsampled", ResourceKind.TextureReadWrite, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                    new ResourceLayoutElementDescription("ResultA", ResourceKind.TextureReadWrite, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                    new ResourceLayoutElementDescription("ResultB", ResourceKind.TextureReadWrite, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding)
                ))
            };
            //Now we need to create the ComputeShaders
            _computeShader = ResourceHelper.LoadCompilableComputeShader(materialPath + "bloom.comp", _computePipeline);
            _computePipeline.Rebuild();
            _initialized = true;
        }

        /// <summary>
        /// Recreation is keyed on the texture instance, not its size. A new instance, or no results
        /// yet, disposes and recreates both result textures with the input's width, height, format
        /// and usage but a single mip, layer and sample. It also rebuilds the resource set, which
        /// references the old textures.
        /// </summary>
        private void SetResultTextureSize(Texture viewTexture)
        {
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;

            if (_resultA == null || viewTexture != _resultAttached)
            {
                TextureDescription textureDescription =
                    new TextureDescription(
                        viewTexture.Width,
                        viewTexture.Height,
                        1,
                        1,
                        1,
                        viewTexture.Format,
                        viewTexture.Usage,
                        TextureType.Texture2D,
                        TextureSampleCount.Count1
                    );
                _resultA?.Dispose();
                _resultB?.Dispose();
                _resultA = gd.ResourceFactory.CreateTexture(textureDescription);
                _resultB = gd.ResourceFactory.CreateTexture(textureDescription);
                _resourceSet?.Dispose();
                _resourceSet = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                    this._computePipeline.Description.ResourceLayouts[0],
                    _constantBuffer.DeviceBuffer,
                    viewTexture,
                    _resultA,
                    _resultB
                ));
                _resultAttached = viewTexture;
            }
        }

        /// <summary>
        /// Does nothing before the first Update. WaitForIdle ensures no recorded dispatch still
        /// uses these resources when they are released. Nulling the results makes the next Update
        /// re-run Init and recreate the textures, even for the same input texture.
        /// </summary>
        public void Dispose()
        {
            if (!_initialized) return;
            WorldCreator.Renderer.Graphics.WaitForIdle();
            _computePipeline?.Dispose();
            _constantBuffer?.Dispose();
            _computeShader?.Dispose();
            _resourceSet?.Dispose();
            _resultA?.Dispose();
            _resultB?.Dispose();
            _computePipeline = null;
            _constantBuffer = null;
            _computeShader = null;
            _resourceSet = null;
            _resultA = null;
            _resultB = null;
            _initialized = false;
        }

        //Will only work with CommandLists with Compute support.
        public void Update(CommandList cl, Texture texture, uint sampleCount)
        {
            //Setup
            if (!_initialized) Init();
            SetResultTextureSize(texture);

            // Each dispatch count is the texture size divided by the 32-wide group and passed
            // through CeilUInt. For a 1920x1080 input that is 1920 / 32 = 60 and 1080 / 32 =
            // 33.75.
            uint disX = FloatExtensions.CeilUInt((float)texture.Width / (float)this._computePipeline.Description.ThreadGroupSizeX);
            uint disY = FloatExtensions.CeilUInt((float)texture.Height / (float)this._computePipeline.Description.ThreadGroupSizeY);
            _constantBuffer.Data.Start = WorldCreator.Properties.Scene.BloomStart;
            _constantBuffer.Data.Strength = WorldCreator.Properties.Scene.BloomStrength;
            _constantBuffer.Data.Samples = (uint)WorldCreator.Properties.Scene.BloomSamples;
            _constantBuffer.Data.PassIndex = 0;
            _constantBuffer.Data.MultisampleCount = sampleCount;
            _constantBuffer.Update(cl);

            cl.SetPipeline(this._computePipeline);
            cl.SetComputeResourceSet(0, this._resourceSet);
            cl.Dispatch(disX, disY, 1);

            // The second pass pushes the constants again with only PassIndex changed to 1, then
            // reuses the same pipeline, resource set and group counts.
            _constantBuffer.Data.PassIndex = 1;
            _constantBuffer.Update(cl);
            cl.SetPipeline(this._computePipeline);
            cl.SetComputeResourceSet(0, this._resourceSet);
            cl.Dispatch(disX, disY, 1);
        }

        /// <summary>
        /// Explicit offsets pack five 4-byte fields into 20 bytes, and this layout must match the
        /// constant buffer declared in bloom.comp. PassIndex is a float, though only 0 and 1 are
        /// written to it.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        private struct BloomParams
        {
            [FieldOffset(0)]
            public float Start;

            [FieldOffset(4)]
            public float Strength;

            [FieldOffset(8)]
            public float PassIndex;

            [FieldOffset(12)]
            public uint Samples;

            [FieldOffset(16)]
            public uint MultisampleCount;
        }
    }
}
