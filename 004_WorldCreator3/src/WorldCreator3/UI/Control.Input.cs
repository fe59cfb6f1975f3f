using System.Diagnostics;
using System.Numerics;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.UI.Skin.Style;

namespace WorldCreator3.UI;

/// <summary>
/// Input routing. Pointer events go to the control that Pick finds under the mouse (children of a
/// control with PassInputDown false are not entered) and then bubble up to the control the
/// canvas sent them to, until a handler calls Use. Key input goes to every enabled control,
/// children first; key handlers check the focus themselves. Character input goes to the focused
/// control.
/// </summary>
public partial class Control
{
    /// <summary>
    /// Distance in pixels that the mouse must move before a DelayDragging control starts its drag.
    /// </summary>
    private const float DelayDragDistance = 5;
    private const double DoubleClickSeconds = 0.4;
    private const float ScrollStep = 30;

    /// <summary>
    /// A property rather than an event, so that object initializers can set it.
    /// </summary>
    public Action<Control, InputEvent> OnMouseDown { get; set; }
    public event Action<Control, InputEvent> OnMouseUp;
    public event Action<Control, InputEvent> OnClick;
    public event Action<Control, InputEvent> OnDoubleClick;
    public event Action<Control, InputEvent> OnMouseEnter;
    public event Action<Control, InputEvent> OnMouseLeave;
    public event Action<Control, InputEvent> OnHover;
    public event Action<Control, InputEvent> OnScroll;
    public event Action<Control, InputEvent> OnKeyInput;
    public event Action<Control, InputEvent> OnCharacterInput;

    /// <summary>
    /// Key input while this control or one of its children has the focus.
    /// </summary>
    public event Action<Control, InputEvent> OnKey;
    public event Action<Control, InputEvent> OnDragStart;
    public event Action<Control, InputEvent> OnDragging;
    public event Action<Control, InputEvent> OnDragEnd;

    /// <summary>
    /// Cursor shown over this control; null leaves the choice to its parent.
    /// </summary>
    public SDL_SystemCursor? Cursor { get; set; }

    /// <summary>
    /// True from StartDrag until the mouse button is released (for DelayDragging controls also
    /// while the drag waits for the mouse to move).
    /// </summary>
    public bool IsDragged { get; private set; }

    /// <summary>
    /// Hover while the mouse is over this control (see OnMouseEnter and OnMouseLeave).
    /// </summary>
    public ControlInputState CurrentState { get; private set; }
    private bool dragPending;
    private Vector2 dragStart;

    // Kept on the control that the canvas sends the events to.
    private List<Control> hoverChain, pressChain;
    private MouseButton pressButton;
    private Control lastClicked;
    private long lastClickTime;

    /// <summary>
    /// Handles an input event. With route (as the canvas calls it) the event is routed through
    /// this control's subtree; without, only this control's handlers are raised.
    /// </summary>
    public void InputEvent(InputEvent e, bool route)
    {
        if (e.Used || e.Deleted || !Enabled) return;
        if (!route)
        {
            Raise(e);
            return;
        }

        switch (e.Type)
        {
            case InputEventType.KeyInput:
                Broadcast(e);
                return;
            case InputEventType.CharacterInput:
                FindControl(c => c.hasFocus, true, true)?.Raise(e);
                return;
            case InputEventType.MouseMove:
                Hover(e);
                return;
        }

        bool press = e.Type is InputEventType.MouseDown or InputEventType.MouseUp;
        List<Control> chain = InputChain(e.MousePosition, press ? TakesPress : null);
        switch (e.Type)
        {
            case InputEventType.MouseDown:
                MousePress(e, chain);
                break;
            case InputEventType.MouseUp:
                MouseRelease(e, chain);
                break;
            case InputEventType.Scroll:
                Bubble(e, chain);
                Control scrolled = chain.Find(c => c.maxScrollOffset > 0);
                if (scrolled != null && !e.Used && !e.Deleted)
                {
                    scrolled.VerticalScrollOffset = Math.Clamp(scrolled.verticalScrollOffset - e.Scroll * ScrollStep, 0, scrolled.maxScrollOffset);
                    OnScrolled();
                    e.Use();
                }
                break;
        }
        if (chain.Exists(c => c.DiscardInput)) e.Use();
    }

