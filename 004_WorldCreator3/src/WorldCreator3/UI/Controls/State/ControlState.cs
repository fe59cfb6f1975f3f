/*
 * Abstract base for UI states bound to one Control: subclasses set the control, refresh or release
 * it, and sync its UI and data.
 */
using WorldCreator3.Settings;

namespace WorldCreator3.UI.Controls.State;

public abstract class ControlState
{
    protected Control control;
    public abstract void SetControl(Control control);

    public abstract void Refresh();

    public abstract void Release();

    public abstract void UpdateUI();

    public abstract void UpdateData(bool recordAction);

    public Control GetControl()
    {
        return control;
    }
}
