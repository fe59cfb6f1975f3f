using System;
using System.Linq;
using System.Numerics;

namespace WorldCreator3.UI.Controls;

/// <summary>
/// Drop-down over a list of elements shown by their text; a click opens the list on the canvas
/// overlay layer. OnSelectionChanged tells whether the user made the choice.
/// </summary>
internal class ComboBox<T> : Control
{
  private readonly Func<T, string> toText;
  private readonly Control selection;
  private readonly OverlayList overlay;
  private T[] elements = Array.Empty<T>();

  public T SelectedElement { get; private set; }

  public event Action<T, bool> OnSelectionChanged;

  public ComboBox(Func<T, string> toText = null)
  {
    this.toText = toText ?? (element => element?.ToString());
    HorizontalLayoutMode = LayoutMode.Fill;
    VerticalLayoutMode = LayoutMode.Absolute;
    AbsoluteSize = new Vector2(0, 20);
    Padding = new Margin(1);
    StyleName = "Button";
    Selectable = true;

    selection = AddGet(new Control
    {
      StyleName = "ButtonText",
      LayoutMode = LayoutMode.Fill
    });

    overlay = new OverlayList(() => elements.Select(this.toText));
    // The list reports the chosen text; the first element with that text is selected.
    overlay.OnSelectionChanged += (_, name, byUser) =>
    {
      if (byUser) Select(Array.FindIndex(elements, e => this.toText(e) == name), true);
    };
    OnClick += (c, e) => Canvas?.DeferEvent(() =>
    {
      if (Canvas.Contains(overlay, UILayer.Overlay))
      {
        Canvas.Remove(overlay, UILayer.Overlay);
        return;
      }
      overlay.Margin = new Margin(GlobalBounds.Left, GlobalBounds.Bottom, 0, 0);
      Canvas.Add(overlay, UILayer.Overlay);
    });
  }

  public void SetElements(T[] elements)
  {
    this.elements = elements ?? Array.Empty<T>();
    overlay.Rebuild();
  }

  /// <summary>
  /// Selects the element from code; an element that is not in the list changes nothing.
  /// </summary>
  public void Select(T element) => Select(Array.IndexOf(elements, element), false);

  public void Select(int index) => Select(index, false);

  private void Select(int index, bool byUser)
  {
    if (index < 0 || index >= elements.Length) return;
    SelectedElement = elements[index];
    selection.Text = toText(SelectedElement);
    OnSelectionChanged?.Invoke(SelectedElement, byUser);
  }
}
