/*
 * Shows the values of an enum, or the elements of an array, as a grid of fixed-size cells inside
 * the bound control, each labelled by its display string and tagged with its value. Setting
 * ElementWidth, ElementHeight or RowElements reruns Refresh, which rebuilds the grid from the
 * first data function. Clicking a cell or scrolling over the control changes the selection. The
 * new selection restyles every cell, giving SelectionStyle to the match and ElementStyle to the
 * rest, and writes the value back through the first data function.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using EnumMapping;
using TextConverterRangeEditors;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State
{
    [Annotations.Label("enumgrid")]
    public class EnumGridState : ControlState
    {
        /// <summary>
        /// Both styles are read only when cells are built or restyled, so changing them does not
        /// rebuild the grid.
        /// </summary>
        [UIEditorAttributeString] public string SelectionStyle { get; set; }

        [UIEditorAttributeString] public string ElementStyle { get; set; }

        [FloatRangeEditor(0f, 1000f)]
        public float ElementWidth
        {
            get => elementWidth;
            set
            {
                elementWidth = value;
                Refresh();
            }
        }
        [FloatRangeEditor(0f, 1000f)]
        public float ElementHeight
        {
            get => elementHeight;
            set
            {
                elementHeight = value;
                Refresh();
            }
        }
        [FloatRangeEditor(1f, 1000f)]
        public float RowElements
        {
            get => rowElements;
            set
            {
                rowElements = value;
                Refresh();
            }
        }

        private string backgroundName;

        private float elementWidth;
        private float elementHeight;
        private float rowElements;

        /// <summary>
        /// Holds the values in cell order; scrolling indexes into this list, and each rebuild
        /// clears it.
        /// </summary>
        private readonly List<object> elements;

        private Control background;

        private object selectedItem;

        public EnumGridState()
        {
            // Defaults to one per row, so the modulo in SetValues has a non-zero divisor before
            // RowElements is set.
            rowElements = 1;
            elements = new List<object>();
        }

        public override void SetControl(Control control)
        {
            if (this.control == control) return; //Same Control
            this.control = control;
            // The bound control itself holds the rows, and all of its children are deleted on each
            // rebuild.
            background = control;
            // Scrolling is hooked once at binding, not in Refresh, so rebuilds do not add more
            // handlers.
            background.OnScroll += BackgroundScroll;
            Refresh();
        }

        private void ElementsOnSelected(object obj)
        {
            SetSelection(obj, true);
        }

        public override void Refresh()
        {
            Release();
            UpdateUI();
        }

        private void BackgroundScroll(Control arg1, InputEvent arg2)
        {
            // There is nothing to step through when no cells exist or nothing is selected.
            if (elements.Count == 0 || selectedItem == null) return;
            var selectedIndex = elements.IndexOf(selectedItem);
            // A positive scroll moves back one cell and a negative scroll forward one; zero keeps
            // the position.
            selectedIndex -= MathF.Sign(arg2.Scroll);
            SetSelection(elements[IntExtensions.Wrap(selectedIndex, 0, elements.Count)], true);
        }

        private void SetValues(IEnumerable<object> values)
        {
            // The float is truncated, so 3.7 gives 3 per row; a "rowelements" int custom property
            // overrides it.
            int rowElems = (int) RowElements;
            if (control.GetCustomProperty("rowelements", true) is int rowElem) rowElems = rowElem;
            elements.Clear();
            elements.AddRange(values);

            background.ClearAndDelete();
            int i = 0;
            Control grid = null;
            foreach (var elem in elements)
            {
                // Starts a new horizontal row every rowElems cells; for example, 5 values at 2 per
                // row give rows of 2, 2 and 1.
                if (i++ % rowElems == 0) grid = background.AddGet<Control>(new Control()
                {
                    LayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Horizontal
                });
                var rowElement = grid.AddGet<Control>(new Control()
                {
                    LayoutMode = LayoutMode.Absolute, AbsoluteWidth = ElementWidth, AbsoluteHeight = ElementHeight,
                    StyleName = ElementStyle,
                    Text = MappingExtensions.ToDisplayString(elem),
                    Tag = elem
                });
                // The foreach variable is fresh on each pass, so each cell's handler selects its
                // own value.
                rowElement.OnMouseDown += (c, e) => ElementsOnSelected(elem);
            }
        }

        private void SetSelection(object obj, bool recordAction)
        {
            // The == here compares object references, so only the same boxed instance
            // short-circuits; equal enum values boxed separately still trigger a restyle.
            if (selectedItem == obj) return;
            selectedItem = obj;
            foreach (var gridControl in background)
            {
                foreach (var elementControl in gridControl)
                {
                    // Equals compares boxed enum values by value, so the cell tagged with the
                    // matching value is highlighted.
                    if (selectedItem.Equals(elementControl.Tag)) elementControl.StyleName = SelectionStyle;
                    else elementControl.StyleName = ElementStyle;
                }
            }

            UpdateData(recordAction);
        }

        public override void Release()
        {
        }

        public override void UpdateUI()
        {
            var dataInfo = control?.GetFirstDataFunction();
            if (dataInfo?.Type != null)
            {
                if (dataInfo.Type.IsEnum)
                {
                    var values = Enum.GetValues(dataInfo.Type).Cast<object>();
                    SetValues(values);
                    SetSelection(dataInfo.GetData(), false);
                }
                else if (dataInfo.Type.IsArray)
                {
                    // Array elements become cells, but no initial selection is set in this case.
                    SetValues((dataInfo.GetData() as IEnumerable)?.Cast<object>());
                }
            }
        }

        public override void UpdateData(bool recordAction)
        {
            // Clicks and scrolls pass true for recordAction, while the sync from UpdateUI passes
            // false.
            control.GetFirstDataFunction().SetData(selectedItem, recordAction);
        }
    }
}
