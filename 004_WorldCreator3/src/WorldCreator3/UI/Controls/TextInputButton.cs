using System;
using TextInput;

namespace WorldCreator3.UI.Controls;

/// <summary>
/// A button that turns into a text box when clicked. Enter hands the typed name to the action if
/// the validator accepts it and turns the box back into the button.
/// </summary>
internal class TextInputButton : Control
{
    private readonly Control button;
    private readonly TextBox input;
    private readonly Func<string, bool> validate;
    private Action<string> action;

    public TextInputButton(string text, Func<string, bool> validate)
    {
        this.validate = validate;
        HorizontalLayoutMode = LayoutMode.Fill;
        VerticalLayoutMode = LayoutMode.Shrink;
        button = AddGet(new Control { Text = text, StyleName = "small-button-text", HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Content });
        input = AddGet(new TextBox { HorizontalLayoutMode = LayoutMode.Fill, Enabled = false });
        button.OnClick += (c, e) => SetEditing(true);
        input.AddEnterPressed(Confirm);
    }

    /// <summary>
    /// Sets the action that receives an accepted name.
    /// </summary>
    public void SetAction(Action<string> action) => this.action = action;

    /// <summary>
    /// Shows the empty, focused text box (true) or the button (false).
    /// </summary>
    public void SetEditing(bool editing)
    {
        button.Enabled = !editing;
        input.Enabled = editing;
        if (!editing) return;
        input.ReplaceText("", false);
        input.Focus();
    }

    private void Confirm(string name)
    {
        if (validate != null && !validate(name)) return;
        SetEditing(false);
        action?.Invoke(name);
    }
}
