/*
 * Applies one buffered pipeline controlled by a single Length slider, passing it a combined
 * strength and a lower-bounded length. Initialize builds the pipeline before Begin, Process,
 * Rebuild or CompileAndSave can use it.
 */
using System.Collections.Generic;

using Dispatch;

using Pipelines;

using Strings2;

using Tuning;

using WorldCreator3.Settings;

using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter
{
    [Filter(FilterCategory.Effect, default(bool), default(bool))]
    class FilterSmoothRidges : FilterBase
    {
        [RangeSliderControl(0f, 25f, isCombo: false, "Length", PropertyChangedType.FilterChanged)]
        public float Length { get; set; }

        private BufferedPipeline<SmoothRidgesParams> pipeline;

        public override void Initialize()
        {
            pipeline = new BufferedPipeline<SmoothRidgesParams>(StringLookup.Decode2(1151221781 ^ 1151301255));

            pipeline.BuildPipeline();
        }
        public override void Begin(GeneratorData data)
        {
            base.Begin(data);

            // General strength and step level are both percentages multiplied as fractions, so 50
            // and 40 give 0.5 × 0.4 = 0.2.
            pipeline.DataBuffer.Data.ScaledStrength = GeneralStrength / 100f * (LevelStep[data.StepIndex] / 100f);
            // With Max taking the larger value, a slider Length of 0 reaches the pipeline as 0.001
            // rather than zero.
            pipeline.DataBuffer.Data.MinLength = FloatExtensions.Max(Length, 0.001f);
        }
        public override IEnumerable<float> Process()
        {
            pipeline.Dispatch(generatorData);
            yield return 1;
        }

        public override void Rebuild()
        {
            pipeline.Reload();
        }

        public override void CompileAndSave()
        {
            pipeline.SaveCompiledShader();
        }

        private struct SmoothRidgesParams
        {
            public float ScaledStrength;
            public float MinLength;

        }
    }
}
