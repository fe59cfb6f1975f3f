using System.Reflection;
using Veldrid.Sdl2;
using PresetEditing;
using PresetBrowsing;
using StartScreen;
using WorldCreator3.Generating;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Presets;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Controls.State;
using Xunit;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Tools;

/// <summary>
/// Presets through the preset bars of the started program's panels and the start menu, behind the
/// login screen.
/// </summary>
[Collection("Session")]
public class PresetTests(Tests.Session.SessionFixture session)
{
    private static readonly Type Terrace = typeof(WC).Assembly.GetType("WorldCreator3.Generating.Filter.FilterTerrace")!;
    /// <summary>
    /// TerraceSize is reached by reflection, as the filter type is looked up by name.
    /// </summary>
    private static readonly PropertyInfo TerraceSize = Terrace.GetProperty("TerraceSize")!;

    /// <summary>
    /// A terrace filter on the root biome, selected in the filter panel, and the panel's preset bar.
    /// </summary>
    private static (IFilter filter, PresetSelectorBar bar) SelectTerraceFilter()
    {
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        Ui.ShowRootBiome("Filters");
        var properties = new FilterProperties();
        properties.Settings.Filter = (IFilter)Activator.CreateInstance(Terrace)!;
        properties.Settings.Filter.Initialize();
        biomes.RootBiome.Filters.Add(properties);
        biomes.SelectedFilter = properties;
        WC.Update();
        // The bar of the filter panel is the one bound to the terrace type's preset folder.
        PresetDirectory presets = WC.User.PresetManager.GetFilterPresets(Terrace)!;
        PresetSelectorBar bar = Ui.Canvas.GetRoot().Enumerate(false).OfType<PresetSelectorBar>()
            .Single(b => b.GetFirstDataFunction(true)?.GetData() == presets);
        return (properties.Settings.Filter, bar);
    }

    /// <summary>
    /// Opens the bar's list: its first button edits the presets, its second selects one.
    /// </summary>
    private static ProjectPresetList Open(PresetSelectorBar bar, bool edit)
    {
        Ui.Click(bar[edit ? 0 : 1]);
        return Assert.IsType<ProjectPresetList>(Ui.Canvas.CurrentPopup);
    }

    /// <summary>
    /// Folders carry a PresetDirectory tag and files a PresetFile tag. A folder and a file with the
    /// same text are told apart this way.
    /// </summary>
    private static Control Entry(ProjectPresetList list, string text, bool folder)
        => list.Enumerate(false).First(c => c.Text == text && (folder ? c.Tag is PresetDirectory : c.Tag is PresetFile));

    /// <summary>
    /// Shows a folder's files: hovering its label opens its panel.
    /// </summary>
    private static Control ShowFolder(ProjectPresetList list, string folder)
    {
        Ui.Raise(Entry(list, folder, true), nameof(Control.OnMouseEnter));
        // The folder's panel carries the folder's tag but no text, which sets it apart from the
        // label.
        return list.Enumerate(false).First(c => c.Tag is PresetDirectory d && d.Info.Name == folder && c.Text == null);
    }

