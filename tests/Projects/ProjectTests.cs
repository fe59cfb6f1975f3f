using System.IO.Compression;
using System.Reflection;
using System.Xml;
using App.Login;
using App.Ui.Projects;
using Newtonsoft.Json.Linq;
using ProjectDialogs;
using StartScreen;
using Tests.Session;
using Tests.Tools;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using Xunit;
using Texts = WorldCreator3.Properties.Strings;
using WC = WorldCreator3.WorldCreator;

namespace Tests.Projects;

/// <summary>
/// New, save, load and sync of the project that the started program holds, driven through the
/// toolbar, the dialogs (the file dialogs answered on standard input) and the start menu, and
/// through the methods that they hand their paths to.
/// </summary>
[Collection("Session")]
public class ProjectTests : IDisposable
{
    private readonly SessionFixture session;
    private readonly string dir = Directory.CreateTempSubdirectory().FullName;
    private readonly string texture;

    public ProjectTests(SessionFixture session)
    {
        this.session = session;
        // A real image in a folder of its own, for the projects that carry their files.
        texture = Path.Combine(Directory.CreateTempSubdirectory().FullName, "rock.png");
        File.Copy(Path.Combine(WC.DataPath, "logo"), texture);
        WC.NewProject(true);
    }

    public void Dispose()
    {
        WC.NewProject(true);
        // The dialogs shown here replaced the login screen that the started program shows.
        var dialogs = WC.UIManager.Canvases[0].GetRoot(UILayer.Dialog);
        if (dialogs.Count != 1 || dialogs[0] is not LoginScreen)
            WC.UIManager.Canvases[0].ShowDialog(new LoginScreen());
        Directory.Delete(dir, true);
        Directory.Delete(Path.GetDirectoryName(texture)!, true);
    }

    private static TextureSet RootTextures => WC.Properties.BiomeSettings.RootBiome.TextureProperties[0].Settings.Textures;

    [Fact]
    public void NewProjectAsksToSaveTheOpenProjectAndReplacesIt()
    {
        string path = Path.Combine(dir, "Hills.wcp");
        WC.Properties.Save(path, ProjectType.World, true);
        float width = WC.Properties.TerrainBase.TerrainWidth;
        WC.Properties.TerrainBase.TerrainWidth = width + 512;
        RootTextures.AlbedoTexture = new AssetPath(texture);

        // The toolbar's New asks first; Cancel keeps the project.
        Toolbar.New();
        Answer(2);
        Assert.Equal(width + 512, WC.Properties.TerrainBase.TerrainWidth);
        Assert.Equal(path, WC.ProjectPath);

        // Yes saves the project to its file before the new one replaces it.
        Toolbar.New();
        Answer(0);
        Assert.Equal(width + 512, JObject.Parse(File.ReadAllText(path))["TerrainBase"]!["TerrainWidth"]!.Value<float>());
        Assert.Equal(width, WC.Properties.TerrainBase.TerrainWidth);
        Assert.Equal("", WC.ProjectPath);
        // The root biome starts with the one white layer that it selects.
        TextureProperties layer = Assert.Single(WC.Properties.BiomeSettings.RootBiome.TextureProperties);
        Assert.Same(layer, WC.Properties.BiomeSettings.SelectedTexture);
        Assert.Equal(SkiaSharp.SKColors.White, layer.Settings.Color);
        Assert.Null(layer.Settings.Textures.AlbedoTexture);
    }

