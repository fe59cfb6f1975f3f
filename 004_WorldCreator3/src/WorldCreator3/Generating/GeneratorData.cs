/*
 * Holds the GPU state shared by the generator's compute passes: a constant buffer, two height
 * textures used in turn as input and output, a scratch texture and a weight-preview texture, the
 * resource layout and two resource sets binding them, a command list, and a pool of working
 * textures. Rebuild creates the size-dependent textures and the resource sets. Update recreates
 * the sets when the distribution resources change or Dirty was called. A pass reads through
 * ResourceSet and writes the other height texture, then Swap exchanges their roles. RequestTexture
 * hands out pooled textures, ReleaseTextures returns them, and End resizes or drops them.
 */
using System.Diagnostics;
using System.Numerics;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Properties;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.Util;

namespace WorldCreator3.Generating
{
    /// <summary>
    /// Contains all the data for generating the world
    /// </summary>
    public class GeneratorData
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ResourceLayout resourceLayout;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ManagedConstantBuffer<Data> constantBuffer;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DistributionResources distributionResources;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool measureTime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Stopwatch stopwatch;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Biome biome;
        /// <summary>
        /// Values uploaded through the constant buffer bound as the "Data" uniform; the field order
        /// is the byte layout of the uploaded buffer, so inserting or moving a field shifts every
        /// later value.
        /// </summary>
        public struct Data
        {
            public StoreVector4<int> Area;
            public Vector2 RandOffset;
            public StoreVector2<uint> Size;
            public StoreVector2<uint> TextureSize;
            public StoreVector2<float> NoiseHeight;
            public StoreVector2<float> TerrainScale;
            public StoreVector2<float> Cutoff;

            public float Roughness;
            public float LevelStrength;
            public float Cluster;
            public float AngleHeightMul;
            public float CustomBaseShapeScale;
            public uint Seed;

            public uint BiomeSeed;
            public uint StartValue;
            public uint StepSize;
            public uint WritePreview;

            public uint BiomeIndex;
            public uint BaseShapeOperation;

            public uint SubBiomeCount;
            public uint FirstWrite;
            public uint FirstStep;
            public uint Operation;
        }
        /// <summary>
        /// The resourceSet for Texture0 and Texture1
        /// </summary>
        public ResourceSet ResourceSet => resourceSet;
        /// <summary>
        /// The resourceLayout for the resourceSet
        /// </summary>
        public ResourceLayout ResourceLayout => resourceLayout;
        /// <summary>
        /// The constant buffer for this data
        /// </summary>
        public ManagedConstantBuffer<Data> ConstantBuffer => constantBuffer;
        /// <summary>
        /// The internal resources for distributions
        /// </summary>
        public DistributionResources DistributionResources => distributionResources;
        /// <summary>
        /// A command list for generating this data
        /// </summary>
        public CommandList CommandList;
        /// <summary>
        /// The current step index
        /// </summary>
        public int StepIndex;
        /// <summary>
        /// The current step size
        /// </summary>
        public int StepSize;
        /// <summary>
        /// The index of the step with the highest layer
        /// </summary>
        public int HighestIndex;
        /// <summary>
        /// The height texture0
        /// </summary>
        public Texture Texture0 => texture0;
        /// <summary>
        /// The height texture1
        /// </summary>
        public Texture Texture1 => texture1;
        /// <summary>
        /// A temporary heightmap
        /// </summary>
        public Texture TextureTmp => textureTmp;
        /// <summary>
        /// The internal texture for generating the preview
        /// </summary>
        public Texture WeightPreview => weightPreview;
        /// <summary>
        /// Whether to measure the time of applying the filter
        /// </summary>
        public bool MeasureTime
        {
            get => measureTime;
            set => measureTime = value;
        }
        /// <summary>
        /// The stopwatch used for measuring the current filter time
        /// </summary>
        public Stopwatch Stopwatch => stopwatch;
        /// <summary>
        /// The biome this data is associated with
        /// </summary>
        public Biome Biome
        {
            get => biome;
            set => biome = value;
        }

        /// <summary>
        /// texture0 and view0 are the current input and texture1 is the current output; Swap
        /// exchanges them together with the resource sets.
        /// </summary>
        private Texture texture0;
        private Texture texture1;
        private TextureView view0;
        private TextureView view1;
        private Texture textureTmp;
        private Texture weightPreview;
        /// <summary>
        /// resourceSet reads view0 and writes texture1; resourceSet2 is the mirror image, reading
        /// view1 and writing texture0.
        /// </summary>
        private ResourceSet resourceSet, resourceSet2;
        private Sampler splatSampler;
        /// <summary>
        /// Set here and by Dirty; it forces the next Update to recreate both resource sets.
        /// </summary>
        private bool resourceDirty;

