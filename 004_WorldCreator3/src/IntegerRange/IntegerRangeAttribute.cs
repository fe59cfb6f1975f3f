/*
 * Shows an integer property as the base row plus an IntField named DataValue, whose text converter
 * is limited to MinValue and MaxValue.
 */
using App.Binding.Integer;
using Controls.Base;
using WorldCreator3.Settings;
using WorldCreator3.UI.Controls;
using UI = WorldCreator3.UI;

namespace IntegerRange
{
    internal class IntegerRangeAttribute : BaseControl
    {
        /// <summary>
        /// These are read-only after construction, and the same bounds go to every converter that
        /// Create makes.
        /// </summary>
        public readonly int MinValue;
        public readonly int MaxValue;

        public IntegerRangeAttribute(int min, int max, [System.Runtime.CompilerServices.CallerMemberName] string name = null!, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing) : base(name, propertyChangedType, false)
        {
            this.MinValue = min;
            this.MaxValue = max;
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            var c = base.Create(propertyInfo);

            var converter = new TextConverterInt(MinValue, MaxValue);
            // Each Create makes a new converter tied to the property info passed in, so each field
            // writes only to its own property, with false as the second SetData argument.
            converter.OnTextChanged += v => propertyInfo.SetData(v, false);

            c.AddGet<IntField>(new()
            {
                Margin = new(0, 1, 0, 1),
                Name = "DataValue",
                HorizontalLayoutMode = WorldCreator3.UI.LayoutMode.Fill,
                Converter = converter
            });

            return c;
        }
    }
}
