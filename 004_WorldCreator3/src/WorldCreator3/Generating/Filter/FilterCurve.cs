/*
 * Passes a user-edited curve, plus a source and a destination height range, to the FilterCurve
 * compute shader, which runs over the generator data. Initialize builds the pipeline. Begin
 * converts the ranges into generator heights, computes the strength and packs the curve samples
 * into the parameter block. Process then dispatches the pipeline once and yields 1f.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.InteropServices;
using Veldrid;
using Controls.Ranges;
using Pipelines;
using WorldCreator;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter
{
    [WorldCreator3.Settings.Attributes.Filter(FilterCategory.Design, false, false)]
    class FilterCurve : FilterBase
    {
        /// <summary>
        /// Pack = 1 places the vectors directly after the 1024-byte sample block. SourceRange2
        /// starts at offset 1024, DestinationRange2 at 1032 and Strength at 1040.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct CurveBuffer
        {
            /// <summary>
            /// Fixed-size block of 256 × 4 bytes, room for 256 floats, of which only the first is
            /// named. The rest is reached through a pointer to Elem0.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Size = 256 * 4)]
            [System.Runtime.CompilerServices.UnsafeValueType]
            public struct CurveSamples
            {
                public float Elem0;
            }

            public CurveSamples Samples;
            public Vector2 SourceRange2;
            public Vector2 DestinationRange2;
            public float Strength;
        }

        private BufferedPipeline<CurveBuffer> pipeline;

        [ChangeablePropertyAttribute.CurveAttribute("Curve", PropertyChangedType.FilterChanged)]
        public Curve Curve { get; set; } = new();
        [RangeControl(-500f, 500f, "SourceRange", PropertyChangedType.FilterChanged, false)]
        public RangeF SourceRange { get; set; }
        [RangeControl(-500f, 500f, "DestinationRange", PropertyChangedType.FilterChanged, false)]
        public RangeF DestinationRange { get; set; }

        public override void Initialize()
        {
            pipeline = new BufferedPipeline<CurveBuffer>(EmbeddedResources.ContentShadersProcessCompute("FilterCurve.comp.spv"));
            pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
        }

        public unsafe override void Begin(GeneratorData data)
        {
            base.Begin(data);
            // Both ends of each range go through ToGeneratorHeight, so the shader compares values
            // in generator units rather than the slider's -500 to 500 units.
            pipeline.DataBuffer.Data.SourceRange2 = new Vector2(WorldCreator.Generator.ToGeneratorHeight(SourceRange.Min), WorldCreator.Generator.ToGeneratorHeight(SourceRange.Max));
            pipeline.DataBuffer.Data.DestinationRange2 = new Vector2(WorldCreator.Generator.ToGeneratorHeight(DestinationRange.Min), WorldCreator.Generator.ToGeneratorHeight(DestinationRange.Max));
            // Percent times percent: GeneralStrength 50 and a LevelStep entry of 100 give 0.5 × 1
            // = 0.5.
            pipeline.DataBuffer.Data.Strength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);

            // The fixed statement pins the buffer data so that Curve.PackData can write through a
            // raw pointer, starting at Elem0, into the sample block.
            fixed (float* ptr = &pipeline.DataBuffer.Data.Samples.Elem0)
                Curve.PackData(ptr);
        }

        public override IEnumerable<float> Process()
        {
            pipeline.Dispatch(generatorData, null);
            yield return 1f;
        }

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
