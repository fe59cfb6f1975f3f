/*
 * Holds the texture and shading settings of a biome, the life cycle of the GPU resources behind
 * them, and the toolbar commands. TextureProperties pairs a TextureSettings with a
 * DistributionSettings. Dispose and Clear release substance data, gradient and distribution.
 * Rebuild renders the substance output again and reloads distribution and gradient through a
 * Veldrid command list. The attributes on TextureSettings choose each property's UI control and
 * the change type an edit raises, and EqualityCheck attributes name another property and a value.
 * TextureSet keeps one asset path per ImportTextureType slot, and Toolbar exposes static actions
 * marked as hover hint controls.
 */
using System;
using SkiaSharp;
using Veldrid;
using WorldCreator3.Settings.Attributes;
using SubstanceWrapper;
using Tuning;
using SettingsControls;
using TextureSettingsUI;
using StartScreen;
using WorldCreator3.Settings.ChildControls;
using WorldCreator3.Settings.EqualityChecks;
using WorldCreator3.Settings.HoverControls;
namespace WorldCreator3.Settings
{
    public class TextureProperties
    {
        /// <summary>
        /// The root distribution is disposed first, then any loaded substance package is unloaded,
        /// and only then does Clear drop the remaining data, so the package is gone before its
        /// texture set is cleared.
        /// </summary>
        public void Dispose()
        {
            Distribution.RootDistribution.Dispose();

            // A missing SubstanceInfo or package skips the unload instead of throwing, but
            // Settings.Textures itself must not be null.
            if(Settings.Textures.SubstanceInfo?.Package != null)
                SubstanceWrapper.Substance.Unload(Settings.Textures.SubstanceInfo.Package);

            Clear();
        }
        /// <summary>
        /// Releases loaded data but keeps the settings objects themselves, so a later Rebuild can
        /// load them again.
        /// </summary>
        public void Clear()
        {
            Settings.Textures.SubstanceInfo?.Clear();
            Settings.GradientInfo?.Unload();
            Distribution.Unload();
        }
        /// <summary>
        /// Invalidate comes before Render so the substance output is produced again rather than
        /// reused; the same command list is then handed to the distribution and gradient loads.
        /// </summary>
        public void Rebuild(Veldrid.CommandList cl)
        {
            Settings.Textures.SubstanceInfo?.Invalidate();
            Settings.Textures.SubstanceInfo?.Render();
            Distribution.Load(cl);
            Settings.GradientInfo?.Load(cl);
        }
        /// <summary>
        /// Both properties start as new instances, so they are only null if a caller assigns null.
        /// </summary>
        public TextureSettings Settings { get; set; } = new();
        public DistributionSettings Distribution { get; set; } = new();
    }
    /// <summary>
    /// Equality is memberwise, so two settings objects compare equal when all their members match.
    /// </summary>
    public class TextureSettings : Equ.MemberwiseEquatable<TextureSettings>, IBiomeSettings
    {
        /// <summary>
        /// Groups the color under the Shading menu category; editing it raises
        /// RenderSettingsChanged rather than TextureSettingsChanged.
        /// </summary>
        [Category("Shading", "MenuCategory", true, 1)]
        [Layout("Color", UI.LayoutMode.Fill, UI.LayoutMode.Shrink, UI.LayoutDirection.Vertical, 0f, 0f, "container", 0f, 5f, 0f, 0f, 10f, -1, false, Order = 2)]
        [ChildControl("Color", PropertyChangedType.RenderSettingsChanged, true)]
        public SKColor Color { get; set; }
        /// <summary>
        /// Slider bounded to 0 to 1, as is Roughness below.
        /// </summary>
        [RangeSliderControl(0f, 1f, false, "Metalness", PropertyChangedType.RenderSettingsChanged)]
        public float Metalness { get; set; }
        [RangeSliderControl(0f, 1f, false, "Roughness", PropertyChangedType.RenderSettingsChanged)]
        public float Roughness { get; set; }
        /// <summary>
        /// Backing field so the setter can run its side effect.
        /// </summary>
        private bool useSatelliteImage = false;
        [MemberNameControl("UseSatelliteImage", PropertyChangedType.RenderSettingsChanged)]
        public bool UseSatelliteImage 
        { 
            get => useSatelliteImage; 
            // Every assignment refreshes the map of each biome returned by the root biome's
            // active-biome query, even when the value is unchanged.
            set
            {
                useSatelliteImage = value;
                foreach (Biome b in WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true))
                    b.Map.Update(b);
            }
        }
        /// <summary>
        /// Edited by a dedicated texture settings editor; changes raise TextureSettingsChanged.
        /// </summary>
        [Layout("Textures", UI.LayoutMode.Fill, UI.LayoutMode.Shrink, UI.LayoutDirection.Vertical, 0f, 0f, "container", 0f, 10f, 0f, 0f, 0f, -1, false, Order = 2)]
        [TextureSettingsEditor("Textures", PropertyChangedType.TextureSettingsChanged)]
        public TextureSet Textures { get; set; } = new();
        [MemberNameControl("IsGloss", PropertyChangedType.TextureSettingsChanged)]
        [Layout("TexturingSettings", UI.LayoutMode.Fill, UI.LayoutMode.Shrink, UI.LayoutDirection.Vertical, 0f, 0f, null, 0f, 4f, 0f, 0f, 10f, -1, true, Order = 2)]
        public bool IsGloss { get; set; }
        /// <summary>
        /// Slider range is 0 to 5, wider than the other 0 to 1 sliders.
        /// </summary>
        [RangeSliderControl(0f, 5f, false, "NormalStrength", PropertyChangedType.RenderSettingsChanged)]
        public float NormalStrength { get; set; }
        [MemberNameControl("FlipNormalY", PropertyChangedType.RenderSettingsChanged)]
        public bool FlipNormalY { get; set; } = false;
        /// <summary>
        /// Lower bound of 0.01 keeps the slider from reaching zero; the default of 1 leaves UVs
        /// unscaled.
        /// </summary>
        [RangeSliderControl(0.01f, 100f, false, "UvScale", PropertyChangedType.TextureSettingsChanged)]
        public float UvScale { get; set; } = 1;
        [MemberNameControl("TriplanarProjection", PropertyChangedType.TextureSettingsChanged)]
        public bool TriplanarProjection { get; set; } = false;
        [MemberNameControl("StochasticDistribution", PropertyChangedType.TextureSettingsChanged)]
        public bool StochasticDistribution { get; set; } = false;
        [MemberNameControl("HeightBlending", PropertyChangedType.TextureSettingsChanged)]
        public bool HeightBlending { get; set; }

