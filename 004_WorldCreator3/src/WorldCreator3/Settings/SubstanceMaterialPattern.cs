/*
 * Works out which material channel (albedo, normal, ambient occlusion, roughness or displacement)
 * a texture identifier belongs to, using a comma-separated list of names for each channel. Each
 * property setter marks the lookup table dirty only when its value really changes. Get rebuilds
 * the table lazily on the next call and then does a case-insensitive lookup. Rebuild reads the
 * channels through GetStrings, so the order that GetStrings yields them decides which channel
 * keeps a name that appears in more than one list.
 */
using System;
using System.Collections.Generic;
using Controls.SettingRows;
namespace WorldCreator3.Settings;

public class SubstanceMaterialPattern
{
    private string albedo;
    private string normal;
    private string ambientocclusion;
    private string roughness;
    private string displacement;
    private readonly Dictionary<string, SubstanceMaterialType> names;
    private bool dirty;

    [Setting("Albedo", false)]
    public string Albedo
    {
        get => albedo;
        // Assigning the same string again leaves dirty unchanged, so the cached table is kept.
        set { if (albedo != value) dirty = true; albedo = value; }
    }

    [Setting("Normal", false)]
    public string Normal
    {
        get => normal;
        set { if (normal != value) dirty = true; normal = value; }
    }

    [Setting("AmbientOcclusion", false)]
    public string AmbientOcclusion
    {
        get => ambientocclusion;
        set { if (ambientocclusion != value) dirty = true; ambientocclusion = value; }
    }

    [Setting("Roughness", false)]
    public string Roughness
    {
        get => roughness;
        set { if (roughness != value) dirty = true; roughness = value; }
    }

    [Setting("Displacement", false)]
    public string Displacement
    {
        get => displacement;
        set { if (displacement != value) dirty = true; displacement = value; }
    }

    private void Rebuild()
    {
        names.Clear();
        foreach ((SubstanceMaterialType type, string value) in this.GetStrings())
        {
            // A null list is skipped. Blank entries are dropped and the rest are trimmed, so "_A,
            // ,_B " gives "_A" and "_B".
            string[] array = value?.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            if (array is not null)
            {
                for (int i = 0; i < array.Length; i++)
                {
                    string key = array[i].ToLower();
                    // Keys are stored in lower case. If a name is listed twice, the first channel
                    // in GetStrings order keeps it; for example, "_map" in both Albedo and Normal
                    // maps to Albedo.
                    if (!names.ContainsKey(key))
                        names.Add(key, type);
                }
            }
        }
        dirty = false;
    }

    public SubstanceMaterialType Get(string identifier)
    {
        if (dirty)
            Rebuild();

        // The identifier is trimmed and lowercased to match the stored keys. A null identifier
        // throws here.
        if (names.TryGetValue(identifier.Trim().ToLower(), out var result))
            return result;

        return SubstanceMaterialType.None;
    }

    public IEnumerable<(SubstanceMaterialType, string)> GetStrings()
    {
        yield return (SubstanceMaterialType.Albedo, Albedo);
        yield return (SubstanceMaterialType.Normal, Normal);
        yield return (SubstanceMaterialType.AmbientOcclusion, AmbientOcclusion);
        yield return (SubstanceMaterialType.Roughness, Roughness);
        yield return (SubstanceMaterialType.Displacement, Displacement);
    }

    public enum SubstanceMaterialType
    {
        Albedo,
        Roughness,
        Normal,
        AmbientOcclusion,
        Displacement,
        /// <summary>
        /// Returned by Get for any identifier that no list contains.
        /// </summary>
        None = -1,
    }

    public SubstanceMaterialPattern()
    {
        albedo = "_BaseColor";
        normal = "_NormalMap";
        ambientocclusion = "_AmbientOcclusionMap";
        roughness = "_RoughnessMap";
        displacement = "_HeightMap";
        names = new();
        // Starting dirty makes the first Get call build the table from these defaults.
        dirty = true;
    }
}
