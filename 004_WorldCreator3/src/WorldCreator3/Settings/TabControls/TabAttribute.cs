/*
 * Builds a single tab as a new control named after the attribute's member. It uses the
 * UI/tabortab.xml template, is bound to the given data info, and marks Header as an overridden
 * property.
 */
namespace WorldCreator3.Settings.TabControls;

using System.Runtime.CompilerServices;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;

[AttributeUsage(AttributeTargets.All)]
internal class TabAttribute : ControlAttribute
{
    public TabAttribute([CallerMemberName] string name = null!) : base(name, PropertyChangedType.Nothing, -1)
    {

    }

    public override ControlAttributeType AttributeType => ControlAttributeType.Tab;

    public override Control Create(IUIDataInfo propertyInfo)
    {
        // Unlike the BaseControl subclasses, this does not call base.Create; every property comes
        // from this initializer.
        Control control = new()
        {
            Name = Name,
            TemplateControl = "UI/tabortab.xml",
            DataObjectFunc = propertyInfo,
        };

        control.OverrideProperties.Add("Header");

        return control;
    }
}
