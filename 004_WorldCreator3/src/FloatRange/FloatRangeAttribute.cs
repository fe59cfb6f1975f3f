/*
 * Shows a float property as the base row plus a templated value control, which receives the
 * attribute's minimum and maximum as two custom properties.
 */
using Controls.Base;
using Strings2;
using WorldCreator3.Settings;
using UI = WorldCreator3.UI;

namespace FloatRange
{
    internal class FloatRangeAttribute : BaseControl
    {
        private float minValue;
        private float maxValue;

        /// <summary>
        /// Min and max default to float.MinValue and float.MaxValue, so the range stays open unless
        /// they are given. The change type is always Nothing.
        /// </summary>
        public FloatRangeAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null!, float min = float.MinValue, float max = float.MaxValue) : base(name, PropertyChangedType.Nothing, false)
        {
            this.minValue = min;
            this.maxValue = max;
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            var c = base.Create(propertyInfo);

            var valueControl = c.AddGet<UI.Control>(new UI.Control()
            {
                Name = StringLookup.Decode2(742288241 ^ 742260773),
                TemplateControl = StringLookup.Decode2(197116309 ^ 197110465)
            });
            valueControl.OverrideProperties.Add("Position");
            // The names are decoded at run time; min goes to the first and max to the second.
            valueControl.SetCustomProperty(StringLookup.Decode2(353905161 << 2 ^ 1415617524), minValue);
            valueControl.SetCustomProperty(StringLookup.Decode2(1386938759 ^ 1386951261), maxValue);

            return c;
        }
    }
}
