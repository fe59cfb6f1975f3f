/*
 * Supplies general noise settings for the base shape to its shader. Enum choices are stored as int
 * indices, and most numeric properties live directly in NoiseConstants. Frequency and
 * VoronoiSmoothness are held in private fields and turned into their buffer values only in
 * WriteConstants. The attribute pairs on each property link it to the current NoiseType,
 * CellularOutput or FractalType. Every field is written to the buffer on each call, whichever
 * options are selected.
 */
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using Veldrid;
using System;
using System.Diagnostics;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using WorldCreator3.Settings.EqualityChecks;
using WorldCreator3.Settings.InequalityChecks;
using Tuning;
using SortableList;

namespace WorldCreator3.Generating.Filter.Base;

public class BaseShapeNoise : BaseShapeFilter
{
    /// <summary>
    /// Left zeroed by declaration; the constructor assigns `new()` so the defaults below apply.
    /// </summary>
    private NoiseConstants constants;

    #region Properties

    [Category("Style", "MenuCategories", true)]
    [RangeSliderControl(0f, 1f, false, "Strength", PropertyChangedType.BaseShapeChanged)]
    public float Strength { get => constants.Strength2; set => constants.Strength2 = value; }


    /// <summary>
    /// Cast to and from NoiseTypeIndex. An integer with no named member is kept as it is.
    /// </summary>
    [SortableList("NoiseType", PropertyChangedType.BaseShapeChanged, true)]
    public NoiseType NoiseType { get => (NoiseType)constants.NoiseTypeIndex; set => constants.NoiseTypeIndex = (int)value; }

    [RangeSliderControl(0f, 4f, false, "Amplitude", PropertyChangedType.BaseShapeChanged)]
    public float Amplitude { get => constants.Amplitude2; set => constants.Amplitude2 = value; }

    /// <summary>
    /// Backed by _freq rather than the struct. WriteConstants derives ClampedFrequency from it, and
    /// the constructor starts it at 0.5.
    /// </summary>
    [RangeSliderControl(0.1f, 8f, false, "Frequency", PropertyChangedType.BaseShapeChanged)]
    public float Frequency { get => _freq; set => _freq = value; }

    /// <summary>
    /// Linked by attribute to NoiseType.Wave, but its value goes to the buffer for every noise
    /// type.
    /// </summary>
    [EqualityCheck("NoiseType", NoiseType.Wave), RangeSliderControl(0.25f, 4f, false, "ValueConnectivity", PropertyChangedType.BaseShapeChanged)]
    public float ValueConnectivity
    {
        get => constants.ValueConnectivity2;
        set => constants.ValueConnectivity2 = value;
    }

    [EqualityCheck("NoiseType", NoiseType.Voronoi), SortableList("CellularOutput", PropertyChangedType.BaseShapeChanged, true)]
    public CellularOutput CellularOutput { get => (CellularOutput)constants.CellularOutputIndex; set => constants.CellularOutputIndex = (int)value; }

    [EqualityCheck("NoiseType", NoiseType.Voronoi), InequalityCheck("CellularOutput", CellularOutput.DistanceToEdge), SortableList("CellularDistanceMode", PropertyChangedType.BaseShapeChanged, true)]
    public CellularDistanceMode CellularDistanceMode { get => (CellularDistanceMode)constants.CellularDistanceModeIndex; set => constants.CellularDistanceModeIndex = (int)value; }
    /// <summary>
    /// Linked to both the Voronoi noise type and the DistanceSmooth output. It is backed by
    /// _cellPerc, which starts at 0 because the constructor does not set it.
    /// </summary>
    [EqualityCheck("NoiseType", NoiseType.Voronoi), EqualityCheck("CellularOutput", CellularOutput.DistanceSmooth), RangeSliderControl(0f, 1f, false, "VoronoiSmoothness", PropertyChangedType.BaseShapeChanged)]
    public float VoronoiSmoothness { get => _cellPerc; set => _cellPerc = value; }

    [SortableList("FractalType", PropertyChangedType.BaseShapeChanged, true)]
    public FractalType FractalType { get => (FractalType)constants.FractalTypeIndex; set => constants.FractalTypeIndex = (int)value; }

