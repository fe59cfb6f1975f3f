/*
 * Takes the control built by BaseControl and appends a "childcontrol" built from the
 * "settingscontrolchild" template, with its own layout kept over the template's.
 */
using Controls.Base;
using WorldCreator3.Settings;

namespace WorldCreator3.Settings.ChildControls
{
    internal class ChildControlAttribute : BaseControl
    {
        public ChildControlAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing, bool labelEnabled = true) : base(name, propertyChangedType, false)
        {
            // labelEnabled controls only AllowReset.
            AllowReset = labelEnabled;
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            UI.Control control = base.Create(propertyInfo);

            UI.Control child = control.AddGet(new UI.Control()
            {
                Name = "childcontrol",
                TemplateControl = "settingscontrolchild",
            });
            child.OverrideProperties.Add("Layout");

            // Returns the outer control, not the appended child.
            return control;
        }
    }
}
