using System.Numerics;
using System.Reflection;
using Newtonsoft.Json;
using SkiaSharp;
using WorldCreator3.UI.Controls.State;
using WorldCreator3.UI.Rendering;
using WorldCreator3.UI.Skin;
using WorldCreator3.UI.Skin.Style;

namespace WorldCreator3.UI;

/// <summary>
/// The canvas side of a control: its style from the canvas skin, drawing on the Skia canvas and
/// the templates of the canvas's template file.
/// </summary>
public partial class Control
{
    private UICanvas canvas;
    private ControlRenderState renderState;
    private UIStyle style, customStyle;
    private bool styleDirty = true, templateApplied;

    /// <summary>
    /// Layout properties that the override name "Layout" keeps as a group.
    /// </summary>
    private static readonly HashSet<string> layoutProperties = new()
    {
        nameof(HorizontalLayoutMode), nameof(VerticalLayoutMode), nameof(LayoutDirection), nameof(AbsoluteWidth),
        nameof(AbsoluteHeight), nameof(Margin), nameof(Padding), nameof(HorizontalAlignment), nameof(VerticalAlignment),
        nameof(HorizontalFillPercentage), nameof(VerticalFillPercentage), nameof(MinWidth), nameof(MaxWidth),
        nameof(MinHeight), nameof(MaxHeight)
    };

    /// <summary>
    /// Saved properties that UpdateFromTemplate copies; identity, visibility and the tree stay.
    /// </summary>
    private static readonly PropertyInfo[] templateProperties = typeof(Control).GetProperties()
        .Where(p => p.CanWrite && p.GetCustomAttribute<JsonPropertyAttribute>() != null && !new[]
        {
            nameof(Name), nameof(TemplateControl), nameof(TemplateIndex), nameof(OverrideProperties), nameof(WasGenerated),
            nameof(State), nameof(Enabled), nameof(Visible)
        }.Contains(p.Name)).ToArray();

    [ThreadStatic] private static HashSet<string> templatesInUse;

    public event Action<UIRenderInfo, Control> OnBeforeRenderControl;
    public event Action<UIRenderInfo, Control> OnRenderControl;
    public event Action<UIRenderInfo, Control> OnAfterRenderControl;
    public event Action<UIRenderInfo, Control> OnAfterRenderAll;

    /// <summary>
    /// Drawn after the control itself, before its children.
    /// </summary>
    public Action<UIRenderInfo, Control> OnDrawAfter { get; set; }

    /// <summary>
    /// The canvas of the root this control is in.
    /// </summary>
    public UICanvas Canvas
    {
        get => canvas ?? Parent?.Canvas;
        protected set
        {
            canvas = value;
            Attach();
        }
    }

    /// <summary>
    /// A style used instead of the skin's style named StyleName.
    /// </summary>
    public UIStyle CustomStyle
    {
        get => customStyle;
        set
        {
            customStyle = value;
            RefreshStyle();
        }
    }

    public UIStyle Style
    {
        get
        {
            if (styleDirty) RefreshStyle();
            return style;
        }
    }

    public ControlRenderState RenderState => renderState ??= new ControlRenderState();

    public SKPath IconShape => string.IsNullOrEmpty(IconName) ? null : UIContent.GetIcon(IconName);

    /// <summary>
    /// Looks the style up again (CustomStyle, else StyleName in the canvas skin) and resets the
    /// render state to it. Without a skin it is looked up again on the next use.
    /// </summary>
    public void RefreshStyle()
    {
        UISkin skin = Canvas?.Skin;
        UIStyle found = customStyle;
        if (found == null && skin != null) skin.Styles.TryGetValue(StyleName, out found);
        styleDirty = found == null && skin == null;
        style = found;
        RenderState.Refresh(found);
    }

    partial void OnStyleNameChanged() => styleDirty = true;

    partial void OnAttached()
    {
        styleDirty = true;
        if (!templateApplied && !string.IsNullOrWhiteSpace(TemplateControl)) UpdateFromTemplate(false);
    }

    partial void OnTemplateControlChanged()
    {
        templateApplied = false;
        if (Canvas != null) UpdateFromTemplate(false);
    }

    partial void MeasureStyle(ref Vector2 size)
    {
        UIStyle s = Style;
        if (s != null) size = s.GetSize(this);
    }

    partial void DoTransition(TransitionType type) => renderState?.DoTransition(type);

    partial void FindCanvasFocus(ref Control focused) => focused = Canvas?.GetFocusControl();