    [Fact]
    public void AFilterPresetIsSavedListedAppliedImportedAndDeleted()
    {
        using var _ = Ui.BehindLogin();
        (IFilter filter, PresetSelectorBar bar) = SelectTerraceFilter();
        PresetDirectory presets = WC.User.PresetManager.GetFilterPresets(Terrace)!;
        TerraceSize.SetValue(filter, 42f);

        // Save: a folder is added, then the preset saved into it under a typed name.
        ProjectPresetList list = Open(bar, true);
        // The first child of the list's single text input button adds a folder, named by the typed
        // text.
        Ui.Click(list.Enumerate(false).OfType<TextInputButton>().Single()[0]);
        Ui.Type("Mine");
        Control folder = ShowFolder(list, "Mine");
        Ui.Click(folder.Enumerate(false).OfType<TextInputButton>().Single()[0]);
        Ui.Type("Steps");
        // Presets are saved under Presets/FilterPresets/Terrace, in the folder, as .text files.
        string saved = Path.Combine(session.VersionsFolder, "Presets", "FilterPresets", "Terrace", "Mine", "Steps.text");
        Assert.Contains("\"TerraceSize\":42.0", File.ReadAllText(saved));
        // Saving closes the popup.
        Assert.Null(Ui.Canvas.CurrentPopup);

        // List and apply: hovering the preset previews it, choosing it keeps it as one undo step.
        TerraceSize.SetValue(filter, 7f);
        list = Open(bar, false);
        ShowFolder(list, "Mine");
        Control steps = Entry(list, "Steps", false);
        // Hovering applies the preset as a preview, before any choice.
        Ui.Raise(steps, nameof(Control.OnMouseEnter));
        Assert.Equal(42f, TerraceSize.GetValue(filter));
        Ui.Raise(steps, nameof(Control.OnMouseDown));
        Assert.Null(Ui.Canvas.CurrentPopup);
        Assert.Equal(42f, TerraceSize.GetValue(filter));
        // One undo returns to 7, so preview and choice form a single step.
        ActionManager.Get.Undo();
        Assert.Equal(7f, TerraceSize.GetValue(filter));

        // Import: the files chosen in the import dialog are copied into the folder and listed.
        string import = Directory.CreateTempSubdirectory().FullName;
        string[] chosen = [Path.Combine(import, "Shared.text"), Path.Combine(import, "Wide.text")];
        foreach (string file in chosen)
            File.Copy(saved, file);
        list = Open(bar, true);
        // Both chosen paths are given to the dialog joined by ';'. A click on the folder's title
        // label opens the import.
        using (Ui.AnswerFileDialogs(string.Join(";", chosen)))
            Ui.Click(ShowFolder(list, "Mine").Enumerate(false).OfType<LabelControls.TitleLabel>().Single());
        PresetDirectory mine = presets.Directories.Single(d => d.Info.Name == "Mine");
        // Sorted, as the listing order is not asserted.
        Assert.Equal(["Shared", "Steps", "Wide"], mine.Files.Select(f => f.Name).Order());

        // Delete: a preset dragged onto the delete box goes once confirmed; an empty folder at once.
        list = Open(bar, true);
        // The drop point for deletion is the centre of the precision group box.
        var deleteBox = Ui.Canvas.GetRoot().FindControl(c => c.Name == "PrecisionGroupBox").GlobalBounds.Center;
        foreach (string name in new[] { "Steps", "Shared", "Wide" })
        {
            ShowFolder(list, "Mine");
            Ui.Drag(Entry(list, name, false), deleteBox);
            Ui.Confirm();
        }
        Assert.Empty(Directory.GetFiles(Path.GetDirectoryName(saved)!));
        // The folder is empty by now, so it goes without a confirmation.
        Ui.Drag(Entry(list, "Mine", true), deleteBox);
        Assert.False(Directory.Exists(Path.GetDirectoryName(saved)));
        Assert.Empty(presets.Directories);
    }

    [Fact]
    public void AProjectPresetIsListedOnTheStartMenuAndOpensTheProject()
    {
        using var _ = Ui.BehindLogin();
        WC.Properties.TerrainBase.Precision = PrecisionEnum.Meter_4;
        PresetDirectory presets = WC.User.PresetManager.ProjectPresets;
        // Saved at Meter_4 and then changed to Meter_1, so opening the preset must bring Meter_4
        // back.
        WC.Properties.Save(presets.GetFilePath("Island"), ProjectType.WorkingFileAbsolutePaths, false);
        WC.Properties.TerrainBase.Precision = PrecisionEnum.Meter_1;
        // Rereads the folder so the new file is listed.
        presets.UpdateFolders(presets.Info);

        var menu = new StartMenu(false, false);
        Ui.Canvas.ShowDialog(menu);
        WC.Update();
        // A project tile has two children, the second being its name label.
        Control tile = menu.FindControl<ProjectPresetGrid>().Enumerate(false).Single(c => c.Count == 2 && c[1].Text == "Island");
        Ui.Click(tile);

        Assert.Equal(PrecisionEnum.Meter_4, WC.Properties.TerrainBase.Precision);
        // Opening a project closes the start menu.
        Assert.Null(menu.Parent);
    }

    [Fact]
    public void AMaterialPresetIsAppliedFromTheFileItWasSavedTo()
    {
        using var _ = Ui.BehindLogin();
        BiomeSettings biomes = WC.Properties.BiomeSettings;
        Ui.ShowRootBiome("Materials");
        TextureProperties texture = biomes.RootBiome.TextureProperties[0];
        // Cleared first, so the assignment is a change even if the texture was already selected.
        biomes.SelectedTexture = null;
        biomes.SelectedTexture = texture;
        texture.Settings.Roughness = 0.25f;
        WC.Update();
        PresetSelectorBar bar = Ui.Canvas.GetRoot().Enumerate(false).OfType<PresetSelectorBar>()
            .Single(b => b.GetFirstDataFunction(true)?.GetData() == WC.User.PresetManager.MaterialPresets);

        ProjectPresetList list = Open(bar, true);
        Ui.Click(list.Enumerate(false).OfType<TextInputButton>().Single()[0]);
        Ui.Type("Materials");
        Ui.Click(ShowFolder(list, "Materials").Enumerate(false).OfType<TextInputButton>().Single()[0]);
        Ui.Type("Rough");

        texture.Settings.Roughness = 0.75f;
        list = Open(bar, false);
        ShowFolder(list, "Materials");
        Control rough = Entry(list, "Rough", false);
        Ui.Raise(rough, nameof(Control.OnMouseEnter));
        Ui.Raise(rough, nameof(Control.OnMouseDown));
        Assert.Equal(0.25f, texture.Settings.Roughness);
        // Material presets live under "materials", in lower case.
        Directory.Delete(Path.Combine(session.VersionsFolder, "Presets", "materials", "Materials"), true);
    }

