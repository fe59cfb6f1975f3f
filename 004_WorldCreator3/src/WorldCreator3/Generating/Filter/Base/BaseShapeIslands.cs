/*
 * Feeds island-style base terrain settings to a GPU shader. Each editor-facing property reads or
 * writes one field of the private IslandConstants struct. WriteConstants adds the biome's seed and
 * the two halved height values, then copies the whole struct into the given constant buffer
 * through the command list. The struct's constructor values are the starting value of every
 * slider, except the fields that WriteConstants overwrites on each call.
 */
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using Equ;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using WorldCreator3.Generating;
using WorldCreator3.Settings.EqualityChecks;
using Tuning;
using SortableList;

namespace WorldCreator3.Generating.Filter.Base;

class BaseShapeIslands : BaseShapeFilter
{
    /// <summary>
    /// Holds every value the buffer receives. The `new()` initializer runs the parameterless struct
    /// constructor, so the defaults below apply instead of all zeros.
    /// </summary>
    private IslandConstants constants = new();

    #region Properties

    /// <summary>
    /// The enum is kept as an int index and cast on both get and set. An enum value with no named
    /// member is stored as its plain integer.
    /// </summary>
    [SortableList("IslandDistribution", PropertyChangedType.BaseShapeChanged, true)]
    [Category("Style", "MenuCategories", true)]
    public IslandDistribution IslandDistribution { get => (IslandDistribution)constants.IslandDistributionIndex; set => constants.IslandDistributionIndex = (int)value; }


    /// <summary>
    /// Integer slider from 0 to 64, tied by attribute to the Number distribution. Percentage below
    /// is tied to the Percentage distribution. Both fields are written to the buffer whichever
    /// distribution is chosen.
    /// </summary>
    [EqualityCheck("IslandDistribution", IslandDistribution.Number)]
    [RangeSliderControl(0f, 64f, false, "Count", PropertyChangedType.BaseShapeChanged)]
    public int Count { get => constants.IslandCount; set => constants.IslandCount = value; }


    [EqualityCheck("IslandDistribution", IslandDistribution.Percentage)]
    [RangeSliderControl(0f, 1f, false, "Percentage", PropertyChangedType.BaseShapeChanged)]
    public float Percentage { get => constants.IslandPercentage; set => constants.IslandPercentage = value; }


    [RangeSliderControl(0f, 1f, false, "IslandSize", PropertyChangedType.BaseShapeChanged)]
    public float IslandSize { get => constants.IslandSizeValue; set => constants.IslandSizeValue = value; }


    [RangeSliderControl(0f, 8f, false, "TerrainScale", PropertyChangedType.BaseShapeChanged)]
    public float TerrainScale { get => constants.TerrainScaleValue; set => constants.TerrainScaleValue = value; }


    [RangeSliderControl(0f, 1f, false, "IslandSteepness", PropertyChangedType.BaseShapeChanged)]
    public float IslandSteepness { get => constants.IslandSteepnessValue; set => constants.IslandSteepnessValue = value; }

    [Category("Ocean", "MenuCategories", true)]
    [RangeSliderControl(0f, 1f, false, "OceanNoise", PropertyChangedType.BaseShapeChanged)]
    public float OceanNoise { get => constants.OceanNoiseValue; set => constants.OceanNoiseValue = value; }


    [RangeSliderControl(0f, 1f, false, "OceanDepth", PropertyChangedType.BaseShapeChanged)]
    public float OceanDepth { get => constants.OceanDepthValue; set => constants.OceanDepthValue = value; }

    [Category("Beach", "MenuCategories", true)]
    [RangeSliderControl(0f, 1f, false, "BeachRange", PropertyChangedType.BaseShapeChanged)]
    public float BeachRange { get => constants.BeachRangeValue; set => constants.BeachRangeValue = value; }
    /// <summary>
    /// Not stored in constants: WriteConstants writes half of it into BeachHeightValue, mapping the
    /// 0..1 slider to 0..0.5 (0.4 becomes 0.2). The struct's 0.11 default is therefore replaced on
    /// the first write.
    /// </summary>
    [RangeSliderControl(0f, 1f, false, "BeachHeight", PropertyChangedType.BaseShapeChanged)]
    public float BeachHeight { get; set; }


    [Category("Forest", "MenuCategories", true)]
    [RangeSliderControl(0f, 1f, false, "ForestRange", PropertyChangedType.BaseShapeChanged)]
    public float ForestRange { get => constants.ForestRangeValue; set => constants.ForestRangeValue = value; }
    /// <summary>
    /// Handled like BeachHeight: WriteConstants stores ForestHeight * 0.5 in ForestHeightValue, so
    /// the 0.12 default is replaced and a slider value of 1 becomes 0.5.
    /// </summary>
    [RangeSliderControl(0f, 1f, false, "ForestHeight", PropertyChangedType.BaseShapeChanged)]
    public float ForestHeight { get; set; }

    [Category("Mountain", "MenuCategories", true)]
    [RangeSliderControl(0f, 1f, false, "MountainHeight", PropertyChangedType.BaseShapeChanged)]
    public float MountainHeight { get => constants.MountainHeightValue; set => constants.MountainHeightValue = value; }

    #endregion

    /// <summary>
    /// Every derived field is set before Update because Update copies the struct as it stands. A
    /// field changed after that call would only reach the buffer on the next call.
    /// </summary>
    public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
    {
        constants.Seed = GetFinalSeed(b);
        constants.BeachHeightValue = BeachHeight * 0.5f;
        constants.ForestHeightValue = ForestHeight * 0.5f;
        constantBuffer.Update(constants, cl);
    }

    protected override string ShaderName => Shaders.Shader.GenIslandConfigShader;

    /// <summary>
    /// The fields in declaration order are the data written: fourteen 4-byte values, 56 bytes in
    /// all. Inserting or reordering a field shifts the offset of every later value in the buffer.
    /// </summary>
    private struct IslandConstants
    {
        public uint Seed;
        public int IslandDistributionIndex;
        public int IslandCount;
        public float IslandPercentage;
        public float IslandSizeValue;
        public float TerrainScaleValue;
        public float IslandSteepnessValue;
        public float OceanDepthValue;
        public float OceanNoiseValue;
        public float BeachRangeValue;
        public float BeachHeightValue;
        public float ForestRangeValue;
        public float ForestHeightValue;
        public float MountainHeightValue;

        /// <summary>
        /// Starting values for the sliders. BeachHeightValue and ForestHeightValue are recomputed
        /// from their auto-properties in WriteConstants, and Seed is recomputed there as well.
        /// </summary>
        public IslandConstants()
        {
            Seed = 0u;
            IslandDistributionIndex = 0;
            IslandCount = 27;
            IslandPercentage = 0.354f;
            IslandSizeValue = 0.85f;
            TerrainScaleValue = 0f;
            IslandSteepnessValue = 0f;
            OceanDepthValue = 0f;
            OceanNoiseValue = 0f;
            BeachRangeValue = 0.27f;
            BeachHeightValue = 0.11f;
            ForestRangeValue = 0.05f;
            ForestHeightValue = 0.12f;
            MountainHeightValue = 0.59f;
        }
    }
}
