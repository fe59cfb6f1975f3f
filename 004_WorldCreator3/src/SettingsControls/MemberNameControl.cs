/*
 * Defines a settings control that takes the control built by the base class for a property and
 * appends a toggle button named after the member.
 */
using System.Runtime.CompilerServices;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using App.Controls.Toggle;
using Controls.Base;

namespace SettingsControls
{
    internal class MemberNameControl : BaseControl
    {
        public MemberNameControl([CallerMemberName] string name = null, PropertyChangedType changedType = PropertyChangedType.Nothing) : base(name, changedType, false)
        {
        }

        public override Control Create(IUIDataInfo propertyInfo)
        {
            var control = base.Create(propertyInfo);

            // AddGet adds the toggle to the base control and returns it, so it can be named and
            // refreshed.
            var slider = control.AddGet(new ToggleButton());
            slider.Name = MemberName;
            slider.UpdateControlsUI();

            return control;
        }
    }
}
