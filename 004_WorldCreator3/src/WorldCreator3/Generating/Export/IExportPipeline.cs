using System;
using System.Threading;
using Veldrid;

namespace WorldCreator3.Generating.Export;

/// <summary>
/// One exporter of a preset, as the export list and the file dialogs use it.
/// </summary>
public interface IExportPipeline : IDisposable
{
    bool Enabled { get; set; }
    IExportInfo Format { get; set; }
    bool FlipX { get; set; }
    bool FlipY { get; set; }
    int PreviewLayer { get; set; }
    /// <summary>
    /// The number of files Export writes, one progress item each.
    /// </summary>
    int ExportItemCount { get; }
    bool UsesMapData();
    string GetFileName(uint idx);
    void Export(string folder, CancellationToken cancelToken, ProgressHandler progressHandler, out string error);
    void ExportSingle(string path, CancellationToken cancelToken, ProgressHandler progressHandler, out string error);
    void UpdatePreview(Texture tex);
    bool IsPreviewLinear();
}

/// <summary>
/// The file format settings of an exporter.
/// </summary>
public interface IExportInfo
{
    string Extension { get; }
}

public interface IMeshExportInfo : IExportInfo
{
    MeshExportFormat FileFormat { get; }
    /// <summary>
    /// The format id handed to the mesh writer.
    /// </summary>
    string ExportID { get; }
}

/// <summary>
/// One file of an export run; ProgressHandler sums the items.
/// </summary>
public interface IProgressItem
{
    void SetProgress(float progress);
    void Finish();
}

/// <summary>
/// Names of the pipeline properties that the format picker binds.
/// </summary>
public static class PipelinePropertyNames
{
    public const string PixelType = nameof(PixelType);
    public const string ParsedPixelType = nameof(ParsedPixelType);
}
