/*
 * Builds a tree of preset folders from disk and from embedded assembly resources, and holds the
 * preset files inside them. UpdateFolders walks the disk recursively and rebuilds the disk-based
 * subfolders. It keeps any resource folders that InsertResourceDirectiory added, and UpdateFiles
 * creates one preset per matching file. Each preset is created through Activator from the
 * directory's Type, so that type needs a parameterless constructor. A preset gets either a
 * FileInfo via Set or a resource name via SetResource, and its subclass reads that source in Load
 * and releases it in Unload. Material presets are zip packages: Save writes one and Load unpacks
 * it into the temp folder.
 */
using Configuration;
using Newtonsoft.Json;
using SkiaSharp;
using System.Diagnostics;
using System.Drawing;
using System.IO.Compression;
using WorldCreator3.Util;
using WorldCreator3.Util.Platform;
using WorldCreator3.UI;
using Control = WorldCreator3.UI.Control;

namespace WorldCreator3.Settings;

public class PresetDirectory
{
    /// <summary>
    /// For resource folders this is a relative path built from the resource name, not a real
    /// folder; disk methods such as HasContent rely on it being set.
    /// </summary>
    public DirectoryInfo Info { get; set; }
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly List<PresetDirectory> dirs = new();
    /// <summary>
    /// Given without a leading dot: used as the search pattern in UpdateFiles and appended after a
    /// dot in GetFilePath.
    /// </summary>
    public string Extension { get; }
    /// <summary>
    /// Cast with 'as' when instantiated, so a type that is not a PresetFile gives null and throws
    /// at the following Set or SetResource call.
    /// </summary>
    public Type Type { get; }
    readonly List<PresetFile> files = new List<PresetFile>();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool isAssemblyResourceFolder;

    public bool IsAssemblyResourceFolder { get => isAssemblyResourceFolder; private set => isAssemblyResourceFolder = value; }

    public IEnumerable<PresetDirectory> Directories => dirs;
    public IEnumerable<PresetFile> Files => files;

    public PresetDirectory(Type type, string extension)
    {
        Type = type;
        Extension = extension;
    }

    /// <summary>
    /// Deletes the directory completly.
    /// </summary>
    public void Delete()
    {
        try
        {
            Info.Delete(true);
        }
        catch (Exception e)
        {
            Logger.Log("Failed to delete directory:", e, LogType.Error);
        }
    }

    /// <summary>
    /// This inserts an assembly ressource directory.
    /// </summary>
    public void InsertResourceDirectiory(string path)
    {
        // Groups resources by their first name segment after the prefix, so each distinct segment
        // gets exactly one child folder.
        var cfgDirs = new Dictionary<string, PresetDirectory>();
        var assmName = ResourceHelper.ToResourcePath(path) + ".";
        var resources = ResourceHelper.GetResources(path);
        foreach (var res in resources)
        {
            // Example with prefix "A.B.": "A.B.Desert.Sand.png" becomes "Desert.Sand.png", then is
            // cut at the first dot to "Desert"; a remainder without any dot makes Substring throw.
            var pathWithoutExtension = res.Replace(assmName, "");
            pathWithoutExtension = pathWithoutExtension.Substring(0, pathWithoutExtension.IndexOf('.'));
            if (!cfgDirs.TryGetValue(pathWithoutExtension, out var cfgDir))
            {
                cfgDir = new PresetDirectory(this.Type, Extension);
                cfgDir.IsAssemblyResourceFolder = true;
                cfgDir.Info = new DirectoryInfo(pathWithoutExtension);
                // Each new resource folder goes to index 0, so within one call they end up in
                // reverse order of first appearance, ahead of disk folders.
                dirs.Insert(0, cfgDir);
                cfgDirs.Add(pathWithoutExtension, cfgDir);
            }
            var cfg = Activator.CreateInstance(Type) as PresetFile;
            cfg!.SetResource(res);
            cfgDir.files.Add(cfg);
        }
    }

    /// <summary>
    /// Checks whether the directory contains any file.
    /// </summary>
    public bool HasContent()
    {
        // Counts only files directly in this folder, of any extension; subfolders are not counted.
        return Info.GetFiles().Length > 0;
    }

    /// <summary>
    /// Checks whether the directory can add a folder with a given name.
    /// </summary>
    public bool CanAddFolder(string folderName)
    {
        // Unlike CanAddFile there is no empty-name check; the result is only a valid-path test
        // plus a directory existence test.
        var maybeNewDirPath = Info.FullName + "/" + folderName;
        // check if folderName is a valid path
        if (!OS.IsValidPath(maybeNewDirPath)) return false;
        // check if there is an conflicting directory
        return !Directory.Exists(maybeNewDirPath);
    }

