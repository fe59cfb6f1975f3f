/*
 * Builds a dropdown for enum T: a button-styled field shows the current member's name, and
 * clicking it toggles an overlay on the canvas's overlay layer. The overlay holds one clickable
 * button per enum name and, beside them, a column of name labels in the same order. Clicking a
 * button for a different option routes the change through ActionManager as an undoable
 * "ChangedEnum" action, whose undo re-selects the earlier index. Select reads the displayed name
 * from the label at the chosen index. The overlay closes after any option click, on a second click
 * of the field, or when focus leaves both the field and the overlay.
 */
using System;
using System.Numerics;

using WorldCreator3.UI.Actions;

namespace WorldCreator3.UI.Controls;

internal class ComboBoxEnum<T> : Control where T : struct, Enum
{
  private readonly Control selection;
  private readonly Control overlay;
  private readonly Control nameContainer;
  private Control? selectedControl;
  private int currentIndex;

  public ComboBoxEnum()
  {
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

    overlay = new Control
    {
      LayoutMode = LayoutMode.Shrink,
      LayoutDirection = LayoutDirection.None,
      StyleName = "ShellSurface"
    };
    overlay.OnThisOrChildFocusLost += control =>
    {
      // Focus moving to the field itself keeps the overlay open, so the field's own click toggle
      // can close it instead.
      if (!overlay.HasThisOrChildFocus() && !HasThisOrChildFocus())
        Canvas!.DeferEvent(() =>
          Canvas.Remove(overlay, UILayer.Overlay)
        );
    };

    var overlayColumn = overlay.AddGet(new Control
    {
      LayoutMode = LayoutMode.Fill,
      LayoutDirection = LayoutDirection.Vertical,
      Name = "overlayColumn"
    });

    nameContainer = overlay.AddGet(new Control
    {
      LayoutMode = LayoutMode.Shrink,
      LayoutDirection = LayoutDirection.Vertical,
      Name = "overlayNames"
    });
    int index = 0;
    foreach (var name in Enum.GetNames(typeof(T)))
    {
      // Each loop pass copies the index into its own variable, so each button's handler selects
      // its own option.
      int optionIndex = index++;
      Action? selectAction = null;

      var buttonElement = overlayColumn.AddGet(new Control
      {
        LayoutMode = LayoutMode.Fill,
        StyleName = "Button",
        Selectable = true
      });
      buttonElement.OnClick += (c, e) =>
      {
        // Clicking the option that is already selected records no action, but it still closes the
        // overlay below.
        if (!(currentIndex == optionIndex))
        {
          // The previous index is captured at click time, so undo restores the option that was
          // selected before this click.
          int lastIndex = currentIndex;

          ActionManager.Get.Do("ChangedEnum",
              selectAction ??= () => Select(optionIndex),
              () =>
              {
                Select(lastIndex);
              });
        }

        Canvas!.DeferEvent(() =>
        {
          Canvas.Remove(overlay, UILayer.Overlay);
        });
      };

      // These labels are what Select reads. Their order matches the buttons, so label i names
      // button i.
      var text = nameContainer.AddGet(new Control
      {
        StyleName = "ButtonText",
        Text = name,
        LayoutMode = LayoutMode.Content,
        AbsoluteSize = new Vector2(100, 30),
        Margin = new Margin(5f, 5, 10, 5f)
      });
    }

    // default(T) is the member with value 0, so the initial label index is 0.
    Select(default(T));

    OnClick += Click;
  }

  public void Select(T selection)
  {
    // The enum's integer value is used directly as the label index. For an enum valued 0, 1, 2,
    // selecting the member valued 1 shows the second label.
    Select(Convert.ToInt32(selection));
  }

  public void Select(int selection)
  {
    // Direct calls record no undo action. Only button clicks go through ActionManager.
    currentIndex = selection;
    selectedControl = nameContainer![selection];
    this.selection!.Text = selectedControl.Text;
  }

  private void Click(Control arg1, InputEvent arg2)
  {
    Canvas.DeferEvent(() =>
    {
      if (Canvas.Contains(overlay, UILayer.Overlay))
      {
        Canvas.Remove(overlay, UILayer.Overlay);
      }
      else
      {
        overlay.Margin = new Margin(GlobalBounds.Left, GlobalBounds.Bottom, 0, 0);
        Canvas.Add(overlay, UILayer.Overlay);
        // The overlay is given focus so that the focus-lost handler can close it once focus moves
        // elsewhere.
        overlay.Focus();
      }
    });
  }
}
