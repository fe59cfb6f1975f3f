/*
 * Configures and runs a GPU filter that works on the terrain edges. Initialize builds a
 * BufferedPipeline from the ZeroEdge shader. Begin runs after base.Begin and writes Smoothness and
 * the per-step strength into the DataBuffer. Process dispatches the pipeline once and yields 1.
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
    [WorldCreator3.Settings.Attributes.Filter(FilterCategory.General, false, false)]
    class FilterZeroEdge : FilterBase
    {
        // Buffer
        private struct ZeroEdgeParams
        {
            /// <summary>
            /// Smoothness arrives in the buffer as a whole number, while the slider itself is a
            /// float.
            /// </summary>
            public uint Smoothness3;
            public float Strength;
        };
        BufferedPipeline<ZeroEdgeParams> pipeline;


        [RangeSliderControl(0, 5, false, "Smoothness", PropertyChangedType.FilterChanged)]
        public float Smoothness { get; set; }
        public override void Initialize()
        {
            pipeline = new BufferedPipeline<ZeroEdgeParams>(Resources.Shaders.Filter.FilterZeroEdge);
            pipeline.BuildPipeline(Array.Empty<Veldrid.ResourceLayoutElementDescription>());
        }

        public override void Begin(GeneratorData data)
        {
            base.Begin(data);

            var b = pipeline.DataBuffer;
            // The cast to uint truncates toward zero, so a slider value of 2.7 becomes 2. Only the
            // whole numbers 0 to 5 reach the shader.
            b.Data.Smoothness3 = (uint)Smoothness;
            // For example, a GeneralStrength of 100 and a LevelStep of 100 give full strength,
            // 1.0.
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
