/*
 * A vertical, scrolling control that shows an EventDictionary with string keys as one
 * DictionaryElement row per entry, followed by an Add row. Set hooks the dictionary's add, change
 * and remove events, and rows are then created and removed only from those events. Row buttons and
 * double-click call Duplicate, Remove and Change, which edit the dictionary instead of the rows,
 * so the rows follow through the events. Duplicate, Remove and selection changes are recorded with
 * ActionManager so they can be undone, and selection also follows keyboard or mouse focus through
 * the focus handlers.
 */
using System;
using System.Collections.Generic;
using WorldCreator3.UI;
using WorldCreator3.UI.Editor;
using WorldCreator3.UI.Actions;
using WorldCreator3.Core.Types.Collections;
using WorldCreator3.Properties;
using Configuration;
using Newtonsoft.Json;

namespace WorldCreator3.UI.Controls
{
    class DictionaryBox<T> : Control where T : class
    {
        Control controlContainer;
        EventDictionary<string, T> list;
        DictionaryElement<T> selectedControl;
        public KeyValuePair<string, T>? SelectedElement { get => selectedControl?.ElementPair; set => SetSelection(value, true); }

        /// <summary>
        /// Set selection to element with invokation of action
        /// </summary>
        /// <param name="element">Element to select</param>
        /// <param name="invokeAction">Should invoke the action (false to only swap if already selecting element this one is forced to do so)</param>
        public void SetSelection(KeyValuePair<string, T>? element, bool invokeAction = true)
        {
            // Keys are compared, not pairs, so a different pair under the selected key counts as
            // already selected; with no selection and a null element both sides are null and the
            // call returns.
            if (selectedControl?.ElementPair.Key == element?.Key) return; //Ignore if this is the same one as currently selected

            if (selectedControl != null) selectedControl.SelectionStyle = null;

            var last = selectedControl;
            // FindElement yields null when element is null or its key has no row, which leaves
            // nothing selected.
            selectedControl = FindElement(obj => obj.ElementPair.Key == element?.Key);

            // The box only tells focused from unfocused; RootOnThisOrChildFocusLost later swaps
            // the style when focus leaves.
            if (selectedControl != null) selectedControl.SelectionStyle = HasThisOrChildFocus() ? "HierarchyViewElementSelected" : "HierarchyViewElementSelectedOutOfFocus";

            if (invokeAction)
            {
                // Both lambdas call SetSelection with invokeAction false so replaying them never
                // records another action; undo restores last and reports the pair in reverse
                // order.
                ActionManager.Get.Do("Select in DictionaryBox", () =>
                {
                    SetSelection(element, false);
                    OnSelected?.Invoke((last?.ElementPair, element));
                },
                () =>
                {
                    SetSelection(last?.ElementPair, false);
                    OnSelected?.Invoke((element, last?.ElementPair));
                });
            }
        }

        /// <summary>
        /// Selection changed, the last or the selected element (or both) may be null
        /// </summary>
        public event Action<(KeyValuePair<string, T>? last, KeyValuePair<string, T>? selected)>? OnSelected;

        /// <summary>
        /// When an item gets added
        /// </summary>
        public event Action<KeyValuePair<string, T>>? OnElementCreated;
        /// <summary>
        /// When an item gets removed
        /// </summary>
        public event Action<KeyValuePair<string, T>>? OnElementRemoved;
        /// <summary>
        /// When an item in a dict gets changed (Only the reference is changing not the value)
        /// </summary>
        public event Action<KeyValuePair<string, T>>? OnElementChanged;

