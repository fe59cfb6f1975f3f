/*
 * Builds preset gradient distributions as trees of distribution nodes and effects, one preset per
 * subclass of GradientDistribution. The base constructor puts a FillDistribution root into the
 * shared protected field, and each preset constructor then adds a "ground" child and the nodes
 * beneath it. The slider and range properties do not store values of their own. They find a named
 * node with Find and read or write its parameters, so the names given in a constructor must match
 * the names those properties look up. GradientLayer marks which gradient layer a preset is meant
 * for. Custom exposes the whole tree for editing and JSON, while None leaves no tree at all.
 */
using System;
using System.Linq;
using System.Text.Json.Serialization;
using Controls.Ranges;
using Tuning;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.Distributions;

namespace WorldCreator3.Render.Gradient;

/// <summary>
/// Carries a GradientLayer value as metadata, applied to each preset class below.
/// </summary>
public class GradientLayerAttribute : Attribute
{
    public GradientLayer Layer { get; set; }
    public GradientLayerAttribute(GradientLayer layer)
    {
        Layer = layer;
    }
}

/// <summary>
/// Base for presets; owns the root of the distribution tree that subclasses fill in or replace.
/// </summary>
public abstract class GradientDistribution
{
    /// <summary>
    /// Root of the tree. Subclass constructors add children to it, replace it, or set it to null.
    /// </summary>
    protected DistributionProperty distribution;

    /// <summary>
    /// Returns the live root rather than a copy, so callers see later property changes; for
    /// NoneDistribution it returns null.
    /// </summary>
    public DistributionProperty GetDistribution() => distribution;

    protected GradientDistribution()
    {
        // Runs before every subclass constructor, so subclasses can start adding to this root at
        // once.
        distribution = new FillDistribution();
    }
}
[Name("Rocky")]
[GradientLayer(GradientLayer.Slope)]
public class RockDistribution : GradientDistribution
{
    /// <summary>
    /// Slope angle in degrees at which rock starts, bounded by the slider to 0–90.
    /// </summary>
    [RangeSliderControl(0f, 90f, false, "RockyAngle", PropertyChangedType.GradientChanged)]
    public float RockyAngle
    {
        // Reads the lower bound of the slope node named Constants.Slope, created in the
        // constructor.
        get => distribution.Find<SlopeDistribution>(Constants.Slope).SlopeRange.Min;
        set
        {
            var slopeDistr = distribution.Find<SlopeDistribution>(Constants.Slope);
            // The range is read into a local, changed, and assigned back as a whole to SlopeRange.
            var tmp = slopeDistr.SlopeRange;
            tmp.Min = value;
            // Places the smooth edge just below the hard edge, so the onset stays nearly sharp: a
            // value of 65 gives Min 65 and MinSmooth 64.999.
            tmp.MinSmooth = value - 0.001f;
            slopeDistr.SlopeRange = tmp;
        }
    }

    [RangeSliderControl(0f, 1f, false, "RockySmoothness", PropertyChangedType.GradientChanged)]
    public float RockySmoothness
    {
        // Controls the blur effect named "RockySmoothness" that the constructor attaches to the
        // slope node.
        get => distribution.Find<AngleBlurDistributionEffect>("RockySmoothness").Strength;
        set => distribution.Find<AngleBlurDistributionEffect>("RockySmoothness").Strength = value;
    }