        /// <summary>
        /// Tied through EqualityCheck to HeightBlending being true.
        /// </summary>
        [RangeSliderControl(0f, 1f, false, "HeightBlendingSmoothness", PropertyChangedType.TextureSettingsChanged)]
        [EqualityCheck("HeightBlending", true)]
        public float HeightBlendingSmoothness { get; set; }
        [EqualityCheck("HeightBlending", true)]
        [MemberNameControl("HeightBlendingDetails", PropertyChangedType.TextureSettingsChanged)]
        public bool HeightBlendingDetails { get; set; } = false;

        /// <summary>
        /// Carries two checks, naming both HeightBlendingDetails and HeightBlending with the value
        /// true.
        /// </summary>
        [RangeSliderControl(0f, 1f, false, "HeightBlendingDetailScale", PropertyChangedType.TextureSettingsChanged)]
        [EqualityCheck("HeightBlendingDetails", true)]
        [EqualityCheck("HeightBlending", true)]
        public float HeightBlendingDetailScale { get; set; } = 0.1f;
        /// <summary>
        /// Enables heighest texture for real displacement
        /// </summary>
        [MemberNameControl("DisplacementEnabled", PropertyChangedType.TextureSettingsChanged)]
        public bool DisplacementEnabled { get; set; } = false;
        /// <summary>
        /// Tied through EqualityCheck to DisplacementEnabled being true.
        /// </summary>
        [RangeSliderControl(0f, 1f, false, "HeightScale", PropertyChangedType.TextureSettingsChanged)]
        [EqualityCheck("DisplacementEnabled", true)]
        public float HeightScale { get; set; } = 0.1f;
        [Gradient2.Gradient("GradientInfo", PropertyChangedType.GradientChanged, true)]
        [Layout("GradientInfo", UI.LayoutMode.Fill, UI.LayoutMode.Shrink, UI.LayoutDirection.Vertical, 0f, 0f, "container", 0f, 10f, 0f, 0f, 0f, -1, false, Order = 2)]
        public GradientInfo GradientInfo { get; set; } = new();
        /// <summary>
        /// Has no control attribute, so no UI control is declared for it here; it defaults to
        /// false.
        /// </summary>
        public bool Enabled { get; set; } = false;

