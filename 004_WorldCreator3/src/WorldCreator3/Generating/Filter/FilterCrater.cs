/*
 * Runs the FilterCrater compute shader over the generator data, driven by crater settings such as
 * radius, edge height, depth, rotation and probability. Initialize loads the shader and builds the
 * pipeline. Begin turns the user-facing properties into the shader's parameter block. Process
 * dispatches the pipeline once and yields a single 1f. Initialize must run before Begin or
 * Process, since both use the pipeline it creates. Each dispatch uses whatever Begin last wrote.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Veldrid;
using Controls.Ranges;
using Dispatch;
using Pipelines;
using SettingsControls;
using Tuning;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter
{
    [WorldCreator3.Settings.Attributes.Filter(FilterCategory.Effect, false, false)]
    class FilterCrater : FilterBase
    {
        /// <summary>
        /// Parameter block copied to the compute shader. Its field order and types set the byte
        /// layout the shader reads, so a field moved or retyped here no longer lines up with the
        /// shader. Each Vector2 pair holds the Min and Max of one RangeF setting.
        /// </summary>
        private struct CraterBuffer
        {
            public Vector2 RotationRange2;
            public Vector2 WidthLengthRatio2;
            public Vector2 Offset;
            public Vector2 Radius;
            public Vector2 EdgeHeight2;
            public Vector2 CraterDepth2;
            /// <summary>
            /// Holds 1 or 0 rather than a bool, set from SingleCrater in Begin.
            /// </summary>
            public float SingleCrater2;
            public float InnerSize2;
            public float OuterSize2;
            public float CraterScale2;
            public float CraterProbability2;
            public float Strength;
            public uint Seed2;
        }

        private BufferedPipeline<CraterBuffer> pipeline;

        [MemberNameControl("SingleCrater", PropertyChangedType.FilterChanged)]
        public bool SingleCrater { get; set; }
        [RangeSliderControl(-1f, 2f, false, "OffsetX", PropertyChangedType.FilterChanged)]
        public float OffsetX { get; set; }
        [RangeSliderControl(-1f, 2f, false, "OffsetZ", PropertyChangedType.FilterChanged)]
        public float OffsetZ { get; set; }
        [RangeSliderControl(0f, 1024f, false, "Seed", PropertyChangedType.FilterChanged)]
        public float Seed { get; set; }
        [RangeControl(0f, 1f, "Radius", PropertyChangedType.FilterChanged, false)]
        public RangeF Radius { get; set; }
        [RangeControl(0f, 1f, "EdgeHeight", PropertyChangedType.FilterChanged, false)]
        public RangeF EdgeHeight { get; set; }
        [RangeControl(0f, 1f, "CraterDepth", PropertyChangedType.FilterChanged, false)]
        public RangeF CraterDepth { get; set; }
        [RangeControl(0f, 1f, "WidthLengthRatio", PropertyChangedType.FilterChanged, false)]
        public RangeF WidthLengthRatio { get; set; }
        [RangeControl(0f, 1f, "RotationRange", PropertyChangedType.FilterChanged, false)]
        public RangeF RotationRange { get; set; }
        [RangeSliderControl(0f, 1f, false, "InnerSize", PropertyChangedType.FilterChanged)]
        public float InnerSize { get; set; }
        [RangeSliderControl(0f, 1f, false, "OuterSize", PropertyChangedType.FilterChanged)]
        public float OuterSize { get; set; }
        [RangeSliderControl(0.01f, 3f, false, "CraterScale", PropertyChangedType.FilterChanged)]
        public float CraterScale { get; set; }
        [RangeSliderControl(0f, 1f, false, "CraterProbability", PropertyChangedType.FilterChanged)]
        public float CraterProbability { get; set; }



        public override void Initialize()
        {
            pipeline = new BufferedPipeline<CraterBuffer>(EmbeddedResources.ContentShadersProcessCompute("FilterCrater.comp.spv"));
            pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
        }

        public override void Begin(GeneratorData data)
        {
            base.Begin(data);
            // Height-like values are scaled against a base height scale of 300. With a height
            // scale of 600 the factor is 2, so an EdgeHeight range of 0.1 to 0.5 becomes 0.2 to
            // 1.0.
            float propHeightScale = WorldCreator.Properties.TerrainBase.GetHeightScale() / 300f;
            pipeline.DataBuffer.Data.RotationRange2 = new Vector2(RotationRange.Min, RotationRange.Max);
            pipeline.DataBuffer.Data.WidthLengthRatio2 = new Vector2(WidthLengthRatio.Min, WidthLengthRatio.Max);
            pipeline.DataBuffer.Data.Offset = new Vector2(OffsetX, OffsetZ);
            pipeline.DataBuffer.Data.Radius = new Vector2(Radius.Min, Radius.Max);
            pipeline.DataBuffer.Data.EdgeHeight2 = new Vector2(EdgeHeight.Min, EdgeHeight.Max) * propHeightScale;
            pipeline.DataBuffer.Data.CraterDepth2 = new Vector2(CraterDepth.Min, CraterDepth.Max) * propHeightScale;
            pipeline.DataBuffer.Data.SingleCrater2 = SingleCrater ? 1 : 0;
            // Caps InnerSize against 0.99999 so that a slider value of 1 is not passed as exactly
            // 1.
            pipeline.DataBuffer.Data.InnerSize2 = FloatExtensions.Min(InnerSize, 0.99999f);
            // Remaps the 0 to 1 slider onto 0.4 to 1.0. For example, OuterSize 0.5 gives 0.5 × 0.6
            // + 0.4 = 0.7.
            pipeline.DataBuffer.Data.OuterSize2 = OuterSize * 0.6f + 0.4f;
            pipeline.DataBuffer.Data.CraterScale2 = CraterScale;
            pipeline.DataBuffer.Data.CraterProbability2 = CraterProbability;
            // Both percentages become fractions and are multiplied. GeneralStrength 100 with a
            // LevelStep entry of 50 gives 1 × 0.5 = 0.5. data.StepIndex must be a valid index into
            // LevelStep.
            pipeline.DataBuffer.Data.Strength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
            // The cast drops the fraction, so slider values 12.3 and 12.9 both give seed 12.
            pipeline.DataBuffer.Data.Seed2 = (uint)Seed;
        }

        /// <summary>
        /// Because this is an iterator, nothing is dispatched until the caller starts enumerating
        /// the result. The whole pass is one dispatch, so only one value is reported.
        /// </summary>
        public override IEnumerable<float> Process()
        {
            pipeline.Dispatch(generatorData, null);
            yield return 1f;
        }

        /// <summary>
        /// Reload and SaveCompiledShader both act on the pipeline created in Initialize, so
        /// Initialize has to have run first.
        /// </summary>
        public override void Rebuild()
        {
            pipeline.Reload();
        }

        public override void CompileAndSave()
        {
            pipeline.SaveCompiledShader();
        }
    }
}
