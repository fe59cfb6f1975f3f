/*
 * Runs one buffered pipeline whose parameter block is filled from the Length and Strength sliders
 * and the base filter's strength settings. Initialize builds the pipeline, Begin refreshes its
 * parameters for the current step, and Process dispatches it; Initialize must run first.
 */
using System.Collections.Generic;

using Pipelines;

using Strings2;

using Tuning;

using WorldCreator3.Settings;

using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter
{
    [Filter(FilterCategory.Sediment, default(bool), default(bool))]
    class FilterSediment : FilterBase
    {
        [RangeSliderControl(0f, 10f, isCombo: false, "Length", PropertyChangedType.FilterChanged)]
        public float Length { get; set; }

        [RangeSliderControl(0f, 1f, isCombo: false, "Strength", PropertyChangedType.FilterChanged)]
        public float Strength { get; set; }

        private BufferedPipeline<SedimentParams> pipeline;

        public override void Initialize()
        {
            pipeline = new BufferedPipeline<SedimentParams>(StringLookup.Decode2(-1481370562 ^ -1481301440));

            pipeline.BuildPipeline();
        }
        public override void Begin(GeneratorData data)
        {
            base.Begin(data);

            pipeline.DataBuffer.Data.LengthValue = Length;
            pipeline.DataBuffer.Data.StrengthValue = Strength;
            // Step level and general strength are percentages scaled to fractions, e.g. a
            // LevelStep entry of 50 and a GeneralStrength of 80 give 0.5 and 0.8.
            pipeline.DataBuffer.Data.LevelFactor = LevelStep[data.StepIndex] / 100f;
            pipeline.DataBuffer.Data.GeneralStrength = GeneralStrength / 100f;
        }

        public override IEnumerable<float> Process()
        {
            // As an iterator, the dispatch runs on the first MoveNext rather than when Process is
            // called, and 1 is the only value yielded.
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

        private struct SedimentParams
        {
            public float GeneralStrength;
            public float LevelFactor;
            public float LengthValue;
            public float StrengthValue;

        }
    }
}
