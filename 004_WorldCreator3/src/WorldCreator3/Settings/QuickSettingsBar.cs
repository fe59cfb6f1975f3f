/*
 * Toolbar toggles and actions are exposed as attribute-tagged members of one class. Each property
 * forwards its get and set to shared state on WorldCreator: the scene view, the user settings or
 * the scene properties. Some setters call WorldCreator.Change themselves, while others only
 * declare a PropertyChangedType in their attribute. Get hands out one lazily created instance, and
 * because the forwarded properties read global state, any instance shows the same values except
 * for GpuInfo.
 */
using SettingsAttributes;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.HoverControls;

namespace WorldCreator3.Settings
{
    [Category("Toolbar", "ToolbarContainer")]
    public class QuickSettingsBar
    {
        /// <summary>
        /// Backing field for Get; stays null until the first call to Get creates the shared
        /// instance.
        /// </summary>
        static QuickSettingsBar instance;

        /// <summary>
        /// Static, and its change kind is declared only in the attribute rather than raised in the
        /// setter; the value lives on the scene view, not in the user or scene settings.
        /// </summary>
        [ButtonControl("FastRender", "fastrender", PropertyChangedType = PropertyChangedType.RenderSettingsChanged)]
        public static bool FastRender
        {
            get => WorldCreator.SceneView.FastRender;
            set => WorldCreator.SceneView.FastRender = value;
        }


        [HoverHintControl("Focus", null, "focus", true)]
        public static void Focus()
        {
            // Resets the scene camera; being static, it needs no instance of this class.
            WorldCreator.SceneView.Camera.Reset();
        }


        /// <summary>
        /// No PropertyChangedType in the attribute and no Change call in the setter, so toggling
        /// this only stores the flag on the user settings.
        /// </summary>
        [ButtonControl("RealtimeGenerator", "realtimegenerator")]
        public bool RealtimeGenerator
        {
            get => WorldCreator.User.RealtimeGenerator;
            set => WorldCreator.User.RealtimeGenerator = value;
        }
        [ButtonControl("ShowHeatmap", "heatmap", PropertyChangedType = PropertyChangedType.HeatmapChanged)]
        public bool ShowHeatmap
        {
            get => WorldCreator.User.ShowHeatmap;
            set => WorldCreator.User.ShowHeatmap = value;
        }
        [ButtonControl("ShowTopo", "topomap", PropertyChangedType = PropertyChangedType.RenderSettingsChanged)]
        public bool ShowTopo
        {
            get => WorldCreator.User.ShowTopo;
            set => WorldCreator.User.ShowTopo = value;
        }
        /// <summary>
        /// The two change kinds are combined with a bitwise OR, so this toggle is tagged with both
        /// texture distribution and gradient changes.
        /// </summary>
        [ButtonControl("GenerateMaterials", "Materials", PropertyChangedType = PropertyChangedType.TextureDistributionChanged | PropertyChangedType.GradientChanged)]
        public bool GenerateMaterials
        {
            get => WorldCreator.User.GenerateMaterials;
            set => WorldCreator.User.GenerateMaterials = value;
        }

        [ButtonControl("GenerateFilters", "Filters", PropertyChangedType = PropertyChangedType.FilterChanged)]
        public bool GenerateFilters
        {
            get => WorldCreator.User.GenerateFilters;
            set => WorldCreator.User.GenerateFilters = value;
        }

        [ButtonControl("FilterLivePreview", "livepreview")]
        public bool FilterLivePreview
        {
            get => WorldCreator.User.FilterLivePreview;
            set => WorldCreator.User.FilterLivePreview = value;
        }

        [ButtonControl("Bloom", "bloom")]
        public bool Bloom
        {
            get => WorldCreator.Properties.Scene.Bloom;
            set
            {
                WorldCreator.Properties.Scene.Bloom = value;
                // The scene property is written before Change runs, so the new value is already
                // stored when the notification fires; Sun, Clouds, Water, Dof, ShowBiomes and
                // ClampAtmo keep the same order.
                WorldCreator.Change(PropertyChangedType.RenderSettingsChanged);
            }
        }
        [ButtonControl("Sun", "sun")]
        public bool Sun
        {
            get => WorldCreator.User.SunEnabled;
            set
            {
                WorldCreator.User.SunEnabled = value;
                WorldCreator.Change(PropertyChangedType.RenderSettingsChanged);
            }
        }
        [ButtonControl("Clouds", "clouds")]
        public bool Clouds
        {
            get => WorldCreator.Properties.Scene.CloudsEnabled;
            set
            {
                WorldCreator.Properties.Scene.CloudsEnabled = value;
                WorldCreator.Change(PropertyChangedType.RenderSettingsChanged);
            }
        }
        [ButtonControl("Water", "water")]
        public bool Water
        {
            get => WorldCreator.Properties.Scene.WaterEnabled;
            set
            {
                WorldCreator.Properties.Scene.WaterEnabled = value;
                WorldCreator.Change(PropertyChangedType.RenderSettingsChanged);
            }
        }
        [ButtonControl("Dof", "dof")]
        public bool Dof
        {
            get => WorldCreator.Properties.Scene.DofEnabled;
            set
            {
                WorldCreator.Properties.Scene.DofEnabled = value;
                WorldCreator.Change(PropertyChangedType.RenderSettingsChanged);
            }
        }
        [ButtonControl("ShowBiomes", "Biomes")]
        public bool ShowBiomes
        {
            get => WorldCreator.Properties.Scene.ShowBiomes;
            set
            {
                // Forwards to Scene.ShowBiomes, which Scene marks with UIIgnore.
                WorldCreator.Properties.Scene.ShowBiomes = value;
                WorldCreator.Change(PropertyChangedType.RenderSettingsChanged);
            }
        }
        [ButtonControl("ClampAtmo", "athmosphereclamp")]
        public bool ClampAtmo
        {
            get => WorldCreator.Properties.Scene.ClampAtmosphereColor;
            set
            {
                WorldCreator.Properties.Scene.ClampAtmosphereColor = value;
                WorldCreator.Change(PropertyChangedType.RenderSettingsChanged);
            }
        }
        [ButtonControl("TransparentBackground", "transparentbackground")]
        public bool TransparentBackground
        {
            get => WorldCreator.User.TransparentBackground;
            set
            {
                // Unlike the neighbouring render toggles, this setter stores the flag without
                // calling WorldCreator.Change, and its attribute names no PropertyChangedType.
                WorldCreator.User.TransparentBackground = value;
            }
        }


        [HoverHintControl("OpenExportFolder", null, "Open", true)]
        public static void OpenExportFolder()
        {
            WorldCreator.Properties.Export.OpenExportFolder();
        }
        /// <summary>
        /// An auto-property whose value is kept per instance rather than on WorldCreator, so only
        /// the object returned by Get holds the value that other users of Get see.
        /// </summary>
        [ButtonControl("GpuInfo", "GPU_Info")]
        public bool GpuInfo { get; set; }
        /// <summary>
        /// Lazy singleton: the first call creates the instance and stores it in instance, and later
        /// calls return that same object.
        /// </summary>
        public static QuickSettingsBar Get => instance ?? (instance = new QuickSettingsBar());
    
        /// <summary>
        /// Public, so separate instances can still be created beside the one from Get; the
        /// forwarded properties behave the same on any of them.
        /// </summary>
        public QuickSettingsBar()
        {
        }
    }
}
