/*
 * Runs two buffered pipelines in sequence, a cavity pass and a final pass, that share one
 * parameter struct type. Begin writes identical values into both buffers, and Process dispatches
 * the cavity pipeline before the final one. Rebuild and CompileAndSave act on both, and Initialize
 * must run first because it creates them.
 */
using System.Collections.Generic;

using Pipelines;

using SettingsControls;

using Strings2;

using Tuning;

using WorldCreator3.Settings;

using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter
{
    [Filter(FilterCategory.Erosion, default(bool), default(bool))]
    class FilterStrangeErosion : FilterBase
    {
        [RangeSliderControl(0f, 1f, isCombo: false, "Strength", PropertyChangedType.FilterChanged)]
        public float Strength { get; set; }

        [MemberNameControl("Sign", PropertyChangedType.FilterChanged)]
        public bool Sign { get; set; }

        [RangeSliderControl(0f, 1f, isCombo: false, "StepSize", PropertyChangedType.FilterChanged)]
        public float StepSize { get; set; }

        [RangeSliderControl(0f, 1f, isCombo: false, "SampleSize", PropertyChangedType.FilterChanged)]
        public float SampleSize { get; set; }

        [RangeSliderControl(0f, 1f, isCombo: false, "Depth", PropertyChangedType.FilterChanged)]
        public float Depth { get; set; }

        private BufferedPipeline<ErosionParams> cavityPipeline;

        private BufferedPipeline<ErosionParams> finalPipeline;

        public override void Initialize()
        {
            cavityPipeline = new BufferedPipeline<ErosionParams>(StringLookup.Decode2(920631619 ^ 920555501));
            // Only the cavity pipeline has DistributionEarlyOut turned off, and the final pipeline
            // keeps BufferedPipeline's default.
            cavityPipeline.DistributionEarlyOut = false;
            finalPipeline = new BufferedPipeline<ErosionParams>(StringLookup.Decode2(-934354036 ^ -934292144));

            cavityPipeline.BuildPipeline();
            finalPipeline.BuildPipeline();
        }
        public override void Begin(GeneratorData data)
        {
            base.Begin(data);

            // This is a ref local, so the assignments below write into the final pipeline's buffer
            // itself rather than into a copy of the struct.
            ref var finalData = ref finalPipeline.DataBuffer.Data;

            finalData.StrengthValue = cavityPipeline.DataBuffer.Data.StrengthValue = Strength;

            // The bool is stored as a float flag: 1 for true and 0 for false.
            finalPipeline.DataBuffer.Data.SignValue = cavityPipeline.DataBuffer.Data.SignValue = Sign ? 1 : 0f;

            finalData.StepSizeValue = cavityPipeline.DataBuffer.Data.StepSizeValue = StepSize;

            finalData.SampleSizeValue = cavityPipeline.DataBuffer.Data.SampleSizeValue = SampleSize;

            finalData.DepthValue = cavityPipeline.DataBuffer.Data.DepthValue = Depth;

            // This uses the same percentage product as the other filters: a GeneralStrength of 50
            // and a LevelStep entry of 40 give 0.5 × 0.4 = 0.2, which is written to both buffers.
            finalData.ScaledStrength = cavityPipeline.DataBuffer.Data.ScaledStrength = GeneralStrength / 100f * LevelStep[data.StepIndex] * 0.01f;
        }
        public override IEnumerable<float> Process()
        {
            // Both dispatches run on the first MoveNext, cavity first, and a single 1 is yielded
            // for the two passes.
            cavityPipeline.Dispatch(generatorData);
            finalPipeline.Dispatch(generatorData);
            yield return 1;
        }

        public override void Rebuild()
        {
            cavityPipeline.Reload();
            finalPipeline.Reload();
        }

        public override void CompileAndSave()
        {
            cavityPipeline.SaveCompiledShader();
            finalPipeline.SaveCompiledShader();
        }

        private struct ErosionParams
        {
            public float ScaledStrength;
            public float StrengthValue;
            public float SignValue;
            public float StepSizeValue;
            public float SampleSizeValue;
            public float DepthValue;
        }
    }
}
