/*
 * Runs the FilterCrateredCliffs compute shader over the generator data, using fine and rough
 * strengths, a count range and an angle range. Initialize builds the pipeline and Begin fills its
 * parameter block from the properties. Process dispatches the pipeline once when enumerated and
 * yields 1f. Initialize must come first, and Begin sets the values that Process sends.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Veldrid;
using Pipelines;
using Tuning;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter
{
    [WorldCreator3.Settings.Attributes.Filter(FilterCategory.Dry, false, false)]
    class FilterCrateredCliffs : FilterBase
    {
        /// <summary>
        /// Parameter block sent to the shader, with fields in the order the shader reads them.
        /// Unlike the other filters here, general strength and level scale are passed as two
        /// separate fractions rather than as one product.
        /// </summary>
        private struct CrateredCliffsBuffer
        {
            public float GeneralStrength;
            public float LevelScale;
            public float FineStrength2;
            public float RoughStrength2;
            public float FineScale;
            public float MinAngle2;
            public float MaxAngle2;
            public int MinCount2;
            public int MaxCount2;
            public int EnabledFlag;
        }

        private BufferedPipeline<CrateredCliffsBuffer> pipeline;

        [RangeSliderControl(0f, 300f, false, "FineStrength", PropertyChangedType.FilterChanged)]
        public float FineStrength { get; set; }
        [RangeSliderControl(0f, 100f, false, "RoughStrength", PropertyChangedType.FilterChanged)]
        public float RoughStrength { get; set; }
        [RangeSliderControl(0f, 9f, false, "MinCount", PropertyChangedType.FilterChanged)]
        public float MinCount { get; set; }
        [RangeSliderControl(0f, 9f, false, "MaxCount", PropertyChangedType.FilterChanged)]
        public float MaxCount { get; set; }
        [RangeSliderControl(0f, 70f, false, "MinAngle", PropertyChangedType.FilterChanged)]
        public float MinAngle { get; set; }
        [RangeSliderControl(0f, 90f, false, "MaxAngle", PropertyChangedType.FilterChanged)]
        public float MaxAngle { get; set; }

        public override void Initialize()
        {
            pipeline = new BufferedPipeline<CrateredCliffsBuffer>(EmbeddedResources.ContentShadersProcessCompute("FilterCrateredCliffs.comp.spv"));
            pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
        }

        public override void Begin(GeneratorData data)
        {
            base.Begin(data);
            pipeline.DataBuffer.Data.FineStrength2 = FineStrength;
            pipeline.DataBuffer.Data.RoughStrength2 = RoughStrength;
            // Normalizes FineStrength by its slider maximum of 300, so 150 gives 0.5 while
            // FineStrength2 keeps the raw 150.
            pipeline.DataBuffer.Data.FineScale = FineStrength / 300f;
            // Written as 1 on every Begin; no property changes it.
            pipeline.DataBuffer.Data.EnabledFlag = 1;
            // Counts are truncated, so a slider value of 4.8 becomes 4.
            pipeline.DataBuffer.Data.MinCount2 = (int)MinCount;
            pipeline.DataBuffer.Data.MaxCount2 = (int)MaxCount;
            // Angles pass through int before being stored in float fields, so 35.6 becomes 35.0
            // and the fraction is lost.
            pipeline.DataBuffer.Data.MinAngle2 = (int)MinAngle;
            pipeline.DataBuffer.Data.MaxAngle2 = (int)MaxAngle;
            // The LevelStep entry and GeneralStrength are percentages turned into fractions, so 50
            // becomes 0.5. data.StepIndex must index into LevelStep.
            pipeline.DataBuffer.Data.LevelScale = LevelStep[data.StepIndex] / 100f;
            pipeline.DataBuffer.Data.GeneralStrength = GeneralStrength / 100f;
        }

        public override IEnumerable<float> Process()
        {
            pipeline.Dispatch(generatorData, null);
            yield return 1f;
        }

        /// <summary>
        /// Acts on the pipeline built in Initialize, as does CompileAndSave.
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
