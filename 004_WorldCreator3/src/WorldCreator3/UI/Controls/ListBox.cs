/*
 * Shows an EventList<string> as a column of editable rows and keeps the rows in step with the list
 * by subscribing to its add, change and remove events in Set. Selection, duplication, removal and
 * in-place edits are each recorded with ActionManager.Get.Do as a do/undo pair, and the replayed
 * steps call back with action recording switched off. Set must bind a list before rows appear.
 * SetAvailableElements supplies the suggestions offered while a row is being edited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorldCreator3.UI;
using WorldCreator3.Core.Types.Collections;
using WorldCreator3.UI.Actions;

namespace WorldCreator3.UI.Controls
{
	internal class ListBox : Control
	{
		/// <summary>
		/// Holds one ListBoxItem per list entry in list order, so a list index can be used directly
		/// as a child index.
		/// </summary>
		Control controlContainer;
		EventList<string> list;
		Func<IEnumerable<string>> getElementsFunc;

		ListBoxItem selectedControl;
		public string SelectedElement
		{
			get => selectedControl?.Item;
			set => SetSelection(value);
		}
		/// <summary>
		/// Clears the old row's highlight, then finds the first row whose text equals element; if
		/// none matches, the selection becomes null. With invokeAction set, an undoable step is
		/// recorded whose do and undo re-enter with invokeAction false, so replaying never records
		/// a new step.
		/// </summary>
		public void SetSelection(string element, bool invokeAction = true)
		{
			// Selecting the current element is a no-op: no step is recorded and OnSelected is not
			// raised.
			if (selectedControl?.Item == element) return;

			if (selectedControl != null) selectedControl.SelectionStyle = null;
			// Captured before the lookup replaces selectedControl, because undo needs the previous
			// element.
			var oldSelection = selectedControl?.Item;
			selectedControl = FindElement(obj => obj.Item == element);
			if (selectedControl != null) selectedControl.SelectionStyle = HasThisOrChildFocus() ? "listbox_focussed_selection" : "listbox_selection";

			if (invokeAction)
			{
				ActionManager.Get.Do("Select Element", () =>
				{
					SetSelection(element, false);
					OnSelected?.Invoke((oldSelection, element));
				}, () =>
				{
					SetSelection(oldSelection, false);
					OnSelected?.Invoke((element, oldSelection));
				}, false);
			}
		}

		public event Action<(string old, string element)> OnSelected;
		public event Action<string> OnElementCreated;
		public event Action<string> OnElementRemoved;
		public event Action<string, int> OnElementChanged;

		public ListBox()
		{
			ClipContent = true;
			HorizontalLayoutMode = LayoutMode.Fill;
			VerticalLayoutMode = LayoutMode.Shrink;
			LayoutDirection = LayoutDirection.Vertical;
			StyleName = "listbox";
			Padding = new Margin(5);
			OnThisOrChildFocus += RootOnThisOrChildFocus;
			OnThisOrChildFocusLost += RootOnThisOrChildFocusLost;

			controlContainer = AddGet(new Control());
			controlContainer.HorizontalLayoutMode = LayoutMode.Fill;
			controlContainer.VerticalLayoutMode = LayoutMode.Shrink;
			controlContainer.LayoutDirection = LayoutDirection.Vertical;
			controlContainer.VerticalScroll = true;

			Control addRow = AddGet(new Control() { LayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Horizontal });
			addRow.AddGet(new Control() { Text = FontAwesome.Plus, StyleName = "listbox_add" });
		}

		/// <summary>
		/// One row: a selectable area showing the text, plus copy and remove buttons.
		/// Double-clicking swaps the display area for a ComboBoxEdit.
		/// </summary>
		public class ListBoxItem : Control
		{
			Control itemEntry;
			Control selection;
			public string Item
			{
				get => itemEntry.Text;
				set => itemEntry.Text = value;
			}
			public string SelectionStyle
			{
				get => selection.StyleName;
				set => selection.StyleName = value;
			}

			Action<string, int> ChangeIdx;
			Func<IEnumerable<string>> GetElements;
			public ListBoxItem(string name, Action<string> duplicate, Action<string> remove, Action<string, int> ChangeIdx, Func<IEnumerable<string>> GetElements)
			{
				this.GetElements = GetElements;
				this.ChangeIdx = ChangeIdx;
				HorizontalLayoutMode = LayoutMode.Fill;
				VerticalLayoutMode = LayoutMode.Shrink;
				LayoutDirection = LayoutDirection.Horizontal;

				var sel = new Control() { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Fill };
				selection = sel;
				var content = AddGet(sel);

				itemEntry = content.AddGet(new Control() { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Content, StyleName = "listbox_element", Alignment = Alignment.Left, Text = name });
				selection.OnDoubleClick += DU;

				var dup = AddGet(new Control() { LayoutMode = LayoutMode.Content, StyleName = "listbox_element_funcs", Text = FontAwesome.Copy });
				// Item is read when the deferred call runs, so a renamed row duplicates its
				// current text.
				dup.OnClick += (c, e) => Canvas.DeferEvent(() => duplicate(Item));
				var rem = AddGet(new Control() { LayoutMode = LayoutMode.Content, StyleName = "listbox_element_funcs", Text = FontAwesome.Times });
				rem.OnClick += (c, e) => Canvas.DeferEvent(() => remove(Item));
				Selectable = true;
			}

			private void DU(Control arg1, InputEvent arg2)
			{
				Canvas.DeferEvent(OnDoubleClick);
			}

			void Edit()
			{
				ActionManager.Get.Do("Edit item", SetEdit, SetNoEdit, false);
			}
			string oldText;
			ComboBoxEdit edit;
			/// <summary>
			/// Runs once the editor loses focus. The index and both texts are captured once, so
			/// every redo and undo targets the same slot with the same values.
			/// </summary>
			void EditOver()
			{
				var oldId = Parent.IndexOf(this);
				var newText = edit.Text;
				var previousText = oldText;
				ActionManager.Get.Do("Perform edit", () =>
				{
					ChangeIdx(newText, oldId);
					Remove(edit);
					Insert(0, selection);
				}, () =>
				{
					ChangeIdx(previousText, oldId);
					Remove(selection);
					Insert(0, edit);
					edit.Edit();
				}, false);
			}
			/// <summary>
			/// The editor is built on the first double-click and reused afterwards. oldText keeps
			/// the pre-edit text for undo.
			/// </summary>
			void OnDoubleClick()
			{
				if (edit == null)
				{
					edit = new ComboBoxEdit(GetElements) { LayoutMode = LayoutMode.Fill };
					// Mirrors each editor change into the row text while editing.
					edit.OnSelectionChanged += (old, neww, idx) => itemEntry.Text = neww;
					edit.OnThisOrChildFocusLost += (c) => Canvas.DeferEvent(EditOver);
				}
				oldText = itemEntry.Text;
				edit.Text = itemEntry.Text;
				Edit();
			}

			void SetEdit()
			{
				Remove(selection);
				Insert(0, edit);
				edit.Edit();
			}
			void SetNoEdit()
			{
				Remove(edit);
				Insert(0, selection);
			}
		}

		/// <summary>
		/// Returns the first row matching the predicate, or null.
		/// </summary>
		ListBoxItem FindElement(Predicate<ListBoxItem> predicate)
		{
			return controlContainer.Find(control => predicate(control as ListBoxItem)) as ListBoxItem;
		}

		public void SetAvailableElements(Func<IEnumerable<string>> getElementsFunc)
        {
			this.getElementsFunc = getElementsFunc;
        }

		/// <summary>
		/// Detaches from the old list, drops every row and the selection, then attaches to the new
		/// list and builds one row per entry. Passing null leaves the box empty.
		/// </summary>
		public void Set(EventList<string> list)
        {
			// Untie old events if needed
			if (this.list != null)
            {
				this.list.OnChildAdd -= ListInsert;
				this.list.OnChildChanged -= ListChanged;
				this.list.OnChildRemove -= ListRemove;
            }
			this.list = list;
			controlContainer.ClearAndDelete();
			selectedControl = null;
            if (this.list != null)
			{
				this.list.OnChildAdd += ListInsert;
				this.list.OnChildChanged += ListChanged;
				this.list.OnChildRemove += ListRemove;
				foreach (var value in list)
					ListAdd(value);
			}
        }

		/// <summary>
		/// Assumes row index equals list index.
		/// </summary>
		void ListChanged(string arg1, int arg2)
		{
			(controlContainer[arg2] as ListBoxItem).Item = arg1;
			OnElementChanged?.Invoke(arg1, arg2);
		}

		/// <summary>
		/// The name is computed before recording, so redo adds the same name that undo removes.
		/// </summary>
		private void Duplicate(string item)
		{
			var name = FindName(item);

			ActionManager.Get.Do("Add Element", () =>
			{
				list.Add(name);
				OnElementCreated?.Invoke(name);
			}, () =>
			{
				list.Remove(name);
				OnElementRemoved?.Invoke(name);
			}, false);
		}

		private void Remove(string item)
		{
			// Taken once, so undo puts the item back in the slot it held.
			var index = list.IndexOf(item);
			ActionManager.Get.Do("Remove Element", () =>
			{
				list.Remove(item);
				OnElementRemoved?.Invoke(item);
			}, () =>
			{
				list.Insert(index, item);
				OnElementCreated?.Invoke(item);
			}, false);
		}

		/// <summary>
		/// Always appends a number. For example, "Tree" with "Tree1" present tries 1 (taken), then
		/// 2, and returns "Tree2".
		/// </summary>
		private string FindName(string name)
        {
			int i = 0;
			while (list.Contains(name + ++i)) { }
			return name + i;
        }

		/// <summary>
		/// Yields nothing when no source is set. The source is called only on enumeration, so a
		/// later SetAvailableElements is still picked up.
		/// </summary>
		IEnumerable<string> GetElements()
        {
			if (getElementsFunc == null) yield break;
			foreach (var element in getElementsFunc())
			{
				yield return element;
			}
		}

		void ListAdd(string item)
		{
			controlContainer.Add(new ListBoxItem(item, Duplicate, Remove, ChangeAction, GetElements));
		}

		/// <summary>
		/// Writes into the bound list rather than into the row; rows only change through the list
		/// handlers attached in Set.
		/// </summary>
		void ChangeAction(string text, int index)
        {
			list[index] = text;
        }

		void ListInsert(string item, int idx)
		{
			controlContainer.Insert(idx, new ListBoxItem(item, Duplicate, Remove, ChangeAction, GetElements));
		}

		/// <summary>
		/// idx is not used. The first row whose text matches is removed, so with duplicate texts
		/// the earliest matching row goes.
		/// </summary>
		void ListRemove(string item, int idx)
		{
			controlContainer.Remove(FindElement((boxElement) => boxElement.Item == item));
		}

		private void RootOnThisOrChildFocusLost(Control obj)
		{
			if (selectedControl == null) return;
			// If focus is still inside, the highlight is cleared; otherwise the unfocused
			// selection style is applied.
			if (HasThisOrChildFocus()) selectedControl.SelectionStyle = null;
			else selectedControl.SelectionStyle = "listbox_selection";
		}

		private void RootOnThisOrChildFocus(Control obj)
		{
			// Focus on a row selects it. Focus elsewhere passes null, which records a step
			// clearing any current selection.
			SetSelection((obj as ListBoxItem)?.Item);
		}
	}
}