    /// <summary>
    /// A folder of the terrace filter's presets that holds "Wide" (terrace size 80), listed at once.
    /// </summary>
    private static string WidePresetFolder(string name)
    {
        PresetDirectory presets = WC.User.PresetManager.GetFilterPresets(Terrace)!;
        string folder = Path.Combine(presets.Info.FullName, name);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "Wide.text"), "{\"TerraceSize\":80.0}");
        // Rereads the folder so "Wide" is listed at once.
        presets.UpdateFolders(presets.Info);
        return folder;
    }

    [Fact]
    public void ClosingThePresetListWithoutAChoiceRestoresTheFilter()
    {
        using var _ = Ui.BehindLogin();
        (IFilter filter, PresetSelectorBar bar) = SelectTerraceFilter();
        string folder = WidePresetFolder("Kept");
        TerraceSize.SetValue(filter, 7f);

        ProjectPresetList list = Open(bar, false);
        ShowFolder(list, "Kept");
        Ui.Raise(Entry(list, "Wide", false), nameof(Control.OnMouseEnter));
        Assert.Equal(80f, TerraceSize.GetValue(filter));
        // Closing the popup without a choice. The next frame then restores the value the preview
        // had replaced.
        Ui.Canvas.ShowPopup(null);
        WC.Update();
        Assert.Equal(7f, TerraceSize.GetValue(filter));
        Directory.Delete(folder, true);
    }

    [Fact]
    public void UndoingAnAppliedFilterPresetRestoresThatFilterAfterAnotherFiltersListWasOpened()
    {
        using var _ = Ui.BehindLogin();
        (IFilter first, PresetSelectorBar bar) = SelectTerraceFilter();
        string folder = WidePresetFolder("Undone");
        TerraceSize.SetValue(first, 7f);
        ProjectPresetList list = Open(bar, false);
        ShowFolder(list, "Undone");
        Control wide = Entry(list, "Wide", false);
        Ui.Raise(wide, nameof(Control.OnMouseEnter));
        Ui.Raise(wide, nameof(Control.OnMouseDown));
        Assert.Equal(80f, TerraceSize.GetValue(first));

        // A second filter's preset list, opened and closed without a choice. The first Ctrl+Z
        // undoes the second filter's selection, the next the preset; Ctrl+Y redoes the preset.
        (IFilter second, bar) = SelectTerraceFilter();
        TerraceSize.SetValue(second, 15f);
        Open(bar, false);
        Ui.Canvas.ShowPopup(null);
        WC.Update();
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.SDLK_z, SDL_Keymod.LeftControl);
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.SDLK_z, SDL_Keymod.LeftControl);
        Assert.Equal((7f, 15f), (Size(first), Size(second)));
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.SDLK_y, SDL_Keymod.LeftControl);
        Assert.Equal((80f, 15f), (Size(first), Size(second)));
        Directory.Delete(folder, true);

        static float Size(IFilter filter) => (float)TerraceSize.GetValue(filter)!;
    }

    [Fact]
    public void EachConcreteFilterHasAPresetFolderThatListsOnlyItsKind()
    {
        var manager = new PresetManager();
        // Neither the interface nor the abstract base gets a preset folder.
        Assert.Null(manager.GetFilterPresets(typeof(IFilter)));
        Assert.Null(manager.GetFilterPresets(typeof(WC).Assembly.GetType("WorldCreator3.Generating.Filter.FilterBase")!));
        PresetDirectory terrace = manager.GetFilterPresets(Terrace)!;
        // The terrace folder is named "Terrace", without the type's prefix.
        Assert.Equal("Terrace", terrace.Info.Name);

        string folder = Path.Combine(terrace.Info.FullName, "Mixed");
        Directory.CreateDirectory(Path.Combine(folder, "Inner"));
        File.WriteAllText(Path.Combine(folder, "One.text"), "{}");
        // A .material file is not listed in a filter folder. The subfolder's .text file is listed
        // under it.
        File.WriteAllText(Path.Combine(folder, "Two.material"), "");
        File.WriteAllText(Path.Combine(folder, "Inner", "Three.text"), "{}");
        terrace.UpdateFolders(terrace.Info);

        PresetDirectory mixed = terrace.Directories.Single(d => d.Info.Name == "Mixed");
        Assert.Equal("One", Assert.Single(mixed.Files).Name);
        Assert.Equal("Three", Assert.Single(Assert.Single(mixed.Directories).Files).Name);
        // A name already taken is refused, and so is an empty one. "Two" is free because its
        // .material file is not a preset.
        Assert.False(mixed.CanAddFile("One"));
        Assert.False(mixed.CanAddFile(""));
        Assert.True(mixed.CanAddFile("Two"));
        // An existing folder name is refused.
        Assert.False(terrace.CanAddFolder("Mixed"));
        Directory.Delete(folder, true);
    }
}
