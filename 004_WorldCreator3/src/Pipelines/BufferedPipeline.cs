/*
 * Wraps one Veldrid compute shader with a typed constant buffer and its resource layouts, and also
 * builds that shader's GLSL source from a template. BuildPipeline creates the constant buffer,
 * three resource layouts and the pipeline, and loads SPIR-V from an embedded resource.
 * UpdateResources then binds caller buffers and textures into layout 2, after the constant buffer.
 * Dispatch uploads the constants, binds resource sets 0, 1 and 2 and launches 16x16 thread groups.
 * ModifyShader fills the template's placeholders; CompileToBytes returns the result as SPIR-V and
 * SaveCompiledShader writes it to disk.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Render;
using WorldCreator3.Util;
using Dispatch;

namespace Pipelines
{
    using static WorldCreator3.WorldCreator;

    /// <summary>
    /// ConstantType must be a struct because it is both uploaded as the uniform buffer contents and
    /// turned into shader code by ConstantBufferHelper.
    /// </summary>
    class BufferedPipeline<ConstantType> where ConstantType : struct
    {
        ManagedConstantBuffer<ConstantType> constantBuffer;
        ManagedComputePipeline computePipeline;
        ResourceSet userResourceSet;
        private readonly string shaderName;
        private readonly string templateName;
        /// <summary>
        /// Kept so Reload can rebuild layout 2 with the same user entries.
        /// </summary>
        private ResourceLayoutElementDescription[] description;
        /// <summary>
        /// Folder holding the template and filter GLSL files that ModifyShader reads.
        /// </summary>
        private readonly string sourcePath;
        /// <summary>
        /// Folder where SaveCompiledShader writes the .spv output.
        /// </summary>
        private readonly string compiledBasePath;


        
        public bool IgnoreShaderCode
        {
            get;
            set;
        } = false;
        
        public bool DistributionEarlyOut
        {
            get;
            set;
        } = true;


        [IgnoreDataMember]
        public ManagedConstantBuffer<ConstantType> DataBuffer
        {
            // Null until BuildPipeline runs, and null again after ReleaseResources.
            get => constantBuffer;
        }

        /// <summary>
        /// shaderName names both the embedded .spv resource and the filter GLSL file; the default
        /// template name is used.
        /// </summary>
        public BufferedPipeline(string shaderName)
        {
            sourcePath = "resources/shader/filters/";
            templateName = ".comp";
            compiledBasePath = "library/shader/filters/";
            this.shaderName = shaderName;
        }

        /// <summary>
        /// templateName selects the template file that ModifyShader reads.
        /// </summary>
        public BufferedPipeline(string shaderName, string templateName)
        {
            sourcePath = "resources/shader/filters/";
            this.templateName = ".comp";
            compiledBasePath = "library/shader/filters/";
            this.shaderName = shaderName;
            this.templateName = templateName;
        }

        /// <summary>
        /// Must run before UpdateResources or Dispatch; the descriptions become the user entries of
        /// layout 2, and UpdateResources must later supply resources in the same order.
        /// </summary>
        public void BuildPipeline(params ResourceLayoutElementDescription[] descriptions)
        {
            description = descriptions;
            
            // A new buffer is created on each build, which is why Reload calls ReleaseResources
            // first.
            constantBuffer = new ManagedConstantBuffer<ConstantType>();
            constantBuffer.Update(null);
            
            var graphicsDevice = Renderer.Graphics;

            computePipeline = new ManagedComputePipeline();
            // Dispatch divides the area by these sizes to get group counts, so they must match the
            // local size the shader is compiled with.
            computePipeline.Description.ThreadGroupSizeX = 16;
            computePipeline.Description.ThreadGroupSizeY = 16;
            computePipeline.Description.ThreadGroupSizeZ = 1;

            // Layout 2 holds the Uniforms constant buffer in slot 0, followed by the caller's
            // entries; with two descriptions, for example, there are three slots and the caller's
            // entries sit at 1 and 2.
            var descading = new ResourceLayoutElementDescription[descriptions.Length + 1];
            descading[0] = new ResourceLayoutElementDescription("Uniforms", ResourceKind.UniformBuffer, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding);
            for (int i = 0; i < descriptions.Length; i++)
                descading[i + 1] = descriptions[i];
            
            
            /**
             *  Layout 0: info
             *  Layout 1: biome textures
             *  Layout 2: constants and user defined textures/buffers
             */
            computePipeline.Description.ResourceLayouts = new[]
            {
                graphicsDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("TileImageDesc", ResourceKind.UniformBuffer, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                    new ResourceLayoutElementDescription("Float", ResourceKind.TextureReadOnly, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                    new ResourceLayoutElementDescription("Int", ResourceKind.TextureReadWrite, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                    new ResourceLayoutElementDescription("Height", ResourceKind.TextureReadWrite, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                    new ResourceLayoutElementDescription("HeightTarget", ResourceKind.TextureReadWrite, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                    new ResourceLayoutElementDescription("Weight", ResourceKind.TextureReadOnly, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding),
                    new ResourceLayoutElementDescription("WeightTarget", ResourceKind.Sampler, ShaderStages.Compute, ResourceLayoutElementOptions.DynamicBinding)
                )),
                Generator.BiomeInfoLayout,
                graphicsDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(descading)),
            };
            
            // Create shader
            var shaderByteCode = ResourceHelper.GetBytesFromResource("." + shaderName + ".spv");
            // The bytecode comes from an embedded resource named "." + shaderName + ".spv", not
            // from the file that SaveCompiledShader writes.
            ManagedShader.FromByteCodeFile(shaderByteCode, computePipeline);

            // With no user entries, layout 2 holds only the constant buffer, so its resource set
            // can be created here; otherwise userResourceSet stays unset until UpdateResources is
            // called.
            if (descriptions.Length == 0)
            {
                userResourceSet = graphicsDevice.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                    computePipeline.Description.ResourceLayouts[2], constantBuffer.DeviceBuffer));
            }
        }

        /// <summary>
        /// resources must match, in order and kind, the descriptions given to BuildPipeline; the
        /// constant buffer is prepended to fill the Uniforms slot.
        /// </summary>
        public void UpdateResources(params BindableResource[] resources)
        {

            var newResourceArguments = new BindableResource[resources.Length+1]; //constantBuffer, new resources..
            
            for (int i = 1; i < newResourceArguments.Length; i++)
                newResourceArguments[i] = resources[i-1];
            newResourceArguments[0] = constantBuffer.DeviceBuffer;

            // The previous set is disposed before it is replaced, so repeated calls as inputs
            // change do not pile up sets.
            userResourceSet?.Dispose();
            userResourceSet = Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(computePipeline.Description.ResourceLayouts[2], newResourceArguments));
        }

        /// <summary>
        /// Builds GLSL by text substitution into a template; each Replace changes every occurrence
        /// of its placeholder.
        /// </summary>
        private string ModifyShader()
        {
            string code = File.ReadAllText(sourcePath + "." + templateName + ".comp");
            if (!IgnoreShaderCode)
            {
                var modifiedCode =
                    File.ReadAllText(sourcePath + "." + shaderName + ".comp");

                code = code.Replace("@SHADER_APPLICATION", modifiedCode);
            }
            // The 2 and 0 line up with layout 2, element 0, where BuildPipeline places the
            // Uniforms buffer.
            code = code.Replace("@CONSTANT_BUFFER", ConstantBufferHelper.GetShaderCode(typeof(ConstantType), 2, 0));

            string earlyOut = "";
            if (DistributionEarlyOut)
                earlyOut += "OUTPUT[coord] = 0.0;return;";
            
            code = code.Replace("@EARLY_OUT", earlyOut);
            return code;
        }

        /// <summary>
        /// Compiles the generated source in memory and returns the SPIR-V without writing any file.
        /// </summary>
        public byte[] CompileToBytes()
        {
            var textWatcherString = new TextWatcherString(sourcePath);
            textWatcherString.Text = ModifyShader();

            var shader = ManagedShader.FromText(textWatcherString);
            
            return shader.CompileToSpirv(ShaderStages.Compute, shaderName);
        }

        public void SaveCompiledShader()
        {
            var textWatcherString = new TextWatcherString(sourcePath);
            textWatcherString.Text = ModifyShader();

            var shader = ManagedShader.FromText(textWatcherString);

            // For example, shaderName "FilterSedimentComplex" gives
            // "library/shader/filters/.FilterSedimentComplex.spv"; the folder is created first so
            // WriteAllBytes does not fail when it is missing.
            string p = compiledBasePath + "." + shaderName + ".spv";
            Directory.CreateDirectory(Path.GetDirectoryName(p));

            File.WriteAllBytes(p, shader.CompileToSpirv(ShaderStages.Compute, shaderName));
        }

        /// <summary>
        /// Reuses the descriptions from the last BuildPipeline, so that must have run once; when
        /// there are user entries, UpdateResources must be called again because ReleaseResources
        /// dropped the set.
        /// </summary>
        public void Reload()
        {
            ReleaseResources();
            BuildPipeline(description);
        }

        public void Dispatch(GeneratorData data, Nullable<StoreVector2<uint>> groups = null)
        {
            // Constants are uploaded through the command list before the pipeline and the sets are
            // bound.
            constantBuffer.Update(data.CommandList);
            
            data.CommandList.SetPipeline(computePipeline.Pipeline);
            
            // The set indices follow the layout order from BuildPipeline: 0 holds per-dispatch
            // data from GeneratorData, 1 the biome textures, 2 this pipeline's constants and user
            // resources.
            data.CommandList.SetComputeResourceSet(0, data.ResourceSet);
            data.CommandList.SetComputeResourceSet(1, Generator.BiomeTextureSet);
            data.CommandList.SetComputeResourceSet(2, userResourceSet);

            // Without explicit groups, the area's Z and W are divided by the group size and
            // rounded up so partial tiles are covered; for example, Z = 100 gives ceil(100/16) = 7
            // groups, or 112 threads.
            if(!groups.HasValue)
                groups = new StoreVector2<uint>(FloatExtensions.CeilUInt(data.ConstantBuffer.Data.Area.Z / (float) computePipeline.Description.ThreadGroupSizeX), FloatExtensions.CeilUInt(data.ConstantBuffer.Data.Area.W / (float) computePipeline.Description.ThreadGroupSizeY));
            
            data.CommandList.Dispatch(groups.Value.X, groups.Value.Y, 1);
        }
        
        /// <summary>
        /// Each member is set to null after disposal, so a second call does nothing further.
        /// </summary>
        public void ReleaseResources()
        {
            constantBuffer?.Dispose();
            constantBuffer = null;
            
            computePipeline?.Dispose();
            computePipeline = null;
            
            userResourceSet?.Dispose();
            userResourceSet = null;
        }
    }
}