    public RockDistribution() : base()
    {
        // Every node that follows hangs under this ground fill, not directly under the root.
        var ground = distribution.AddGet<FillDistribution>(new FillDistribution() { });

        // Default rock covers slopes of 65 to 90 degrees, with smooth bounds equal to the hard
        // bounds.
        var rockySlope = ground.AddGet<SlopeDistribution>(new SlopeDistribution()
        {
            SlopeRange = new SmoothRangeF(65f, 90f, 65f, 90f),
            Name = Constants.Slope
        });

        rockySlope.Effects.Add(new AngleBlurDistributionEffect() { Strength = 0.03f, Name = "RockySmoothness" });

        // Textured splatting for rock detail; only its effect list is kept, for the remap below.
        var rockyDetailEffects = ground.AddGet<SplattingDistribution>(new SplattingDistribution()
        {
            GridSize = 500,
            Layers = 10,
            LayerScaleRange = new RangeF(1f, 5f),
            SizeRange = new RangeF(0.5f, 1.0f),
            ValueRange = new RangeF(0.2f, 0.9f),
            Texture = new AssetPath(Constants.RocksMaterial)
        }).Effects;

        // Remaps the splat output into 0.5–1.
        rockyDetailEffects.Add(new RemapDistributionEffect() { Range = new RangeF(0.5f, 1f) });

        // Convex cavity term combined by addition at weight 0.6; it receives a noise child next.
        var rockyCavity = ground.AddGet<CavityDistribution>(new CavityDistribution() { Strength = 0.29f, StepSize = 0.02f, Type = CavityDistribution.CavityType.Convex, Weight = 0.6f, Operation = DistributionOperation.Add });

        // Perlin noise placed under the cavity node rather than under ground.
        rockyCavity.Add(new PerlinNoiseDistribution()
        {
            Strength = 1.29f,
            Scale = 0.02f,
            Octaves = 1,
        });
    }
}
[Name("Dirt")]
[GradientLayer(GradientLayer.Ground)]
public class DirtDistribution : GradientDistribution
{
    /// <summary>
    /// Dirt has no adjustable properties; its whole tree is fixed here.
    /// </summary>
    public DirtDistribution() : base()
    {
        var ground = distribution.AddGet<FillDistribution>(new FillDistribution() { });

        // Low-frequency single-octave noise; its effect list receives a distortion.
        var dirtNoise = ground.AddGet<PerlinNoiseDistribution>(new PerlinNoiseDistribution() { Scale = 0.01f, Octaves = 1 }).Effects;

        dirtNoise.Add(new DistortionDistributionEffect() { Distortion = 0.22f, DistortionScale = 0, DistortionOctaves = 6 });

        // Splatting added to the noise via the Add operation.
        var dirtEffects = ground.AddGet<SplattingDistribution>(new SplattingDistribution()
        {
            GridSize = 450,
            Layers = 16,
            LayerScaleRange = new RangeF(1, 6.6f),
            SizeRange = new RangeF(1, 1),
            ValueRange = new RangeF(0f, 1f),
            Texture = new AssetPath(Constants.RocksMaterial),
            Operation = DistributionOperation.Add
        }).Effects;

        // Remaps the splat contribution into 0–0.05, keeping it a faint addition on top of the
        // noise.
        dirtEffects.Add(new RemapDistributionEffect() { Range = new RangeF(0f, 0.05f) });

        // Roughness term added at weight 0.14; its effects receive a finer splatting below.
        var dirtRoughness = ground.AddGet<RoughnessDistribution>(new RoughnessDistribution() { Operation = DistributionOperation.Add, Weight = 0.14f, Strength = 1f, StepSize = 0.17f, RoughnessThreshold = 0f }).Effects;

        // Finer grid than before (1000 vs 450) with 32 layers.
        dirtRoughness.Add(new SplattingDistributionEffect()
        {
            GridSize = 1000,
            Layers = 32,
            LayerScaleRange = new RangeF(1f, 11f),
            PositionOffset = 0f,
            SizeRange = new RangeF(0.5f, 1f),
            ValueRange = new RangeF(0f, 1f),
            Texture = new AssetPath(Constants.RocksMaterial)
        });
    }
}
[GradientLayer(GradientLayer.Snow)]
[Name("Snow")]
public class SnowDistribution : GradientDistribution
{
    /// <summary>
    /// Height at which snow starts, between -300 and 500 on the slider.
    /// </summary>
    [RangeSliderControl(-300f, 500f, false, "SnowHeight", PropertyChangedType.GradientChanged)]
    public float SnowHeight
    {
        // Reads the lower bound of the height node named "Snow".
        get => distribution.Find<HeightDistribution>("Snow").HeightRange.Min;
        set
        {
            var heightDistr = distribution.Find<HeightDistribution>("Snow");
            var tmp = heightDistr.HeightRange;
            tmp.Min = value;
            // The setter always resets the smooth offset to 50 whatever it held before; the
            // constructor's 165/115 pair also differs by 50.
            tmp.MinSmoothOffset = 50f;
            heightDistr.HeightRange = tmp;
        }
    }

    [RangeSliderControl(0f, 1f, false, "SnowMeltingStrength", PropertyChangedType.GradientChanged)]
    public float SnowMeltingStrength
    {
        // Strength of the "SnowMelting" cavity, which removes snow.
        get => distribution.Find<CavityDistribution>("SnowMelting").Strength;
        set => distribution.Find<CavityDistribution>("SnowMelting").Strength = value;
    }

    [RangeSliderControl(0f, 1f, false, "SnowMeltingSize", PropertyChangedType.GradientChanged)]
    public float SnowMeltingSize
    {
        // SnowMeltingSize maps to the cavity's StepSize.
        get => distribution.Find<CavityDistribution>("SnowMelting").StepSize;
        set => distribution.Find<CavityDistribution>("SnowMelting").StepSize = value;
    }

