using System;
using System.Collections.Generic;
using System.IO;
using Configuration;
using Newtonsoft.Json;
using SettingsControls;
using SkiaSharp;
using Tuning;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.ChildControls;
using WorldCreator3.Settings.Presets;
using WorldCreator3.UI;
using TextBoxControlAttribute = Controls.SettingRows.TextBoxControlAttribute;

namespace WorldCreator3;

/// <summary>
/// The user's settings and files. The settings are saved as JSON in the versions folder of the
/// user's data folder and read back by Load. The folders are the same for every instance, so
/// callers reach them through the type as well as through WorldCreator.User.
/// </summary>
public class User
{
    private const string SettingsFile = "User.json";

    private PresetManager presetManager;
    private bool realtimeGenerator = true;

    /// <summary>
    /// The user's data folder, ending with a path separator.
    /// </summary>
    public static string GlobalUserDir =>
        Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "WorldCreator")
        + Path.DirectorySeparatorChar;

    public static string GetVersionFilePath(string file) => Path.Combine(GlobalUserDir, "Versions", file);

    public static Stream AppendToVersionFile(string file) => new FileStream(GetVersionFilePath(file), FileMode.Append);

    public string GetGlobalFilePath(string file) => Path.Combine(GlobalUserDir, file);

    public bool GlobalFileExists(string file) => File.Exists(GetGlobalFilePath(file));

    public Stream WriteGlobalFile(string file) => File.Create(GetGlobalFilePath(file));

    [JsonProperty]
    public static RawImportSettings RawImportSettings { get; set; } = new();

    [JsonProperty]
    public static bool IsSpecialFontLanguage { get; set; }

    [JsonIgnore]
    public PresetManager PresetManager => presetManager ??= new PresetManager();

    /// <summary>
    /// Oldest first; the newest project is the last entry.
    /// </summary>
    public List<string> RecentProjects { get; } = new();

    public event Action<bool> OnRealtimeGeneratorToggled;

    [MemberNameControl(nameof(RealtimeGenerator))]
    public bool RealtimeGenerator
    {
        get => realtimeGenerator;
        set
        {
            if (realtimeGenerator == value) return;
            realtimeGenerator = value;
            OnRealtimeGeneratorToggled?.Invoke(value);
        }
    }

    [MemberNameControl(nameof(LimitFps))]
    public bool LimitFps { get; set; } = true;
    [RangeSliderControl(1, 240, false, nameof(TargetFps))]
    public int TargetFps { get; set; } = 60;
    [MemberNameControl(nameof(UpdateTerrainWhileGenerating))]
    public bool UpdateTerrainWhileGenerating { get; set; }
    [TextBoxControl(nameof(MapTilerServiceToken))]
    public string MapTilerServiceToken { get; set; }
    /// <summary>
    /// -1 until an adapter is chosen.
    /// </summary>
    public int SelectedGraphicsDeviceIndex { get; set; } = -1;

    // Fields, because the file dialogs take them by ref.
    public string ProjectSaveFolder;
    public string TextureFolder;
    public string BiomeSaveFolder;
    public string DistributionSaveFolder;
    public string PresetImportFolder;
    public string MaskImportFolder;
    public string BaseShapeImportFolder;
    public string LastProjectSaveFolder;
    public string LastTextureFolder;
    public string LastMaskImportFolder;
    public string LastBaseShapeImportFolder;

    [MemberNameControl(nameof(ShowHeatmap), PropertyChangedType.HeatmapChanged)]
    [Category("UserInterface", "MenuCategory", order: 1)]
    [Layout(nameof(ShowHeatmap), LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, parent: "container", marginX: Scene.margin, paddingX: Scene.padding, Order = 2)]
    public bool ShowHeatmap { get; set; }
    [MemberNameControl(nameof(ShowTopo), PropertyChangedType.RenderSettingsChanged)]
    public bool ShowTopo { get; set; }
    [ChildControl(nameof(Highlight))]
    public SKColor Highlight { get; set; } = SKColors.DodgerBlue;
    public SKColor HeatmapFill { get; set; } = SKColors.Red;
    public SKColor HeatmapBackground { get; set; } = SKColors.Transparent;
    public SKColor AreaFill { get; set; } = SKColors.White.WithAlpha(64);
    public SKColor AreaBorder { get; set; } = SKColors.White;
    [ChildControl(nameof(MainBackground))]
    public SKColor MainBackground { get; set; } = SKColors.Black;
    public bool SunEnabled { get; set; } = true;
    [MemberNameControl(nameof(TransparentBackground))]
    public bool TransparentBackground { get; set; }
    [MemberNameControl(nameof(TransparentMenu))]
    public bool TransparentMenu { get; set; }
    public float BlurStrength { get; set; } = 0.25f;

    public bool GenerateFilters { get; set; } = true;
    public bool GenerateMaterials { get; set; } = true;
    public bool FilterLivePreview { get; set; }
    public float PerformanceTimeScale { get; set; } = 1f;
    /// <summary>
    /// Milliseconds the generator may take per frame: one frame at 60 fps.
    /// </summary>
    public float GeneratorTimePerFrame { get; set; } = 1000f / 60;
    /// <summary>
    /// A step index is a power of two of a uint (1u &lt;&lt; step), so 32 covers every step.
    /// </summary>
    public int MaxGenerationSteps { get; set; } = 32;

    public bool UseTextureImportPattern { get; set; }
    [Category(nameof(TextureImportPatterns), "MenuCategory", order: 1)]
    [Layout(nameof(TextureImportPatterns), LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, parent: "container", marginX: Scene.margin, paddingX: Scene.padding, Order = 2)]
    public TextureImportPattern TextureImportPatterns { get; set; } = new();

    public void AddRecentProject(string path)
    {
        RecentProjects.Remove(path);
        RecentProjects.Add(path);
    }

    public void Initialize()
    {
        Directory.CreateDirectory(GetVersionFilePath(""));
    }

    public void Load()
    {
        var path = GetVersionFilePath(SettingsFile);
        if (File.Exists(path))
            JsonConvert.PopulateObject(File.ReadAllText(path), this, JsonSettingsProvider.GetDefaultSettings());
    }

    public void Save()
    {
        File.WriteAllText(GetVersionFilePath(SettingsFile), JsonConvert.SerializeObject(this, Formatting.Indented, JsonSettingsProvider.GetDefaultSettings()));
    }
}
