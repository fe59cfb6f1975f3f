/*
 * Defines the crater base shape: its slider properties reach the compute shader named by
 * ShaderName through the private CraterConstants struct. Most properties forward straight to
 * struct fields, including the two components of the Offset vector. InnerFalloff, OuterFalloff,
 * Blending and LargeDistortion work differently. They are kept on the class as 0..1 slider values
 * and rescaled into their struct fields each time WriteConstants runs, along with the combined
 * seed, just before the upload. Amount and the three random settings pass through unchanged.
 */
using System.Numerics;
using System.Runtime.InteropServices;
using Tuning;
using Veldrid;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter.Base;

internal class BaseShapeCrater : BaseShapeFilter
{
    /// <summary>
    /// A mutable struct in a field, so setters such as OffsetX can assign Offset.X in place;
    /// `new()` runs the constructor defaults.
    /// </summary>
    private CraterConstants constants = new();

    [Category("Style", "MenuCategories", true, 0)]
    [RangeSliderControl(-1f, 1f, false, "OffsetX", PropertyChangedType.BaseShapeChanged)]
    public float OffsetX
    {
        get
        {
            return constants.Offset.X;
        }
        set
        {
            // Each axis ranges from -1 to 1, and Offset starts at Vector2.Zero.
            constants.Offset.X = value;
        }
    }

    [RangeSliderControl(-1f, 1f, false, "OffsetY", PropertyChangedType.BaseShapeChanged)]
    public float OffsetY
    {
        get
        {
            return constants.Offset.Y;
        }
        set
        {
            constants.Offset.Y = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "Radius", PropertyChangedType.BaseShapeChanged)]
    public float Radius
    {
        get
        {
            return constants.Radius2;
        }
        set
        {
            constants.Radius2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "Depth", PropertyChangedType.BaseShapeChanged)]
    public float Depth
    {
        get
        {
            return constants.Depth2;
        }
        set
        {
            constants.Depth2 = value;
        }
    }

    /// <summary>
    /// This auto-property starts at 0 and reaches the shader only through the scaling in
    /// WriteConstants.
    /// </summary>
    [RangeSliderControl(0f, 1f, false, "InnerFalloff", PropertyChangedType.BaseShapeChanged)]
    public float InnerFalloff { get; set; }

    [RangeSliderControl(0f, 1f, false, "Height", PropertyChangedType.BaseShapeChanged)]
    public float Height
    {
        get
        {
            return constants.Height2;
        }
        set
        {
            constants.Height2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "OuterFalloff", PropertyChangedType.BaseShapeChanged)]
    public float OuterFalloff { get; set; }

    [RangeSliderControl(0f, 1f, false, "Blending", PropertyChangedType.BaseShapeChanged)]
    public float Blending { get; set; }

    /// <summary>
    /// Opens the Noise menu category; the scale slider runs from 1 to 16, with a default of 5.93
    /// from the constructor.
    /// </summary>
    [RangeSliderControl(1f, 16f, false, "SmallNoiseScale", PropertyChangedType.BaseShapeChanged)]
    [Category("Noise", "MenuCategories", true, 0)]
    public float SmallNoiseScale
    {
        get
        {
            return constants.SmallNoiseScale2;
        }
        set
        {
            constants.SmallNoiseScale2 = value;
        }
    }

    [RangeSliderControl(1f, 16f, false, "LargeNoiseScale", PropertyChangedType.BaseShapeChanged)]
    public float LargeNoiseScale
    {
        get
        {
            return constants.LargeNoiseScale2;
        }
        set
        {
            constants.LargeNoiseScale2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "InsideNoise", PropertyChangedType.BaseShapeChanged)]
    public float InsideNoise
    {
        get
        {
            return constants.InsideNoise2;
        }
        set
        {
            constants.InsideNoise2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "OutsideNoise", PropertyChangedType.BaseShapeChanged)]
    public float OutsideNoise
    {
        get
        {
            return constants.OutsideNoise2;
        }
        set
        {
            constants.OutsideNoise2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "LargeDistortion", PropertyChangedType.BaseShapeChanged)]
    public float LargeDistortion { get; set; }