    /// <summary>
    /// Checks whether the directory can add a file with a given name.
    /// </summary>
    public bool CanAddFile(string fileName)
    {
        if (string.IsNullOrEmpty(fileName)) return false;
        // The extension is appended first, so the existence check is made against the final file
        // name.
        var maybeNewDirPath = GetFilePath(fileName);
        // check if newDir is a valid path
        if (!OS.IsValidPath(maybeNewDirPath)) return false;
        // check if there is an conflicting directory
        return !File.Exists(maybeNewDirPath);
    }

    /// <summary>
    /// Gets the filepath of a fileName.
    /// </summary>
    public string GetFilePath(string fileName)
    {
        // Example: FullName "/p/Grad", fileName "Sunset", Extension "png" gives
        // "/p/Grad/Sunset.png".
        return $"{Info.FullName}/{fileName}.{Extension}";
    }

    /// <summary>
    /// Checks whether the directory can be renamed to a given name.
    /// </summary>
    public bool CanRename(string newName)
    {
        // Resource folders have no disk folder that could be moved.
        if (IsAssemblyResourceFolder) return false;
        // The new name is resolved beside the current folder; with no parent the path becomes "/"
        // plus the name.
        var maybeNewDirPath = Info.Parent?.FullName + "/" + newName;
        // check if newDir is a valid path
        if (!OS.IsValidPath(maybeNewDirPath)) return false;
        // check if there is an conflicting directory
        return !Directory.Exists(maybeNewDirPath);
    }

    /// <summary>
    /// Renames the directory to a given name.
    /// </summary>
    public void Rename(string newName)
    {
        try
        {
            // Rename does not call CanRename itself; a conflict or invalid name surfaces as an
            // exception that is logged here.
            Info.MoveTo(Info.Parent?.FullName + "/" + newName);
            Info.Refresh();
            // Children are rebuilt so their FileInfo objects point below the new location.
            UpdateFolders(Info);
        }
        catch (Exception e)
        {
            Logger.Log("Failed to rename directory:", e, LogType.Error);
        }
    }

    /// <summary>
    /// Updates the folders recursively.
    /// </summary>
    public void UpdateFolders(DirectoryInfo dirInfo)
    {
        files.Clear();
        // Decrementing i after RemoveAt keeps the index on the element that shifted into the freed
        // slot.
        for (int i = 0; i < dirs.Count; i++)
        {
            if (!dirs[i].IsAssemblyResourceFolder)
                dirs.RemoveAt(i--);
        }
        // Assigned before the existence check, so a missing folder keeps its path and ends up with
        // no files and no disk subfolders.
        Info = dirInfo;

        if (!Info.Exists)
            return;
        // Depth-first: each child fills its whole subtree before the next sibling is created.
        foreach (var dir in Info.EnumerateDirectories())
        {
            var presetDir = new PresetDirectory(Type, Extension);
            dirs.Add(presetDir);
            presetDir.UpdateFolders(dir);
        }
        UpdateFiles();
    }

    /// <summary>
    /// Updates this folders files.
    /// </summary>
    public void UpdateFiles()
    {
        // Creates fresh, unloaded preset instances on each call; earlier instances are only
        // cleared by UpdateFolders.
        foreach (var file in Info.EnumerateFiles($"*.{Extension}"))
        {
            var config = (Activator.CreateInstance(Type) as PresetFile)!;
            config.Set(file);
            files.Add(config);
        }
    }
}

/// <summary>
/// Base for one preset entry, backed either by a disk file (fileInfo) or by an embedded resource
/// (resourcePath); the subclasses' Load methods check resourcePath first.
/// </summary>
public abstract class PresetFile
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    bool isLoaded;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string name;
    protected string resourcePath;
    protected FileInfo fileInfo;

    public abstract void Load();
    public abstract void Unload();

    [JsonIgnore]
    public bool IsLoaded { get => isLoaded; protected set => isLoaded = value; }
    public string Name { get => name; private set => name = value; }
    public FileInfo FileInfo => fileInfo;

    public void Set(FileInfo fileInfo)
    {
        this.fileInfo = fileInfo;
        Name = Path.GetFileNameWithoutExtension(fileInfo.Name);
    }
    /// <summary>
    /// Example: "A.B.Desert.Sand.png" loses its extension to give "A.B.Desert.Sand", and keeping
    /// only the part after the last dot gives "Sand".
    /// </summary>
    public void SetResource(string path)
    {
        resourcePath = path;
        Name = Path.GetFileNameWithoutExtension(path);
        if (Name.Contains('.'))
            Name = Name.Substring(Name.LastIndexOf('.') + 1);
    }

    public void Delete()
    {
        try
        {
            // For resource-backed presets fileInfo is null; the resulting exception is caught and
            // logged like any other delete failure.
            fileInfo.Delete();
        }
        catch (Exception e)
        {
            Logger.Log("Failed to delete file:", e, LogType.Error);
        }
    }

    /// <summary>
    /// Tag = this lets list handlers get back to the preset from the selected or dragged control.
    /// </summary>
    public virtual Control CreateControl(string text)
    {
        return new Control
        {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Content,
            StyleName = Control.ListItemElementStyle,
            Selectable = true,
            DragEnabled = true,
            Text = text,
            Tag = this
        };
    }
}

