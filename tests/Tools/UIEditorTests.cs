using System.Numerics;
using UIAssets;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Core.Types;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using App.Editing;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Tools;

/// <summary>
/// The layout and skin editor over the started program, switched on by the main loop's F2 behind
/// the login (the login screen then comes back). Its saves go to the data folder beside the program
/// (the test's output folder), whose files are put back afterwards.
/// </summary>
[Collection("Session")]
public class UIEditorTests : IDisposable
{
    private static readonly string[] Saved = ["ui/template.xml", "ui/uiskin.uiskin", "ui/base.layout", "ui/base.shading"];
    private readonly Dictionary<string, byte[]> originals = Saved.ToDictionary(f => f, f => File.ReadAllBytes(WC.DataPath + f));
    private readonly UIEditor editor = WC.UIEditor;

    public UIEditorTests() => PressF2();

    public void Dispose()
    {
        foreach ((string file, byte[] bytes) in originals)
            File.WriteAllBytes(WC.DataPath + file, bytes);
        Ui.Canvas.ControlTemplateFile.Load();
        editor.EditorWindow.SkinEditor.Skin.Load();
        editor.EditMode = false;
        // The layout editor shows the tool screen again, as after the start.
        editor.EditorWindow.LayoutEditor.SetRoot(Ui.Canvas.GetRoot().FindControl(c => c.Name == "toolScreenContainer"), false, false);
        WC.Update();
    }

    /// <summary>
    /// Behind the login the scene renders, as the start menu taken off after a login turns it on;
    /// its frames take the ray casts that the main screen asks for meanwhile.
    /// </summary>
    private static void PressF2()
    {
        using var _ = Ui.BehindLogin();
        WC.SceneEnabled = true;
        Ui.Press(SDL_Keycode.SDLK_F2);
        WC.SceneEnabled = false;
    }

    /// <summary>
    /// The saved shape of a control tree: names, styles and layout, child by child.
    /// </summary>
    private static string Tree(Control c)
        => $"{c.Name}:{c.StyleName}:{c.HorizontalLayoutMode}:{c.VerticalLayoutMode}:{c.Padding}[{string.Join(",", c.Select(Tree))}]";

    /// <summary>
    /// Taps the editor window's Layout tab, then a control's row in the layout editor's tree, and
    /// returns the selected control.
    /// </summary>
    private Control Select(string name)
    {
        Ui.Tap(editor.EditorWindow.FindControl(c => c.Name == "tab" && c[0].Text == "Layout"));
        Ui.Tap(editor.EditorWindow.LayoutEditor.FindControl(c => c.StyleName == "Item" && c.Text == name));
        return editor.EditorWindow.LayoutEditor.SelectedControl;
    }

    /// <summary>
    /// The editors of the layout editor's property tab, one a row: each is named after its property
    /// and tagged with its row, whose first child is the label.
    /// </summary>
    private Control[] PropertyEditors()
        => editor.EditorWindow.LayoutEditor.Enumerate(false).Where(c => c.Tag is Control row && c.Parent?.Parent == row).ToArray();

    [Fact]
    public void F2SwitchesTheEditorOnAndPressedAgainOff()
    {
        Assert.True(editor.EditMode);
        PressF2();
        Assert.False(editor.EditMode);
    }

