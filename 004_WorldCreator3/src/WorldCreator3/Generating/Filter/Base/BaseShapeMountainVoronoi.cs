/*
 * Supplies Voronoi-mountain settings to its shader. Scale and Noise read or write VoronoiConstants
 * directly. WriteConstants sets the seed for the given biome and copies the struct into the
 * constant buffer.
 */
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using Tuning;

namespace WorldCreator3.Generating.Filter.Base;

class BaseShapeMountainVoronoi : BaseShapeFilter
{
    /// <summary>
    /// Starts as the all-zero struct. The constructor's `new()` is what sets Scale6 and Noise to 1.
    /// </summary>
    VoronoiConstants constants;

    #region Properties

    [RangeSliderControl(0.3f, 10f, false, "Scale", PropertyChangedType.BaseShapeChanged)]
    [Category("Style", "MenuCategories", true)]
    public float Scale { get => constants.Scale6; set => constants.Scale6 = value; }
    

    [RangeSliderControl(0f, 1f, false, "Noise", PropertyChangedType.BaseShapeChanged)]
    public float Noise { get => constants.Noise; set => constants.Noise = value; }

    #endregion

    /// <summary>
    /// The seed depends on the biome passed in, so it is refreshed on each call before the copy.
    /// </summary>
    public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
    {
        constants.Seed = GetFinalSeed(b);

        constantBuffer.Update(constants, cl);
    }

    protected override string ShaderName => Shaders.Shader.GenMountainVoronoiConfigShader;

    public BaseShapeMountainVoronoi() : base()
    {
        constants = new();
    }

    /// <summary>
    /// Three 4-byte fields, 12 bytes, in the order they are written.
    /// </summary>
    private struct VoronoiConstants
    {
        public uint Seed;
        public float Scale6;
        public float Noise;

        public VoronoiConstants()
        {
            Seed = 0u;
            Scale6 = 1f;
            Noise = 1f;
        }
    }
}
