/*
 * Supplies parameters for the BaseCanyon shader: a constants struct holds the values the shader
 * reads, and slider properties expose them to settings. Most properties read and write the struct
 * directly. Scale, RiverRange, RiverDepth, LayersHeight and WallAngle are stored separately and
 * converted into the struct in WriteConstants. WriteConstants also sets the per-biome seed and
 * then uploads the whole struct through the command list.
 */
using System;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using Dispatch;
using Tuning;

namespace WorldCreator3.Generating.Filter.Base
{
    class BaseShapeCanyon : BaseShapeFilter
    {
        /// <summary>
        /// Field order and types decide the bytes that constantBuffer.Update uploads, so reordering
        /// or adding fields changes what the shader receives.
        /// </summary>
        struct CanyonConstants
        {
            public uint Seed;
            public int LayerCount;
            public float Scale2;
            public float InnerOuterScale2;
            public float RiverRange2;
            public float RiverDepth2;
            public float BankRange2;
            public float BankHeight2;
            public float BankCurvature2;
            public float LayersRange2;
            public float LayersHeight2;
            public float TerraceSlant2;
            public float WallAngleTangent;
            public float RandomWidths2;
            public float MountainHeight2;
            public float MountainSteepness2;

            /// <summary>
            /// Supplies the defaults; the constants field below is created with this constructor.
            /// </summary>
            public CanyonConstants()
            {
                Seed = 0;
                LayerCount = 6; //layer count
                Scale2 = 6.3f; //scale
                InnerOuterScale2 = 0.0f; //inner/outer

                RiverRange2 = 0.15f; //river range
                RiverDepth2 = 1.0f; //river depth

                BankRange2 = 0.04f; //bank range
                BankHeight2 = 0.64f; //bank height
                BankCurvature2 = 1.0f; //bank curve

                LayersRange2 = 0.17f; //steps range
                LayersHeight2 = 1.0f; //steps height
                TerraceSlant2 = 0.3f; //steps slant
                WallAngleTangent = 0.0f; //wall slant
                
                RandomWidths2 = 0.26f; //low steps randomness

                MountainHeight2 = 0.09f; //mountain height
                MountainSteepness2 = 0.25f; //mountain steepness
            }
        }

        /// <summary>
        /// Holds both the directly bound values and the derived ones; it persists between calls, so
        /// each derived field keeps the last value WriteConstants wrote.
        /// </summary>
        private CanyonConstants constants = new CanyonConstants();

        /// <summary>
        /// Not bound to Scale2; WriteConstants stores Scale * 0.1, so a slider value of 16 becomes
        /// 1.6.
        /// </summary>
        [RangeSliderControl(0.0f, 32.0f, false, "Scale", PropertyChangedType.BaseShapeChanged)]
        [Category("Style", "MenuCategories",true, 0)]
        public float Scale { get; set; }
        
        /// <summary>
        /// Writes straight into the struct, so the next upload carries the value unchanged.
        /// </summary>
        [RangeSliderControl(-1.0f, 1.0f, false, "InnerOuterScale", PropertyChangedType.BaseShapeChanged)]
        public float InnerOuterScale { get => constants.InnerOuterScale2; set => constants.InnerOuterScale2 = value; }
        
        /// <summary>
        /// Scaled by 0.2 in WriteConstants, so 0.5 becomes 0.1.
        /// </summary>
        [RangeSliderControl(0.0f, 1.0f, false, "RiverRange", PropertyChangedType.BaseShapeChanged)]
        [Category("River", "MenuCategories", true, 0)]
        public float RiverRange { get; set; }
        
        /// <summary>
        /// Also scaled by 0.2, mapping the 0..1 slider to 0..0.2.
        /// </summary>
        [RangeSliderControl(0.0f, 1.0f, false, "RiverDepth", PropertyChangedType.BaseShapeChanged)]
        public float RiverDepth { get; set; }
        
        
        
