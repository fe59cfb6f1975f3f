/*
 * Adds an in-app layout editor on top of a UI canvas, holding the tool screens in a container, a
 * toolbox of control templates and an editor window, and switching between editing and normal use
 * through EditMode. A press on the editor layer selects a control in the tool screens. The first
 * drag step saves the control's layout settings and moves it to the overlay layer, leaving a
 * marker in its old slot. Each later step picks drop candidates under the mouse, and the drop
 * restores the settings and inserts the control at the chosen slot as an undoable action. Tree
 * changes made while dragging go through DeferEvent instead of running inside the input handlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using SkiaSharp;
using Veldrid.Sdl2;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Editor;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI
{
    /// <summary>
    /// Editor canvas built over the canvas passed to its constructor; its own roots hold the editor
    /// window and the shortcut layer.
    /// </summary>
    [Localizable(false)]
    public class UIEditor : UICanvas
    {
        /// <summary>
        /// The canvas being edited; the editor root and the overlay copy of a dragged control go
        /// into it, while the editor window and popup layer go into this canvas.
        /// </summary>
        private UICanvas _canvas;
        private UIEditorWindow _editorWindow;
        /// <summary>
        /// _dragControl is set by StartDrag and cleared by DropControl; _templateDragControl is the
        /// preview item of a toolbox entry while that entry is being dragged.
        /// </summary>
        private Control _dragControl, _toolboxContainer, _templateList, _toolScreenContainer, _editorLayer, _editorRoot, _templateDragControl;
        /// <summary>
        /// _dragOffset is the mouse minus the control's top-left at drag start; _dragPosition is
        /// the control's top-left while dragging, e.g. mouse (150,80) with offset (30,10) gives
        /// (120,70).
        /// </summary>
        private Vector2 _dragOffset, _dragPosition;
        /// <summary>
        /// Candidates under the mouse from the last drag step, plus a scratch list the next pick
        /// fills; the two are swapped each step, so no list is allocated per step.
        /// </summary>
        private List<Control> _dropCandidates, _pickBuffer;
        /// <summary>
        /// Chosen by scrolling; selects which of several stacked candidates receives the drop.
        /// </summary>
        private int _dropCandidateIndex = 0;
        private bool _multipleCandidates;
        private bool _drawCanvasBounds;
        private bool _drawEditorBounds;
        /// <summary>
        /// Drop target control and insertion index; an index equal to the target's Count means
        /// append at the end.
        /// </summary>
        private System.ValueTuple<Control, int> _dropTarget;
        private Control _dragIcon;
        /// <summary>
        /// Old parent of the dragged control; non-null means the first drag step has run and the
        /// saved settings below are valid.
        /// </summary>
        private Control _dragParent;
        private int _dragIndex;
        /// <summary>
        /// Layout settings saved by the first DragControl call and restored by DropControl, since
        /// the drag forces absolute layout and alignment -1.
        /// </summary>
        private LayoutMode _dragHorizontalLayoutMode, _dragVerticalLayoutMode;
        private Vector2 _dragAlignment;
        private string _dragTemplateControl;
        private Margin _dragMargin;
        private Vector2 _dragAbsoluteSize;
        private RectF _dragBounds;
        private float _dragDistance;
        /// <summary>
        /// Read by DropControl to test whether the drop happened over the template list.
        /// </summary>
        private Vector2 _lastMousePosition;
        /// <summary>
        /// Starts true, so the constructor's final EditMode = false runs the setter's off branch.
        /// </summary>
        private bool _editMode = true;
        private string _rootTemplate;

        public UIEditorWindow EditorWindow => _editorWindow;

        public bool EditMode
        {
            get => _editMode;
            set
            {
                // The tool screen container moves between the editor layer and the editor root.
                // When edit mode is off, it sits directly under the root and takes input and passes it
                // down, so the screens work normally. In edit mode its own key handler stays off too,
                // since the editor's keys undo and redo there.
                _editMode = value;
                if (_editMode)
                {
                    // Roots of this editor canvas, which hold the editor window and popup layer,
                    // are enabled only while editing.
                    foreach (Control c in GetRoots())
                        c.Enabled = true;
                    _toolboxContainer.Enabled = true;
                    // Puts the editor layer back under the root and the tool screens back inside
                    // it, reversing the off branch.
                    _editorRoot.Add(_editorLayer);
                    _editorLayer.Add(_toolScreenContainer);
                    _toolScreenContainer.InputEnabled = _toolScreenContainer.PassInputDown = false;
                }
                else
                {
                    foreach (Control c in GetRoots())
                        c.Enabled = false;
                    _toolboxContainer.Enabled = false;
                    _editorRoot.Remove(_editorLayer);
                    _editorRoot.Add(_toolScreenContainer);
                    _toolScreenContainer.InputEnabled = _toolScreenContainer.PassInputDown = true;
                    // Once the tool screens take input again, each of their controls that has a
                    // State refreshes it.
                    foreach (Control child in _toolScreenContainer.GetChildren(true, false))
                        child.State?.Refresh();
                }
            }
        }

        public override void Render(SKCanvas canvas, SKSurface surface, float deltaTime)
        {
            // Outside edit mode nothing is drawn, not even this canvas's own controls from
            // base.Render.
            if (_editMode == false) return;
            //draw selected

            using (var paint = new SKPaint())
            {
                //draw control selection
                paint.MaskFilter = SKMaskFilter.CreateBlur(SKBlurStyle.Solid, 2f);
                paint.Color = SKColors.White;
                paint.IsStroke = true;
                // The blurred white stroke marks the selection; inflating by -1 keeps the line
                // inside the clipped bounds.
                if (_editorWindow.LayoutEditor.SelectedControl != null)
                {
                    var sel = _editorWindow.LayoutEditor.SelectedControl.GlobalBoundsClipped.ToSkiaRect();
                    sel.Inflate(-1, -1f);
                    canvas.DrawRect(sel, paint);
                }

                //draw drag
                if (_dragParent != null)
                {
                    // The chosen drop target gets a red outline.
                    if (_dropTarget.Item1 != null)
                    {
                        paint.Color = new SKColor(255, 0, 0, 255);
                        paint.IsStroke = true;
                        canvas.DrawRect(_dropTarget.Item1.GlobalBoundsClipped.ToSkiaRect(), paint);
                        if (_dropTarget.Item2 >= 0)
                        {
                            var col = _dropTarget.Item1;
                            // The layout direction is used as the axis index for Get and Set, so
                            // only values 0 and 1 get slot bars.
                            int d = (int) col.LayoutDirection;
                            if (d <= 1)
                            {
                                // Each child gets two 10-pixel bars on the layout axis, one at its
                                // leading edge for slot i and one at its trailing edge for slot
                                // i+1; the current slot is green, the rest blue. A child spanning
                                // x 100..180 gets bars at 100..110 and 170..180.
                                for (int i = 0; i < col.Count; i++)
                                {
                                    var e = col[i];
                                    var rect = e.GlobalBoundsClipped;
                                    float min = rect.Position.Get(d) + rect.Size.Get(d) - 10;
                                    paint.IsStroke = false;
                                    rect.Size = rect.Size.Set(10, d);
                                    paint.Color = _dropTarget.Item2 == i ? new SKColor(0, 255, 0, 128) : new SKColor(0, 0, 255, 128);
                                    canvas.DrawRect(rect.ToSkiaRect(), paint);
                                    rect.Position = rect.Position.Set(min, d);
                                    paint.Color = _dropTarget.Item2 == i + 1 ? new SKColor(0, 255, 0, 128) : new SKColor(0, 0, 255, 128);
                                    canvas.DrawRect(rect.ToSkiaRect(), paint);
                                }
                            }
                        }
                    }

                    // The blur is dropped for these fills: a translucent blue box at the drag
                    // position and a white box over the marker in the old slot.
                    if (_dragControl != null)
                    {
                        paint.MaskFilter.Dispose();
                        paint.MaskFilter = null;
                        paint.Color = new SKColor(64, 128, 255, 64);
                        paint.IsStroke = false;
                        var controlRenderer = _dragControl.GlobalBoundsClipped.ToSkiaRect();
                        controlRenderer.Location =
                            new SKPoint(_dragPosition.X, _dragPosition.Y);
                        canvas.DrawRect(controlRenderer, paint);
                        paint.Color = new SKColor(255, 255, 255, 128);
                        canvas.DrawRect(_dragIcon.GlobalBoundsClipped.ToSkiaRect(), paint);
                    }
                }
            }
            // Canvas bounds are drawn under this canvas's controls and editor bounds over them.
            if (_drawCanvasBounds)
                DrawBounds(canvas, _canvas.GetRoot(UILayer.Default), 0);
            base.Render(canvas, surface, deltaTime);

            //Draw bounds
            if (_drawEditorBounds)
                DrawBounds(canvas, GetRoot(UILayer.Default), 0);
        }

        /// <summary>
        /// Outlines each visible control and recurses into every child, even under invisible
        /// controls.
        /// </summary>
        private void DrawBounds(SKCanvas canvas, Control currentControl, int level)
        {
            if (currentControl.IsVisible())
            {
                using (var paint = new SKPaint())
                {
                    // Green and blue rise by 51 per level, so level 0 is red and level 5 is white;
                    // past that the unchecked byte cast wraps (level 6 gives 306, stored as 50).
                    byte by = (byte) (level * 51);
                    paint.Color = new SKColor(255, by, by, 255);
                    paint.IsStroke = true;
                    paint.IsAntialias = false;
                    var rf = currentControl.GlobalBoundsClipped;
                    canvas.DrawRect(rf.ToSkiaRect(), paint);
                }
            }

            foreach (var control in currentControl)
            {
                DrawBounds(canvas, control, level + 1);
            }
        }

        /// <summary>
        /// Order matters: the tool screens are built before the layout editor gets them as root,
        /// and EditMode is set last because its setter uses the toolbox container and layers.
        /// </summary>
        public UIEditor(UICanvas canvas)
        {
            _dropCandidates = new List<Control>();
            _pickBuffer = new List<Control>();

            _canvas = canvas;

            // The editor's own skin, and its shape and shading files, reload when they change on
            // disk.
            Skin = new UISkin();
            Skin.FilePath = WorldCreator.DataPath + "/editor_skin.xml";
            Skin.LoadNewShapeAndShadingInstance = true;
            Skin.AutoReload = true;
            Skin.WatchFile = true;
            Skin.Load();

            Skin.ShadingFile.WatchFile = Skin.ShadingFile.AutoReload = true;
            Skin.ShapeFile.WatchFile = Skin.ShapeFile.AutoReload = true;
            // Marker that holds the dragged control's old slot; DragControl copies the control's
            // size and name onto it.
            _dragIcon = new Control {Name = "Marker", LayoutMode = LayoutMode.Absolute};

            // The root ignores picking; the editor layer lays the toolbox and tool screens out
            // side by side.
            _editorRoot = canvas.Add(new Control {LayoutMode = LayoutMode.Fill, IgnorePicking = true}, UILayer.Default);
            _editorLayer = _editorRoot.AddGet(new Control
            {
                LayoutMode = LayoutMode.Fill, LayoutDirection = LayoutDirection.Horizontal, Selectable = true,
                IgnorePicking = true
            });
            _editorLayer.DragEnabled = true;
            // A press not used by the toolbox points the layout editor back at the tool screens
            // and selects the enabled control under the mouse, as one undo group; UpdateToolScreen
            // is unhooked since no template is being edited.
            _editorLayer.OnMouseDown += (c, e) =>
            {
                _editorWindow.LayoutEditor.OnControlValueChanged -= UpdateToolScreen;
                ActionManager.Get.OpenGroup("editorMouseDown");
                _editorWindow.LayoutEditor.SetRoot(_toolScreenContainer, false, true);
                _editorWindow.LayoutEditor.SelectControl(_toolScreenContainer.Pick(e.MousePosition, false, control => control.IsEnabledInHierarchy()), true);
                ActionManager.Get.CloseGroup();
            };
            _editorLayer.OnDragStart += (c, e) => StartDrag(null, e);
            // Holding left Ctrl on release drops a copy instead of moving the control.
            _editorLayer.OnDragEnd += (c, e) => DropControl(e.ModifierKeys.HasFlag(SDL_Keymod.LeftControl));
            _editorLayer.OnDragging += (c, e) => DragControl(e);
            _toolScreenContainer = _editorLayer.AddGet(new Control
            {
                LayoutMode = LayoutMode.Fill, LayoutDirection = LayoutDirection.Horizontal,
                Name = "toolScreenContainer"
            });
            // Edit-mode input state; the closing EditMode = false turns input on.
            _toolScreenContainer.InputEnabled = _toolScreenContainer.PassInputDown = false;
            
            // Same build as Rebuild and RefreshUI; the container's own template name is emptied
            // afterwards.
            WorldCreator3.Settings.WorldCreatorUI.Build(_toolScreenContainer);
            _toolScreenContainer.TemplateControl = "";

            _editorWindow = new UIEditorWindow(canvas);
            Add(_editorWindow, UILayer.Default);

            _editorWindow.LayoutEditor.SetRoot(_toolScreenContainer, _rootTemplate, false, false);
            _toolScreenContainer.UpdateFromTemplate(false);

            Control _popupLayer = Add(
                new Control() {LayoutMode = LayoutMode.Fill, Name = "popupLayer"},
                UILayer.Default);
            // Editor shortcuts. Undo and redo test KeyState != Up, so they also fire on a held
            // key, not just the first press.
            _popupLayer.OnKeyInput += (c, e) =>
            {
                if ((e.Key == SDL_Keycode.SDLK_DELETE) && (e.KeyState == InputState.Down))
                {
                    DeleteCurrentControl();
                }
                else if ((e.Key == SDL_Keycode.SDLK_z) && (e.KeyState != InputState.Up) &&
                         e.ModifierKeys.HasFlag(SDL_Keymod.LeftControl))
                {
                    ActionManager.Get.Undo();
                }
                else if ((e.Key == SDL_Keycode.SDLK_y) && (e.KeyState != InputState.Up) &&
                         e.ModifierKeys.HasFlag(SDL_Keymod.LeftControl))
                {
                    ActionManager.Get.Redo();
                }
                else if (e.Key == SDL_Keycode.SDLK_F11 && e.KeyState == InputState.Down)
                {
                    // F11 rebuilds the tool screens from scratch, dropping their overrides.
                    RefreshUI();
                }

                // F5 and F6 sit outside the else chain, so they toggle no matter which key branch
                // ran.
                if (e.Key == SDL_Keycode.SDLK_F5 && e.KeyState == InputState.Down)
                    _drawEditorBounds = !_drawEditorBounds;

                if (e.Key == SDL_Keycode.SDLK_F6 && e.KeyState == InputState.Down)
                    _drawCanvasBounds = !_drawCanvasBounds;
            };
            _popupLayer.OnScroll += (c, e) =>
            {
                // Scrolling while dragging cycles through the stacked candidates, wrapped into the
                // candidate count, and the drop target is recomputed at once.
                _dropCandidateIndex = (_dropCandidateIndex + (int) e.Scroll).Wrap(0, _dropCandidates.Count);
                if (_dropCandidates.Count > 1) _multipleCandidates = true;

                _dropTarget = GetDropTarget(e.MousePosition);
            };

            // The toolbox is a 200-pixel column; inserted at index 0 it sits left of the tool
            // screens.
            Control toolboxRoot = new Control
            {
                HorizontalLayoutMode = LayoutMode.Absolute,
                AbsoluteWidth = 200,
                VerticalLayoutMode = LayoutMode.Fill,
                LayoutDirection = LayoutDirection.Vertical,
                StyleName = "toolbox",
            };
            _editorLayer.Insert(0, toolboxRoot);
            Control toolbar = toolboxRoot.AddGet(new Control
            {
                LayoutDirection = LayoutDirection.Horizontal,
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink
            });
            Control l = toolbar.AddGet(new Control
            {
                Text = "Save", StyleName = "toolboxButton", HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Content, Margin = new Margin(8)
            });
            // Calls WorldCreator.SaveAll, not this class's SaveAll.
            l.OnClick += (c, e) => { WorldCreator.SaveAll(); };
            _toolboxContainer = toolboxRoot.AddGet(new Control
            {
                LayoutMode = LayoutMode.Fill,
                LayoutDirection = LayoutDirection.None,
                Name = "toolboxContainer"
            });
            // The template list and the drag layer both fill the toolbox container, which has no
            // layout direction, so the drag layer lies over the list and gets presses first.
            _templateList = new Control
            {
                LayoutMode = LayoutMode.Fill,
                LayoutDirection = LayoutDirection.Vertical,
                Name = "templateList",
                VerticalScroll = true,
                ClipContent = true
            };
            _toolboxContainer.Add(_templateList);
            Control dragHandle = _toolboxContainer.AddGet(new Control
            {
                LayoutMode = LayoutMode.Fill, Name = "templateDragLayer", Selectable = true,
                DragEnabled = false
            });
            dragHandle.OnMouseDown += (ctrl, ev) =>
            {
                // Finds the entry or preview item under the mouse, as both carry a TemplateTag.
                Control p = _toolboxContainer.Pick(ev.MousePosition, true, (control) => control.Tag is TemplateTag);
                if (p != null)
                {
                    TemplateTag tta = p.Tag as TemplateTag;
                    _templateDragControl = tta.itemControl;
                    // Dragging is enabled only after a press on an entry and disabled again at
                    // drag end, so other presses never drag.
                    dragHandle.DragEnabled = true;

                    ActionManager.Get.OpenGroup("selectStart");
                    // The template's source control becomes the layout editor's root.
                    // UpdateToolScreen is removed before being added so it is hooked once, and
                    // edits to the template then rebuild the tool screens.
                    _editorWindow.LayoutEditor.SetRoot(tta.sourceControl, null, true, true);
                    _editorWindow.LayoutEditor.OnControlValueChanged -= UpdateToolScreen;
                    _editorWindow.LayoutEditor.OnControlValueChanged += UpdateToolScreen;
                    _editorWindow.LayoutEditor.SelectControl(tta.sourceControl, true);
                    ActionManager.Get.CloseGroup();
                    // Used, so that the editor layer beneath does not turn the editor back to the
                    // tool screen.
                    ev.Use();
                }
                else
                {
                    _templateDragControl = null;
                }
            };
            dragHandle.OnDragStart += (c, e) =>
            {
                if (_templateDragControl != null)
                    StartDrag(_templateDragControl, e);
            };
            dragHandle.OnDragging += (c, e) =>
            {
                if (_templateDragControl != null)
                    DragControl(e);
            };
            dragHandle.OnDragEnd += (c, e) =>
            {
                // A template dragged from the toolbox is always dropped as a copy.
                if (_templateDragControl != null)
                {
                    DropControl(true);
                    dragHandle.DragEnabled = false;
                    _templateDragControl = null;
                }
            };

            // First entry: an empty control with no template name, so dropping it inserts a plain
            // new control.
            _templateList.Add(CreateTemplateEntry(new Control(), "Toolbox", false));

            // Each template pair holds a name (Item1) and a control (Item2).
            foreach (var ctn in _canvas.ControlTemplateFile.GetTemplates())
                _templateList.AddGet(CreateTemplateEntry(ctn.Item2, ctn.Item1));

            _canvas.ControlTemplateFile.OnTemplateAdded += tmpl =>
                _templateList.AddGet(CreateTemplateEntry(tmpl.Item2, tmpl.Item1));
            // Removed entries are found by reference to their source control.
            _canvas.ControlTemplateFile.OnTemplateRemoved += tmpl =>
                _templateList.FindControl(rt => ReferenceEquals((rt.Tag as TemplateTag)?.sourceControl, tmpl.Item2), false, false)
                    .Remove();
            // A changed template's entry is found by name, ignoring case, and rebuilt at the same
            // index so the list order holds.
            _canvas.ControlTemplateFile.OnTemplateChanged += tmpl =>
            {
                var ctrl = _templateList.FindControl(rt =>
                    ((TemplateTag) rt.Tag).sourceControl.Name.Equals(tmpl.Item1,
                        StringComparison.InvariantCultureIgnoreCase), false, false);
                var index = _templateList.IndexOf(ctrl);
                ctrl.Remove();
                tmpl.Item2.Name = tmpl.Item1;
                _templateList.Insert(index, CreateTemplateEntry(tmpl.Item2, tmpl.Item1));
            };

            // Runs the off branch: tool screens take input and editor controls are disabled.
            EditMode = false;
        }

        /// <summary>
        /// Deletes the selected control as an undoable action, then selects its previous sibling
        /// or, failing that, its parent; undo reinserts it at its old index and selects it.
        /// </summary>
        private void DeleteCurrentControl()
        {
            Control control = _editorWindow.LayoutEditor.SelectedControl;
            if (control?.Parent == null) return;
            Control focus = GetFocusControl();
            // While a text box has focus, Delete edits text instead of removing controls.
            if (focus != null && focus.IsOrHasParent<TextInput.TextBox>()) return;
            Control previous = _editorWindow.LayoutEditor.SelectedControl.PreviousControl;
            Control parent = _editorWindow.LayoutEditor.SelectedControl.Parent;
            int index = control.Parent.IndexOf(control);
            ActionManager.Get.Do("component_delete", () =>
            {
                parent.Remove(control);
                _editorWindow.LayoutEditor.SelectControl(previous ?? parent, false);
            }, () =>
            {
                parent.Insert(index, control);
                _editorWindow.LayoutEditor.SelectControl(control, false);
            });
        }

        /// <summary>
        /// Runs only while the layout editor shows the tool screens; rebuilds them, keeps their
        /// overrides and reselects by path.
        /// </summary>
        public void Rebuild()
        {
            if (!ReferenceEquals(_editorWindow.LayoutEditor.SelectedRoot, _toolScreenContainer)) return;
            string path = _editorWindow.LayoutEditor.SelectedControl.GetPath();
            // Drops the path's first segment, e.g. "x/a/b" gives "/a/b"; a null path or one
            // without "/" gives "".
            int? start = path?.IndexOf("/");
            path = start >= 0 ? path.Substring(start.Value) : "";
            // The copy keeps the old controls' overrides for KeepOverrides after the container is
            // cleared.
            Control previous = _toolScreenContainer.Duplicate();
            _toolScreenContainer.ClearAndDelete();
            // Built again as at the start (and by RefreshUI), keeping what its controls override.
            WorldCreatorUI.Build(_toolScreenContainer);
            UIBuilder.KeepOverrides(_toolScreenContainer, previous);
            _editorWindow.LayoutEditor.SetRoot(_toolScreenContainer, false, false);
            _editorWindow.LayoutEditor.SelectControl(_toolScreenContainer.GetFromPath(path) ?? _toolScreenContainer, false);
            // Undo history is cleared since its actions hold controls that no longer exist.
            ActionManager.Get.Clear();
        }

        /// <summary>
        /// Unlike Rebuild, keeps no overrides, selection or undo history.
        /// </summary>
        public void RefreshUI()
        {
            _toolScreenContainer.ClearAndDelete();
            WorldCreator3.Settings.WorldCreatorUI.Build(_toolScreenContainer);
        }

        /// <summary>
        /// Hooked while a template is edited, so the tool screens rebuild from the changed
        /// template.
        /// </summary>
        private void UpdateToolScreen()
        {
            _toolScreenContainer.UpdateFromTemplate(false);
        }

        /// <summary>
        /// The first call of a drag saves the control's layout, makes it absolute at its on-screen
        /// size and moves it to the overlay; every call then repositions it and picks drop
        /// candidates.
        /// </summary>
        private void DragControl(InputEvent a)
        {
            _dragDistance = 0;
            if (_dragControl == null) return;
            _lastMousePosition = a.MousePosition;
            if (_dragParent == null)
            {
                _dragHorizontalLayoutMode = _dragControl.HorizontalLayoutMode;
                _dragVerticalLayoutMode = _dragControl.VerticalLayoutMode;
                _dragAbsoluteSize = _dragControl.AbsoluteSize;
                _dragMargin = _dragControl.Margin;
                _dragAlignment = new Vector2(_dragControl.HorizontalAlignment, _dragControl.VerticalAlignment);
                _dragTemplateControl = _dragControl.TemplateControl;
                // The template name is saved above and cleared for the drag; DropControl puts it
                // back.
                _dragControl.TemplateControl = "";
                _dragControl.AbsoluteSize = _dragControl.GlobalBoundsClipped.Size;
                _dragBounds = _dragControl.GlobalBoundsClipped;
                _dragControl.LayoutMode = LayoutMode.Absolute;
                _dragControl.HorizontalAlignment = -1;
                _dragControl.VerticalAlignment = -1;
                _dragParent = _dragControl.Parent;
                _dragIndex = _dragParent.IndexOf(_dragControl);
                // Locals keep the control and parent for the deferred action.
                var thisMovingControl = _dragControl;
                Control parent = _dragParent;
                _dragIcon.AbsoluteSize = thisMovingControl.GlobalBoundsClipped.Size;
                _dragIcon.Name = thisMovingControl.Name;
                //Detach
                DeferEvent(() =>
                {
                    thisMovingControl.Parent.Remove(thisMovingControl);
                    parent.Insert(_dragIndex, _dragIcon);
                    _canvas.Add(thisMovingControl, UILayer.Overlay);
                    _canvas.Update();
                });
            }

            // Top-left of the dragged control: mouse minus the grab offset.
            _dragPosition = a.MousePosition - _dragOffset;
            _pickBuffer.Clear();
            // Candidates exclude the dragged control, its descendants, the marker, locked controls
            // and controls with LockChildren.
            _toolScreenContainer.PickAll(a.MousePosition, _pickBuffer, false,
                control => !control.IsParent(_dragControl) && !ReferenceEquals(control, _dragControl) &&
                           !ReferenceEquals(control, _dragIcon) && !control.IsLocked() && !control.LockChildren);
            // A generated control can only be dropped back into its own parent.
            if (_dragControl.WasGenerated)
            {
                _pickBuffer.Clear();
                _pickBuffer.Add(_dragParent);
                _dropCandidateIndex = 0;
            }
            else
            {
                // If the candidate chosen by scrolling is still under the mouse, it stays chosen
                // at its new index; otherwise the first candidate is used.
                if (_dropCandidateIndex < _dropCandidates.Count
                    && _pickBuffer.Contains(_dropCandidates[_dropCandidateIndex]))
                {
                    _dropCandidateIndex = _pickBuffer.IndexOf(_dropCandidates[_dropCandidateIndex]);
                }
                else
                {
                    _dropCandidateIndex = 0;
                    _multipleCandidates = false;
                }
            }

            // New picks become the candidates and the old list becomes the next scratch buffer.
            Helper.Swap(ref _pickBuffer, ref _dropCandidates);

            _dropTarget = GetDropTarget(a.MousePosition);

            // With absolute layout, the margin places the overlay control at the drag position.
            _dragControl.Margin = new Margin(_dragPosition.X, _dragPosition.Y, 0, 0);
        }

        /// <summary>
        /// Slot is the first child whose midpoint on the layout axis lies past the mouse, else
        /// Count; e.g. vertical children at y 0..40 and 40..80 with mouse y 50 give slot 1
        /// (midpoint 60). Layout None always gives Count.
        /// </summary>
        private System.ValueTuple<Control, int> GetDropTarget(Vector2 a)
        {
            Control filteredControl = _dropCandidateIndex < _dropCandidates.Count ? _dropCandidates[_dropCandidateIndex] : null;
            if (filteredControl == null) return new System.ValueTuple<Control, int>(null, 0);

            int direction = (int) filteredControl.LayoutDirection;

            if (filteredControl.LayoutDirection != LayoutDirection.None)
                for (int j = 0; j < filteredControl.Count; j++)
                {
                    if (a.Get(direction) < filteredControl[j].GlobalBoundsClipped.Position.Get(direction) + filteredControl[j].GlobalBoundsClipped.Size.Get(direction) * 0.5f)
                    {
                        return new System.ValueTuple<Control, int>(filteredControl, j);
                    }
                }

            return new System.ValueTuple<Control, int>(filteredControl, filteredControl.Count);
        }

        public void SaveAll()
        {
        }

        private void DropControl(bool copy)
        {
            // A press released without a move is a click: DragControl saved and changed nothing.
            if (_dragParent == null) _dragControl = null;
            if (_dragControl == null) return;
            
            // Saved settings are restored before reinserting, in both branches.
            _dragControl.TemplateControl = _dragTemplateControl;
            _dragControl.HorizontalLayoutMode = _dragHorizontalLayoutMode;
            _dragControl.VerticalLayoutMode = _dragVerticalLayoutMode;
            _dragControl.AbsoluteSize = _dragAbsoluteSize;
            _dragControl.Margin = _dragMargin;
            _dragControl.HorizontalAlignment = _dragAlignment.X;
            _dragControl.VerticalAlignment = _dragAlignment.Y;

            // Locals let the deferred action work after the fields are cleared below.
            Control ctrl = _dragControl;
            Control newParent = _dragParent;
            int index = _dragIndex;

            // A target is dropped into only if it is not the dragged control.
            if (_dropTarget.Item1 != null && !ReferenceEquals(ctrl, _dropTarget.Item1))
            {
                Control targetParent = _dropTarget.Item1;
                int targetIndex = _dropTarget.Item2;
                DeferEvent(() =>
                {
                    if (newParent == null) return;
                    _canvas.Remove(ctrl, UILayer.Overlay);
                    // In the same parent, the marker sits in a slot; if it is before the target,
                    // removing it shifts the target left, e.g. marker at 1 and target 3 gives 2.
                    if (ReferenceEquals(targetParent, newParent))
                    {
                        int ind = newParent.IndexOf(_dragIcon);
                        if (ind >= 0 && ind < targetIndex) targetIndex--;
                    }

                    newParent.Remove(_dragIcon);
                    // Template entries (Tag set) yield a fresh control using the template name;
                    // others are duplicated. The original returns to its old slot outside the
                    // action, so undo removes only the copy.
                    if (copy)
                    {
                        Control newControl = ctrl.Tag != null
                            ? new Control {TemplateControl = ctrl.TemplateControl}
                            : ctrl.Duplicate();
                        // Saved so undo can return the editor to the template it was editing
                        // before the drop.
                        Control previousSelection = _editorWindow.LayoutEditor.SelectedControl;
                        Control previousRoot = _editorWindow.LayoutEditor.SelectedRoot;
                        bool wasTemplate = _editorWindow.LayoutEditor.IsTemplate;
                        ActionManager.Get.Do("component_copy_drop", () =>
                        {
                            targetParent.Insert(targetIndex, newControl);
                            _editorWindow.LayoutEditor.SetRoot(_toolScreenContainer, false, false);
                            _editorWindow.LayoutEditor.SelectControl(newControl, false);
                        }, () =>
                        {
                            targetParent.Remove(newControl);
                            _editorWindow.LayoutEditor.SetRoot(previousRoot, wasTemplate, false);
                            _editorWindow.LayoutEditor.SelectControl(previousSelection, false);
                        });
                        newParent.Insert(index, ctrl);
                    }
                    else
                    {
                        // A move is undone by inserting the control back at its old index in its
                        // old parent.
                        ActionManager.Get.Do("component_move_drop", () =>
                        {
                            targetParent.Insert(targetIndex, ctrl);
                            _editorWindow.LayoutEditor.SelectControl(ctrl, false);
                        }, () =>
                        {
                            newParent.Insert(index, ctrl);
                            _editorWindow.LayoutEditor.SelectControl(ctrl, false);
                        });
                    }

                    _canvas.Update();
                });
            }
            else
            {
                // Without a target the control returns to its old slot; dropped over the template
                // list, a control not from a template entry is offered as a new template.
                bool askForName = _templateList.GlobalBoundsClipped.Contains(_lastMousePosition) && !(ctrl.Tag is TemplateTag);
                DeferEvent(() =>
                {
                    _canvas.Remove(ctrl, UILayer.Overlay);
                    if (newParent == null) return;
                    newParent.Remove(_dragIcon);
                    newParent.Insert(index, ctrl);
                    _canvas.Update();
                    if (askForName)
                    {
                        ShowDialog(UIDialog.CreateTextField("Rename to: ", ctrl.Name, data =>
                        {
                            if (data.DialogResult == UIDialog.DialogResult.Ok)
                            {
                                // A blank name or one already in the template file aborts the
                                // dialog and adds nothing.
                                if (string.IsNullOrWhiteSpace(data.Text) || _canvas.ControlTemplateFile.Get(data.Text) != null)
                                    data.Abort();
                                else
                                    _canvas.ControlTemplateFile.Add(data.Text, ctrl.Duplicate());
                            }
                        }, null));
                    }
                });
            }

            // Clearing these ends the drag, and Render stops drawing its marks.
            _dropTarget.Item1 = null;
            _dragControl = null;
            _dragParent = null;
        }
        
        /// <summary>
        /// Only records the control and grab offset; nothing moves until the first DragControl. A
        /// null sender means a drag on the editor layer, so the control is picked.
        /// </summary>
        private void StartDrag(Control sender, InputEvent e)
        {
            if (sender == null)
            {
                sender = Pick(e.MousePosition);
                if (sender?.Parent == null) return;
            }


            // Grab offset from the control's top-left, used by DragControl for _dragPosition.
            _dragOffset = e.MousePosition - sender.GlobalBoundsClipped.Position;
            _dragControl = sender;
        }
        
        /// <summary>
        /// Excludes locked controls, the dragged control and its descendants, the marker, the
        /// container itself and controls that cannot be removed.
        /// </summary>
        private Control Pick(Vector2 pos)
        {
            return _toolScreenContainer.Pick(pos, true, c => !c.IsLocked() && !c.IsParent(_dragControl) &&
                                                             !ReferenceEquals(c, _dragControl) && !ReferenceEquals(c, _dragIcon) &&
                                                             !ReferenceEquals(c, _toolScreenContainer) && c.CanRemove);
        }

        /// <summary>
        /// Entry is a header with title and delete button over a clipped preview (100–200 by 25–50)
        /// of an item built from the template by name; template.Name is set on the passed control.
        /// </summary>
        private Control CreateTemplateEntry(Control template, string name, bool useTemplate = true)
        {
            Control entry = new Control
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical,
                Padding = new Margin(8, 2, 8, 8)
            };
            Control header = entry.AddGet(new Control
            {
                VerticalLayoutMode = LayoutMode.Shrink,
                HorizontalLayoutMode = LayoutMode.Fill,
                LayoutDirection = LayoutDirection.Horizontal
            });
            header.AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Content,
                Text = name,
                StyleName = "templateTitle"
            });
            Control deleteButton = header.AddGet(new Control
            {
                LayoutMode = LayoutMode.Absolute,
                AbsoluteSize = new Vector2(15, 15),
                StyleName = "templateDelete",
                Text = "x"
            });
            // After confirmation the template is removed by name; OnTemplateRemoved then removes
            // this entry.
            deleteButton.OnClick += (c, e) =>
                ShowDialog(UIDialog.CreateOkCancel("Are you sure to remove the template?", info =>
                {
                    if (info.DialogResult == UIDialog.DialogResult.Ok)
                        _canvas.ControlTemplateFile.Remove(name);
                }));
            Control preview = entry.AddGet(new Control
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                Padding = new Margin(4),
                StyleName = "templatePreview"
            });
            // The preview keeps presses from reaching its item.
            preview.PassInputDown = false;
            preview.MinWidth = 100;
            preview.MaxWidth = 200;
            preview.MinHeight = 25;
            preview.MaxHeight = 50;
            preview.ClipContent = true;
            Control item = preview.AddGet(new Control());
            item.TemplateControl = useTemplate ? name : "";
            template.Name = name;
            // Entry and item share one tag linking the dragged item to the template's source
            // control.
            item.Tag = entry.Tag = new TemplateTag(item, template);
            return entry;
        }

        /// <summary>
        /// Tags template entries: itemControl is what a toolbox drag moves, sourceControl is the
        /// template opened in the layout editor.
        /// </summary>
        private class TemplateTag
        {
            public readonly Control itemControl;
            public readonly Control sourceControl;

            public TemplateTag(Control itemControl, Control sourceControl)
            {
                this.itemControl = itemControl;
                this.sourceControl = sourceControl;
            }
        }
    }
}
