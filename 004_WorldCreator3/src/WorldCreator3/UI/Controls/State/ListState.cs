/*
 * Shows an IList from the control's data function as one child control per item inside a named
 * container. Each child is bound to its item and built from ItemTemplate. A named add button
 * toggles a popup on the overlay layer. Clicking a popup entry whose Tag is a Type creates an
 * instance of that type, appends it to the list and rebuilds the children. Setting any of the
 * three names re-runs Refresh, which looks the named controls up again.
 */
using System.Collections;
using Annotations;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.UI.Controls.State;

[Label("list")]
public class ListState : ControlState
{
    string? addButtonName;
    string? containerName;
    string? itemTemplate;
    
    /// <summary>
    /// Popup shown on the overlay layer; each entry keeps its value in Tag for SetSelection.
    /// </summary>
    Control elements;
    Control? addButton;
    Control? container;
    /// <summary>
    /// Last list read from the data function; it is kept when a later read does not yield an IList.
    /// </summary>
    IList? value = null;

    [UIEditorAttributeString()]
    public string? AddButton
    {
        get => addButtonName;
        set
        {
            addButtonName = value;
            Refresh();
        }
    }
    [UIEditorAttributeString()]
    public string? Container
    {
        get => containerName;
        set
        {
            containerName = value;
            Refresh();
        }
    }

    [UIEditorAttributeString()]
    public string? ItemTemplate
    {
        get => itemTemplate;
        set
        {
            itemTemplate = value;
            Refresh();
        }
    }

    public ListState()
    {
        elements = new Control();
        value = null;
    }

    public override void SetControl(Control control)
    {
        if (this.control == control) return;
        if (this.control != null) throw new NotSupportedException();
        this.control = control;
        Refresh();
    }

    /// <summary>
    /// Detaches the old add button before looking up both named descendants again, so a renamed
    /// button does not keep its handler.
    /// </summary>
    public override void Refresh()
    {
        Release();
        addButton = control?.FindControl(c => c.Name == addButtonName, true, true);
        container = control?.FindControl(c => c.Name == containerName, true, true);
        if (addButton != null)
        {
            addButton.OnClick += Add;
        }
        UpdateUI();
    }

    /// <summary>
    /// Takes the popup off its parent and deletes its entries, then unhooks the add button.
    /// </summary>
    public override void Release()
    {
        elements?.Remove();
        elements?.ClearAndDelete();
        if (addButton != null)
        {
            addButton.OnClick -= Add;
        }
    }

    /// <summary>
    /// Every call deletes and rebuilds all item children from the current list.
    /// </summary>
    public override void UpdateUI()
    {
        var val = control?.GetFirstDataFunction(true)?.GetData() as IList;
        if (val != null) value = val;

        container?.ClearAndDelete();
        if (value != null && container != null)
        {
            foreach (var itm in value)
            {
                var child = container.AddGet(new Control());
                // The item is bound before the template, whose state reads it.
                child.DataObjectFunc = new UIPropertyInfo(() => itm);
                child.TemplateControl = itemTemplate;
            }
        }
    }

    public override void UpdateData(bool recordAction)
    {

    }

    /// <summary>
    /// Fills the popup with one clickable entry per value, labelled with its string form.
    /// </summary>
    void SetValues(IEnumerable<object> values)
    {
        elements.ClearAndDelete();
        foreach (var value in values)
        {
            var c = elements.AddGet(new Control()
            {
                StyleName = "listElement", LayoutMode = LayoutMode.Content, Text = value.ToString(), HorizontalAlignment = 0,
                Tag = value
            });
            c.OnClick += ElementClick;
        }
    }

    private void ElementClick(Control arg1, InputEvent arg2)
    {
        SetSelection(arg1);
        // The popup is closed through DeferEvent rather than directly inside the click handler.
        control.Canvas.DeferEvent(() => control.Canvas.Remove(elements, UILayer.Overlay));
    }

    /// <summary>
    /// Only entries tagged with a Type act. A new instance is made with the type's parameterless
    /// constructor, appended to the bound list, and the children are then rebuilt.
    /// </summary>
    void SetSelection(Control? c)
    {
        if (c?.Tag is Type t)
        {
            var val = control?.GetFirstDataFunction(true)?.GetData() as IList;
            if (val != null)
            {
                val.Add(Activator.CreateInstance(t)!);
                UpdateUI();
            }
        }
    }

    /// <summary>
    /// Toggles the popup; when it opens, it is placed at the control's bottom-left corner and given
    /// the control's width.
    /// </summary>
    private void Add(Control c, InputEvent e)
    {
        if (control.Canvas.Contains(elements, UILayer.Overlay)) control.Canvas.Remove(elements, UILayer.Overlay);
        else
        {
            elements.Margin = new Margin(control.GlobalBounds.Left, control.GlobalBounds.Bottom, 0, 0);
            elements.AbsoluteWidth = control.GlobalBounds.Width;
            control.Canvas.Add(elements, UILayer.Overlay);
        }
    
        UpdateData(true);
    }
}
