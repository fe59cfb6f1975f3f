using System;
using System.Numerics;
using SkiaSharp;
using WorldCreator3.Settings;
using WorldCreator3.UI.Controls.State;

namespace WorldCreator3.UI.Controls;

/// <summary>
/// A colour field: shows the colour and its text and, through ColorPickerPopupState, opens the
/// colour picker popup when clicked. Setting Color raises OnValueChanged unless DisableEvents.
/// </summary>
internal class ColorPicker : Control
{
    private SKColor color;

    public bool DisableEvents { get; set; }

    public event Action<SKColor> OnValueChanged;

    public SKColor Color
    {
        get => color;
        set
        {
            color = value;
            if (!DisableEvents) OnValueChanged?.Invoke(value);
        }
    }

    public ColorPicker()
    {
        HorizontalLayoutMode = LayoutMode.Fill;
        VerticalLayoutMode = LayoutMode.Shrink;
        LayoutDirection = LayoutDirection.Horizontal;
        Add(new Control { Name = "colorpreview", LayoutMode = LayoutMode.Absolute, AbsoluteSize = new Vector2(40, 20) });
        Add(new Control { Name = "colortext", LayoutMode = LayoutMode.Content, Margin = new Margin(6, 0, 0, 0) });
        // The popup's picker writes through this data function.
        DataObjectFunc = new UIDataInfoDelegates(o => Color = (SKColor)o, () => Color, SKColors.Black);
        State = new ColorPickerPopupState();
    }
}
