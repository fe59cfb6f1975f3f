/*
 * Configures and runs a GPU talus filter over the generator data. Initialize builds a
 * BufferedPipeline from the talus shader with no extra resource layouts. Begin calls base.Begin
 * and then writes the slider settings and the per-step strength into the pipeline's DataBuffer, so
 * Initialize must run first. Process dispatches the pipeline once and reports progress 1.
 * CompileAndSave asks the pipeline to save its compiled shader.
 */
using System;
using System.Collections.Generic;
using WorldCreator;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using Dispatch;
using Pipelines;
using Tuning;

namespace WorldCreator3.Generating.Filter
{
    [WorldCreator3.Settings.Attributes.Filter(FilterCategory.Sediment, false, false)]
    class FilterTalus : FilterBase
    {
        // Buffer
        private struct TalusParams
        {
            public float Length5;
            public float AngleRadians;
            public float Strength;
            public float MaxHeight2;
        };
        BufferedPipeline<TalusParams> pipeline;

        [RangeSliderControl(1, 100, false, "Length", PropertyChangedType.FilterChanged)]
        public float Length { get; set; }

        [RangeSliderControl(0, 500, false, "MaxHeight", PropertyChangedType.FilterChanged)]
        public float MaxHeight { get; set; }

        [RangeSliderControl(0, 90, false, "Angle", PropertyChangedType.FilterChanged)]
        public float Angle { get; set; }
        public override void Initialize()
        {
            pipeline = new BufferedPipeline<TalusParams>(Resources.Shaders.Filter.FilterTalus);
            pipeline.BuildPipeline(Array.Empty<Veldrid.ResourceLayoutElementDescription>());
        }

        public override void Begin(GeneratorData data)
        {
            base.Begin(data);

            var b = pipeline.DataBuffer;
            b.Data.Length5 = Length;
            // The Angle slider runs from 0 to 90 degrees and is converted to radians, so 45
            // becomes about 0.785.
            b.Data.AngleRadians = FloatExtensions.DegreesToRadians(Angle);
            // MaxHeight is in slider units from 0 to 500 and is passed through ToGeneratorHeight,
            // so the shader compares it in generator height units.
            b.Data.MaxHeight2 = WorldCreator.Generator.ToGeneratorHeight(MaxHeight);
            // Both percentages become fractions and are multiplied together: a GeneralStrength of
            // 50 and a LevelStep entry of 80 give 0.5 × 0.8 = 0.4. StepIndex picks this step's
            // entry from LevelStep.
            b.Data.Strength = (GeneralStrength * 0.01f) * (LevelStep[data.StepIndex] * 0.01f);
        }

        public override IEnumerable<float> Process()
        {
            pipeline.Dispatch(generatorData, null);
            // Process is an iterator, so the dispatch runs only when the caller starts enumerating
            // it. The single yielded value marks the work as complete.
            yield return 1f;
        }

        public override void Rebuild()
        {
            base.Rebuild();
        }

        public override void CompileAndSave()
        {
            pipeline.SaveCompiledShader();
        }
    }
}
