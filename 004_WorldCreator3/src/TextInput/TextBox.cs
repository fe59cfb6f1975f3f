/*
 * A text editing control: a child label holds the text, a second child drawn as a thin bar is the
 * caret, and a selection band is painted after the control renders. Mouse presses and drags place
 * the caret by asking the skin's text shape which character lies under the pointer. Keys and typed
 * characters change the text through SetText, which runs each change as an ActionManager action
 * with do and undo lambdas, and move the caret through SetCaret, which can register its own undo
 * step. Edits that change both text and caret are wrapped in ActionManager groups so they undo
 * together. An optional converter checks each new text and switches the style between the normal
 * and error backgrounds; in single-line mode Enter raises a callback only while the last check
 * passed.
 */
using SkiaSharp;
using System;
using System.Numerics;
using Veldrid.Sdl2;
using WorldCreator3;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;
using static WorldCreator3.UI.Controls.State.TextState;
using WorldCreator3.Util.Extensions;

namespace TextInput
{
    using WorldCreator = WorldCreator3.WorldCreator;

    internal class TextBox : Control
    {
        /// <summary>
        /// Holds the box's actual text; the Text property reads straight from this label.
        /// </summary>
        private Control textLabel;
        /// <summary>
        /// Positioned with absolute layout and a left/top margin computed from the text shape, and
        /// shown only while the box or a child has focus.
        /// </summary>
        private Control caret;
        /// <summary>
        /// Caret and anchor are character offsets; SetCaret clamps them to 0..Text.Length, and the
        /// selection spans the range between them.
        /// </summary>
        private int caretIndex;
        private int anchorIndex;
        /// <summary>
        /// Stored relative to the box and moved to global coordinates only when it is drawn.
        /// </summary>
        private RectF selectionRect;
        /// <summary>
        /// Set only when the caret is placed with extendSelection and lands away from the anchor;
        /// RenderSelection draws nothing while it is false.
        /// </summary>
        private bool hasSelection = false;
        private ITextConverter converter;
        private bool isValid = true;
        /// <summary>
        /// Raised with (old, new, recordUndo) before the label changes; on undo the same handlers
        /// get the arguments swapped.
        /// </summary>
        private TextChangedDelegate textChanged;
        private Action<string> enterPressed;

        public void AddTextChanged(TextChangedDelegate handler)
        {
            textChanged += handler;
        }

        public void RemoveTextChanged(TextChangedDelegate handler)
        {
            textChanged -= handler;
        }

        public void AddEnterPressed(Action<string> handler)
        {
            enterPressed += handler;
        }

        public void RemoveEnterPressed(Action<string> handler)
        {
            enterPressed -= handler;
        }

        public ITextConverter Converter
        {
            get => converter;
            set
            {
                // Unsubscribing the old converter stops it from pushing values into this box once
                // it is replaced.
                if (converter == value) return;
                if (converter != null) converter.OnValueChanged -= OnConverterValueChanged;
                converter = value;
                if (converter != null) converter.OnValueChanged += OnConverterValueChanged;
                // Checks the current text against the new converter straight away, passing
                // recordUndo false, so the error style reflects the converter just set.
                ValidateText(Text, Text, false);
            }
        }
        public bool Multiline
        {
            get => multiline;
            set
            {
                multiline = value;
                SetText(Text, false);
            }
        }
        private bool multiline = false;
        public bool OverwriteOnPaste
        {
            get => overwriteOnPaste;
            set => overwriteOnPaste = value;
        }
        private bool overwriteOnPaste = false;
        public bool IsValueValid => isValid;
        private string normalStyle;
        private string errorStyle;
        public override string Text
        {
            get => textLabel.Text;
            set => SetText(value, false);
        }

