/*
 * Defines the dunes base shape: four slider properties forward to fields of the private
 * DunesConstants struct, which WriteConstants uploads for the compute shader named by ShaderName
 * after filling in the combined seed. The struct therefore holds the latest settings at all times,
 * and only the seed is computed at write time.
 */
using System.Runtime.InteropServices;
using Tuning;
using Veldrid;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter.Base;

internal class BaseShapeDunes : BaseShapeFilter
{
    /// <summary>
    /// A mutable struct in a field, so the setters change it in place; the BaseShapeDunes
    /// constructor fills it with the struct's constructor defaults.
    /// </summary>
    private DunesConstants constants;

    [Category("Style", "MenuCategories", true, 0)]
    [RangeSliderControl(0.5f, 32f, false, "Scale", PropertyChangedType.BaseShapeChanged)]
    public float Scale
    {
        get
        {
            return constants.Scale3;
        }
        set
        {
            constants.Scale3 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "EdgeSmoothness", PropertyChangedType.BaseShapeChanged)]
    public float EdgeSmoothness
    {
        get
        {
            return constants.EdgeSmoothness2;
        }
        set
        {
            constants.EdgeSmoothness2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "Distortion", PropertyChangedType.BaseShapeChanged)]
    public float Distortion
    {
        get
        {
            return constants.Distortion3;
        }
        set
        {
            constants.Distortion3 = value;
        }
    }

    [RangeSliderControl(0f, 4f, false, "DistortionScale", PropertyChangedType.BaseShapeChanged)]
    public float DistortionScale
    {
        get
        {
            return constants.DistortionScale3;
        }
        set
        {
            constants.DistortionScale3 = value;
        }
    }

    public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
    {
        constants.Seed = GetFinalSeed(b);
        constantBuffer.Update(constants, cl);
    }

    protected override string ShaderName => "dunes";

    public BaseShapeDunes()
    {
        constants = new DunesConstants();
    }

    /// <summary>
    /// The shader reads these fields in declaration order with 4-byte packing, so reordering them
    /// shifts the values it sees.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct DunesConstants
    {
        public uint Seed;

        public float Scale3;

        public float EdgeSmoothness2;

        public float Distortion3;

        public float DistortionScale3;

        public DunesConstants()
        {
            Seed = 0u;
            // The default Scale of 3 sits inside the 0.5..32 slider range.
            Scale3 = 3f;
            EdgeSmoothness2 = 0.05f;
            Distortion3 = 0.6f;
            DistortionScale3 = 2f;
        }
    }
}