    /// <summary>
    /// Answers the Yes / No / Cancel question (buttons 0, 1, 2 of its last row) through the
    /// button's click handler: the labels are hidden strings, so the buttons have no size to click.
    /// </summary>
    private static void Answer(int button)
    {
        Control question = Assert.Single(WC.UIManager.Canvases[0].GetRoot(UILayer.Dialog));
        Control pressed = question.Last()[button];
        var onClick = (Action<Control, InputEvent>)typeof(Control).GetField(nameof(Control.OnClick), BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(pressed)!;
        onClick(pressed, InputEvent.MouseUp(default, MouseButton.Left, SDL_Keymod.None));
        WC.Update();
    }

    [Fact]
    public void SaveAsAndLoadAskForTheFileAndACancelledLoadKeepsTheProject()
    {
        string path = Path.Combine(dir, "Hills.wcp");
        WC.Properties.TerrainBase.TerrainWidth = 2048;
        // Save As: the dialog's Save asks for the file; a name without extension gets the kind's.
        using (Tests.Tools.Ui.AnswerFileDialogs(Path.Combine(dir, "Hills")))
        {
            Toolbar.SaveAs();
            WC.Update();
            var dialog = Assert.IsType<NewProjectDialog>(Assert.Single(WC.UIManager.Canvases[0].GetRoot(UILayer.Dialog)));
            Ui.Tap(dialog.Enumerate(false).OfType<TextButton>().Single(b => b.Text == Texts.Action_Save));
        }
        Assert.Equal(path, WC.ProjectPath);
        Assert.Contains("Hills", WC.Window.Title);
        Assert.Equal(2048, JObject.Parse(File.ReadAllText(path))["TerrainBase"]!["TerrainWidth"]!.Value<float>());

        // Save: the open project's file is overwritten in place.
        WC.Properties.TerrainBase.TerrainWidth = 512;
        Assert.True(WC.Save());

        // Load: an empty answer cancels and keeps the project; the file's path loads it.
        WC.NewProject(true);
        float width = WC.Properties.TerrainBase.TerrainWidth;
        using (Tests.Tools.Ui.AnswerFileDialogs("", path))
        {
            WC.LoadDialog(true);
            Assert.Equal(width, WC.Properties.TerrainBase.TerrainWidth);
            Assert.Equal("", WC.ProjectPath);
            WC.LoadDialog(true);
        }
        Assert.Equal(512, WC.Properties.TerrainBase.TerrainWidth);
        Assert.Equal(ProjectType.WorkingFileAbsolutePaths, WC.Properties.ProjectType);
        Assert.Equal(path, WC.ProjectPath);
        Assert.Equal(path, WC.User.RecentProjects[^1]);
    }

    [Fact]
    public void APackageIsAZipOfTheProjectAndItsFilesThatLoadsBack()
    {
        string path = Path.Combine(dir, "Hills.wcpp");
        WC.Properties.TerrainBase.TerrainWidth = 2048;
        RootTextures.AlbedoTexture = new AssetPath(texture);
        // A file used twice is packed once, and both uses keep their link.
        string logo = Path.Combine(WC.DataPath, "logo");
        RootTextures.NormalTexture = new AssetPath(logo);
        RootTextures.AOTexture = new AssetPath(logo);
        WC.Properties.Save(path, ProjectType.Package, true);

        using (ZipArchive zip = ZipFile.OpenRead(path))
        {
            Assert.Equal(["logo", "project.json", "rock.png"], zip.Entries.Select(e => e.FullName).Order());
            using var json = new StreamReader(zip.GetEntry("project.json")!.Open());
            Assert.Contains("\"AlbedoTexture\": \"rock.png\"", json.ReadToEnd());
        }

        WC.NewProject(true);
        Assert.True(WC.Load(path));
        Assert.Equal(2048, WC.Properties.TerrainBase.TerrainWidth);
        Assert.Equal(ProjectType.Package, WC.Properties.ProjectType);
        // The files are unpacked beside the project, which names them there.
        Assert.Equal(File.ReadAllBytes(texture), File.ReadAllBytes(RootTextures.AlbedoTexture.Path));
        Assert.Equal(File.ReadAllBytes(logo), File.ReadAllBytes(RootTextures.AOTexture.Path));
        Assert.Equal(RootTextures.NormalTexture.Path, RootTextures.AOTexture.Path);
        Assert.Equal(path, WC.ProjectPath);
        Assert.Equal(path, WC.User.RecentProjects[^1]);
    }

    [Fact]
    public void AFolderProjectKeepsItsFilesBesideTheProjectFile()
    {
        // The save dialog lays it out as <location>/<name>/<name>.wcp, the location from the folder dialog.
        string folder = Path.Combine(dir, "Hills");
        string path = Path.Combine(folder, "Hills.wcp");
        RootTextures.AlbedoTexture = new AssetPath(texture);
        WC.Properties.TerrainBase.TerrainWidth = 2048;
        using (Tests.Tools.Ui.AnswerFileDialogs(dir))
        {
            Toolbar.SaveAs();
            WC.Update();
            var dialog = Assert.IsType<NewProjectDialog>(Assert.Single(WC.UIManager.Canvases[0].GetRoot(UILayer.Dialog)));
            Ui.Tap(dialog.Enumerate(false).OfType<TypeChoice>().Single().Single(b => (ProjectType)b.Tag == ProjectType.Folder));
            dialog.Enumerate(false).OfType<TextInput.TextBox>().Single().ReplaceText("Hills", false);
            Ui.Tap(dialog.Enumerate(false).OfType<TextButton>().Single(b => b.Text == Texts.Action_Save));
        }
        Assert.Equal(path, WC.ProjectPath);

        Assert.Equal(File.ReadAllBytes(texture), File.ReadAllBytes(Path.Combine(folder, "rock.png")));
        Assert.Equal("rock.png", JObject.Parse(File.ReadAllText(path))["BiomeSettings"]!["RootBiome"]!["TextureProperties"]![0]!["Settings"]!["Textures"]!["AlbedoTexture"]!.Value<string>());

        WC.NewProject(true);
        Assert.True(WC.Load(path));
        Assert.Equal(2048, WC.Properties.TerrainBase.TerrainWidth);
        Assert.Equal(Path.Combine(folder, "rock.png"), RootTextures.AlbedoTexture.Path);
    }

    [Fact]
    public void AnImportedTextureKeepsItsPathAndImportSettings()
    {
        string path = Path.Combine(dir, "Raw.wcp");
        RootTextures.AlbedoTexture = new AssetPath(texture, false, new RawImportSettings { Width = 64, Height = 32 });
        WC.Properties.Save(path, ProjectType.WorkingFileRelativePaths, true);

        WC.NewProject(true);
        Assert.True(WC.Load(path));
        AssetPath loaded = RootTextures.AlbedoTexture;
        Assert.Equal(File.ReadAllBytes(texture), File.ReadAllBytes(loaded.Path));
        Assert.Equal((64, 32), (loaded.RawImportSettings.Width, loaded.RawImportSettings.Height));
    }

    [Fact]
    public void LoadWithCheckAndLoadFromTextLeaveNoPathToOverwrite()
    {
        string path = Path.Combine(dir, "Hills.wcp");
        WC.Properties.TerrainBase.TerrainWidth = 2048;
        WC.Properties.Save(path, ProjectType.World, true);
        WC.NewProject(true);

        WC.LoadWithCheck(path, true, true);
        Assert.Equal(2048, WC.Properties.TerrainBase.TerrainWidth);
        Assert.Equal("", WC.ProjectPath);

        // A project preset arrives as text.
        WC.NewProject(true);
        WC.LoadWithCheckFromText(File.ReadAllText(path), true);
        Assert.Equal(2048, WC.Properties.TerrainBase.TerrainWidth);
        Assert.Equal("", WC.ProjectPath);
    }

    [Fact]
    public void TheStartMenuListsRecentProjectsNewestFirstAndOpensTheOneClicked()
    {
        string first = Path.Combine(dir, "First.wcp"), second = Path.Combine(dir, "Second.wcp");
        WC.Properties.TerrainBase.TerrainWidth = 2048;
        WC.Properties.Save(first, ProjectType.World, true);
        WC.Properties.TerrainBase.TerrainWidth = 512;
        WC.Properties.Save(second, ProjectType.World, true);
        Assert.True(WC.Load(first));
        Assert.True(WC.Load(second));

        var menu = new StartMenu(false, false);
        WC.UIManager.Canvases[0].ShowDialog(menu);
        WC.Update();
        RecentProjectList list = menu.Enumerate(false).OfType<RecentProjectList>().Single();
        Assert.Equal(["Second", "First"], list.Select(row => row.Enumerate(false).First(c => c.Text != null).Text).Take(2));

        Ui.Tap(list[1]);

        Assert.Equal(first, WC.ProjectPath);
        Assert.Equal(2048, WC.Properties.TerrainBase.TerrainWidth);
        Assert.DoesNotContain(menu, WC.UIManager.Canvases[0].GetRoot(UILayer.Dialog));
        Assert.Equal(first, WC.User.RecentProjects[^1]);
    }

    [Fact]
    public void TheSaveDialogWantsANameForAFolderProject()
    {
        // Save without a file of the project's own opens Save As.
        Assert.False(WC.Save());
        WC.Update();
        var dialog = Assert.IsType<NewProjectDialog>(Assert.Single(WC.UIManager.Canvases[0].GetRoot(UILayer.Dialog)));
        Control name = dialog.Enumerate(false).OfType<TextInput.TextBox>().Single();

        Assert.False(name.HasFocus);
        // Choosing a folder project puts the name box in focus.
        Ui.Tap(dialog.Enumerate(false).OfType<TypeChoice>().Single().Single(b => (ProjectType)b.Tag == ProjectType.Folder));
        Assert.True(name.HasFocus);
        // Without a name, Save asks for no folder and keeps the dialog open.
        Ui.Tap(dialog.Enumerate(false).OfType<TextButton>().Single(b => b.Text == Texts.Action_Save));
        Assert.Contains(dialog, WC.UIManager.Canvases[0].GetRoot(UILayer.Dialog));
        Assert.Equal("", WC.ProjectPath);

        // Shift+Backspace removes the last typed character, and the next one goes in after the rest.
        Ui.Tap(name);
        Ui.Type("abc");
        Ui.Key(SDL_EventType.KeyDown, SDL_Keycode.Backspace, SDL_Keymod.LeftShift);
        Ui.Type("x");
        Assert.Equal("abx", name.Text);
    }

    [Fact]
    public void LoadingAMissingCorruptOrEmptyFileFailsAndIsLogged()
    {
        string corrupt = Path.Combine(dir, "corrupt.wcp"), empty = Path.Combine(dir, "empty.wcpp");
        File.WriteAllText(corrupt, "{ damaged");
        using (ZipFile.Open(empty, ZipArchiveMode.Create)) { }
        string open = Path.Combine(dir, "open.wcp");
        WC.Properties.Save(open, ProjectType.World, true);

        foreach (string path in new[] { Path.Combine(dir, "missing.wcp"), corrupt, empty })
        {
            Assert.False(WC.Load(path));
            Assert.Equal(open, WC.ProjectPath);
            Assert.Contains("Loading project @ " + path + " failed", File.ReadAllText(Path.Combine(session.VersionsFolder, "log.txt")));
        }
        Assert.DoesNotContain(WC.User.RecentProjects, p => p.StartsWith(dir) && p != open);
    }

    [Fact]
    public void ASaveThatCannotWriteIsReportedAndKeepsTheProjectAsItWas()
    {
        string path = Path.Combine(dir, "missing", "Hills.wcp");

        WC.Properties.Save(path, ProjectType.Package, true);

        Assert.False(File.Exists(path));
        Assert.Equal(ProjectType.WorkingFileAbsolutePaths, WC.Properties.ProjectType);
        Assert.Equal("", WC.ProjectPath);
        Assert.DoesNotContain(path, WC.User.RecentProjects);
        // The report replaced the dialog that was shown.
        Assert.IsNotType<LoginScreen>(Assert.Single(WC.UIManager.Canvases[0].GetRoot(UILayer.Dialog)));
        Assert.Contains("Failed saving project @ " + path, File.ReadAllText(Path.Combine(session.VersionsFolder, "log.txt")));
    }

    [Fact]
    public void SyncWritesHeightmapSplatmapIconAndTerrainInfo()
    {
        TerrainBase terrain = WC.Properties.TerrainBase;
        (terrain.TerrainWidth, terrain.TerrainHeight) = (256, 128);
        WC.Generator.Generate();
        WC.ProjectPath = Path.Combine(dir, "Hills.wcp");
        // The lowest and highest height, which the GPU would reduce into the last mip.
        Texture minMax = WC.Generator.MinMaxTexture.Target;
        WC.Graphics.UpdateTexture(minMax, new[] { 0.25f, 0.75f }, 0, 0, 0, 1, 1, 1, minMax.MipLevels - 1, 0);

        Toolbar.Sync();

        string sync = Path.Combine(WorldCreator3.User.GlobalUserDir, "sync.wcc2");
        string raw = Path.Combine(sync, "0_0_{1}.raw"), tga = Path.Combine(sync, "Splat Map_0.tga"), png = Path.Combine(sync, "Images", "terrain_icon.png");
        Assert.True(SpinWait.SpinUntil(() =>
        {
            WC.Update();
            return File.Exists(raw) && new FileInfo(raw).Length == 256 * 128 * 2
                && File.Exists(tga) && new FileInfo(tga).Length == 18 + 256 * 128 * 4
                && File.Exists(png) && new FileInfo(png).Length > 24;
        }, 20000));

        byte[] header = File.ReadAllBytes(tga)[..18];
        Assert.Equal(2, header[2]);
        Assert.Equal((256, 128, 32), (BitConverter.ToUInt16(header, 12), BitConverter.ToUInt16(header, 14), (int)header[16]));
        byte[] icon = File.ReadAllBytes(png);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, icon[..8]);

        var xml = new XmlDocument();
        xml.Load(Path.Combine(sync, "terrain_info.xml"));
        Assert.Equal("Hills", xml.SelectSingleNode("/News/Project/@Name")!.Value);
        XmlNode info = xml.SelectSingleNode("/News/Terrain")!;
        float scale = terrain.GetHeightScale();
        Assert.Equal(("256", "128"), (info.Attributes!["ColumnCount"]!.Value, info.Attributes["RowCount"]!.Value));
        Assert.Equal((0.25f, 0.75f, 0.5f * scale), (Attr(info, "MinimumHeight"), Attr(info, "MaximumHeight"), Attr(info, "Elevation")));
        Assert.Equal("Splat Map_0.tga", xml.SelectSingleNode("/News/Layers/Layer/@Name")!.Value);
    }

    private static float Attr(XmlNode node, string name) => float.Parse(node.Attributes![name]!.Value, System.Globalization.CultureInfo.InvariantCulture);
}