public class PresetFileBiome : PresetFile
{
    public override void Load()
    {
        IsLoaded = true;
    }

    public override void Unload()
    {
        IsLoaded = false;
    }
}

public class PresetFileGradient : PresetFile
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    SKBitmap bitmap;
    public SKBitmap Bitmap => bitmap;

    /// <summary>
    /// The text is not put into Text; it is stored as a custom property and drawn by hand after the
    /// gradient preview.
    /// </summary>
    public override Control CreateControl(string text)
    {
        Control c = new Control
        {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Content,
            StyleName = Control.ListItemElementStyle,
            Selectable = true,
            DragEnabled = true,
            Tag = this,
        };
        c.SetCustomProperty("PreviewText", text);
        c.OnAfterRenderControl += (info, control) =>
        {
            // Runs on every render; after the first call Load returns at once, so the decode
            // happens only on first paint.
            Load();
            // If decoding failed, nothing is drawn, not even the text.
            if (Bitmap is null)
                return;
            var bounds = control.GlobalBounds;
            var paint = new SKPaint { FilterQuality = SKFilterQuality.Medium, IsAntialias = true, TextSize = 12 };
            paint.Color = SKColors.White;
            using (paint)
            {
                // Alpha ramp from transparent at x = 0 to opaque at half the bitmap width; Clamp
                // keeps it opaque over the right half.
                var alpha = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(Bitmap.Width, 0),
                new SKColorF[] { new SKColor(255, 255, 255, 0), SKColors.White }, SKColorSpace.CreateSrgb(), new float[] { 0, 0.5f }, SKShaderTileMode.Clamp);

                // Repeat vertically stretches a short gradient image over the full row height;
                // Clamp holds the edge columns horizontally.
                var alpha2 = SKShader.CreateBitmap(Bitmap, SKShaderTileMode.Clamp, SKShaderTileMode.Repeat);
                // Modulate multiplies the bitmap by the ramp, so the preview fades in from the
                // left.
                paint.Shader = SKShader.CreateCompose(alpha2, alpha, SKBlendMode.Modulate);
                info.Canvas.Save();

                // Puts the strip flush with the control's right edge, as wide as the bitmap.
                info.Canvas.Translate(bounds.Right - Bitmap.Width, bounds.Top);
                info.Canvas.DrawRect(new SKRect(0, 0, Bitmap.Width, bounds.Height), paint);
                info.Canvas.Restore();
                paint.Shader?.Dispose();
                paint.Shader = null;
                paint.Color = new SKColor(220, 220, 220, 255);
                // Text sits 4 px from the left edge with its baseline 6 px above the bottom, drawn
                // over the preview.
                info.Canvas.DrawText(text, new SKPoint(bounds.Left + 4, bounds.Bottom - 6), paint);
            }
        };

        return c;
    }

    public override void Load()
    {
        if (IsLoaded)
            return;
        try
        {
            if (resourcePath is not null)
            {
                using var stream = ResourceHelper.GetResourceStream(resourcePath);
                bitmap = SKBitmap.Decode(stream);
            }
            else if (fileInfo.Exists)
                bitmap = SKBitmap.Decode(fileInfo.FullName);
        }
        catch (Exception e)
        {
            Logger.Log("Failed to load file:", e, LogType.Error);
        }
        // Set even when decoding failed, so there is no retry until Unload.
        IsLoaded = true;
    }

    public override void Unload()
    {
        bitmap?.Dispose();
        bitmap = null;
        IsLoaded = false;
    }
}

