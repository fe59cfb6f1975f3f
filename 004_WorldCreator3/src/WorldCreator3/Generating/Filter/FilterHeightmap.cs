/*
 * Stamps an imported heightmap texture onto the terrain through a GPU compute pass, combining it
 * with existing heights by a chosen blend operation. Initialize builds the pipeline with a texture
 * slot and a wrapping sampler. Begin resolves the texture, binds it, and fills the shared
 * HeightmapData buffer from the slider properties. Process then dispatches that buffer once per
 * step. Initialize must run before Begin, and Begin before Process, because each reads what the
 * previous one set up.
 */
using System.Collections.Generic;
using Dispatch;
using SortableList;
using Pipelines;
using SettingsControls;
using Tuning;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.AddedControls;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using Veldrid;
using Vector2 = System.Numerics.Vector2;
using Matrix4x4 = System.Numerics.Matrix4x4;

namespace WorldCreator3.Generating.Filter;

[Filter(FilterCategory.Design, false, false)]
class FilterHeightmap : FilterBase
{
    /// <summary>
    /// Default sequential struct layout means field order and types fix the bytes the pipeline's
    /// data buffer holds, so reordering or retyping fields changes what the compute pass receives.
    /// </summary>
    private struct HeightmapData
    {
        public Matrix4x4 WorldMatrix;
        public float EnabledFlag;
        public float HeightScale;
        public float OffsetX2;
        public float OffsetZ2;
        public float RotationRadians;
        public float InverseScaling;
        public float BlendAmount;
        public float Strength;
        public float RepeatFlag;
        public float HeightOffset;
        /// <summary>
        /// Set from the BlendOperation enum's default numbering (Add 0 through Min 4), so
        /// reordering the enum changes the value sent.
        /// </summary>
        public uint OperationType;
    }

    private BufferedPipeline<HeightmapData> pipeline;

    [SortableListAttribute("Operation", PropertyChangedType.FilterChanged, true)]
    public BlendOperation Operation { get; set; }

    [RangeSliderControl(-500f, 500f, false, "HeightOffset", PropertyChangedType.FilterChanged)]
    public float HeightOffset { get; set; }

    /// <summary>
    /// Scale of the height
    /// </summary>
    [RangeSliderControl(0f, 4f, false, "HeightScale", PropertyChangedType.FilterChanged)]
    public float HeightScale { get; set; }

    /// <summary>
    /// Horizontal Offset
    /// </summary>
    [RangeSliderControl(-1f, 1f, false, "OffsetX", PropertyChangedType.FilterChanged)]
    public float OffsetX { get; set; }

    /// <summary>
    /// Vertical Offset
    /// </summary>
    [RangeSliderControl(-1f, 1f, false, "OffsetZ", PropertyChangedType.FilterChanged)]
    public float OffsetZ { get; set; }

    /// <summary>
    /// Rotation in degrees
    /// </summary>
    [RangeSliderControl(-180f, 180f, false, "Rotation", PropertyChangedType.FilterChanged)]
    public float Rotation { get; set; }

    [RangeSliderControl(0f, 8f, false, "Scaling", PropertyChangedType.FilterChanged)]
    public float Scaling { get; set; }

    [RangeSliderControl(0f, 1f, false, "BlendSize", PropertyChangedType.FilterChanged)]
    public float BlendSize { get; set; }

    /// <summary>
    /// Repeat texture
    /// </summary>
    [MemberNameControl("Repeat", PropertyChangedType.FilterChanged)]
    public bool Repeat { get; set; }

    private AssetPath heightMap;
    [AddedControl("Heightmap", PropertyChangedType.FilterChanged)]
    public AssetPath Heightmap
    {
        get { return heightMap; }
        // Storing a path also requests its texture; when loading finishes the callback raises
        // FilterChanged. A null path still builds an AssetPath with a null path, and a null
        // texture result registers no callback.
        set
        {
            heightMap = value;
            var tex = WorldCreator.ContentManager.GetTexture(new AssetPath(value?.Path, false, value?.RawImportSettings), false, false, PropertyChangedType.TextureSettingsChanged);
            tex?.OnLoadingFinished(u => WorldCreator.Change(PropertyChangedType.FilterChanged));
        }
    }

