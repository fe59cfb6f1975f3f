using System;
using System.Numerics;
using Annotations;
using BoolEditors;
using SkiaSharp;
using Veldrid.Sdl2;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State;

/// <summary>
/// Base for editable item lists. Subclasses supply Add, Remove, Select, Duplicate and the undo step
/// for a move. This class handles keyboard shortcuts, drag-to-reorder and drag-to-delete.
/// </summary>
[LabelAttribute("modifylist")]
public abstract class ModifyListState : ControlState
{
	//UI
	protected string containerName;
	protected string itemTemplate;
	protected string addButtonName;
	protected bool invert;

	//references
	protected Control addButton;
	protected Control air;
	protected Control container;

	private bool isVertical;
	private RectF dragRect;
	private Vector2 mouseDragStart;
	private Vector2 currentMouse;
	private Control draggedControl;
	private int insertLocation;
	private int currentIndex;

	[UIEditorAttributeString(null)]
	public string Container
	{
		get => containerName;
		set
		{
			containerName = value;
			Refresh();
		}
	}

	[UIEditorAttributeString(null)]
	public string ItemTemplate
	{
		get => itemTemplate;
		set
		{
			itemTemplate = value;
			Refresh();
		}
	}

	[UIEditorAttributeString(null)]
	public string AddButton
	{
		get => addButtonName;
		set
		{
			addButtonName = value;
			Refresh();
		}
	}

	[BoolEditor(null)]
	public bool Invert
	{
		get => invert;
		set
		{
			invert = value;
			Refresh();
		}
	}

	protected ModifyListState()
	{
		//nothing yet
	}

	/// <summary>
	/// A state binds to one control only. Passing the same control again does nothing; passing a
	/// different one throws.
	/// </summary>
	public override void SetControl(Control control)
	{
		//already set => ignore
		if (this.control == control) return;

		//trying to set control to different one
		if (this.control != null) throw new NotSupportedException();

		//store control
		this.control = control;
		Refresh();
	}

	public override void Refresh()
	{
		// Unhook from the current add button and control before the lookups below replace them, so
		// handlers are never attached twice.
		Release();
		// A control stored in the custom property takes priority over the named lookup, and the
		// control's Tag is the last fallback.
		var custom = control?.GetCustomProperty(Settings.Properties.DefaultAddButtonName, true) as Control;
		if (custom != null)
			addButton = custom;
		else
			addButton = control?.FindControl(c => c.Name == addButtonName, true) ?? control?.Tag as Control;

		container = control?.FindControl(c => c.Name == containerName, true);
		if (container != null)
			isVertical = container.LayoutDirection == LayoutDirection.Vertical;

		if (control != null) control.OnKeyInput += ControlOnKeyInput;
		if (addButton != null) addButton.OnClick += AddButtonOnClick;

		UpdateUI();
	}

	private void AddButtonOnClick(Control arg1, InputEvent arg2)
	{
		Add(arg1, arg2, true);
	}

	private void ControlOnKeyInput(Control arg1, InputEvent arg2)
	{
		// Shortcuts apply only while this list or a child has focus and an item is selected.
		if (!control.HasThisOrChildFocus() || air == null) return;
		if (arg2.KeyState == InputState.Up && arg2.Key == SDL_Keycode.SDLK_DELETE)
		{
			// Clearing the selection at once makes a second Delete before the deferred removal
			// runs return early.
			var a = air;
			air = null;

			control.Canvas.DeferEvent(() =>
			{
				container.Remove(a);
				// Removal and deselection are grouped, so one undo restores both.
				ActionManager.Get.OpenGroup(string.Format(Util.Localization.Get("Delete_Placeholder"), Util.Localization.Get("Action_ModifyList")));
				this.Remove(a, true);
				this.Select(null, new InputEvent(), true);
				ActionManager.Get.CloseGroup();
			});
		}
		else if ((arg2.KeyState == InputState.Down || arg2.KeyState == InputState.Repeat) && arg2.ModifierKeys.HasFlag(SDL_Keymod.KMOD_CTRL))
		{
			if (arg2.Key == SDL_Keycode.SDLK_c)
			{
				Copy();
			}
			else if (arg2.Key == SDL_Keycode.SDLK_v)
			{
				Paste();
				UpdateUI();
				control.Focus();
			}
		}
	}