        /// <summary>
        /// Initialize this instance
        /// </summary>
        public GeneratorData()
        {
            MeasureTime = true;
            // Starts dirty, so the first Update builds the resource sets even if the distributions
            // report no change.
            resourceDirty = true;
              textures=new Dictionary<PixelFormat, List<PooledTexture>>();

            constantBuffer = new ManagedConstantBuffer<Data>();
            GraphicsDevice graphicsDevice = WorldCreator.Renderer.Graphics;
            // The element order must match the order of resources passed in CreateResourceSet:
            // constant buffer, input view, output texture, scratch, weight preview, distribution
            // texture, sampler.
            resourceLayout = graphicsDevice.ResourceFactory.CreateResourceLayout(
                new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("Data", ResourceKind.UniformBuffer, ShaderStages.Compute, 1),
                    new ResourceLayoutElementDescription("InSampler0", ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("InSampler1", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("InSampler2", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("InSampler3", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("OutTexture0", ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("TexSampler", ResourceKind.Sampler, ShaderStages.Compute)
                    ));
            CommandList = WorldCreator.Renderer.Graphics.ResourceFactory.CreateCommandList();
            SamplerDescription splatSamplerDescription = SamplerDescription.Linear;
            // Clamp addressing keeps linear filtering from wrapping to the opposite edge of a
            // texture.
            splatSamplerDescription.AddressModeU = splatSamplerDescription.AddressModeV = SamplerAddressMode.Clamp;
            splatSampler = graphicsDevice.ResourceFactory.CreateSampler(splatSamplerDescription);
            distributionResources = new DistributionResources();

            stopwatch = new Stopwatch();
        }
        /// <summary>
        /// Update resources
        /// </summary>
        public void Update()
        {
            // distributionResources.Update is evaluated first, so it runs on every Update whatever
            // the dirty flag is; a change there or the flag recreates the sets.
            if (distributionResources.Update(null) || resourceDirty) CreateResourceSet();
            resourceDirty = false;
        }
        /// <summary>
        /// The pool of working textures, keyed by pixel format; each entry records whether it can
        /// be handed out now and whether it was used since the last End.
        /// </summary>
        Dictionary<PixelFormat, List<PooledTexture>> textures;
        /// <summary>
        /// Returns the first free pooled texture of the format, replacing it first if it is
        /// disposed or too small. If none is free, it creates and adds a new texture. The returned
        /// texture stays taken until ReleaseTextures or End.
        /// </summary>
        public Texture RequestTexture(uint width, uint height, PixelFormat format)
        {


            {
                if (textures.TryGetValue(format, out var list))
                {
                    for (var index = 0; index < list.Count; index++)
                    {
                        var pooledTexture = list[index];
                        if (pooledTexture.free)
                        {
                            // Reuse needs a live texture at least as large in both dimensions;
                            // e.g. a free 256×512 texture cannot serve a 512×512 request and is
                            // replaced.
                            if (!(!pooledTexture.Texture.IsDisposed&&pooledTexture.Texture.Width>= width&&pooledTexture.Texture.Height>= height))
                                {
                                // The generator's command list is ended and submitted, and the
                                // device waited on, before the old texture is disposed, since
                                // recorded work may still reference it; the list is then begun
                                // again so recording can continue.
                                WorldCreator.Generator.GeneratorData.CommandList.End();
                                WorldCreator.Renderer.Graphics.SubmitCommands(WorldCreator.Generator.GeneratorData.CommandList);
                                WorldCreator.Renderer.Graphics.WaitForIdle();
                                pooledTexture.Texture.Dispose();
                                pooledTexture.requestedWidth = width;
                                 pooledTexture.requestedHeight = height;
                                pooledTexture.Texture = createTexture(width, height, format);
                                WorldCreator.Generator.GeneratorData.CommandList.Begin();
                               
                            }
                             // Keeps the largest size requested this cycle so End can fit the
                             // texture to it. E.g. a 1024×1024 texture whose request End reset to
                             // 0 and which now serves 512×512 records 512×512, and End recreates
                             // it at that size.
                             pooledTexture.requestedWidth=Math.Max(pooledTexture.requestedWidth, width);
                            pooledTexture.requestedHeight=Math.Max(pooledTexture.requestedHeight, height);
                            pooledTexture.free=false;
                            pooledTexture.inUse=true;
                            return pooledTexture.Texture;
                        }
                    }
                }
                else
                {
                    textures.Add(format,list=new List<PooledTexture>());
                }
                // Reached when no free texture fits the call, including when the format's list was
                // just created; the new entry starts taken and in use.
                var newTex = new PooledTexture(createTexture(width, height, format), width, height);
                textures[format].Add(newTex);
                return newTex.Texture;
            }
        }

        Texture createTexture(uint width, uint height, PixelFormat format)
        {
            TextureDescription description = new TextureDescription(width, height, 1, 1, 1,
                format, TextureUsage.Storage | TextureUsage.Sampled, TextureType.Texture2D);
            return WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(description);
        }

        /// <summary>
        /// Marks every pooled texture free for reuse but leaves inUse set, so End still counts them
        /// as used this cycle and keeps them.
        /// </summary>
        public void ReleaseTextures()
        {
            foreach (var textureWithFormat in textures)
            {
                foreach (var pooledTexture in textureWithFormat.Value)
                {
                    pooledTexture.free = true;
                }
            }
        }
        /// <summary>
        /// Disposes every pooled texture and empties each format's list, leaving the format keys in
        /// place.
        /// </summary>
        public void DeleteWorkingTextures()
        {
            
            foreach (var textureWithFormat in textures)
            {
                foreach (var pooledTexture in textureWithFormat.Value)
                {

                        pooledTexture.Texture.Dispose();
                
                    
                }   textureWithFormat.Value.Clear();
            }
        }
        /// <summary>
        /// Closes a generation cycle. It stops the stopwatch and recreates each used texture at
        /// exactly the largest size requested since the last End. Unused textures are disposed and
        /// removed, and every entry left is reset to free with no request.
        /// </summary>
        public void End()
        {
            Stopwatch.Stop();
            bool firstChange=false;
            foreach (var texturesByFormat in textures)
            {
                for (int i = 0; i < texturesByFormat.Value.Count; i++)
                {
                    var texture = texturesByFormat.Value[i];
                    if (texture.inUse)
                    {
                        // Any mismatch, larger or smaller, recreates the texture at the requested
                        // size in its old format.
                        if (!
                            (
                                texture.requestedWidth == texture.Texture.Width &&
                             texture.requestedHeight == texture.Texture.Height))
                        {
                       Texture newTexture = createTexture(   texture.requestedWidth,texture.requestedHeight,    texture.Texture.Format);
                       // The device is waited on once per End, before the first disposal; after
                       // that no earlier GPU work can still reference the pooled textures.
                       if (!firstChange)
                       {
                           WorldCreator.Renderer.Graphics.WaitForIdle();
                           firstChange=true;
                       }
                       texture.Texture.Dispose();
                               texture.Texture = newTexture;
                            
                        }
                        
                    }
                    else
                    {
                        // The i-- offsets RemoveAt, so the element shifted into this slot is not
                        // skipped.
                        texturesByFormat.Value.RemoveAt(i--);
                        if (!firstChange)
                        {
                            WorldCreator.Renderer.Graphics.WaitForIdle();
                            firstChange=true;
                        }
                        texture.Texture.Dispose();
                    }

                    // Requests reset to 0 so that the Math.Max in RequestTexture records only the
                    // next cycle's sizes.
                    texture.requestedHeight = 0;
                    texture.requestedWidth = 0;
                    texture.inUse = false;
                    texture.free = true;
                }
            }
        }
        /// <summary>
        /// Re-build all textures and size dependent resources
        /// </summary>
        public void Rebuild(uint width, uint height)
        {
            GraphicsDevice graphicsDevice = WorldCreator.Renderer.Graphics;
            graphicsDevice.WaitForIdle();

            ConstantBuffer.Update(null);
            uint w = width;
            uint h = height;
            ResourceFactory factory = WorldCreator.Renderer.Graphics.ResourceFactory;
            texture0?.Dispose();
            texture0 = factory.CreateTexture(new TextureDescription(w, h, 1, 1, 1,
                PixelFormat.R32_Float, TextureUsage.Storage | TextureUsage.Sampled, TextureType.Texture2D));
            texture1?.Dispose();
            texture1 = factory.CreateTexture(new TextureDescription(w, h, 1, 1, 1,
                PixelFormat.R32_Float, TextureUsage.Storage | TextureUsage.Sampled, TextureType.Texture2D));
            textureTmp?.Dispose();
            textureTmp = factory.CreateTexture(new TextureDescription(w, h, 1, 1, 1,
                PixelFormat.R32_Float, TextureUsage.Storage | TextureUsage.Sampled, TextureType.Texture2D));
            weightPreview?.Dispose();
            weightPreview = factory.CreateTexture(new TextureDescription(w, h, 1, 1, 1,
                PixelFormat.R8_UNorm, TextureUsage.Storage | TextureUsage.Sampled, TextureType.Texture2D));
            view0?.Dispose();
            view0 = factory.CreateTextureView(texture0);
            view1?.Dispose();
            view1 = factory.CreateTextureView(texture1);
            texture0.Name = Strings.Convert("91B30AA3AA0612D23E493F7AD4B47932C2F05D5F977DF17BE4D16320321CBB36942B2E19D9F76BE5CA060B17");
            view0.Name = Strings.Convert("C37FBA08CEF66F272275BBEFEACC2462");
            texture1.Name = Strings.Convert("4CEA3A2D396ABD6FF50556EE8DC3F9F67F62223B94C25AF14F42484869C5B7222D4DC16E");
            view1.Name = Strings.Convert("426734EDBBD3403BB61B02A0A3B9CF65");
            textureTmp.Name = Strings.Convert("22ADDA28A1C4A074E64BD980DA4111B82123BD338D20B35E09FF88AC911C838B93BF69E3");
            weightPreview.Name = Strings.Convert("F6394CA0E5499D8B960E82C3E83F09B4CB96F476E860E7C78E85A0E5DB75CED0B7920C48");

            // Distributions are updated before the sets are built because FinalTexture is bound
            // into them.
            distributionResources.Update(null);
            CreateResourceSet();
            resourceDirty = false;
        }
        /// <summary>
        /// Both sets share the constant buffer, scratch, weight preview, distribution texture and
        /// sampler; they differ only in which height texture is read through a view and which is
        /// written.
        /// </summary>
        private void CreateResourceSet()
        {
            GraphicsDevice graphicsDevice = WorldCreator.Renderer.Graphics;
            resourceSet?.Dispose();
            resourceSet2?.Dispose();
            resourceSet = graphicsDevice.ResourceFactory.CreateResourceSet(new ResourceSetDescription(ResourceLayout,
                ConstantBuffer.DeviceBuffer, view0, texture1, textureTmp, weightPreview, DistributionResources.FinalTexture, splatSampler));
            resourceSet2 = graphicsDevice.ResourceFactory.CreateResourceSet(new ResourceSetDescription(ResourceLayout,
                ConstantBuffer.DeviceBuffer, view1, texture0, textureTmp, weightPreview, DistributionResources.FinalTexture, splatSampler));
        }

        /// <summary>
        /// Schedule to rebuild the resource set
        /// </summary>
        public void Dirty()
        {
            resourceDirty = true;
        }
        /// <summary>
        /// Swap textures and resource sets
        /// </summary>
        public void Swap()
        {
            // Sets, textures and views are swapped together so ResourceSet always reads Texture0,
            // the texture the previous pass wrote.
            Helper.Swap(ref resourceSet, ref resourceSet2);
            Helper.Swap(ref texture0, ref texture1);
            Helper.Swap(ref view0, ref view1);
            // The barrier makes the previous compute pass's shader and transfer writes visible to
            // the next compute pass's reads and writes before it starts.
            CommandList.Barrier(   Vulkan.VkAccessFlags.ShaderWrite|Vulkan.VkAccessFlags.TransferWrite,Vulkan.VkAccessFlags.ShaderRead|Vulkan.VkAccessFlags.ShaderWrite|Vulkan.VkAccessFlags.TransferRead|Vulkan.VkAccessFlags.TransferWrite,Vulkan.VkPipelineStageFlags.ComputeShader,Vulkan.VkPipelineStageFlags.ComputeShader);
        }

        
        /// <summary>
        /// Releases the constant buffer, layout, resource sets, command list, fixed textures and
        /// every pooled texture.
        /// </summary>
        public void Dispose()
        {
            constantBuffer?.Dispose();
            resourceSet?.Dispose();
            resourceSet2?.Dispose();
            resourceLayout?.Dispose();
            CommandList?.Dispose();
            texture0?.Dispose();
            texture1?.Dispose();
            textureTmp?.Dispose();
            weightPreview?.Dispose();
            foreach (var textureWithFormat in textures)
            {
                foreach (var pooledTexture in textureWithFormat.Value)
                {
                        pooledTexture.Texture.Dispose();
                   
                    
                }   textureWithFormat.Value.Clear();
            }
        }

        /// <summary>
        /// free means RequestTexture may hand the texture out; inUse means it was requested since
        /// the last End and so survives End. A new entry starts taken and in use.
        /// </summary>
        private class PooledTexture
        {
            public Texture Texture;
            public uint requestedWidth;
            public uint requestedHeight;
            public bool free;
            public bool inUse;

            public PooledTexture(Texture texture, uint width, uint height)
            {
                Texture = texture;
                requestedWidth = width;
                requestedHeight = height;
                free = false;
                inUse = true;
            }
        }
    }
}
