/*
 * Builds and runs a GPU compute pass that applies a biome's stack of distribution layers. Set
 * compares the active layers of a root DistributionProperty with snapshots from the previous call
 * and, when they differ, calls Rebuild. Rebuild reflects over the layers' attributed properties to
 * produce a GLSL uniform block and a writer that packs their current values into a byte stream.
 * Generate then uploads those values and the shared filter constants, creates the resource set for
 * set 2, dispatches every pass of the compiled DistributionPass and submits the command list. Set
 * must have built a pass before Generate is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Controls.Base;
using Dispatch;
using DistributionPasses;
using Markers;
using ResourceLayouts2;
using SeedContracts;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Generating.Texturing;

/// <summary>
/// Holds the compiled pass, its GPU buffers and the layer snapshots across calls; Set keeps them in
/// step with the property tree and Generate reads them.
/// </summary>
[Localizable(false)]
public class FilterDistributionPipeline : IDisposable
{
    /// <summary>
    /// Orders bindings by descending byte size, because Compare negates the ascending comparison,
    /// so in Create the larger members take their offsets first and the smaller ones follow.
    /// </summary>
    private class PropertyOrderComparer : IComparer<PropertyBinding>
    {
        public int Compare(PropertyBinding x, PropertyBinding y)
        {
            return -GetSortSize(x).CompareTo(GetSortSize(y));
        }

        /// <summary>
        /// Size comes from the BaseControl attribute when it also implements IDataAttribute,
        /// otherwise from the property type; Create uses the same rule, so sort order and packed
        /// sizes agree.
        /// </summary>
        internal static int GetSortSize(PropertyBinding p)
        {
            var meta = (object)p.propertyInfo.GetCustomAttribute<BaseControl>() as IDataAttribute;
            if (meta != null)
                return meta.GetSize();
            
            return Util.Helpers.Types.GetSize(p.propertyInfo.PropertyType);
        }
    }
    /// <summary>
    /// Records the type and operation a layer had when the pass was last built, so Set can detect a
    /// layer that was swapped or had its operation changed.
    /// </summary>
    struct DistributionSnapshot
    {
        public readonly Type propertyType;
        public readonly DistributionOperation operation;
        public readonly DistributionProperty property;

        public DistributionSnapshot(DistributionProperty prop)
        {
            property = prop;

            // A null layer is stored with a null type and the Add operation.
            if (property == null)
            {
                propertyType = null;
                operation = DistributionOperation.Add;
            }
            else
            {
                propertyType = prop.GetType();
                operation = prop.Operation;
            }
        }
    }

    /// <summary>
    /// Host-side layout of the NormalDistributionMapping uniform buffer, filled on each Generate by
    /// BindResources; hasArea is a float flag of 0 or 1.
    /// </summary>
    private struct FilterConstants
    {
        public StoreVector4<float> areaTransform;
        public StoreVector4<float> areaShape;
        public StoreVector4<float> sunDirection;
        public StoreVector2<uint> generatorResolution;
        public StoreVector2<uint> finalResolution;
        public float hasArea;
        public float stepScale;
    }

    /// <summary>
    /// Snapshots in the reverse of GetActiveProperties order, since Set both records and compares
    /// them that way.
    /// </summary>
    private readonly List<DistributionSnapshot> lastSteps = new();

    private ManagedConstantBuffer filterMappingBuffer;
    private ManagedConstantBuffer<FilterConstants> normalDistBuffer;
    /// <summary>
    /// Writer produced by Create for the current layout; it places each property value at its
    /// packed offset in the stream.
    /// </summary>
    private Action<MemoryStream> bufferTokenGenerator;
    /// <summary>
    /// Reused across Generate calls; each call rewinds it before writing.
    /// </summary>
    private MemoryStream propertyDataStream = new();

    /// <summary>
    /// Pairs a reflected property with the layer instance its value is read from.
    /// </summary>
    class PropertyBinding
    {
        public PropertyInfo propertyInfo;
        public DistributionProperty owner;

        public PropertyBinding(PropertyInfo prop, DistributionProperty root)
        {
            propertyInfo = prop;
            owner = root;
        }
    }

    readonly PropertyOrderComparer genComparer = new();

    DistributionProperty lastRoot;
    Biome lastBiome;

    private Veldrid.ResourceSet resources;
    private Veldrid.ResourceLayout resourceLayout;
    private DistributionPass computeShader;
    private int work;
    private Veldrid.Texture usedResult;
    private Veldrid.TextureArray textureArray;
    private Veldrid.ResourceLayout[] layouts;
    private Veldrid.Texture pickedGroup;
    private Veldrid.Sampler samp;

    class FilterBuildResult
    {
        public readonly string source;
        public readonly string label;
        public readonly Action<MemoryStream> fillAction;

        public FilterBuildResult(string str, string t, Action<MemoryStream> t1)
        {
            source = str;
            label = t;
            fillAction = t1;
        }
    }

    /// <summary>
    /// Emits a GLSL uniform block declaration at the given set and binding plus one writer per
    /// property, then combines the writers into one fill action. Member names join the owner type,
    /// property name and owner Index, so two layers of the same type are told apart only by their
    /// Index.
    /// </summary>
    private static FilterBuildResult Create(IEnumerable<PropertyBinding> properties, string name, int glGroups, int memGlGroups)
    {
        var generators = new List<Action<MemoryStream>>();
        int mglindex = 0;
        string bufferToken = $"layout (set = {glGroups}, binding = {memGlGroups}) uniform Filter{name}\n{{";
        foreach (var obj in properties)
        {
            var genName = $"{obj.owner.GetType().Name}_{obj.propertyInfo.Name}_{obj.owner.Index}";

            IDataAttribute dbProp = null;
            int size;
            var dataProp = (object)obj.propertyInfo.GetCustomAttribute<BaseControl>() as IDataAttribute;
            if (dataProp != null)
            {
                bufferToken += $" {dataProp.GetName(obj.propertyInfo, genName)};";
                size = dataProp.GetSize();
                dbProp = dataProp;
            }
            else
            {
                // Plain properties use the GLSL type and byte size of their CLR type; data
                // attributes supply both their declaration and their size.
                bufferToken += $" {ConstantBufferHelper.GetGLSLType(obj.propertyInfo.PropertyType)} {genName};";

                size = Util.Helpers.Types.GetSize(obj.propertyInfo.PropertyType);
            }

            // A member may not straddle a 16-byte boundary; if it would, the offset is rounded up
            // to the next multiple of 16. At offset 12 a size-8 member would end in byte 19, so it
            // moves to 16; at offset 8 a size-4 member ends in byte 11 and stays.
            if (mglindex % 16 != 0 && !(mglindex / 16 == (mglindex + size - 1) / 16))
                mglindex = FloatExtensions.CeilInt(mglindex / 16f) * 16;
            // Copied into a local so each closure writes at its own offset rather than at the
            // final counter value.
            int offset = mglindex;

            if (dbProp != null)
            {
                generators.Add((str) =>
                {
                    str.Position = offset;
                    dbProp.Write(str, obj.propertyInfo.GetValue(obj.owner));
                });
            }
            else
            {
                generators.Add((str) =>
                {
                    str.Position = offset;
                    var v = obj.propertyInfo.GetValue(obj.owner);
                    // Values are converted to a blittable form before copying: enums to their
                    // underlying integer, SKColor to a four-component vector, and bool to 1 or 0
                    // as uint.
                    if (v.GetType().IsEnum)
                        v = Convert.ChangeType(v, v.GetType().GetEnumUnderlyingType());
                    else if (v is SkiaSharp.SKColor col)
                        v = col.ToVector4();
                    else if (v is bool outB)
                        v = outB ? (uint)1 : (uint)0;
                        
                    var buffer = new byte[size];

                    // The boxed value is pinned so its raw bytes can be copied; exactly size bytes
                    // are taken from it.
                    GCHandle pinnedPacket = GCHandle.Alloc(v, GCHandleType.Pinned);
                    System.Runtime.InteropServices.Marshal.Copy(pinnedPacket.AddrOfPinnedObject(), buffer, 0, size);
                    pinnedPacket.Free();

                    str.Write(buffer);
                });
            }

            mglindex += size;
        }

        bufferToken += $" }} {name.ToLower()}Settings;" + System.Environment.NewLine;

        // With no members the declaration is dropped entirely, so the shader source gets no empty
        // block.
        if (mglindex == 0)
            bufferToken = "";

        return new FilterBuildResult(bufferToken, "",
            (s) => { generators.ForEach(x => x.Invoke(s)); });
    }

    /// <summary>
    /// Builds the uniform block for the current lastRoot, which must be non-null. UpdateIndices
    /// runs first so each layer's Index, used in member names, is current; the local counters it
    /// advances are not used afterwards.
    /// </summary>
    FilterBuildResult ConstructComputerInfo()
    {
        int glbindex = 0;
        int mglindex = 0;

        int currentPropIndex = 0;
        lastRoot.UpdateIndices(ref glbindex, ref mglindex, ref currentPropIndex);

        var props = new List<PropertyBinding>();
        foreach (var prop in lastRoot.GetActiveProperties())
        {
            foreach (var property in prop.GetType().GetProperties())
            {
                var attribute = property.GetCustomAttribute<BaseControl>();

                // A property is mapped when it has a BaseControl attribute, has no
                // MarkerAttribute, and is either not a class type or has an attribute implementing
                // IDataAttribute, which then writes it.
                if (attribute != null && property.GetCustomAttribute<MarkerAttribute>() == null &&
                    (!property.PropertyType.IsClass || (object)attribute is IDataAttribute))
                    props.Add(new PropertyBinding(property, prop));
            }
        }

        props.Sort(genComparer);

        // Set 2, binding 0 matches the FilterMapping element of the layout at index 2 in layouts.
        return Create(props, "FilterMapping", 2, 0);
    }

    /// <summary>
    /// Rebuilds when root is null or when root or biome differ from the last call; for the same
    /// root and biome it rebuilds only if the layer stack changed. Every path that reaches the end
    /// disposes the resource set, so BindResources creates a new one.
    /// </summary>
    public void Set(Biome biome, DistributionProperty root)
    {
        if (root == null || root != lastRoot || biome != lastBiome)
        {
            lastRoot = root;
            lastBiome = biome;
        }
        else
        {
            int index = 0;
            // For a disabled root, returns early only when the first snapshot holds a null layer;
            // otherwise it falls through to the rebuild.
            if (!root.Enabled)
            {
                if (lastSteps.Count > 0 && lastSteps[0].property == null)
                    return;
            }
            else
            {
                // Order is refreshed before comparing, matching the refresh done before snapshots
                // are recorded.
                root.UpdateOrder();
                bool changed = false;
                foreach (var prop in root.GetActiveProperties().Reverse())
                {
                    if (lastSteps.Count <= index)
                    {
                        changed = true;
                        break;
                    }

                    var step = lastSteps[index];
                    // A layer counts as changed when it is marked dirty, or when its operation or
                    // concrete type differs from the snapshot at the same position; more active
                    // layers than snapshots also counts.
                    if (prop.IsDirty || step.operation != prop.Operation || step.propertyType != prop.GetType())
                    {
                        changed = true;
                        break;
                    }

                    index++;
                }

                // Fewer active layers than stored snapshots also counts as a change.
                if (!changed && index < lastSteps.Count)
                    changed = true;

                if (!changed)
                    return;
            }
        }

        // Snapshots are re-recorded and dirty flags cleared, so the next Set with no edits returns
        // early. With a null root the snapshots stay empty and no pass is rebuilt.
        lastSteps.Clear();
        root?.UpdateOrder();
        if (root != null)
        {
            foreach (var prop in root.GetActiveProperties().Reverse())
            {
                prop.IsDirty = false;
                lastSteps.Add(new DistributionSnapshot(prop));
            }

            Rebuild(biome);
        }

        resources?.Dispose();
        resources = null;
    }

    /// <summary>
    /// Number of passes of the built DistributionPass, at least 1 after a Rebuild and 0 before the
    /// first one.
    /// </summary>
    public int MaxWorkingTextures => work;

    /// <summary>
    /// Creates the layout array in set order: generator data at index 0, biome info at 1, and the
    /// filter layout at 2, which is also kept in resourceLayout for building pipelines. The
    /// Textures element holds 64 entries, matching the 64-slot texture array created below.
    /// </summary>
    public FilterDistributionPipeline()
    {
        var gfxDevice = WorldCreator.Renderer.Graphics;
        layouts = new[] { WorldCreator.Generator.GeneratorData.ResourceLayout, WorldCreator.Generator.BiomeInfoLayout, resourceLayout = gfxDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
            new ResourceLayoutElementDescription("FilterMapping", ResourceKind.UniformBuffer, Veldrid.ShaderStages.Compute),
            new ResourceLayoutElementDescription("NormalDistributionMapping", ResourceKind.UniformBuffer, Veldrid.ShaderStages.Compute),
            new ResourceLayoutElementDescription("WorkingTexture", ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
            new ResourceLayoutElementDescription("WorkingTextureResult", ResourceKind.TextureReadOnly, Veldrid.ShaderStages.Compute),
            new ResourceLayoutElementDescription("Data", ResourceKind.TextureReadWrite, Veldrid.ShaderStages.Compute),
            new ResourceLayoutElementDescription("Result", ResourceKind.TextureReadOnly, Veldrid.ShaderStages.Compute),
            new ResourceLayoutElementDescription("MaskingTexture", ResourceKind.Sampler, Veldrid.ShaderStages.Compute),
            new ResourceLayoutElementDescription("Textures", ResourceKind.TextureReadOnly, Veldrid.ShaderStages.Compute, 64))) 
        , gfxDevice.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
            new ResourceLayoutElementDescription("BiomeInfo", ResourceKind.TextureReadOnly, Veldrid.ShaderStages.Compute)))
        };

        filterMappingBuffer = new ManagedConstantBuffer();
        normalDistBuffer = new ManagedConstantBuffer<FilterConstants>();
        pickedGroup = WorldCreator.ContentManager.GetTexture(new AssetPath(WorldCreator.DataPath + "/Textures/PickedGroup.exr", true, null), false, false, PropertyChangedType.TextureSettingsChanged).GetTexture();
        
        // Linear filtering with wrapping in U and V.
        SamplerDescription desc = SamplerDescription.Linear;
        desc.AddressModeU = SamplerAddressMode.Wrap;
        desc.AddressModeV = SamplerAddressMode.Wrap;
        samp = gfxDevice.ResourceFactory.CreateSampler(desc);
        textureArray = new Veldrid.TextureArray(64, WorldCreator.Renderer.WhiteTexture);
    }

    /// <summary>
    /// Waits for queued GPU work before the old pass's resources are released and replaced. Reads
    /// lastRoot, so it relies on Set having stored a non-null root.
    /// </summary>
    public void Rebuild(Biome biome)
    {
        WorldCreator.Renderer.FlushCommandsAndWait();
        var genInfo = ConstructComputerInfo();
        bufferTokenGenerator = genInfo.fillAction;

        var resource = new ResourceLayoutSet("DistributionCompute", layouts);
        computeShader?.ReleaseResources();

        computeShader = new DistributionPass(biome, resource, lastRoot, -1, 0, -1, 0, 0, false);
        
        computeShader.BuildPipeline(resourceLayout, genInfo.source);
        // Kept at 1 or more even when the pass reports no passes.
        work = Math.Max(computeShader.GetPassCount(), 1);
    }

    /// <summary>
    /// Uploads the property values and shared constants on every call, then creates the resource
    /// set for set 2 from the chosen working textures.
    /// </summary>
    void BindResources(Veldrid.CommandList cl, GeneratorData data, DistributionResources distResources, IFilter filter, IEnumerable<DistributionProperty> distributionProperties)
    {
        // Rewound before and after the writer runs; each value lands at its fixed offset, and
        // ToArray uploads the whole stream.
        propertyDataStream.Position = 0;
        bufferTokenGenerator?.Invoke(propertyDataStream);
        propertyDataStream.Position = 0;

        var res = WorldCreator.Properties.TerrainBase.GetGeneratorTerrainResolution();
        var finalRes = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();
        normalDistBuffer.Data.finalResolution = new StoreVector2<uint>(finalRes.X, finalRes.Y);
        normalDistBuffer.Data.generatorResolution = new StoreVector2<uint>(res.X, res.Y);
        var sunDir = WorldCreator.Properties.Scene.SunDirection;
        normalDistBuffer.Data.sunDirection = new StoreVector4<float>(sunDir.X, sunDir.Y, sunDir.Z, 0f);
        // StepSize is scaled by 1/1024, so 512 gives 0.5.
        normalDistBuffer.Data.stepScale = data.StepSize / 1024f;

        // Without a filter only hasArea is cleared; the area transform and shape keep values from
        // an earlier call.
        if (filter != null)
        {
            normalDistBuffer.Data.hasArea = filter.Area.Enabled ? 1 : 0;
            normalDistBuffer.Data.areaTransform = new StoreVector4<float>((float)filter.Area.Scale.X, (float)filter.Area.Scale.Y,
                (float)filter.Area.Position.X, (float)filter.Area.Position.Y);
            // Rotation is passed as its sine and cosine, so 90 degrees gives 1 and about 0; blend
            // size and roundness fill the last two components.
            normalDistBuffer.Data.areaShape = new StoreVector4<float>(MathF.Sin(FloatExtensions.DegreesToRadians((float)filter.Area.Rotation)), MathF.Cos(FloatExtensions.DegreesToRadians((float)filter.Area.Rotation)),
                (float)filter.Area.BlendSize, (float)filter.Area.BlendRoundness);
        }
        else
            normalDistBuffer.Data.hasArea = 0;

        normalDistBuffer.Update(cl);
        filterMappingBuffer.Update(propertyDataStream.ToArray(), cl);

        bool rebindResources = true;
        // The array is refilled from each IDistributionData layer's textures; if none are found,
        // the white texture is added so the array is never empty.
        textureArray.Textures.Clear();
        foreach (DistributionProperty prop in distributionProperties)
        {
            if (prop is IDistributionData tex)
            {
                foreach (var texture in tex.GetTextures())
                {
                    textureArray.Textures.Add(texture);
                    rebindResources = true;
                }
            }
        }
        if(textureArray.Textures.Count == 0)
            textureArray.Textures.Add(WorldCreator.Renderer.WhiteTexture);
        // Explicitly passed resources take precedence over the generator data's own.
        var result = distResources ?? data.DistributionResources;
        if (!rebindResources && resources != null && result.WorkingTexture == usedResult)
            return;

        var gfxDevice = WorldCreator.Renderer.Graphics;

        // Pending commands are flushed and awaited before the old resource set is disposed.
        WorldCreator.Renderer.FlushCommandsAndWait(cl, true);
        
        resources?.Dispose();
        usedResult = result.WorkingTexture;

        // Elements bind by position to layouts[2]: the final texture fills the slot named Data,
        // pickedGroup the slot named Result, and the linear wrap sampler the MaskingTexture slot.
        resources = gfxDevice.ResourceFactory.CreateResourceSet(
             new ResourceSetDescription(layouts[2], filterMappingBuffer.DeviceBuffer, normalDistBuffer.DeviceBuffer,
                result.WorkingTexture, result.WorkingTextureView, result.FinalTexture,pickedGroup, samp, textureArray));
    }

    /// <summary>
    /// Requires cl to be recording. After dispatching, the list is ended, submitted and begun
    /// again, so the caller gets it back ready to record.
    /// </summary>
    public void Generate(Veldrid.CommandList cl, GeneratorData data, DistributionResources distResources, IFilter filter, IEnumerable<DistributionProperty> distributionProperties)
    {
        BindResources(cl, data, distResources, filter, distributionProperties);

        // Set order follows the layouts array: generator data, biome textures, then this filter's
        // set.
        Veldrid.ResourceSet[] sets = new[] { data.ResourceSet, WorldCreator.Generator.BiomeTextureSet, resources };

        // Enumerating the progress iterator to its end is what issues every pass; Area.Z and
        // Area.W give the two dispatch dimensions.
        foreach (var _ in computeShader?.DispatchWithProgress(cl, sets, (uint)data.ConstantBuffer.Data.Area.Z, (uint)data.ConstantBuffer.Data.Area.W)) { }

        cl.End();
        WorldCreator.Renderer.Graphics.SubmitCommands(cl);
        cl.Begin();
    }

    /// <summary>
    /// Clearing the snapshots and lastRoot makes any later Set take the rebuild path.
    /// </summary>
    public void Dispose()
    {
        resources?.Dispose();
        computeShader?.ReleaseResources();
        samp?.Dispose();
        lastSteps.Clear();
        lastRoot = null;
    }
}
