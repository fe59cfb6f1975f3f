/*
 * Describes Collada mesh export with the "Collada" identifier, which ToString also returns, and
 * the ".dae" extension.
 */
using Veldrid;
using WorldCreator3.Settings;

namespace WorldCreator3.Generating.Export;

internal class ExportInfoCollada : IMeshExportInfo
{
    public MeshExportFormat FileFormat => MeshExportFormat.Collada;

    public string ExportID => "Collada";

    public string Extension => ".dae";

    public override string ToString() => ExportID;
}
