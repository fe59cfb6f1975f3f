using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Numerics;
using WorldCreator3.Core.Types;
using WorldCreator3.UI.Editor;
using WorldCreator3.Util;
using WorldCreator3.Properties;
using System.Linq;

namespace WorldCreator3.UI.Controls.State
{
    /// <summary>
    ///     A toggle element which displays possible options in a popup when clicked
    /// </summary>
    public class PopupList : Control
    {
        /// <summary>
        ///     The control containing all possible option labels
        /// </summary>
        Control elements;

        /// <summary>
        ///     Create a new <see cref="PopupList" />
        /// </summary>
        public PopupList()
        {
            LayoutMode = LayoutMode.Shrink;
            elements = new Control();
            elements.StyleName = "baser";
            elements.HorizontalLayoutMode = LayoutMode.Shrink;
            elements.VerticalLayoutMode = LayoutMode.Shrink;
            elements.LayoutDirection = LayoutDirection.Vertical;
            elements.Padding = new Margin(0, 2);
            Add(elements);
        }

        /// <summary>
        ///     All values that can currently be used
        /// </summary>
        public object[] Values { get; private set; }

        /// <summary>
        ///     Set values that can be selected (also updates the control)
        /// </summary>
        /// <param name="values">The values</param>
        public void SetValues(IEnumerable<object> values, Func<object, string> nameConverter = null, bool sort = true)
        {
            elements.ClearAndDelete();
            // The sequence is enumerated once and kept as an array.
            Values = values.ToArray();
            if (sort)
                Array.Sort(Values, (v0, v1) => String.Compare(GetName(v0), GetName(v1), StringComparison.CurrentCulture));
            foreach (var item in Values)
            {
                string t;
                // Without a converter, ToString is used, so items must not be null.
                if (nameConverter != null)
                    t = nameConverter(item);
                else
                    t = item.ToString();
                var tc = elements.AddGet<Control>(new Control() { StyleName = "base", LayoutMode = LayoutMode.Content, Text = t, HorizontalAlignment = 0, Selectable = true, Tag = item });

                tc.OnMouseDown += ElementClick;
            }

            // Uses the same rule as the label text, so the sort key always equals the shown name.
            string GetName(object o) => nameConverter == null ? o.ToString() : nameConverter(o);
        }

        private void ElementClick(Control arg1, InputEvent arg2)
        {
            // Consumes the press, then raises OnSelected with the item and closes the popup after
            // the current event.
            arg2.Use();
            arg2.Delete();
            Canvas.DeferEvent(() =>
            {
                OnSelected?.Invoke((arg1).Tag);
                Canvas.ShowPopup(null, null);
            });
        }

        public event Action<object> OnSelected;
    }
}
