/*
 * A noise distribution that emits script from GetLogic. The script builds a construction from the
 * "construct" field's X and Y and its integer-cast Z and W, wraps the "noise" field as a
 * noisefunc, and returns its Distribution as a float. Strength, Scale, Octaves and Seed are
 * dynamic sliders.
 */
using System.Numerics;
using WorldCreator3.Settings.Attributes;
using Annotations;
using Tuning;

namespace WorldCreator3.Settings.Distributions
{
    [Label("worleynoisedistribution")]
    public class WorleyNoiseDistribution : DistributionProperty
    {
        [RangeSliderControl(0f, 10f, false, "Strength", PropertyChangedType.Dynamic)]
        public float Strength { get; set; }
        [RangeSliderControl(0f, 1f, false, "Scale", PropertyChangedType.Dynamic)]
        public float Scale { get; set; }

        [RangeSliderControl(1f, 16f, false, "Octaves", PropertyChangedType.Dynamic)]
        public float Octaves { get; set; }
        [RangeSliderControl(1f, 16384f, false, "Seed", PropertyChangedType.Dynamic)]
        public float Seed { get; set; }

        public override string GetLogic()
        {
            string construct = GetFieldName("construct");
            string noiseFunc = GetFieldName("noise");
            string noiseFunctionName = GetFieldName("noisef");
            string constructionName = GetFieldName("construction");
            // The (int) casts truncate, so a Z of 3.7 becomes 3 and a W of -1.5 becomes -1.
            return $"construction {constructionName} = new construction({construct}.X, {construct}.Y, (int){construct}.Z, (int){construct}.W);\n\rnoisefunc {noiseFunctionName} = {noiseFunc};\n\rreturn (float)({noiseFunctionName}.Distribution({constructionName}));";

        }
    }
}