        /// <summary>
        /// Unloads the package and clears the substance data and gradient, but unlike
        /// TextureProperties.Dispose it does not touch any distribution.
        /// </summary>
        public void Dispose()
        {
            if(Textures.SubstanceInfo?.Package != null)
                SubstanceWrapper.Substance.Unload(Textures.SubstanceInfo.Package);
            Textures.SubstanceInfo?.Clear();
            GradientInfo?.Unload();
        }
    }
    /// <summary>
    /// Substance Render stores the rendered textures and images since those are used by the rendering engine.
    /// Required to have good control over dataflow
    /// </summary>
    public class SubstanceInfo
    {
        public string Path { get; set; }
        /// <summary>
        /// Sized HeightMapReduced + 1 so each TextureId up to HeightMapReduced has a slot; the
        /// array reference is readonly but its elements can still be replaced.
        /// </summary>
        public readonly Texture[] RenderedTextures = new Texture[(int)TextureId.HeightMapReduced + 1];
        public readonly SKImage[] Images = new SKImage[(int)TextureId.HeightMapReduced + 1];
        public SubstancePackage Package { get; set; } = null;
        /// <summary>
        /// Maps a substance output identifier to its TextureId slot, for example "normal" gives
        /// (int)TextureId.Normal; the match is exact and case-sensitive, and any unknown identifier
        /// gives -1, so callers must check before indexing the arrays.
        /// </summary>
        private int GetTextureIdx(string identifier)
        {
            switch (identifier)
            {
                default:
                    return -1;
                case "basecolor":
                    return (int)TextureId.BaseColor;
                case "normal":
                    return (int)TextureId.Normal;
                case "roughness":
                    return (int)TextureId.Roughness;
                case "ambientocclusion":
                    return (int)TextureId.AmbientOcclusion;
                case "height":
                    return (int)TextureId.Height;
            }
        }
    }
    
    public class TextureSet
    {
        /// <summary>
        /// Defaults to PBR.
        /// </summary>
        public MaterialType MaterialType { get; set; } = MaterialType.PBR;
        public AssetPath AlbedoTexture { get; set; }
        public AssetPath NormalTexture { get; set; }
        public AssetPath RoughnessTexture { get; set; }
        public AssetPath AOTexture { get; set; }
        public AssetPath DisplacementTexture { get; set; }
        /// <summary>
        /// Saving and loading .sbsar.spp files closely related to sbsar files
        /// .spp files can be nested
        /// </summary>
        public WorldCreator3.ThirdParty.SubstanceTextureSet SubstanceInfo { get; set; } = null;
        /// <summary>
        /// Sets the Texture through Path
        /// </summary>
        /// <param name="type"></param>
        /// <param name="path"></param>
        public void Set(ImportTextureType type, string path)
        {
            // The AssetPath is built before the switch, so it is created even for a type with no
            // matching case and then dropped.
            AssetPath p = new AssetPath(path);
            // A type with no matching case leaves every slot unchanged.
            switch (type)
            {
                case ImportTextureType.Albedo:
                    AlbedoTexture = p;
                    break;
                case ImportTextureType.Normal:
                    NormalTexture = p;
                    break;
                case ImportTextureType.Roughness:
                    RoughnessTexture = p;
                    break;
                case ImportTextureType.AmbientOcclusion:
                    AOTexture = p;
                    break;
                case ImportTextureType.Displacement:
                    DisplacementTexture = p;
                    break;
            }
        }
        /// <summary>
        /// Stores the given instance as is, so passing null clears that slot.
        /// </summary>
        public void Set(ImportTextureType type, AssetPath p)
        {
            switch (type)
            {
                case ImportTextureType.Albedo:
                    AlbedoTexture = p;
                    break;
                case ImportTextureType.Normal:
                    NormalTexture = p;
                    break;
                case ImportTextureType.Roughness:
                    RoughnessTexture = p;
                    break;
                case ImportTextureType.AmbientOcclusion:
                    AOTexture = p;
                    break;
                case ImportTextureType.Displacement:
                    DisplacementTexture = p;
                    break;
            }
        }
        /// <summary>
        /// Gets the AssetPath of a texture
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public string Get(ImportTextureType type)
        {
            // An unset slot yields null while an unhandled type yields an empty string, so callers
            // can see two different empty results.
            switch (type)
            {
                case ImportTextureType.Albedo:
                    return AlbedoTexture?.Path;
                case ImportTextureType.Normal:
                    return NormalTexture?.Path;
                case ImportTextureType.Roughness:
                    return RoughnessTexture?.Path;
                case ImportTextureType.AmbientOcclusion:
                    return AOTexture?.Path;
                case ImportTextureType.Displacement:
                    return DisplacementTexture?.Path;
                default:
                    return "";
            }
        }
        /// <summary>
        /// Returns the stored instance itself, or null for an unset slot or an unhandled type.
        /// </summary>
        public AssetPath GetAssetPath(ImportTextureType type)
        {
            switch (type)
            {
                case ImportTextureType.Albedo:
                    return AlbedoTexture;
                case ImportTextureType.Normal:
                    return NormalTexture;
                case ImportTextureType.Roughness:
                    return RoughnessTexture;
                case ImportTextureType.AmbientOcclusion:
                    return AOTexture;
                case ImportTextureType.Displacement:
                    return DisplacementTexture;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// Places these static methods in the toolbar container category, each shown as a hover hint
    /// control with an icon name.
    /// </summary>
    [Category("Toolbar", "ToolbarContainer", true, 0)]
    public static class Toolbar
    {
        [HoverHintControl("Home", null, "home-solid", true)]
        public static void Home()
        {
            // Opens the start menu on the first canvas only when no dialog is already active, so
            // dialogs do not stack.
            if (!WorldCreator.UIManager.IsDialogActive)
                WorldCreator.UIManager.Canvases[0].ShowDialog(new StartMenu(true, true));
                
        }
        [HoverHintControl("New", null, "New", true)]
        public static void New()
        {
            // The false argument is passed straight to NewProject, as Load passes false to
            // LoadDialog.
            WorldCreator.NewProject(false);
        }
        [HoverHintControl("Load", null, "Open", true)]
        public static void Load()
        {
            WorldCreator.LoadDialog(false);
        }
        [HoverHintControl("Save", null, "Save", true)]
        public static void Save()
        {
            WorldCreator.Save();
        }
        [HoverHintControl("SaveAs", null, "SaveAs", true)]
        public static void SaveAs()
        {
            WorldCreator.SaveAsDialog();
        }
        [HoverHintControl("Sync", null, "Sync", true)]
        public static void Sync()
        {
            // The file path is joined by plain concatenation, so GlobalUserDir needs a trailing
            // separator.
            WorldCreator.Properties.ExportSyncFile(User.GlobalUserDir + "sync.wcc2");
        }
        [HoverHintControl("Screenshot", null, "Screenshot", true)]
        public static void Screenshot()
        {
            WorldCreator.SceneView.MakeScreenshot();
        }
        [HoverHintControl("OpenScreenshotFolder", null, "OpenScreenshotFolder", true)]
        public static void OpenScreenshotFolder()
        {
            // The path ends in a backslash, so GetDirectoryName returns the folder itself without
            // the trailing separator; Explorer is then started on that folder, which is not
            // created here.
            string export = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments) + "\\WorldCreator2\\";
            System.Diagnostics.Process.Start("explorer.exe", System.IO.Path.GetDirectoryName(export));
        }
    }
}
