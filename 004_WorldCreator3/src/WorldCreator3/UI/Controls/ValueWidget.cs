using System;

namespace WorldCreator3.UI.Controls;

/// <summary>
/// A control that shows and edits one value. The attached data is read on UpdateControlsUI, and a
/// value the user chooses goes to the attached update action.
/// </summary>
internal abstract class ValueWidget<T> : Control
{
    private T value;
    private Func<T> data;
    private Action<object> update;

    public T Value
    {
        get => value;
        set
        {
            this.value = value;
            ShowValue(value);
        }
    }

    public void AttachData(Func<T> data)
    {
        this.data = data;
        UpdateUI();
    }

    public void AttachUpdateAction(Action<object> update) => this.update = update;

    protected override void UpdateUI()
    {
        if (data != null) Value = data();
    }

    /// <summary>
    /// For subclasses: the user chose newValue.
    /// </summary>
    protected void Choose(T newValue)
    {
        Value = newValue;
        update?.Invoke(newValue);
    }

    protected abstract void ShowValue(T value);
}
