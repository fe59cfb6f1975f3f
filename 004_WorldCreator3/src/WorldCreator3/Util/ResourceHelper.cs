/*
 * Maps file-style paths to names of resources embedded in this assembly, and reads those resources
 * as text, bytes or streams for shader loading and text watchers. Every reader first passes its
 * path through ToResourcePath and then looks up the manifest resource under the resulting name.
 * The text and byte readers catch any failure, log it, and return an empty string or an empty
 * array. The stream getters return the lookup result directly.
 */
using System.ComponentModel;
using System.Reflection;
using WorldCreator3.Render;

namespace WorldCreator3.Util;

[Localizable(false)]
public static class ResourceHelper
{
    private static readonly Assembly Assembly;
    /// <summary>
    /// BaseShaderPath and BaseShaderSourcePath both hold the same value as ShaderPath.
    /// </summary>
    public const string ShaderPath = "Shaders/", ResourcePath = "Resources/", BaseShaderPath = ShaderPath, BaseShaderSourcePath = ShaderPath;

    static ResourceHelper() => Assembly = typeof(ResourceHelper).Assembly;

    public static IEnumerable<string> GetAllResources() => Assembly.GetManifestResourceNames();

    public static IEnumerable<string> GetResources(string path)
    {
        // The trailing dot means that "Shaders" matches "WorldCreator3.UI.Shaders.Blur.fs" but
        // does not match a sibling name such as "WorldCreator3.UI.ShadersOld.x".
        var resourceName = ToResourcePath(path) + ".";
        var resources = Assembly.GetManifestResourceNames();
        foreach (var str in resources)
        {
            if (!str.StartsWith(resourceName))
                continue;

            yield return str;
        }
    }

    public static string ToResourcePath(string path)
    {
        // Worked example: "Shaders/Blur.fs" becomes "Shaders.Blur.fs" and then
        // "WorldCreator3.UI.Shaders.Blur.fs". Occurrences of WorldCreator.DataPath are removed,
        // both kinds of separator become dots, and doubled dots are collapsed in a single pass.
        var ret = path.Replace(WorldCreator.DataPath, "").Replace("\\", ".").Replace("/", ".")
                      .Replace("..", ".");
        while (ret.StartsWith('.')) ret = ret[1..];

        // Because of this prefix check, running a name through the mapping a second time leaves it
        // unchanged, and LoadCompilableComputeShader maps its path twice.
        if (!ret.StartsWith("WorldCreator3.UI."))
            ret = "WorldCreator3.UI." + ret;

        return ret;
    }

    public static string GetTextFromResource(string fileName)
    {
        var pathInResource = ToResourcePath(fileName);
        try
        {
            // When the name is not found, the lookup gives null and the StreamReader constructor
            // throws. The catch below turns that into a logged error and an empty string.
            using var stream = Assembly.GetManifestResourceStream(pathInResource);
            using var reader = new StreamReader(stream);
            return reader.ReadToEnd();
        }
        catch (Exception e)
        {
            Logger.Log("Could not load: " + pathInResource, e, LogType.Error);
            return "";
        }
    }

    public static byte[] GetBytesFromResource(string fileName)
    {
        var pathInResource = ToResourcePath(fileName);
        try
        {
            using var stream = Assembly.GetManifestResourceStream(pathInResource);
            // Seek to the end returns the stream length, which sizes the buffer. The position is
            // then reset so that the single Read starts from byte 0.
            var streamLength = stream.Seek(0, SeekOrigin.End);
            stream.Position = 0;
            var bytes = new byte[streamLength];
            _ = stream.Read(bytes, 0, bytes.Length);
            return bytes;
        }
        catch (Exception e)
        {
            Logger.Log("Could not load: " + pathInResource, e, LogType.Error);
            return Array.Empty<byte>();
        }
    }

    /// <summary>
    ///     Load the bytes of an embedded file
    /// </summary>
    /// <param name="fileName">The name of the file that should be loaded</param>
    /// <returns>The bytes of the file</returns>
    public static byte[] LoadFileBytes(string fileName) => GetBytesFromResource(fileName);

    /// <summary>
    ///     The text of a file on disk, else of the embedded resource of that name
    /// </summary>
    public static string GetText(string fileName) => File.Exists(fileName) ? File.ReadAllText(fileName) : GetTextFromResource(fileName);

    /// <summary>
    ///     Return a stream for a embedded resource
    /// </summary>
    /// <param name="fileName">The file that should be returned</param>
    public static Stream GetStream(string fileName) =>
        Assembly.GetManifestResourceStream(ToResourcePath(fileName));

    public static Stream GetResourceStream(string fileName) => Assembly.GetManifestResourceStream(ToResourcePath(fileName));

    [Localizable(false)]
    public static ManagedShader LoadCompilableComputeShader(
        string                       filePath, params ManagedComputePipeline[] pipelines)
    {
        // The last extension is replaced, so both "Shaders/Blur" and "Shaders/Blur.x" become
        // "Shaders/Blur.cs.hlsl".
        filePath = Path.ChangeExtension(filePath, "cs.hlsl");
        return ManagedShader.FromByteCodeFile(GetBytesFromResource(ToResourcePath(filePath)), pipelines);
    }

    public static ManagedShader LoadCompilableVertFragShader(
        string                        vertPath, string fragPath, params ManagedGraphicsPipeline[] pipelines)
    {
        vertPath = Path.ChangeExtension(vertPath, "vs.hlsl");
        fragPath = Path.ChangeExtension(fragPath, "fs.hlsl");
        // The two stages are read independently, so a missing stage reaches ManagedShader as an
        // empty array.
        return ManagedShader.FromByteCodeFile(GetBytesFromResource(vertPath), GetBytesFromResource(fragPath), pipelines);
    }

    /// <summary>
    /// The text is read once from the resource, and the watcher is created without an include
    /// prefix.
    /// </summary>
    [Localizable(false)]
    public static ITextWatcher GetTextWatcher(string filename) =>
        new TextWatcherString {Text = GetTextFromResource(filename)};
}
