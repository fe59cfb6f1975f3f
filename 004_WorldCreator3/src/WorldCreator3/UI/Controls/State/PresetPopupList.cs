/*
 * Builds a searchable popup that lists preset types grouped by category and reports which type the
 * user picks. SetValues fills a category column, whose subgroups appear to its right on hover, and
 * a flat search list whose labels carry the category as a prefix. Text changes reported by
 * textState run UpdateFilter, which switches between the two views. A click raises OnSelected with
 * the entry's Type and then closes the popup. The hover handlers share currentSubcontainer, so
 * only one subgroup is attached at a time.
 */
using System.Numerics;
using System.Reflection;
using TextInput;
using WorldCreator3.Generating.Filter;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util;

namespace WorldCreator3.UI.Controls.State;

public sealed class PresetPopupList : Control
{
    private Control searchElements;
    private Control elements;
    private Control elementContainer;
    private Control currentSubcontainer;
    private TextState textState;

    public event Action<object> OnSelected;
    public Action<object> OnHoverEnter;
    public Action OnHoverLeave;

    public PresetPopupList()
    {
        LayoutMode = LayoutMode.Shrink;
        LayoutDirection = LayoutDirection.Vertical;

        // The input box has a fixed 230 by 25 size and no margin.
        TextBox bsospe = new("", "", "")
        {
            HorizontalLayoutMode=LayoutMode.Absolute,
            VerticalLayoutMode=LayoutMode.Absolute,
            AbsoluteWidth=230,
            AbsoluteHeight=25,
            Margin=default
        };

        TextBox tbox = AddGet(bsospe);
        // This starts from empty text with the cursor at the origin. TextChanged is attached
        // afterwards, so later edits re-run UpdateFilter.
        textState.SetText("", false);
        textState.SetCursor(new Vector2(0, 0));
        textState.OnTextChanged += TextChanged;

        elementContainer = AddGet(new Control()
        {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Horizontal
        });

        // This is the category column, 95 wide. The horizontal elementContainer places the hovered
        // subgroup beside it.
        elements = new()
        {
            StyleName = "filter_popup_list",
            HorizontalLayoutMode = LayoutMode.Absolute,
            AbsoluteWidth = 95,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical,
            Padding = new Margin(0, 2)
        };
        elementContainer.Add(elements);

        // This search list stays disabled until UpdateFilter sees a non-empty query.
        searchElements = AddGet(new Control());
        searchElements.StyleName = "filter_popup_list";
        searchElements.HorizontalLayoutMode = LayoutMode.Fill;
        searchElements.VerticalLayoutMode = LayoutMode.Shrink;
        searchElements.LayoutDirection = LayoutDirection.Vertical;
        searchElements.Padding = new Margin(0, 2);
        searchElements.Enabled = false;
    }

    /// <summary>
    /// Both steps are skipped when textState is null.
    /// </summary>
    public void ClearText()
    {
        textState?.SetText("", false);
        textState?.GetControl().Focus();
    }

    private void TextChanged(string oldtext, string newtext, bool changedbyuser)
    {
        UpdateFilter();
    }

    /// <summary>
    /// This reads the current text from textState rather than from the change arguments. A trimmed,
    /// non-empty filter shows only search entries containing it, ignoring case. For example, "lake"
    /// keeps "Water:Lakes". An empty filter brings the category tree back.
    /// </summary>
    private void UpdateFilter()
    {
        string filter = textState.GetText().Trim();
        if (!string.IsNullOrWhiteSpace(filter))
        {
            elementContainer.Enabled = false;
            searchElements.Enabled = true;

            foreach (Control control in searchElements)
            {
                control.Enabled = control.Text.Contains(filter, StringComparison.InvariantCultureIgnoreCase);
            }
        }
        else
        {
            elementContainer.Enabled = true;
            searchElements.Enabled = false;
        }
    }

    public Type[] Values { get; private set; }