    [Fact]
    public void ATreeEditAndAStyleEditAreSavedByTheToolboxAndLoadBackEqual()
    {
        // Tree: a template in the toolbox, tapped, opens in the layout editor; Ctrl+D in the
        // tree duplicates the selected control into its parent, Ctrl+Z undoes that and Ctrl+Y
        // redoes it.
        using var _ = Ui.BehindLogin();
        Ui.Tap(Ui.Canvas.GetRoot().FindControl(c => c.Name == "templateList").First(e => e[0][0].Text == "textbox"));
        Control template = Ui.Canvas.ControlTemplateFile.Get("textbox");
        Assert.Same(template, editor.EditorWindow.LayoutEditor.SelectedRoot);
        editor.EditorWindow.LayoutEditor.SelectControl(template[1], true);
        Ui.Key(SDL_EventType.KeyUp, SDL_Keycode.d, SDL_Keymod.LeftControl);
        Assert.Equal(3, template.Count);
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.SDLK_z, SDL_Keymod.LeftControl);
        Assert.Equal(2, template.Count);
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.SDLK_y, SDL_Keymod.LeftControl);
        Assert.Equal(3, template.Count);
        // Delete removes the selected duplicate, and one Ctrl+Z brings back just that.
        Ui.Press(SDL_Keycode.SDLK_DELETE);
        Assert.Equal(2, template.Count);
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.SDLK_z, SDL_Keymod.LeftControl);
        Assert.Equal(3, template.Count);

        // Style: the editor window's Skin tab, tapped, shows the skin editor, whose style list opens
        // the Button style; its first draw element is removed with the element's remove button.
        Ui.Tap(editor.EditorWindow.FindControl(c => c.Name == "tab" && c[0].Text == "Skin"));
        Assert.True(editor.EditorWindow.SkinEditor.IsEnabledInHierarchy());
        UISkin skin = editor.EditorWindow.SkinEditor.Skin;
        editor.EditorWindow.SkinEditor.Enumerate(false).OfType<DictionaryBox<UIStyle>>().Single().SelectedElement = skin.Styles.Single(s => s.Key == "Button");
        WC.Update();
        ListBox.ListBoxItem element = editor.EditorWindow.SkinEditor.Enumerate(false).OfType<ListBox.ListBoxItem>().First();
        Ui.Click(element[2]);
        Assert.Equal(["text"], skin.Styles["Button"].DrawElements);
        // Undo puts the element back in its place; redo removes it again.
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.SDLK_z, SDL_Keymod.LeftControl);
        Assert.Equal(["button", "text"], skin.Styles["Button"].DrawElements);
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.SDLK_y, SDL_Keymod.LeftControl);
        Assert.Equal(["text"], skin.Styles["Button"].DrawElements);

        Ui.Tap(Ui.Canvas.GetRoot().FindControl(c => c.Text == "Save" && c.StyleName == "toolboxButton"));

        var templates = new ControlTemplateFile { FilePath = Ui.Canvas.ControlTemplateFile.FilePath };
        templates.Load();
        Assert.Equal(Tree(template), Tree(templates.Get("textbox")));
        var assets = new UIAssetLoader();
        assets.LoadAssets(WC.DataPath);
        UISkin loaded = assets.GetSkin("ui/uiskin.uiskin");
        Assert.Equal(["text"], loaded.Styles["Button"].DrawElements);
        Assert.True(UISkin.Compare(skin, loaded));
        Assert.True(UISkin.Compare(skin.ShapeFile.Shapes, loaded.ShapeFile.Shapes));
        Assert.True(UISkin.Compare(skin.ShadingFile.Shading, loaded.ShadingFile.Shading));
    }

    /// <summary>
    /// A toolbox entry pressed, moved onto the tool screen and released there by pointer: the drop
    /// is one undo step and adds a control that refers to the entry's template and is built from it.
    /// </summary>
    [Fact]
    public void AToolboxEntryDraggedOntoTheToolScreenAddsAControlWithItsTemplate()
    {
        using var _ = Ui.BehindLogin();
        Control entry = Ui.Canvas.GetRoot().FindControl(c => c.Name == "templateList").First(e => e[0][0].Text == "textbox");
        Control target = Ui.Canvas.GetRoot().FindControl(c => c.Name == "toolScreenContainer")[0];
        DragByPointer(entry.GlobalBounds.Center, target.GlobalBounds.Center);
        Control added = editor.EditorWindow.LayoutEditor.SelectedControl, parent = added.Parent;
        Assert.Equal("textbox", added.TemplateControl);
        Assert.Equal(Ui.Canvas.ControlTemplateFile.Get("textbox").Count, added.Count);
        int count = parent.Count;
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.SDLK_z, SDL_Keymod.LeftControl);
        Assert.Null(added.Parent);
        Assert.Equal(count - 1, parent.Count);
    }

    /// <summary>
    /// A left press, two moves and a release by pointer, each followed by a program frame.
    /// </summary>
    private static void DragByPointer(Vector2 from, Vector2 to)
    {
        WC.UIManager.SendInputEvent(InputEvent.MousePress(from, MouseButton.Left, SDL_Keymod.None));
        WC.UIManager.SendInputEvent(InputEvent.MouseMoved(from + new Vector2(10), new Vector2(10)));
        WC.Update();
        WC.UIManager.SendInputEvent(InputEvent.MouseMoved(to, to - from));
        WC.Update();
        WC.UIManager.SendInputEvent(InputEvent.MouseUp(to, MouseButton.Left, SDL_Keymod.None));
        WC.Update();
    }

    /// <summary>
    /// In edit mode a press on the right panel's first tab caption, moved and released over the
    /// last tab, moves the caption, and one Ctrl+Z puts it back; a tap on a tool screen control
    /// then selects it and leaves it, as the undo did, where it was.
    /// </summary>
    [Fact]
    public void PressesOnTheToolScreenMoveAndSelectItsControls()
    {
        using var _ = Ui.BehindLogin();
        Control screen = Ui.Canvas.GetRoot().FindControl(c => c.Name == "toolScreenContainer");
        Control seed = screen.FindControl(c => c.Name == "_seedtextbox", true, true);
        List<RectF> bounds = seed.Enumerate(true).Select(c => c.GlobalBounds).ToList();
        Control tabs = screen.FindControl(c => c.Name == "tabContainer", true, true), caption = tabs[0][0];
        DragByPointer(caption.GlobalBounds.Center, tabs.Last().GlobalBounds.Center);
        Assert.NotSame(tabs[0], caption.Parent);
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.SDLK_z, SDL_Keymod.LeftControl);
        Assert.Same(tabs[0], caption.Parent);

        Ui.Tap(seed);
        WC.Update();
        Assert.Same(seed, editor.EditorWindow.LayoutEditor.SelectedControl);
        Assert.Equal(bounds, seed.Enumerate(true).Select(c => c.GlobalBounds));
    }

    /// <summary>
    /// The wheel over the toolbox scrolls its template list, and an entry's "x", tapped, asks
    /// before its template goes: Cancel keeps it, OK removes the template and its entry.
    /// </summary>
    [Fact]
    public void TheToolboxScrollsAndItsDeleteButtonRemovesATemplateOnceConfirmed()
    {
        using var _ = Ui.BehindLogin();
        Control list = Ui.Canvas.GetRoot().FindControl(c => c.Name == "templateList");
        WC.UIManager.SendInputEvent(InputEvent.Scrolled(list.GlobalBounds.Center, -1));
        Assert.True(list.VerticalScrollOffset > 0);

        Control entry = list.First(e => e[0][0].Text == "Header"), dialogs = editor.GetRoot(UILayer.Dialog);
        Ui.Tap(entry[0][1]);
        Ui.Tap(dialogs[0][1][0]);
        Assert.NotNull(Ui.Canvas.ControlTemplateFile.Get("Header"));
        Ui.Tap(entry[0][1]);
        Ui.Tap(dialogs[0][1].Last());
        Assert.Null(Ui.Canvas.ControlTemplateFile.Get("Header"));
        Assert.Null(entry.Parent);
    }

    [Fact]
    public void ShapesSavedAsANewFileAreListedByTheLoaderAndAnExistingNameIsRefused()
    {
        string copy = WC.DataPath + "ui/Copy.layout";
        string[] before = Directory.GetFiles(WC.DataPath + "ui");
        UISkin skin = editor.EditorWindow.SkinEditor.Skin;
        // The Save As buttons of the Style, Shaping and Paint tabs.
        Control saveShapes = editor.EditorWindow.SkinEditor.Enumerate(false).Where(c => c.Text == "Save As").ElementAt(1);
        try
        {
            // The name field starts with the shape file's name, which exists: the dialog stays
            // open and the file is not overwritten.
            Ui.Click(saveShapes);
            Control dialog = editor.GetRoot(UILayer.Dialog)[0];
            Ui.Click(dialog[2][1]);
            Assert.Same(dialog, editor.GetRoot(UILayer.Dialog)[0]);
            Assert.Equal(originals["ui/base.layout"], File.ReadAllBytes(WC.DataPath + "ui/base.layout"));

            ((TextInput2)dialog[1]).Text = "Copy";
            Ui.Click(dialog[2][1]);
            Assert.Empty(editor.GetRoot(UILayer.Dialog));

            Assert.Equal([copy], Directory.GetFiles(WC.DataPath + "ui").Except(before).Select(Path.GetFullPath));
            var assets = new UIAssetLoader();
            assets.LoadAssets(WC.DataPath);
            Assert.True(UISkin.Compare(skin.ShapeFile.Shapes, assets.GetShapeFile("Copy").Shapes));

            // The Style tab's Save As: Cancel writes nothing (no "ui/.uiskin"); a new name and OK
            // write the skin beside the one open.
            Control saveSkin = editor.EditorWindow.SkinEditor.Enumerate(false).First(c => c.Text == "Save As");
            Ui.Click(saveSkin);
            Ui.Click(editor.GetRoot(UILayer.Dialog)[0][2][0]);
            Assert.Empty(editor.GetRoot(UILayer.Dialog));
            Assert.False(File.Exists(WC.DataPath + "ui/.uiskin"));
            Ui.Click(saveSkin);
            dialog = editor.GetRoot(UILayer.Dialog)[0];
            ((TextInput2)dialog[1]).Text = "Copy";
            Ui.Click(dialog[2][1]);
            Assert.True(File.Exists(WC.DataPath + "ui/Copy.uiskin"));
        }
        finally
        {
            foreach (string file in Directory.GetFiles(WC.DataPath + "ui").Except(before))
                File.Delete(file);
        }
    }

    /// <summary>
    /// A tool-screen control tapped in the tree shows its name, text, style and template (the
    /// template row's dropdown) in the four rows of the property tab.
    /// </summary>
    [Fact]
    public void ASelectedControlShowsItsNameTextStyleAndTemplateInFourRows()
    {
        using var _ = Ui.BehindLogin();
        Select("_seedtextbox");
        Control[] rows = PropertyEditors();
        Assert.Equal(["Name", "Text", "StyleName", "TemplateControl"], rows.Select(r => r.Name));
        string[] labels = ["Name", "Text", "Style Name", "Template Control"];
        Assert.All(rows.Zip(labels), r => Assert.StartsWith(r.Second, ((Control)r.First.Tag)[0].Text));
        Assert.Equal(["_seedtextbox", "", "Textbox", "textbox"], rows.Select(r => (r.Find(c => c is ComboBoxEdit) ?? r).Text));
    }

    /// <summary>
    /// A tool-screen control that no template drives takes the text typed over its Text row.
    /// </summary>
    [Fact]
    public void TextTypedIntoTheTextRowReachesTheSelectedControl()
    {
        using var _ = Ui.BehindLogin();
        Control group = Select("PrecisionGroupBox");
        try
        {
            Ui.Retype(PropertyEditors().Single(r => r.Name == "Text"), "Hello");
            Assert.Equal("Hello", group.Text);
        }
        finally
        {
            group.Text = null;
        }
    }

    /// <summary>
    /// A name typed over the Style Name row's text that the skin has no style of is refused: the
    /// field shows it, the control keeps its style. A style tapped in the row's list is taken.
    /// </summary>
    [Fact]
    public void AStyleNameTheSkinLacksIsRefusedAndOneTappedInTheListIsTaken()
    {
        using var _ = Ui.BehindLogin();
        Control home = Select("settingscontrolHome");
        Control style = PropertyEditors().Single(r => r.Name == "StyleName");
        try
        {
            Ui.Retype(style, "Bogus");
            Assert.Equal("Bogus", style.Text);
            Assert.Equal("HoverHintControl", home.StyleName);

            // Typed without Enter, which closes the list; a second frame lays out the list the
            // first one opened.
            Ui.Tap(style);
            Ui.Tap(style);
            Ui.Characters("Butto");
            WC.Update();
            WC.Update();
            Ui.Tap(editor.GetRoot(UILayer.Overlay).Enumerate(false).Single(c => c.Name == "NameContainer").First(c => c.Text == "Button"));
            Assert.Equal("Button", home.StyleName);
        }
        finally
        {
            home.StyleName = "HoverHintControl";
        }
    }
}
