/*
 * Supplies mountain-range base-shape settings to its shader. Most properties read or write fields
 * of MountainRangeConstants directly. ValleyHeight and ForestHeight are separate auto-properties
 * that WriteConstants halves into the struct. The constructor must run for the struct to hold its
 * defaults, and it also sets the inherited NoiseHeight. Each WriteConstants call adds the biome
 * seed and copies the struct into the constant buffer.
 */
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using Veldrid;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using Tuning;

namespace WorldCreator3.Generating.Filter.Base;

class BaseShapeMountainRange : BaseShapeFilter
{
    /// <summary>
    /// No initializer, so this field starts as the all-zero struct. Only the assignment in the
    /// constructor gives it the defaults below.
    /// </summary>
    private MountainRangeConstants constants;

    #region Properties

    [Category("Style", "MenuCategories", true)]
    [RangeSliderControl(0.5f, 10f, false, "Scale", PropertyChangedType.BaseShapeChanged)]
    public float Scale { get => constants.Scale5; set => constants.Scale5 = value; }
    
    [Category("Valley", "MenuCategories", true)]
    [RangeSliderControl(0f, 1f, false, "ValleyRange", PropertyChangedType.BaseShapeChanged)]
    public float ValleyRange { get => constants.ValleyRange2; set => constants.ValleyRange2 = value; }
    /// <summary>
    /// Kept outside the struct. WriteConstants writes ValleyHeight * 0.5, so a slider value of 0.6
    /// reaches the buffer as 0.3.
    /// </summary>
    [RangeSliderControl(0f, 1f, false, "ValleyHeight", PropertyChangedType.BaseShapeChanged)]
    public float ValleyHeight { get; set; }
    [RangeSliderControl(0f, 1f, false, "ValleySteepness", PropertyChangedType.BaseShapeChanged)]
    public float ValleySteepness { get => constants.ValleySteepness2; set => constants.ValleySteepness2 = value; }

    [Category("Forest", "MenuCategories", true)]
    [RangeSliderControl(0f, 1f, false, "ForestRange", PropertyChangedType.BaseShapeChanged)]
    public float ForestRange { get => constants.ForestRange2; set => constants.ForestRange2 = value; }
    [RangeSliderControl(0f, 1f, false, "ForestHeight", PropertyChangedType.BaseShapeChanged)]
    public float ForestHeight { get; set; }

    [Category("Mountain", "MenuCategories", true)]
    [RangeSliderControl(0f, 1f, false, "MountainHeight", PropertyChangedType.BaseShapeChanged)]
    public float MountainHeight { get => constants.MountainHeight3; set => constants.MountainHeight3 = value; }
    [RangeSliderControl(0f, 1f, false, "MountainSteepness", PropertyChangedType.BaseShapeChanged)]
    public float MountainSteepness { get => constants.MountainSteepness3; set => constants.MountainSteepness3 = value; }

    #endregion

    public BaseShapeMountainRange() : base()
    {
        // Runs the parameterless struct constructor. Without it, every value, including Scale5 and
        // MountainHeight3, would start at zero.
        constants = new();
        // Replaces the inherited NoiseHeight with one built from 0 and 800 for this filter only.
        NoiseHeight = new(0f, 800f);
    }

    /// <summary>
    /// All derived fields and the seed are assigned before Update, because Update copies the struct
    /// as it is at that moment.
    /// </summary>
    public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
    {
        constants.ValleyHeight2 = ValleyHeight * 0.5f;
        constants.ForestHeight2 = ForestHeight * 0.5f;

		constants.Seed = GetFinalSeed(b);

		constantBuffer.Update(constants, cl);
    }

    protected override string ShaderName => Shaders.Shader.GenMountainRangeConfigShader;

    /// <summary>
    /// Nine 4-byte fields, 36 bytes, written in declaration order. ValleyHeight2 and ForestHeight2
    /// are recomputed on every write, so their zero defaults only last until the first call.
    /// </summary>
    private struct MountainRangeConstants
    {
        public uint Seed;
        public float Scale5;
        public float ValleyRange2;
        public float ValleyHeight2;
        public float ValleySteepness2;
        public float ForestRange2;
        public float ForestHeight2;
        public float MountainHeight3;
        public float MountainSteepness3;

        public MountainRangeConstants()
        {
            Seed = 0u;
            Scale5 = 1f;
            ValleyRange2 = 0.1f;
            ValleyHeight2 = 0f;
            ValleySteepness2 = 0.25f;
            ForestRange2 = 0.25f;
            ForestHeight2 = 0f;
            MountainHeight3 = 1f;
            MountainSteepness3 = 0.4f;
        }
    }
}