    public SnowDistribution() : base()
    {
        var ground = distribution.AddGet<FillDistribution>(new FillDistribution());

        // Default snow band runs from height 165 up to 500.
        var snow = ground.AddGet<HeightDistribution>(new HeightDistribution()
        {
            HeightRange = new SmoothRangeF(165, 500, 115f, 500),
            Name = "Snow"
        });

        snow.Effects.Add(new DistortionDistributionEffect() { Distortion = 1f, DistortionScale = 2.76f, DistortionOctaves = 0 });
        snow.Effects.Add(new AngleBlurDistributionEffect() { Strength = 0.33f });
        // Final effect on the snow node, added after the distortion and the blur.
        snow.Effects.Add(new ClampDistributionEffect());

        // Subtract operation: convex areas lose snow.
        var cavity = ground.AddGet<CavityDistribution>(new CavityDistribution()
        {
            Name = "SnowMelting",
            Operation = DistributionOperation.Subtract,
            Strength = 0.5f,
            StepSize = 0.16f,
            Type = CavityDistribution.CavityType.Convex
        });

        // Flow effect with Direction -1 on the melting cavity, followed by a blur.
        cavity.Effects.Add(new SmallFlowDistributionEffect() { Strength = 0.23f, Direction = -1f });
        cavity.Effects.Add(new AngleBlurDistributionEffect() { Strength = 0.25f });
    }
}
[GradientLayer(GradientLayer.Sediment)]
[Name("Sediment")]
public class SedimentDistribution : GradientDistribution
{
    [RangeSliderControl(0f, 1f, false, "SedimentAmount", PropertyChangedType.GradientChanged)]
    public float SedimentAmount
    {
        // SedimentAmount and SedimentThickness drive Strength and StepSize of the cavity named
        // "Sediment".
        get => distribution.Find<CavityDistribution>("Sediment").Strength;
        set => distribution.Find<CavityDistribution>("Sediment").Strength = value;
    }

    [RangeSliderControl(0f, 1f, false, "SedimentThickness", PropertyChangedType.GradientChanged)]
    public float SedimentThickness
    {
        get => distribution.Find<CavityDistribution>("Sediment").StepSize;
        set => distribution.Find<CavityDistribution>("Sediment").StepSize = value;
    }

    public SedimentDistribution() : base()
    {
        var ground = distribution.AddGet<FillDistribution>(new FillDistribution());

        // Flow and blur apply to the ground node itself, ahead of its children.
        ground.Effects.Add(new SimpleFlowDistributionEffect() { Strength = 0.2f, Direction = -1f, Mode = 0.01f });
        ground.Effects.Add(new AngleBlurDistributionEffect() { Strength = 0.15f });

        // Concave cavity, the counterpart of the convex cavities used by the rock and snow
        // presets.
        var sediment = ground.AddGet<CavityDistribution>(new CavityDistribution() { StepSize = 0.07f, Strength = 0.16f, Type = CavityDistribution.CavityType.Concave, Name = "Sediment" });

        // A slope node subtracted inside the sediment cavity; its range spans 0–15 hard and 0–90
        // smooth.
        sediment.Add(new SlopeDistribution() { Operation = DistributionOperation.Subtract, SlopeRange = new SmoothRangeF(0f, 15f, 0f, 90f) });
    }
}
[Name("Trees")]
[GradientLayer(GradientLayer.Vegetation)]
public class TreesDistribution : GradientDistribution
{
    [RangeSliderControl(0f, 1f, false, "VegetationAmount", PropertyChangedType.GradientChanged)]
    public float VegetationAmount
    {
        // Finds the splatting effect named Constants.Splatting on the vegetation node; the
        // probability sets how often splats appear.
        get => distribution.Find<SplattingDistributionEffect>(Constants.Splatting).SplatProbability;
        set => distribution.Find<SplattingDistributionEffect>(Constants.Splatting).SplatProbability = value;
    }

    [RangeSliderControl(0f, 2000f, false, "VegetationSize", PropertyChangedType.GradientChanged)]
    public int VegetationSize
    {
        // An int property behind a float slider, mapped to the splat grid size.
        get => distribution.Find<SplattingDistributionEffect>(Constants.Splatting).GridSize;
        set => distribution.Find<SplattingDistributionEffect>(Constants.Splatting).GridSize = value;
    }

    [RangeControl(0f, 90f, "VegetationSlope", PropertyChangedType.GradientChanged, false)]
    public RangeF VegetationSlope
    {
        // Exposes only the inner hard range; the smooth bounds are not shown.
        get => distribution.Find<SlopeDistribution>(Constants.Slope).SlopeRange.InnerRange;
        set
        {
            var slopeDistr = distribution.Find<SlopeDistribution>(Constants.Slope);
            var tmp = slopeDistr.SlopeRange;
            // Setting a range makes each smooth bound equal to its hard bound. For example, (10,
            // 30) yields Min = MinSmooth = 10 and Max = MaxSmooth = 30, which drops the
            // constructor's MinSmooth of -1.
            tmp.Min = tmp.MinSmooth = value.Min;
            tmp.Max = tmp.MaxSmooth = value.Max;
            slopeDistr.SlopeRange = tmp;
        }
    }

