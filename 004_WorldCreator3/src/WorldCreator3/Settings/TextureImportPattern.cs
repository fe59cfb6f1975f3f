/*
 * Takes the path of one texture, finds the channel name pattern contained in its file name, cuts
 * that pattern out, and then looks for sibling files in the same folder. Each sibling is found by
 * inserting each channel's patterns at the same position and trying each supported extension. Each
 * pattern property holds comma-separated alternatives. A Gloss file is only used when no Roughness
 * file exists, and it is reported as Roughness.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Controls.SettingRows;
namespace WorldCreator3.Settings;

public class TextureImportPattern
{
    private string[] supportedExtensions;

    [Setting("Albedo", false)]
    public string Albedo { get; set; }

    [Setting("Normal", false)]
    public string Normal { get; set; }

    [Setting("AmbientOcclusion", false)]
    public string AmbientOcclusion { get; set; }

    [Setting("Roughness", false)]
    public string Roughness { get; set; }

    [Setting("Gloss", false)]
    public string Gloss { get; set; }

    [Setting("Displacement", false)]
    public string Displacement { get; set; }

    /// <summary>
    /// This order decides which channel's pattern is cut from the input name when several match.
    /// </summary>
    private IEnumerable<string> GetPatterns()
    {
        yield return Albedo;
        yield return Roughness;
        yield return Gloss;
        yield return Normal;
        yield return AmbientOcclusion;
        yield return Displacement;
    }

    public IEnumerable<(ImportTextureType type, string path)> GetExistingFiles(string path)
    {
        // A backslash is appended so that dir plus a file name forms a full path.
        string dir = Path.GetDirectoryName(path) + "\\";
        string file = Path.GetFileNameWithoutExtension(path);
        string remove = null;
        int index = 0;
        // Slot 0 is replaced with the input file's own extension, so siblings with that extension
        // are tried first.
        supportedExtensions[0] = Path.GetExtension(path);

        foreach (var p in GetPatterns())
        {
            var patt = p.Split(',', StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < patt.Length; i++)
            {
                var item = patt[i];
                // The match is case-insensitive and uses the last occurrence: "rock_Normal" with
                // "_normal" gives index 4 and remove "rock".
                index = file.LastIndexOf(item, StringComparison.InvariantCultureIgnoreCase);
                if (index >= 0)
                {
                    remove = file.Remove(index, item.Length);
                    break;
                }
            }
            if (remove is not null)
                break;
        }
        // If no pattern occurs in the name, nothing is yielded at all.
        if (remove is null)
            yield break;

        if (TryFindFile(Albedo, out string found))
            yield return (ImportTextureType.Albedo, found);
        if (TryFindFile(Normal, out found))
            yield return (ImportTextureType.Normal, found);
        if (TryFindFile(AmbientOcclusion, out found))
            yield return (ImportTextureType.AmbientOcclusion, found);
        if (TryFindFile(Displacement, out found))
            yield return (ImportTextureType.Displacement, found);

        // Roughness takes precedence; Gloss alternatives are tried only when no Roughness file
        // exists.
        if (TryFindFile(Roughness, out found))
            yield return (ImportTextureType.Roughness, found);
        else if (TryFindFile(Gloss, out found))
            yield return (ImportTextureType.Roughness, found);


        // Alternatives are tried in list order, each with every extension in turn, and the first
        // existing file wins.
        bool TryFindFile(string pattern, out string outPath)
        {
            foreach (var p in pattern.Split(',', StringSplitOptions.RemoveEmptyEntries))
            {
                // The new pattern goes back at the original position: "rock".Insert(4, "_AO")
                // gives "rock_AO".
                outPath = dir + remove.Insert(index, p);
                foreach (var ext in supportedExtensions)
                {
                    string ffile = outPath + ext;
                    if (File.Exists(ffile))
                    {
                        outPath = ffile;
                        return true;
                    }
                }
            }
            outPath = null;
            return false;
        }
    }
}