        /// <summary>
        /// The caret move and the text change are grouped into one undo step. The caret is moved to
        /// the new end first when the anchor or caret would fall outside the shorter text.
        /// </summary>
        public void ReplaceText(string text, bool recordUndo)
        {
            ActionManager.Get.OpenGroup(Strings2.StringLookup.Decode2(~-1039086112 ^ 1039084249));
            if (anchorIndex > text.Length || caretIndex > text.Length) SetCaret(text.Length, false, true);
            SetText(text, recordUndo);
            ActionManager.Get.CloseGroup();
        }

        /// <summary>
        /// Writes the label directly, bypassing SetText, so no textChanged, validation or undo
        /// action follows; SetCaret then clamps the caret to the new length and drops any
        /// selection.
        /// </summary>
        private void OnConverterValueChanged(string value)
        {
            textLabel.Text = value;
            SetCaret(caretIndex);
        }
        public TextBox(string background = "textbox_background", string errorBackground = "textbox_background_error", string textStyle = "textbox_text")
        {
            normalStyle = background;
            errorStyle = errorBackground;
            StyleName = background;
            LayoutMode = LayoutMode.Shrink;
            LayoutDirection = LayoutDirection.None;
            ClipContent = true;
            // The text label sizes to its content, while ClipContent on the box hides text that
            // runs past its edges.
            textLabel = this.AddGet(new Control() { LayoutMode = LayoutMode.Content, StyleName = textStyle });
            // The caret takes no presses, so a second click on the box is a double click even
            // where the first one put the caret.
            caret = this.AddGet(new Control() { StyleName = Strings2.StringLookup.Decode2(unchecked(-(-593454268)) ^ 593460326), Visible = false, IgnorePicking = true });
            // Runs before ValidateText is subscribed further down, so this first assignment
            // triggers no converter check.
            Text = "";
            Padding = new Margin(5, 0, 5, 0);
            OnMouseDown += HandleMouseDown;
            OnDoubleClick += HandleDoubleClick;
            OnDragging += HandleDragging;
            OnKeyInput += HandleKeyInput;
            OnCharacterInput += HandleCharacterInput;
            // Subscribing here makes every SetText change, and its undo, re-run the converter on
            // the text being stored.
            AddTextChanged(ValidateText);
            // Needed for OnDragging to fire, which keeps repositioning the caret while the mouse
            // is held.
            DragEnabled = true;
            Selectable = true;
            OnAfterRenderControl += RenderSelection;
            OnThisOrChildFocus += HandleFocus;
            OnThisOrChildFocusLost += HandleFocusLost;
        }

        /// <summary>
        /// With no converter any text counts as valid; otherwise the converter's result decides
        /// both the style and IsValueValid. oldText is not read.
        /// </summary>
        protected void ValidateText(string oldText, string newText, bool recordUndo)
        {
            if (Converter == null || Converter.Convert(newText, recordUndo))
            {
                StyleName = normalStyle;
                isValid = true;
            }
            else
            {
                StyleName = errorStyle;
                isValid = false;
            }
        }

        public void Revalidate()
        {
            // oldText may be null here because ValidateText never reads it.
            ValidateText(null, Text, false);
        }

        private void HandleDoubleClick(Control sender, InputEvent input)
        {
            SelectAll();
        }

        public void SelectAll()
        {
            // The first call collapses anchor and caret to 0, the second extends the caret to the
            // end; on empty text the two indices match, so no selection is shown.
            SetCaret(0);
            SetCaret(Text.Length, true);
        }

        private void RenderSelection(UIRenderInfo info, Control control)
        {
            if (!hasSelection) return;
            using (var paint = new SKPaint())
            {
                // Blue while the box or a child has focus, grey otherwise, so an unfocused box
                // still shows what stays selected.
                paint.Color = HasThisOrChildFocus() ? new SKColor(42, 100, 150, 255) : new SKColor(80, 80, 80, 255);
                RectF rect = selectionRect;
                rect.X += GlobalBoundsClipped.X;
                rect.Y += GlobalBoundsClipped.Y;
                // Clipping to the visible bounds keeps a selection in scrolled or clipped text
                // from drawing outside the box.
                GlobalBoundsClipped.Clip(ref rect);
                info.Canvas.DrawRect(rect.ToSkiaRect(), paint);
            }
        }

