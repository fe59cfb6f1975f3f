/*
 * A list control that shows one selectable entry per string from a supplied function, with a
 * matching name label for each entry held in a second container. Entry i and label i always come
 * from the same string, so filtering and selection by index walk both containers in step.
 * Filtering enables or disables each entry together with its label. Selecting records the chosen
 * entry and raises OnSelectionChanged. A mouse press also removes the list from the overlay layer
 * in a deferred step.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

namespace WorldCreator3.UI.Controls
{
    class OverlayList : Control
    {
        /// <summary>
        /// previousName is null when nothing was selected before. userInitiated is true only for
        /// the deferred call after a mouse press.
        /// </summary>
        public delegate void SelectionChangedHandler(string previousName, string newName, bool userInitiated);

        /// <summary>
        /// Holds the labels, in the same order and count as selectionContainer.
        /// </summary>
        readonly Control nameContainer;
        readonly Control selectionContainer;

        private Control selectedControl;
        private Func<IEnumerable<string>> getElementsFunc;

        public event SelectionChangedHandler OnSelectionChanged;

        /// <summary>
        /// Rebuild runs here, so getElementsFunc is called once during construction.
        /// </summary>
        public OverlayList(Func<IEnumerable<string>> getElementsFunc)
        {
            this.getElementsFunc = getElementsFunc;
            LayoutMode = LayoutMode.Shrink;
            LayoutDirection = LayoutDirection.None;
            StyleName = "OverlayList";
            selectionContainer = AddGet(new Control
            {
                LayoutMode = LayoutMode.Fill,
                LayoutDirection = LayoutDirection.Vertical,
                Name = "SelectionList",
            });

            // The names are drawn over the entries and take no input, so a press on a name
            // reaches its entry.
            nameContainer = AddGet(new Control
            {
                LayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
                Name = "NameContainer",
                IgnorePicking = true,
            });
           
            Rebuild();
        }

        public void UpdateList(string t)
        {
            // Stays true when there is no filter, so a null, empty or whitespace filter re-enables
            // every entry.
            bool active = true;
            bool hasFilter = !string.IsNullOrWhiteSpace(t);
            for (int i = 0; i < selectionContainer.Count; i++)
            {
                var element = selectionContainer[i];
                var nameElement = nameContainer[i];

                if (hasFilter)
                {
                    // Case-insensitive substring test, so the filter "ro" keeps "Rock" and
                    // disables "Sand".
                    active = nameElement.Text.Contains(t, StringComparison.InvariantCultureIgnoreCase);
                }
                nameElement.Enabled = element.Enabled = active;
            }
        }

        public void Rebuild()
        {
            SetElements(getElementsFunc());
        }

        private void SetElements(IEnumerable<string> elements)
        {
            selectionContainer.ClearAndDelete();
            nameContainer.ClearAndDelete();
            // A null sequence leaves the list empty rather than failing.
            if (elements == null)
                return;

            int i = 0;
            foreach (var element in elements)
            {
                // Copied per iteration so each handler keeps its own position instead of sharing
                // the counter.
                int index = i++;
                selectionContainer.AddGet(new Control
                {
                    LayoutMode = LayoutMode.Fill,
                    StyleName = "OverlaySelectionEntry",
                    Selectable = true,
                    Text = element,
                    Tag = element,
                }).OnMouseDown += (c, e) =>
                {
                    var lastSelectedName = selectedControl?.Text;
                    // Select raises the event once with userInitiated false; the deferred call
                    // below raises it again with true.
                    Select(index);
                    var canvas = Canvas;
                    canvas.DeferEvent(() => 
                    {
                        // The list is taken off the overlay layer before listeners hear of the
                        // choice.
                        canvas.Remove(this, UILayer.Overlay);
                        OnSelectionChanged?.Invoke(lastSelectedName, element, true);
                    });
                };

                nameContainer.Add(new Control
                {
                    StyleName = "OverlayNameEntry",
                    Text = element.ToString(),
                    IgnorePicking = true,
                    LayoutMode = LayoutMode.Content,
                    AbsoluteSize = new Vector2(100, 30),
                    Margin = new Margin(5, 5, 10, 5)
                });
            }
        }

        public void Select(string element)
        {
            foreach (var c in selectionContainer)
            {
                // Only the first entry with matching text is selected; with no match nothing
                // changes and no event is raised.
                if (c.Text == element)
                {
                    var prior = selectedControl?.Text;
                    selectedControl = c;
                    OnSelectionChanged?.Invoke(prior, element, false);
                    return;
                }
            }
        }

        public void Select(int selection)
        {
            // Only the upper bound is checked; an index past the end is ignored without an event.
            if (selection >= selectionContainer.Count)
                return;
            var prior = selectedControl?.Text;
            var selected = selectionContainer[selection];
            var name = nameContainer[selection].Text;
            selectedControl = selected;
            OnSelectionChanged?.Invoke(prior, name, false);
        }
    }
}