    /// <summary>
    /// Any previous entries are deleted before the new types are added. The display name is
    /// computed before the FilterAttribute check, so nameConverter also runs for types that are
    /// then skipped.
    /// </summary>
    public void SetValues(IEnumerable<Type> values, Func<object, string> nameConverter = null)
    {
        searchElements.ClearAndDelete();
        elements.ClearAndDelete();
        Values = values.ToArray();

        foreach (Type type in Values)
        {
            string name;
            if (nameConverter != null) name = nameConverter(type);
            else name = type.ToString();

            FilterAttribute attribute = type.GetCustomAttribute<FilterAttribute>();
            if (attribute == null) continue;

            // Groups are matched on their FilterCategory Tag, so types that share a category share
            // one group.
            Control catgroup = elements.FindControl(control => (FilterCategory)control.Tag == attribute.Category);
            if (catgroup == null)
            {
                catgroup = elements.AddGet(new Control()
                {
                    StyleName = "popuplist_filter_group",
                    HorizontalLayoutMode = LayoutMode.Fill,
                    VerticalLayoutMode = LayoutMode.Content,
                    Text = Localization.Get("filter.category." + attribute.Category.ToString()),
                    Selectable = true,
                    Tag = attribute.Category
                });

                Control subcontrol = new Control()
                {
                    StyleName = "popuplist_filter_subgroup",
                    HorizontalLayoutMode = LayoutMode.Fill,
                    VerticalLayoutMode = LayoutMode.Shrink,
                    LayoutDirection = LayoutDirection.Vertical,
                    Padding = new Margin(0, 2),
                    HorizontalAlignment = 1
                };

                // The subgroup is stored on its group and only added to elementContainer when that
                // group is hovered.
                catgroup.SetCustomProperty("popuplist_subgroup", subcontrol);

                // This replaces the previously shown subgroup with this one. The margin of offsetY
                // - 2 lines it up with the hovered row, for example a row 20 down gives a margin
                // of 18.
                catgroup.OnMouseEnter += (c, _) =>
                {
                    if (currentSubcontainer != null) elementContainer.Remove(currentSubcontainer);
                    currentSubcontainer = subcontrol;

                    elementContainer.Add(subcontrol);

                    float offsetY = catgroup.GlobalBounds.Top - catgroup.Parent.GlobalBounds.Top;
                    subcontrol.Margin = new Margin(0, offsetY - 2, 0, 0);
                };
                subcontrol.OnMouseLeave += (c, _) => OnHoverLeave?.Invoke();
            }

            // Each type is added twice: to the search list as "Category:name" and to its subgroup
            // as the bare name. Both entries carry the Type in Tag.
            foreach (var elementgroup in new Control[] { searchElements, (Control)catgroup.GetCustomProperty("popuplist_subgroup", true) })
            {
                Control element = elementgroup.AddGet(new Control()
                {
                    StyleName = "popuplist_filter_element",
                    HorizontalLayoutMode = LayoutMode.Fill,
                    VerticalLayoutMode = LayoutMode.Content,
                    Text = elementgroup == searchElements ? Localization.Get("filter.category." + attribute.Category.ToString()) + ":" + name : name,
                    Selectable = true,
                    Tag = type
                });

                element.OnMouseDown += ElementClick;
                element.OnMouseEnter += (Control c, InputEvent _) =>
                {
                    OnHoverEnter?.Invoke(c.Tag);
                };
            }
        }
    }

    /// <summary>
    /// This consumes the mouse event and defers the work. The deferred step raises OnSelected with
    /// the entry's Type, then closes the popup through the canvas captured at click time.
    /// </summary>
    private void ElementClick(Control arg1, InputEvent arg2)
    {
        arg2.Use();
        arg2.Delete();
        UICanvas open = Canvas;
        Canvas.DeferEvent(() =>
        {
            OnSelected?.Invoke(arg1.Tag);
            open?.ShowPopup(null);
        });
    }
}
