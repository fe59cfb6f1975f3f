/*
 * Supplies mountain base-shape settings to its shader. Scale and Peaks live directly in the
 * MountainConstants struct. Roughness is kept apart and multiplied by 4 at write time, just before
 * the struct is copied into the constant buffer together with the biome's seed.
 */
using WorldCreator3.Render;
using Veldrid;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using Tuning;

namespace WorldCreator3.Generating.Filter.Base;

class BaseShapeMountain : BaseShapeFilter
{
    private MountainConstants constants = new();

    #region Properties

    [Category("Style", "MenuCategories", true)]
    [RangeSliderControl(0.5f, 10f, false, "Scale", PropertyChangedType.BaseShapeChanged)]
    public float Scale { get => constants.Scale4; set => constants.Scale4 = value; }

    /// <summary>
    /// Auto-property outside the struct. WriteConstants stores Roughness * 4, so the 0..1 slider
    /// becomes 0..4 (0.25 becomes 1.0).
    /// </summary>
    [RangeSliderControl(0f, 1f, false, "Roughness", PropertyChangedType.BaseShapeChanged)]
    public float Roughness { get; set; }


    [RangeSliderControl(0f, 1f, false, "Peaks", PropertyChangedType.BaseShapeChanged)]
    public float Peaks { get => constants.Peaks2; set => constants.Peaks2 = value; }

    #endregion

    /// <summary>
    /// The seed and the scaled roughness must be set before Update, which copies the struct in its
    /// current state.
    /// </summary>
    public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
    {
        constants.Seed = GetFinalSeed(b);

        constants.RoughnessScaled = Roughness * 4;

        constantBuffer.Update(constants, cl);
    }

    protected override string ShaderName => Shaders.Shader.GenMountainConfigShader;

    private struct MountainConstants
    {
        public uint Seed;
        public float Scale4;
        public float RoughnessScaled;
        public float Peaks2;

        public MountainConstants()
        {
            Seed = 0u;
            Scale4 = 0.6f;
            RoughnessScaled = 0.15f;
            Peaks2 = 0.75f;
        }
    }
}
