/*
 * Holds the UI's control tree: one root per regular layer plus a separate dialog root, and routes
 * layout, input, focus, popups and drawing through them. Each frame, Update lays out every root,
 * then runs deferred actions and any pending template refresh, then keeps the popup on screen.
 * Render draws the roots in index order and the dialog root last, draining each layer's queued
 * draw actions right after that layer. While the dialog root has children, it alone receives input
 * and searches. Popups live in the overlay root or the dialog root and close on a left click
 * outside them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Numerics;
using WorldCreator3.Core;
using WorldCreator3.Core.Types;
using WorldCreator3.UI.Controls;
using SkiaSharp;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.UI.Controls.State;
using TextInput;

namespace WorldCreator3.UI
{
    public class UICanvas
    {
        /// <summary>
        /// Root node of a layer; it exists so the canvas can attach itself to a root through
        /// SetCanvas.
        /// </summary>
        private class RootControl : Control
        {
            public void SetCanvas(UICanvas canvas)
            {
                Canvas = canvas;
            }
        }

        private readonly Queue<Action> _eventsQueue = new();

        /// <summary>
        /// Queued draw actions per layer, indexed by the layer cast to int; the dialog layer has
        /// its own queue, so there is one more queue than regular roots.
        /// </summary>
        private readonly Queue<Action>[] _drawEventsQueues = new Queue<Action>[3];

        /// <summary>
        /// Regular layer roots, indexed by the layer cast to int. Input and Find visit them from
        /// the last index down; Render draws them from the first index up.
        /// </summary>
        private readonly RootControl[] _roots = new RootControl[2];

        public event Action<UIRenderInfo> OnAfterControlsRender;
        public event Action<UIRenderInfo> OnAfterDialogRender;

        private UIRenderInfo _lastRenderInfo = null;

        public UISkin Skin { get; set; }

        private bool _updateTemplates = false;

        private bool _repeatLayout = false;

        private readonly ControlTemplateFile _controlTemplateFile;

        /// <summary>
        /// The dialog layer is not stored in _roots, so it is answered by the dialog root instead
        /// of by indexing.
        /// </summary>
        public Control GetRoot(UILayer layer = UILayer.Default)
        {
            if(layer == UILayer.Dialog)
                return _dialogRoot;

            return _roots[(int)layer];
        }

        /// <summary>
        /// Root with dialog controls.
        /// Dialoag controls works like regular one, but are rendered after default layers and inputs handled first.
        /// </summary>
        private RootControl _dialogRoot;

        /// <summary>
        /// Is internal dialog layer enabled?
        /// </summary>
        public bool IsDialogActive => _dialogRoot.Enabled;

        /// <summary>
        /// Is any input control in focus?
        /// </summary>
        public bool IsInputFocused
        {
            get
            {
                var focus = GetFocusControl();
                if (focus == null)
                    return false;
                // Counts as input focus when the focused control has text state or sits inside a
                // TextBox.
                return (focus.State is TextState) || focus.IsOrHasParent<TextBox>();
            }
        }

        public IEnumerable<Control> GetRoots() => _roots;

        /// <summary>
        /// Provider of templates and styles.
        /// </summary>
        public ControlTemplateFile ControlTemplateFile => _controlTemplateFile;

        public UICanvas()
        {
            _dialogRoot = new RootControl
            {
                StyleName = "dialog_root",
                Name = "Dialog (internal)",
                LayoutMode = LayoutMode.Absolute,
                LayoutDirection = LayoutDirection.None,
                Enabled = false
            };

            _controlTemplateFile = new ControlTemplateFile();
            // One last-focused slot per regular root; the dialog root has no slot, so
            // GetFocusControl never reads from it.
            _lastFocused = new Control[_roots.Length];

            for (int i = 0; i < _roots.Length; i++)
            {
                // Copies the loop variable so that each root's handlers capture their own index
                // instead of the shared i.
                int index = i;
                _roots[i] = new RootControl
                {
                    LayoutMode = LayoutMode.Absolute,
                    LayoutDirection = LayoutDirection.None,
                    Name = "Root " + ((UILayer)i).ToString(),
                    IgnorePicking = true
                };
                _roots[i].OnThisOrChildFocus += (control) => _lastFocused[index] = control;
                // Clears the slot only if the control losing focus is the one recorded, so focus
                // that has already moved to another control is kept.
                _roots[i].OnThisOrChildFocusLost += (control) =>
                {
                    if (_lastFocused[index] == control)
                        _lastFocused[index] = null;
                };
                _roots[i].SetCanvas(this);
                _drawEventsQueues[i] = new Queue<Action>();
            }

            // The loop only fills the queues for the regular roots; the dialog layer's queue is
            // created here.
            _drawEventsQueues[(int)UILayer.Dialog] = new Queue<Action>();

            _roots[(int)UILayer.Overlay].OnMouseDown += _roots_OnMouseDown;
            _dialogRoot.OnMouseDown += _roots_OnMouseDown;

            _dialogRoot.SetCanvas(this);

            // The dialog layer is enabled only while it has children, so adding the first dialog
            // turns it on and removing the last turns it off.
            _dialogRoot.OnChildAdd += (c, i) => _dialogRoot.Enabled = (_dialogRoot.Count > 0);
            _dialogRoot.OnChildRemove += (c, i) => _dialogRoot.Enabled = (_dialogRoot.Count > 0);

            _dialogRoot.OnKeyInput += _dialogRoot_OnKeyInput;
        }

        private void _dialogRoot_OnKeyInput(Control arg1, InputEvent arg2)
        {
            if (!WorldCreator.Login.LoggedIn)
                return;

            // Escape closes every dialog at once, and only after login.
            if (arg2.Key == SDL_Keycode.SDLK_ESCAPE)
                _dialogRoot.ClearAndDelete();
        }

        public void RepeatLayout()
        {
            _repeatLayout = true;
        }

        public void Drop(Vector2 mouse, UI.Controls.DropEvent obj)
        {
            // Drag-and-drop drops always go to the default root, even while a dialog is open.
            _roots[(int)UILayer.Default].Drop(mouse, obj);
        }

        public SDL_SystemCursor GetCursor(Vector2 point)
        {
            if (IsDialogActive)
                return _dialogRoot.GetCursor(point);
            return GetRoot(UILayer.Default).GetCursor(point);
        }

        #region Popup
        private Control _currentPopup = null;
        private Control _popupClick = null;

        /// <summary>
        /// Hooked to the overlay root and the dialog root. A left click that lands outside the
        /// popup and outside the control that opened it closes the popup.
        /// </summary>
        private void _roots_OnMouseDown(Control arg1, InputEvent arg2)
        {
            if (_currentPopup == null)
                return;

            if (arg2.MouseButton != MouseButton.Left)
                return;

            if (!_currentPopup.GlobalBounds.Contains(arg2.MousePosition))
            {
                bool isInClick = _popupClick != null && _popupClick.GlobalBounds.Contains(arg2.MousePosition);
                if (isInClick == false)
                    HidePopup();
            }
        }
        #endregion

        /// <summary>
        /// Only one dialog is shown at a time: any dialog already open is deleted before the new
        /// one is added.
        /// </summary>
        public void ShowDialog(Control dialog)
        {
            WorldCreator.UIManager.Enabled = true;
            _dialogRoot.ClearAndDelete();
            _dialogRoot.AddGet<Control>(dialog);
        }

        /// <summary>
        /// Any open popup is closed first, so passing a null popup just closes the current one. A
        /// non-null popup needs a non-null clickedControl, whose root picks the parent: the dialog
        /// root when the click came from a dialog, otherwise the overlay root.
        /// </summary>
        public void ShowPopup(Control popup = null, Control clickedControl = null)
        {
            HidePopup();
            if (popup == null)
            {
                _currentPopup = null;
                _popupClick = null;
                return;
            }

            if (clickedControl.GetRoot() == _dialogRoot)
                _currentPopup = _dialogRoot.AddGet<Control>(popup);
            else
                _currentPopup = Add(popup, UILayer.Overlay);

            _popupClick = clickedControl;

            //we need to wait until layout is updated to get actual position
            DeferEvent(() =>
            {
                // Update runs deferred actions after the layout pass, so the popup's bounds are
                // set by the time this runs.
                PositionCurrentPopup(true);
            });
        }

        /// <summary>
        /// Determines where a control is rendered.
        /// </summary>
        /// <param name="c"> Control to analyze. </param>
        /// <returns></returns>
        public UILayer GetControlLayer(Control c)
        {
            // Walks up to the topmost ancestor and matches it against the roots; a control
            // attached to no root falls back to Default.
            while (c.Parent != null)
                c = c.Parent;
            for (int i = 0; i < _roots.Length; i++)
            {
                if (_roots[i] == c)
                    return (UILayer)i;
            }

            if (c == _dialogRoot)
                return UILayer.Dialog;

            return UILayer.Default;
        }

        private void HidePopup()
        {
            _currentPopup?.Remove();
            _currentPopup = null;
            _popupClick = null;
        }


        /// <summary>
        /// Keeps the current popup inside the screen.
        /// When initial, also places it at its clicked control; called that way after popup creation once layout is updated.
        /// </summary>
        private void PositionCurrentPopup(bool initial)
        {
            if (_currentPopup == null)
                return;
            if (_popupClick == null)
                return;

            // Keeps the popup 5 units away from the right and bottom edges. Example: with a dialog
            // root 600 high, screenHeight is 595; a popup 200 high whose bottom is at 650 gets its
            // top margin lowered by 55.
            float playerMargin = 5;
            float screenWidth = _dialogRoot.AbsoluteWidth - playerMargin;
            float screenHeight = _dialogRoot.AbsoluteHeight - playerMargin;

            var m = _currentPopup.Margin;
            var popupBounds = _currentPopup.GlobalBounds;
            var clickBounds = _popupClick.GlobalBoundsClipped;

            float bottom = popupBounds.Bottom;
            // A popup taller than the usable height is pinned to the top instead of shifted.
            if (popupBounds.Height > screenHeight)
            {
                m.Top = 0;
            }
            else if (bottom > screenHeight)
            {
                m.Top -= bottom - screenHeight;
            }
            else if (initial)
            {
                // When it first opens and fits, the popup sits just below the clicked control and
                // is aligned with its left edge.
                m.Top = clickBounds.Bottom;
            }

            float right = popupBounds.Right;
            if (right > screenWidth)
            {
                m.Left -= right - screenWidth;
            }
            else if (initial)
            {
                m.Left = clickBounds.Left;
            }

            _currentPopup.Margin = m;
        }

        public Control CurrentPopup => _currentPopup;

        /// <summary>
        /// Filled by the focus handlers each root registers in the constructor.
        /// </summary>
        private Control[] _lastFocused;

        public Control GetFocusControl()
        {
            // Returns the first non-null slot in root index order, so a lower-index root wins when
            // more than one root has a focused control.
            for (int i = 0; i < _lastFocused.Length; i++)
            {
                var l = _lastFocused[i];
                if (l != null)
                    return l;
            }
            return null;
        }

        private void UpdateDeferred()
        {
            // Actions queued while draining are picked up by the same loop, because it runs until
            // the queue is empty.
            while (_eventsQueue.Count > 0)
                _eventsQueue.Dequeue()();
        }

        public Control Find(Predicate<Control> predicate)
        {
            // While a dialog is open, only the dialog root is searched.
            if (_dialogRoot.Count > 0)
                return _dialogRoot.FindControl(predicate);

            for (int i = _roots.Length - 1; i >= 0; i--)
            {
                Control control = _roots[i].FindControl(predicate);
                if (control != null)
                    return control;
            }
            return null;
        }

        public void DeferEvent(Action a)
        {
            _eventsQueue.Enqueue(a);
        }

        public void DeferDrawEvent(Action a, UILayer layer = UILayer.Default)
        {
            _drawEventsQueues[(int)layer].Enqueue(a);
        }

        public void ClearDrawEvents()
        {
            foreach (var q in _drawEventsQueues)
                q.Clear();
        }

        public void UpdateTemplates()
        {
            _updateTemplates = true;
        }

        public void SendInputEvent(InputEvent e)
        {
            // An open dialog takes all input and marks the event used, so regular roots never see
            // it.
            if (_dialogRoot.Count > 0)
            {
                _dialogRoot.InputEvent(e, true);
                e.Use();
            }
            else
            {
                for (int i = _roots.Length - 1; i >= 0; i--)
                    _roots[i].InputEvent(e, true);
            }

            // A left click that did not move focus removes focus from the focused control, so
            // clicking empty space unfocuses it.
            if (e.Type == InputEventType.MouseDown && e.MouseButton == MouseButton.Left && !e.FocusChanged)
                Find((control) => control.HasFocus)?.RemoveFocus();
        }
        #region Root api
        public Control Add(Control c, UILayer layer = UILayer.Default)
            => _roots[(int)layer].AddGet<Control>(c);

        public Control Remove(Control c, UILayer layer = UILayer.Default)
            => _roots[(int)layer].RemoveGet<Control>(c);

        public void Clear(UILayer layer = UILayer.Default)
            => _roots[(int)layer].ClearAndDelete();

        public bool Contains(Control c, UILayer layer = UILayer.Default)
        {
            return _roots[(int)layer].ContainsChild(c);
        }

        public void SetSize(float width, float height)
        {
            for (int i = 0; i < _roots.Length; i++)
                _roots[i].AbsoluteSize = new Vector2(width, height);
            _dialogRoot.AbsoluteSize = new Vector2(width, height);
        }
        #endregion

        public virtual void Update()
        {
            // RepeatLayout asks for a second full pass in the next Update; the flag is cleared at
            // the end.
            int layoutUpdates = _repeatLayout ? 2 : 1;

            for (int i = 0; i < layoutUpdates; i++)
            {
                for (int l = _roots.Length - 1; l >= 0; l--)
                    _roots[l].UpdateLayout(false);

                _dialogRoot.UpdateLayout(false);

                UpdateDeferred();

                if (_updateTemplates)
                {
                    foreach (var l in _roots)
                        l.UpdateFromTemplate(false);
                    _dialogRoot.UpdateFromTemplate(false);

                    _updateTemplates = false;

                    // The flag is cleared before this call, so the nested Update runs one full
                    // layout pass without recursing again. That nested pass also resets
                    // _repeatLayout.
                    Update();
                }

                // Called without initial, this only pulls an open popup back inside the screen
                // after each layout pass.
                PositionCurrentPopup(false);
            }

            _repeatLayout = false;
        }

        public void UpdateUI()
        {
            foreach (var root in _roots)
                root.UpdateControlsUI();
            _dialogRoot.UpdateControlsUI();
        }

        public virtual void Render(SKCanvas canvas, SKSurface surface, float deltaTime)
        {
            // Nothing is drawn until a skin is assigned.
            if (Skin == null)
                return;

            // The render info is reused across frames and rebuilt only when a different canvas is
            // passed in.
            if (_lastRenderInfo == null || !_lastRenderInfo.Canvas.Equals(canvas))
                _lastRenderInfo = new UIRenderInfo(canvas, surface);

            _lastRenderInfo.Skin = Skin;
            _lastRenderInfo.DeltaTime = deltaTime;

            for (int i = 0; i < _roots.Length; i++)
            {
                // Each layer's queued draw actions run right after that layer renders, so they
                // draw above it and below the next layer.
                _roots[i].Render(_lastRenderInfo);
                var eventQueue = _drawEventsQueues[i];
                while (eventQueue.TryDequeue(out Action a))
                    a();
            }

            OnAfterControlsRender?.Invoke(_lastRenderInfo);

            // The dialog root renders after OnAfterControlsRender, so dialogs cover both the
            // regular layers and anything those handlers draw.
            _dialogRoot.Render(_lastRenderInfo);

            var eventQueueDialog = _drawEventsQueues[(int)UILayer.Dialog];
            while (eventQueueDialog.TryDequeue(out Action a))
                a();

            OnAfterDialogRender?.Invoke(_lastRenderInfo);
        }

    }
}
