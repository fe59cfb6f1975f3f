/*
 * Describes STL mesh export with the "Stl" identifier, also used by ToString, and the ".stl"
 * extension.
 */
using Veldrid;
using WorldCreator3.Settings;

namespace WorldCreator3.Generating.Export;

internal class ExportInfoStl : IMeshExportInfo
{
    public MeshExportFormat FileFormat => MeshExportFormat.Stl;

    public string ExportID => "Stl";

    public string Extension => ".stl";
    
    public override string ToString() => ExportID;
}