    public enum BlendOperation
    {
        Add,
        Subtract,
        Set,
        Max,
        Min,
    }

    private Sampler repeatSampler;

    /// <summary>
    /// The pipeline's resource layout lists the heightmap texture first and the sampler second;
    /// UpdateResources in Begin passes them in that same order.
    /// </summary>
    public override void Initialize()
    {
        pipeline = new BufferedPipeline<HeightmapData>("FilterHeightmap");
        pipeline.BuildPipeline(
            new ResourceLayoutElementDescription(WorldCreator.HeightMapResourceName, ResourceKind.TextureReadOnly, ShaderStages.Compute, 1),
            new ResourceLayoutElementDescription("RepeatSampler", ResourceKind.Sampler, ShaderStages.Compute, 1)
        );
        // U and V wrap so coordinates outside 0..1 tile the texture when repeating. Filtering is
        // trilinear, with up to 16x anisotropy and no mip level cap.
        repeatSampler = WorldCreator.Renderer.Graphics.ResourceFactory.CreateSampler(new SamplerDescription()
        {
            AddressModeU = SamplerAddressMode.Wrap,
            AddressModeV = SamplerAddressMode.Wrap,
            AddressModeW = SamplerAddressMode.Clamp,
            Filter = SamplerFilter.MinLinear_MagLinear_MipLinear,
            MaximumAnisotropy = 16,
            MaximumLod = uint.MaxValue,
            BorderColor = SamplerBorderColor.OpaqueBlack
        });
    }

    public override void Begin(GeneratorData data)
    {
        base.Begin(data);
        // Repeats the setter's lookup with the same arguments; if no texture resolves, the
        // renderer's empty texture is bound so the slot is never left empty.
        var texture = WorldCreator.ContentManager.GetTexture(new AssetPath(Heightmap?.Path, false, Heightmap?.RawImportSettings), false, false, PropertyChangedType.TextureSettingsChanged)?.GetTexture();
        pipeline.UpdateResources(
            texture ?? WorldCreator.Renderer.EmptyTexture,
            repeatSampler
        );

        // Inverting the area transform gives a matrix that maps world positions back into the
        // area's own space.
        pipeline.DataBuffer.Data.WorldMatrix = Area.Transform4x4.Invert();
        pipeline.DataBuffer.Data.EnabledFlag = Area.Enabled ? 1f : 0f;
        // Zeroed when no texture resolved, so the fallback empty texture is paired with a zero
        // height scale.
        pipeline.DataBuffer.Data.HeightScale = texture != null ? HeightScale : 0f;
        pipeline.DataBuffer.Data.OffsetX2 = OffsetX;
        pipeline.DataBuffer.Data.OffsetZ2 = OffsetZ;
        // Degrees to radians, for example 90 / 180 * pi is about 1.5708.
        pipeline.DataBuffer.Data.RotationRadians = Rotation / 180 * 3.1415926535898f;
        pipeline.DataBuffer.Data.BlendAmount = BlendSize;
        pipeline.DataBuffer.Data.RepeatFlag = Repeat ? 1 : 0;
        pipeline.DataBuffer.Data.OperationType = (uint)Operation;
        // Scaling 2 gives 0.5; Scaling 0 is raised to 0.00001 first, giving 100000 rather than
        // dividing by zero.
        pipeline.DataBuffer.Data.InverseScaling = 1f / FloatExtensions.Max(Scaling, 0.00001f);
        pipeline.DataBuffer.Data.HeightOffset = WorldCreator.Generator.ToGeneratorHeight(HeightOffset);
        // Both percentages become fractions and multiply: GeneralStrength 50 and LevelStep 80 give
        // 0.5 * 0.8 = 0.4.
        pipeline.DataBuffer.Data.Strength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
    }

    public override IEnumerable<float> Process()
    {
        pipeline.Dispatch(generatorData);
        yield return 1;
    }

    public override void Rebuild()
    {
        base.Rebuild();
    }

    public override void CompileAndSave()
    {
        pipeline.SaveCompiledShader();
    }
}
