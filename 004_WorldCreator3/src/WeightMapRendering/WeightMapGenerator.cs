/*
 * Runs a GPU compute pass that turns an input texture into a single-channel weight texture for the
 * active biome. The shader is generated from the biome's distribution tree. SetBiome checks
 * whether the active distribution properties changed in structure and, if so,
 * RebuildShaderTemplate regenerates the GLSL defines, a std140 uniform block and a callback that
 * serializes the property values. Generate initializes lazily, then UpdateBuffer uploads the
 * property values and resolutions, recreates the output texture and resource set when the input
 * changes, and dispatches 32x32 thread groups. RebuildShaderTemplate uses the shader generator
 * created in Initialize, so initialization must happen before a biome is set.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Dispatch;
using SkiaSharp;
using Veldrid;
using WorldCreator3;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Helpers;

namespace WeightMapRendering
{
    using WorldCreator = WorldCreator3.WorldCreator;

    [Localizable(false)]
    internal class WeightMapGenerator : IDisposable
    {
        /// <summary>
        /// Hidden from the debugger's variable view; assigned in Initialize.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public ManagedComputePipeline Pipeline { get; private set; } = null!;

        /// <summary>
        /// Null until the first Generate creates the texture in UpdateBuffer.
        /// </summary>
        public Texture WeightTexture => _weightTexture!;

        /// <summary>
        /// Runtime type and operation of each active property, in order, as of the last rebuild;
        /// SetBiome compares against this to decide whether the shader must be regenerated.
        /// </summary>
        private readonly List<PropertySnapshot> _distributionProperties = new List<PropertySnapshot>();
        private ManagedConstantBuffer? _biomeBuffer;
        private ManagedConstantBuffer<ResolutionData>? _paramBuffer;

        /// <summary>
        /// Serializer produced by the last RebuildShaderTemplate; it reads the current property
        /// values through reflection, so value edits reach the GPU without a rebuild.
        /// </summary>
        private Action<MemoryStream>? _biomeSettings;
        private ShaderGenerator _shader = null!;

        // Output
        private Texture? _weightTexture;
        /// <summary>
        /// Reused every frame; UpdateBuffer rewinds it before writing the biome uniform bytes.
        /// </summary>
        private MemoryStream _biomeBufferStream = new MemoryStream();

        // Input
        private ResourceSet? _biomeColorSet;
        private Sampler? _noiseSampler;
        private Texture? _colorTexture;
        private SizeDescendingComparer _comparer = new SizeDescendingComparer();

        /// <summary>
        /// Compared with == in SetBiome to take the cheap no-rebuild path.
        /// </summary>
        private Biome? _activeBiome;
        private bool _initialized;

        public void Initialize()
        {
            var g = WorldCreator.Renderer.Graphics;

            // Setup the pipeline
            Pipeline = new ManagedComputePipeline();
            // Must match the divisor of 32 used in Generate's dispatch count.
            Pipeline.Description.ThreadGroupSizeX = 32;
            Pipeline.Description.ThreadGroupSizeY = 32;
            Pipeline.Description.ThreadGroupSizeZ = 1;
            // Set 0 holds per-pass resources, and its element order must match the argument order
            // of CreateResourceSet in UpdateBuffer. Set 1 is the terrain color set bound from the
            // generator.
            Pipeline.Description.ResourceLayouts = new[] {
                g.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("InputTexture", ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("InputTexture_smp", ResourceKind.Sampler, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("OutputBiome", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("BiomeParameters", ResourceKind.UniformBuffer, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("Biomes", ResourceKind.UniformBuffer, ShaderStages.Compute)
                )),
                g.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("TerrainColor", ResourceKind.TextureReadOnly, ShaderStages.Compute)
                ))
            };

            string path = WorldCreator.DataPath + "Random/GenerateBiome_Comp";
            _biomeBuffer = new ManagedConstantBuffer();
            _paramBuffer = new ManagedConstantBuffer<ResolutionData>();
            _shader = new ShaderGenerator(Pipeline, path, ".comp");
            // The template file is watched, and the "params" and "defines" entries added in
            // RebuildShaderTemplate are filled into it.
            _shader.SetTemplate(ResourceHelper.GetTextWatcher(path + ".template"), true);
            var samplerDesc = SamplerDescription.Linear;
            // Clamping keeps samples at the texture edges from wrapping to the opposite side.
            samplerDesc.AddressModeU = SamplerAddressMode.Clamp;
            samplerDesc.AddressModeV = SamplerAddressMode.Clamp;
            _noiseSampler = g.ResourceFactory.CreateSampler(samplerDesc);

            _initialized = true;
        }

        public void SetBiome(Biome biome)
        {
            // Same biome: walk the current active properties alongside the snapshots, and rebuild
            // only if a type or operation differs at some position or the counts differ.
            if (_activeBiome == biome)
            {
                int index = 0;
                bool changed = false;
                foreach (var property in biome.Distribution.RootDistribution.GetActiveProperties(false, true))
                {
                    // More current properties than snapshots means one was added.
                    if (_distributionProperties.Count <= index)
                    {
                        changed = true;
                        break;
                    }
                    var current = _distributionProperties[index];
                    if (current.Operation != property.Operation || current.SourceType != property.GetType())
                    {
                        changed = true;
                        break;
                    }

                    index++;
                }

                // index below the snapshot count means properties were removed, so a rebuild still
                // follows.
                if (!changed && index == _distributionProperties.Count)
                    return;
            }
            _activeBiome = biome;
            _distributionProperties.Clear();
            foreach (var property in biome.Distribution.RootDistribution.GetActiveProperties(false, true))
                _distributionProperties.Add(new PropertySnapshot(property));

            RebuildShaderTemplate();
        }

        /// <summary>
        /// Builds a std140 uniform block declaration plus one writer action per property, each
        /// writing at that property's precomputed byte offset. Member names are runtime type name,
        /// property name and index, joined by underscores.
        /// </summary>
        private static GeneratedShader BuildConstantBuffer(IEnumerable<PropertyBinding> properties, string biome, int set, int binding)
        {
            var actions = new List<Action<MemoryStream>>();
            int bufferOffset = 0;
            string biomeStr = $"layout (std140, set = {set}, binding = {binding}) uniform {biome}\n{{";

            foreach (var property in properties)
            {
                biomeStr += $"\n   {ConstantBufferHelper.GetGLSLType(property.Info.PropertyType)} {property.Property.GetType().Name}_{property.Info.Name}_{property.Property.Index};";

                int propertySize = Types.GetSize(property.Info.PropertyType);

                #region Alignment
                // Move to the next 16 byte slot when the property would cross a slot boundary.

                if (bufferOffset % 16 != 0 && bufferOffset / 16 != (bufferOffset + propertySize - 1) / 16)
                    bufferOffset = FloatExtensions.CeilInt(bufferOffset / 16f) * 16;

                #endregion

                // Captured per iteration so each closure writes at its own offset.
                int propertyOffset = bufferOffset;
                // Action that saves the cached distribution property within this group.
                actions.Add(s =>
                {
                    s.Position = propertyOffset;

                    // The value is read when the action runs, not when the buffer is built.
                    object propertyValue = property.Info.GetValue(property.Property)!;
                    if (propertyValue.GetType().IsEnum)
                    {
                        // Enums are written as their underlying type
                        propertyValue = Convert.ChangeType(propertyValue, propertyValue.GetType().GetEnumUnderlyingType());
                    }
                    else if (propertyValue is SKColor color)
                        propertyValue = color.ToVector4();

                    // The value is boxed, pinned and its raw bytes copied; propertySize bytes are
                    // taken from the pinned object's address.
                    var bytes = new byte[propertySize];
                    var handle = GCHandle.Alloc(propertyValue, GCHandleType.Pinned);
                    Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, propertySize);
                    handle.Free();

                    s.Write(bytes);
                });

                // Example: an 8-byte member at offset 12 would span bytes 12..19 and cross the
                // boundary at 16, so it is moved to 16 and the next offset becomes 24. A 4-byte
                // member at offset 4 stays there (4..7).
                bufferOffset += propertySize;
            }

            biomeStr += "\n};";
            // With "BIOME" this defines PARAM_SIZE as biome_param_size.
            biomeStr += "\n#define PARAM_SIZE " + biome.ToLower() + "_param_size\n";

            return new GeneratedShader(biomeStr, "", s => 
            {
                foreach (var action in actions)
                    action(s);
            });
        }

        /// <summary>
        /// Assigns indices across the distribution tree starting from value; value ends one past
        /// the last index assigned, which the caller uses as the group count.
        /// </summary>
        private void UpdateIndices(DistributionSettings settings, ref int value)
        {
            int tempCounter = 0;
            int tempCounter2 = 0;
            settings.RootDistribution.UpdateIndices(ref tempCounter, ref value, ref tempCounter2);
            value++;
        }

        public void RebuildShaderTemplate()
        {
            var distributionProperties = new List<PropertyBinding>();
            int groupCount = 0;
            var distribution = _activeBiome!.Distribution;
            UpdateIndices(distribution, ref groupCount);

            string defines = "#define BIOMES\n";

            // One define per group. The last group maps to Empty and all others to Biome; with
            // groupCount 3 this gives BIOME_0 Biome, BIOME_1 Biome, BIOME_2 Empty.
            for (int i = 0; i < groupCount; i++)
                defines += "#define BIOME_" + i + (i == groupCount - 1 ? " Empty\n" : " Biome\n");

            // Collect all distribution properties
            foreach (var property in distribution.RootDistribution.GetActiveProperties(false, true))
            {
                foreach (var property2 in property.GetType().GetProperties())
                {
                    // Only properties declared on the runtime type itself are kept; inherited
                    // base-class properties are skipped.
                    if (property2.DeclaringType != property.GetType())
                        continue;
                    distributionProperties.Add(new PropertyBinding(property2, property));
                }
            }

            string bufferType = "BIOME_" + distribution.RootDistribution.GroupIndex;
            defines += distribution.RootDistribution.GetCode() + "\n";

            defines += "\nlayout (std140, set=1, binding=" + bufferType + ") uniform Parameters\n{";

            // Sort on data size
            distributionProperties.Sort(_comparer);

            // Set 0, binding 4 is the "Biomes" uniform buffer element of the first resource
            // layout.
            var info = BuildConstantBuffer(distributionProperties, "BIOME", 0, 4);
            _biomeSettings = info.Callback;
            _shader.Clear();
            _shader.Add("params", new TextWatcherString
            {
                Text = distributionProperties.Count == 0 ? "" : info.header,
            });
            _shader.Add("defines", new TextWatcherString{Text = defines});
            _shader.Rebuild();
        }

        private void UpdateBuffer(CommandList commandList, Texture input)
        {
            // Rewinding before and after lets the callback write from offset 0 and ToArray hand
            // the bytes to the buffer.
            _biomeBufferStream.Position = 0;
            _biomeSettings?.Invoke(_biomeBufferStream);
            _biomeBufferStream.Position = 0;

            var organizationSettings = WorldCreator.Properties.TerrainBase.GetGeneratorTerrainResolution();
            var displaySettings = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();
            _paramBuffer!.Data.FinalResolution = new StoreVector2<uint>(displaySettings.X, displaySettings.Y);
            _paramBuffer.Data.GeneratorResolution = new StoreVector2<uint>(organizationSettings.X, organizationSettings.Y);
            _paramBuffer.Update(commandList);
            _biomeBuffer!.Update(_biomeBufferStream.ToArray(), commandList);

            // Only update resources if the weight texture or the input color was changed.
            var graphicsDevice = WorldCreator.Renderer.Graphics;
            // Keep the existing texture and resource set when the input is the same object and has
            // the same dimensions.
            if (_weightTexture != null && _weightTexture.Height == input.Height && _weightTexture.Width == input.Width && _colorTexture == input)
                return;

            // Waits for submitted GPU work before the old texture and set that it may still use
            // are disposed.
            WorldCreator.Renderer.FlushCommandsAndWait(commandList);

            _colorTexture = input;
            _weightTexture?.Dispose();
            _biomeColorSet?.Dispose();
            // One 8-bit normalized channel; Storage lets the shader write it, and Sampled lets
            // later passes read it.
            _weightTexture = graphicsDevice.ResourceFactory.CreateTexture(TextureDescription.Texture2D(input.Width, input.Height, 1, 1, PixelFormat.R8_UNorm, TextureUsage.Storage | TextureUsage.Sampled));
            _biomeColorSet = graphicsDevice.ResourceFactory.CreateResourceSet(new ResourceSetDescription(Pipeline.Description.ResourceLayouts![0],
                input, _noiseSampler, _weightTexture, _paramBuffer.DeviceBuffer, _biomeBuffer.DeviceBuffer));
        }

        /// <summary>
        /// noise becomes InputTexture in set 0; the output lands in WeightTexture.
        /// </summary>
        public void Generate(CommandList commandList, Texture noise)
        {
            if (!_initialized)
                Initialize();
            var displaySettings = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();

            UpdateBuffer(commandList, noise);
            commandList.SetPipeline(Pipeline);
            commandList.SetComputeResourceSet(0, _biomeColorSet);
            commandList.SetComputeResourceSet(1, WorldCreator.Generator.BiomeTextureSet);
            // Groups cover the final terrain resolution, not the input size, rounding up: X = 1000
            // gives 1000 / 32 = 31.25, so 32 groups.
            commandList.Dispatch(FloatExtensions.CeilUInt((float)displaySettings.X / 32f), FloatExtensions.CeilUInt((float)displaySettings.Y / 32f), 1);
            // Makes this pass's shader writes visible to later compute reads and writes.
            commandList.Barrier(Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkAccessFlags.ShaderRead | Vulkan.VkAccessFlags.ShaderWrite, Vulkan.VkPipelineStageFlags.ComputeShader, Vulkan.VkPipelineStageFlags.ComputeShader);
        }
        public void Dispose()
        {
            Pipeline?.Dispose();
        }

        // -- Structs ---
        private struct ResolutionData
        {
            /// <summary>
            /// The field order sets the byte layout uploaded as BiomeParameters.
            /// </summary>
            public StoreVector2<uint> GeneratorResolution;
            public StoreVector2<uint> FinalResolution;
        }

        /// <summary>
        /// Captures only the structural identity of a property (runtime type and operation) for
        /// SetBiome's comparison.
        /// </summary>
        private readonly struct PropertySnapshot
        {
            public readonly Type SourceType;
            public readonly DistributionOperation Operation;

            public readonly DistributionProperty Source;

            public PropertySnapshot(DistributionProperty property)
            {
                SourceType = property.GetType();
                Operation = property.Operation;
                Source = property;
            }
        }

        /// <summary>
        /// Pairs a reflected property with the distribution object it is read from.
        /// </summary>
        private class PropertyBinding
        {
            public PropertyInfo Info;
            public DistributionProperty Property;

            public PropertyBinding(PropertyInfo info, DistributionProperty property)
            {
                Info = info;
                Property = property;
            }
        }

        private class SizeDescendingComparer : IComparer<PropertyBinding>
        {
            public int Compare(PropertyBinding? x, PropertyBinding? y)
            {
                // The comparison is negated, so larger sizes sort first.
                return -Types.GetSize(x!.Info.PropertyType).CompareTo(Types.GetSize(y!.Info.PropertyType));
            }
        }

        /// <summary>
        /// header is the generated GLSL block; Callback writes the matching bytes into a stream.
        /// </summary>
        private class GeneratedShader
        {
            public readonly string header;
            public readonly string Label;
            public readonly Action<MemoryStream> Callback;

            public GeneratedShader(string header, string label, Action<MemoryStream> callback)
            {
                this.header = header;
                Label = label;
                Callback = callback;
            }
        }
    }
}