    [RangeControl(-500f, 500f, "VegetationHeightRange", PropertyChangedType.GradientChanged, false)]
    public RangeF VegetationHeightRange
    {
        // Same pattern as VegetationSlope, applied to the height node named Constants.Height.
        get => distribution.Find<HeightDistribution>(Constants.Height).HeightRange.InnerRange;
        set
        {
            var heightDistr = distribution.Find<HeightDistribution>(Constants.Height);
            var tmp = heightDistr.HeightRange;
            tmp.Min = tmp.MinSmooth = value.Min;
            tmp.Max = tmp.MaxSmooth = value.Max;
            heightDistr.HeightRange = tmp;
        }
    }

    [RangeSliderControl(0f, 1f, false, "VegetationCavityRemoval", PropertyChangedType.GradientChanged)]
    public float VegetationCavityRemoval
    {
        // Weight of the subtracted cavity node named "TreesFromPerlin".
        get => distribution.Find<DistributionProperty>("TreesFromPerlin").Weight;
        set => distribution.Find<DistributionProperty>("TreesFromPerlin").Weight = value;
    }

    [RangeSliderControl(0f, 1f, false, "VegetationNoiseRemoval", PropertyChangedType.GradientChanged)]
    public float VegetationNoiseRemoval
    {
        // Weight of the subtracted Perlin node named "TreesFromVegetation".
        get => distribution.Find<DistributionProperty>("TreesFromVegetation").Weight;
        set => distribution.Find<DistributionProperty>("TreesFromVegetation").Weight = value;
    }

    public TreesDistribution() : base()
    {
        var ground = distribution.AddGet<FillDistribution>(new FillDistribution() { });
        // A second fill nested under ground holds the whole vegetation subtree.
        var vegetation = ground.AddGet<FillDistribution>(new FillDistribution() { });

        // The splat pattern that property lookups reach by the name Constants.Splatting.
        vegetation.Effects.Add(new SplattingDistributionEffect()
        {
            Name = Constants.Splatting,
            GridSize = 600,
            Layers = 18,
            LayerScaleRange = new RangeF(1f, 2f),
            SizeRange = new RangeF(1f, 1f),
            PositionOffset = 1f,
            ValueRange = new RangeF(0.01f, 1f),
            SplatProbability = 0.5f,
            Texture = new AssetPath(Constants.RocksMaterial)
        });

        vegetation.Add(new SlopeDistribution() { SlopeRange = new SmoothRangeF(0f, 35, -1f, 35f), Name = Constants.Slope });
        // By default the height range spans the full -500 to 500, so height does not restrict
        // trees until it is narrowed.
        vegetation.Add(new HeightDistribution() { HeightRange = new SmoothRangeF(-500, 500, -500f, 500f), Name = Constants.Height });

        // Subtracted cavity at weight 0.5, distorted below.
        var perlinToTrees = vegetation.AddGet<CavityDistribution>(new CavityDistribution()
        {
            Operation = DistributionOperation.Subtract,
            StepSize = 0.25f,
            Strength = 1f,
            Weight = 0.5f,
            Name = "TreesFromPerlin"
        }).Effects;

        perlinToTrees.Add(new DistortionDistributionEffect() { Distortion = 0.3f, DistortionScale = 1.4f, DistortionOctaves = 2 });

        // Subtracted noise at weight 0.1, doubled by Strength 2.
        var vegetationToTrees = vegetation.AddGet<PerlinNoiseDistribution>(new PerlinNoiseDistribution()
        {
            Operation = DistributionOperation.Subtract,
            Strength = 2f,
            Scale = 0.01f,
            Octaves = 1,
            Weight = 0.1f,
            Name = "TreesFromVegetation"
        }).Effects;

        vegetationToTrees.Add(new DistortionDistributionEffect()
        {
            DistortionOctaves = 3,
            DistortionScale = 0.15f,
            Distortion = 0.62f
        });
    }
}
[GradientLayer(GradientLayer.All)]
[Name("Custom")]
public class CustomDistribution : GradientDistribution
{
    public CustomDistribution() : base()
    {
        // Replaces the root made by the base constructor with a new empty FillDistribution.
        distribution = new FillDistribution();
    }

    /// <summary>
    /// Hands out the root for editing and JSON serialization; setting it swaps in a whole new tree.
    /// </summary>
    [Distribution2.DistributionAttribute("Distribution", PropertyChangedType.GradientChanged), JsonInclude, UISkipInside]
    public DistributionProperty Distribution { get => distribution; set => distribution = value; }
}
[Name("None")]
[GradientLayer(GradientLayer.All)]
public class NoneDistribution : GradientDistribution
{
    public NoneDistribution() : base()
    {
        // Leaves the preset with no tree, so GetDistribution returns null.
        distribution = null;
    }
}
