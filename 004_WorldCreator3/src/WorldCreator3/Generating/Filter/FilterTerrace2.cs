/*
 * Configures and runs a GPU terrace filter. It repeats the shared filter pattern: Initialize
 * builds a BufferedPipeline from the Terrace2 shader, and Begin fills the DataBuffer from the
 * properties after base.Begin. Process dispatches the pipeline once. The sliders set the height
 * band, the number and shape of the terraces, and two rotation angles. Heights and angles are
 * converted before they reach the buffer, while the terrace, steepness, intensity and falloff
 * values are passed in their slider units.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorldCreator;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using Controls.Ranges;
using Dispatch;
using Pipelines;
using Tuning;

namespace WorldCreator3.Generating.Filter
{
    [WorldCreator3.Settings.Attributes.Filter(FilterCategory.Terrace, false, false)]
    class FilterTerrace2 : FilterBase
    {
        // Buffer
        private struct TerraceParams
        {
            /// <summary>
            /// Lower and upper bounds of the height band, in generator height units.
            /// </summary>
            public StoreVector2<float> HeightLimits;
            public float Strength;

            public float TerraceCount;
            public float Steepness2;
            public float Intensity2;
            public float TopFalloff2;
            /// <summary>
            /// Rotations in radians, set from the RotX and RotY sliders.
            /// </summary>
            public float RotationX;
            public float RotationY;

            public float ExtraParamA;
            public float ExtraParamB;
        };
        BufferedPipeline<TerraceParams> pipeline;


        /// <summary>
        /// The range control allows -500 to 1000 for both ends of the band.
        /// </summary>
        [RangeControl(-500, 1000, "HeightRange", PropertyChangedType.FilterChanged, false)]
        public RangeF HeightRange { get; set; }

        [RangeSliderControl(1, 200, false, "Terraces", PropertyChangedType.FilterChanged)]
        public float Terraces { get; set; }

        [RangeSliderControl(0, 100, false, "Steepness", PropertyChangedType.FilterChanged)]
        public float Steepness { get; set; }

        [RangeSliderControl(0, 100, false, "Intensity", PropertyChangedType.FilterChanged)]
        public float Intensity { get; set; }

        [RangeSliderControl(0, 100, false, "TopFalloff", PropertyChangedType.FilterChanged)]
        public float TopFalloff { get; set; }

        [RangeSliderControl(-90, 90, false, "RotX", PropertyChangedType.FilterChanged)]
        public float RotX { get; set; }

        [RangeSliderControl(-180, 180, false, "RotY", PropertyChangedType.FilterChanged)]
        public float RotY { get; set; }
        public override void Initialize()
        {
            pipeline = new BufferedPipeline<TerraceParams>(Resources.Shaders.Filter.FilterTerrace2);
            pipeline.BuildPipeline(Array.Empty<Veldrid.ResourceLayoutElementDescription>());
        }

        public override void Begin(GeneratorData data)
        {
            base.Begin(data);

            var b = pipeline.DataBuffer;
            // Each end of HeightRange is converted on its own, so Min and Max keep their order
            // only if the conversion preserves order.
            b.Data.HeightLimits = new StoreVector2<float>(WorldCreator.Generator.ToGeneratorHeight(HeightRange.Min), WorldCreator.Generator.ToGeneratorHeight(HeightRange.Max));
            // This is the same strength product as the other filters, written as division by 100.
            // For example, a LevelStep of 100 and a GeneralStrength of 25 give 1 × 0.25 = 0.25.
            b.Data.Strength = (LevelStep[data.StepIndex] / 100f) * (GeneralStrength / 100f);

            // These four values are copied unscaled: Terraces from 1 to 200, and the others from 0
            // to 100. Any normalisation happens in the shader.
            b.Data.TerraceCount = Terraces;
            b.Data.Steepness2 = Steepness;
            b.Data.Intensity2 = Intensity;
            b.Data.TopFalloff2 = TopFalloff;
            // RotX spans -90 to 90 degrees and RotY spans -180 to 180 degrees. Both are converted
            // to radians, so a RotY of 180 becomes π.
            b.Data.RotationX = FloatExtensions.DegreesToRadians(RotX);
            b.Data.RotationY = FloatExtensions.DegreesToRadians(RotY);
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
