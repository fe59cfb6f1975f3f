/*
 * Describes Wavefront OBJ mesh export as a fixed format tag, the "Obj" export identifier (which
 * ToString also returns) and the ".obj" extension.
 */
using System.Text.Json.Serialization;
using Veldrid;
using WorldCreator3.Properties;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Export;

internal class ExportInfoObj : IMeshExportInfo
{
    public MeshExportFormat FileFormat => MeshExportFormat.Obj;

    public string Extension => ".obj";

    public string ExportID => "Obj";

    public override string ToString() => ExportID;
}