        [RangeSliderControl(0.0f, 1.0f, false, "BankRange", PropertyChangedType.BaseShapeChanged)]
        [Category("Bank", "MenuCategories",true, 0)]
        public float BankRange { get => constants.BankRange2; set => constants.BankRange2 = value; }
        
        [RangeSliderControl(0.0f, 1.0f, false, "BankHeight", PropertyChangedType.BaseShapeChanged)]
        public float BankHeight { get => constants.BankHeight2; set => constants.BankHeight2 = value; }
        
        [RangeSliderControl(0.0f, 1.0f, false, "BankCurvature", PropertyChangedType.BaseShapeChanged)]
        public float BankCurvature { get => constants.BankCurvature2; set => constants.BankCurvature2 = value; }
        
        
        [RangeSliderControl(0.0f, 1.0f, false, "LayersRange", PropertyChangedType.BaseShapeChanged)]
        [Category("Terrace", "MenuCategories", true, 0)]
        public float LayersRange { get => constants.LayersRange2; set => constants.LayersRange2 = value; }
        
        /// <summary>
        /// Doubled in WriteConstants, mapping 0..1 to 0..2.
        /// </summary>
        [RangeSliderControl(0.0f, 1.0f, false, "LayersHeight", PropertyChangedType.BaseShapeChanged)]
        public float LayersHeight { get; set; }
        
        /// <summary>
        /// Integer slider limited to 1..8, written directly to LayerCount.
        /// </summary>
        [RangeSliderControl(1, 8, false, "Layers", PropertyChangedType.BaseShapeChanged)]
        public int Layers { get => constants.LayerCount; set => constants.LayerCount = value; }
        
        
        [RangeSliderControl(0.0f, 1.0f, false, "RandomWidths", PropertyChangedType.BaseShapeChanged)]
        public float RandomWidths { get => constants.RandomWidths2; set => constants.RandomWidths2 = value; }
        
        [RangeSliderControl(0.0f, 1.0f, false, "TerraceSlant", PropertyChangedType.BaseShapeChanged)]
        public float TerraceSlant { get => constants.TerraceSlant2; set => constants.TerraceSlant2 = value; }
        
        /// <summary>
        /// A fraction of 45 degrees whose tangent is stored: 1 gives tan 45° = 1, and 0.5 gives tan
        /// 22.5° ≈ 0.414.
        /// </summary>
        [RangeSliderControl(0.0f, 1.0f, false, "WallAngle", PropertyChangedType.BaseShapeChanged)]
        public float WallAngle { get; set; }


        [RangeSliderControl(0.0f, 1.0f, false, "MountainHeight", PropertyChangedType.BaseShapeChanged)]
        [Category("Mountain", "MenuCategories", true, 0)]
        public float MountainHeight { get => constants.MountainHeight2; set => constants.MountainHeight2 = value; }
        
        [RangeSliderControl(0.0f, 1.0f, false, "MountainSteepness", PropertyChangedType.BaseShapeChanged)]
        public float MountainSteepness { get => constants.MountainSteepness2; set => constants.MountainSteepness2 = value; }
        
        
        
        
        /// <summary>
        /// Runs per biome; it overwrites the seed and the five derived fields, then uploads the
        /// whole struct, including the directly bound values.
        /// </summary>
        public override void WriteConstants(ManagedConstantBuffer constantBuffer, CommandList cl, Biome b)
        {
            // The seed is taken per biome from the base class's GetFinalSeed.
            constants.Seed = GetFinalSeed(b);
            constants.Scale2 = Scale * 0.1f;
            constants.RiverRange2 = RiverRange * 0.2f;
            constants.RiverDepth2 = RiverDepth * 0.2f;

            constants.LayersHeight2 = LayersHeight * 2.0f;
            constants.WallAngleTangent = MathF.Tan(FloatExtensions.DegreesToRadians(WallAngle * 45));

            
            constantBuffer.Update(constants, cl);
        }
        

        protected override string ShaderName => "BaseCanyon";
    }
}
