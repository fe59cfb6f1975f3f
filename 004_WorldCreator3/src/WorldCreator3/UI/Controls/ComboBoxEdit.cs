/*
 * Combines a single-line text box with a dropdown overlay list whose entries come from the
 * supplied function. When the user edits the text, it raises OnSelectionChanged, passes the new
 * text to the overlay's UpdateList, and opens the overlay on the canvas's overlay layer if it is
 * not already there. Picking an overlay entry writes that entry back into the text box. Enter,
 * losing focus or being removed closes the list, and Enter also reports the final text through
 * OnEditFinished. Every overlay add or remove is deferred through the canvas.
 */
using System;
using System.Collections.Generic;
using System.Numerics;

using TextInput;
using Key = Veldrid.Sdl2.SDL_Keycode;

namespace WorldCreator3.UI.Controls;

internal class ComboBoxEdit : Control
{
  public ITextConverter Converter
  {
    get => selection.Converter;
    set => selection.Converter = value;
  }

  public override string Text
  {
    get => selection.Text;
    set => selection.Text = value;
  }

  private readonly TextBox selection;
  private readonly OverlayList overlay;

  public event OverlayList.SelectionChangedHandler OnSelectionChanged;
  public event Action<string> OnEditFinished;

  public void Edit()
  {
    selection.Focus();
  }

  public ComboBoxEdit(Func<IEnumerable<string>> getElementsFunc)
  {
    HorizontalLayoutMode = LayoutMode.Fill;
    VerticalLayoutMode = LayoutMode.Absolute;
    AbsoluteSize = new Vector2(0, 20);

    Padding = new Margin(1);
    Selectable = true;

    selection = AddGet(new TextBox("NormalInput", "EditInput", "EditInputText"));
    selection.Multiline = false;
    selection.HorizontalLayoutMode = LayoutMode.Fill;
    selection.AddTextChanged((oldText, newText, byUser) =>
    {
      // Text changes that are not flagged as user edits do not notify listeners and do not touch
      // the list.
      if (byUser)
      {
        OnSelectionChanged?.Invoke(oldText, newText, byUser);
        overlay!.UpdateList(newText);
        // A control not yet attached to a canvas updates the list contents but cannot show it.
        if (Canvas != null && !Canvas.Contains(overlay, UILayer.Overlay)) ShowList();
      }
    });

    overlay = new OverlayList(getElementsFunc);
    OnRemoved += _ => RemoveList();
    OnThisOrChildFocusLost += _ => RemoveList();
    overlay.OnSelectionChanged += (lastElement, newElement, user) =>
    {
      selection.ReplaceText(newElement.ToString(), true);
    };

    OnKeyInput += KeyInput;
  }

  private void KeyInput(Control arg1, InputEvent arg2)
  {
    // Either Enter key closes the list and reports the finished text.
    if (arg2.Key == Key.Return || arg2.Key == Key.KeypadEnter)
    {
      RemoveList();
      RemoveFocus();
      OnEditFinished?.Invoke(Text);
    }
  }

  public void Rebuild()
  {
    overlay.Rebuild();
    overlay.UpdateList(selection.Text);
    selection.Revalidate();
  }

  /// <summary>
  /// The canvas is captured before deferring, so the removal still targets the canvas the control
  /// was on, even when it runs after the control has been detached.
  /// </summary>
  private void RemoveList()
  {
    var canvas = Canvas;
    canvas?.DeferEvent(() =>
    {
      // The containment check makes repeated close requests harmless, for example focus loss
      // followed by Enter.
      if (canvas!.Contains(overlay, UILayer.Overlay)) canvas.Remove(overlay, UILayer.Overlay);
    });
  }

  private void ShowList()
  {
    // The show or close decision is made only when the deferred call runs. If the overlay is
    // present by then, this call closes it instead.
    Canvas.DeferEvent(() =>
    {
      if (Canvas!.Contains(overlay, UILayer.Overlay))
      {
        Canvas.Remove(overlay, UILayer.Overlay);
      }
      else
      {
        // The overlay is anchored at this control's bottom-left corner in global coordinates, so
        // it opens directly below the field.
        overlay.Margin = new Margin(GlobalBounds.Left, GlobalBounds.Bottom, 0, 0);
        overlay.Rebuild();
        overlay.UpdateList(Text);
        Canvas.Add(overlay, UILayer.Overlay);
      }
    });
  }
}
