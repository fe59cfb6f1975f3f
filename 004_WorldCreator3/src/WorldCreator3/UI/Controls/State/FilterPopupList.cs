/*
 * Builds a searchable popup that lists filter types grouped by category and reports which type the
 * user picks. SetValues fills two lists from the same types: a category column whose per-category
 * subgroups appear beside it on hover, and a flat search list whose labels are prefixed with the
 * category. Typing in the text box runs UpdateFilter, which swaps the category tree for the search
 * list and hides any non-matching entries. Clicking any entry raises OnSelected with its Type and
 * closes the popup. Hovering raises OnHoverEnter/OnHoverLeave. currentSubcontainer is shared by
 * every hover handler, so at most one subgroup is shown at a time.
 */
using System.Numerics;
using System.Reflection;
using TextInput;
using WorldCreator3.Generating.Filter;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util;

namespace WorldCreator3.UI.Controls.State;

public sealed class FilterPopupList : Control
{
    private Control searchElements;
    private Control elements;
    private Control elementContainer;
    private Control currentSubcontainer;
    private TextBox textBox;
    private Control sizeBox;

    public event Action<object> OnSelected;
    public Action<object> OnHoverEnter;
    public Action OnHoverLeave;

    public FilterPopupList()
    {
        LayoutMode = LayoutMode.Shrink;
        LayoutDirection = LayoutDirection.Vertical;
        Margin = new Margin(0, 0, 5, 0);

        TextBox tbox = new TextBox("", "", "");
        tbox.HorizontalLayoutMode = LayoutMode.Absolute;
        tbox.AbsoluteWidth = 180;
        textBox = AddGet(tbox);
        // ClearText must come after textBox is assigned, because it uses it. The change handler is
        // attached afterwards, so this first clear does not go through TextChanged.
        ClearText();
        textBox.AddTextChanged(TextChanged);
        // Focusing the popup moves focus to the text box. This is deferred through the canvas
        // rather than done during the focus event.
        OnFocus += open =>
        {
            open.Canvas.DeferEvent(textBox.Focus);
        };

        elementContainer = AddGet(new Control()
        {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Horizontal
        });

        // This is the category column, with a fixed width of 95. It sits inside the horizontal
        // elementContainer, so a hovered category's subgroup lays out to its right.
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

        // This is the flat list used while a search is typed. It starts disabled, so the category
        // view shows first.
        searchElements = AddGet(new Control());
        searchElements.StyleName = "filter_popup_list";
        searchElements.HorizontalLayoutMode = LayoutMode.Fill;
        searchElements.VerticalLayoutMode = LayoutMode.Shrink;
        searchElements.LayoutDirection = LayoutDirection.Vertical;
        searchElements.Padding = new Margin(0, 2);
        searchElements.Enabled = false;

        // The zero height keeps this box from taking vertical space. Its content-sized width
        // follows the text set at the end of SetValues, which widens the popup to fit the longest
        // labels.
        sizeBox = AddGet(new Control()
        {
            StyleName = "filter_popup_list",
            HorizontalLayoutMode = LayoutMode.Content,
            VerticalLayoutMode = LayoutMode.Absolute,
            AbsoluteHeight = 0,
            Margin = new Margin(10, 0, 10, 0)
        });
    }

    public void ClearText()
    {
        textBox.ReplaceText("", false);
        textBox.Focus();
    }

    private void TextChanged(string oldtext, string newtext, bool changedbyuser)
    {
        UpdateFilter(newtext);
    }

    /// <summary>
    /// A trimmed, non-empty query hides the category tree and shows only search entries whose text
    /// contains the query, ignoring case. For example, "riv" keeps "Terrain:Rivers". An empty or
    /// all-space query restores the tree.
    /// </summary>
    private void UpdateFilter(string text)
    {
        string txt = text.Trim();
        if (!string.IsNullOrWhiteSpace(txt))
        {
            elementContainer.Enabled = false;
            searchElements.Enabled = true;

            foreach (Control control in searchElements)
            {
                control.Enabled = control.Text.Contains(txt, StringComparison.InvariantCultureIgnoreCase);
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
    /// Both lists are cleared first, so repeated calls replace the entries rather than append.
    /// Types without a FilterAttribute are skipped, though they stay in Values. width tracks the
    /// longest category label and seswidth the longest element name, both for sizeBox.
    /// </summary>
    public void SetValues(IEnumerable<Type> values, Func<object, string> nameConverter = null)
    {
        searchElements.ClearAndDelete();
        elements.ClearAndDelete();
        Values = values.ToArray();

        string width = "";
        string seswidth = "";

        foreach (Type type in Values)
        {
            FilterAttribute attribute = type.GetCustomAttribute<FilterAttribute>();
            if (attribute == null) continue;

            string name;
            if (nameConverter != null) name = nameConverter(type);
            else name = type.ToString();
            if (name.Length > seswidth.Length) seswidth = name;

            // Categories are found by the Tag set below, so each category gets one group no matter
            // how many types share it.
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

                if (catgroup.Text.Length > width.Length) width = catgroup.Text;

                Control subcontrol = new Control()
                {
                    StyleName = "popuplist_filter_subgroup",
                    HorizontalLayoutMode = LayoutMode.Fill,
                    VerticalLayoutMode = LayoutMode.Shrink,
                    LayoutDirection = LayoutDirection.Vertical,
                    Padding = new Margin(0, 2),
                    HorizontalAlignment = 1
                };

                // The subgroup is not added to the tree here. It is kept on the group control and
                // attached only while its category is hovered.
                catgroup.SetCustomProperty("popuplist_subgroup", subcontrol);

                // This swaps in this category's subgroup. The top margin aligns it with the
                // hovered row: a row 40 below the column's top gives a margin of 38.
                catgroup.OnMouseEnter += (c, _) =>
                {
                    if (currentSubcontainer != null) elementContainer.Remove(currentSubcontainer);
                    currentSubcontainer = subcontrol;

                    elementContainer.Add(subcontrol);

                    float offsetY = catgroup.GlobalBounds.Top - catgroup.Parent.GlobalBounds.Top;
                    subcontrol.Margin = new Margin(0, offsetY-2, 0, 0);
                };
                subcontrol.OnMouseLeave += (c, _) => OnHoverLeave?.Invoke();
            }

            // Each type gets two entries: one in the search list, labelled "Category:name", and
            // one in its category subgroup, labelled with just the name. Both carry the Type as
            // Tag.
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
                element.OnMouseEnter += (c, _) =>
                {
                    OnHoverEnter?.Invoke(c.Tag);
                };
            }
        }

        // This joins the longest category label and the longest plain name, with dots between, so
        // the sizing box spans both columns. The search list's category prefix is not counted.
        sizeBox.Text = width + "....................." + seswidth;
    }

    /// <summary>
    /// The mouse event is consumed here. Selection and closing run later on the canvas, using the
    /// canvas captured at click time. ShowPopup(null) closes the popup after OnSelected receives
    /// the Type from the entry's Tag.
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
