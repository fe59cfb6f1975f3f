namespace Controls.SettingRows;

using System.Runtime.CompilerServices;
using Controls.Base;
using WorldCreator3.Settings;
using WorldCreator3.UI;

/// <summary>
/// Edits a string property in a text box; the box's text state writes each edit back.
/// </summary>
internal class TextBoxControlAttribute : BaseControl
{
    public TextBoxControlAttribute([CallerMemberName] string name = null!, bool editable = false) : base(name, PropertyChangedType.Nothing, editable)
    {

    }

    public override Control Create(IUIDataInfo propertyInfo)
    {
        Control control = base.Create(propertyInfo);
        // Read by the text state when the box is added, so it is set first.
        control.SetCustomProperty("updateValue", true);
        control.Add(new Control() { TemplateControl = "textbox" });
        return control;
    }
}

/// <summary>
/// A text setting, such as the file name suffixes of a texture import pattern.
/// </summary>
internal class SettingAttribute([CallerMemberName] string name = null!, bool editable = false) : TextBoxControlAttribute(name, editable)
{
}
