using System;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using SkiaSharp;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Util;
using WorldCreator3.Util.Platform;

namespace WorldCreator3.Generating.Export;

/// <summary>
/// The export tab of a project: the preset, the export area and folder, and the export runs. A run
/// writes pipelines of the selected preset into the export folder, one progress item per file.
/// </summary>
public class Export
{
    /// <summary>
    /// The preview is square, as big as the control that shows it.
    /// </summary>
    private const uint PreviewSize = 360;

    private static Texture previewTexture, previewStaging;

    /// <summary>
    /// The selected pipeline's output, scaled to the preview size. Null until UpdatePreview has run.
    /// </summary>
    public static SKImage Preview { get; private set; }

    public string ExportFolder = Path.Combine(User.GlobalUserDir, "UserExports");

    /// <summary>
    /// Normalized to the terrain, shared by every pipeline.
    /// </summary>
    public RectF Area { get; set; } = new RectF(0, 0, 1, 1);

    [JsonIgnore]
    public ProgressHandler ProgressHandler { get; } = new ProgressHandler();

    /// <summary>
    /// 0 to 1 while a run is going, else 0.
    /// </summary>
    [JsonIgnore]
    public float Progress => ProgressHandler.Finished ? 0 : ProgressHandler.GetProgress();

    public event Action<CancellationToken, ProgressHandler> OnExportStart;
    public event Action<ExportPreset> OnPresetSelected;

    private ExportPreset selectedPreset;
    private CancellationTokenSource cancel;

    /// <summary>
    /// A loaded project replaces the preset instead of adding its pipelines to the default ones.
    /// </summary>
    [JsonProperty(ObjectCreationHandling = ObjectCreationHandling.Replace)]
    public ExportPreset SelectedPreset
    {
        get => selectedPreset;
        set
        {
            selectedPreset = value;
            OnPresetSelected?.Invoke(value);
        }
    }

    /// <summary>
    /// A new project starts with every pipeline; the height and splat maps are included.
    /// </summary>
    public Export()
    {
        selectedPreset = new ExportPreset { Name = "Default" };
        selectedPreset.ExportPipelines.AddRange(new IExportPipeline[]
        {
            new HeightmapExportPipeline { Enabled = true, Format = new ExportInfoRaw { BitDepth = RawBitDepth.Int16, Channels = ExportChannels.R } },
            new SplatmapExportPipeline { Enabled = true },
            new NormalMapExportPipeline(),
            new ColormapExportPipeline(),
            new RoughnessMapExportPipeline(),
            new MetalnessMapExportPipeline(),
            new MeshExportPipeline()
        });
    }

    /// <summary>
    /// Creates the preview target; the renderer must exist.
    /// </summary>
    public static void Initialize()
    {
        ResourceFactory factory = WorldCreator.Renderer.Graphics.ResourceFactory;
        previewTexture = factory.CreateTexture(TextureDescription.Texture2D(PreviewSize, PreviewSize, 1, 1, PixelFormat.R8_G8_B8_A8_UNorm, TextureUsage.Storage | TextureUsage.Sampled));
        previewStaging = factory.CreateTexture(TextureDescription.Texture2D(PreviewSize, PreviewSize, 1, 1, PixelFormat.R8_G8_B8_A8_UNorm, TextureUsage.Staging));
    }

    /// <summary>
    /// Renders the selected pipeline into the preview and reads it back as Preview.
    /// </summary>
    public void UpdatePreview()
    {
        IExportPipeline pipeline = SelectedPreset?.SelectedPipeline;
        if (pipeline == null || previewTexture == null) return;

        pipeline.UpdatePreview(previewTexture);

        GraphicsDevice graphics = WorldCreator.Renderer.Graphics;
        CommandList cl = WorldCreator.Renderer.MainCommandList;
        bool begun = cl.CommandBufferBegun;
        if (!begun) cl.Begin();
        cl.CopyTexture(previewTexture, previewStaging);
        WorldCreator.Renderer.FlushCommandsAndWait(cl, begun);

        MappedResource map = graphics.Map(previewStaging, MapMode.Read);
        SKImageInfo info = new SKImageInfo((int)PreviewSize, (int)PreviewSize, SKColorType.Rgba8888, SKAlphaType.Unpremul,
            pipeline.IsPreviewLinear() ? SKColorSpace.CreateSrgbLinear() : SKColorSpace.CreateSrgb());
        Preview?.Dispose();
        Preview = SKImage.FromPixelCopy(info, map.Data, (int)map.RowPitch);
        graphics.Unmap(previewStaging);
    }

    public void OpenExportFolder()
    {
        Directory.CreateDirectory(ExportFolder);
        OS.OpenLink(ExportFolder);
    }

    /// <summary>
    /// Export All: writes every included pipeline of the selected preset. During a run it is the
    /// Abort button and stops the run instead.
    /// </summary>
    public void ExportPreset()
    {
        if (!ProgressHandler.Finished)
        {
            cancel.Cancel();
            ProgressHandler.Abort();
            return;
        }

        if (SelectedPreset != null)
            Run(SelectedPreset.ExportPipelines.Where(p => p.Enabled).ToArray(), null);
    }

    /// <summary>
    /// Export Selected: writes all files of one pipeline, included or not.
    /// </summary>
    public void ExportElement(IExportPipeline pipeline) => Run(new[] { pipeline }, null);

    /// <summary>
    /// Writes the pipeline's previewed item to path.
    /// </summary>
    public void ExportSingle(IExportPipeline pipeline, string path) => Run(new[] { pipeline }, path);

    private void Run(IExportPipeline[] pipelines, string singlePath)
    {
        // One run at a time, and a run without files would finish before anyone listens.
        int count = singlePath == null ? pipelines.Sum(p => p.ExportItemCount) : pipelines.Length;
        if (!ProgressHandler.Finished || count == 0) return;

        string folder = singlePath == null ? ExportFolder : Path.GetDirectoryName(Path.GetFullPath(singlePath));
        try
        {
            Directory.CreateDirectory(folder);
        }
        catch (Exception)
        {
            // A folder that can't be made is reported as a file that can't be written, and no run starts.
            Logger.Log(string.Format(Properties.Strings.Error_OpenFileWriting, folder), LogType.Error);
            return;
        }

        cancel = new CancellationTokenSource();
        ProgressHandler.StartProgress(count);
        OnExportStart?.Invoke(cancel.Token, ProgressHandler);

        foreach (IExportPipeline pipeline in pipelines)
        {
            string error;
            if (singlePath == null)
                pipeline.Export(ExportFolder, cancel.Token, ProgressHandler, out error);
            else
                pipeline.ExportSingle(singlePath, cancel.Token, ProgressHandler, out error);

            if (!string.IsNullOrEmpty(error))
                Logger.Log(error, LogType.Error);
            // A pipeline that may not export aborts the handler, which ends the run.
            if (ProgressHandler.Finished) break;
        }
    }

    /// <summary>
    /// Stops a running export and releases the pipelines' GPU resources.
    /// </summary>
    public void Release()
    {
        cancel?.Cancel();
        SelectedPreset?.Dispose();
    }
}
