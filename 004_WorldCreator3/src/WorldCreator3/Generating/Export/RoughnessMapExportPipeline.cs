/*
 * Colour-map export for roughness: base constants with export mode 1, no map data, no permission
 * request and no mesh.
 */
using WorldCreator;
using WorldCreator3.Settings.Attributes;

namespace WorldCreator3.Generating.Export;

[Name("Roughness Map")]
internal class RoughnessMapExportPipeline : ColormapExportPipeline
{
    public override int ExportItemCount => 1;

    public override bool UsesMapData()
        => false;

    protected override void UpdateConstants(bool exportSingle)
    {
        base.UpdateConstants(exportSingle);
        // Set after the base constants so 1 is the mode that remains.
        constantBuffer.Data.Pipeline.ExportMode = 1;
    }

    public override bool RequestExport()
    {
        return true;
    }

    public override bool WritesMesh => false;

    public override string ToString()
        => StringID.X061BDAY2J30V52AC59N_UNIT;
}
