/*
 * Runs a static method stored in a clicked control's Tag.
 */
using System.Reflection;
using Annotations;

namespace WorldCreator3.UI.Controls.State;

[LabelAttribute("button")]
public class ButtonState : ControlState
{
    #region Control overrides

    public ButtonState()
    { }

    public override void SetControl(Control control)
    {
        if(this.control == control)
            return;

        this.control = control;

        this.control.OnClick += Click;
        
        Refresh();
    }

    private void Click(Control? arg1, InputEvent arg2)
    {
        // A MethodInfo Tag is invoked with no target and no arguments, so it must be static and
        // parameterless; any other Tag makes the click do nothing. The call goes through the
        // canvas's DeferEvent instead of running inside the click handler.
        if(arg1!.Tag is MethodInfo mi)
        {
            control!.Canvas.DeferEvent(() =>
            {
                mi.Invoke(null, null);
            });
        }
    }

    public override void Refresh()
    {
        Release();

        UpdateUI();
    }

    public override void Release()
    {
    }

    public override void UpdateUI()
    {

    }

    public override void UpdateData(bool recordAction)
    {

    }
    #endregion
}
