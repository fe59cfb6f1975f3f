/*
 * Drives one buffered pipeline with the swirl sliders and the base filter's Area, converting each
 * setting into the form its parameter struct holds. Initialize builds the pipeline, and Begin
 * refreshes the parameters for the current step before Process dispatches it.
 */
using System.Collections.Generic;

using System.Numerics;

using Dispatch;

using Pipelines;

using Strings2;

using Tuning;

using WorldCreator3.Settings;

using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Filter
{
    [Filter(FilterCategory.Effect, default(bool), default(bool))]
    class FilterSwirl : FilterBase
    {
        [RangeSliderControl(-100f, 100f, isCombo: false, "Strength", PropertyChangedType.FilterChanged)]
        public float Strength { get; set; }

        [RangeSliderControl(0f, 200f, isCombo: false, "Size", PropertyChangedType.FilterChanged)]
        public float Size { get; set; }

        private BufferedPipeline<SwirlParams> pipeline;

        public override void Initialize()
        {
            pipeline = new BufferedPipeline<SwirlParams>(StringLookup.Decode2(2134468170 ^ 2134397272));

            pipeline.BuildPipeline();
        }
        public override void Begin(GeneratorData data)
        {
            base.Begin(data);

            pipeline.DataBuffer.Data.AreaPosition = Area.Position;
            pipeline.DataBuffer.Data.AreaScale = Area.Scale;
            // Area.Rotation is converted with DegreesToRadians before it is stored, and the
            // enabled flag below becomes 1 or 0 as a float.
            pipeline.DataBuffer.Data.AreaRotation = FloatExtensions.DegreesToRadians(Area.Rotation);
            pipeline.DataBuffer.Data.AreaEnabled = Area.Enabled ? 1 : 0;
            // Percent sliders become factors: a Strength of -50 gives -0.5 with its sign kept, and
            // a Size of 150 gives 1.5.
            pipeline.DataBuffer.Data.StrengthValue = Strength / 100f;
            pipeline.DataBuffer.Data.SizeFactor = Size / 100f;
            // A GeneralStrength of 50 and a LevelStep entry of 40 give 0.5 × 0.4 = 0.2.
            pipeline.DataBuffer.Data.ScaledStrength = GeneralStrength * 0.01f * (LevelStep[data.StepIndex] * 0.01f);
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

        /// <summary>
        /// C# structs default to sequential layout, so reordering these fields changes the memory
        /// layout of the buffered data.
        /// </summary>
        private struct SwirlParams
        {
            public Vector2 AreaPosition;
            public Vector2 AreaScale;
            public float AreaRotation;
            public float AreaEnabled;
            public float StrengthValue;
            public float SizeFactor;
            public float ScaledStrength;

        }
    }
}
