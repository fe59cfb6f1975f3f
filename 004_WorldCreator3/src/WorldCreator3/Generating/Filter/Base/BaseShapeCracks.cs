/*
 * Holds the cracks base shape's settings and packs them into a sequentially laid out constant
 * struct for the compute shader named by ShaderName. Each property forwards to a field of the
 * private CracksConstants value, converting where the struct uses integers: the bool flag becomes
 * 0 or 1, and the CenterMode enum becomes its numeric value. The struct also carries eight tuning
 * floats that no property exposes, so they keep their constructor values. WriteConstants only
 * fills in the combined seed before uploading, because every other field already reflects the
 * latest property changes.
 */
using System.Numerics;
using System.Runtime.InteropServices;
using SortableList;
using SettingsControls;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter.Base;

internal class BaseShapeCracks : BaseShapeFilter
{
    private CracksConstants constants;

    [Category("Style", "MenuCategories", true, 0)]
    [RangeSliderControl(2f, 64f, false, "CracksScale", PropertyChangedType.BaseShapeChanged)]
    public int CracksScale
    {
        get
        {
            return constants.CracksScaleValue;
        }
        set
        {
            constants.CracksScaleValue = value;
        }
    }

    [RangeSliderControl(-1f, 1f, false, "CracksDepth", PropertyChangedType.BaseShapeChanged)]
    public float CracksDepth
    {
        get
        {
            return constants.CracksDepthValue;
        }
        set
        {
            constants.CracksDepthValue = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "CracksWidth", PropertyChangedType.BaseShapeChanged)]
    public float CracksWidth
    {
        get
        {
            return constants.CracksWidthValue;
        }
        set
        {
            constants.CracksWidthValue = value;
        }
    }

    [MemberNameControl("ProtectCracksWidth", PropertyChangedType.BaseShapeChanged)]
    public bool ProtectCracksWidth
    {
        get
        {
            // Any nonzero flag reads as true, while the setter only ever writes 0 or 1.
            return constants.ProtectCracksWidthFlag != 0;
        }
        set
        {
            constants.ProtectCracksWidthFlag = (value ? 1 : 0);
        }
    }

    [RangeSliderControl(0f, 0.5f, false, "CracksSmoothness", PropertyChangedType.BaseShapeChanged)]
    public float CracksSmoothness
    {
        get
        {
            return constants.CracksSmoothnessValue;
        }
        set
        {
            constants.CracksSmoothnessValue = value;
        }
    }

    [SortableList("CracksCenterMode", PropertyChangedType.BaseShapeChanged, true)]
    public CenterMode CracksCenterMode
    {
        get
        {
            // This is a plain cast, so an int outside 0..2 comes back as an unnamed CenterMode
            // value.
            return (CenterMode)constants.CenterModeValue;
        }
        set
        {
            constants.CenterModeValue = (int)value;
        }
    }

    [RangeSliderControl(-0.5f, 0.5f, false, "CracksCenterShift", PropertyChangedType.BaseShapeChanged)]
    public float CracksCenterShift
    {
        get
        {
            return constants.CracksCenterShiftValue;
        }
        set
        {
            constants.CracksCenterShiftValue = value;
        }
    }

    [RangeSliderControl(0f, 1f, false, "CracksRandomHeight", PropertyChangedType.BaseShapeChanged)]
    public float CracksRandomHeight
    {
        get
        {
            return constants.CracksRandomHeightValue;
        }
        set
        {
            constants.CracksRandomHeightValue = value;
        }
    }

    public BaseShapeCracks()
    {
        constants = new CracksConstants();
        // Replaces the inherited NoiseHeight with a 0 to 650 range for this shape.
        NoiseHeight = new RangeF(0f, 650f);
    }

    public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
    {
        constants.Seed = GetFinalSeed(b);
        constantBuffer.Update(constants, cl);
    }

    protected override string ShaderName => "cracks";

    /// <summary>
    /// Fields are uploaded in this declaration order with 4-byte packing, so the shader's constant
    /// block has to list them the same way.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    private struct CracksConstants
    {
        public int CenterModeValue;

        public int ProtectCracksWidthFlag;

        public int CracksScaleValue;

        public uint Seed;

        public float CracksDepthValue;

        public float CracksWidthValue;

        public float CracksSmoothnessValue;

        public float CracksCenterShiftValue;

        public float CracksRandomHeightValue;

        /// <summary>
        /// No property sets CracksTuningA through CracksTuningH, so the shader always receives the
        /// constructor values below.
        /// </summary>
        public float CracksTuningA;

        public float CracksTuningB;

        public float CracksTuningC;

        public float CracksTuningD;

        public float CracksTuningE;

        public float CracksTuningF;

        public float CracksTuningG;

        public float CracksTuningH;

        public CracksConstants()
        {
            // A value of 2 selects MixedCenter by the enum order (PointCenter 0, LinearCenter 1).
            CenterModeValue = 2;
            ProtectCracksWidthFlag = 0;
            CracksScaleValue = 2;
            Seed = 0u;
            CracksDepthValue = -0.4f;
            CracksWidthValue = 0f;
            CracksSmoothnessValue = 0.11f;
            CracksCenterShiftValue = 0.2f;
            CracksRandomHeightValue = 0.25f;
            CracksTuningA = 0.091f;
            CracksTuningB = 2.67f;
            CracksTuningC = 0.328f;
            CracksTuningD = 0.47f;
            CracksTuningE = 0.02f;
            CracksTuningF = 0.055f;
            CracksTuningG = 0.023f;
            CracksTuningH = 16f;
        }
    }

    /// <summary>
    /// Member order fixes the ints sent to the shader, so reordering or inserting members changes
    /// what stored values mean.
    /// </summary>
    internal enum CenterMode
    {
        PointCenter,
        LinearCenter,
        MixedCenter
    }
}
