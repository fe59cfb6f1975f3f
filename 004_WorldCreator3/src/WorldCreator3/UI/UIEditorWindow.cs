/*
 * Builds a draggable editor window with a title bar and a tab view that holds a layout editor for
 * the given canvas and a skin editor.
 */
using System.ComponentModel;
using System.Numerics;
using WorldCreator3.UI.Base;
using WorldCreator3.UI.Editor;

namespace WorldCreator3.UI;

[Localizable(false)]
public class UIEditorWindow : Control
{
    public readonly LayoutEditor LayoutEditor;
    public readonly SkinEditor SkinEditor;

    public UIEditorWindow(UICanvas editCanvas) : base()
    {
        HorizontalLayoutMode = LayoutMode.Shrink;
        VerticalLayoutMode = LayoutMode.Shrink;
        AbsoluteSize = new Vector2(500, 400);
        LayoutDirection = LayoutDirection.Vertical;
        Selectable = true;
        StyleName = "window";
        // Beside the editor's 200 px toolbox.
        Margin = new Margin(200, 0, 0, 0);

        var bar = AddGet(new Control
            { Text = "UI-Editor", VerticalLayoutMode = LayoutMode.Content, HorizontalLayoutMode = LayoutMode.Fill, StyleName = "editor_bar"});

        var tab = AddGet(new TabView(LayoutMode.Content) { LayoutMode = LayoutMode.Shrink });
        
        LayoutEditor = new LayoutEditor(editCanvas);
        tab.AddCategory("Layout", "button", LayoutEditor);
        
        SkinEditor = new SkinEditor();
        tab.AddCategory("Skin", "button", SkinEditor);

        DragEnabled = true;
        OnDragStart += (c, e) => e.Use();
        OnDragEnd += (c, e) => e.Use();
        // Dragging moves the window by shifting its margins by the mouse delta, and the two-value
        // Margin constructor also copies the new left and top into right and bottom.
        OnDragging += (c, e) =>
        {
            Margin = new Margin(Margin.Left + e.MouseDelta.X, Margin.Top + e.MouseDelta.Y);
            e.Use();
        };
    }
}
