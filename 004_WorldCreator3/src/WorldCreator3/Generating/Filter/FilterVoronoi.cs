/*
 * Configures and runs a GPU Voronoi cell filter. Initialize builds a BufferedPipeline from the
 * Voronoi shader. Begin runs after base.Begin and writes the strength, seed, cell sizing and mode
 * settings into the DataBuffer. The shader receives the two enum choices and the HeightFromCenter
 * flag as unsigned integers. Process dispatches the pipeline once and yields 1.
 */
using System;
using System.Collections.Generic;
using WorldCreator;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings;
using Controls.Sections;
using Pipelines;
using SettingsControls;
using Tuning;
using SortableList;

namespace WorldCreator3.Generating.Filter
{
    [WorldCreator3.Settings.Attributes.Filter(FilterCategory.Design, false, false)]
    class FilterVoronoi : FilterBase
    {
        // Buffer
        private struct VoronoiParams
        {
            /// <summary>
            /// The first four fields hold float settings. The last four are uints that carry the
            /// seed, the two enum indices and a 0/1 flag.
            /// </summary>
            public float Strength;
            public float CellSize2;
            public float CellHeight2;
            public float DistanceScale;

            public uint Seed5;
            public uint Mode2;
            public uint Falloff2;
            public uint HeightFromCenter2;
        };
        BufferedPipeline<VoronoiParams> pipeline;


        /// <summary>
        /// The seed is copied unchanged to the shader, so the same seed and settings give the same
        /// cells.
        /// </summary>
        [SeparatorControl("Seed", PropertyChangedType.FilterChanged)]
        public uint Seed { get; set; }

        [RangeSliderControl(0, 100, false, "CellSize", PropertyChangedType.FilterChanged)]
        public float CellSize { get; set; }

        [RangeSliderControl(0, 4, false, "CellHeight", PropertyChangedType.FilterChanged)]
        public float CellHeight { get; set; }

        [RangeSliderControl(0, 4, false, "DistanceScale", PropertyChangedType.FilterChanged)]
        public float DistanceScale { get; set; }


        [SortableListAttribute("Mode", PropertyChangedType.FilterChanged, true)]
        public VoronoiMode Mode { get; set; }


        /// <summary>
        /// Begin casts the selected mode to uint, so the declaration order fixes the values: Add is
        /// 0, Subtract is 1 and Center is 2. Reordering the members changes what the shader
        /// receives.
        /// </summary>
        public enum VoronoiMode
        {
            Add,
            Subtract,
            Center
        }

        [SortableListAttribute("Falloff", PropertyChangedType.FilterChanged, true)]
        public VoronoiFalloffMode Falloff { get; set; }


        /// <summary>
        /// This is also cast to uint by position: Linear 0, Smooth 1, Sphere 2, Sharp 3.
        /// </summary>
        public enum VoronoiFalloffMode
        {
            Linear,
            Smooth,
            Sphere,
            Sharp
        }

        [MemberNameControl("HeightFromCenter", PropertyChangedType.FilterChanged)]
        public bool HeightFromCenter { get; set; }
        public override void Initialize()
        {
            pipeline = new BufferedPipeline<VoronoiParams>(Resources.Shaders.Filter.FilterVoronoi);
            pipeline.BuildPipeline(Array.Empty<Veldrid.ResourceLayoutElementDescription>());
        }

        public override void Begin(GeneratorData data)
        {
            base.Begin(data);

            var b = pipeline.DataBuffer;
            // For example, a GeneralStrength of 100 and a LevelStep of 50 give 1 × 0.5 = 0.5.
            b.Data.Strength = (GeneralStrength / 100f) * (LevelStep[data.StepIndex] / 100f);

            b.Data.Seed5 = Seed;
            // CellSize (0 to 100), CellHeight (0 to 4) and DistanceScale (0 to 4) are passed
            // without conversion.
            b.Data.CellSize2 = CellSize;
            b.Data.CellHeight2 = CellHeight;

            b.Data.Mode2 = (uint)Mode;
            b.Data.Falloff2 = (uint)Falloff;

            b.Data.DistanceScale = DistanceScale;
            // The uint buffer field cannot carry a bool, so true is encoded as 1 and false as 0.
            b.Data.HeightFromCenter2 = HeightFromCenter ? 1u : 0u;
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