	/// <summary>
	/// Copy and Paste do nothing unless a subclass overrides them.
	/// </summary>
	public virtual void Copy()
	{
	}

	public virtual void Paste()
	{
	}

	public override void Release()
	{
		if (addButton != null) addButton.OnClick -= AddButtonOnClick;
		if (control != null) control.OnKeyInput -= ControlOnKeyInput;
	}

	/// <summary>
	/// With Invert, new items go to the front. The new item becomes the selection.
	/// </summary>
	protected void AddElement(Control c)
	{
		//add item
		if (Invert)
			container.Insert(0, c);
		else
			container.Add(c);

		air = c;

		//add events
		c.OnDragStart += ControlDragStart;
		c.OnDragging += ControlDragging;
		c.OnDragEnd += ControlDragEnd;
		c.OnDoubleClick += ControlDoubleClick;
		c.OnMouseDown += (a, e) =>
		{
			air = a;
			Select(a, e, true);
		};

		//allow dragging move
		c.DragEnabled = true;
	}

	private void ControlDoubleClick(Control arg1, InputEvent arg2)
	{
		// Only a right-button double-click duplicates.
		if (arg2.MouseButton != Veldrid.MouseButton.Right) return;
		Duplicate(arg1);
		UpdateUI();
	}

	private void ControlDragEnd(Control arg1, InputEvent arg2)
	{
		//remove drag indicator event again
		control.Canvas.OnAfterControlsRender -= CanvasAfterRender;

		// -2 means the drop landed in the delete box and -1 means no move; any other value is an
		// insert slot.
		if (insertLocation == -2)
		{
			var a = air;
			air = null;

			//delete dragged element
			control.Canvas.DeferEvent(() =>
			{
				container.Remove(a);
				ActionManager.Get.OpenGroup(string.Format(Util.Localization.Get("Delete_Placeholder"), Util.Localization.Get("Action_ModifyList")));
				this.Remove(a, true);
				this.Select(null, new InputEvent(), true);
				ActionManager.Get.CloseGroup();
			});
		}
		else if (insertLocation != -1)
		{
			// Copied into locals because draggedControl is cleared below, before the deferred
			// action runs.
			var moved = draggedControl;
			var location = insertLocation;

			//calculate proper insert position
			var insertIndex = Invert ? container.Count - location : location;

			//move dragged element
			container.Canvas.DeferEvent(() =>
			{
				//manually call onControlMove to create an undo step
				OnControlMoved(moved, insertIndex);

				//move element
				container.Insert(location, moved);
			});
		}

		// With no dragged control, GetInsertLocation returns -1 until the next drag starts.
		draggedControl = null;
	}

	private void ControlDragging(Control arg1, InputEvent arg2)
	{
		currentMouse = arg2.MousePosition;
		insertLocation = GetInsertLocation();
	}

	private void ControlDragStart(Control arg1, InputEvent arg2)
	{
		control.Canvas.OnAfterControlsRender += CanvasAfterRender;
		dragRect = arg1.GlobalBounds;
		currentMouse = mouseDragStart = arg2.MousePosition;
		draggedControl = arg1;
		insertLocation = GetInsertLocation();
		// Kept so that dropping directly after the dragged item, which would not change the order,
		// is ignored.
		currentIndex = container.IndexOf(arg1);
	}