        public DictionaryBox()
        {
            HorizontalLayoutMode = LayoutMode.Fill;
            VerticalLayoutMode = LayoutMode.Shrink;
            LayoutDirection = LayoutDirection.Vertical;
            StyleName = "DictionaryBox";
            Padding = new(5);
            // These handlers tie selection to focus: focusing a row selects it, losing focus
            // restyles the selected row.
            OnThisOrChildFocus += RootOnThisOrChildFocus;
            OnThisOrChildFocusLost += RootOnThisOrChildFocusLost;
            VerticalScroll = true;
            ClipContent = true;

            // Rows are inserted into this inner container so the Add row added next always stays
            // below them.
            controlContainer = AddGet<Control>(new Control());
            controlContainer.HorizontalLayoutMode = LayoutMode.Fill;
            controlContainer.VerticalLayoutMode = LayoutMode.Shrink;
            controlContainer.LayoutDirection = LayoutDirection.Vertical;
            controlContainer.VerticalScroll = true;

            var addElement = AddGet<Control>(new Control() { LayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Horizontal });
            addElement.AddGet<Control>(new Control() { Text = "Add", StyleName = "DictionaryBoxAddElement" });
        }

        /// <summary>
        /// Each child of the row container is cast with as and passed to the predicate; the first
        /// match or null is returned.
        /// </summary>
        DictionaryElement<T>? FindElement(Predicate<DictionaryElement<T>> predicate)
        {
            return controlContainer.Find(control => predicate(control as DictionaryElement<T>)) as DictionaryElement<T>;
        }

        /// <summary>
        /// Unhooks the previous dictionary before swapping so its events no longer reach this box;
        /// passing null leaves the box empty.
        /// </summary>
        public void Set(EventDictionary<string, T> list)
        {
            if (this.list != null)
            {
                this.list.OnChildAdd -= DictInsert;
                this.list.OnChildChanged -= DictChange;
                this.list.OnChildRemove -= DictRemove;
            }
            this.list = list;
            // Old rows are deleted before the new entries are inserted, so rows are never doubled
            // and the stale selection reference is dropped.
            controlContainer.ClearAndDelete();
            selectedControl = null;
            if (this.list != null)
            {
                this.list.OnChildAdd += DictInsert;
                this.list.OnChildChanged += DictChange;
                this.list.OnChildRemove += DictRemove;

                // Existing entries go through DictInsert, so OnElementCreated fires once for each
                // of them too.
                foreach (var item in list)
                    DictInsert(item);
            }
        }

        private void DictChange(KeyValuePair<string, T> item)
        {
            OnElementChanged?.Invoke(item);
        }

        /// <summary>
        /// Deep copies the value with a JSON round trip using its runtime type, so a subclass of T
        /// stays that subclass. The name is picked once, before the action, so redo re-adds under
        /// the same key; undo raises OnElementRemoved itself in addition to removing the entry.
        /// </summary>
        void Duplicate(KeyValuePair<string, T> item)
        {
            var stringVal = JsonConvert.SerializeObject(item.Value, JsonSettingsProvider.GetDefaultSettings());
            var obj = (T?)JsonConvert.DeserializeObject(stringVal, item.Value.GetType(), JsonSettingsProvider.GetDefaultSettings());
            string name = FindName(item.Key);
            ActionManager.Get.Do("Duplicate Element", () =>
            {
                list.Add(name, obj);
            },
            () =>
            {
                list.Remove(name);
                OnElementRemoved?.Invoke(new(name, obj));
            });
        }

        void Remove(KeyValuePair<string, T> item)
        {
            ActionManager.Get.Do("Remove From Dictionary", () =>
            {
                list.Remove(item);
            },
            () =>
            {
                list.Add(item);
            });
        }

        /// <summary>
        /// The pre-increment makes suffixes start at 1 and never tests the bare name: for "Rock"
        /// with Rock1 and Rock2 taken, it returns "Rock3".
        /// </summary>
        string FindName(string name)
        {
            int i = 0;
            while (list.ContainsKey(name + ++i))
            {
                //Find unused index until name + index is free
            }
            return name + i;
        }

        /// <summary>
        /// The row index comes from list.GetIndex, keeping row order equal to dictionary order.
        /// </summary>
        void DictInsert(KeyValuePair<string, T> pair)
        {
            controlContainer.Insert(list.GetIndex(pair.Key), new DictionaryElement<T>(pair, Duplicate, Remove, Change));
            OnElementCreated?.Invoke(pair);
        }

