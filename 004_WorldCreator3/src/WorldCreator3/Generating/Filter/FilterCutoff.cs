/*
 * Sends a height range and a strength to the FilterCutoff compute shader and dispatches it over
 * the generator data. Initialize must run first to build the pipeline. Begin fills the three-float
 * parameter block, and Process dispatches once and yields 1f.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using Veldrid;
using Controls.Ranges;
using Pipelines;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter
{
    [WorldCreator3.Settings.Attributes.Filter(FilterCategory.Design, false, false)]
    class FilterCutoff : FilterBase
    {
        private struct CutoffBuffer
        {
            public float MinHeight;
            public float MaxHeight;
            public float Strength;
        }

        private BufferedPipeline<CutoffBuffer> pipeline;

        [RangeControl(-200f, 500f, "Range", PropertyChangedType.FilterChanged, false)]
        public RangeF Range { get; set; }

        public override void Initialize()
        {
            pipeline = new BufferedPipeline<CutoffBuffer>(EmbeddedResources.ContentShadersProcessCompute("FilterCutoff.comp.spv"));
            pipeline.BuildPipeline(Array.Empty<ResourceLayoutElementDescription>());
        }

        public override void Begin(GeneratorData data)
        {
            base.Begin(data);
            // Divides the user range by the height scale. With a scale of 500, a range of 100 to
            // 300 becomes 0.2 to 0.6. A height scale of zero would give non-finite bounds.
            pipeline.DataBuffer.Data.MinHeight = Range.Min / WorldCreator.Properties.TerrainBase.GetHeightScale();
            pipeline.DataBuffer.Data.MaxHeight = Range.Max / WorldCreator.Properties.TerrainBase.GetHeightScale();
            // Both percentages become fractions: GeneralStrength 80 and a LevelStep entry of 50
            // give 0.8 × 0.5 = 0.4.
            pipeline.DataBuffer.Data.Strength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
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
