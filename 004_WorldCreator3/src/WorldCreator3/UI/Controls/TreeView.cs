/*
 * Tree view control that shows an ITreeViewItem hierarchy and lets the user select, copy and
 * paste, duplicate, drag to move or delete, and drop files from the OS. Structural edits are
 * applied to the underlying items inside ActionManager do/undo lambda pairs, and the elements are
 * refreshed afterwards through UpdateUI. Dragging is a sequence of calls: DragStart creates an
 * overlay control, each Dragging call recomputes currentInsertLocation, AfterRender draws the
 * insertion marker from it, and DragEnd applies the move or removal and clears that state. The
 * root element and the selected element are shared by every handler, and Set installs the root
 * that the search and selection methods walk.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using Startup;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Core;
using WorldCreator3.Core.Types.Collections;
using WorldCreator3.Settings;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls
{
    /// <summary>
    /// Tree control over items that hold children of their own type. The list edits it makes go
    /// through ActionManager so they can be undone.
    /// </summary>
    class TreeView<T> : Control where T : class, ITreeViewItem<T> {
        /// <summary>
        /// Turns a dropped file path into a new item; a null result makes DropFromOS ignore the
        /// drop.
        /// </summary>
        private Func<string, T> dropCallback;
        /// <summary>
        /// Change type reported through WorldCreator.Change after an OS drop has been applied.
        /// </summary>
        private PropertyChangedType osCallbackPropertyChangedType;
        /// <summary>
        /// The setter goes through SetSelection with its default arguments, so OnSelected is
        /// raised.
        /// </summary>
        public TreeViewElement<T> SelectedNode {
            get { return selectedNode; }
            set => SetSelection(value);
        }

        /// <summary>
        /// Finds the element by reference equality on its item, searching from root; a null item
        /// clears the selection. It returns without doing anything while no root is set.
        /// </summary>
        public void SetSelection(T selection, bool invokeAction = true) {
            if (root == null) return;
            SetSelection(selection == null ? null : FindTreeViewElement(e => e == selection), invokeAction);
        } 

        /// <summary>
        /// Returns early when the element is already selected, so no action is created and no event
        /// fires. The undo lambda restores the element captured in last and raises OnSelected with
        /// the two elements swapped. The third argument to Do is the negation of recordAction.
        /// </summary>
        public void SetSelection(TreeViewElement<T> element, bool invokeAction = true, bool recordAction = false) {
            if (selectedNode == element) return;
            TreeViewElement<T> last = selectedNode;
            ActionManager.Get.Do("TreeViewSelection", () => {
                if (selectedNode != null) selectedNode.SelectionStyle = null;
                selectedNode = element;
                UpdateFromTemplate(false);
                // The focus variant of the style is used only while the tree or one of its
                // children has focus.
                if (selectedNode != null) selectedNode.SelectionStyle = HasThisOrChildFocus() ? "selected-item-focus" : "selected-item";
                // The dirty flag is false for programmatic selection; MouseDown passes true.
                if (invokeAction) OnSelected?.Invoke((last, element, false));
            }, () => {
                if (selectedNode != null) selectedNode.SelectionStyle = null;
                selectedNode = last;
                UpdateFromTemplate(false);
                if (selectedNode != null) selectedNode.SelectionStyle = HasThisOrChildFocus() ? "selected-item-focus" : "selected-item";
                if (invokeAction) OnSelected?.Invoke((element, last, false));
            }, !recordAction);
        }

        /// <summary>
        /// Carries the previous element, the new element, and a flag that is true only for
        /// selection made by a mouse click.
        /// </summary>
        public event Action<(TreeViewElement<T> last, TreeViewElement<T> now, bool dirty)> OnSelected;
        public event Action OnHierarchyChanged;
        internal void HierarchyChanged() => OnHierarchyChanged?.Invoke();

        /// <summary>
        /// Wires every input handler that the drag, clipboard and selection logic relies on.
        /// AfterRender is attached for the control's whole lifetime, but it draws only while
        /// currentInsertLocation has a parent.
        /// </summary>
        public TreeView() {
            LayoutMode = LayoutMode.Shrink;
            LayoutDirection = LayoutDirection.Vertical;
            StyleName = "selected-panel";
            VerticalScroll = true;
            OnMouseDown += MouseDown;
            OnDoubleClick += DoubleClick;
            OnDragStart += DragStart;
            OnDragging += Dragging;
            OnDragEnd += DragEnd;
            DelayDragging = true;
            DragEnabled = true;
            Selectable = true;
            OnDropFromOS += DropFromOS;
            DropEnabled = true;
            OnKeyInput += KeyInput;
            OnThisOrChildFocusLost += RootOnThisOrChildFocusLost;
            OnAfterRenderAll += AfterRender;
        }

        /// <summary>
        /// Acts only while focus is inside the tree and only with Left Control held. Key repeat
        /// counts too, so holding Ctrl+V pastes repeatedly.
        /// </summary>
        private void KeyInput(Control arg1, InputEvent arg2) {
            if (!HasThisOrChildFocus())
                return;
            if ((arg2.KeyState == InputState.Press || arg2.KeyState == InputState.Repeat) &&
                arg2.ModifierKeys.HasFlag(SDL_Keymod.LeftControl)) {
                if (arg2.Key == SDL_Keycode.C)
                    Copy();
                else if (arg2.Key == SDL_Keycode.V) {
                    Paste();
                    UpdateUI();
                    Focus();
                }
            }
        }

        public void Copy() {
            // The selected item itself is handed to ObjectClipboard.
            ObjectClipboard.Copy(selectedNode.Item);
        }

        /// <summary>
        /// The pasted object is appended as the last child of the selected item, or of the root
        /// item when the selected element has no item. Nothing is pasted when that target's
        /// ChildrenVisible is false.
        /// </summary>
        public void Paste() {
            var pasted = ObjectClipboard.Paste<T>();
            if (pasted == null) return;
            T selectedData = selectedNode.Item ?? root.Item;
            if (!selectedData.ChildrenVisible) return;
            ActionManager.Get.Do("TreeViewPaste", () => {
                    selectedData.Add(pasted);
                    // Graphics loading is deferred to a graphics action rather than run inside the
                    // do lambda.
                    WorldCreator.DeferGraphicsAction(cl => { pasted.Load(cl); });
                    WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
                },
                () => {
                    selectedData.Remove(pasted);
                    pasted.Unload();
                    WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
                }, unregister: false, (b) => {
                    // The same pasted instance is reused by redo, and it is disposed only when
                    // this callback receives false.
                    if (!b) pasted.Dispose();
                });
            Focus();
        }

        public void SetDropFromOSCallback(Func<string, T> dropCallback, PropertyChangedType propertyType) {
            this.dropCallback = dropCallback;
            this.osCallbackPropertyChangedType = propertyType;
        }

        /// <summary>
        /// includeSelected is true, so the selected row itself can be the target. The object is
        /// appended to the found parent, and the insert index is not used. A drop over the delete
        /// box or outside any row yields no parent and is ignored.
        /// </summary>
        private void DropFromOS(Vector2 arg1, DropEvent arg2) {
            T obj = dropCallback?.Invoke(arg2.File);
            if (obj == null) return;
            var locationTuple = FindInsertLocation(arg1, true);
            if (locationTuple.parent == null) return;
            T parent = locationTuple.parent.Item;
            ActionManager.Get.Do("TreeViewDropFromOS", () => {
                    parent.Add(obj);
                    WorldCreator.DeferAction(() => {
                        WorldCreator.Change(osCallbackPropertyChangedType);
                    });
                },
                () => {
                    parent.Remove(obj);
                    obj.Unload();
                }, unregister: false, (wasDone) => {
                    if (!wasDone) obj.Dispose();
                });
        }

        private void DoubleClick(Control arg1, InputEvent arg2) {
            // A right double-click inserts a duplicate of the selected item directly after it. Any
            // other button toggles expansion of the selected element.
            if (arg2.MouseButton == MouseButton.Right) {
                var parent = selectedNode.FindParent<TreeViewElement<T>>();
                // The root element has no parent element, so it is never duplicated.
                if (parent != null) {
                    int index = parent.IndexOfTreeViewElement(selectedNode);
                    T parentItem = parent.Item;
                    var duplicate = selectedNode.Item.WcDuplicate();
                    ActionManager.Get.Do("TreeViewDuplicate", () => {
                        // The index is captured before the action. Example: a selected item at
                        // index 2 gets its copy at index 3.
                        parentItem.Insert(index + 1, duplicate);
                        WorldCreator.DeferGraphicsAction(cl => { duplicate.Load(cl); });
                        WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
                    }, () => {
                        parentItem.Remove(duplicate);
                        duplicate.Unload();
                        WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
                    }, unregister: false, (b) => {
                        if (!b) duplicate.Dispose();
                    });
                }
            }
            else {
                if (selectedNode.IsExpanded)
                    selectedNode.Collapse(false, true);
                else
                    selectedNode.Expand(false, true);
            }

            Focus();
        }

        private TreeViewElement<T> root;
        private TreeViewElement<T> selectedNode;
        private Control dragControl;
        /// <summary>
        /// Target computed during a drag. A null parent means there is no target, and AfterRender
        /// then draws nothing.
        /// </summary>
        private (TreeViewElement<T> parent, int insertIdx, bool drawLine, bool canDrop, bool remove) currentInsertLocation;

        private void AfterRender(UIRenderInfo obj, Control c) {
            if (currentInsertLocation.parent == null) return;
            // The marker sits under the parent's title when inserting at index 0, otherwise under
            // the preceding sibling's title. Example: an insertIdx of 2 places it under child 1's
            // title, plus one pixel.
            float y = currentInsertLocation.insertIdx < 1
                ? currentInsertLocation.parent.TitleBounds.Bottom
                : currentInsertLocation.parent.GetTreeViewElement(currentInsertLocation.insertIdx - 1).TitleBounds
                    .Bottom;
            y += 1;
            // A line across the parent's children area marks a sibling insert. Otherwise a
            // translucent blurred rectangle over the parent's title marks "add as child". White
            // means the drop is allowed, red that it is not.
            if (currentInsertLocation.drawLine) {
                using var a = new SkiaSharp.SKPaint();
                a.Color = currentInsertLocation.canDrop
                    ? SkiaSharp.SKColors.White
                    : SkiaSharp.SKColors.Red;
                var start = new SkiaSharp.SKPoint(currentInsertLocation.parent.ChildrenBounds.Left, y);
                var end = new SkiaSharp.SKPoint(currentInsertLocation.parent.ChildrenBounds.Right, y);
                obj.Canvas.DrawLine(start, end, a);
            }
            else {
                using var a = new SkiaSharp.SKPaint();
                a.Color = currentInsertLocation.canDrop
                    ? new SkiaSharp.SKColor(255, 255, 255, 160)
                    : new SkiaSharp.SKColor(255, 0, 0, 160);
                a.MaskFilter = SkiaSharp.SKMaskFilter.CreateBlur(SkiaSharp.SKBlurStyle.Solid, 1f);
                obj.Canvas.DrawRect(currentInsertLocation.parent.TitleBounds.ResizeCentered(new Vector2(2)).ToSkiaRect(), a);
            }
        }
        
        /// <summary>
        /// Mouse selection sets the style and raises OnSelected with dirty true directly, without
        /// going through ActionManager. A click that picks no tree element leaves the selection
        /// unchanged.
        /// </summary>
        private void MouseDown(Control arg1, InputEvent arg2) {
            TreeViewElement<T> last = selectedNode;
            if (!(Pick(arg2.MousePosition, true, c => c is TreeViewElement<T>) is TreeViewElement<T> element)) return;
            if (selectedNode != null) {
                selectedNode.SelectionStyle = null;
            }

            selectedNode = element;
            if (selectedNode == null) {
                selectedNode = last;
                RootOnThisOrChildFocusLost(last);
            }
            else {
                selectedNode.SelectionStyle = "selected-item";
                OnSelected?.Invoke((last, SelectedNode, true));
            }
        }

        public TreeViewElement<T> Root {
            get { return root; }
        }

        /// <summary>
        /// Searches from root, so Set must have installed a root first.
        /// </summary>
        public TreeViewElement<T> FindTreeViewElement(Predicate<T> predicate) {
            return root.FindTreeViewElement(predicate);
        }

        public void ForAll(Predicate<T> predicate, Action<TreeViewElement<T>> action) {
            Root.ForAll(predicate, action);
        }

        /// <summary>
        /// Clears the selection without raising an event and detaches the old root control. It then
        /// initializes and adds the new root, unloads the old one and selects the new root. When
        /// recordAction is set, the swap is registered with Add using redo and undo lambdas that
        /// mirror these steps and reload graphics through a deferred action.
        /// </summary>
        public void Set(TreeViewElement<T> root, bool invokeAction, bool recordAction = false) {
            SetSelection((TreeViewElement<T>)null, false, false);
            if (this.root != null) {
                Remove(this.root);
                Clear();
            }

            TreeViewElement<T> lastRoot = this.root;
            TreeViewElement<T> newRoot = root;
            this.root = newRoot;
            newRoot?.Initialize();
            Add(root);
            lastRoot?.Unload();
            SetSelection(this.root, invokeAction, false);
            if (recordAction) {
                ActionManager.Get.Add("TreeViewSetRoot", () => {
                    Remove(lastRoot);
                    Clear();
                    Add(newRoot);
                    lastRoot?.Unload();
                    WorldCreator.DeferGraphicsAction(cl => {
                        newRoot?.Load(cl);
                    });
                    this.root = newRoot;
                    SetSelection(this.root, invokeAction, false);
                }, () => {
                    Remove(newRoot);
                    Clear();
                    Add(lastRoot);
                    newRoot?.Unload();
                    WorldCreator.DeferGraphicsAction(cl => {
                        lastRoot?.Load(cl);
                    });
                    this.root = lastRoot;
                    SetSelection(this.root, invokeAction, false);
                }, (b) => {
                    // When the callback receives true the old root is destroyed, otherwise the new
                    // one.
                    if (b) lastRoot?.Destroy();
                    else newRoot?.Destroy();
                });
            }
        }

        Vector2 dragOffset;

        /// <summary>
        /// The root and an empty selection cannot be dragged. dragOffset keeps the grab point
        /// relative to the element. Example: a mouse at (120,40) on an element at (100,30) gives an
        /// offset of (20,10), so the overlay starts exactly at (100,30).
        /// </summary>
        private void DragStart(Control c, InputEvent input) {
            if (selectedNode == null || selectedNode == root) return;
            // Draws the delete box at the last mouse position while the drag lasts; DragEnd
            // unhooks it.
            OnAfterRenderAll += AfterRenderAll;
            this.lastMousePosition = input.MousePosition;
            dragOffset = input.MousePosition - selectedNode.GlobalBounds.Position;
            dragControl = new Control() {
                StyleName = "selected-outline",
                LayoutMode = LayoutMode.Absolute,
                AbsoluteSize = selectedNode.TitleBounds.Size,
                Margin = new Margin(
                    input.MousePosition.X - dragOffset.X,
                    input.MousePosition.Y - dragOffset.Y,
                    0,
                    0)
            };
            Canvas.Add(dragControl, UILayer.Overlay);
            Focus();
        }

        private void AfterRenderAll(UIRenderInfo arg1, Control arg2) {
            WorldCreator.DrawDeleteBox(this.lastMousePosition);
        }

        private Vector2 lastMousePosition;

        /// <summary>
        /// Each move repositions the overlay and recomputes the target. The overlay style switches
        /// to the remove variant while the cursor is over the delete box.
        /// </summary>
        private void Dragging(Control c, InputEvent input) {
            if (dragControl == null) return;
            lastMousePosition = input.MousePosition;
            dragControl.Margin = new Margin(
                input.MousePosition.X - dragOffset.X,
                input.MousePosition.Y - dragOffset.Y,
                0,
                0);
            currentInsertLocation = FindInsertLocation(input.MousePosition);
            dragControl.StyleName =
                currentInsertLocation.remove ? "selected-outline-remove" : "selected-outline-move";
        }

        /// <summary>
        /// The target is copied before the field is reset, so AfterRender stops drawing even when
        /// the drop is rejected.
        /// </summary>
        private void DragEnd(Control c, InputEvent input) {
            if(dragControl == null) return;
            OnAfterRenderAll -= AfterRenderAll;
            var insertLocation = currentInsertLocation;
            currentInsertLocation = (null, 0, false, false, false);
            Canvas.Remove(dragControl, UILayer.Overlay);
            dragControl = null;

            if (insertLocation.remove) {
                RemoveSelected(true);
            }
            else {
                // Rejected drops, and the root, which has no parent item, end here without an
                // action.
                if (insertLocation.parent == null || !insertLocation.canDrop) return;
                T lastParent = selectedNode.FindParent<TreeViewElement<T>>()?.Item;
                if (lastParent == null) return;
                int lastIndex = selectedNode.FindParent<TreeViewElement<T>>().IndexOfTreeViewElement(selectedNode);
                T newParent = insertLocation.parent.Item;
                int newIndex = insertLocation.insertIdx;
                T moveItem = selectedNode.Item;
                ActionManager.Get.Do("TreeViewDragEnd", () => {
                    if (lastParent == newParent) {
                        // Within one parent, moving down uses an index computed while the item was
                        // still in the list, so it shifts by one after removal. Example: an item
                        // at 1 with insertIdx 4 is removed and inserted at 3, just before the
                        // former child 4.
                        if (lastParent.IndexOf(moveItem) < newIndex) {
                            lastParent.Remove(moveItem);
                            newParent.Insert(newIndex - 1, moveItem);
                            UpdateUI();
                            return;
                        }
                    }

                    lastParent.Remove(moveItem);
                    newParent.Insert(newIndex, moveItem);
                    UpdateUI();
                }, () => {
                    if (lastParent == newParent) {
                        // The undo restores lastIndex. When the item now sits before lastIndex,
                        // removing it and inserting at lastIndex returns it there. Example: an
                        // item moved from 3 to 0 goes back to 3. Otherwise the general path below
                        // does the same.
                        if (lastParent.IndexOf(moveItem) < lastIndex) {
                            lastParent.Remove(moveItem);
                            newParent.Insert(lastIndex, moveItem);
                            UpdateUI();
                            return;
                        }
                    }

                    newParent.Remove(moveItem);
                    lastParent.Insert(lastIndex, moveItem);
                    UpdateUI();
                }, unregister : false);
                Focus();
            }
        }

        /// <summary>
        /// Groups two recorded steps into one undoable action. First it selects the previous
        /// element in the hierarchy, or the root, and then it deletes the item. The root has no
        /// parent item and is never removed.
        /// </summary>
        public void RemoveSelected(bool recordAction) {
            T selected = selectedNode.Item;
            T parent = selectedNode.FindParent<TreeViewElement<T>>()?.Item;
            if (parent == null) return;
            int idx = parent.IndexOf(selected);
            ActionManager.Get.OpenGroup("TreeViewRemoveSelected");
            SetSelection(selectedNode.GetPreviousInHierarchy() as TreeViewElement<T> ?? Root, true, true);
            ActionManager.Get.Do("TreeViewRemoveSelected.Delete", () => {
                parent.Remove(selected);
                selected.Unload();
                UpdateUI();
            }, () => {
                // Undo reinserts at the old index and appends when that index equals the current
                // count.
                if (idx == parent.Count) parent.Add(selected);
                else parent.Insert(idx, selected);
                WorldCreator.DeferGraphicsAction(cl => { selected.Load(cl); });
                UpdateUI();
            }, unregister: false);
            ActionManager.Get.CloseGroup();
        }

        /// <summary>
        /// Refreshes the tree's own state and the state of each control returned by
        /// GetChildren(true, false).
        /// </summary>
        protected override void UpdateUI() {
            State?.UpdateUI();
            foreach (Control control in GetChildren(true, false)) {
                control.State?.UpdateUI();
            }
        }

        /// <summary>
        /// The delete box takes priority and returns remove with no parent. Otherwise the row whose
        /// title contains the Y position is split into thirds. The top third inserts before the row
        /// in its parent, and the bottom third inserts after it. The middle third appends inside
        /// the row when ChildrenVisible is true, and otherwise scanning continues. Example: a title
        /// at 100 with height 30 and Y=115 gives an offset of 15 and a third of 10, which is the
        /// middle band.
        /// </summary>
        private (TreeViewElement<T> parent, int insertIdx, bool drawLine, bool canDrop, bool remove) FindInsertLocation(Vector2 position, bool includeSelected = false) {
            bool remove = false;
            if (WorldCreator.IsInsideDeleteBox(position))
                remove = true;
            else {
                foreach (Control control in GetChildren(true, false)) {
                    if (!(control is TreeViewElement<T> element)) continue;
                    if (!includeSelected && element == selectedNode) continue;
                    float percent = position.Y - element.TitleBounds.Top;
                    if (percent > 0 && percent <= element.TitleBounds.Height) {
                        float third = element.TitleBounds.Height / 3;
                        var parent = element.FindParent<TreeViewElement<T>>();
                        // A sibling insert is refused when the row's parent is the dragged node,
                        // or when IsParent(selectedNode) holds for that parent.
                        bool doubled = parent == selectedNode;
                        // The root row has no parent element, so any hit on it appends inside it.
                        if (parent == null) return (element, element.TreeViewElementCount, false,
                            !element.IsParent(selectedNode) && element != selectedNode, remove);
                        if (percent < third) return (parent, parent.IndexOfTreeViewElement(element), true,
                            !parent.IsParent(selectedNode) && !doubled, remove);
                        if (percent < third * 2) {
                            if (!element.Item.ChildrenVisible) continue;
                            return (element, element.TreeViewElementCount, false,
                                !element.IsParent(selectedNode) && element != selectedNode, remove);
                        }

                        return (parent, parent.IndexOfTreeViewElement(element) + 1, true,
                            !parent.IsParent(selectedNode) && !doubled, remove);
                    }
                }
            }

            return (null, 0, false, false, remove);
        }
        
        /// <summary>
        /// While focus is still inside the tree the style is cleared. Otherwise the selected
        /// element shows the preview style.
        /// </summary>
        private void RootOnThisOrChildFocusLost(Control obj) {
            if (selectedNode == null) return;
            if (HasThisOrChildFocus())
                selectedNode.SelectionStyle = null;
            else
                selectedNode.SelectionStyle = "selected-item-preview";
        }
    }
}
