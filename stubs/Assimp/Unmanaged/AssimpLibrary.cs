// Stand-in for AssimpNet's AssimpLibrary (AssimpNet is not served by any registry): loads Debian's
// libassimp (package libassimp5) at first use and exports scenes through its C API, aiExportScene.
// If the library cannot be loaded, exports fail with a message instead of crashing.
using System.Runtime.InteropServices;
using System.Text;

namespace Assimp.Unmanaged;

public sealed unsafe class AssimpLibrary
{
    private static readonly Lazy<AssimpLibrary> instance = new(() => new AssimpLibrary());

    private readonly delegate* unmanaged<AiScene*, byte*, byte*, uint, int> exportScene;
    private readonly delegate* unmanaged<nuint> getExportFormatCount;
    private readonly delegate* unmanaged<nuint, ExportFormatDesc*> getExportFormatDescription;
    private readonly delegate* unmanaged<ExportFormatDesc*, void> releaseExportFormatDescription;
    private readonly bool loaded;
    private string lastError;

    private AssimpLibrary()
    {
        foreach (string name in new[] { "libassimp.so.5", "assimp" })
        {
            if (!NativeLibrary.TryLoad(name, typeof(AssimpLibrary).Assembly, null, out nint library))
                continue;
            loaded = NativeLibrary.TryGetExport(library, "aiExportScene", out nint export)
                & NativeLibrary.TryGetExport(library, "aiGetExportFormatCount", out nint count)
                & NativeLibrary.TryGetExport(library, "aiGetExportFormatDescription", out nint description)
                & NativeLibrary.TryGetExport(library, "aiReleaseExportFormatDescription", out nint release);
            exportScene = (delegate* unmanaged<AiScene*, byte*, byte*, uint, int>)export;
            getExportFormatCount = (delegate* unmanaged<nuint>)count;
            getExportFormatDescription = (delegate* unmanaged<nuint, ExportFormatDesc*>)description;
            releaseExportFormatDescription = (delegate* unmanaged<ExportFormatDesc*, void>)release;
            if (loaded)
                return;
        }
        lastError = "libassimp could not be loaded (Debian package libassimp5).";
    }

    public static AssimpLibrary Instance => instance.Value;

    /// <summary>Why the last export failed.</summary>
    public string GetErrorString() => lastError ?? "";

    internal bool ExportScene(Scene scene, string fileName, string formatId, uint preProcessing)
    {
        if (!loaded)
            return false;
        lastError = null;
        string id = FindExportFormat(formatId);
        if (id == null)
        {
            lastError = $"libassimp has no exporter for the format '{formatId}'.";
            return false;
        }

        using NativeScene native = new(scene);
        fixed (byte* idBytes = Encoding.UTF8.GetBytes(id + "\0"), file = Encoding.UTF8.GetBytes(fileName + "\0"))
        {
            if (exportScene(native.Pointer, idBytes, file, preProcessing) == 0)
                return true;
        }
        lastError = $"libassimp failed to write the '{id}' file.";
        return false;
    }

    /// <summary>
    /// The library's own id for the format: the same id in any case, or an id ending in "a" for
    /// its ASCII variant spelt out, as in "FBXAscii" for "fbxa".
    /// </summary>
    private string FindExportFormat(string formatId)
    {
        for (nuint i = 0, n = getExportFormatCount(); i < n; i++)
        {
            ExportFormatDesc* description = getExportFormatDescription(i);
            string id = Marshal.PtrToStringUTF8((nint)description->Id);
            releaseExportFormatDescription(description);
            if (string.Equals(id, formatId, StringComparison.OrdinalIgnoreCase)
                || (id.EndsWith('a') && string.Equals(id[..^1] + "ascii", formatId, StringComparison.OrdinalIgnoreCase)))
                return id;
        }
        return null;
    }

#pragma warning disable CS0649 // filled by the library
    private struct ExportFormatDesc
    {
        public byte* Id, Description, FileExtension;
    }
}
