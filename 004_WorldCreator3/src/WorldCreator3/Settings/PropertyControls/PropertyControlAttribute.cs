/*
 * Builds a plain "propertycontrol" from the "settingscontrolpropertycontrol" template, keeps its
 * layout over the template's, and binds it to the data info. The member name and change type go to
 * ControlAttribute for the display-name lookup.
 */
using WorldCreator3.Settings;

namespace WorldCreator3.Settings.PropertyControls
{
    /// <summary>
    /// Create custom control for this member type
    /// </summary>
    internal class PropertyControlAttribute : WorldCreator3.Settings.Attributes.ControlAttribute
    {
        public PropertyControlAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing) : base(name, propertyChangedType)
        {
        }
        

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            // The name is fixed, so every control this attribute creates is named
            // "propertycontrol".
            UI.Control control = new UI.Control()
            {
                Name = "propertycontrol",
                TemplateControl = "settingscontrolpropertycontrol",
            };

            control.OverrideProperties.Add("Layout");


            control.DataObjectFunc = propertyInfo;


            return control;
        }
    }
}
