/*
 * Shows the draw elements of one named style from a UI skin in a list box, inside a fixed-width
 * (450) column that fills its parent vertically. SetSkin and Select each store their value and
 * then reload the list from the skin's style of that name. Creating, removing or changing an entry
 * in the list refreshes the skin's links and then reports the element name through StyleChanged.
 */
using System;
using System.Collections.Generic;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;

namespace SkinStyleEditor
{
    class SkinStylePanel : Control
    {
        UISkin skin;
        string styleName;
        UIStyle style;
        Control editorPanel;
        List<ComboBoxEdit> comboBoxes;
        ListBox elementList;
        /// <summary>
        /// Gets the element name from each create, remove or change event in the list; it is
        /// skipped when null.
        /// </summary>
        public Action<string> StyleChanged;
        public SkinStylePanel()
        {
            styleName = "";
            comboBoxes = new List<ComboBoxEdit>();
            HorizontalLayoutMode = LayoutMode.Absolute;
            VerticalLayoutMode = LayoutMode.Fill;
            AbsoluteWidth = 450;
            LayoutDirection = LayoutDirection.Vertical;
            Margin = new Margin(0, 4f);
            Control container = AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
                Padding = new Margin(4f),
            });
            elementList = container.AddGet(new ListBox());
            elementList.OnElementCreated += OnElementCreated;
            elementList.OnElementRemoved += OnElementRemoved;
            elementList.OnElementChanged += OnElementChanged;
        }
        void OnElementChanged(string a, int b)
        {
            // Links are refreshed before StyleChanged runs, so listeners see the updated skin.
            skin?.RefreshLinks();
            StyleChanged?.Invoke(a);
        }
        void OnElementCreated(string a)
        {
            skin?.RefreshLinks();
            StyleChanged?.Invoke(a);
        }
        void OnElementRemoved(string a)
        {
            skin?.RefreshLinks();
            StyleChanged?.Invoke(a);
        }
        IEnumerable<string> GetDrawElementNames()
        {
            return skin.DrawElements.Keys;
        }
        void RefreshElements()
        {
            // An unknown style name returns early, so the list keeps whatever it last showed.
            if (!skin.Styles.TryGetValue(styleName, out style)) return;
            elementList.Set(style.DrawElements);
        }
        /// <summary>
        /// The stored style name is looked up again in the new skin.
        /// </summary>
        public void SetSkin(UISkin UISkin)
        {
            skin = UISkin;
            RefreshElements();
        }
        /// <summary>
        /// SetSkin must have been called first, because RefreshElements reads skin without a null
        /// check.
        /// </summary>
        public void Select(string name)
        {
            styleName = name;
            RefreshElements();
        }
    }
}