    partial void OnScrolled() => WorldCreator.UIManager?.Scrolled();

    /// <summary>
    /// Draws the control with its style and then its children (RenderFirst ones first). With
    /// ClipContent the children, and unless ExcludeSelfClip the control too, are clipped to its
    /// bounds.
    /// </summary>
    public void Render(UIRenderInfo info)
    {
        if (!Enabled || !Visible) return;
        SKCanvas skCanvas = info.Canvas;
        Vector2 min = Vector2.Max(clipMin, position), max = Vector2.Max(min, Vector2.Min(clipMax, position + size));
        SKRect clip = new(min.X, min.Y, max.X, max.Y);
        if (ClipContent)
        {
            skCanvas.Save();
            if (!ExcludeSelfClip) skCanvas.ClipRect(clip);
        }

        OnBeforeRenderControl?.Invoke(info, this);
        if (styleDirty) RefreshStyle();
        RenderState.Render(this, info);
        OnRenderControl?.Invoke(info, this);
        OnAfterRenderControl?.Invoke(info, this);
        OnDrawAfter?.Invoke(info, this);

        if (ClipContent && ExcludeSelfClip) skCanvas.ClipRect(clip);
        Control[] ordered = DrawOrder().ToArray();
        foreach (Control child in ordered)
            if (!child.IgnoreInsideParent) child.Render(info);
        if (ClipContent) skCanvas.Restore();
        foreach (Control child in ordered)
            if (child.IgnoreInsideParent) child.Render(info);

        OnAfterRenderAll?.Invoke(info, this);
    }

    /// <summary>
    /// Copies the template named TemplateControl from the canvas's template file: its saved
    /// properties that it sets, except those in OverrideProperties (the group "Layout" included), its state, and
    /// its children, which replace the children copied before and are marked WasGenerated. Then
    /// the children are updated from their own templates.
    /// </summary>
    public void UpdateFromTemplate(bool recordAction)
    {
        Control template = string.IsNullOrWhiteSpace(TemplateControl) ? null : Canvas?.ControlTemplateFile?.Get(TemplateControl);
        templatesInUse ??= new HashSet<string>();
        if (template != null && template != this && templatesInUse.Add(TemplateControl))
        {
            try
            {
                ApplyTemplate(template);
            }
            finally
            {
                templatesInUse.Remove(TemplateControl);
            }
        }
        foreach (Control child in children.ToArray())
            child.UpdateFromTemplate(recordAction);
    }

    private bool IsOverridden(string property)
        => OverrideProperties.Contains(property) || (layoutProperties.Contains(property) && OverrideProperties.Contains("Layout"));

    private void ApplyTemplate(Control template)
    {
        templateApplied = true;
        // A value the template leaves unset (a null text or icon) keeps this control's own.
        foreach (PropertyInfo property in templateProperties)
            if (!IsOverridden(property.Name) && property.GetValue(template) is { } value) property.SetValue(this, value);

        if (!IsOverridden(nameof(State)))
        {
            ControlState old = state;
            ControlState copy = template.state == null ? null : UISkin.Duplicate(template.state, template.state.GetType());
            // State properties named in OverrideProperties keep this control's values.
            if (old != null && copy != null && old.GetType() == copy.GetType())
                foreach (PropertyInfo property in old.GetType().GetProperties())
                    if (property.CanRead && property.CanWrite && OverrideProperties.Contains(property.Name))
                        property.SetValue(copy, property.GetValue(old));
            State = copy;
        }

        foreach (Control child in children.ToArray())
        {
            if (!child.WasGenerated) continue;
            Remove(child);
            child.Delete();
        }
        int index = 0;
        foreach (Control source in template.children)
        {
            if (source.IgnoreInTemplate) continue;
            Control copy = source.Duplicate();
            foreach (Control c in copy.Enumerate(true))
                c.WasGenerated = true;
            Insert(index++, copy);
        }
        styleDirty = true;
        state?.Refresh();
    }

    /// <summary>
    /// True when this control copies a template of the canvas or was copied from one.
    /// </summary>
    public bool IsControlledByTemplate(UICanvas templateCanvas)
        => WasGenerated || (!string.IsNullOrWhiteSpace(TemplateControl) && templateCanvas?.ControlTemplateFile.Get(TemplateControl) != null);

    /// <summary>
    /// Deep copy of the saved properties and children; handlers, tags and custom properties are
    /// not copied.
    /// </summary>
    public Control Duplicate() => UISkin.Duplicate<Control>(this, GetType());
}
