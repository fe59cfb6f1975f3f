/*
 * Runs the FilterSedimentComplex compute shader as a single-step filter. Initialize builds a
 * pipeline with no extra resources, Begin fills its constants from the sliders and the current
 * step, and Process dispatches once and yields 1.
 */
using System.Collections.Generic;
using WorldCreator3.Generating.Filter.Base;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Render;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Util;
using Pipelines;
using Tuning;

namespace WorldCreator3.Generating.Filter
{
    [Filter(FilterCategory.Sediment, false, false)]
    class FilterSedimentComplex : FilterBase
    {
        struct SedimentParams
        {
            public float Strength;
            public float Extent;
            
            public int QualityLevel;
        }
        
        /// <summary>
        /// Built with no extra layout entries, so BuildPipeline already creates its resource set
        /// and UpdateResources is not needed.
        /// </summary>
        BufferedPipeline<SedimentParams> pipeline;

        
        [RangeSliderControl(1.0f, 100.0f, false, "Length", PropertyChangedType.FilterChanged)]
        public float Length { get; set; }
        
        [RangeSliderControl(1, 16, false, "Quality", PropertyChangedType.FilterChanged)]
        public float Quality { get; set; }
        
        
        public override void Initialize()
        {
            pipeline = new BufferedPipeline<SedimentParams>("FilterSedimentComplex");
            pipeline.BuildPipeline();
        }

        public override void Begin(GeneratorData data)
        {
            base.Begin(data);
            // Halved: a Length of 10 gives an Extent of 5.
            pipeline.DataBuffer.Data.Extent = Length * 0.5f; 
            // The cast truncates, so 7.9 becomes 7.
            pipeline.DataBuffer.Data.QualityLevel = (int) Quality;
            // Both factors are percentages: GeneralStrength 50 with LevelStep 100 gives 0.5 * 1 =
            // 0.5.
            pipeline.DataBuffer.Data.Strength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
        }

        public override IEnumerable<float> Process()
        {
            // Uploads the constants set in Begin and sizes the groups from the area.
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
    }
}
