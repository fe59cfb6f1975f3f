/*
 * Builds the tab container as a new control named after the member. It is laid out horizontally
 * from UI/tabs.xml and bound to the given data info. Tabs is marked as overridden, and a display
 * header is stored as a custom property.
 */
namespace WorldCreator3.Settings.TabsControls;

using System.Runtime.CompilerServices;
using StringExtensions;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;

[AttributeUsage(AttributeTargets.All)]
internal class TabsAttribute : ControlAttribute
{
    public TabsAttribute([CallerMemberName] string name = null!) : base(name, PropertyChangedType.Nothing, -1)
    {

    }

    public override ControlAttributeType AttributeType => ControlAttributeType.Tabs;

    public override Control Create(IUIDataInfo propertyInfo)
    {
        // Vertical layout is Shrink and horizontal is Fill, so the strip's sizing rules differ by
        // axis.
        Control control = new()
        {
            Name = Name,
            VerticalLayoutMode = LayoutMode.Shrink,
            HorizontalLayoutMode = LayoutMode.Fill,
            LayoutDirection = LayoutDirection.Horizontal,
            TemplateControl = "UI/tabs.xml",
            DataObjectFunc = propertyInfo,
        };

        control.OverrideProperties.Add("Tabs");
        // HeaderName is Name passed through InsertSeparatorBeforeUpper, while Name itself stays
        // unchanged.
        control.SetCustomProperty("HeaderName", StringHelpers.InsertSeparatorBeforeUpper(Name));

        return control;
    }
}
