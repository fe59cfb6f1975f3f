/*
 * Holds the scene's lighting, camera, post-processing, cloud, water, atmosphere, terrain and
 * displacement settings. Their attributes declare slider, colour or toggle controls, value ranges,
 * menu categories, layout and the PropertyChangedType reported on edit. Most properties are plain
 * storage. The two sun angles have custom setters that notify WorldCreator when active biome
 * distributions depend on sun direction. SunDirection turns those angles into a vector, and
 * GetDisplacementValue combines the scene displacement switch with the active biome texture
 * properties to find the largest height scale.
 */
using System;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings.Attributes;
using SkiaSharp;       
using System.Numerics;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.UI;
using WorldCreator3.Settings.ChildControls;
using SettingsControls;
using Tuning;
using Controls.Ranges;

namespace WorldCreator3.Settings
{
    public class Scene
    {
        /// <summary>
        /// Spacing values that every Layout attribute in this class uses for paddingX and marginX;
        /// being const, they can appear in attribute arguments.
        /// </summary>
        public const float padding = 6;
        public const float margin = 8;

        /// <summary>
        /// Backing fields for the two sun angles, needed because their setters do more than store
        /// the value.
        /// </summary>
        float sunAngleHorizontal, sunAngleVertical;

        // Lighting

        [RangeSliderControl(0.0f, 1.0f, false, nameof(SunAngleHorizontal), PropertyChangedType.RenderSettingsChanged)]
        [Category("Lighting", "MenuCategory", order: 1)]
        [Layout(nameof(SunAngleHorizontal), LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, parent: "container", marginX: margin, paddingX: padding, Order = 2)]
        public float SunAngleHorizontal
        {
            // The slider declares 0 to 1 but the setter does not clamp; SunDirection reads this
            // value as a fraction of a full turn about the Y axis.
            get => sunAngleHorizontal; set
            {
                // Assigning the current value returns before any filter, gradient or texture
                // change is raised.
                if (sunAngleHorizontal == value) return;
                // The three checks are independent: a sun-direction distribution active in
                // filters, gradients and textures raises all three change kinds, while one active
                // only in textures raises only TextureDistributionChanged.
                if (WorldCreator.Properties.BiomeSettings.HasActiveFilterDistributionType(typeof(SunDirectionDistribution))) WorldCreator.Change(PropertyChangedType.FilterChanged);
                if (WorldCreator.Properties.BiomeSettings.HasActiveGradientDistributionType(typeof(SunDirectionDistribution))) WorldCreator.Change(PropertyChangedType.GradientChanged);
                if (WorldCreator.Properties.BiomeSettings.HasActiveTextureDistributionType(typeof(SunDirectionDistribution))) WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);

                // The field is assigned after the Change calls, so code that reads
                // SunAngleHorizontal synchronously during those calls still gets the old angle.
                sunAngleHorizontal = value;
            }
        }
        [RangeSliderControl(0.0f, 1.0f, false, nameof(SunAngleVertical), PropertyChangedType.RenderSettingsChanged)]
        public float SunAngleVertical { get => sunAngleVertical; set {
                // Like the horizontal angle, this raises filter, gradient and texture changes,
                // since SunDirection depends on it.
                if (sunAngleVertical == value) return;
                if (WorldCreator.Properties.BiomeSettings.HasActiveFilterDistributionType(typeof(SunDirectionDistribution))) WorldCreator.Change(PropertyChangedType.FilterChanged);
                if (WorldCreator.Properties.BiomeSettings.HasActiveGradientDistributionType(typeof(SunDirectionDistribution))) WorldCreator.Change(PropertyChangedType.GradientChanged);
                if (WorldCreator.Properties.BiomeSettings.HasActiveTextureDistributionType(typeof(SunDirectionDistribution))) WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
                sunAngleVertical = value;
            } }
        public float SunSize { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(ShadowSoftness), PropertyChangedType.RenderSettingsChanged)]
        public float ShadowSoftness { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(SunStrength), PropertyChangedType.RenderSettingsChanged)]
        public float SunStrength { get; set; }
        /// <summary>
        /// Starts from +X and rotates about Z by SunAngleVertical × 0.25 × 2π, so the vertical
        /// range 0 to 1 covers only a quarter turn. It then rotates about Y by SunAngleHorizontal ×
        /// 2π, a full turn; System.Numerics uses row vectors, so the Z rotation in the product is
        /// applied first. For example, vertical 1 turns +X into (0, 1, 0), which the Y rotation
        /// leaves unchanged whatever the horizontal angle. Vertical 0 keeps the vector in the XZ
        /// plane, and horizontal 0.25 then swings it onto the Z axis. The vector is recomputed on
        /// every read.
        /// </summary>
        public Vector3 SunDirection => Vector3.TransformNormal(Vector3.UnitX, Matrix4x4.CreateFromAxisAngle(Vector3.UnitZ, (SunAngleVertical * 0.25f) * MathF.PI*2f) * Matrix4x4.CreateFromAxisAngle(Vector3.UnitY, SunAngleHorizontal * MathF.PI * 2f));
        [RangeSliderControl(0.0f, 1f, false, nameof(SkyStrength), PropertyChangedType.RenderSettingsChanged)]
        public float SkyStrength { get; set; }
        [RangeSliderControl(0, 100, false, nameof(MaxLightBounces), PropertyChangedType.RenderSettingsChanged)]
        public int MaxLightBounces { get; set; }
        /// <summary>
        /// Gives a positional PropertyChangedType.Nothing and a named PropertyChangedType of
        /// RenderSettingsChanged; QuickSettingsBar.ShowBiomes writes this property and raises
        /// RenderSettingsChanged itself.
        /// </summary>
        [MemberNameControl(nameof(ShowBiomes), PropertyChangedType.Nothing, PropertyChangedType = PropertyChangedType.RenderSettingsChanged)]
        [UIIgnore]
        public bool ShowBiomes { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(ProgressiveSpeed), PropertyChangedType.RenderSettingsChanged)]
        [UIIgnore]
        public float ProgressiveSpeed { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(PixelThreshold), PropertyChangedType.RenderSettingsChanged)]
        [UIIgnore]
        public float PixelThreshold { get; set; }


        // FastRender Settings
        [ChildControl(nameof(BackgroundColor), PropertyChangedType.RenderSettingsChanged, true)]
        [Category("FastRender", "MenuCategory", order: 1)]
        [Layout(nameof(BackgroundColor), LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, parent: "container", marginX: margin, paddingX: padding, Order = 2)]
        public SKColor BackgroundColor { get; set; }
        [ChildControl(nameof(GridColor), PropertyChangedType.RenderSettingsChanged, true)]
        public SKColor GridColor { get; set; }

        // Camera
        [Layout(nameof(FieldOfView), LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, parent: "container", marginX: margin, paddingX: padding, Order = 2)]
        [Category("Camera", "MenuCategory", order: 1)]
        [RangeSliderControl(1.0f, 180f, false, nameof(FieldOfView), PropertyChangedType.RenderSettingsChanged)]
        public float FieldOfView { get; set; } = 90;
        /// <summary>
        /// Carries no control attribute; QuickSettingsBar.Dof reads and writes it and raises
        /// RenderSettingsChanged after setting it.
        /// </summary>
        public bool DofEnabled { get; set; }
        [RangeSliderControl(0.0f, 2048f, false, nameof(FocalDistance), PropertyChangedType.RenderSettingsChanged)]
        public float FocalDistance { get; set; }
        [RangeSliderControl(0.0f, 10f, false, nameof(ApertureRadius), PropertyChangedType.RenderSettingsChanged)]
        public float ApertureRadius { get; set; }
        /// <summary>
        /// Exposure through BloomSamples all report PropertyChangedType.Nothing, unlike the camera
        /// settings above, which report RenderSettingsChanged.
        /// </summary>
        [RangeSliderControl(0.0f, 2f, false, nameof(Exposure), PropertyChangedType.Nothing)]
        public float Exposure { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(Vignette), PropertyChangedType.Nothing)]
        public float Vignette { get; set; }

        [RangeSliderControl(0.0f, 2f, false, nameof(Brightness), PropertyChangedType.Nothing)]
        public float Brightness { get; set; }
        [RangeSliderControl(0.0f, 2f, false, nameof(Contrast), PropertyChangedType.Nothing)]
        public float Contrast { get; set; }
        [RangeSliderControl(0.0f, 2f, false, nameof(Saturation), PropertyChangedType.Nothing)]
        public float Saturation { get; set; }

        [MemberNameControl(nameof(Bloom), PropertyChangedType.Nothing)]
        public bool Bloom { get; set; }
        [RangeSliderControl(0.0f, 3f, false, nameof(BloomStart), PropertyChangedType.Nothing)]
        public float BloomStart { get; set; }
        [RangeSliderControl(0.0f, 5f, false, nameof(BloomStrength), PropertyChangedType.Nothing)]
        public float BloomStrength { get; set; }
        [RangeSliderControl(2.0f, 150f, false, nameof(BloomSamples), PropertyChangedType.Nothing)]
        public float BloomSamples { get; set; }


        // Clouds
        [Category("Clouds", "MenuCategory", order: 1)]
        [Layout(nameof(CloudsEnabled), LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, parent: "container", marginX: margin, paddingX: padding, Order = 2)]
        public bool CloudsEnabled { get; set; }
        [ChildControl(nameof(CloudColor), PropertyChangedType.RenderSettingsChanged, true)]
        public SKColor CloudColor { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(CloudQuality), PropertyChangedType.RenderSettingsChanged)]
        public float CloudQuality { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(CloudScattering), PropertyChangedType.RenderSettingsChanged)]
        public float CloudScattering { get; set; }
        [RangeSliderControl(0.0f, 2.0f, false, nameof(CloudCoverage), PropertyChangedType.RenderSettingsChanged)]
        public float CloudCoverage { get; set; }
        [RangeSliderControl(0.0f, 6f, false, nameof(CloudDensity), PropertyChangedType.RenderSettingsChanged)]
        public float CloudDensity { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(CloudScale), PropertyChangedType.RenderSettingsChanged)]
        public float CloudScale { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(CloudDetailScale), PropertyChangedType.RenderSettingsChanged)]
        public float CloudDetailScale { get; set; }
        [RangeSliderControl(0.0f, 2f, false, nameof(CloudHeight), PropertyChangedType.RenderSettingsChanged)]
        public float CloudHeight { get; set; }
        [RangeSliderControl(-1.0f, 1f, false, nameof(CloudHeightOffset), PropertyChangedType.RenderSettingsChanged)]
        public float CloudHeightOffset { get; set; }
        [RangeSliderControl(0.0f, 4f, false, nameof(CloudBorder), PropertyChangedType.RenderSettingsChanged)]
        public float CloudBorder { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(CloudAtmosphere), PropertyChangedType.RenderSettingsChanged)]
        public float CloudAtmosphere { get; set; }
        [RangeSliderControl(0.0f, 3f, false, nameof(CloudAtmosphereHeight), PropertyChangedType.RenderSettingsChanged)]
        public float CloudAtmosphereHeight { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(CloudSkylightFactor), PropertyChangedType.RenderSettingsChanged)]
        public float CloudSkylightFactor { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(CloudWeatherScale), PropertyChangedType.RenderSettingsChanged)]
        public float CloudWeatherScale { get; set; }
        [RangeSliderControl(-5f, 5f, false, nameof(CloudOffsetX), PropertyChangedType.RenderSettingsChanged)]
        public float CloudOffsetX { get; set; }
        [RangeSliderControl(-5f, 5f, false, nameof(CloudOffsetZ), PropertyChangedType.RenderSettingsChanged)]
        public float CloudOffsetZ { get; set; }

        // Water
        [Layout(nameof(WaterEnabled), LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, parent: "container", marginX: margin, paddingX: padding, Order = 2)]
        [Category("Water", "MenuCategory", order: 1)]
        public bool WaterEnabled { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(WaterHeight), PropertyChangedType.RenderSettingsChanged)]
        public float WaterHeight { get; set; }
        /// <summary>
        /// Declares BaseShapeChanged rather than RenderSettingsChanged like WaterHeight, with a
        /// range centred on zero from -0.5 to 0.5.
        /// </summary>
        [RangeSliderControl(-0.5f, 0.5f, false, nameof(WaterOffset), PropertyChangedType.BaseShapeChanged)]
        public float WaterOffset { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(WaterClarity), PropertyChangedType.RenderSettingsChanged)]
        public float WaterClarity { get; set; }
        [ChildControl(nameof(WaterColor), PropertyChangedType.RenderSettingsChanged, true)]
        public SKColor WaterColor { get; set; }
        [MemberNameControl(nameof(WaterFoam), PropertyChangedType.RenderSettingsChanged)]
        public bool WaterFoam { get; set; }
        /// <summary>
        /// A RangeF edited through RangeControl with declared bounds -1 to 1, instead of a single
        /// slider value.
        /// </summary>
        [RangeControl(-1.0f, 1.0f, nameof(WaterFoamRange), PropertyChangedType.RenderSettingsChanged, false)]
        public RangeF WaterFoamRange { get; set; }

        // Atmosphere
        [RangeSliderControl(0.0f, 1f, false, nameof(AtmosphereStrength), PropertyChangedType.BaseShapeChanged)]
        [Category("Atmosphere", "MenuCategory", order: 1)]
        [Layout(nameof(AtmosphereStrength), LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, parent: "container", marginX: margin, paddingX: padding, Order = 2)]
        public float AtmosphereStrength { get; set; }
        /// <summary>
        /// Lower bound 0.01 rather than 0, so the declared range excludes a zero scale; this and
        /// AtmosphereStrength report BaseShapeChanged, while AtmosphereHeight below reports
        /// RenderSettingsChanged.
        /// </summary>
        [RangeSliderControl(0.01f, 2f, false, nameof(AtmosphereScale), PropertyChangedType.BaseShapeChanged)]
        public float AtmosphereScale { get; set; }
        [RangeSliderControl(0.0f, 10f, false, nameof(AtmosphereHeight), PropertyChangedType.RenderSettingsChanged)]
        public float AtmosphereHeight { get; set; }
        /// <summary>
        /// QuickSettingsBar.ClampAtmo toggles this and raises RenderSettingsChanged after writing
        /// it.
        /// </summary>
        [MemberNameControl(nameof(ClampAtmosphereColor), PropertyChangedType.RenderSettingsChanged)]
        public bool ClampAtmosphereColor { get; set; }

        // Terrain

        [RangeSliderControl(0.0f, 1f, false, nameof(SoilHeight), PropertyChangedType.BaseShapeChanged)]
        [Category("Terrain", "MenuCategory", order: 1)]
        [Layout(nameof(SoilHeight), LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, parent: "container", marginX: margin, paddingX: padding, Order = 2)]
        public float SoilHeight { get; set; }
        [ChildControl(nameof(SoilColor), PropertyChangedType.RenderSettingsChanged, true)]
        public SKColor SoilColor { get; set; }
        [MemberNameControl(nameof(GroundPlate), PropertyChangedType.RenderSettingsChanged)]
        public bool GroundPlate { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(GroundPlateOffset), PropertyChangedType.RenderSettingsChanged)]
        public float GroundPlateOffset { get; set; }
        [ChildControl(nameof(GroundPlateColor), PropertyChangedType.RenderSettingsChanged, true)]
        public SKColor GroundPlateColor { get; set; }

        // Textures
        [RangeSliderControl(-5.0f, 5.0f, false, nameof(MipBias), PropertyChangedType.TextureSettingsChanged)]
        public float MipBias { get; set; }

        // Displacement
        [Category("Displacement", "MenuCategory", order: 1)]
        [MemberNameControl(nameof(DisplacementEnabled), PropertyChangedType.TextureSettingsChanged)]
        [Layout(nameof(DisplacementEnabled), LayoutMode.Fill, LayoutMode.Shrink, LayoutDirection.Vertical, parent: "container", marginX: margin, paddingX: padding, Order = 2)]
        public bool DisplacementEnabled { get; set; }
        [RangeSliderControl(0.0f, 2f, false, nameof(MaxDisplacementDistance), PropertyChangedType.TextureSettingsChanged)]
        public float MaxDisplacementDistance { get; set; }
        [RangeSliderControl(0.0f, 1f, false, nameof(DisplacementQuality), PropertyChangedType.TextureSettingsChanged)]
        public float DisplacementQuality { get; set; }
        [RangeSliderControl(0, 100, false, nameof(MaxDisplacementBounces), PropertyChangedType.TextureSettingsChanged)]
        public int MaxDisplacementBounces { get; set; }
        [UIIgnore, RangeSliderControl(0.0f, 1f, false, nameof(TextureDisplacementBlending), PropertyChangedType.TextureSettingsChanged)]
        public float TextureDisplacementBlending { get; set; }

        /// <summary>
        /// Returns the largest HeightScale among active texture properties whose own settings
        /// enable displacement, or 0 when scene-wide displacement is off.
        /// </summary>
        public float GetDisplacementValue()
        {
            // The scene-wide switch returns before the biome settings are queried at all.
            if (!DisplacementEnabled) return 0;
            // Starting at 0 means no active textures, or none with displacement enabled, yields 0,
            // and a negative height scale never replaces it; for example, enabled scales 0.3 and
            // 0.8 with a disabled 1.5 give 0.8.
            var max = 0f;
            foreach (var p in WorldCreator.Properties.BiomeSettings.GetActiveTextureProperties())
            {
                // Only Item1 of each tuple is read, and textures whose own displacement is off are
                // skipped before their HeightScale is considered.
                if (!p.Item1.Settings.DisplacementEnabled) continue;
                max = Math.Max(p.Item1.Settings.HeightScale, max);
            }
            return max;
        }
    }
}
