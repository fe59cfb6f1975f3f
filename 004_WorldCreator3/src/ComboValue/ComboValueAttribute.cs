/*
 * Shows a property as the base row plus one templated child control, whose Height custom property
 * receives the height given to the attribute.
 */
using Controls.Base;
using Strings2;
using WorldCreator3.Settings;
using UI = WorldCreator3.UI;

namespace ComboValue
{
    internal class ComboValueAttribute : BaseControl
    {
        private int height;

        public ComboValueAttribute(int height, [System.Runtime.CompilerServices.CallerMemberName] string name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing) : base(name, propertyChangedType, false)
        {
            this.height = height;
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            var c = base.Create(propertyInfo);
            var valueControl = c.AddGet<UI.Control>(new UI.Control()
            {
                Name = StringLookup.Decode2(1386938759 ^ 1386965667),
                TemplateControl = StringLookup.Decode2(1473602967 ^ 1473580723)
            });
            valueControl.OverrideProperties.Add("Position");
            // The height is fixed for each attribute instance, so every control this attribute
            // creates gets the same value.
            valueControl.SetCustomProperty("Height", height);
            return c;
        }
    }
}
