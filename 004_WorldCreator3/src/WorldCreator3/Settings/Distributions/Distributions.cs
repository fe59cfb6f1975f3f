/*
 * Builds text snippets of shader-style code for distribution properties and effects, with names
 * taken from GetFieldName and GetVarPrefix using short keys. GetLogic returns a body that ends in
 * a return statement. Effect classes return an empty body from GetLogic and emit their code from
 * GetResultLogic, which splices resultIndex into variable names and can vary by passIndex. Each
 * class carries a Label key, and each property is bound to a slider, range or list control with a
 * Dynamic change type.
 */
using WorldCreator3.Core.Types;
using Annotations;
using Tuning;
using Controls.Ranges;
using SortableList;

namespace WorldCreator3.Settings.Distributions
{
    [Label("angle3ddistribution")]
    public class Angle3DDistribution : DistributionProperty
    {
        [RangeSliderControl(0.0f, 360.0f, false, "HorizontalAngle", PropertyChangedType.Dynamic)]
        public float HorizontalAngle { get; set; }
        [RangeSliderControl(-90, 90, false, "VerticalAngle", PropertyChangedType.Dynamic)]
        public float VerticalAngle { get; set; }

        [RangeControl(0.0f, 1.0f, "Smoothness", PropertyChangedType.Dynamic, false)]
        public RangeF Smoothness { get; set; }

        public override string GetLogic()
        {
            string angleVar = "anglef" + GetFieldName("h");
            string vectorVar = "vectorf" + GetFieldName("a");
            string strengthVar = GetFieldName("c");
            string verVar = GetVarPrefix("b");
            string horVar = GetVarPrefix("g");
            string horFinalVar = GetVarPrefix("i");
            string verFinalVar = GetVarPrefix("d");

            // The head must come before the return, because the return reads the variable that the
            // head declares from clamp.
            string head = $@"float {verVar} = (radians(({angleVar} + {horVar})) + 1) / 2;
vector2 {vectorVar} = vector2({horFinalVar}, {angleVar});
float {verFinalVar} = clamp({vectorVar}, 0, 1);
";
            // Both components of the strength vector are the same field value, so it scales the
            // final pair evenly.
            return head + $@"return vec2({strengthVar}, {strengthVar}) * vector2({horFinalVar}, {verFinalVar}) + vector2({horVar}, {verVar}) * {verFinalVar};";
        }
    }

    [Label("angleblurdistribution")]
    public class AngleBlurDistributionEffect : DistributionEffect
    {
        [RangeSliderControl(0, 1f, false, "Strength", PropertyChangedType.Dynamic)]
        public float Strength { get; set; }
        [RangeSliderControl(0, 1f, false, "Angle", PropertyChangedType.Dynamic)]
        public float Angle { get; set; }

        /// <summary>
        /// Getter-only auto property, so only a constructor can assign it; this class's constructor
        /// sets it to true.
        /// </summary>
        public override bool IsResultProcessor { get; }

        public override string GetLogic()
        {
            return "";
        }
        public override string GetResultLogic(int resultIndex, int passIndex)
        {
            string resultVar = GetFieldName("ha");
            string stepResultVar = GetFieldName("hb");
            // When @sampleCount is 1 or less, nothing is emitted to run and the result is left as
            // it is. With resultIndex 2 and sampleCount 4, the step variable suffixed with 2 is
            // added, then the sum is divided by 4. The doubled braces come out as single braces in
            // the text.
            return $@"if(@sampleCount > 1)
{{
    {resultVar} += {stepResultVar}{resultIndex};
    {resultVar} /= @sampleCount;
}}";
        }

        public AngleBlurDistributionEffect()
        {
            this.IsResultProcessor = true;
        }
    }

    [Label("angledistribution")]
    public class AngleDistribution : DistributionProperty
    {
        [RangeSliderControl(0.0f, 360.0f, false, "Angle", PropertyChangedType.Dynamic)]
        public float Angle { get; set; }

        [RangeControl(0.0f, 1.0f, "Smoothness", PropertyChangedType.Dynamic, false)]
        public RangeF Smoothness { get; set; }