        private void HandleDragging(Control sender, InputEvent input)
        {
            // PlaceCaretAt sets anchor and caret together, so dragging moves the caret and clears
            // any selection rather than extending it.
            PlaceCaretAt(input.MousePosition - GlobalBounds.Position);
        }
        /// <summary>
        /// Walks the label style's draw elements in order and returns the first whose shape is a
        /// TextShape and whose shading exists; it returns false while the canvas, skin or style is
        /// missing.
        /// </summary>
        private bool TryGetTextStyle(out TextShape textShape, out UIShading shading)
        {
            textLabel.RefreshStyle();
            if (Canvas != null && Canvas.Skin != null && textLabel.Style != null)
            {
                UIStyle style = textLabel.Style;
                foreach (string elementName in style.DrawElements)
                {
                    if (Canvas.Skin.DrawElements.TryGetValue(elementName, out UIDrawElement drawElement))
                    {
                        if (Canvas.Skin.ShapeFile.Shapes.TryGetValue(drawElement.Shape, out UIShape shape) && shape is TextShape foundShape)
                        {
                            if (Canvas.Skin.ShadingFile.Shading.TryGetValue(drawElement.Shading, out UIShading foundShading))
                            {
                                textShape = foundShape;
                                shading = foundShading;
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

        private void HandleMouseDown(Control sender, InputEvent input)
        {
            // Mouse position is made relative to the box's global bounds before hit-testing the
            // text.
            PlaceCaretAt(input.MousePosition - GlobalBounds.Position);
        }

        [System.ComponentModel.Localizable(false)]
        private bool SetText(string text, bool recordUndo = true)
        {
            // Null is treated as empty text.
            if (text == null) text = "";
            // Unchanged text returns false; callers use this to decide whether to move the caret
            // after an edit.
            if (text == textLabel.Text) return false;
            else
            {
                // In single-line mode a looked-up substring is removed from the incoming text
                // before it is stored.
                if (!Multiline) text = text.Replace(Strings2.StringLookup.Decode2(1754985621 ^ 1754986077), "");
                var oldText = textLabel.Text;
                // The do lambda raises textChanged before updating the label, so handlers run
                // while the label still holds the previous text; the last argument is the inverse
                // of recordUndo.
                ActionManager.Get.Do(Strings2.StringLookup.Decode2(-947608623 >> 1 ^ -473806574),
                    () =>
                    {
                        textChanged?.Invoke(oldText, text, recordUndo);
                        textLabel.Text = text;
                    },
                    () =>
                    {
                        textChanged?.Invoke(text, oldText, recordUndo);
                        textLabel.Text = oldText;
                    }, !recordUndo);
                return true;
            }
        }

        [System.ComponentModel.Localizable(false)]
        private void HandleKeyInput(Control sender, InputEvent input)
        {
            // Key events are ignored unless this box or a child holds focus.
            if (!HasThisOrChildFocus()) return;
            // Only the left Shift key extends the selection, and only left Control enables the
            // copy and paste shortcuts below.
            bool shift = input.ModifierKeys.HasFlag(SDL_Keymod.LeftShift);
            if (input.KeyState == InputState.Repeat || input.KeyState == InputState.Down)
            {
                // Groups every action from one key press or repeat so it undoes as one step;
                // Backspace opens a further group inside it.
                ActionManager.Get.OpenGroup(Strings2.StringLookup.Decode2(unchecked(-(102642058)) ^ -102639776));
                if (input.ModifierKeys.HasFlag(SDL_Keymod.LeftControl))
                {
                    switch (input.Key)
                    {
                        case SDL_Keycode.c: Copy(); break;
                        case SDL_Keycode.v: Paste(); break;
                    }
                }
                else
                {
                    switch (input.Key)
                    {
                        case SDL_Keycode.KP_Enter:
                        case SDL_Keycode.Return:
                            if (Multiline)
                            {
                                // The caret advances by one only when the insertion actually
                                // changed the text.
                                if (SetText(textLabel.Text.Insert(caretIndex, Strings2.StringLookup.Decode2(-250232721 ^ -250232153)))) SetCaret(caretIndex + 1, false, true);
                            }
                            else if (isValid) enterPressed?.Invoke(Text);
                            break;
                        case SDL_Keycode.Backspace:
                            ActionManager.Get.OpenGroup(Strings2.StringLookup.Decode2(unchecked(-1383489441 - 1552337414) ^ 1359138667));
                            if (hasSelection) DeleteSelection();
                            else if (caretIndex > 0)
                            {
                                int previousIndex = caretIndex;
                                // The caret index is saved before the edit; for example caret 3 in
                                // "abcd" removes 'c', giving "abd" with the caret at 2.
                                if (SetText(textLabel.Text.Remove(caretIndex - 1, 1))) SetCaret(previousIndex - 1, false, true);
                            }
                            ActionManager.Get.CloseGroup();
                            break;
                        case SDL_Keycode.Delete:
                            if (hasSelection) DeleteSelection();
                            else if (caretIndex < textLabel.Text.Length) SetText(textLabel.Text.Remove(caretIndex, 1));
                            break;
                        // SetCaret clamps, so Left at index 0 and Right at the end leave the caret
                        // where it is.
                        case SDL_Keycode.Left: SetCaret(caretIndex - 1, shift, true); break;
                        case SDL_Keycode.Right: SetCaret(caretIndex + 1, shift, true); break;
                        case SDL_Keycode.Up:
                            if (!multiline)
                            {
                                break;
                            }
                            (var column, var line) = GetLineColumn(caretIndex);
                            line = Math.Max(line - 1, 0);
                            SetCaret(GetIndexFromLineColumn(column, line), shift, true);
                            break;
                        case SDL_Keycode.Down:
                            if (!multiline)
                            {
                                break;
                            }
                            (var downColumn, var downLine) = GetLineColumn(caretIndex);
                            downLine = Math.Min(downLine + 1, StringExtensions.StringHelpers.CountChar(textLabel.Text, '\n'));
                            SetCaret(GetIndexFromLineColumn(downColumn, downLine), shift, true);
                            break;
                        case SDL_Keycode.Tab:
                            // Moving focus is handed to the canvas to run later rather than while
                            // this key event is still being handled.
                            Canvas.DeferEvent(FocusNextTextBox);
                            break;
                    }
                }
                ActionManager.Get.CloseGroup();
            }
        }

        private void Copy()
        {
            // With no selection the whole text is copied.
            if (caretIndex == anchorIndex) WorldCreator.UIManager.Clipboard = Text;
            else
            {
                // Anchor 5 and caret 2 copy Substring(2, 3), whichever end the caret is on.
                WorldCreator.UIManager.Clipboard = Text.Substring(Math.Min(caretIndex, anchorIndex), (caretIndex - anchorIndex).Abs());
            }
        }

        private void Paste()
        {
            if (OverwriteOnPaste)
            {
                // Overwrite mode replaces the whole text, ignoring caret and selection.
                Text = WorldCreator.UIManager.Clipboard;
            }
            else
            {
                DeleteSelection();
                // Computed after DeleteSelection has moved the caret to the start of the removed
                // range, so the caret ends just after the pasted text.
                int newCaretIndex = caretIndex + WorldCreator.UIManager.Clipboard.Length;
                Text = Text.Insert(caretIndex, WorldCreator.UIManager.Clipboard);
                SetCaret(newCaretIndex);
            }
        }

        private void DeleteSelection()
        {
            SetText(RemoveSelection());
        }

        /// <summary>
        /// The text without the selection; the caret moves to where the selection began.
        /// </summary>
        private string RemoveSelection()
        {
            // Removes the range between anchor and caret and moves the caret to its start with an
            // undo step; the caller still has to store the returned text.
            string remaining = textLabel.Text.Remove(anchorIndex.Min(caretIndex), (anchorIndex - caretIndex).Abs());
            SetCaret(anchorIndex.Min(caretIndex), false, true);
            return remaining;
        }
        private void HandleCharacterInput(Control sender, InputEvent input)
        {
            ActionManager.Get.OpenGroup(Strings2.StringLookup.Decode2(-2091515158 ^ -2091508826));
            // A selection is replaced by the typed character in one text change, so listeners never
            // see the text without both. The caret only advances if the text actually changed.
            string text = hasSelection ? RemoveSelection() : textLabel.Text;
            if (SetText(text.Insert(caretIndex, input.Character))) SetCaret(caretIndex + 1, false, true);
            ActionManager.Get.CloseGroup();
        }

        /// <summary>
        /// Walks newlines up to the wanted line, stopping at the last line if there are fewer, then
        /// clamps the column to that line's length.
        /// </summary>
        private int GetIndexFromLineColumn(int column, int line)
        {
            int currentLine = 0;
            int lineStart = 0;
            for (; currentLine < line;)
            {
                if (textLabel.Text.IndexOf('\n', lineStart) is var newline && newline < 0) break;
                lineStart = newline + 1;
                currentLine++;
            }
            int lineEnd = textLabel.Text.IndexOf('\n', lineStart) + 1;
            // lineEnd is one past the line's newline, or Length + 1 on the last line, so lineEnd -
            // 1 is the newline's position or the text end and a long column lands at the line's
            // end.
            if (lineEnd <= 0) lineEnd = textLabel.Text.Length + 1;
            return Math.Clamp(lineStart + column, lineStart, lineEnd - 1);
        }
        private (int, int) GetLineColumn(int index)
        {
            int line = 0;
            int lineStart = 0;
            int newline = -1;
            // Counts only newlines strictly before the index, so a caret sitting right before a
            // '\n' stays on that line; the result is (column, line).
            while (index > (newline = textLabel.Text.IndexOf('\n', newline + 1)) && newline != -1)
            {
                lineStart = newline + 1;
                line++;
            }
            return (index - lineStart, line);
        }

        private void SetCaret(int index, bool extendSelection = false, bool recordUndo = false)
        {
            // The move is applied at once through the non-recording branch, then a redo/undo pair
            // is registered with the ActionManager.
            if (recordUndo)
            {
                int newIndex = index;
                int previousCaret = caretIndex;
                int previousAnchor = anchorIndex;
                bool hadSelection = hasSelection;
                SetCaret(newIndex, extendSelection);
                ActionManager.Get.Add(Strings2.StringLookup.Decode2(unchecked(-1053124272 + -1100315573) ^ 2141521139), () =>
                {
                    if (extendSelection)
                    {
                        SetCaret(previousAnchor, true);
                        SetCaret(newIndex);
                    }
                    else SetCaret(newIndex);
                }, () =>
                {
                    // Undo rebuilds a previous selection by putting the anchor back first and then
                    // extending to the old caret.
                    if (hadSelection)
                    {
                        SetCaret(previousAnchor, false);
                        SetCaret(previousCaret, true);
                    }
                    else SetCaret(previousCaret);
                });
            }
            else
            {
                // Out-of-range requests are clamped; for example -1 becomes 0 and Length + 3
                // becomes Length.
                int clampedIndex = Math.Clamp(index, 0, textLabel.Text.Length);
                // Without extension the anchor follows the caret, which collapses any selection.
                if (!extendSelection) anchorIndex = clampedIndex;
                caretIndex = clampedIndex;
                if (TryGetTextStyle(out TextShape shape, out UIShading shading))
                {
                    PlaceCaret(shape, shading);
                }
                else
                {
                    // When the skin is not ready yet, the indices are still updated now and only
                    // the drawing of caret and selection is deferred.
                    WorldCreator.DeferAction(() =>
                    {
                        if (TryGetTextStyle(out TextShape deferredShape, out UIShading deferredShading)) PlaceCaret(deferredShape, deferredShading);
                    });
                }
                // Reads caretIndex and anchorIndex when it runs, so a deferred call places the
                // caret for the latest indices.
                void PlaceCaret(TextShape textShape, UIShading textShading)
                {
                    Vector2 offset = new Vector2(textShape.Margin.Left, textShape.Margin.Top);
                    Vector2 caretPosition = textShape.GetLocationFromStringIndex(textLabel.Text, caretIndex, textShading.UIPaint) + offset;
                    caret.LayoutMode = LayoutMode.Absolute;
                    caret.AbsoluteSize = new Vector2(1, textShape.GetLineHeight(textShading.Paint));
                    caret.Margin = new Margin(Dispatch.FloatExtensions.FloorFloat(caretPosition.X), Dispatch.FloatExtensions.FloorFloat(caretPosition.Y), 0, 0);
                    // Compares the anchor with the requested index, not the clamped one.
                    if (extendSelection && anchorIndex != index)
                    {
                        Vector2 anchorPosition = textShape.GetLocationFromStringIndex(textLabel.Text, anchorIndex, textShading.UIPaint) + offset;
                        selectionRect.X = Dispatch.FloatExtensions.Min(caretPosition.X, anchorPosition.X);
                        selectionRect.Y = Dispatch.FloatExtensions.Min(caretPosition.Y, anchorPosition.Y);
                        selectionRect.Width = Dispatch.FloatExtensions.AbsFloat(caretPosition.X - anchorPosition.X);
                        // The band is one caret line high and spans the horizontal distance
                        // between caret and anchor, starting at the higher of the two.
                        selectionRect.Height = caret.AbsoluteSize.Y;
                        // Shifted by the box's left and top padding, with the bottom padding taken
                        // off the height.
                        selectionRect.X += Padding.Left;
                        selectionRect.Y += Padding.Top;
                        selectionRect.Height -= Padding.Bottom;
                        hasSelection = true;
                    }
                    else hasSelection = false;
                }
            }
        }
        private void PlaceCaretAt(Vector2 position)
        {
            // Without a text style nothing changes, so a click before the skin loads leaves caret
            // and anchor as they were.
            if (!TryGetTextStyle(out TextShape textShape, out UIShading shading)) return;
            Vector2 offset = new Vector2(textShape.Margin.Left, textShape.Margin.Top);
            position -= offset;
            // The text shape picks the index under the point; anchor and caret both take it, so a
            // click always collapses the selection.
            anchorIndex = caretIndex = textShape.GetStringIndexFromLocation(textLabel.Text, position, shading.UIPaint);
            Vector2 caretPosition = textShape.GetLocationFromStringIndex(textLabel.Text, caretIndex, shading.UIPaint) + offset;
            caret.LayoutMode = LayoutMode.Absolute;
            caret.AbsoluteSize = new Vector2(1, textShape.GetLineHeight(shading.Paint));
            caret.Margin = new Margin(Dispatch.FloatExtensions.FloorFloat(caretPosition.X), Dispatch.FloatExtensions.FloorFloat(caretPosition.Y), 0, 0);
            hasSelection = false;
        }

        private void HandleFocus(Control control)
        {
            caret.Visible = true;
        }

        private void HandleFocusLost(Control control)
        {
            caret.Visible = false;
        }

        private void FocusNextTextBox()
        {
            // Nothing happens when FindNext returns no further TextBox; otherwise the next box is
            // focused with its whole text selected.
            if (FindNext(control => control is TextBox, true) is not TextBox next) return;
            next.Focus();
            next.SelectAll();
        }
    }
}