    /// <summary>
    /// The picked control and its ancestors up to this control; just this control when the mouse
    /// is over it but over nothing pickable inside it. An input layer that draws and holds nothing
    /// (such as the UI editor's template drag layer) comes first, and what its handlers leave goes
    /// on to the control beneath it.
    /// </summary>
    private List<Control> InputChain(Vector2 point, Func<Control, bool> filter = null)
    {
        var picked = new List<Control>();
        PickAll(point, picked, false, filter, false, true);
        var chain = new List<Control>();
        int i = 0;
        for (; i < picked.Count - 1 && IsBare(picked[i]); i++)
            chain.Add(picked[i]);
        Control target = i < picked.Count ? picked[i] : ClippedContains(point) ? this : null;
        for (Control c = target; c != null; c = c == this ? null : c.Parent)
            chain.Add(c);
        return chain;
    }

    /// <summary>
    /// A control that draws nothing and holds nothing: an input layer.
    /// </summary>
    private static bool IsBare(Control c)
        => c.Count == 0 && string.IsNullOrEmpty(c.StyleName) && string.IsNullOrEmpty(c.Text);

    /// <summary>
    /// A bare control with no press handler (an input layer such as the UI editor's popupLayer,
    /// there for key and scroll input) lets presses through to what lies beneath it.
    /// </summary>
    private static bool TakesPress(Control c)
        => !IsBare(c) || c.Selectable || c.DragEnabled || c.OnMouseDown != null || c.OnMouseUp != null ||
           c.OnClick != null || c.OnDoubleClick != null;

    private void Raise(InputEvent e)
    {
        if (!InputEnabled) return;
        Action<Control, InputEvent> handler = e.Type switch
        {
            InputEventType.MouseDown => OnMouseDown,
            InputEventType.MouseUp => OnMouseUp,
            InputEventType.MouseMove => OnHover,
            InputEventType.Scroll => OnScroll,
            InputEventType.KeyInput => OnKeyInput,
            InputEventType.CharacterInput => OnCharacterInput,
            _ => null
        };
        handler?.Invoke(this, e);
        if (e.Type == InputEventType.KeyInput && OnKey != null && !e.Used && HasThisOrChildFocus())
            OnKey(this, e);
    }

    private static void Bubble(InputEvent e, List<Control> chain, Func<Control, Action<Control, InputEvent>> handler = null)
    {
        foreach (Control c in chain)
        {
            if (e.Used || e.Deleted) return;
            if (handler == null) c.Raise(e);
            else if (c.InputEnabled) handler(c)?.Invoke(c, e);
        }
    }

    private void Broadcast(InputEvent e)
    {
        if (!Enabled) return;
        if (PassInputDown)
        {
            foreach (Control child in children.ToArray())
            {
                child.Broadcast(e);
                if (e.Used || e.Deleted) return;
            }
        }
        Raise(e);
    }

    /// <summary>
    /// Raises OnMouseLeave on the controls the mouse left, OnMouseEnter on those it entered and
    /// OnHover along the chain. A hit inside this control uses the event, so the layers below see
    /// the mouse leave.
    /// </summary>
    private void Hover(InputEvent e)
    {
        List<Control> chain = InputChain(e.MousePosition);
        List<Control> old = hoverChain ?? new List<Control>();
        hoverChain = chain;
        foreach (Control c in old)
        {
            if (chain.Contains(c)) continue;
            c.CurrentState = ControlInputState.Normal;
            c.DoTransition(TransitionType.MouseLeave);
            if (c.InputEnabled) c.OnMouseLeave?.Invoke(c, e);
        }
        for (int i = chain.Count - 1; i >= 0; i--)
        {
            Control c = chain[i];
            if (old.Contains(c)) continue;
            c.CurrentState = ControlInputState.Hover;
            c.DoTransition(TransitionType.MouseEnter);
            if (c.InputEnabled) c.OnMouseEnter?.Invoke(c, e);
        }
        Bubble(e, chain);
        if (chain.Count > 0 && chain[0] != this) e.Use();
    }