        public override string GetLogic()
        {
            string varAngle = GetFieldName("h");
            string strengthVar = GetFieldName("c");

            // The angle becomes a unit direction that is scaled by strength s, then moved from
            // [-s, s] to [0.5-0.5s, 0.5+0.5s]. For Angle 90 and s 1, (0, 1) becomes (1, 2) * 0.5 =
            // (0.5, 1).
            return $@"return (vec2({strengthVar}, {strengthVar}) * vec2(cos(radians({varAngle})), sin(radians({varAngle}))) + vec2(1, 1)) * 0.5;";
        }
    }

    [Label("biomedistribution")]
    public class BiomeDistribution : DistributionProperty
    {
        [RangeSliderControl(0, 1, false, "Value", PropertyChangedType.Dynamic)]
        public float Value { get; set; }

        public override string GetLogic()
        {
            // Wraps the single field in float3, so one value fills the three-component return.
            return "return float3(" + GetFieldName("d") + ");";
        }
    }

    [Label("blurdistribution")]
    public class BlurDistributionEffect : DistributionEffect
    {
        [RangeSliderControl(0, 1, false, "BlurStrength", PropertyChangedType.Dynamic)]
        public float BlurStrength { get; set; }

        public override bool IsResultProcessor { get; }

        public override string GetLogic()
        {
            return "";
        }
        /// <summary>
        /// Two passes, and GetResultLogic below emits a different line depending on passIndex.
        /// </summary>
        public override int PassCount => 2;

        public override string GetResultLogic(int resultIndex, int passIndex)
        {
            string resultVar = GetFieldName("ha");

            // Only pass 0 adds the shitv-prefixed value, and every other passIndex adds the
            // v-prefixed one. With resultIndex 3, pass 1 gives "+= v3;".
            if (passIndex == 0)
                return $"{resultVar} += shitv{resultIndex};";
            return $"{resultVar} += v{resultIndex};";
        }

        public BlurDistributionEffect()
        {
            this.IsResultProcessor = true;
        }
    }

    [Label("cavitydistribution")]
    public class CavityDistribution : DistributionProperty
    {
        [RangeSliderControl(0, 1, false, "Strength", PropertyChangedType.Dynamic)]
        public float Strength { get; set; }
        [RangeSliderControl(0, 1, false, "Treshold", PropertyChangedType.Dynamic)]
        public float Treshold { get; set; }
        [RangeSliderControl(0, 1, false, "StepSize", PropertyChangedType.Dynamic)]
        public float StepSize { get; set; }
        [SortableList("Type", PropertyChangedType.Dynamic, true)]
        public CavityType Type { get; set; }

        public override string GetLogic()
        {
            // The sum of two fields is clamped to [0, 1] and compared with a threshold field. With
            // 0.4 + 0.3 = 0.7 and a threshold of 0.8, the result is field d in all three
            // components. Above the threshold the result is zero.
            return "float clampedValue = clamp(" + GetFieldName("k") + " + " + GetFieldName("g") + ", 0.0f, 1.0f);\n"
                + "if(clampedValue <= " + GetFieldName("c") + ")\n"
                + "    return " + GetFieldName("d") + " * float3(1.0f, 1.0f, 1.0f);\n"
                + "return float3(0, 0, 0);";
        }

        /// <summary>
        /// These are the choices listed in the Type control.
        /// </summary>
        public enum CavityType
        {
            Concave, Convex,
        }
    }

    [Label("clampdistributioneffect")]
    public class ClampDistributionEffect : DistributionEffect
    {
        [RangeControl(0.0f, 1.0f, "Range", PropertyChangedType.Dynamic, false)]
        public RangeF Range { get; set; }

        /// <summary>
        /// There is no constructor here, so this stays at the default false.
        /// </summary>
        public override bool IsResultProcessor { get; }

        public override string GetLogic()
        {
            return "";
        }
        public override string GetResultLogic(int resultIndex, int passIndex)
        {
            string resultVar = GetFieldName("aa");
            // Writes into the v-prefixed result for this index. For resultIndex 0 the line is "v0
            // = clamp(x, 0.0f, 1.0f) * x;", where x is the field for key "aa".
            return $"v{resultIndex} = clamp({resultVar}, 0.0f, 1.0f) * {resultVar};";
        }
    }
}
