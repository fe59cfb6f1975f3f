using System.Collections;
using System.Numerics;
using System.Reflection;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Controls.State;
using WorldCreator3.UI.Skin.Style;

namespace WorldCreator3.UI;

/// <summary>
/// Base of every screen element: a node in the control tree that lays out its children, is picked
/// by position and holds focus. Input routing (Control.Input.cs), drawing, styles and templates
/// (Control.Render.cs), the bounds as RectF (Control.Bounds.cs) and the data binding
/// (Control.Data.cs) live in the other parts of this class.
/// Only the members marked JsonProperty are written to template files.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public partial class Control : IEnumerable<Control>
{
    public const string ListItemElementStyle = "ListItemElement";

    [JsonProperty("Children", Order = 1)]
    private readonly List<Control> children = new();
    private Dictionary<string, object> customProperties;
    private ControlState state;
    private string styleName, templateControl;
    private bool enabled = true, hasFocus;

    // Result of the last layout: bounds and the clip rectangle inherited from the ancestors.
    private Vector2 desiredSize, styleSize, position, size, lastSize;
    private Vector2 clipMin = new(float.MinValue), clipMax = new(float.MaxValue);
    private float verticalScrollOffset, maxScrollOffset;

    #region Properties
    [JsonProperty, UIEditorAttributeString] public string Name { get; set; }
    [JsonProperty, UIEditorAttributeString] public virtual string Text { get; set; }
    /// <summary>
    /// The text drawn: Text or, when it is null, the control's custom property "text" (a list row's
    /// caption) or "localized:name" (a category header's name).
    /// </summary>
    public string GetText() => Text ?? (GetCustomProperty("text", false) ?? GetCustomProperty("localized:name", false)) as string;
    [JsonProperty] public string IconName { get; set; }
    public object Tag { get; set; }

    [JsonProperty, UIEditorAttributeStringDropdownStyle]
    public string StyleName
    {
        get => styleName;
        set
        {
            if (styleName == value) return;
            styleName = value;
            OnStyleNameChanged();
        }
    }

    /// <summary>
    /// Name of the template in the canvas's template file that this control copies.
    /// </summary>
    [JsonProperty, UIEditorAttributeStringDropdownTemplate]
    public string TemplateControl
    {
        get => templateControl;
        set
        {
            if (templateControl == value) return;
            templateControl = value;
            OnTemplateControlChanged();
        }
    }

    [JsonProperty] public int TemplateIndex { get; set; }

    /// <summary>
    /// Names of the properties (or "Layout" for all layout properties) that UpdateFromTemplate
    /// leaves as they are.
    /// </summary>
    [JsonProperty] public HashSet<string> OverrideProperties { get; private set; } = new();

    /// <summary>
    /// Controls added at runtime that are neither numbered nor saved in templates.
    /// </summary>
    public bool IgnoreInTemplate { get; set; }

    /// <summary>
    /// True for controls that UpdateFromTemplate copied from a template.
    /// </summary>
    [JsonProperty] public bool WasGenerated { get; private set; }

    /// <summary>
    /// The state bound to this control; the old one is released, the new one bound.
    /// </summary>
    [JsonProperty(Order = 2)]
    public ControlState State
    {
        get => state;
        set
        {
            if (state == value) return;
            state?.Release();
            state = value;
            state?.SetControl(this);
        }
    }

    /// <summary>
    /// A disabled control is neither laid out, drawn nor given input, and loses its focus.
    /// </summary>
    [JsonProperty]
    public bool Enabled
    {
        get => enabled;
        set
        {
            enabled = value;
            if (!value) FindControl(c => c.hasFocus, true, true)?.RemoveFocus();
        }
    }

    /// <summary>
    /// An invisible control keeps its place in the layout but is neither drawn nor picked.
    /// </summary>
    [JsonProperty] public bool Visible { get; set; } = true;
    [JsonProperty] public bool IgnorePicking { get; set; }
    [JsonProperty] public bool InputEnabled { get; set; } = true;
    [JsonProperty] public bool PassInputDown { get; set; } = true;
    [JsonProperty] public bool DiscardInput { get; set; }
    [JsonProperty] public bool Selectable { get; set; }
    [JsonProperty] public bool DragEnabled { get; set; }
    [JsonProperty] public bool DelayDragging { get; set; }
    [JsonProperty] public bool DropEnabled { get; set; }
    [JsonProperty] public bool LockChildren { get; set; }
    [JsonProperty] public bool RenderFirst { get; set; }
    [JsonProperty] public bool IgnoreInsideParent { get; set; }
    #endregion

    #region Layout properties
    public virtual LayoutMode LayoutMode
    {
        get => HorizontalLayoutMode;
        set => HorizontalLayoutMode = VerticalLayoutMode = value;
    }

    [JsonProperty] public virtual LayoutMode HorizontalLayoutMode { get; set; } = LayoutMode.Fill;
    [JsonProperty] public virtual LayoutMode VerticalLayoutMode { get; set; } = LayoutMode.Fill;
    [JsonProperty] public LayoutDirection LayoutDirection { get; set; }
    [JsonProperty] public float AbsoluteWidth { get; set; }
    [JsonProperty] public float AbsoluteHeight { get; set; }

    public Vector2 AbsoluteSize
    {
        get => new(AbsoluteWidth, AbsoluteHeight);
        set
        {
            AbsoluteWidth = value.X;
            AbsoluteHeight = value.Y;
        }
    }

    [JsonProperty] public Margin Margin { get; set; }
    [JsonProperty] public Margin Padding { get; set; }

    /// <summary>
    /// Place in the free space of the parent: -1 left, 0 centre, 1 right.
    /// </summary>
    [JsonProperty] public float HorizontalAlignment { get; set; } = -1;

    /// <summary>
    /// Place in the free space of the parent: -1 top, 0 centre, 1 bottom.
    /// </summary>
    [JsonProperty] public float VerticalAlignment { get; set; } = -1;

    public Alignment Alignment
    {
        get
        {
            foreach (var (alignment, x, y) in alignments)
                if (x == HorizontalAlignment && y == VerticalAlignment) return alignment;
            return Alignment.Center;
        }
        set
        {
            foreach (var (alignment, x, y) in alignments)
            {
                if (alignment != value) continue;
                HorizontalAlignment = x;
                VerticalAlignment = y;
                return;
            }
        }
    }

    private static readonly (Alignment, float, float)[] alignments =
    {
        (Alignment.Center, 0, 0), (Alignment.Left, -1, 0), (Alignment.Right, 1, 0), (Alignment.Top, 0, -1),
        (Alignment.Bottom, 0, 1), (Alignment.LeftTop, -1, -1), (Alignment.RightTop, 1, -1),
        (Alignment.LeftBottom, -1, 1), (Alignment.RightBottom, 1, 1)
    };

    /// <summary>
    /// Weight of a Fill child: Fill siblings share the free space in proportion to it.
    /// </summary>
    [JsonProperty] public float HorizontalFillPercentage { get; set; } = 100;
    [JsonProperty] public float VerticalFillPercentage { get; set; } = 100;
    [JsonProperty] public float MinWidth { get; set; }
    [JsonProperty] public float MaxWidth { get; set; } = float.MaxValue;
    [JsonProperty] public float MinHeight { get; set; }
    [JsonProperty] public float MaxHeight { get; set; } = float.MaxValue;

    /// <summary>
    /// Clips the children to this control's bounds (drawing and picking).
    /// </summary>
    [JsonProperty] public bool ClipContent { get; set; }

    /// <summary>
    /// With ClipContent, the control's own drawing is not clipped, only its children.
    /// </summary>
    [JsonProperty] public bool ExcludeSelfClip { get; set; }

    /// <summary>
    /// Children may be taller than the control and are moved up by VerticalScrollOffset.
    /// </summary>
    [JsonProperty] public bool VerticalScroll { get; set; }

    public float VerticalScrollOffset
    {
        get => verticalScrollOffset;
        set => verticalScrollOffset = MathF.Max(0, value);
    }
    #endregion

    #region Events
    public event Action<Control> OnAdd;
    public event Action<Control> OnRemoved;
    public event Action<Control> OnDelete;
    public event Action<Control> OnSizeChanged;
    public event Action<Control, int> OnChildAdd;
    public event Action<Control, int> OnChildRemove;
    public event Action<Control> OnFocus;
    public event Action<Control> OnThisOrChildFocus;
    public event Action<Control> OnThisOrChildFocusLost;
    public event Action<Vector2, DropEvent> OnDropFromOS;
    #endregion

    #region Seams to the other parts
    // Implemented in Control.Render.cs: style, template and canvas work.
    partial void OnStyleNameChanged();
    partial void OnTemplateControlChanged();
    partial void OnAttached();
    partial void MeasureStyle(ref Vector2 size);
    partial void DoTransition(TransitionType type);
    partial void FindCanvasFocus(ref Control focused);
    partial void OnScrolled();
    #endregion

    #region Tree
    public Control Parent { get; private set; }
    public int Count => children.Count;
    public Control this[int index] => children[index];
    public int IndexOf(Control control) => children.IndexOf(control);
    public bool ContainsChild(Control control) => control != null && control.Parent == this;
    public IEnumerator<Control> GetEnumerator() => children.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public Control NextControl => SiblingAt(1);
    public Control PreviousControl => SiblingAt(-1);

    private Control SiblingAt(int offset)
    {
        if (Parent == null) return null;
        int index = Parent.children.IndexOf(this) + offset;
        return index >= 0 && index < Parent.Count ? Parent.children[index] : null;
    }

    public void Add(Control control) => Insert(children.Count, control);

    public Control AddGet(Control control) => AddGet<Control>(control);

    public T AddGet<T>(T control) where T : Control
    {
        Add(control);
        return control;
    }

    /// <summary>
    /// Adds a new T made by its constructor whose parameters are all optional.
    /// </summary>
    public T AddGet<T>() where T : Control
    {
        ConstructorInfo constructor = typeof(T).GetConstructors().First(c => c.GetParameters().All(p => p.IsOptional));
        return AddGet((T)constructor.Invoke(constructor.GetParameters().Select(p => p.DefaultValue).ToArray()));
    }

    /// <summary>
    /// Inserts a control, taking it from its old parent first; the index is clamped to the
    /// children that remain. A child moved further down counts the slot with itself still in
    /// place, as the list states move their items. A control cannot be put inside itself.
    /// </summary>
    public void Insert(int index, Control control)
    {
        if (control == null) throw new ArgumentNullException(nameof(control));
        if (control == this || IsParent(control))
            throw new ArgumentException("A control cannot contain itself.", nameof(control));
        if (control.Parent == this && children.IndexOf(control) < index) index--;
        control.Parent?.Remove(control);
        index = Math.Clamp(index, 0, children.Count);
        children.Insert(index, control);
        control.Parent = this;
        OnChildAdd?.Invoke(control, index);
        control.Attach();
        control.OnAdd?.Invoke(control);
    }

    private void Attach()
    {
        OnAttached();
        foreach (Control child in children.ToArray())
            child.Attach();
    }

    /// <summary>
    /// Removes a direct child; a focus inside it is removed first. Returns false if it is not a
    /// child of this control.
    /// </summary>
    public bool Remove(Control control)
    {
        int index = control == null ? -1 : children.IndexOf(control);
        if (index < 0) return false;
        control.FindControl(c => c.hasFocus, true, true)?.RemoveFocus();
        children.RemoveAt(index);
        control.Parent = null;
        OnChildRemove?.Invoke(control, index);
        control.OnRemoved?.Invoke(control);
        return true;
    }

    public void Remove() => Parent?.Remove(this);

    public T RemoveGet<T>(T control) where T : Control
    {
        Remove(control);
        return control;
    }

    public void RemoveAndDelete()
    {
        Remove();
        Delete();
    }

    public void Clear()
    {
        for (int i = children.Count - 1; i >= 0; i--)
            Remove(children[i]);
    }

    public void ClearAndDelete()
    {
        for (int i = children.Count - 1; i >= 0; i--)
        {
            if (i >= children.Count) continue;
            Control child = children[i];
            Remove(child);
            child.Delete();
        }
    }

    /// <summary>
    /// Releases the control and its subtree for good: Release, OnDelete, then Dispose.
    /// </summary>
    private void Delete()
    {
        foreach (Control child in children.ToArray())
            child.Delete();
        Release();
        OnDelete?.Invoke(this);
        Dispose();
    }

    public Control GetRoot()
    {
        Control c = this;
        while (c.Parent != null) c = c.Parent;
        return c;
    }

    /// <summary>
    /// Descendants depth first (parents before their children), optionally with this control.
    /// The list is a copy, so the tree may change while it is walked.
    /// </summary>
    public IEnumerable<Control> GetChildren(bool recursive, bool includeSelf)
    {
        var result = new List<Control>();
        if (includeSelf) result.Add(this);
        Collect(result, recursive);
        return result;
    }

    private void Collect(List<Control> result, bool recursive)
    {
        foreach (Control child in children)
        {
            result.Add(child);
            if (recursive) child.Collect(result, true);
        }
    }

    public IEnumerable<Control> Enumerate(bool includeSelf) => GetChildren(true, includeSelf);

    /// <summary>
    /// First direct child that matches.
    /// </summary>
    public Control Find(Predicate<Control> predicate) => FindControl(predicate, false, false);

    /// <summary>
    /// First match in depth-first order among the children (or all descendants).
    /// </summary>
    public Control FindControl(Predicate<Control> predicate, bool recursive = true, bool includeSelf = false)
    {
        if (includeSelf && predicate(this)) return this;
        foreach (Control child in children)
        {
            if (predicate(child)) return child;
            if (!recursive) continue;
            Control found = child.FindControl(predicate, true, false);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Every match among the children (or all descendants), in depth-first order.
    /// </summary>
    public IEnumerable<Control> FindControls(Predicate<Control> predicate, bool recursive = true, bool includeSelf = false)
        => GetChildren(recursive, includeSelf).Where(c => predicate(c)).ToList();

    public T FindControl<T>(Predicate<T> predicate = null, bool recursive = true, bool includeSelf = false) where T : Control
        => FindControl(c => c is T t && (predicate == null || predicate(t)), recursive, includeSelf) as T;

    /// <summary>
    /// Nearest ancestor that matches.
    /// </summary>
    public Control FindParent(Predicate<Control> predicate)
    {
        for (Control c = Parent; c != null; c = c.Parent)
            if (predicate(c)) return c;
        return null;
    }

    public T FindParent<T>() where T : Control => FindParent(c => c is T) as T;

    public T FindSelfOrParent<T>() where T : Control => this as T ?? FindParent<T>();

    /// <summary>
    /// Next visible control in the tree order of the whole tree that matches; with wrap the
    /// search goes on from the top.
    /// </summary>
    public Control FindNext(Predicate<Control> predicate, bool wrap = false) => FindInTree(predicate, wrap, 1);

    public Control FindPrevious(Predicate<Control> predicate, bool wrap = false) => FindInTree(predicate, wrap, -1);

    private Control FindInTree(Predicate<Control> predicate, bool wrap, int step)
    {
        var all = (List<Control>)GetRoot().GetChildren(true, true);
        int start = all.IndexOf(this);
        for (int n = 1; n < all.Count; n++)
        {
            int i = start + n * step;
            if (i < 0 || i >= all.Count)
            {
                if (!wrap) break;
                i = (i + all.Count) % all.Count;
            }
            if (all[i].IsVisible() && predicate(all[i])) return all[i];
        }
        return null;
    }

    public bool IsOrHasParent<T>()
    {
        for (Control c = this; c != null; c = c.Parent)
            if (c is T) return true;
        return false;
    }

    /// <summary>
    /// True if control is an ancestor of this control.
    /// </summary>
    public bool IsParent(Control control)
    {
        if (control == null) return false;
        for (Control c = Parent; c != null; c = c.Parent)
            if (c == control) return true;
        return false;
    }

    /// <summary>
    /// A control inside an ancestor with LockChildren cannot be moved in the layout editor.
    /// </summary>
    public bool IsLocked() => FindParent(c => c.LockChildren) != null;

    public bool CanRemove => Parent != null;

    public bool IsEnabledInHierarchy()
    {
        for (Control c = this; c != null; c = c.Parent)
            if (!c.Enabled) return false;
        return true;
    }

    public bool IsVisible()
    {
        for (Control c = this; c != null; c = c.Parent)
            if (!c.Enabled || !c.Visible) return false;
        return true;
    }

    /// <summary>
    /// Names from the topmost ancestor down to this control, joined by '/'.
    /// </summary>
    public string GetPath()
    {
        var names = new List<string>();
        for (Control c = this; c != null; c = c.Parent)
            names.Insert(0, c.Name ?? "");
        return string.Join("/", names);
    }

    /// <summary>
    /// Resolves a path of GetPath from this control: each named segment is the first control
    /// of that name at or below the previous one; empty segments are skipped.
    /// </summary>
    public Control GetFromPath(string path)
    {
        Control c = this;
        foreach (string name in (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            c = c.FindControl(x => x.Name == name, true, true);
            if (c == null) return null;
        }
        return c;
    }

    /// <summary>
    /// Sets the Parent of every descendant, which deserialized trees lack.
    /// </summary>
    public void RefreshParents()
    {
        foreach (Control child in children)
        {
            child.Parent = this;
            child.RefreshParents();
        }
    }

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context) => RefreshParents();
    #endregion

    #region Custom properties
    public void SetCustomProperty(string name, object value)
    {
        customProperties ??= new Dictionary<string, object>();
        customProperties[name] = value;
    }

    /// <summary>
    /// Value stored under name on this control or, with inherit, on the nearest ancestor that
    /// has it; null if none has.
    /// </summary>
    public object GetCustomProperty(string name, bool inherit = true)
    {
        for (Control c = this; c != null; c = inherit ? c.Parent : null)
            if (c.customProperties != null && c.customProperties.TryGetValue(name, out object value))
                return value;
        return null;
    }

    public T GetCustomProperty<T>(string name, bool inherit = true) => GetCustomProperty(name, inherit) is T t ? t : default;
    #endregion

    #region Focus
    public bool HasFocus => hasFocus;

    public bool HasThisOrChildFocus() => FindControl(c => c.hasFocus, true, true) != null;

    /// <summary>
    /// Takes the focus from the control that holds it and raises OnFocus here and
    /// OnThisOrChildFocus on this control and its ancestors.
    /// </summary>
    public void Focus()
    {
        if (hasFocus) return;
        Control focused = null;
        FindCanvasFocus(ref focused);
        focused ??= GetRoot().FindControl(c => c.hasFocus, true, true);
        focused?.RemoveFocus();
        hasFocus = true;
        DoTransition(TransitionType.Focus);
        OnFocus?.Invoke(this);
        for (Control c = this; c != null; c = c.Parent)
            c.OnThisOrChildFocus?.Invoke(this);
    }

    public void RemoveFocus()
    {
        if (!hasFocus) return;
        hasFocus = false;
        DoTransition(TransitionType.FocusLost);
        for (Control c = this; c != null; c = c.Parent)
            c.OnThisOrChildFocusLost?.Invoke(this);
    }
    #endregion

    #region Data and lifetime
    /// <summary>
    /// Runs UpdateUI and the state's UpdateUI on this control and then on its children.
    /// </summary>
    public virtual void UpdateControlsUI()
    {
        UpdateUI();
        state?.UpdateUI();
        foreach (Control child in children.ToArray())
            child.UpdateControlsUI();
    }

    /// <summary>
    /// Shows the bound data; subclasses override it.
    /// </summary>
    protected virtual void UpdateUI()
    {
    }

    /// <summary>
    /// Writes the shown value back to the bound data.
    /// </summary>
    public virtual void UpdateData(bool recordAction) => state?.UpdateData(recordAction);

    /// <summary>
    /// Drops the subscriptions made for the bound data.
    /// </summary>
    public virtual void Release() => state?.Release();

    public virtual void Dispose()
    {
    }
    #endregion

    #region Layout
    /// <summary>
    /// Lays out this control's subtree. Called by the canvas with fromParent false: the sizes are
    /// measured first and a control without parent is placed at its margin. Parents call it with
    /// true after they set the child's bounds.
    /// </summary>
    public void UpdateLayout(bool fromParent)
    {
        if (!fromParent)
        {
            Measure();
            if (Parent == null)
                SetBounds(new Vector2(Margin.Left, Margin.Top), desiredSize, new Vector2(float.MinValue), new Vector2(float.MaxValue));
        }
        ArrangeChildren();
        if (size == lastSize) return;
        lastSize = size;
        OnSizeChanged?.Invoke(this);
    }

    private LayoutMode Mode(int axis) => axis == 0 ? HorizontalLayoutMode : VerticalLayoutMode;
    private float Min(int axis) => axis == 0 ? MinWidth : MinHeight;
    private float Max(int axis) => axis == 0 ? MaxWidth : MaxHeight;
    private float FillWeight(int axis) => axis == 0 ? HorizontalFillPercentage : VerticalFillPercentage;
    private float Alignment1D(int axis) => axis == 0 ? HorizontalAlignment : VerticalAlignment;
    private float Clamp(int axis, float value) => MathF.Max(Min(axis), MathF.Min(Max(axis), value));
    private static float Start(Margin m, int axis) => axis == 0 ? m.Left : m.Top;
    private static float Extent(Margin m, int axis) => axis == 0 ? m.Width : m.Height;

    /// <summary>
    /// Bottom-up: the size each control asks for. Absolute gives AbsoluteSize; Content, Shrink and
    /// Fill the extent of the children plus padding, but at least what the style draws plus
    /// padding (a label asks for its text, an icon for its size).
    /// </summary>
    private void Measure()
    {
        Vector2 extent = Vector2.Zero;
        foreach (Control child in children)
        {
            if (!child.Enabled) continue;
            child.Measure();
            Vector2 s = child.desiredSize + new Vector2(child.Margin.Width, child.Margin.Height);
            extent = LayoutDirection switch
            {
                LayoutDirection.Horizontal => new Vector2(extent.X + s.X, MathF.Max(extent.Y, s.Y)),
                LayoutDirection.Vertical => new Vector2(MathF.Max(extent.X, s.X), extent.Y + s.Y),
                _ => Vector2.Max(extent, s)
            };
        }
        extent += new Vector2(Padding.Width, Padding.Height);

        Vector2 style = Vector2.Zero;
        if (HorizontalLayoutMode != LayoutMode.Absolute || VerticalLayoutMode != LayoutMode.Absolute)
            MeasureStyle(ref style);
        // What the style draws sits inside the padding.
        for (int axis = 0; axis < 2; axis++)
            if (style[axis] > 0) style[axis] += Extent(Padding, axis);
        styleSize = style;

        Vector2 desired = default;
        for (int axis = 0; axis < 2; axis++)
        {
            float value = Mode(axis) switch
            {
                LayoutMode.Absolute => axis == 0 ? AbsoluteWidth : AbsoluteHeight,
                _ => MathF.Max(style[axis], extent[axis])
            };
            desired[axis] = Clamp(axis, value);
        }
        desiredSize = desired;
    }

    private void SetBounds(Vector2 newPosition, Vector2 newSize, Vector2 newClipMin, Vector2 newClipMax)
    {
        position = newPosition;
        size = newSize;
        clipMin = newClipMin;
        clipMax = newClipMax;
    }

    /// <summary>
    /// Top-down: gives every enabled child its bounds. Along the layout direction the children
    /// follow each other; Fill children get what their style draws and share what is left, by
    /// their fill weight. Across it (and on both axes with direction None) each child is placed
    /// by its alignment in the inner area less its margin; Fill takes that whole space. A row too
    /// short for its children takes what it lacks from those that clip their content, by their
    /// width (a column scrolls instead).
    /// </summary>
    private void ArrangeChildren()
    {
        Vector2 innerPos = position + new Vector2(Padding.Left, Padding.Top);
        Vector2 innerSize = Vector2.Max(Vector2.Zero, size - new Vector2(Padding.Width, Padding.Height));
        int main = LayoutDirection == LayoutDirection.None ? -1 : (int)LayoutDirection;

        float fixedSum = 0, weightSum = 0, clipped = 0;
        foreach (Control child in children)
        {
            if (!child.Enabled || main < 0) continue;
            fixedSum += Extent(child.Margin, main);
            bool fill = child.Mode(main) == LayoutMode.Fill;
            if (fill) weightSum += child.FillWeight(main);
            else if (child.ClipContent) clipped += child.desiredSize[main];
            fixedSum += fill ? child.styleSize[main] : child.desiredSize[main];
        }
        float free = main < 0 ? 0 : MathF.Max(0, innerSize[main] - fixedSum);
        float cut = main == 0 && clipped > 0 ? MathF.Min(1, MathF.Max(0, fixedSum - innerSize[main]) / clipped) : 0;

        // Sizes first, so that the scroll offset can be clamped to the content before placing.
        float contentHeight = 0;
        foreach (Control child in children)
        {
            if (!child.Enabled) continue;
            Vector2 s = default;
            for (int axis = 0; axis < 2; axis++)
            {
                if (child.Mode(axis) != LayoutMode.Fill)
                    s[axis] = child.desiredSize[axis] * (axis == main && child.ClipContent ? 1 - cut : 1);
                else if (axis == main)
                    s[axis] = child.Clamp(axis, child.styleSize[axis] + (weightSum > 0 ? free * child.FillWeight(axis) / weightSum : 0));
                else
                    s[axis] = child.Clamp(axis, innerSize[axis] - Extent(child.Margin, axis));
            }
            child.size = s;
            float h = s.Y + child.Margin.Height;
            contentHeight = main == 1 ? contentHeight + h : MathF.Max(contentHeight, h);
        }
        maxScrollOffset = VerticalScroll ? MathF.Max(0, contentHeight - innerSize.Y) : 0;
        verticalScrollOffset = Math.Clamp(verticalScrollOffset, 0, maxScrollOffset);

        Vector2 ownClipMin = Vector2.Max(clipMin, position), ownClipMax = Vector2.Min(clipMax, position + size);
        Vector2 childClipMin = ClipContent ? ownClipMin : clipMin, childClipMax = ClipContent ? ownClipMax : clipMax;

        float cursor = main < 0 ? 0 : innerPos[main];
        for (int i = 0; i < children.Count; i++)
        {
            Control child = children[i];
            if (!child.Enabled) continue;
            Vector2 p = default;
            for (int axis = 0; axis < 2; axis++)
            {
                if (axis == main)
                {
                    cursor += Start(child.Margin, axis);
                    p[axis] = cursor;
                    cursor += child.size[axis] + Extent(child.Margin, axis) - Start(child.Margin, axis);
                }
                else
                {
                    float space = innerSize[axis] - Extent(child.Margin, axis) - child.size[axis];
                    p[axis] = innerPos[axis] + Start(child.Margin, axis) + space * (child.Alignment1D(axis) + 1) * 0.5f;
                }
            }
            p.Y -= verticalScrollOffset;
            if (child.IgnoreInsideParent)
                child.SetBounds(p, child.size, clipMin, clipMax);
            else
                child.SetBounds(p, child.size, childClipMin, childClipMax);
            child.UpdateLayout(true);
        }
    }

    private bool ClippedContains(Vector2 point)
    {
        Vector2 min = Vector2.Max(clipMin, position), max = Vector2.Min(clipMax, position + size);
        return point.X >= min.X && point.Y >= min.Y && point.X < max.X && point.Y < max.Y;
    }

    /// <summary>
    /// Children in drawing order: those with RenderFirst, then the others.
    /// </summary>
    private IEnumerable<Control> DrawOrder()
    {
        foreach (Control child in children)
            if (child.RenderFirst) yield return child;
        foreach (Control child in children)
            if (!child.RenderFirst) yield return child;
    }
    #endregion

    #region Picking
    /// <summary>
    /// The topmost, deepest visible control at position that passes the filter. Controls with
    /// IgnorePicking are passed through (their children still count) unless includeIgnored.
    /// Children outside their parent's clipped bounds are not found, unless IgnoreInsideParent.
    /// </summary>
    public Control Pick(Vector2 position, bool includeIgnored = false, Func<Control, bool> filter = null)
    {
        var result = new List<Control>();
        PickAll(position, result, includeIgnored, filter, true, false);
        return result.Count > 0 ? result[0] : null;
    }

    /// <summary>
    /// Every control that Pick could return, topmost and deepest first.
    /// </summary>
    public void PickAll(Vector2 position, List<Control> result, bool includeIgnored = false, Func<Control, bool> filter = null)
        => PickAll(position, result, includeIgnored, filter, false, false);

    /// <summary>
    /// With forInput the children of a control with PassInputDown false are not entered, and the
    /// control takes the input itself even with IgnorePicking (so its parents' handlers run).
    /// </summary>
    private bool PickAll(Vector2 point, List<Control> result, bool includeIgnored, Func<Control, bool> filter, bool first, bool forInput)
    {
        if (!Enabled || !Visible) return false;
        bool inside = ClippedContains(point);
        bool blocks = forInput && !PassInputDown;
        foreach (Control child in DrawOrder().Reverse())
        {
            if ((!inside && !child.IgnoreInsideParent) || blocks) continue;
            if (child.PickAll(point, result, includeIgnored, filter, first, forInput) && first) return true;
        }
        if (!inside || (IgnorePicking && !includeIgnored && !blocks) || (filter != null && !filter(this))) return false;
        result.Add(this);
        return true;
    }

    /// <summary>
    /// Hands a file dropped from the operating system to the deepest DropEnabled control under
    /// the mouse.
    /// </summary>
    public void Drop(Vector2 mouse, DropEvent dropEvent)
    {
        Control target = Pick(mouse, false, c => c.DropEnabled);
        target?.OnDropFromOS?.Invoke(mouse, dropEvent);
    }
    #endregion
}
