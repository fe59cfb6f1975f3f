/*
 * Describes glTF 2.0 mesh export with the "Gltf2" identifier, also returned by ToString, and the
 * ".gltf" extension.
 */
using Veldrid;
using WorldCreator3.Settings;

namespace WorldCreator3.Generating.Export;

internal class ExportInfoGltf2 : IMeshExportInfo
{
    public MeshExportFormat FileFormat => MeshExportFormat.Gltf2;

    public string ExportID => "Gltf2";

    public string Extension => ".gltf";

    public override string ToString() => ExportID;
}
