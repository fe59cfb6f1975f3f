/*
 * Exposes the cliff base shape's settings as slider properties and packs them into a constant
 * struct for the compute shader named by ShaderName. Most properties read and write fields of the
 * private CliffConstants value directly, so the struct holds the current UI values at all times.
 * Rotation is the exception: it lives on the class in degrees. WriteConstants fills in the
 * combined seed and the rotation in radians, then uploads the struct through the given command
 * list, so it has to run before any dispatch that should see new settings.
 */
using System.Numerics;
using System.Runtime.InteropServices;
using Dispatch;
using Tuning;
using Veldrid;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter.Base;

internal class BaseShapeCliff : BaseShapeFilter
{
    /// <summary>
    /// A mutable struct held in a field rather than a property, so the setters below change it in
    /// place; `new()` runs the explicit constructor, so defaults such as Steepness 0.5 apply.
    /// </summary>
    private CliffConstants constants = new();

    [RangeSliderControl(-180f, 180f, false, "Rotation", PropertyChangedType.BaseShapeChanged)]
    [Category("Style", "MenuCategories", true, 0)]
    public float Rotation { get; set; }

    [RangeSliderControl(0f, 1f, false, "Steepness", PropertyChangedType.BaseShapeChanged)]
    public float Steepness
    {
        get
        {
            return constants.Steepness2;
        }
        set
        {
            constants.Steepness2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "Position", PropertyChangedType.BaseShapeChanged)]
    public float Position
    {
        get
        {
            return constants.Position2;
        }
        set
        {
            constants.Position2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "Distortion", PropertyChangedType.BaseShapeChanged)]
    public float Distortion
    {
        get
        {
            return constants.Distortion2;
        }
        set
        {
            constants.Distortion2 = value;
        }
    }

    [RangeSliderControl(0f, 16f, false, "DistortionScale", PropertyChangedType.BaseShapeChanged)]
    public float DistortionScale
    {
        get
        {
            return constants.DistortionScale2;
        }
        set
        {
            constants.DistortionScale2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "Noise", PropertyChangedType.BaseShapeChanged)]
    public float Noise
    {
        get
        {
            return constants.Noise2;
        }
        set
        {
            constants.Noise2 = value;
        }
    }

    [RangeSliderControl(1f, 8f, false, "NoiseScale", PropertyChangedType.BaseShapeChanged)]
    public float NoiseScale
    {
        get
        {
            return constants.NoiseScale2;
        }
        set
        {
            constants.NoiseScale2 = value;
        }
    }

    public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
    {
        constants.Seed = GetFinalSeed(b);
        // The -180..180 degree slider becomes roughly -π..π; for example, 90 becomes about 1.571.
        constants.RotationRadians = FloatExtensions.DegreesToRadians(Rotation);
        constantBuffer.Update(constants, cl);
    }

    protected override string ShaderName => "cliff";

    /// <summary>
    /// Field order and 4-byte packing define the bytes the cliff shader receives; reordering or
    /// inserting a field shifts every later value.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct CliffConstants
    {
        public uint Seed;

        public float RotationRadians;

        public float Steepness2;

        public float Position2;

        public float DistortionScale2;

        public float Distortion2;

        public float Noise2;

        public float NoiseScale2;

        public CliffConstants()
        {
            Seed = 0u;
            RotationRadians = 0f;
            Steepness2 = 0.5f;
            Position2 = 0.5f;
            DistortionScale2 = 5f;
            Distortion2 = 1f;
            Noise2 = 0.2f;
            NoiseScale2 = 2f;
        }
    }
}