public class PresetFileMaterial : PresetFile
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string serializedMaterial;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string unpackedPath;

    public string SerializedMaterial { get => serializedMaterial; private set => serializedMaterial = value; }
    public string UnpackedPath { get => unpackedPath; private set => unpackedPath = value; }
    public static void Save(TextureSettings settings, string path)
    {
        Dictionary<string, string> resources = new Dictionary<string, string>();

        // After serialization the dictionary is read as source file path (key) to zip entry name
        // (value).
        JsonSerializerSettings options = JsonSettingsProvider.ConfigureProject(path, ProjectType.Package, ProjectType.Package, resources);

        var serialized = JsonConvert.SerializeObject(settings, Formatting.Indented, options);


        using FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None);
        using ZipArchive zipArchive = new ZipArchive(fs, ZipArchiveMode.Create);

        // Closed before any other entry is created, because a zip archive in Create mode allows
        // only one open entry at a time.
        var writer = zipArchive.CreateEntry("material.json", CompressionLevel.Optimal).Open();
        var bytes = System.Text.Encoding.UTF8.GetBytes(serialized);
        writer.Write(bytes, 0, bytes.Length);
        writer.Close();

        foreach (var res in resources)
        {
            using (var entryStream = zipArchive.CreateEntry(res.Value, CompressionLevel.Optimal).Open())
            {
                using (var fileToCompressStream = File.OpenRead(res.Key))
                {
                    fileToCompressStream.CopyTo(entryStream);
                }
            }
        }
        return;
    }

    static string ExtractPackage(string file)
    {
        var fileInf = new FileInfo(file);
        // Example: "/p/Mat/Rock.mat" unpacks into "<temp>/WorldCreator/Mat/Rock"; packages with
        // the same folder and file name share this folder and overwrite each other.
        string targetPath = Path.GetTempPath() + $"/WorldCreator/{fileInf.Directory?.Name ?? ""}/{Path.GetFileNameWithoutExtension(fileInf.Name)}";
        Directory.CreateDirectory(targetPath);
        try
        {
            ZipFile.ExtractToDirectory(file, targetPath, true);
        }
        catch (Exception e)
        {
            // The path is returned even after a failure; the following read in Load then fails and
            // logs again.
            Logger.Log("Failed to extract package:", e, LogType.Error);
        }
        string targetFile = targetPath + "/material.json";
        return targetFile;
    }

    static string ExtractPackagePres(Stream preset, string file)
    {
        var fileInf = new FileInfo(file);
        // For a resource name, FileInfo resolves it against the current directory, so the folder
        // segment is that directory's name.
        string targetPath = Path.GetTempPath() + $"/WorldCreator/{fileInf.Directory?.Name ?? ""}/{Path.GetFileNameWithoutExtension(fileInf.Name)}";
        Directory.CreateDirectory(targetPath);
        try
        {
            using ZipArchive archive = new ZipArchive(preset);
            archive.ExtractToDirectory(targetPath, true);
        }
        catch (Exception e)
        {
            Logger.Log("Failed to extract package:", e, LogType.Error);
        }
        string targetFile = targetPath + "/material.json";
        return targetFile;
    }

    /// <summary>
    /// No IsLoaded check: every call extracts the package again.
    /// </summary>
    public override void Load()
    {
        if (resourcePath is not null)
            UnpackedPath = ExtractPackagePres(ResourceHelper.GetResourceStream(resourcePath), resourcePath);
        else
            UnpackedPath = ExtractPackage(fileInfo.FullName);

        try
        {
            SerializedMaterial = File.ReadAllText(UnpackedPath);
        }
        catch (Exception e)
        {
            Logger.Log("Failed to read package:", e, LogType.Error);
        }
        IsLoaded = true;
    }

    public override void Unload()
    {
        // Leaves SerializedMaterial and the extracted files in place.
        IsLoaded = false;
    }
}

public class PresetFileText : PresetFile
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    string textData;

    public string TextData { get => textData; private set => textData = value; }

    public override void Load()
    {
        if (IsLoaded)
            return;
        try
        {
            if(resourcePath is not null)
            {
                using var stream = ResourceHelper.GetResourceStream(resourcePath);
                using var reader = new StreamReader(stream);
                TextData = reader.ReadToEnd();
            }
            else if (fileInfo.Exists)
                TextData = File.ReadAllText(fileInfo.FullName);
        }
        catch(Exception e)
        {
            Logger.Log("Failed to load file:", e, LogType.Error);
        }
        // Set even on failure, leaving TextData null until Unload and a later Load.
        IsLoaded = true;
    }

    public override void Unload()
    {
        TextData = null;
        IsLoaded = false;
    }
}

/// <summary>
/// Wraps a bitmap so it is ignored by JSON serialization; disposing the bitmap is left to whoever
/// created it.
/// </summary>
public class ProjectThumbnail
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    readonly SKBitmap img;
    [JsonIgnore]
    public SKBitmap Image => img;

    public ProjectThumbnail(SKBitmap img)
    {
        this.img = img;
    }
}
