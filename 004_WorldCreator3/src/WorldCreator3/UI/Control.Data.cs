using WorldCreator3.Settings;

namespace WorldCreator3.UI;

public partial class Control
{
    /// <summary>
    /// Binding to the data that this control and its state show and edit.
    /// </summary>
    public IUIDataInfo DataObjectFunc { get; set; }

    /// <summary>
    /// DataObjectFunc of this control or, with inherit, of its nearest ancestor that has one.
    /// </summary>
    public IUIDataInfo GetFirstDataFunction(bool inherit = true)
    {
        for (Control c = this; c != null; c = inherit ? c.Parent : null)
            if (c.DataObjectFunc != null) return c.DataObjectFunc;
        return null;
    }
}
