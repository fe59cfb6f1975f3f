/*
 * Turns a control into an editable single-line text box by finding a named child that holds the
 * text and a named child that acts as the caret. Mouse and keyboard events from the host control
 * move the caret index and selection anchor, and every text edit goes through the action manager
 * as an apply/revert pair that raises OnTextChanged. The class subscribes its own three-argument
 * TextChanged to that event, so each applied or reverted edit is validated by the optional
 * converter, restyled, and written back to the control's data function when the user made it.
 * SetControl must run first: it hooks the events and calls Refresh, which binds the child controls
 * and loads the initial value through UpdateUI.
 */
using System;
using System.ComponentModel;
using System.Numerics;
using Annotations;
using BoolEditors;
using Dispatch;
using SkiaSharp;
using Veldrid.Sdl2;
using WorldCreator;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI.Controls.State
{
    /// <summary>
    /// Holds the caret and selection as two indices into the text: stringIdx is the caret and
    /// startIdx is the anchor, and the selection spans the range between them when they differ.
    /// </summary>
    [LabelAttribute("textbox")]
    public class TextState : ControlState
    {
        private Control textControl;
        private Control cursor;
        /// <summary>
        /// Caret position in characters, from 0 up to the text length inclusive.
        /// </summary>
        private int stringIdx;
        /// <summary>
        /// Selection anchor; moves together with stringIdx unless the cursor is moved with
        /// selection extension.
        /// </summary>
        private int startIdx;
        /// <summary>
        /// Highlight rectangle in the text control's local coordinates; RenderControl offsets it to
        /// screen space before drawing.
        /// </summary>
        private RectF selection;
        private bool selectionActive;
        private ITextConverter converter;
        private string textControlName;
        private string cursorControlName;
        /// <summary>
        /// Countdown for the caret blink; RenderControl toggles the caret each time it drops below
        /// zero, and SetCursor resets it so the caret stays visible right after a move.
        /// </summary>
        private float timer;
        /// <summary>
        /// Set by Focus when SelectOnFocus selects everything, so the mouse-down that gave focus
        /// does not collapse that selection in Click.
        /// </summary>
        private bool skipNextMouseDown;

        #region Delegates

        /// <summary>
        /// Raised from both the apply and the revert lambda in the private TextChanged, with old
        /// and new swapped on revert, so undo also passes through validation.
        /// </summary>
        public event TextChangedDelegate OnTextChanged;

        public delegate void TextChangedDelegate(string oldText, string newText, bool changedByUser);

        public event Action<string> OnConfirmed;

        public event PastedDelegate OnPaste;

        /// <summary>
        /// Handlers receive the clipboard text by reference and may rewrite it, or set handled to
        /// true to stop the default Paste.
        /// </summary>
        public delegate void PastedDelegate(ref string text, ref bool handled);

        public bool SelectOnFocus { get; set; }

        /// <summary>
        /// When false, cursor moves are not added to the action manager, and text edits pass a true
        /// final flag to ActionManager.Do.
        /// </summary>
        public bool RecordActions { get; set; } = false;

        /// <summary>
        /// False after the converter rejects the latest text; reset to true on the next accepted
        /// text.
        /// </summary>
        public bool IsValueValid { get; private set; } = true;

        #endregion

        #region Parameters & Properties

        /// <summary>
        /// Chooses between the dark and light default style when TextboxStyle is null.
        /// </summary>
        [BoolEditorAttribute(null)]
        public bool Dark { get; set; }

        public string TextboxStyle { get; set; }

        [UIEditorAttributeString("textControlName")]
        public string TextControlName
        {
            get => textControlName;
            // Rebinds the text and caret children by calling Refresh, but only when the name
            // really changes.
            set
            {
                if (textControlName == value) return;
                textControlName = value; Refresh();
            }
        }

        [UIEditorAttributeString("cursorControlName")]
        public string CursorControlName
        {
            get => cursorControlName;
            // Same rebinding rule as TextControlName, for the caret child.
            set
            {
                if (cursorControlName == value) return;
                cursorControlName = value; Refresh();
            }
        }

        /// <summary>
        /// Overwritten by Refresh from the control's "updateValue" custom property, so a value set
        /// here lasts only until the next Refresh.
        /// </summary>
        public bool UpdateValue { get; set; } = false;

        public ITextConverter Converter
        {
            get => converter;
            set
            {
                if (converter == value) return;
                if (converter != null) converter.OnValueChanged -= ConverterValueChanged;

                converter = value;
                if (converter != null) converter.OnValueChanged += ConverterValueChanged;
            }
        }
        #endregion

        /// <summary>
        /// Routes through the private two-argument TextChanged, so the edit is recorded and
        /// OnTextChanged fires; changedByUser decides whether the value is also written to the data
        /// function.
        /// </summary>
        public void SetText(string text, bool changedByUser)
        {
            TextChanged(text, changedByUser);
        }

        /// <summary>
        /// Writes the text straight to the child, bypassing the action manager and OnTextChanged,
        /// then re-places the caret; SetCursor clamps the old index if the new text is shorter and
        /// clears the selection.
        /// </summary>
        private void ConverterValueChanged(string text)
        {
            textControl.Text = text;
            SetCursor(stringIdx, false, false);
        }
        private void Scroll(Control arg1, InputEvent arg2)
        {

        }

        /// <summary>
        /// Handler for this instance's own OnTextChanged: the converter, if any, decides validity,
        /// and a rejected value switches the control to the "TextboxMissing" style.
        /// </summary>
        private void TextChanged(string oldtext, string newtext, bool changedbyuser)
        {
            if (Converter == null || Converter.Convert(newtext, changedbyuser))
            {
                control.StyleName = TextboxStyle ?? (Dark ? "TextboxDark" : "Textbox");
                IsValueValid = true;
            }
            else
            {
                control.StyleName = "TextboxMissing";
                IsValueValid = false;
            }

            // Only user edits are pushed to the data function, so text loaded through UpdateUI
            // with changedByUser false does not write itself back.
            if (changedbyuser) UpdateData(true);
        }

        #region KeyInput

        private void DoubleClick(Control arg1, InputEvent arg2)
        {
            SelectAll();
        }

        /// <summary>
        /// Places anchor at 0 and then extends the caret to the end, which sets selectionActive
        /// when the text is not empty.
        /// </summary>
        public void SelectAll()
        {
            SetCursor(0, false, false);
            SetCursor(textControl.Text.Length, true, false);
        }

        /// <summary>
        /// Hooked only while the box has focus; flips caret visibility every 0.4 DeltaTime units
        /// and draws the selection highlight.
        /// </summary>
        private void RenderControl(UIRenderInfo obj, Control c)
        {
            timer -= obj.DeltaTime;
            if (timer < 0)
            {
                timer = 0.4f;
                cursor.Visible = !cursor.Visible;
            }

            if (selectionActive)
            {
                using (var paint = new SKPaint())
                {
                    paint.Color = new SKColor(32, 128, 255, 255);

                    // Copies the rectangle so the stored local selection is not shifted each
                    // frame; it is moved to screen space and clipped to the box's visible bounds.
                    var newselection = selection;
                    newselection.X += textControl.GlobalBoundsClipped.X;
                    newselection.Y += textControl.GlobalBoundsClipped.Y;
                    control.GlobalBoundsClipped.Clip(ref newselection);

                    obj.Canvas.DrawRect(newselection.ToSkiaRect(), paint);
                }
            }
        }

        /// <summary>
        /// Hooked only while focused; outlines the whole box with a white rounded rectangle of
        /// radius 4.
        /// </summary>
        private void RenderBorder(UIRenderInfo obj, Control c)
        {
            using (var paint = new SKPaint())
            {
                paint.Color = SKColors.White;
                paint.IsStroke = true;
                paint.IsAntialias = true;
                var rect = control.GlobalBounds.ToSkiaRect();
                obj.Canvas.DrawRoundRect(rect, 4f, 4f, paint);
                obj.Canvas.Restore();
            }
        }

        /// <summary>
        /// SetCursor(Vector2) sets anchor and caret to the same index, so dragging moves the caret
        /// and clears any selection.
        /// </summary>
        private void Dragging(Control arg1, InputEvent arg2)
        {
            SetCursor(arg2.MousePosition - control.GlobalBounds.Position);
        }

        /// <summary>
        /// Finds the first draw element of the text child's style whose skin shape is a TextShape
        /// and whose shading exists; caret and selection positions depend on it, so both SetCursor
        /// overloads leave the caret unchanged when it returns false.
        /// </summary>
        private bool Get(out TextShape textShape, out UIShading shading)
        {
            // Refreshes the style first so a style name changed by validation is resolved before
            // the lookup.
            textControl.RefreshStyle();

            if (control.Canvas != null && control.Canvas.Skin != null && textControl.Style != null)
            {
                var style = textControl.Style;
                foreach (var element in style.DrawElements)
                {
                    if (control.Canvas.Skin.DrawElements.TryGetValue(element, out var drawElement))
                    {
                        if (control.Canvas.Skin.ShapeFile.Shapes.TryGetValue(drawElement.Shape, out var shape) &&
                            shape is TextShape foundShape)
                        {
                            if (control.Canvas.Skin.ShadingFile.Shading.TryGetValue(drawElement.Shading, out var sh))
                            {
                                textShape = foundShape;
                                shading = sh;
                                return true;
                            }
                        }
                    }
                }
            }

            textShape = null;
            shading = null;
            return false;
        }

        /// <summary>
        /// Converts the mouse position to coordinates relative to the box, the space
        /// SetCursor(Vector2) expects.
        /// </summary>
        private void Click(Control arg1, InputEvent arg2)
        {
            if (!skipNextMouseDown)
                SetCursor(arg2.MousePosition - control.GlobalBounds.Position);
            skipNextMouseDown = false;
        }

        [Localizable(false)]
        private bool TextChanged(string newText, bool userChange = true)
        {
            // Null is treated as empty text, and newlines are removed only after the equality
            // check, so input that differs from the current text only by newlines still produces
            // an action.
            if (newText == null) newText = "";
            if (textControl == null || newText == textControl.Text) return false;
            newText = newText.Replace("\n", "");

            var oldText = textControl.Text;
            // Passes apply and revert lambdas to the action manager; oldText is captured before
            // the change so revert restores it.
            ActionManager.Get.Do("TextboxText",
                () =>
                {
                    textControl.Text = newText;
                    OnTextChanged?.Invoke(oldText, newText, userChange);
                },
                () =>
                {
                    textControl.Text = oldText;
                    OnTextChanged?.Invoke(newText, oldText, userChange);
                }, !userChange || !RecordActions);

            return true;
        }

        /// <summary>
        /// Ignores keys unless this box or a child holds focus; only the left Shift key extends the
        /// selection and only left Ctrl triggers copy and paste.
        /// </summary>
        private void KeyInput(Control arg1, InputEvent arg2)
        {
            if (!control.HasThisOrChildFocus()) return;
            bool shift = arg2.ModifierKeys.HasFlag(SDL_Keymod.LeftShift);

            if (arg2.KeyState == InputState.Repeat || arg2.KeyState == InputState.Down)
            {
                // Groups every action produced by one key press, such as a text edit and the caret
                // move that follows it.
                ActionManager.Get.OpenGroup("TextboxKeyInput");
                switch (arg2.Key)
                {
                    // Either Enter key raises OnConfirmed.
                    case SDL_Keycode.Return:
                    case SDL_Keycode.SDLK_KP_ENTER:
                        OnConfirmed?.Invoke(textControl.Text);
                        break;
                    case SDL_Keycode.SDLK_BACKSPACE:
                        // A nested group keeps the deletion and its caret move together. Example:
                        // text "abc" with caret 2 becomes "ac" with caret 1.
                        ActionManager.Get.OpenGroup("TextboxBackspace");
                        if (selectionActive)
                            RemoveSelection();
                        else
                            if (stringIdx > 0)
                        {
                            int idx = stringIdx;
                            if (TextChanged(textControl.Text.Remove(stringIdx - 1, 1)))
                                SetCursor(idx - 1, false, true);
                        }
                        ActionManager.Get.CloseGroup();
                        break;
                    case SDL_Keycode.SDLK_DELETE:
                        if (selectionActive)
                            RemoveSelection();
                        else
                            if (stringIdx < textControl.Text.Length)
                            TextChanged(textControl.Text.Remove(stringIdx, 1));
                        break;
                    case SDL_Keycode.SDLK_LEFT:
                        SetCursor(stringIdx - 1, shift, true);
                        break;
                    case SDL_Keycode.SDLK_RIGHT:
                        SetCursor(stringIdx + 1, shift, true);
                        break;
                    case SDL_Keycode.SDLK_HOME:
                        SetCursor(0, shift, true);
                        break;
                    case SDL_Keycode.SDLK_END:
                        SetCursor(textControl.Text.Length, shift, true);
                        break;
                    case SDL_Keycode.SDLK_TAB:
                        // Deferred on the canvas, so focus moves to the previous or next text box
                        // after this key event is handled; that box gets all its text selected.
                        control.Canvas.DeferEvent(() =>
                        {
                            TextState tb;
                            if (arg2.ModifierKeys.HasFlag(SDL_Keymod.LeftShift)) //shift for last tab
                            {
                                var c = control.FindPrevious(x => x.State is TextState);
                                tb = c?.State as TextState;
                            }
                            else
                            {
                                var c = control.FindNext(x => x.State is TextState, true);
                                tb = c?.State as TextState;
                            }
                            if (tb == null) return;

                            tb.control.Focus();
                            tb.SelectAll();
                        });
                        break;
                    case SDL_Keycode.SDLK_v:
                        if (arg2.ModifierKeys.HasFlag(SDL_Keymod.LeftControl)) //ctrl
                        {
                            // The clipboard text replaces the whole content through Paste, not
                            // just the selection.
                            string p = WorldCreator.UIManager.Clipboard;
                            bool a = false;
                            OnPaste?.Invoke(ref p, ref a);
                            if (!a)
                                Paste(p);
                        }

                        break;
                    case SDL_Keycode.SDLK_c:
                        if (arg2.ModifierKeys.HasFlag(SDL_Keymod.LeftControl)) //ctrl
                        {
                            // With no selection the entire text is copied.
                            if (selectionActive)
                                WorldCreator.UIManager.Clipboard = GetSelectedText();
                            else
                                WorldCreator.UIManager.Clipboard = textControl.Text;
                        }
                        break;
                }
                ActionManager.Get.CloseGroup();
            }
        }

        /// <summary>
        /// Example: anchor 5 and caret 2 give Substring(2, 3), the three characters between them
        /// whichever way the selection was made.
        /// </summary>
        public string GetSelectedText()
        {
            return textControl.Text.Substring(startIdx.Min(stringIdx), (startIdx - stringIdx).Abs());
        }

        public string GetText()
        {
            return textControl.Text;
        }

        /// <summary>
        /// The unnamed group bundles the text replacement and the caret move to the end.
        /// </summary>
        public void Paste(string text, bool recordAction = true)
        {
            ActionManager.Get.OpenGroup("");
            SetText(text, recordAction);
            SetCursor(textControl.Text.Length, false, recordAction);
            ActionManager.Get.CloseGroup();
        }

        /// <summary>
        /// Clamps both ends to the text. Example: "hello" with anchor 1 and caret 4 removes 3
        /// characters, giving "ho", and the caret lands at 1.
        /// </summary>
        private void RemoveSelection()
        {
            int start = startIdx.Min(stringIdx).Clamp(0, textControl.Text.Length - 1);
            int end = startIdx.Max(stringIdx).Clamp(0, textControl.Text.Length);
            int len = end - start;
            if (len <= 0) return;

            string t = textControl.Text.Remove(start, len);
            // The caret goes to the lower end before the text shrinks; that index is still valid
            // in the shorter text.
            SetCursor(startIdx.Min(stringIdx), false, true);
            TextChanged(t);
        }

        /// <summary>
        /// Typing over a selection deletes it first, all inside one group named after this type, so
        /// removal and insertion belong together.
        /// </summary>
        private void CharacterInput(Control arg1, InputEvent arg2)
        {
            ActionManager.Get.OpenGroup(GetType().FullName);
            if (selectionActive)
                RemoveSelection();
            // Clamped because the caret can be past the end after an external text change.
            stringIdx = stringIdx.Clamp(0, textControl.Text.Length);
            if (TextChanged(textControl.Text.Insert(stringIdx, arg2.Character)))
                SetCursor(stringIdx + 1, false, true);
            ActionManager.Get.CloseGroup();
        }

        /// <summary>
        /// Maps column x on line y to a flat index. Example: in "ab\ncd", (1, 1) skips the newline
        /// at 2, so lineStart is 3; there is no later newline, so lineEnd is 5 and the result is
        /// Clamp(4, 3, 4) = 4.
        /// </summary>
        private int GetStringIndex(int x, int y)
        {
            int lineStart = 0;
            for (int i = 0; i < y; i++)
            {
                int idx = textControl.Text.IndexOf('\n', lineStart);
                if (idx < 0)
                {
                    //out of lines
                    break;
                }
                lineStart = idx + 1;
            }
            // IndexOf gives -1 on the last line, so adding 1 gives 0 and the check below switches
            // to the text length.
            int lineEnd = textControl.Text.IndexOf('\n', lineStart) + 1;
            if (lineEnd <= 0) lineEnd = textControl.Text.Length;
            return Math.Clamp(lineStart + x, lineStart, lineEnd - 1);
        }

        /// <summary>
        /// Inverse of GetStringIndex, returning (column, line). Example: in "ab\ncd", index 4
        /// passes the newline at 2, so lineStart is 3 and the result is (1, 1).
        /// </summary>
        private (int, int) GetLineIndex(int stringIndex)
        {
            int line = 0;
            int lineStart = 0;
            int curLine = 0;
            while (stringIndex > (curLine = textControl.Text.IndexOf('\n', curLine + 1)) && curLine != -1)
            {
                lineStart = curLine + 1;
                line++;
            }
            return (stringIndex - lineStart, line);
        }

        /// <summary>
        /// With action true, the caret state is saved, the move is applied by calling this method
        /// again with action false, and when RecordActions is set the saved values feed the redo
        /// and undo lambdas.
        /// </summary>
        private void SetCursor(int stringIndex, bool selection = false, bool action = false)
        {
            timer = 0.4f; //give the cursor time to breath
            if (control.HasThisOrChildFocus() && cursor != null)
                cursor.Visible = true;

            if (action)
            {
                int str = stringIdx;
                int start = startIdx;
                bool active = selectionActive;
                SetCursor(stringIndex, selection, false);
                if (RecordActions)
                {
                    ActionManager.Get.Add("TextboxSetCursor",
                        () =>
                        {
                            if (selection)
                            {
                                SetCursor(start, true, false);
                                SetCursor(stringIndex, false, false);
                            }
                            else
                            {
                                SetCursor(stringIndex, false, false);
                            }
                        },
                        () =>
                        {
                            // Undo restores a saved selection by setting the anchor first and then
                            // extending the caret to its old index.
                            if (active)
                            {
                                SetCursor(start, false, false);
                                SetCursor(str, true, false);
                            }
                            else SetCursor(str, false, false);
                        });
                }
            }
            else
            {
                // The index is clamped to 0..length, so callers may pass -1 or length+1 from arrow
                // keys.
                int idx = Math.Clamp(stringIndex, 0, textControl.Text.Length);
                if (!selection) startIdx = idx;
                stringIdx = idx;
                {
                    if (Get(out var textShape, out var shading))
                    {
                        Vector2 margin = new Vector2(textShape.Margin.Left, textShape.Margin.Top);
                        Vector2 pos = textShape.GetLocationFromStringIndex(textControl.Text,
                            stringIdx, shading.UIPaint) + margin;
                        // The caret is absolutely positioned: one unit wide, one line tall, with
                        // its offset floored to whole pixels at the glyph location plus the
                        // shape's top-left margin.
                        cursor.LayoutMode = LayoutMode.Absolute;
                        cursor.AbsoluteSize = new Vector2(1f, textShape.GetLineHeight(shading.Paint));
                        cursor.Margin = new Margin(FloatExtensions.FloorFloat(pos.X), FloatExtensions.FloorFloat(pos.Y), 0, 0);
                        // The highlight uses the upper-left of the two end points and the height
                        // of one line, so it spans a single line.
                        if (selection && startIdx != stringIdx)
                        {
                            Vector2 spos =
                                textShape.GetLocationFromStringIndex(textControl.Text, startIdx, shading.UIPaint) +
                                margin;
                            this.selection.X = FloatExtensions.Min(pos.X, spos.X);
                            this.selection.Y = FloatExtensions.Min(pos.Y, spos.Y);
                            this.selection.Width = FloatExtensions.AbsFloat(pos.X - spos.X);
                            this.selection.Height = cursor.AbsoluteSize.Y;
                            selectionActive = true;
                        }
                        else
                            selectionActive = false;
                    }
                }
            }
        }

        /// <summary>
        /// Hit-tests a point relative to the box: the shape margin is subtracted, the text is
        /// mapped to an index, and anchor and caret both move there, clearing the selection.
        /// </summary>
        public void SetCursor(Vector2 position)
        {
            if (!Get(out var textShape, out var shading))
                return;
            Vector2 margin = new Vector2(textShape.Margin.Left, textShape.Margin.Top);
            position -= margin;
            startIdx = stringIdx = textShape.GetStringIndexFromLocation(textControl.Text, position, shading.UIPaint);
            Vector2 pos = textShape.GetLocationFromStringIndex(textControl.Text, stringIdx, shading.UIPaint) + margin;
            cursor.LayoutMode = LayoutMode.Absolute;
            cursor.AbsoluteSize = new Vector2(1f, textShape.GetLineHeight(shading.Paint));
            cursor.Margin = new Margin(FloatExtensions.FloorFloat(pos.X), FloatExtensions.FloorFloat(pos.Y), 0, 0);

            selectionActive = false;
        }
        #endregion

        /// <summary>
        /// A state binds to only one control; calling again with the same control does nothing, and
        /// a different one throws.
        /// </summary>
        public override void SetControl(Control control)
        {
            if (this.control == control) return;
            if (this.control != null)
            {
                //already a control set, not supported
                throw new NotSupportedException();
            }

            this.control = control;
            this.control.OnFocus += Focus;
            this.control.OnMouseDown += Click;
            this.control.OnDoubleClick += DoubleClick;
            this.control.OnDragging += Dragging;
            this.control.OnKeyInput += KeyInput;
            this.control.OnCharacterInput += CharacterInput;
            // Subscribing to its own event makes validation and write-back run for every applied
            // or reverted edit.
            this.OnTextChanged += TextChanged;
            this.control.DragEnabled = true;
            this.control.Selectable = true;
            this.control.OnScroll += Scroll;
            this.control.OnThisOrChildFocus += ControlOnThisOrChildFocus;
            this.control.OnThisOrChildFocusLost += ControlOnThisOrChildFocusLost;
            this.control.StyleName = TextboxStyle ?? (Dark ? "TextboxDark" : "Textbox");
            Refresh();
        }

        /// <summary>
        /// Runs on focus; selects everything when SelectOnFocus is set.
        /// </summary>
        private void Focus(Control obj)
        {
            if (SelectOnFocus)
            {
                SelectAll();
                skipNextMouseDown = true;
            }
        }

        /// <summary>
        /// Removes the render hooks so the selection and border are drawn only while focused.
        /// </summary>
        private void ControlOnThisOrChildFocusLost(Control obj)
        {
            cursor.Visible = false;
            control.OnAfterRenderControl -= RenderControl;
            control.OnAfterRenderAll -= RenderBorder;
        }

        private void ControlOnThisOrChildFocus(Control obj)
        {
            cursor.Visible = true;
            control.OnAfterRenderControl += RenderControl;
            control.OnAfterRenderAll += RenderBorder;
        }

        /// <summary>
        /// Looks up both children by name, replaces a null text with an empty string so the string
        /// operations here work, hides the caret until focus, and reloads the value.
        /// </summary>
        public override void Refresh()
        {
            textControl = control?.FindControl(c => c.Name == TextControlName, true, true);
            if (textControl != null && textControl.Text == null) textControl.Text = "";
            cursor = control?.FindControl(c => c.Name == CursorControlName, true, true);
            if (cursor != null) cursor.Visible = false;
            UpdateValue = control?.GetCustomProperty<bool>("updateValue", true) ?? false;
            UpdateUI();
        }

        /// <summary>
        /// Removes the handlers added in SetControl; the render hooks are removed only by losing
        /// focus.
        /// </summary>
        public override void Release()
        {
            if (control != null)
            {
                control.OnFocus -= Focus;
                control.OnMouseDown -= Click;
                control.OnDoubleClick -= DoubleClick;
                control.OnDragging -= Dragging;
                control.OnKeyInput -= KeyInput;
                control.OnCharacterInput -= CharacterInput;
                this.OnTextChanged -= TextChanged;
                control.OnScroll -= Scroll;
                control.OnThisOrChildFocus -= ControlOnThisOrChildFocus;
                control.OnThisOrChildFocusLost -= ControlOnThisOrChildFocusLost;
            }
        }

        public override void UpdateUI()
        {
            // Only string data is loaded, as a non-user change, so the text is not written
            // straight back.
            if (control?.GetFirstDataFunction(true)?.GetData() is string str)
                SetText(str, false);
        }

        public override void UpdateData(bool recordAction)
        {
            // Writes back only when a text child exists and UpdateValue is set.
            if (textControl != null && UpdateValue)
                control.GetFirstDataFunction(true)?.SetData(textControl.Text, recordAction, null);
        }
       
    }
}
