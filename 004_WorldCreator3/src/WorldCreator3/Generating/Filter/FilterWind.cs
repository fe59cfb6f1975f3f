/*
 * Configures and runs a GPU wind drift filter. Initialize builds a BufferedPipeline from the wind
 * shader. Begin runs after base.Begin and fills the DataBuffer with direction, length, block
 * factor and strength. Process dispatches the pipeline once and yields 1.
 */
using System;
using System.Collections.Generic;
using WorldCreator;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using Pipelines;
using Tuning;

namespace WorldCreator3.Generating.Filter
{
    [WorldCreator3.Settings.Attributes.Filter(FilterCategory.Drift, false, false)]
    class FilterWind : FilterBase
    {
        // Buffer
        private struct WindParams
        {
            public float Strength;
            public float Length6;
            public float BlockFactor2;
            public float DirectionRadians;
        };
        BufferedPipeline<WindParams> pipeline;

        [RangeSliderControl(0, 100, false, "Length", PropertyChangedType.FilterChanged)]
        public float Length { get; set; }

        [RangeSliderControl(0, 1, false, "BlockFactor", PropertyChangedType.FilterChanged)]
        public float BlockFactor { get; set; }

        [RangeSliderControl(0, 360, false, "Direction", PropertyChangedType.FilterChanged)]
        public float Direction { get; set; }
        public override void Initialize()
        {
            pipeline = new BufferedPipeline<WindParams>(Resources.Shaders.Filter.FilterWind);
            pipeline.BuildPipeline(Array.Empty<Veldrid.ResourceLayoutElementDescription>());
        }

        public override void Begin(GeneratorData data)
        {
            base.Begin(data);

            var b = pipeline.DataBuffer;
            // The direction is converted from degrees to radians by hand: 90 becomes 90 / 180 × π
            // = π/2. The slider's 0 to 360 range covers one full turn.
            b.Data.DirectionRadians = Direction / 180f * MathF.PI;
            // Length runs from 0 to 100 on the slider and is divided by 1000. A Length of 50
            // therefore reaches the shader as 0.05, and the largest value is 0.1.
            b.Data.Length6 = (Length) / 1000f;
            // BlockFactor is already limited to 0 to 1 by its slider and is copied as is.
            b.Data.BlockFactor2 = BlockFactor;
            // For example, 80 and 50 give 0.8 × 0.5 = 0.4.
            b.Data.Strength = (GeneralStrength * 0.01f) * (LevelStep[data.StepIndex] * 0.01f);
        }

        public override IEnumerable<float> Process()
        {
            pipeline.Dispatch(generatorData, null);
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