    [RangeSliderControl(0f, 1f, false, "SmallDistortion", PropertyChangedType.BaseShapeChanged)]
    public float SmallDistortion
    {
        get
        {
            return constants.SmallDistortion2;
        }
        set
        {
            constants.SmallDistortion2 = value;
        }
    }

    /// <summary>
    /// Opens the Iterations category; Amount is an int on a 1..32 slider and defaults to 1.
    /// </summary>
    [Category("Iterations", "MenuCategories", true, 0)]
    [RangeSliderControl(1f, 32f, false, "Amount", PropertyChangedType.BaseShapeChanged)]
    public int Amount
    {
        get
        {
            return constants.Amount2;
        }
        set
        {
            constants.Amount2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "RandomRadius", PropertyChangedType.BaseShapeChanged)]
    public float RandomRadius
    {
        get
        {
            return constants.RandomRadius2;
        }
        set
        {
            constants.RandomRadius2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "RandomDepth", PropertyChangedType.BaseShapeChanged)]
    public float RandomDepth
    {
        get
        {
            return constants.RandomDepth2;
        }
        set
        {
            constants.RandomDepth2 = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "RandomHeight", PropertyChangedType.BaseShapeChanged)]
    public float RandomHeight
    {
        get
        {
            return constants.RandomHeight2;
        }
        set
        {
            constants.RandomHeight2 = value;
        }
    }

    public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
    {
        // These four fields are rewritten here before every upload, so their starting values come
        // from the auto-properties (all 0 at first), not from the struct constructor. This line
        // maps 0..1 to 0..0.5, so 0.6 gives 0.3.
        constants.OuterFalloffValue = OuterFalloff * 0.5f;
        // Maps 0..1 to 1..17; for example, 0.5 gives 0.5 * 16 + 1 = 9, and the starting 0 gives 1.
        constants.InnerFalloffValue = InnerFalloff * 16f + 1f;
        // Maps 0..1 to 0..0.1, so 0.4 gives 0.04.
        constants.LargeDistortionValue = LargeDistortion * 0.1f;
        // Maps 0..1 to about 0.000001..0.200001; the added 1E-06 keeps the value above zero even
        // with the slider at 0. For example, 0.5 gives 0.100001.
        constants.BlendingValue = Blending * 0.2f + 1E-06f;
        constants.Seed = GetFinalSeed(b);
        constantBuffer.Update(constants, cl);
    }

    protected override string ShaderName => "crater";

    /// <summary>
    /// The 8-byte Vector2 Offset comes first, followed by the 4-byte fields in this exact order;
    /// the shader's constant block has to match this layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct CraterConstants
    {
        public Vector2 Offset;

        public uint Seed;

        public float Radius2;

        public float Depth2;

        public float InnerFalloffValue;

        public float Height2;

        public float OuterFalloffValue;

        public float SmallNoiseScale2;

        public float LargeNoiseScale2;

        public float InsideNoise2;

        public float OutsideNoise2;

        public float LargeDistortionValue;

        public float SmallDistortion2;

        public float BlendingValue;

        public float RandomRadius2;

        public float RandomHeight2;

        public float RandomDepth2;

        public int Amount2;

        public CraterConstants()
        {
            Offset = Vector2.Zero;
            Seed = 0u;
            Radius2 = 0.444f;
            Depth2 = 0.27f;
            InnerFalloffValue = 0f;
            Height2 = 0.5f;
            OuterFalloffValue = 0.98f;
            SmallNoiseScale2 = 5.93f;
            LargeNoiseScale2 = 5.31f;
            InsideNoise2 = 0.27f;
            OutsideNoise2 = 1f;
            LargeDistortionValue = 0.25f;
            SmallDistortion2 = 0.13f;
            BlendingValue = 0.26f;
            RandomRadius2 = 0.24f;
            RandomHeight2 = 0.02f;
            RandomDepth2 = 0.07f;
            Amount2 = 1;
        }
    }
}
