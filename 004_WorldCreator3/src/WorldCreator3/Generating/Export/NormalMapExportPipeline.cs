/*
 * Computes a normal map from the final height map on the GPU: the convert shader reads the height
 * map as its extra resource and writes an RGBA8 texture of the same size. UpdateConstants passes
 * the height spacing, sign flips for X and Z and whether each axis is seamless. The export is
 * allowed only once elevation export is granted.
 */
using WorldCreator;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using Settings.Indexing;
using SettingsControls;
using Veldrid;

namespace WorldCreator3.Generating.Export;

[Name("Normal Map")]
internal class NormalMapExportPipeline : ExportConvertPipeline<NormalMapExportPipeline.NormalMapConstants>
{
    private static TerrainBase TerrainBase => WorldCreator.Properties.TerrainBase;
    private static BiomeSettings BiomeSettings => WorldCreator.Properties.BiomeSettings;

    [IndexAttribute(1)]
    [MemberNameControl("FlipNormalX", PropertyChangedType.ExportPreviewChanged)]
    public bool FlipNormalX { get; set; }

    [IndexAttribute(1)]
    [MemberNameControl("FlipNormalZ", PropertyChangedType.ExportPreviewChanged)]
    public bool FlipNormalZ { get; set; }

    /// <summary>
    /// The sole extra resource is the height map, read-only in the compute stage; GetExportInfo
    /// binds the final height map to it.
    /// </summary>
    public NormalMapExportPipeline() : base("NormalMap", false, new ResourceLayoutElementDescription("Heightmap", ResourceKind.TextureReadOnly, ShaderStages.Compute))
    {
    }

    public override int ExportItemCount => 1;

    public override void GetExportInfo(out uint width, out uint height, out PixelFormat outputFormat, out uint layers, out ResourceSet additionalResourceSet)
    {
        Texture heightMap = WorldCreator.Generator.FinalHeightMap;
        width = heightMap.Width;
        height = heightMap.Height;
        outputFormat = PixelFormat.R8_G8_B8_A8_UNorm;
        layers = 1;
        additionalResourceSet = CreateAdditionalSet(heightMap);
    }

    public override bool UsesMapData()
        => BiomeSettings.IsElevationMapUsed();

    protected override void UpdateConstants(bool exportSingle)
    {
        // HeightStep is the terrain's scaled step multiplied by its height scale.
        constantBuffer.Data.Pipeline.HeightStep = TerrainBase.GetScaledStep() * TerrainBase.GetHeightScale();
        // Each flip option becomes a sign of -1 or 1, and each seamless flag a factor of 1 or 0.
        constantBuffer.Data.Pipeline.FlipNormalXSign = FlipNormalX ? -1 : 1;
        constantBuffer.Data.Pipeline.FlipNormalZSign = FlipNormalZ ? -1 : 1;
        constantBuffer.Data.Pipeline.SeamlessZFactor = TerrainBase.SeamlessZ ? 1f : 0f;
        constantBuffer.Data.Pipeline.SeamlessXFactor = TerrainBase.SeamlessX ? 1f : 0f;
    }

    public override bool RequestExport() => BiomeSettings.RequestElevationExport();

    public override bool WritesMesh => false;

    public override string ToString()
        => StringID.X061RLQD45W1D6RW6DV_UNIT;

    /// <summary>
    /// Five 32-bit floats, all written by UpdateConstants.
    /// </summary>
    internal struct NormalMapConstants
    {
        public float HeightStep;
        public float FlipNormalXSign;
        public float FlipNormalZSign;
        public float SeamlessZFactor;
        public float SeamlessXFactor;
    }
}
