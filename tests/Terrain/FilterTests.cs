using System.Numerics;
using System.Reflection;
using App.Controls.Toggle;
using Tests.Tools;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Generating;
using WorldCreator3.Generating.Filter;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Controls.State;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Terrain;

/// <summary>
/// The filters panel of the biomes tab, opened by the Filters button of the root biome's row in
/// the biome tree; its list control is the program's filter list.
/// </summary>
[Collection("Session")]
public class FilterTests(Tests.Session.SessionFixture session)
{
    private static readonly BiomeSettings Biomes = WC.Properties.BiomeSettings;

    internal static Control FilterList()
    {
        WC.NewProject(true);
        WC.Update();
        Control root = Ui.Canvas.GetRoot(UILayer.Default);
        Ui.ShowRootBiome("Filters");
        Assert.Equal(BiomeProperty.Filters, Biomes.SelectedProperty);
        Assert.Same(Biomes.RootBiome, Biomes.SelectedBiome);
        return root.FindControl(c => c.State is FilterListState);
    }

    /// <summary>
    /// A click on the list's add button, once the frame has run, shows the add popup.
    /// </summary>
    private static FilterPopupList OpenAddPopup(Control list)
    {
        var add = (Control)list.Tag;
        BiomeTests.Raise(add, nameof(Control.OnClick), add, InputEvent.MouseUp(add.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None));
        WC.Update();
        return WC.UIManager.Canvases[0].GetRoot(UILayer.Overlay).FindControl<FilterPopupList>();
    }

    /// <summary>
    /// The add button opens the popup; the pointer over a category shows its filters, and a press
    /// on one adds it once the frame has run.
    /// </summary>
    internal static Type AddFromCategory(Control list, FilterCategory category, int index = 0)
    {
        FilterPopupList popup = OpenAddPopup(list);
        Control group = popup.FindControl(c => c.Tag is FilterCategory f && f == category);
        group.InputEvent(InputEvent.MouseMoved(group.GlobalBounds.Center, default), true);
        WC.Update();
        Control entry = ((Control)group.GetCustomProperty("popuplist_subgroup", true))[index];
        entry.InputEvent(InputEvent.MousePress(entry.GlobalBounds.Center, MouseButton.Left, SDL_Keymod.None), false);
        WC.Update();
        return (Type)entry.Tag;
    }

    /// <summary>
    /// Drags an item of the list onto a point at the given height of another item's row.
    /// </summary>
    private static void Drag(Control list, int item, int onto, float part)
    {
        Control items = list.FindControl(c => c.Name == "items");
        Vector2 from = items[item].GlobalBounds.Center;
        Vector2 to = new(items[onto].GlobalBounds.Center.X, items[onto].GlobalBounds.Top + items[onto].GlobalBounds.Height * part);
        BiomeTests.Raise(items[item], nameof(Control.OnDragStart), items[item], InputEvent.MousePress(from, MouseButton.Left, SDL_Keymod.None));
        BiomeTests.Raise(items[item], nameof(Control.OnDragging), items[item], InputEvent.MouseMoved(to, to - from));
        BiomeTests.Raise(items[item], nameof(Control.OnDragEnd), items[item], InputEvent.MouseUp(to, MouseButton.Left, SDL_Keymod.None));
        WC.Update();
    }

