/*
 * Extends the base control by appending a TexturePicker2 to the control the base builds. The
 * member name and change type pass straight through, and the third base argument is always false.
 */
namespace WorldCreator3.Settings.AddedControls;

using System.Runtime.CompilerServices;
using App.Controls.TexturePicker;
using Controls.Base;
using WorldCreator3.UI;

internal class AddedControlAttribute : BaseControl
{
    public AddedControlAttribute([CallerMemberName] string name = null!, PropertyChangedType type = PropertyChangedType.Nothing) : base(name, type, false)
    {

    }

    public override Control Create(IUIDataInfo propertyInfo)
    {
        Control control = base.Create(propertyInfo);

        control.Add(new TexturePicker2());

        return control;
    }
}
