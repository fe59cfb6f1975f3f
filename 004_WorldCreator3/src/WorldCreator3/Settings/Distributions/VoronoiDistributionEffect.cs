/*
 * A distribution effect that acts only on results. GetLogic emits nothing and IsResultProcessor is
 * true, so its script comes from GetResultLogic. That script composes a river-flow function over a
 * Voronoi function, calls Distribution on a construction, and writes the rescaled value into
 * res{resultIndex}. The properties are dynamic sliders with the ranges given in their attributes.
 */
using System.Numerics;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util;
using SixLabors.ImageSharp.ColorSpaces;
using SixLabors.ImageSharp.PixelFormats;
using Annotations;
using Tuning;

namespace WorldCreator3.Settings.Distributions
{
    [Label("voronoidistribution")]
    public class VoronoiDistributionEffect : DistributionEffect
    {
        [RangeSliderControl(0f, 3f, false, "Scale", PropertyChangedType.Dynamic)]
        public float Scale { get; set; } = 1;

    
        [RangeSliderControl(0f, 1f, false, "Smoothness", PropertyChangedType.Dynamic)]
        public float Smoothness { get; set; } = 0;

        [RangeSliderControl(0f, 1f, false, "Distortion", PropertyChangedType.Dynamic)]
        public float Distortion { get; set; } = 0.2f;

        
        [RangeSliderControl(0f, 10f, false, "DistortionScale", PropertyChangedType.Dynamic)]
        public float DistortionScale { get; set; } = 5;

        [RangeSliderControl(0f, 10f, false, "DistortionOctaves", PropertyChangedType.Dynamic)]
        public float DistortionOctaves { get; set; } = 5;

        public override bool IsResultProcessor { get; } = true;

        public override string GetLogic()
        {
            return "";
        }

        /// <summary>
        /// Emits the line "res{resultIndex} = (Distribution - 0.5) * 10". A Distribution of 0.5
        /// gives 0, and 0.6 gives 1.0. Values in 0..1 map to -5..5.
        /// </summary>
        public override string GetResultLogic(int resultIndex, int passIndex)
        {
            // All four names come from GetFieldName, so the emitted script refers to them by those
            // names.
            string getRiverFlowStrength = GetFieldName("getRiverFlowStrength");
            string getVoronoi = GetFieldName("getVoronoi");
            string noiseFunctionName = GetFieldName("noise");
            string constructionName = GetFieldName("construction");
            return $"noisefunc {noiseFunctionName} = ({getRiverFlowStrength})({getVoronoi});\n\rconstruction {constructionName}; \n\res{resultIndex} = ({noiseFunctionName}.Distribution({constructionName}) -0.5) * 10;";
        }
    }
}