    private static PropertyChangedType PendingChanges
        => (PropertyChangedType)typeof(WC).GetField("propertyChangedTypes", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;

    [Fact]
    public void FiltersAreAddedFromTheCategoriesReorderedConfiguredAndRemoved()
    {
        using var _ = Ui.BehindLogin();
        Control list = FilterList();
        long logged = GenerateTests.LogLength(session);
        List<FilterProperties> filters = Biomes.RootBiome.Filters;
        Type general = AddFromCategory(list, FilterCategory.General);
        Type erosion = AddFromCategory(list, FilterCategory.Erosion);
        Assert.Equal([general, erosion], filters.Select(f => f.Settings.Filter.GetType()));
        Assert.Same(filters[1], Biomes.SelectedFilter);

        // The second item dragged above the first, once the frame has laid the list out.
        WC.Update();
        Drag(list, 1, 0, 0.1f);
        Assert.Equal([erosion, general], filters.Select(f => f.Settings.Filter.GetType()));

        // The selected filter's settings panel: its strength set as its slider sets it.
        var filter = (FilterBase)Biomes.SelectedFilter.Settings.Filter;
        Control strength = WC.UIManager.Canvases[0].GetRoot(UILayer.Default).FindControl(c => c.DataObjectFunc is UIPropertyInfo p
            && p.ControlAttribute?.MemberName == nameof(FilterBase.GeneralStrength) && p.GetObject() == filter);
        strength.DataObjectFunc.SetData(40f, true);
        Assert.Equal(40f, filter.GeneralStrength);
        Assert.True(PendingChanges.HasFlag(PropertyChangedType.FilterChanged));
        WC.Update();

        // Its area switched on by its toggle, which shows the area's fields: the area editor then
        // follows it in each frame. The position's X box, typed into, moves the area (its field
        // shows 1024ths of the terrain).
        Control root = WC.UIManager.Canvases[0].GetRoot(UILayer.Default);
        Control area = root.FindControl(c => c.DataObjectFunc is UIPropertyInfo p
            && p.ControlAttribute?.MemberName == nameof(FilterArea.Enabled) && p.GetObject() == filter.Area);
        Ui.Raise(area.FindControl<ToggleButton>(), nameof(Control.OnMouseDown));
        Assert.True(filter.Area.Enabled);
        Control position = root.FindControl(c => c.State is Vector2State && c.GetFirstDataFunction() is UIPropertyInfo p
            && p.ControlAttribute?.MemberName == nameof(FilterArea.Position) && p.GetObject() == filter.Area);
        Control x = position.First(c => c.TemplateControl == "textbox");
        x.Focus();
        foreach (SDL_Keycode key in new[] { SDL_Keycode.SDLK_END, SDL_Keycode.SDLK_BACKSPACE })
            Ui.Canvas.SendInputEvent(InputEvent.KeyInput(key, SDL_Keymod.None, InputState.Down));
        Ui.Type("256");
        Assert.Equal(new Vector2(0.25f, 0), filter.Area.Position);

        // Delete on the list removes the selected filter.
        list.Focus();
        list.InputEvent(InputEvent.KeyInput(SDL_Keycode.SDLK_DELETE, SDL_Keymod.None, InputState.Up), false);
        WC.Update();
        Assert.Equal([general], filters.Select(f => f.Settings.Filter.GetType()));
        Assert.Null(Biomes.SelectedFilter);
        Assert.Empty(GenerateTests.ErrorsSince(session, logged));
    }

    [Fact]
    public void AFilterDraggedDownLandsBeforeTheRowUnderTheCursorNextToItselfNothingMovesAndUndoRestores()
    {
        Control list = FilterList();
        Type a = AddFromCategory(list, FilterCategory.General), b = AddFromCategory(list, FilterCategory.Erosion), c = AddFromCategory(list, FilterCategory.Simulation);
        List<FilterProperties> filters = Biomes.RootBiome.Filters;
        WC.Update();

        // Onto the last row: before it, counted once the first has left its place; the rows follow.
        Drag(list, 0, 2, 0.5f);
        Assert.Equal([b, a, c], filters.Select(f => f.Settings.Filter.GetType()));
        Assert.Equal(filters, list.FindControl(c => c.Name == "items").Select(item => item.GetFirstDataFunction(true).GetData()));
        // Onto the row right after itself: the same order, so no move.
        Drag(list, 0, 1, 0.5f);
        Assert.Equal([b, a, c], filters.Select(f => f.Settings.Filter.GetType()));

        Assert.True(WorldCreator3.UI.Actions.ActionManager.Get.Undo());
        Assert.Equal([a, b, c], filters.Select(f => f.Settings.Filter.GetType()));
    }

    [Fact]
    public void TheAddPopupsSearchSelectedWholeIsClearedWhenThePopupOpensAgainAndTakesTheNextKey()
    {
        using var _ = Ui.BehindLogin();
        Control list = FilterList();
        var search = OpenAddPopup(list).FindControl<TextInput.TextBox>();
        Ui.Characters("ero");
        WC.Update();
        Assert.Equal("ero", search.Text);
        // A double click selects the whole search, with the caret at its end.
        Ui.Raise(search, nameof(Control.OnDoubleClick));

        OpenAddPopup(list);
        Assert.Equal("", search.Text);
        Ui.Characters("g");
        WC.Update();
        Assert.Equal("g", search.Text);
    }
}
