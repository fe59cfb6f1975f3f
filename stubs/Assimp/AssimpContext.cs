// Stand-in for AssimpNet's AssimpContext (AssimpNet is not served by any registry): exports a
// managed Scene through Debian's libassimp (package libassimp5), so the real library writes the file.
using Assimp.Configs;
using Assimp.Unmanaged;

namespace Assimp;

public class AssimpContext : IDisposable
{
    private readonly Dictionary<Type, PropertyConfig> configs = new();

    public void SetConfig(PropertyConfig config) => configs[config.GetType()] = config;

    /// <summary>
    /// Writes the scene in the given export format. False when libassimp is missing, has no
    /// exporter for the format or fails to write; AssimpLibrary.Instance.GetErrorString() says why.
    /// </summary>
    public bool ExportFile(Scene scene, string fileName, string exportFormatId, PostProcessSteps preProcessing)
        => AssimpLibrary.Instance.ExportScene(scene, fileName, exportFormatId, (uint)preProcessing);

    public void Dispose() => configs.Clear();
}