	private void CanvasAfterRender(UIRenderInfo obj)
	{
		var willBeDeleted = insertLocation == -2;
		var r = dragRect;
		// The ghost follows the cursor by the drag offset. For example, dragRect at (10,20) with
		// the mouse moved from (50,50) to (60,80) draws at (20,50).
		r.Position += currentMouse - mouseDragStart;
		var col = WorldCreator.User.Highlight;
		var col2 = willBeDeleted ? new SKColor(255, 0, 0, 128) : new SKColor(col.Red, col.Green, col.Blue, 128);

		using var p = new SKPaint
		{
			Color = col2
		};

		//draw dragged element
		obj.Canvas.DrawRoundRect(new SKRoundRect(r.ToSkiaRect(), 5), p);
		WorldCreator.DrawDeleteBox(currentMouse);

		//no insert indicator => stop
		if (insertLocation < 0) return;

		RectF insertAreaRect;
		// A slot equal to Count means after the last item, so the 2 px bar goes below it
		// (vertical) or to its right.
		if (insertLocation == container.Count)
		{
			//directly use width from last element
			insertAreaRect = container[^1].GlobalBoundsClipped;

			//draw on the side which fits the direction
			if (isVertical)
				insertAreaRect = new RectF(insertAreaRect.Left, insertAreaRect.Bottom, insertAreaRect.Width, 2);
			else
				insertAreaRect = new RectF(insertAreaRect.Right, insertAreaRect.Top, 2, insertAreaRect.Height);
		}
		else
		{
			//directly use width from element at insert position
			insertAreaRect = container[insertLocation].GlobalBoundsClipped;

			//draw on the side which fits the direction
			if (isVertical)
				insertAreaRect = new RectF(insertAreaRect.Left, insertAreaRect.Top - 2, insertAreaRect.Width, 2);
			else
				insertAreaRect = new RectF(insertAreaRect.Left - 2, insertAreaRect.Top, 2, insertAreaRect.Height);
		}

		using (var zP = new SKPaint
		       {
			       Color = col
		       })
		{
			obj.Canvas.DrawRect(insertAreaRect.ToSkiaRect(), zP);
		}
	}

	/// <summary>
	/// Returns -2 for the delete box, -1 for no valid drop, or a slot from 0 to Count. The delete
	/// box is checked before the container bounds, so it works outside the list.
	/// </summary>
	private int GetInsertLocation()
	{
		//check for invalid elements => no indicator
		if (draggedControl == null) return -1;

		//cursor is inside remove area => no indicator
		if (WorldCreator.IsInsideDeleteBox(currentMouse)) return -2;

		//cursor isn't inside the container => no insert
		//hovering over self => no insert
		if (!container.GlobalBoundsClipped.Contains(currentMouse) || draggedControl.GlobalBoundsClipped.Contains(currentMouse))
			return -1;

		//calculate insert, insert next to touched elements
		for (var i = 0; i < container.Count; i++)
		{
			var c = container[i];

			//can be x / y depending on direction
			float cursorPos;
			float posInObj;
			if (isVertical)
			{
				cursorPos = currentMouse.Y;
				posInObj = c.GlobalBoundsClipped.Bottom;
			}
			else
			{
				cursorPos = currentMouse.X;
				posInObj = c.GlobalBoundsClipped.Right;
			}

			//no insert since we are hovering ourself
			//no insert since we are directly infront of ourself
			if (cursorPos < posInObj)
			{
				// Landing on the dragged item, or on the slot just after it, would leave the order
				// unchanged.
				if (c == draggedControl || i == currentIndex + 1) return -1;
				return i; //insert at hovered object
			}
		}

		//hovering element  with mouse below, so prevent insert at end if we are it at the last element
		return container[^1] == draggedControl ? -1 : container.Count;
	}

	public override void UpdateData(bool recordAction)
	{
	}

	protected abstract void Duplicate(Control c);
	protected abstract void OnControlMoved(Control c, int insertIndex);
	protected abstract void Select(Control c, InputEvent e, bool recordAction);
	protected abstract void Add(Control c, InputEvent e, bool recordAction);
	protected abstract void Remove(Control c, bool recordAction);

	public abstract override void UpdateUI();
}