        /// <summary>
        /// Rename dialog: an unchanged name does nothing, a taken name aborts the dialog, otherwise
        /// the entry is removed and re-added under the new key, which through the events replaces
        /// the row.
        /// </summary>
        private void Change(KeyValuePair<string, T> obj)
        {
            Canvas.ShowDialog(UIDialog.CreateTextField(Strings.Action_Rename, obj.Key, info =>
            {
                if (info.Text == obj.Key) return;
                if (list.ContainsKey(info.Text)) info.Abort();
                else
                {
                    list.Remove(obj.Key);
                    list.Add(info.Text, obj.Value);
                }
            }));
        }

        /// <summary>
        /// Rows are matched by key, because a row stores the pair it was built with.
        /// </summary>
        void DictRemove(KeyValuePair<string, T> pair)
        {
            controlContainer.Remove(FindElement(boxElement => boxElement.ElementPair.Key == pair.Key));
        }

        /// <summary>
        /// The out-of-focus style is set only once focus has left the whole box; while focus is
        /// still inside, the style is cleared here.
        /// </summary>
        void RootOnThisOrChildFocusLost(Control obj)
        {
            if (selectedControl == null) return;
            selectedControl.SelectionStyle = HasThisOrChildFocus() ? null : "HierarchyViewElementSelectedOutOfFocus";
        }

        /// <summary>
        /// A focused control that is not a row passes null, which clears any current selection.
        /// </summary>
        void RootOnThisOrChildFocus(Control obj)
        {
            SetSelection((obj as DictionaryElement<T>)?.ElementPair);
        }

        /// <summary>
        /// One entry's row: a panel showing the key, which takes the selection style and renames on
        /// double-click, then "+" (duplicate) and "-" (remove) buttons.
        /// </summary>
        public class DictionaryElement<TItem> : Control
        {
            Control buttonContainer;
            Control stylePanel;
            Action<KeyValuePair<string, TItem>>? leftAction;

            /// <summary>
            /// Fixed at construction; a renamed entry gets a new row instead of changing this one.
            /// </summary>
            public readonly KeyValuePair<string, TItem> ElementPair;
            public string? SelectionStyle { get => stylePanel.StyleName; set => stylePanel.StyleName = value; }

            public DictionaryElement(KeyValuePair<string, TItem> item, Action<KeyValuePair<string, TItem>> duplicateAction, Action<KeyValuePair<string, TItem>> removeAction, Action<KeyValuePair<string, TItem>>? leftClick)
            {
                ClipContent = true;
                leftAction = leftClick;
                ElementPair = item;
                HorizontalLayoutMode = LayoutMode.Fill;
                VerticalLayoutMode = LayoutMode.Shrink;
                LayoutDirection = LayoutDirection.Horizontal;

                var top = AddGet(new Control() { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Fill });
                stylePanel = top;
                buttonContainer = top.AddGet(new Control() { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Content, StyleName = "DictionaryBoxElement", Alignment = Alignment.Left, Text = item.Key });
                stylePanel.OnDoubleClick += HandleDoubleClick;
                var dupicate = AddGet(new Control() { LayoutMode = LayoutMode.Content, StyleName = "DictionaryBoxElementRemove", Text = "+" });
                // The callbacks capture the constructor's pair and run through Canvas.DeferEvent,
                // not inside the click handler.
                dupicate.OnClick += (c, e) => Canvas.DeferEvent(() => duplicateAction.Invoke(item));
                var remove = AddGet(new Control() { LayoutMode = LayoutMode.Content, StyleName = "DictionaryBoxElementRemove", Text = "-" });
                remove.OnClick += (c, e) => Canvas.DeferEvent(() => removeAction.Invoke(item));

                // Making the row selectable lets it take focus, which is what drives selection in
                // the parent box.
                Selectable = true;
            }

            void HandleDoubleClick(Control c, InputEvent e)
            {
                leftAction?.Invoke(ElementPair);
            }
        }
    }
}
