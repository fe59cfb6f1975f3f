/*
 * Stores terrain generation settings and derives sizes and scales from them. Each UI attribute
 * lists the PropertyChangedType flags raised when its value is edited. Precision drives the
 * derived values in two ways: StepCount gives a power-of-two exponent measured against the 1024
 * base width, and PrecisionToFactor gives a direct multiplier on TerrainWidth and TerrainHeight.
 * Together these produce the final, generator and satellite-map resolutions.
 */
using Controls.Sections;
using SortableList;
using Dispatch;
using SettingsControls;
using Tuning;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.InequalityChecks;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Settings;

public class TerrainBase
{
    [SeparatorControl("Seed", PropertyChangedType.FilterChanged | PropertyChangedType.BiomeDistributionChanged)]
    public uint Seed { get; set; }

    public string RainFalloffNoiseFile => "Textures/RainFalloffNoise.png";

    [UIIgnore]
    [RangeSliderControl(64f, 4096f, false, "TerrainWidth", PropertyChangedType.BaseShapeChanged)]
    public float TerrainWidth { get; set; } = 1024;

    [UIIgnore]
    [RangeSliderControl(64f, 4096f, false, "TerrainHeight", PropertyChangedType.BaseShapeChanged)]
    public float TerrainHeight { get; set; } = 1024;

    [SortableList("Precision", PropertyChangedType.ForceGenerate | PropertyChangedType.AllChanged, true)]
    public PrecisionEnum Precision { get; set; }

    [MemberNameControl("SeamlessX", PropertyChangedType.BaseShapeChanged | PropertyChangedType.SatelliteColorChanged)]
    public bool SeamlessX { get; set; }

    [RangeSliderControl(0.05f, 1f, false, "SeamlessXBlendSize", PropertyChangedType.BaseShapeChanged | PropertyChangedType.SatelliteColorChanged)]
    [InequalityCheck("SeamlessX", false)]
    public float SeamlessXBlendSize { get; set; }

    [SortableList("SeamlessOperationX", PropertyChangedType.BaseShapeChanged | PropertyChangedType.SatelliteColorChanged, true)]
    [InequalityCheck("SeamlessX", false)]
    public SeamlessOperation SeamlessOperationX { get; set; }

    [MemberNameControl("SeamlessZ", PropertyChangedType.BaseShapeChanged | PropertyChangedType.SatelliteColorChanged)]
    public bool SeamlessZ { get; set; }

    [RangeSliderControl(0.05f, 1f, false, "SeamlessZBlendSize", PropertyChangedType.BaseShapeChanged | PropertyChangedType.SatelliteColorChanged)]
    [InequalityCheck("SeamlessZ", false)]
    public float SeamlessZBlendSize { get; set; }

    [SortableList("SeamlessOperationZ", PropertyChangedType.BaseShapeChanged | PropertyChangedType.SatelliteColorChanged, true)]
    [InequalityCheck("SeamlessZ", false)]
    public SeamlessOperation SeamlessOperationZ { get; set; }

    [UIIgnore]
    [MemberNameControl("Symmetry", PropertyChangedType.Nothing)]
    public bool Symmetry { get; set; }

    /// <summary>
    /// The value is an exponent where 1 &lt;&lt; StepCount is the sample count across the 1024 base
    /// width. For example, Meter_1 gives 10, which is 1024 samples. Any other precision gives 0.
    /// </summary>
    public int StepCount
    {
        get
        {
            switch (Precision)
            {
                case PrecisionEnum.Meter_1_8:
                    return 13;
                case PrecisionEnum.Meter_1_4:
                    return 12;
                case PrecisionEnum.Meter_1_2:
                    return 11;
                case PrecisionEnum.Meter_1:
                    return 10;
                case PrecisionEnum.Meter_2:
                    return 9;
                case PrecisionEnum.Meter_4:
                    return 8;
                default:
                    return 0;
            }
        }
    }