    /// <summary>
    /// Integer slider from 1 to 16, linked to every fractal type other than Single. Lacunarity and
    /// Gain below carry the same check.
    /// </summary>
    [Category("Iterations", "MenuCategories", true)]
    [InequalityCheck("FractalType", FractalType.Single), RangeSliderControl(1f, 16f, false, "Octaves", PropertyChangedType.BaseShapeChanged)]
    public int Octaves { get => constants.Octaves2; set => constants.Octaves2 = value; }

    [InequalityCheck("FractalType", FractalType.Single), RangeSliderControl(0f, 3f, false, "Lacunarity", PropertyChangedType.BaseShapeChanged)]
    public float Lacunarity { get => constants.Lacunarity2; set => constants.Lacunarity2 = value; }
    [InequalityCheck("FractalType", FractalType.Single), RangeSliderControl(0f, 2f, false, "Gain", PropertyChangedType.BaseShapeChanged)]
    public float Gain { get => constants.Gain2; set => constants.Gain2 = value; }

    [EqualityCheck("FractalType", FractalType.Ridged), RangeSliderControl(0f, 2f, false, "FineDetail", PropertyChangedType.BaseShapeChanged)]
    public float FineDetail { get => constants.FineDetail2; set => constants.FineDetail2 = value; }


    #endregion
	/// <summary>
	/// These backing fields are hidden from the debugger view. Inspect Frequency and
	/// VoronoiSmoothness instead.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
    float _freq;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
    float _cellPerc;

    /// <summary>
    /// The derived fields must be set before Update, which copies the struct as it stands.
    /// </summary>
    public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
    {
        constants.Seed = GetFinalSeed(b);
        // Halves the 0..1 slider to 0..0.5, for example 0.5 becomes 0.25.
        constants.HalfVoronoiSmoothness = VoronoiSmoothness / 2f;
        // Scales the frequency by 5 with a small positive floor: 0.5 becomes 2.5, 8 becomes 40,
        // and 0 becomes 0.00001. The buffer never holds a zero or negative frequency from this
        // line.
        constants.ClampedFrequency = Math.Max(Frequency * 5f, 0.00001f);

        constantBuffer.Update(constants, cl);
    }

    protected override string ShaderName => Shaders.Shader.GenNoiseConfigShader;

    /// <summary>
    /// _freq is set here because the Frequency getter reads it. The struct defaults come from
    /// `new()`.
    /// </summary>
    public BaseShapeNoise() : base()
    {
        _freq = 0.5f;
        constants = new();
    }

    /// <summary>
    /// Sixteen 4-byte fields, 64 bytes, in declaration order: seven ints (the seed counted among
    /// them) followed by nine floats. Adding or moving a field shifts every later offset.
    /// </summary>
    private struct NoiseConstants
    {
        public uint Seed;
        public int ReservedInt;
        public int NoiseTypeIndex;
        public int CellularDistanceModeIndex;
        public int CellularOutputIndex;
        public int Octaves2;
        public int FractalTypeIndex;
        public float Strength2;
        public float HalfVoronoiSmoothness;
        public float ReservedFloat;
        public float ValueConnectivity2;
        public float Amplitude2;
        public float ClampedFrequency;
        public float Gain2;
        public float Lacunarity2;
        public float FineDetail2;

        /// <summary>
        /// ClampedFrequency and HalfVoronoiSmoothness are overwritten on each write. Their defaults
        /// here only last until the first WriteConstants call.
        /// </summary>
        public NoiseConstants()
        {
            Seed = 0u;
            ReservedInt = 0;
            NoiseTypeIndex = 3;
            CellularDistanceModeIndex = 3;
            CellularOutputIndex = 1;
            Octaves2 = 8;
            FractalTypeIndex = 2;
            Strength2 = 0.3f;
            HalfVoronoiSmoothness = 0f;
            ReservedFloat = -75f;
            ValueConnectivity2 = 1.75f;
            Amplitude2 = 2.2f;
            ClampedFrequency = 3f;
            Gain2 = 0.5f;
            Lacunarity2 = 2f;
            FineDetail2 = 2f;
        }
    }
}
