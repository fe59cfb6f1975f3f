using Veldrid;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using SettingsControls;

namespace WorldCreator3.Generating.Export;

/// <summary>
/// The terrain's colours: the material layers blended by the weight map, as the scene shades them.
/// The roughness and metalness exports run the same shader with another ExportMode.
/// </summary>
[Name("Color Map")]
internal class ColormapExportPipeline : ExportConvertPipeline<ColormapExportPipeline.ColormapConstants>
{
    private static BiomeSettings BiomeSettings => WorldCreator.Properties.BiomeSettings;

    /// <summary>
    /// Set 1 of the colour shaders: the material textures, the weight map, the per-layer texture
    /// data and a sampler, in the order ColorResources lists them.
    /// </summary>
    internal static readonly ResourceLayoutElementDescription[] ColorElements =
    {
        new ResourceLayoutElementDescription("MaterialTextures", ResourceKind.TextureReadOnly, ShaderStages.Compute, 64),
        new ResourceLayoutElementDescription("Weightmap", ResourceKind.TextureReadOnly, ShaderStages.Compute),
        new ResourceLayoutElementDescription("TextureData", ResourceKind.StructuredBufferReadOnly, ShaderStages.Compute),
        new ResourceLayoutElementDescription("Sampler", ResourceKind.Sampler, ShaderStages.Compute)
    };

    internal static BindableResource[] ColorResources() => new BindableResource[]
    {
        WorldCreator.SceneView.MaterialTextureArray,
        WorldCreator.Generator.Weightmap,
        WorldCreator.SceneView.TextureDataBuffer,
        WorldCreator.Renderer.Graphics.LinearSampler
    };

    public ColormapExportPipeline() : base("Colormap", false, ColorElements)
    {
    }

    /// <summary>
    /// Off, every layer shows its plain colour instead of its textures.
    /// </summary>
    [MemberNameControl("IncludeTextureData", PropertyChangedType.ExportPreviewChanged)]
    public virtual bool IncludeTextureData { get; set; } = true;

    public override int ExportItemCount => 1;

    public override bool UsesMapData()
        => BiomeSettings.IsSatelliteMapUsed();

    protected override void UpdateConstants(bool exportSingle)
    {
        constantBuffer.Data.Pipeline.ArrayLayers = WorldCreator.Generator.Weightmap.Target.ArrayLayers;
        constantBuffer.Data.Pipeline.IncludeTextureData = IncludeTextureData ? 1u : 0u;
        // 0 is the colour; the roughness and metalness exports set their own mode after this.
        constantBuffer.Data.Pipeline.ExportMode = 0;
    }

    public override void GetExportInfo(out uint width, out uint height, out PixelFormat outputFormat, out uint layers, out ResourceSet additionalResourceSet)
    {
        Texture heightMap = WorldCreator.Generator.FinalHeightMap;
        width = heightMap.Width;
        height = heightMap.Height;
        outputFormat = PixelFormat.R8_G8_B8_A8_UNorm;
        layers = 1;
        additionalResourceSet = CreateAdditionalSet(ColorResources());
    }

    public override bool RequestExport()
        => BiomeSettings.RequestSatelliteExport();

    public override bool WritesMesh => false;

    public override string ToString() => "Color Map";

    internal struct ColormapConstants
    {
        public uint ArrayLayers;
        public uint IncludeTextureData;
        public uint ExportMode;
    }
}