    /// <summary>
    /// Samples per meter: Meter_4 gives 0.25 and Meter_1_8 gives 8. Any value not listed falls back
    /// to 1.
    /// </summary>
    public float PrecisionToFactor(PrecisionEnum p)
    {
        switch (p)
        {
            default:
            case PrecisionEnum.Meter_1:
                return 1f;
            case PrecisionEnum.Meter_4:
                return 0.25f;
            case PrecisionEnum.Meter_2:
                return 0.5f;
            case PrecisionEnum.Meter_1_2:
                return 2f;
            case PrecisionEnum.Meter_1_4:
                return 4f;
            case PrecisionEnum.Meter_1_8:
                return 8f;
        }
    }
    public float GetHorizontalScale() => GetScaledStep();
    public float GetBaseWidth() => 1024;
    /// <summary>
    /// With the constants below this is 1024 * 0.104 = 106.496.
    /// </summary>
    public float GetHeightScale() => GetBaseWidth() * GetWidthToHeightFactor();
    public float GetWidthToHeightFactor() => 0.104f;
    /// <summary>
    /// A negative shift divides instead of shifting: ShiftToFloat(1, -2) = 0.25, while
    /// ShiftToFloat(1, 3) = 8.
    /// </summary>
    private float ShiftToFloat(int toShift, int shift) => shift < 0 ? ((float)toShift / (1 << -shift)) : (toShift << shift);
    /// <summary>
    /// Equals 2^StepCount / 1024. Meter_4 gives 256 / 1024 = 0.25 and Meter_1_8 gives 8192 / 1024 =
    /// 8, which matches PrecisionToFactor for the listed precisions. The default StepCount of 0
    /// gives 1 / 1024.
    /// </summary>
    public float GetScaledStep() => 1f / (GetBaseWidth() / ShiftToFloat(1, StepCount));
    public float GetScaledStep(int stepIndex) => 1f / (GetBaseWidth() / ShiftToFloat(1, stepIndex));
    public StoreVector2<uint> GetGeneratorTerrainResolution()
    {
        var r = GetFinalTerrainResolution();
        // The generator works on NextPow2 of each final dimension, not on the final size itself.
        return new((uint)r.X.NextPow2(), (uint)r.Y.NextPow2());
    }
    public StoreVector2<uint> GetFinalTerrainResolution()
    {
        float f = PrecisionToFactor(Precision);
        // Width 1024 at Meter_2 gives 512, and at Meter_1_2 gives 2048. Fractions are floored.
        return new(FloatExtensions.FloorUInt(TerrainWidth * f), FloatExtensions.FloorUInt(TerrainHeight * f));
    }
    public bool FullSatelliteResolution { get; set; } = false;
    public StoreVector2<uint> GetSatMapResolution()
    {
        // When FullSatelliteResolution is false the factor is capped at 1, so a 1024-wide terrain
        // at Meter_1_4 gets a 1024-wide satellite map instead of 4096. When it is true, the
        // precision factor is used unchanged.
        float f = FloatExtensions.Min(PrecisionToFactor(Precision), FullSatelliteResolution ? float.MaxValue : 1);
        return new(FloatExtensions.FloorUInt(TerrainWidth * f), FloatExtensions.FloorUInt(TerrainHeight * f));
    }
    public StoreVector2<uint> GetTerrainResolutionFromStep(int step)
    {
        // For step 9 the factor is 512 / 1024 = 0.5, so width 1024 gives 512. Passing StepCount
        // reproduces the final resolution for the listed precisions.
        var f = (1 << step) / GetBaseWidth();
        return new(FloatExtensions.FloorUInt(TerrainWidth * f), FloatExtensions.FloorUInt(TerrainHeight * f));
    }
    public StoreVector2<float> GetGeneratorToTextureFactor()
    {
        var r = GetFinalTerrainResolution();
        var r2 = GetGeneratorTerrainResolution();
        // Gives the final size over the generator size per axis. For example, a final width of
        // 2000 over a generator width of 2048 gives about 0.977.
        return new((float)r.X / r2.X, (float)r.Y / r2.Y);
    }
}
