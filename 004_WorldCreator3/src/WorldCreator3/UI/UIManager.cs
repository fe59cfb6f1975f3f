/*
 * Turns raw SDL keyboard, text, mouse and wheel events into UI input events and passes them to
 * every canvas, while tracking the mouse position, the current modifier keys and the control being
 * dragged. Each frame, Update runs the canvases and picks the mouse cursor, and Render draws them
 * with the time elapsed since the previous Render. While an invisible mouse drag is active,
 * relative mouse motion goes to a callback instead of the canvases. Fonts are loaded from embedded
 * resources, with a fallback to a system font family.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Numerics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Skin.Shading;
using WorldCreator3.Util;
using SkiaSharp;

namespace WorldCreator3.UI
{

    [Localizable(false)]
    public class UIManager
    {
        /// <summary>
        /// When set, this cursor replaces the one the first canvas would choose in Update.
        /// </summary>
        SDL_SystemCursor? cursor;
        public readonly List<UICanvas> Canvases;
        Vector2 mousePosition;
        /// <summary>
        /// Time of the last Render, so that Render can pass each canvas the elapsed time rather
        /// than the absolute time.
        /// </summary>
        double TimeC;
        /// <summary>
        /// Holds the mouse position recorded by Scrolled; OnMouseMoved clears it, so WasScrolled is
        /// true only until the next mouse motion.
        /// </summary>
        Vector2? scrolled;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private Sdl2Window sdlWindow;
        /// <summary>
        /// Modifier state from the most recent key event, attached to text and mouse button events,
        /// which carry no modifiers of their own here.
        /// </summary>
        SDL_Keymod keybind;
        /// <summary>
        /// Control currently being dragged; SendInputEvent takes it from an event's Dragged and
        /// feeds it later events until it stops dragging.
        /// </summary>
        Control dragged;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private float globalFontScale;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private SKTypeface globalTypeFace;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool enabled;
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private bool invisibleMouseDragging;
        /// <summary>
        /// Non-null only during an invisible mouse drag; while set, mouse motion deltas go here and
        /// OnMouseMoved is skipped.
        /// </summary>
        Action<Vector2> systemMouseMove;
        public Sdl2Window Window { get => sdlWindow; private set => sdlWindow = value; }

        public string Clipboard { get => Sdl2Native.SDL_GetClipboardText() ; set => Sdl2Native.SDL_SetClipboardText(value); }
        public Control Dragged => dragged;
        public Vector2 MousePosition => mousePosition;
        /// <summary>
        /// Moves the system pointer only; the cached mousePosition changes only when OnMouseMoved
        /// handles a motion event.
        /// </summary>
        public void SetSystemMousePosition(Vector2 value)
        {
            Window.SetMousePosition(value);
        }
        public void SetOverrideCursor(SDL_SystemCursor? cursor) => this.cursor = cursor;
        public bool CursorVisible { get => Window.CursorVisible; set => Window.CursorVisible = value; }
        public float GlobalFontScale { get => globalFontScale; set => globalFontScale = value; }
        public SKTypeface GlobalTypeFace { get => globalTypeFace; set => globalTypeFace = value; }
        /// <summary>
        /// True if any canvas reports an active dialog; with no canvases it is false.
        /// </summary>
        public bool IsDialogActive
        {
            get
            {
                foreach(UICanvas ca in Canvases)
                {
                    if (ca.IsDialogActive) return true;
                }
                return false;
            }
        }

        /// <summary>
        /// An invisible mouse drag counts as focused input even when no canvas has focus.
        /// </summary>
        public bool IsInputFocused
        {
            get {
                if (IsInvisibleMouseDragging) return true;
                foreach (UICanvas ca in Canvases)
                {
                    if (ca.IsInputFocused) return true;
                }
                return false;
            }
        }

        public void Scrolled()
        {
            scrolled = MousePosition;
        }
        public bool WasScrolled()
        {
            return scrolled != null;
        }

        public bool Enabled { get => enabled; set => enabled = value; }

        public UIManager(Sdl2Window window)
        {
            Canvases = new List<UICanvas>();
            TimeC = 0;
            GlobalFontScale = 1.175f;
            enabled = true;
            Window = window;
            // Replaces the zero set above, so the first Render measures elapsed time from
            // construction.
            TimeC = WorldCreator.Time;
            // Uses the embedded Yoyo font if the resource loads, otherwise a system family of that
            // name.
            GlobalTypeFace = LoadFont("Yoyo");
        }
        public void RepeatLayout()
        {
            foreach (UICanvas i in Canvases)
            {
                i.RepeatLayout();
            }
        }
        public bool IsInvisibleMouseDragging { get => invisibleMouseDragging; private set => invisibleMouseDragging = value; }

        /// <summary>
        /// Relative mouse mode hides the pointer and reports motion as deltas, which
        /// HandleSDLEvents then sends to mouseMove; EndInvisibleMouseDrag must be called to leave
        /// this mode.
        /// </summary>
        public void StartInvisibleMouseDrag(Action<Vector2> mouseMove)
        {
            systemMouseMove = mouseMove;

            IsInvisibleMouseDragging = true;
           Sdl2Native.SDL_SetRelativeMouseMode(true);
        }
        public void EndInvisibleMouseDrag()
        {
            systemMouseMove = null;
            IsInvisibleMouseDragging = false;
            Sdl2Native.SDL_SetRelativeMouseMode(false);
        }
        /// <summary>
        /// Only the first canvas receives drops, at the last known mouse position, so at least one
        /// canvas must exist.
        /// </summary>
        public void Drop(DragDropEvent obj)
        {
            Canvases[0].Drop(mousePosition, new DropEvent(obj.File));
        }
        /// <summary>
        /// Builds the resource name from the family, for example "Yoyo" gives
        /// "WorldCreator3.UI.Skin.Resources.Fonts.Yoyo.ttf"; the style is used only by the system
        /// fallback, which is also taken when the resource exists but cannot be parsed.
        /// </summary>
        public SKTypeface LoadFont(string fontFamily, UIFontStyle? style = null)
        {
            using (Stream s = ResourceHelper.GetResourceStream("WorldCreator3.UI.Skin.Resources.Fonts." + fontFamily + ".ttf"))
            {
                if (s != null)
                {
                    var ff = SKTypeface.FromStream(s);
                    if (ff != null)
                        return ff;
                }
                return SKTypeface.FromFamilyName(fontFamily, style.HasValue ? style.Value.ToSkFontStyle() : SKFontStyle.Normal);
            }
        }
        /// <summary>
        /// Same lookup as LoadFont but for a .ttc collection in the Fonts.Collection resource
        /// folder.
        /// </summary>
        public SKTypeface LoadFontCollection(string fontFamily, UIFontStyle? style = null)
        {
            using (Stream s = ResourceHelper.GetResourceStream("WorldCreator3.UI.Skin.Resources.Fonts.Collection." + fontFamily + ".ttc"))
            {
                if (s != null)
                {
                    var ff = SKTypeface.FromStream(s);
                    if (ff != null)
                        return ff;
                }
                return SKTypeface.FromFamilyName(fontFamily, style.HasValue ? style.Value.ToSkFontStyle() : SKFontStyle.Normal);
            }
        }
        /// <summary>
        /// SDL_Event is a union, so each case reinterprets it as the struct that matches ev.type;
        /// event types not listed are ignored.
        /// </summary>
        public unsafe void HandleSDLEvents(ref SDL_Event ev)
        {
            switch (ev.type)
            {
                case SDL_EventType.KeyDown:
                case SDL_EventType.KeyUp:
                    SDL_KeyboardEvent ke = Unsafe.As<SDL_Event, SDL_KeyboardEvent>(ref ev);
                    // A KeyDown with a nonzero repeat count becomes Repeat, so held keys can be
                    // told apart from first presses.
                    InputState state = ev.type == SDL_EventType.KeyDown ? ((ke.repeat != 0) ? InputState.Repeat : InputState.Down) : InputState.Up;
                    // Stored before sending, so later text and mouse events carry the modifiers
                    // from this key event.
                    keybind = ke.keysym.mod;
                    SendInputEvent(InputEvent.KeyInput(ke.keysym.sym, ke.keysym.mod, state));
                    break;
                case SDL_EventType.TextInput:
                    SDL_TextInputEvent te = Unsafe.As<SDL_Event, SDL_TextInputEvent>(ref ev);
                    // The text arrives as a UTF-8 C string; a null pointer becomes an empty
                    // string.
                    string str = Marshal.PtrToStringUTF8((IntPtr)te.text) ?? string.Empty;
                    SendInputEvent(InputEvent.CharacterInput(str, keybind));
                    break;
                case SDL_EventType.MouseMotion:
                    SDL_MouseMotionEvent mme = Unsafe.As<SDL_Event, SDL_MouseMotionEvent>(ref ev);
                    // During an invisible drag, relative deltas are used and the absolute position
                    // is left unchanged.
                    if (systemMouseMove != null) systemMouseMove(new Vector2(mme.xrel, mme.yrel));
                    else OnMouseMoved(mme.x, mme.y);
                    break;
                case SDL_EventType.MouseButtonUp:
                case SDL_EventType.MouseButtonDown:
                    SDL_MouseButtonEvent mbe = Unsafe.As<SDL_Event, SDL_MouseButtonEvent>(ref ev);
                    OnMouseButton(mbe.type == SDL_EventType.MouseButtonDown, mbe.button);
                    break;
                case SDL_EventType.MouseWheel:
                    SDL_MouseWheelEvent mwe = Unsafe.As<SDL_Event, SDL_MouseWheelEvent>(ref ev);
                    OnMouseWheel(mwe.y);
                    break;
            }
        }
        /// <summary>
        /// Only vertical wheel movement is forwarded, at the current mouse position.
        /// </summary>
        private void OnMouseWheel(int y)
        {
            SendInputEvent(InputEvent.Scrolled(mousePosition, y));
        }
        /// <summary>
        /// Restyles each control yielded by Enumerate(true) from every root of every canvas.
        /// </summary>
        public void RefreshStyles()
        {
            foreach(UICanvas c in Canvases)
            {
                foreach(Control r in c.GetRoots())
                {
                    foreach (Control cc in r.Enumerate(true))
                        cc.RefreshStyle();
                }
            }
        }
        /// <summary>
        /// Events are dropped while disabled. Every canvas receives the event, from the last to the
        /// first. A drag begins when an event reports a Dragged control; that control gets later
        /// events through UpdateDrag and is released once IsDragged turns false. The event that
        /// starts a drag is not passed to UpdateDrag.
        /// </summary>
        public void SendInputEvent(InputEvent e)
        {
            if (!Enabled) return;
            for (int i = Canvases.Count-1; i >= 0; i--) Canvases[i].SendInputEvent(e);
            if(dragged == null)
            {
                dragged = e.Dragged;
            } else
            {
                dragged.UpdateDrag(e);
                if (!dragged.IsDragged) dragged = null; 
            }
        }
        /// <summary>
        /// Canvases update from the last to the first. The cursor is changed only while the mouse
        /// is inside the window. With a width of 800, X = 799 is inside and X = 800 is outside, so
        /// the cursor is left as it was.
        /// </summary>
        public void Update()
        {
            if (!Enabled) return;
            for (int i = Canvases.Count - 1; i >= 0; i--) Canvases[i].Update();
            Vector2 m = mousePosition;
            Rectangle bnds = Window.Bounds;
            if (m.X >= 0 && m.X < bnds.Width && m.Y >= 0 && m.Y < bnds.Height)
            {
                Cursor.Set(cursor ?? Canvases[0].GetCursor(mousePosition));
            }
        }
        public void UpdateUI()
        {
            foreach (UICanvas ui in Canvases)
            {
                ui.UpdateUI();
            }
        }
        /// <summary>
        /// Canvases draw from the first to the last. For example, if TimeC is 10.0 and Time is
        /// 10.016, each canvas gets 0.016. While disabled, TimeC is not advanced, so the first
        /// Render after enabling gets the whole gap.
        /// </summary>
        public void Render(SKCanvas skiaCanvas, SKSurface surface)
        {
            if (!Enabled) return;
            float ccc = WorldCreator.Time;
            double tt = ccc - TimeC;
            for (int i = 0; i < Canvases.Count; i++)
                Canvases[i].Render(skiaCanvas, surface, (float)tt);
            TimeC = (double)ccc;
        }
        /// <summary>
        /// Only left, right and middle buttons are mapped; any other button is dropped without an
        /// event.
        /// </summary>
        private void OnMouseButton(bool v, SDL_MouseButton button)
        {
            MouseButton mousebutton;
            switch (button)
            {
                case SDL_MouseButton.Left: mousebutton = MouseButton.Left; break;
                case SDL_MouseButton.Right: mousebutton = MouseButton.Right; break;
                case SDL_MouseButton.Middle: mousebutton = MouseButton.Middle; break;
                default: return;
            }
            if (v) SendInputEvent(InputEvent.MousePress(mousePosition, mousebutton, keybind));
            else SendInputEvent(InputEvent.MouseUp(mousePosition, mousebutton, keybind));
        }
        /// <summary>
        /// The delta is taken against the old position, and mousePosition still holds that old
        /// position while the event is dispatched; it is updated only afterwards.
        /// </summary>
        private void OnMouseMoved(int x, int y)
        {
            Vector2 newpos = new Vector2(x, y);
            Vector2 delta = newpos - mousePosition;
            scrolled = null;
            SendInputEvent(InputEvent.MouseMoved(newpos, delta));
            mousePosition = newpos;
        }
    }
}
