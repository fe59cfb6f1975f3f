/*
 * Colour-map export for metalness: keeps the base constants but sets export mode 2, uses no map
 * data, never asks permission and writes no mesh.
 */
using WorldCreator;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Export;

[Name("Metalness Map")]
internal class MetalnessMapExportPipeline : ColormapExportPipeline
{
    public override int ExportItemCount => 1;

    [UIIgnore]
    public override bool IncludeTextureData { get; set; }

    public override bool UsesMapData()
        => false;

    protected override void UpdateConstants(bool exportSingle)
    {
        base.UpdateConstants(exportSingle);
        // Set after the base constants so 2 is the mode that remains.
        constantBuffer.Data.Pipeline.ExportMode = 2;
    }

    public override bool RequestExport()
    {
        return true;
    }

    public override bool WritesMesh => false;

    public override string ToString()
        => StringID.X061RLQD45W1D6RW6DV_UNIT;
}
