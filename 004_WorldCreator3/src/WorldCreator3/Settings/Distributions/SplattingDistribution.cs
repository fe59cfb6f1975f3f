/*
 * Distribution property that emits one call to splatting, passing the name GetFieldName returns
 * for each setting plus a numbered texture identifier, and supplies that texture through
 * GetTextures. The two parts are separate: GetLogic only names the texture slot, while GetTextures
 * loads the asset from Texture. TextureCount, fixed at 1, is the count given to GetTextureIndex
 * when the slot is picked.
 */
namespace WorldCreator3.Settings.Distributions;

using System.Collections.Generic;
using Veldrid;
using Annotations;
using Controls.Ranges;
using Controls.Sections;
using SettingsControls;
using Tuning;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings.AddedControls;
using WorldCreator3.Util;

[Label("splattingdistribution")]
public class SplattingDistribution : DistributionProperty, SeedContracts.IDistributionData
{
    [SeparatorControl("Seed", PropertyChangedType.Dynamic)]
    public uint Seed { get; set; }

    [RangeSliderControl(1f, 1000f, false, "GridSize", PropertyChangedType.Dynamic)]
    public int GridSize { get; set; } = 100;

    [RangeSliderControl(1f, 32f, false, "Layers", PropertyChangedType.Dynamic)]
    public int Layers { get; set; } = 2;

    [RangeControl(1f, 32f, "LayerScaleRange", PropertyChangedType.Dynamic, false)]
    public RangeF LayerScaleRange { get; set; }

    [RangeControl(0f, 1f, "SizeRange", PropertyChangedType.Dynamic, false)]
    public RangeF SizeRange { get; set; }

    [RangeSliderControl(0f, 1f, false, "PositionOffset", PropertyChangedType.Dynamic)]
    public float PositionOffset { get; set; } = 0.8f;

    [MemberNameControl("UseTerrainDirection", PropertyChangedType.Dynamic)]
    public bool UseTerrainDirection { get; set; } = true;

    [RangeControl(0f, 1f, "ValueRange", PropertyChangedType.Dynamic, false)]
    public RangeF ValueRange { get; set; }

    [RangeSliderControl(0f, 1f, false, "SplatProbability", PropertyChangedType.Dynamic)]
    public float SplatProbability { get; set; } = 0.8f;

    [AddedControl("Texture", PropertyChangedType.Dynamic)]
    public AssetPath Texture { get; set; }

    public override string GetLogic()
    {
        string seed = GetFieldName("seed");
        string gridSize = GetFieldName("gridSize");
        string layers = GetFieldName("layers");
        string layerScaleRange = GetFieldName("layerScaleRange");
        string sizeRange = GetFieldName("sizeRange");
        string positionOffset = GetFieldName("positionOffset");
        string useDirectionPath = GetFieldName("useDirectionPath");
        string valueRange = GetFieldName("valueRange");
        string splatProbability = GetFieldName("splatProbability");
        // Offset 0 with TextureCount 1 names a single slot; the returned index becomes the suffix,
        // so an index of 3 produces the identifier Texture3 in the call.
        int texIndex = GetTextureIndex(0, TextureCount);

        // The argument order is set by this string, not by the order of the properties above:
        // useDirectionPath and positionOffset come before gridSize. Any change must keep this
        // order in line with the splatting function it calls.
        return $"id=splatting({seed},{useDirectionPath},{positionOffset},{layerScaleRange},\n" +
               $"{gridSize},{layers},{sizeRange},Texture{texIndex},\n" +
               $"{splatProbability},{valueRange});\n";
    }

    /// <summary>
    /// Lazy iterator that yields nothing when Texture is null or no texture results, and otherwise
    /// the one loaded texture. It calls WaitForLoad before GetTexture, so enumerating it can wait
    /// on the load.
    /// </summary>
    public IEnumerable<Veldrid.Texture> GetTextures()
    {
        if (Texture == null)
            yield break;
        var tex = WorldCreator.ContentManager.GetTexture(Texture, false, true, PropertyChangedType.TextureSettingsChanged);
        tex?.WaitForLoad();
        var texture = tex?.GetTexture();
        if (texture != null)
            yield return texture;
    }

    public int TextureCount => 1;
}
