/*
 * Sets up one buffered pipeline whose terrace size and offset are normalized against a fixed
 * divisor of 500, alongside the base filter's strength settings. Initialize must run before the
 * other methods, which all use the pipeline it builds.
 */
using System.Collections.Generic;

using Pipelines;

using Strings2;

using Tuning;

using WorldCreator3.Settings;

using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter
{
    [Filter(FilterCategory.Terrace, default(bool), default(bool))]
    class FilterTerrace : FilterBase
    {
        [RangeSliderControl(1f, 100f, isCombo: false, "TerraceSize", PropertyChangedType.FilterChanged)]
        public float TerraceSize { get; set; }

        [RangeSliderControl(0f, 1f, isCombo: false, "TerraceOffset", PropertyChangedType.FilterChanged)]
        public float TerraceOffset { get; set; }

        [RangeSliderControl(0f, 3f, isCombo: false, "StrengthMultiplier", PropertyChangedType.FilterChanged)]
        public float StrengthMultiplier { get; set; }

        private BufferedPipeline<TerraceParams> pipeline;

        public override void Initialize()
        {
            pipeline = new BufferedPipeline<TerraceParams>(StringLookup.Decode2(1479641767 ^ 1479589255));

            pipeline.BuildPipeline();
        }
        public override void Begin(GeneratorData data)
        {
            base.Begin(data);

            // The 1–100 slider maps to 0.002–0.2, so a TerraceSize of 50 gives 0.1.
            pipeline.DataBuffer.Data.TerraceSizeFactor = TerraceSize / 500f;
            // The offset is a fraction of the terrace size, so within the slider range it never
            // exceeds the size factor: a TerraceOffset of 0.5 with a TerraceSize of 50 gives 0.5 ×
            // 50 / 500 = 0.05.
            pipeline.DataBuffer.Data.TerraceOffsetFactor = TerraceOffset * TerraceSize / 500f;
            // This value is passed through unscaled, unlike the percentage settings, so it arrives
            // in the slider's 0–3 range.
            pipeline.DataBuffer.Data.StrengthMultiplierValue = StrengthMultiplier;
            pipeline.DataBuffer.Data.LevelFactor = LevelStep[data.StepIndex] / 100f;
            pipeline.DataBuffer.Data.GeneralStrength = GeneralStrength / 100f;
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

        private struct TerraceParams
        {
            public float GeneralStrength;
            public float LevelFactor;
            public float TerraceSizeFactor;
            public float TerraceOffsetFactor;
            public float StrengthMultiplierValue;

        }
    }
}
