/*
 * Describes FBX mesh export. The Binary setting picks the export identifier: "FBX" when set and
 * "FBXAscii" when not. ToString returns that identifier, and the extension stays ".fbx" in both
 * cases.
 */
using Veldrid;
using SettingsControls;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Export;

internal class ExportInfoFbx : IMeshExportInfo
{
    [MemberNameControl("Binary", PropertyChangedType.Nothing)] public bool Binary { get; set; }
    public MeshExportFormat FileFormat => MeshExportFormat.Fbx;
    public string ExportID => Binary ? "FBX" : "FBXAscii";
    public string Extension => ".fbx";

    public override string ToString() => ExportID;
}