    /// <summary>
    /// A left press focuses the deepest Selectable control before OnMouseDown runs, so handlers
    /// see the new focus; after it, unless a handler took the drag with StartDrag, it starts the
    /// drag of the deepest DragEnabled one (which a handler may have just enabled). A press on a
    /// control inside this one uses the event, so the layers below (under a popup) get none.
    /// </summary>
    private void MousePress(InputEvent e, List<Control> chain)
    {
        pressChain = chain;
        pressButton = e.MouseButton;
        if (e.MouseButton == MouseButton.Left)
        {
            Control selectable = chain.Find(c => c.Selectable && c.InputEnabled);
            if (selectable != null)
            {
                selectable.Focus();
                e.Focus();
            }
        }
        foreach (Control c in chain)
            c.DoTransition(TransitionType.MouseDown);
        Bubble(e, chain);
        if (e.MouseButton == MouseButton.Left && e.Dragged == null)
            chain.Find(c => c.DragEnabled && c.InputEnabled)?.StartDrag(e);
        if (chain.Count > 0 && chain[0] != this) e.Use();
    }

    /// <summary>
    /// OnMouseUp along the chain, then OnClick on the controls that were pressed with the same
    /// button and are still under the mouse; a second click on the same control within
    /// DoubleClickSeconds also raises OnDoubleClick.
    /// </summary>
    private void MouseRelease(InputEvent e, List<Control> chain)
    {
        foreach (Control c in chain)
            c.DoTransition(TransitionType.MouseUp);
        Bubble(e, chain);
        List<Control> pressed = pressChain;
        pressChain = null;
        if (pressed == null || e.MouseButton != pressButton) return;
        // A press that became a delayed drag is no click.
        if (pressed.Exists(c => c.IsDragged && c.DelayDragging && !c.dragPending)) return;
        List<Control> clicked = chain.FindAll(pressed.Contains);
        if (clicked.Count == 0) return;

        long now = Stopwatch.GetTimestamp();
        bool doubleClick = clicked[0] == lastClicked && (now - lastClickTime) < DoubleClickSeconds * Stopwatch.Frequency;
        lastClicked = doubleClick ? null : clicked[0];
        lastClickTime = now;
        Bubble(e, clicked, c => c.OnClick);
        if (doubleClick) Bubble(e, clicked, c => c.OnDoubleClick);
    }

    /// <summary>
    /// Starts dragging this control with the event's mouse position; a control that the event
    /// was already dragging stops without OnDragEnd. The UIManager then hands the following
    /// events to UpdateDrag.
    /// </summary>
    public void StartDrag(InputEvent e)
    {
        Control previous = e.Dragged;
        if (previous != null && previous != this)
            previous.IsDragged = previous.dragPending = false;
        IsDragged = true;
        dragPending = DelayDragging;
        dragStart = e.MousePosition;
        e.StartDrag(this);
        if (!dragPending) OnDragStart?.Invoke(this, e);
    }

    /// <summary>
    /// Mouse moves raise OnDragging (a pending drag first waits for DelayDragDistance and then
    /// raises OnDragStart); the mouse release ends the drag with OnDragEnd.
    /// </summary>
    public void UpdateDrag(InputEvent e)
    {
        if (!IsDragged) return;
        if (e.Type == InputEventType.MouseMove)
        {
            if (dragPending)
            {
                if (Vector2.Distance(e.MousePosition, dragStart) < DelayDragDistance) return;
                dragPending = false;
                OnDragStart?.Invoke(this, e);
            }
            OnDragging?.Invoke(this, e);
        }
        else if (e.Type == InputEventType.MouseUp)
        {
            bool started = !dragPending;
            IsDragged = dragPending = false;
            if (started) OnDragEnd?.Invoke(this, e);
        }
    }

    /// <summary>
    /// Cursor of the deepest control under the point that sets one, or the arrow.
    /// </summary>
    public SDL_SystemCursor GetCursor(Vector2 point)
    {
        foreach (Control c in InputChain(point))
            if (c.Cursor.HasValue) return c.Cursor.Value;
        return SDL_SystemCursor.Arrow;
    }
}
