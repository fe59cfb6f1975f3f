/*
 * Keeps a tab view's toggle buttons in step with its list of tab controls. Each change to the
 * bound control, either name or the tab list calls Refresh, which looks up the named tab list and
 * container among the control's descendants, empties the tab list and adds one toggle button per
 * tab, tagged "ForTab" with that tab's "Tab" property. SetControl must run before AddTab, since it
 * creates the list.
 */
using System;
using System.Collections.Generic;
using Annotations;

namespace WorldCreator3.UI.Controls.State;

[Label("tabview")]
public class TabViewState : ControlState
{
    private string? tabListName;
    private string? containerName;

    private Control? tabList;
    private Control? container;

    public List<Control> TabControls
    {
        get;
        set;
    }

    public TabViewState()
    {
    }

    [UIEditorAttributeString(null)]
    public string? TabList
    {
        get => tabListName;
        set
        {
            tabListName = value;
            Refresh();
        }
    }

    [UIEditorAttributeString(null)]
    public string? Container
    {
        get => containerName;
        set
        {
            containerName = value;
            Refresh();
        }
    }

    public void AddTab(Control c)
    {
        TabControls.Add(c);
        Refresh();
    }

    public override void SetControl(Control? control)
    {
        if (this.control == control) return;
        // Binding happens once: passing the same control again is a no-op, while a different one
        // is rejected.
        if (this.control != null) throw new NotSupportedException();
        this.control = control;
        TabControls = new List<Control>();
        Refresh();
    }

    public override void Refresh()
    {
        // Empties the tab list found last time before the lookup replaces it, so repeated
        // refreshes don't stack duplicate buttons.
        Release();
        tabList = control?.FindControl(c => c.Name == tabListName, true, true);
        container = control?.FindControl(c => c.Name == containerName, true, true);

        // The list is null until SetControl, so names set earlier skip the button step.
        if (TabControls != null)
            foreach (var p in TabControls)
                tabList?.AddGet(new Control { TemplateControl = "UIToggleButtonTemplate" }).SetCustomProperty("ForTab", p.GetCustomProperty("Tab", true));

        UpdateUI();
    }

    public override void Release() => tabList?.ClearAndDelete();

    public override void UpdateUI()
    {
    }

    public override void UpdateData(bool recordAction)
    {
    }
}
