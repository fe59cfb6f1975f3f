/*
 * Computes GPU weight maps for terrain textures. The weights go into an R8 array texture with one
 * layer per active texture entry. Regenerate compares a flat snapshot of every texture's
 * distribution operations and types with the current biome tree, and only on a mismatch calls
 * RebuildPasses. RebuildPasses builds a reflected uniform block and one DistributionPass per
 * texture. GenerateHeightMap then runs UpdateResources, which uploads values and recreates
 * textures and the resource set when sizes or inputs change, dispatches the passes in order while
 * yielding progress, and finishes with seamless edge blending and mipmap generation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Strings2;
using ResourceLayouts2;
using WorldCreator3;
using WorldCreator3.Render;
using DistributionPasses;
using WorldCreator3.Util.Extensions;
using Veldrid;
using SkiaSharp;
using System.Text.Json;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.Util.Helpers;
using WorldCreator3.Core.Types;
using SeedContracts;
using Controls.Base;
using Markers;
using Dispatch;
using SeamlessArrayBlending;

namespace HeightMapGeneration
{
    using WorldCreator = WorldCreator3.WorldCreator;

    internal class HeightMapGenerator
        : IDisposable
    {
        /// <summary>
        /// Signature of one distribution step: its runtime type and operation. A null property
        /// marks a texture entry without an enabled root distribution and is stored with a null
        /// type and Add.
        /// </summary>
        struct DistributionState2
        {
            public readonly Type distributionType;
            public readonly DistributionOperation operation;
            public readonly DistributionProperty distributionProperty;

            public DistributionState2(DistributionProperty property)
            {
                distributionProperty = property;

                // A null property never compares equal to a real property in Regenerate, because
                // distributionType stays null.
                if (distributionProperty == null)
                {
                    distributionType = null;
                    operation = DistributionOperation.Add;
                }
                else
                {
                    distributionType = property.GetType();
                    operation = property.Operation;
                }
            }
        }

        /// <summary>
        /// Flat list in the order of GetTextureEntries, with each texture's active properties
        /// reversed. When it is empty, GenerateHeightMap only clears the weight texture to white.
        /// </summary>
        private readonly List<DistributionState2> distributionStates;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ManagedComputePipeline pipeline;
        public ManagedComputePipeline Pipeline { get => pipeline; private set => pipeline = value; }
        /// <summary>
        /// Receives the bytes that writeValues lays out. In resourceLayout it is the fifth binding,
        /// which matches the set 0, binding 4 block that CreateUniformLayout declares.
        /// </summary>
        private ManagedConstantBuffer valuesBuffer;
        private ManagedConstantBuffer<TerrainShaderParams> paramsBuffer;
        /// <summary>
        /// Set by RebuildPasses from the current uniform layout. It stays null until the first
        /// rebuild, so UpdateResources invokes it conditionally.
        /// </summary>
        private Action<MemoryStream> writeValues;
        /// <summary>
        /// weightTexture has one array layer per counted texture entry plus a full mip chain.
        /// passTexture is R32_Float with maxPassCount layers. Both are sized like the height map.
        /// </summary>
        private Texture weightTexture, passTexture;
        private TextureView passTextureView;
        private MemoryStream valuesStream;

        private ResourceSet resourceSet;

        private Sampler clampSampler, wrapSampler;
        private TextureView weightTextureView;
        /// <summary>
        /// The height map the resource set was last built for. Passing a different texture instance
        /// forces UpdateResources to recreate everything.
        /// </summary>
        private Texture lastHeightMap;
        private ResourceLayout resourceLayout, texturesLayout;
        private UniformSizeComparer sizeComparer;
        /// <summary>
        /// Holds up to 64 layers, with the renderer's white texture as the fill value. This matches
        /// the 64-element binding in resourceLayout.
        /// </summary>
        private TextureArray textureArray;
        /// <summary>
        /// Restarted on each GenerateHeightMap and paused at every yield, so it measures only the
        /// time spent inside the generator, not in the caller.
        /// </summary>
        private Stopwatch stopwatch;
        public TextureView WeightTexture { get => weightTextureView; }
        private SeamlessBlendArrayPipeline seamlessBlend;
        /// <summary>
        /// Largest GetPassCount among the current passes, never below 1. It fixes passTexture's
        /// layer count.
        /// </summary>
        private int maxPassCount;

        /// <summary>
        /// Requires the renderer and content manager to exist already, because the layouts,
        /// samplers and base texture are all created here.
        /// </summary>
        public HeightMapGenerator()
        {
            distributionStates = new List<DistributionState2>();
            valuesStream = new MemoryStream();
            sizeComparer = new UniformSizeComparer();
            stopwatch = new Stopwatch();
            seamlessBlend = new SeamlessBlendArrayPipeline();
            maxPassCount = 1;
            var graphicsDevice = WorldCreator.Renderer.Graphics;

            // Ten bindings. Their order must match the BindableResource array in UpdateResources:
            // height map, clamp sampler, weight texture, params buffer, values buffer, pass
            // texture, pass texture view, base texture, wrap sampler and texture array.
            resourceLayout = graphicsDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                new ResourceLayoutElementDescription[]
                {
                    new ResourceLayoutElementDescription(StringLookup.Decode2(-989613597 ^ -989661717), ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(StringLookup.Decode2(-989613597 ^ -989602403), ResourceKind.Sampler, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(StringLookup.Decode2(unchecked(-1383489441 - 1552337414) ^ 1359188607), ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(StringLookup.Decode2(455259156 ^ 455340112), ResourceKind.UniformBuffer, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(StringLookup.Decode2(-2040406268 ^ -2040425200), ResourceKind.UniformBuffer, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(StringLookup.Decode2(-(1682236344) ^ -1682286074), ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(StringLookup.Decode2(-910877603 ^ 1698405872 ^ -1399863357), ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(StringLookup.Decode2(455259156 ^ 455340674), ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(StringLookup.Decode2(155212181 >> 4 ^ 9782059), ResourceKind.Sampler, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(StringLookup.Decode2(-1629838263 - -937959197 ^ -691829322), ResourceKind.TextureReadOnly, ShaderStages.Compute, 64)
                }
            ));

            // One read-only texture. It becomes the third layout in the layout set handed to each
            // DistributionPass.
            texturesLayout = graphicsDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                new ResourceLayoutElementDescription[]
                {
                    new ResourceLayoutElementDescription(StringLookup.Decode2(-1710428029 ^ -1710377361), ResourceKind.TextureReadOnly, ShaderStages.Compute),
                }
            ));

            string data = WorldCreator.DataPath + StringLookup.Decode2(-904732437 ^ -904661197);

            valuesBuffer = new ManagedConstantBuffer();
            paramsBuffer = new ManagedConstantBuffer<TerrainShaderParams>();

            // Both samplers use linear filtering and differ only in addressing. SamplerDescription
            // is a struct, so changing desc afterwards does not affect the clamp sampler already
            // created.
            var desc = SamplerDescription.Linear;
            desc.AddressModeU = SamplerAddressMode.Clamp;
            desc.AddressModeV = SamplerAddressMode.Clamp;
            clampSampler = graphicsDevice.ResourceFactory.CreateSampler(desc);

            desc.AddressModeU = SamplerAddressMode.Wrap;
            desc.AddressModeV = SamplerAddressMode.Wrap;
            wrapSampler = graphicsDevice.ResourceFactory.CreateSampler(desc);

            // The base texture is loaded once here, is bound beside the wrap sampler, and is not
            // reloaded later.
            baseTexture = WorldCreator.ContentManager.GetTexture(new AssetPath(WorldCreator.DataPath + StringLookup.Decode2(871583463 + 1109265106 ^ 1980767913), true, null), false, false, PropertyChangedType.TextureSettingsChanged).GetTexture();
            textureArray = new TextureArray(64, WorldCreator.Renderer.WhiteTexture);
            seamlessBlend.CreateResources();
        }

        /// <summary>
        /// Walks every enabled active biome under the given biome and yields each enabled texture
        /// property. Each entry records the biome passed in, not the sub-biome it came from.
        /// </summary>
        private IEnumerable<BiomeTextureEntry> GetTextureEntries(Biome biome)
        {
            foreach (var i in biome.GetActiveBiomes(false, true))
            {
                if (!i.Enabled)
                    continue;
                foreach (var distribution in i.GetActiveTextureProperties())
                {
                    if (!distribution.Settings.Enabled)
                        continue;
                    yield return new BiomeTextureEntry(biome, distribution);
                }
            }
        }

        /// <summary>
        /// When material generation is off, the states are emptied so GenerateHeightMap produces an
        /// all-white weight map, and the passes are still rebuilt.
        /// </summary>
        public void Regenerate(Biome biome)
        {
            if (!WorldCreator.User.GenerateMaterials)
            {
                distributionStates.Clear();
                RebuildPasses(biome);
                return;
            }
            // The first pass compares without allocating. i counts how many stored states have
            // been matched so far.
            int i = 0;
            bool changed = false;
            foreach (var distribution in GetTextureEntries(biome))
            {
                // A texture without an enabled root distribution must line up with a stored
                // null-property state, otherwise the signature has changed.
                if (distribution.textureProperties == null || !distribution.textureProperties.Distribution.RootDistribution.Enabled)
                {
                    if (distributionStates.Count <= i || distributionStates[i].distributionProperty != null)
                    {
                        changed = true;
                        break;
                    }
                    i++;
                    continue;
                }
                // UpdateOrder runs before enumeration in both loops, so the comparison and the
                // rebuild see the properties in the same order.
                distribution.textureProperties.Distribution.RootDistribution.UpdateOrder();

                foreach (var property in distribution.textureProperties.Distribution.RootDistribution
                             .GetActiveProperties(false, true).Reverse())
                {
                    if (distributionStates.Count <= i)
                    {
                        changed = true;
                        break;
                    }
                    var oldProperty = distributionStates[i];
                    if (oldProperty.operation != property.Operation ||
                        oldProperty.distributionType != property.GetType())
                    {
                        changed = true;
                        break;
                    }
                    i++;
                }

                if (changed)
                    break;
            }

            // The signature is unchanged only if every current step matched and no stored states
            // are left over. For example, 5 stored states against 4 matched properties gives 5 !=
            // 4, which forces a rebuild.
            if (!changed && distributionStates.Count == i)
                return;

            // The list is rebuilt with exactly the traversal used for the comparison, so the next
            // Regenerate can match it.
            distributionStates.Clear();

            foreach (var distribution in GetTextureEntries(biome))
            {
                if (distribution.textureProperties == null || !distribution.textureProperties.Distribution.RootDistribution.Enabled)
                {
                    distributionStates.Add(new DistributionState2(null));
                    continue;
                }

                distribution.textureProperties.Distribution.RootDistribution.UpdateOrder();

                foreach (var property in distribution.textureProperties.Distribution.RootDistribution
                             .GetActiveProperties(false, true).Reverse())
                {
                    distributionStates.Add(new DistributionState2(property));
                }
            }

            // Reached only when the signature differs, which avoids recompiling pass pipelines for
            // value-only edits.
            RebuildPasses(biome);
        }
        /// <summary>
        /// Pairs a texture property with the biome that GetTextureEntries was called on.
        /// </summary>
        struct BiomeTextureEntry
        {
            public TextureProperties textureProperties;
            public Biome biome3;

            public BiomeTextureEntry(Biome biome, TextureProperties properties)
            {
                biome3 = biome;
                textureProperties = properties;
            }
        }

        /// <summary>
        /// A reflected property together with the distribution instance whose value it reads when
        /// the values are written.
        /// </summary>
        private class UniformProperty
        {
            public PropertyInfo property;
            public DistributionProperty distribution;

            public UniformProperty(PropertyInfo propertyInfo, DistributionProperty distributionProperty)
            {
                property = propertyInfo;
                distribution = distributionProperty;
            }
        }

        /// <summary>
        /// GLSL declaration text plus one action that writes every member at its offset.
        /// BuildUniformBlock always sets the suffix to an empty string.
        /// </summary>
        private class UniformBlockLayout
        {
            public readonly string declaration;
            public readonly string blockSuffix;
            public readonly Action<MemoryStream> writeAction;

            public UniformBlockLayout(string declarationText, string suffix, Action<MemoryStream> write)
            {
                declaration = declarationText;
                blockSuffix = suffix;
                writeAction = write;
            }
        }

        /// <summary>
        /// Builds a uniform block declaration at the given set and binding, with one member per
        /// property. Each member name combines the distribution type name, the property name and
        /// the distribution's Index. At the same time it computes byte offsets and collects
        /// closures that later write the live values.
        /// </summary>
        [System.ComponentModel.Localizable(false)]
        static UniformBlockLayout BuildUniformBlock(IEnumerable<UniformProperty> properties, string blockName, int set, int binding)
        {
            int i = 0;
            string g = StringLookup.Decode2(~841478243 ^ -841397428) + set +
                       StringLookup.Decode2(-2135080751 ^ -2135161797) + binding +
                       StringLookup.Decode2(1473602967 ^ 1473519765) + blockName +
                       StringLookup.Decode2(~-1039086112 ^ 1039038213);
            // Write actions are kept in property order, each tied to its own precomputed offset.
            List<Action<MemoryStream>> writeActions = new List<Action<MemoryStream>>();
            foreach (var item in properties)
            {
                string name = item.distribution.GetType().Name + StringLookup.Decode2(-1912673964 ^ -1912672364) +
                              item.property.Name + StringLookup.Decode2(920631619 ^ 920633219) +
                              item.distribution.Index;
                // A data attribute overrides the member's declared name and size, and later writes
                // the value itself.
                IDataAttribute customAttribute = item.property.GetCustomAttribute<BaseControl>() as IDataAttribute;
                int size;
                if (customAttribute != null)
                {
                    g = g + StringLookup.Decode2(-1481370562 ^ -1481346028) + customAttribute.GetName(item.property, name) +
                        StringLookup.Decode2(340186202 ^ 340189952);
                    size = customAttribute.GetSize();
                }
                else
                {
                    // Without a data attribute, the GLSL type and the size both come from the CLR
                    // property type.
                    g = g + StringLookup.Decode2(155212181 >> 4 ^ 9725363) +
                        ConstantBufferHelper.GetGLSLType(item.property.PropertyType) +
                        StringLookup.Decode2(-1912673964 ^ -1912672358) + name +
                        StringLookup.Decode2(245044951 ^ 245047693);
                    size = Types.GetSize(item.property.PropertyType);
                }

                // A member that does not start on a 16-byte boundary must not cross one. For
                // example, i = 12 with size 8 ends at byte 19, which lies in the next block, so i
                // rounds up to 16. i = 12 with size 4 ends at 15 and stays at 12.
                if (i % 16 != 0 && i / 16 != (i + size - 1) / 16)
                    i = FloatExtensions.CeilInt(i / 16f) * 16;

                // offset is copied into a per-iteration local so each closure keeps its own
                // offset. The foreach item is also captured per iteration.
                int offset = i;
                IDataAttribute attribute = customAttribute;
                Action<MemoryStream> writeAction;
                if (attribute != null)
                {
                    writeAction = delegate(MemoryStream str)
                    {
                        str.Position = offset;
                        attribute.Write(str, item.property.GetValue(item.distribution));
                    };
                }
                else
                {
                    // Normalizes the value before copying: enums become their underlying integer,
                    // SKColor becomes a Vector4, and bool becomes a 4-byte uint. The boxed value
                    // is then pinned and size bytes are read from it, so size must not exceed the
                    // normalized value's byte size.
                    writeAction = delegate (MemoryStream str)
                    {
                        str.Position = offset;
                        object value = item.property.GetValue(item.distribution);
                        if (value.GetType().IsEnum)
                            value = Convert.ChangeType(value, value.GetType().GetEnumUnderlyingType());
                        else if (value is SKColor color)
                            value = color.ToVector4();
                        else if (value is bool flag)
                            value = flag ? 1U : 0U;

                        // A fresh buffer per write. The stream position was already set to offset,
                        // so the bytes land at the member's slot.
                        byte[] array = new byte[size];
                        GCHandle gcHandle = GCHandle.Alloc(value, GCHandleType.Pinned);
                        Marshal.Copy(gcHandle.AddrOfPinnedObject(), array, 0, size);
                        gcHandle.Free();
                        str.Write(array);
                    };
                }

                writeActions.Add(writeAction);
                i += size;
            }

            g = g + StringLookup.Decode2(-387853101 << 3 ^ 1192223676) + blockName.ToLower() +
                StringLookup.Decode2(-1403434750 ^ -1403515858);

            // When the block has zero bytes, for example when there are no properties, no
            // declaration is emitted. The combined write action then has nothing to write.
            if (i == 0)
                g = "";

            return new UniformBlockLayout(g, "", delegate(MemoryStream s)
            {
                foreach (var item in writeActions)
                {
                    item.Invoke(s);
                }
            });
        }

        /// <summary>
        /// Orders members by descending size. This reduces padding from the boundary rule: sizes 4
        /// then 16 need 32 bytes (the 16 is pushed to offset 16), while 16 then 4 need 20.
        /// </summary>
        private class UniformSizeComparer : IComparer<UniformProperty>
        {
            public int Compare(UniformProperty x, UniformProperty y)
            {
                return -GetUniformSize(x)
                    .CompareTo(GetUniformSize(y));
            }

            /// <summary>
            /// Uses the same size choice as BuildUniformBlock: the data attribute's size when
            /// present, otherwise the size of the property type. The two must stay consistent.
            /// </summary>
            internal static int GetUniformSize(UniformProperty uniform)
            {
                IDataAttribute dataAttribute = uniform.property.GetCustomAttribute<BaseControl>() as IDataAttribute;
                if (dataAttribute != null)
                    return dataAttribute.GetSize();
                return Types.GetSize(uniform.property.PropertyType);
            }
        }

        /// <summary>
        /// First renumbers every distribution's indices across all biomes, with j advanced once per
        /// texture, so that the Index values used in member names are current. UpdateResources
        /// repeats the same traversal.
        /// </summary>
        UniformBlockLayout CreateUniformLayout()
        {
            int i = 0, j = 0, k = 0;
            foreach (var biome in WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true))
            {
                foreach (var distribution in biome.GetActiveTextureProperties())
                {
                    distribution.Distribution.RootDistribution.UpdateIndices(ref i, ref j, ref k);
                    j++;
                }
            }

            List<UniformProperty> properties = new List<UniformProperty>();
            foreach (var biome in WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true))
            {
                foreach (var texture in biome.GetActiveTextureProperties())
                {
                    foreach (var distribution in texture.Distribution.RootDistribution.GetActiveProperties(false,
                                 true))
                    {
                        // A property becomes a uniform only if it has a BaseControl attribute and
                        // no marker attribute. Class-typed properties also need a data attribute
                        // that can serialize them.
                        foreach (var property in distribution.GetType().GetProperties())
                        {
                            BaseControl customAttribute = property.GetCustomAttribute<BaseControl>();
                            if (customAttribute == null)
                                continue;
                            if (property.GetCustomAttribute<MarkerAttribute>() != null)
                                continue;
                            if (property.PropertyType.IsClass && !(customAttribute is IDataAttribute))
                                continue;
                            properties.Add(new UniformProperty(property, distribution));
                        }
                    }
                }
            }

            properties.Sort(sizeComparer);
            // Set 0, binding 4 matches the uniform buffer slot in resourceLayout that valuesBuffer
            // is bound to.
            return BuildUniformBlock(properties, StringLookup.Decode2(unchecked(-(240901326)) ^ -240883418), 0, 4);
        }

        /// <summary>
        /// Waits for the GPU before releasing pass resources that submitted commands may still use.
        /// </summary>
        private void RebuildPasses(Biome biome)
        {
            WorldCreator.Renderer.FlushCommandsAndWait(null, false, false);

            UniformBlockLayout layout = CreateUniformLayout();
            // Installs the write action for the new layout, so the next UpdateResources writes
            // values in the new offsets.
            writeValues = layout.writeAction;

            foreach (var item in passes)
                item.ReleaseResources();

            passes.Clear();
            // Reset here so it reflects only the passes created below.
            maxPassCount = 1;
            var passIndex = 0;

            // Layout order sets the set indices the pass shaders see: this class's layout, then
            // the generator's biome info layout, then texturesLayout.
            ResourceLayoutSet layoutSet = new ResourceLayoutSet(
                StringLookup.Decode2(unchecked(-483190327 + -866789812) ^ -1349929875),
                new ResourceLayout[] { resourceLayout, WorldCreator.Generator.BiomeInfoLayout, texturesLayout });
            foreach (var i in WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true))
            {
                foreach (var j in i.GetActiveTextureProperties(false))
                {
                    // Passes are created for every active texture in the root biome settings,
                    // numbered consecutively, and the biome argument is forwarded to each one.
                    var pass = new DistributionPass(biome, layoutSet, j.Distribution.RootDistribution, -1,
                        passIndex++, -1,
                        0, i.BiomeIndex, false);
                    passes.Add(pass);
                    maxPassCount = Math.Max(pass.GetPassCount(), maxPassCount);
                    // Every pass compiles against the same shared uniform declaration, so changing
                    // the layout requires this rebuild.
                    pass.BuildPipeline(resourceLayout, layout.declaration);
                }
            }
        }

        private List<DistributionPass> passes = new List<DistributionPass>();
        /// <summary>
        /// Scratch copy of the previous array contents. It is reused across calls to detect
        /// per-slot changes.
        /// </summary>
        private List<Texture> previousTextures = new List<Texture>();

        /// <summary>
        /// Refills textureArray from every IDistributionData distribution and counts one layer per
        /// texture entry, not per texture. For example, two biomes with 2 and 1 textures give
        /// layerCount 3. It returns true when any slot now holds a different texture reference, the
        /// count changes, or the weight texture is missing or has a different layer count.
        /// </summary>
        bool UpdateTextureArray(out int layerCount)
        {
            previousTextures.Clear();
            previousTextures.AddRange(textureArray.Textures);
            layerCount = 0;
            var countBefore = textureArray.Textures.Count;
            textureArray.Textures.Clear();
            bool texturesChanged = false;
            foreach (var biome in WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true))
            {
                foreach (var texture in biome.GetActiveTextureProperties())
                {
                    foreach (var i in texture.Distribution.RootDistribution.GetActiveProperties(false, true))
                    {
                        if (!(i is IDistributionData distributionData))
                            continue;
                        foreach (var item in distributionData.GetTextures())
                        {
                            textureArray.Textures.Add(item);
                            var lastIndex = textureArray.Textures.Count - 1;
                            if (lastIndex >= previousTextures.Count ||
                                textureArray.Textures[lastIndex] != previousTextures[lastIndex])
                                texturesChanged = true;
                        }
                    }

                    layerCount++;
                }
            }

            return
            (
                texturesChanged ||
                countBefore != textureArray.Textures.Count ||
                weightTexture == null ||
                weightTexture.ArrayLayers != (uint)layerCount
            );
        }

        public void UpdateResources(CommandList commandList, Texture heightMap)
        {
            // The stream is reused between calls. Each write action seeks to its own offset before
            // writing.
            valuesStream.Position = 0;
            writeValues?.Invoke(valuesStream);
            valuesStream.Position = 0;
            var generationResolution = WorldCreator.Properties.TerrainBase.GetGeneratorTerrainResolution();
            var resolution = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();
            paramsBuffer.Data.finalResolution = new StoreVector2<uint>(resolution.X, resolution.Y);
            paramsBuffer.Data.generatorResolution = new StoreVector2<uint>(generationResolution.X, generationResolution.Y);
            var sunDirection = WorldCreator.Properties.Scene.SunDirection;
            paramsBuffer.Data.sunDirection = new StoreVector4<float>(sunDirection.X, sunDirection.Y, sunDirection.Z, 0);
            paramsBuffer.Data.precisionFactor =
                WorldCreator.Properties.TerrainBase.PrecisionToFactor(WorldCreator.Properties.TerrainBase.Precision);
            paramsBuffer.Update(commandList);
            // The result of the buffer update seeds the change flag that decides whether resources
            // are recreated.
            var changed = valuesBuffer.Update(valuesStream.ToArray(), commandList);
            int layerCount = 0;

            // UpdateTextureArray is placed first so it always runs and always refreshes
            // layerCount, even when changed is already true.
            changed = UpdateTextureArray(out layerCount) || changed;
            // Indices are refreshed with the same traversal as CreateUniformLayout, so the
            // distributions agree with the names in the declaration.
            int i = 0, j = 0, k = 0;
            foreach (var biome in WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true))
            {
                foreach (var distribution in biome.GetActiveTextureProperties())
                {
                    distribution.Distribution.RootDistribution.UpdateIndices(ref i, ref j, ref k);
                    j++;
                }
            }

            // Keeps at least one layer, so a weight texture can be created even when no texture
            // entries exist.
            if (layerCount < 1)
                layerCount = 1;

            var graphicsDevice = WorldCreator.Renderer.Graphics;
            // Resources are kept only if the size, layer counts, height map instance and pass
            // layers all still match and nothing changed.
            if (
                weightTexture != null &&
                weightTexture.Height == heightMap.Height &&
                weightTexture.Width == heightMap.Width &&
                weightTexture.ArrayLayers == (uint)layerCount &&
                lastHeightMap == heightMap &&
                passTexture != null &&
                maxPassCount == (int)passTexture.ArrayLayers &&
                !changed
            )
                return;
            // Flushes and waits first, because the views, resource set and pass texture about to
            // be disposed may still be referenced by queued commands.
            WorldCreator.Renderer.FlushCommandsAndWait(commandList, true, false);
            lastHeightMap = heightMap;
            // The old weight texture is kept so its contents can be resampled into the new one.
            // Existing weights survive a resize or a layer-count change for as many layers as both
            // have.
            Texture previousWeightTexture = weightTexture;
            weightTextureView?.Dispose();
            resourceSet?.Dispose();
            passTexture?.Dispose();
            passTextureView?.Dispose();
            passTexture = graphicsDevice.ResourceFactory.CreateTexture(TextureDescription.Texture2D(
                heightMap.Width, heightMap.Height, 1, (uint)maxPassCount, PixelFormat.R32_Float,
                TextureUsage.Storage | TextureUsage.Sampled));
            passTextureView = graphicsDevice.ResourceFactory.CreateTextureView(passTexture);
            weightTexture = graphicsDevice.ResourceFactory.CreateTexture(TextureDescription.Texture2D(
                heightMap.Width, heightMap.Height, TextureHelper.ComputeMipLevels(heightMap.Width, heightMap.Height), (uint)layerCount,
                PixelFormat.R8_UNorm,
                TextureUsage.Sampled | TextureUsage.Storage | TextureUsage.GenerateMipmaps));
            weightTextureView = graphicsDevice.ResourceFactory.CreateTextureView(weightTexture);
            if (previousWeightTexture != null)
            {
                commandList.CopyResampleTexture(previousWeightTexture, weightTexture, 0, 0,
                    Math.Min(weightTexture.ArrayLayers, previousWeightTexture.ArrayLayers));
                // A second wait ensures the copy has finished before the source texture is
                // disposed.
                WorldCreator.Renderer.FlushCommandsAndWait(commandList, true, false);
                previousWeightTexture.Dispose();
            }

            passTexture.Name = StringLookup.Decode2(155212181 >> 4 ^ 9781815);
            passTextureView.Name = StringLookup.Decode2(245594403 << 3 ^ 1964674808);
            weightTexture.Name = StringLookup.Decode2(1756066706 ^ 1755986824);
            weightTextureView.Name = StringLookup.Decode2(unchecked(-1053124272 + -1100315573) ^ 2141476305);
            // Rebuilt on every recreation because it references the new textures and the current
            // height map.
            resourceSet = graphicsDevice.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                resourceLayout,
                new BindableResource[]
                {
                    heightMap, clampSampler, weightTexture, paramsBuffer.DeviceBuffer, valuesBuffer.DeviceBuffer, passTexture, passTextureView,
                    baseTexture, wrapSampler, textureArray
                }));
        }

        /// <summary>
        /// Releases pass resources first, then the GPU objects created by this class.
        /// </summary>
        public void Dispose()
        {
            Pipeline?.Dispose();
            foreach (var item in passes)
                item.ReleaseResources();
            passes.Clear();
            resourceSet?.Dispose();
            weightTextureView?.Dispose();
            weightTexture?.Dispose();
            passTextureView?.Dispose();
            passTexture?.Dispose();
            valuesBuffer?.Dispose();
            paramsBuffer?.Dispose();
            resourceLayout?.Dispose();
            texturesLayout?.Dispose();
            clampSampler?.Dispose();
            wrapSampler?.Dispose();
        }

        private Texture baseTexture;

        /// <summary>
        /// Field order defines the byte layout uploaded through paramsBuffer, so the shader's
        /// params block must declare the same order.
        /// </summary>
        struct TerrainShaderParams
        {
            public StoreVector4<float> sunDirection;
            public StoreVector2<uint> generatorResolution, finalResolution;
            public float precisionFactor;
        }

        /// <summary>
        /// An iterator: nothing runs, not even UpdateResources, until the caller starts
        /// enumerating. It yields overall progress. With 4 passes step is 0.25, so pass j = 2
        /// reporting 0.5 yields 0.5 + 0.125 = 0.625.
        /// </summary>
        public IEnumerable<float> GenerateHeightMap(CommandList commandList, Texture heightMap)
        {
            stopwatch.Restart();

            var resolution = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();

            UpdateResources(commandList, heightMap);


            // With no distribution states, the weights are plain white, and the passes, seamless
            // blend and mipmap generation are all skipped.
            if (distributionStates.Count == 0)
            {
                commandList.ClearTexture(weightTexture, RgbaFloat.White);
                yield break;
            }

            // Only the first two layout sets receive bound resource sets here: this class's set
            // and the generator's biome texture set.
            var resourceSets = new[]
            {
                resourceSet,
                WorldCreator.Generator.BiomeTextureSet
            };

            float step = 1f / passes.Count;

            for (int j = 0; j < passes.Count; j++)
            {
                foreach (var i in passes[j].DispatchWithProgress(commandList, resourceSets, resolution.X, resolution.Y))
                {
                    // Paused while the caller holds the yielded progress, so caller time is
                    // excluded.
                    stopwatch.Stop();
                    yield return j * step + i * step;
                    stopwatch.Start();
                }
            }

            // Seamless settings are copied on every run, so edits to terrain settings take effect
            // without rebuilding passes.
            seamlessBlend.OperationX = WorldCreator.Properties.TerrainBase.SeamlessOperationX;
            seamlessBlend.OperationZ = WorldCreator.Properties.TerrainBase.SeamlessOperationZ;
            seamlessBlend.BlendX = WorldCreator.Properties.TerrainBase.SeamlessXBlendSize;
            seamlessBlend.BlendZ = WorldCreator.Properties.TerrainBase.SeamlessZBlendSize;
            seamlessBlend.TileX = WorldCreator.Properties.TerrainBase.SeamlessX;
            seamlessBlend.TileZ = WorldCreator.Properties.TerrainBase.SeamlessZ;
            seamlessBlend.Render(commandList, weightTexture, heightMap);
            // Mipmaps are generated after blending so the lower levels reflect the blended
            // weights. This relies on the weight texture having been created with GenerateMipmaps
            // usage.
            commandList.GenerateMipmaps(weightTexture);
            stopwatch.Stop();
        }
    }
}
