/*
 * Edits a biome's custom base-shape heightmap on the GPU from UI commands and mouse input.
 * Commands such as rotate, flip, import, subdivision changes and mouse selection or drag each
 * become an Operation, queued in operationQueue. Update drains that queue each frame through
 * UpdateHighlight, which either runs the BaseShapeEditor compute shader against the height
 * texture, a snapshot copy and an R32_UInt highlight texture, or rebuilds the whole texture on the
 * CPU side for reset and subdivision steps. RecordAction turns queued and executed operations into
 * replay lists registered with ActionManager. Render and RenderViewportText then draw the
 * selection overlay and drag gizmos, and both rely on Initialize having built the pipelines and
 * buffers first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using Dispatch;
using ExrTexture;
using SkiaSharp;
using Veldrid;
using Veldrid.ImageSharp;
using Veldrid.Utilities;
using Vulkan;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Generating.Export;
using WorldCreator3.Properties;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Editor;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Helpers;

namespace WorldCreator3.Render;

public class BaseShapeEditor : IDisposable
{
    /// <summary>
    /// Graphics pipeline for the selection overlay; its layout is filled in UpdateShapeEditor with
    /// the highlight uniforms, the scene depth texture, highlightTexture and a sampler.
    /// </summary>
    private ManagedGraphicsPipeline pipeline;
    /// <summary>
    /// Compute pipeline that applies each per-operation edit; its resource set, built in
    /// UpdateHighlight, binds opBuffer, the lastTexture snapshot (read-only), the live height
    /// texture and highlightTexture (both read-write) and a sampler.
    /// </summary>
    private ManagedComputePipeline computePipeline;

    private ManagedShader graphicsShader;
    private ManagedShader computeShader;

    /// <summary>
    /// Per-frame camera and brush uniforms for the overlay shader, rewritten by UpdateShapeEditor
    /// before each draw.
    /// </summary>
    private ManagedConstantBuffer<CameraBuffer> highlightBuffer;
    /// <summary>
    /// Uniform holding the Operation being executed; UpdateHighlight overwrites and uploads it
    /// before every compute dispatch.
    /// </summary>
    private ManagedConstantBuffer<Operation> opBuffer;

    /// <summary>
    /// Pending operations, consumed first-in first-out by UpdateDeferredOperations; RecordAction
    /// also copies whatever is still queued into the new history list.
    /// </summary>
    private readonly Queue<OperationInfo> operationQueue = new Queue<OperationInfo>();
    /// <summary>
    /// Selection mask, R32_UInt and square at the height texture's width; UpdateHighlight recreates
    /// it whenever that width changes.
    /// </summary>
    private Texture? highlightTexture;
    /// <summary>
    /// computeResourceSet is rebuilt in UpdateHighlight when selectionChanged is set;
    /// highlightResourceSet is rebuilt in UpdateShapeEditor when the selection or the scene depth
    /// texture changes.
    /// </summary>
    private ResourceSet? computeResourceSet, highlightResourceSet;

    // Control variables
    private Vector2 initialMouse, dragStartMouse;
    /// <summary>
    /// World-space hit point of the mouse ray from the last CastRay, written by GetMouseMode; null
    /// when the ray hits nothing.
    /// </summary>
    private Vector3? localMousePosition;
    /// <summary>
    /// Height of the hit at drag start; while dragging, the mouse ray is intersected with the
    /// horizontal plane at this height.
    /// </summary>
    private float dragMouseHeight;
    /// <summary>
    /// Screen drag distance scaled by 0.005 per pixel, measured from dragStartMouse;
    /// UpdateOpMovement resets it to zero.
    /// </summary>
    private Vector2 mouseOffset;
    /// <summary>
    /// Last integer tile handed to Selection; painting skips enqueueing while the cursor stays
    /// inside this tile unless a reset is requested.
    /// </summary>
    private StoreVector2<int> lastUsedTilePosition;
    /// <summary>
    /// Selection brush radius in tile units, changed by UpdateRadius in steps of 0.5 per wheel unit
    /// and kept within 0.5 to 64.
    /// </summary>
    private float radius = 0.5f;
    /// <summary>
    /// Edit falloff radius, changed by UpdateFalloff one unit per wheel unit and kept within 1 to
    /// 32.
    /// </summary>
    private float falloff = 1f;

    /// <summary>
    /// Overlay strength; it rises and falls at 5 per second in UpdateInput and is clamped to 0..1
    /// only when uploaded, so setting it to 4 keeps the overlay fully visible for about 0.6 s of
    /// fade-out before it starts to dim.
    /// </summary>
    private float highlightFade = 0f;
    /// <summary>
    /// Copy of the height texture taken when an operation starts a modification; the compute shader
    /// reads it as the unmodified source.
    /// </summary>
    private Texture? lastTexture;
    /// <summary>
    /// Height texture that computeResourceSet was last built against; Update and Render compare it
    /// with the biome's current texture to detect a swap.
    /// </summary>
    private Texture? currentReference;
    /// <summary>
    /// Scene depth texture that highlightResourceSet was built with; a different texture forces a
    /// rebuild.
    /// </summary>
    private Texture? lastDepth;

    /// <summary>
    /// Mouse projected onto the drag plane, in tile units (world X,Z times 2^Subdivision).
    /// </summary>
    private Vector2 newPosition;
    /// <summary>
    /// Cursor hit in tile units, or float.MinValue on both axes when the ray missed.
    /// </summary>
    private Vector2 curPosition;
    /// <summary>
    /// curPosition from the previous input frame; Selection uses it as the start of the painted
    /// segment.
    /// </summary>
    private Vector2 previousPosition;

    /// <summary>
    /// Set when Selection enqueues an operation and cleared by BeginDrag and after ctrl painting.
    /// </summary>
    private bool selectionModified;
    private bool dragging;
    /// <summary>
    /// Control mode seen on the previous frame; a change while dragging ends the drag.
    /// </summary>
    private ControlModeType previousControlMode;

    /// <summary>
    /// Pipeline for the staged rebuild in ResetFromBaseShape; its layout is uniform, read-only
    /// texture, read-write texture.
    /// </summary>
    private ManagedComputePipeline baseShapeComputePipeline;
    private ManagedShader baseShapeComputeShader;
    private ManagedConstantBuffer<StepPassData> baseShapeBuffer;
    /// <summary>
    /// Pipeline used by PerformOperation to resample the height texture into a new size;
    /// fillSampler is its linear, clamped sampler.
    /// </summary>
    private ManagedComputePipeline fillComputePipeline;
    private ManagedShader fillShader;
    private ManagedConstantBuffer<InitialPassData> noiseFillBuffer;
    private Sampler fillSampler;

    /// <summary>
    /// Full operation list that, replayed from the reference texture, reproduces the current
    /// heightmap; it becomes the "previous" list in the next RecordAction.
    /// </summary>
    private readonly List<OperationInfo> opActionBuffer = new List<OperationInfo>();
    /// <summary>
    /// Operations executed since history was last rebuilt; UpdateHighlight appends to it and
    /// RecordAction turns it into the new replay list.
    /// </summary>
    private readonly List<OperationInfo> actionClearBuffer = new List<OperationInfo>();
    /// <summary>
    /// When set, Update restores the height texture from the reference before draining the queue,
    /// so replayed operations start from a known state.
    /// </summary>
    private bool resetReference;
    /// <summary>
    /// Mouse button whose release makes UpdateInput record the painted selection as one action.
    /// </summary>
    private MouseButton? keepHighlightActive;
    /// <summary>
    /// Forces computeResourceSet and highlightResourceSet to be rebuilt; Update and Render also set
    /// it when the height texture object changes.
    /// </summary>
    private bool selectionChanged;
    /// <summary>
    /// Set by BeginDrag so the first UpdateMovement of a drag is enqueued with ModificationStarted,
    /// which snapshots the texture into lastTexture.
    /// </summary>
    private bool modificationPending;
    /// <summary>
    /// Set by the history closures; the next UpdateHighlight(cl, false) then runs a ClearSelection
    /// pass.
    /// </summary>
    private bool registerHighlight;
    /// <summary>
    /// Size of actionClearBuffer when the current drag began; RecordAction(true) only collapses the
    /// drag's operations if the buffer grew past it.
    /// </summary>
    private int buffer2HighlightIndex;

    /// <summary>
    /// Values written to Operation.Type for the compute shader; edit drags use 5 + EditMode, so Add
    /// is 5 (same as MoveHeight) through Push at 12. In UpdateHighlight, Types 255 and above go to
    /// the CPU-side switch instead of the shader, and Scale at 254 still goes to the shader.
    /// </summary>
    enum OperationType : uint
    {
        AddSelection,
        RemoveSelection,
        SetSelection,
        ClearSelection,
        ClearHeight,
        MoveHeight,
        Transform = 15,
        Scale = 254,
        ResetFromBaseShape = 255,
        ChangeSubdivision = 256,
        ResetFromReference = 257
    }

    /// <summary>
    /// Cast into Operation.OperationMode for selection and edit operations; Transform operations
    /// reuse that field for the transform kind 0..3 instead.
    /// </summary>
    public enum OperationModeType
    {
        Set,
        Max,
        Min
    }

    /// <summary>
    /// Cast into Operation.Falloff for edits and into CameraBuffer.FalloffKind for the overlay.
    /// </summary>
    public enum FalloffModeType
    {
        Linear,
        Smooth,
        Sphere,
        Sharp
    }

    /// <summary>
    /// The declared order matters because each value is added to 5 to form the operation type, for
    /// example Rotate gives 8 and Tilt gives 10.
    /// </summary>
    public enum EditModeType
    {
        Add,
        Align,
        Duplicate,
        Rotate,
        Scale,
        Tilt,
        Pull,
        Push
    }

    /// <summary>
    /// MultiSelect paints the selection with ctrl plus mouse buttons and edits while shift is held;
    /// Immediate selects with a left drag and starts editing on release or with shift.
    /// </summary>
    public enum ControlModeType
    {
        MultiSelect,
        Immediate
    }

    [ComboValue.ComboValueAttribute(4, "EditMode", PropertyChangedType.Nothing)]
    public EditModeType EditMode { get; set; }
    [ComboValue.ComboValueAttribute(4, "OperationMode", PropertyChangedType.Nothing)]
    public OperationModeType OperationMode { get; set; }
    [ComboValue.ComboValueAttribute(4, "FalloffMode", PropertyChangedType.Nothing)]
    public FalloffModeType FalloffMode { get; set; }

    public ControlModeType ControlMode { get; set; } = ControlModeType.MultiSelect;

    /// <summary>
    /// Only the two uniform buffers exist after construction; the pipelines, shaders and remaining
    /// buffers are created in Initialize.
    /// </summary>
    public BaseShapeEditor()
    {
        highlightBuffer = new ManagedConstantBuffer<CameraBuffer>();
        opBuffer = new ManagedConstantBuffer<Operation>();
    }

    /// <summary>
    /// Splits a subdivision change into single-level steps, one queued ChangeSubdivision per level,
    /// then records them as one action. For example, going from 7 to 9 queues (last 7, new 8) and
    /// (8, 9), and going from 9 to 7 queues (9, 8) and (8, 7). PerformOperation later executes each
    /// step in queue order.
    /// </summary>
    public void SetSubdivision(int subdivision)
    {
        int previous = CurrentBiome.CustomBaseShape.Subdivision;
        int difference = subdivision - previous;

        // Equal subdivisions queue nothing and record no action.
        if (difference == 0) return;

        int sign = Math.Sign(difference);
        difference = difference.Abs();

        for (int i = 0; i < difference; i++)
        {
            operationQueue.Enqueue(new OperationInfo
            (
                CurrentBiome,
                new Operation
                {
                    Type = (uint) OperationType.ChangeSubdivision
                },
                previous + i * sign,
                previous + (i + 1) * sign,
                false, true
            ));
        }
        RecordAction();
    }

    /// <summary>
    /// Reads the live subdivision from the selected biome; SetSubdivision compares against the same
    /// value.
    /// </summary>
    public int GetSubdivision() => CurrentBiome.CustomBaseShape.Subdivision;

    /// <summary>
    /// Nullable because no biome may be selected; the members that use it dereference it without a
    /// check.
    /// </summary>
    private Biome? CurrentBiome => WorldCreator.Properties.BiomeSettings.SelectedBiome;

    /// <summary>
    /// Builds the highlight graphics pipeline, the per-operation compute pipeline, the fill
    /// pipeline and the base-shape pipeline with their uniform buffers, and subscribes
    /// RenderViewportText to the UI pre-render event. Update, Render and the operation methods all
    /// use these objects, so this must run before them.
    /// </summary>
    public void Initialize()
    {
        pipeline = new ManagedGraphicsPipeline();

        var graphics = WorldCreator.Renderer.Graphics;

        pipeline.Description.BlendState = BlendStateDescription.SingleAlphaBlend;
        // Depth testing and depth writes are off; the overlay instead receives the scene depth
        // texture as an ordinary sampled resource.
        pipeline.Description.DepthStencilState = new DepthStencilStateDescription(false, false, ComparisonKind.LessEqual);
        // Single RGBA8 colour target with no depth attachment, matching the framebuffer passed to
        // Render.
        pipeline.Description.Outputs = new OutputDescription(null, new OutputAttachmentDescription(PixelFormat.R8_G8_B8_A8_UNorm));
        pipeline.Description.RasterizerState = new RasterizerStateDescription(FaceCullMode.Back, PolygonFillMode.Solid, FrontFace.Clockwise, true, false);
        pipeline.Description.PrimitiveTopology = PrimitiveTopology.TriangleList;
        // Element order must match the ResourceSetDescription in UpdateShapeEditor: uniform, scene
        // depth, highlight texture, sampler.
        pipeline.Description.ResourceLayouts = new[]
        {
            graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("HighlightBuffer", ResourceKind.UniformBuffer, ShaderStages.Vertex | ShaderStages.Fragment),
                    new ResourceLayoutElementDescription(nameof(Texture), ResourceKind.TextureReadOnly, ShaderStages.Vertex | ShaderStages.Fragment),
                    new ResourceLayoutElementDescription(nameof(Texture), ResourceKind.TextureReadOnly, ShaderStages.Vertex | ShaderStages.Fragment),
                    new ResourceLayoutElementDescription(nameof(Sampler), ResourceKind.Sampler, ShaderStages.Vertex | ShaderStages.Fragment)
                )
            )
        };

        graphicsShader = ResourceHelper.LoadCompilableVertFragShader
        (
            WorldCreator.DataPath + "Highlight",
            WorldCreator.DataPath + "Highlight",
            pipeline
        );

        // The shader is rebuilt first, then the pipeline that was handed to the loader.
        graphicsShader.Rebuild();
        pipeline.Rebuild();

        computePipeline = new ManagedComputePipeline();

        var graphic = WorldCreator.Renderer.Graphics;

        // 16×16×1 thread groups; every dispatch in this class divides the texture size by 16 and
        // rounds up.
        computePipeline.Description.ThreadGroupSizeX = computePipeline.Description.ThreadGroupSizeY = 16;
        computePipeline.Description.ThreadGroupSizeZ = 1;
        // Element order must match computeResourceSet in UpdateHighlight: opBuffer, lastTexture,
        // height texture, highlightTexture, sampler.
        computePipeline.Description.ResourceLayouts = new[]
        {
            graphic.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription(nameof(Operation), ResourceKind.UniformBuffer, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(nameof(Texture), ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(nameof(Texture), ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(nameof(Texture), ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(nameof(Sampler), ResourceKind.Sampler, ShaderStages.Compute)
                )
            )
        };

        computeShader = ResourceHelper.LoadCompilableComputeShader
        (
            WorldCreator.DataPath + "BaseShapeEditor",
            computePipeline
        );

        computeShader.Rebuild();
        computePipeline.Rebuild();

        // Linear filtering with clamped U and V, so resampling near the edges does not wrap to the
        // opposite side.
        var linearClamp = SamplerDescription.Linear;
        linearClamp.AddressModeU = linearClamp.AddressModeV = SamplerAddressMode.Clamp;

        fillSampler = WorldCreator.Renderer.Graphics.ResourceFactory.CreateSampler(linearClamp);

        fillComputePipeline = new ManagedComputePipeline();

        fillComputePipeline.Description.ThreadGroupSizeX = fillComputePipeline.Description.ThreadGroupSizeY = 16;
        fillComputePipeline.Description.ThreadGroupSizeZ = 1;
        // Element order must match the set built in PerformOperation: old height texture, new
        // texture, fillSampler, noiseFillBuffer.
        fillComputePipeline.Description.ResourceLayouts = new[]
        {
            WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription(nameof(Texture), ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(nameof(Texture), ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(nameof(Sampler), ResourceKind.Sampler, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("NoiseFillBuffer", ResourceKind.UniformBuffer, ShaderStages.Compute)
                )
            )
        };

        fillShader = ResourceHelper.LoadCompilableComputeShader
        (
            WorldCreator.DataPath + "CustomBaseShape",
            fillComputePipeline
        );

        fillShader.Rebuild();
        fillComputePipeline.Rebuild();

        opBuffer.Update(null);

        highlightBuffer.Update(null);

        baseShapeComputePipeline = new ManagedComputePipeline();

        var g = WorldCreator.Renderer.Graphics;

        baseShapeComputePipeline.Description.ThreadGroupSizeX = baseShapeComputePipeline.Description.ThreadGroupSizeY = 16;
        baseShapeComputePipeline.Description.ThreadGroupSizeZ = 1;
        // Uniform, read-only source, read-write target; ResetFromBaseShape builds two sets from
        // this layout with the textures swapped so that passes can alternate.
        baseShapeComputePipeline.Description.ResourceLayouts = new[]
        {
            g.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                    new ResourceLayoutElementDescription("BaseShapeBuffer", ResourceKind.UniformBuffer, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(nameof(Texture), ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription(nameof(Texture), ResourceKind.TextureReadWrite, ShaderStages.Compute)
                )
            )
        };

        baseShapeComputeShader = ResourceHelper.LoadCompilableComputeShader
        (
            WorldCreator.DataPath + "ApplyBaseShape",
            baseShapeComputePipeline
        );

        baseShapeBuffer = new ManagedConstantBuffer<StepPassData>();
        baseShapeBuffer.Update(null);

        noiseFillBuffer = new ManagedConstantBuffer<InitialPassData>();
        noiseFillBuffer.Update(null);

        // Draws the viewport hint box and drag gizmos each time the UI renders.
        WorldCreator.OnBeforeUIRender += RenderViewportText;
    }


    /// <summary>
    /// Queues a rebuild from the procedural base shape and records it. Adding the same operation to
    /// opActionBuffer before RecordAction copies that buffer means the "previous" replay list also
    /// starts with the rebuild, so both recorded directions regenerate from the base shape.
    /// </summary>
    public void Create()
    {
        operationQueue.Enqueue(new OperationInfo
        (
            WorldCreator.Properties.BiomeSettings.SelectedBiome,
            new Operation
            {
                Type = (uint)OperationType.ResetFromBaseShape
            }
        ));
        opActionBuffer.Add(new OperationInfo
        (
            WorldCreator.Properties.BiomeSettings.SelectedBiome,
            new Operation
            {
                Type = (uint) OperationType.ResetFromBaseShape,
            }
        ));
        RecordAction();
    }

    /// <summary>
    /// Records with an empty queue, so the new replay list is whatever actionClearBuffer holds at
    /// this point.
    /// </summary>
    public void Delete()
    {
        RecordAction();
    }
    /// <summary>
    /// Drops queued operations and history and disposes the two textures this class creates.
    /// currentReference and lastDepth are only cleared, because they point at textures owned
    /// elsewhere. Setting selectionChanged forces the resource sets to be rebuilt on the next
    /// frame, and lastUsedTilePosition goes back to tile (0,0).
    /// </summary>
    public void Reset()
    {
        opActionBuffer.Clear();
        actionClearBuffer.Clear();
        operationQueue.Clear();
        modificationPending = false;
        registerHighlight = false;
        dragging = false;
        currentReference = null;
        localMousePosition = null;
        highlightTexture?.Dispose();
        highlightTexture = null;
        lastTexture?.Dispose();
        lastTexture = null;
        lastDepth = null;
        buffer2HighlightIndex = 0;
        resetReference = false;
        keepHighlightActive = null;

        modificationPending = false;
        registerHighlight = false;
        buffer2HighlightIndex = 0;

        lastUsedTilePosition = new StoreVector2<int>();
        selectionChanged = true;
    }

    /// <summary>
    /// Queues a height clear followed by a selection clear; they run in that order when the queue
    /// is drained. Callers that batch this with other operations can skip recording.
    /// </summary>
    public void Clear(bool recordAction)
    {
        operationQueue.Enqueue(new OperationInfo
        (
            CurrentBiome,
            new Operation
            {
                Type = (uint)OperationType.ClearHeight
            }
        ));

        operationQueue.Enqueue(new OperationInfo
        (
            CurrentBiome,
            new Operation
            {
                Type = (uint)OperationType.ClearSelection
            }
        ));

        if (recordAction) RecordAction();
    }

    /// <summary>
    /// Loads a heightmap file, resamples it into a texture the size of the current base shape, pins
    /// that copy as the new reference and queues a Transform of kind 1. Because pinning sets
    /// resetReference, Update first restores the height from the pinned copy and then applies the
    /// transform. The raw path finishes later, from the dialog callback; the other paths finish
    /// before returning.
    /// </summary>
    public void Import(string filePath)
    {
        var cl = WorldCreator.Renderer.MainCommandList;
        var baseShape = WorldCreator.Properties.BiomeSettings.SelectedBiome.CustomBaseShape;
        // Paths ending in .raw go through the raw import dialog. Paths ending in .exr go through
        // ExrConverter, and everything else goes through ImageSharp as a 16-bit float texture.
        if (filePath.EndsWith(".raw", StringComparison.InvariantCultureIgnoreCase))
        {
            // The callback does nothing unless the dialog returned Ok; the settings in
            // result.Item2 describe the header size, bit depth, byte order and dimensions.
            WorldCreator.UIManager.Canvases[0].ShowDialog(UIDialog.CreateRawImport(filePath, result =>
            {
                if (result.Item1 != UIDialog.DialogResult.Ok) return;
                try
                {
                    var settings = result.Item2;
                    using var stream = File.OpenRead(filePath);
                    // Skips the header bytes before reading sample data.
                    stream.Position += settings.HeaderSize;
                    // The buffer is sized from the settings, and the loop reads until it is full
                    // or the stream ends; a short file leaves the remaining bytes zero.
                    var data = new byte[settings.GetFileSize()];
                    int offset = 0;
                    int read;
                    while ((read = stream.Read(data, offset, data.Length - offset)) != 0) offset += read;

                    // Big-endian 16-bit samples are turned into little-endian order by swapping
                    // each byte pair, so bytes AB become BA.
                    if (settings.BitDepth == RawBitDepth.Int16 && settings.BigEndian)
                    {
                        for (int count = data.Length / 2, i = 0; i < count; i++)
                        {
                            int index = i * 2;
                            Helper.Swap(ref data[index], ref data[index + 1]);
                        }
                    }
                    else if (settings.BitDepth == RawBitDepth.Float32 && settings.BigEndian)
                    {
                        for (int count = data.Length / 4, i = 0; i < count; i++)
                        {
                            int index = i * 4;
                            Helper.Swap(ref data[index], ref data[index + 3]);
                            Helper.Swap(ref data[index + 1], ref data[index + 2]);
                        }
                    }

                    // Int16 is read as normalised unsigned 0..1 data, and Int8 and any unlisted
                    // depth as 8-bit normalised data.
                    var format = settings.BitDepth switch
                    {
                        RawBitDepth.Float32 => PixelFormat.R32_Float,
                        RawBitDepth.Int16 => PixelFormat.R16_UNorm,
                        RawBitDepth.Int8 => PixelFormat.R8_UNorm,
                        _ => PixelFormat.R8_UNorm
                    };

                    uint width = (uint) settings.Width;
                    uint height = (uint) settings.Height;
                    // The texture is described with a full mip chain, but only level 0 is uploaded
                    // from the file data.
                    var importedTexture = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(
                        TextureDescription.Texture2D(width, height, TextureHelper.ComputeMipLevels(width, height), 1, format,
                            TextureUsage.Sampled | TextureUsage.GenerateMipmaps));
                    WorldCreator.Renderer.Graphics.UpdateTexture(importedTexture, data, 0, 0, 0, width, height, 1, 0, 0);

                    // The GPU copy, enqueue and recording are postponed through DeferAction; the
                    // surrounding try/catch covers only the file read and upload, not this later
                    // work.
                    WorldCreator.DeferAction(() =>
                    {
                        // The copy takes the base shape texture's description, so
                        // CopyResampleTexture scales any imported resolution to the current grid.
                        var copy = TextureExtensions.CreateNew(baseShape.Texture);
                        // The command list is opened if needed and flushed before the resample,
                        // then flushed again so the copy has finished before it is pinned and the
                        // import is disposed.
                        if(!cl.CommandBufferBegun) cl.Begin();
                        WorldCreator.Renderer.FlushCommandsAndWait(cl, true, false);
                        cl.CopyResampleTexture(importedTexture, copy);
                        WorldCreator.Renderer.FlushCommandsAndWait(cl, false, false);

                        // Transform with OperationMode 1 is the same operation RotateRight queues;
                        // ModificationStarted is passed as true so the imported data is
                        // snapshotted before the shader runs.
                        var operation = new Operation
                        {
                            Type = (uint) OperationType.Transform,
                            OperationMode = (uint) 1
                        };

                        operationQueue.Enqueue(new OperationInfo(CurrentBiome, operation, 0, 0, true));

                        // Pinning clears the replay list to just the queued transform and makes
                        // the copy the reference that later replays restore from.
                        RecordAction(false, copy);

                        importedTexture.Dispose();
                    });
                }
                catch (Exception ex)
                {
                    // A read or upload failure is logged and no action is recorded.
                    Logger.Log("Failed to import heightmap!", ex, LogType.Error);
                }
            }));

            return;
        }

        var import = filePath.EndsWith(".exr", StringComparison.InvariantCultureIgnoreCase) ? ExrConverter.LoadTexture(filePath) : new ImageSharpTextureR16f(filePath).CreateDeviceTexture(WorldCreator.Renderer.Graphics, WorldCreator.Renderer.Graphics.ResourceFactory);
        // A null texture from the loaders is logged and aborts the import before anything is
        // queued.
        if (import is null)
        {
            Logger.Log("Failed to import heightmap at path: \"" + filePath + "\"", LogType.Error);
            return;
        }
        // Same resample, pin and transform sequence as the raw path, done immediately on the main
        // command list.
        var localCopy = TextureExtensions.CreateNew(baseShape.Texture);

        if(!cl.CommandBufferBegun) cl.Begin();
        WorldCreator.Renderer.FlushCommandsAndWait(cl, true, false);
        cl.CopyResampleTexture(import, localCopy);
        WorldCreator.Renderer.FlushCommandsAndWait(cl, false, false);

        operationQueue.Enqueue(new OperationInfo(CurrentBiome, new Operation
        {
            Type = (uint) OperationType.Transform,
            OperationMode = (uint) 1
        }, 0, 0, true));
        RecordAction(false, localCopy);

        import.Dispose();
    }

    /// <summary>
    /// Copies the biome map's height texture into the base shape and then queues a Scale operation
    /// carrying the map's HeightScale in Position.X. It returns early when there is no map texture
    /// or when RequestHeightExport refuses, in which case it shows a dialog.
    /// </summary>
    public void ApplyMap()
    {
        var b = WorldCreator.Properties.BiomeSettings.SelectedBiome;
        if (b?.CustomBaseShape.MapTexture is null) return;
        if (!b.Map.RequestHeightExport(b))
        {
            WorldCreator.UIManager.Canvases[0].ShowDialog(UIDialog.CreateOk(Strings.Map_FailedToGetPermission, _ => {}));
            return;
        }
        var cl = WorldCreator.Renderer.MainCommandList;

        var baseShape = CurrentBiome.CustomBaseShape;
        var localCopy = TextureExtensions.CreateNew(baseShape.Texture);

        // The command list is re-begun only if it was recording on entry, so the caller's
        // recording state is preserved after the flushes.
        var flushed = cl.CommandBufferBegun;
        if (flushed) WorldCreator.Renderer.FlushCommandsAndWait(cl, true, false);
        else cl.Begin();
        cl.CopyResampleTexture(b.CustomBaseShape.MapTexture, localCopy);
        WorldCreator.Renderer.FlushCommandsAndWait(cl, false, false);
        if (flushed) cl.Begin();

        // Scale is Type 254, so UpdateHighlight sends it to the compute shader rather than to the
        // CPU-side switch.
        operationQueue.Enqueue(new OperationInfo
        (
            CurrentBiome, new Operation
            {
                Type = (uint) OperationType.Scale,
                Position = new Vector2(b.Map.HeightScale, 0)
            }));
        // The copied map becomes the pinned reference, so the queued Scale is the only operation
        // in the new replay list.
        RecordAction(false, localCopy);
    }

    /// <summary>
    /// The four transform commands differ only in OperationMode: 0 from RotateLeft, 1 from
    /// RotateRight, 2 from FlipZ and 3 from FlipX. Each is queued with ModificationStarted so the
    /// pre-transform texture is snapshotted, and each is recorded as its own action.
    /// </summary>
    public void RotateLeft()
    {
        operationQueue.Enqueue(new OperationInfo(CurrentBiome, new Operation
        {
            Type = (uint) OperationType.Transform,
            OperationMode = (uint) 0
        }, 0, 0, true));
        RecordAction();
    }

    public void RotateRight()
    {
        operationQueue.Enqueue(new OperationInfo(CurrentBiome, new Operation
        {
            Type = (uint) OperationType.Transform,
            OperationMode = (uint) 1
        }, 0, 0, true));
        RecordAction();
    }

    public void FlipX()
    {
        operationQueue.Enqueue(new OperationInfo(CurrentBiome, new Operation
        {
            Type = (uint) OperationType.Transform,
            OperationMode = (uint) 3
        }, 0, 0, true));
        RecordAction();
    }

    public void FlipZ()
    {
        operationQueue.Enqueue(new OperationInfo(CurrentBiome, new Operation
        {
            Type = (uint) OperationType.Transform,
            OperationMode = (uint) 2
        }, 0, 0, true));
        RecordAction();
    }
    public void ResetFromBaseShape(bool recordAction)
    {
        // Does nothing until the base shape reports it has been created.
        if(!WorldCreator.Properties.BiomeSettings.SelectedBiome.CustomBaseShape.Created) return;
        operationQueue.Enqueue(new OperationInfo
        (
            CurrentBiome,
            new Operation
            {
                Type = (uint) OperationType.ResetFromBaseShape
            }
        ));

        if (recordAction) RecordAction();
    }

    /// <summary>
    /// Builds a replay list for the current state and registers two history closures. With
    /// keepOldActions, used at the end of a drag, the per-frame drag operations are collapsed:
    /// actionClearBuffer becomes opActionBuffer plus only the drag's last operation, marked
    /// ModificationStarted. For example, with buffer2HighlightIndex 10 and 40 buffered operations,
    /// only the 40th survives after the old history. The collapse is skipped, with a log message,
    /// if operations are still queued. With pin, history restarts from the pinned texture.
    /// </summary>
    private void RecordAction(bool keepOldActions = false, Texture? pin = null)
    {
        if (keepOldActions && actionClearBuffer.Count > buffer2HighlightIndex)
        {
            if (operationQueue.Count != 0) Logger.Write("Can't keep old actions while wanting to record!");
            else
            {
                var last = actionClearBuffer[^1];
                last.ModificationStarted = true;
                actionClearBuffer.Clear();
                actionClearBuffer.AddRange(opActionBuffer);
                actionClearBuffer.Add(last);
            }
        }

        // The "previous" list is the replay list as it stood before this action; the "new" list is
        // the executed operations plus anything still queued.
        var previousOperations = new List<OperationInfo>(opActionBuffer);
        var newOperations = new List<OperationInfo>(actionClearBuffer);
        if (pin is not null)
        {
            newOperations.Clear();
            actionClearBuffer.Clear();
            resetReference = true;
        }
        foreach (var operationInfo in operationQueue) newOperations.Add(operationInfo);
        opActionBuffer.Clear();
        opActionBuffer.AddRange(newOperations);
        var customBaseShape = CurrentBiome.CustomBaseShape;
        var previousReferenceTexture = customBaseShape.ReferenceTexture;
        var previousReferenceSubdivision = customBaseShape.ReferenceSubdivision;
        var currentSubdivision = customBaseShape.Subdivision;
        // The pin becomes the reference at the current subdivision, and the previous reference is
        // kept so the second closure can restore it.
        if (pin is not null) customBaseShape.SetReference(pin, currentSubdivision);

        // Each closure replays one list from scratch: it clears the queue, enqueues the list, sets
        // resetReference so Update restores the reference texture before the operations run again,
        // and shows the overlay at full strength. The first closure uses the new list and pinned
        // reference, the second the previous list and previous reference.
        ActionManager.Get.Add(Strings.BaseShapeEditor, () =>
        {
            operationQueue.Clear();
            foreach (var operationInfo in newOperations)
            {
                operationQueue.Enqueue(operationInfo);
            }

            resetReference = true;
            opActionBuffer.Clear();
            opActionBuffer.AddRange(newOperations);
            actionClearBuffer.Clear();
            registerHighlight = true;
            highlightFade = 4;
            if (pin is not null)
            {
                customBaseShape.SetReference(pin, currentSubdivision);
            }
        }, () =>
        {
            operationQueue.Clear();
            foreach (var operationInfo in previousOperations)
            {
                operationQueue.Enqueue(operationInfo);
            }

            resetReference = true;
            opActionBuffer.Clear();
            opActionBuffer.AddRange(previousOperations);
            actionClearBuffer.Clear();
            registerHighlight = true;
            highlightFade = 4;
            if (pin is not null)
            {
                customBaseShape.SetReference(previousReferenceTexture, previousReferenceSubdivision);
            }
        }, null);
        // Keeps the overlay at full strength for a moment after any recorded change.
        highlightFade = 4;
    }

    /// <summary>
    /// Moves the height texture one subdivision level, from lastSubdivision to newSubdivision. It
    /// ends and submits the main command list and waits for the device, so the list must be
    /// recording on entry. It then fills a new R32_Float texture of side 2^newSubdivision from the
    /// old one with the fill shader, swaps it into the biome, and re-begins the list. For example,
    /// a new level of 9 gives a 512×512 texture and a 32×32 dispatch. newSubdivision must be at
    /// least 1 because LevelStep is indexed at newSubdivision − 1.
    /// </summary>
    private void PerformOperation(Biome biome, int newSubdivision, int lastSubdivision)
    {
        var cl = WorldCreator.Renderer.MainCommandList;
        cl.End();
        WorldCreator.Renderer.Graphics.SubmitCommands(cl);
        WorldCreator.Renderer.Graphics.WaitForIdle();

        uint size = (uint) 1 << newSubdivision;
        var texture = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(
            TextureDescription.Texture2D(size, size, 1, 1, PixelFormat.R32_Float,
                TextureUsage.Sampled | TextureUsage.Storage));
        texture.Name = nameof(texture);

        var resourceSet = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(
            new ResourceSetDescription(fillComputePipeline.Description.ResourceLayouts[0],
                biome.CustomBaseShape.Texture, texture, fillSampler, noiseFillBuffer.DeviceBuffer));

        // Only the sign matters: a positive value (going up a level) sets IsFirstPass to 1 for the
        // fill shader.
        int sign = newSubdivision - lastSubdivision;

        //Resample height map
        cl.Begin();

        int tempSubdivision = newSubdivision;
        {
            uint umax = (uint) 1 << tempSubdivision;
            // Per-level noise strength from LevelStep, scaled by 0.01 and then by GeneralStrength.
            float yScaleLevel = biome.LevelStep[tempSubdivision - 1] * 0.01f;

            noiseFillBuffer.Data.Size2 = new StoreVector2<uint>(umax, umax);
            noiseFillBuffer.Data.Seed = WorldCreator.Properties.TerrainBase.Seed;
            noiseFillBuffer.Data.Strength = yScaleLevel * biome.GeneralStrength;
            // Offsets are multiplied by the new side length, so they are expressed in texels at
            // this resolution.
            noiseFillBuffer.Data.Offset2 =
                new StoreVector2<float>(biome.OffsetX * umax, biome.OffsetZ * umax);
            noiseFillBuffer.Data.Cutoff = new StoreVector2<float>(biome.Cutoff.Min, biome.Cutoff.Max);
            noiseFillBuffer.Data.IsFirstPass = sign > 0 ? 1U : 0U;
            noiseFillBuffer.Update(WorldCreator.Renderer.MainCommandList);

            WorldCreator.Renderer.MainCommandList.SetPipeline(fillComputePipeline.Pipeline);
            WorldCreator.Renderer.MainCommandList.SetComputeResourceSet(0, resourceSet);
            WorldCreator.Renderer.MainCommandList.Dispatch((uint) Math.Ceiling(texture.Width / (float) 16),
                (uint) Math.Ceiling(texture.Height / (float) 16), 1);
            WorldCreator.Renderer.MainCommandList.End();

            // The device must be idle before the resource set is disposed and the old texture is
            // replaced in the biome.
            WorldCreator.Renderer.Graphics.SubmitCommands(WorldCreator.Renderer.MainCommandList);
            WorldCreator.Renderer.Graphics.WaitForIdle();

            resourceSet.Dispose();

            biome.CustomBaseShape.Subdivision = newSubdivision;
            biome.CustomBaseShape.SetTexture(texture);

            WorldCreator.Renderer.MainCommandList.Begin();
            // Forced so the highlight texture is recreated at the new size and the selection is
            // cleared without entering history.
            UpdateHighlight(WorldCreator.Renderer.MainCommandList, true);
        }
    }

    /// <summary>
    /// Regenerates the height texture from the procedural base shape in passes of doubling size,
    /// from 2×2 up to 2^Subdivision. Passes alternate between two resource sets, so one texture is
    /// read while the other is written. Even passes write the biome texture and odd passes write
    /// the temporary one. At the biome's start step, the GPU base-shape generator output is copied
    /// into both textures instead of running a noise pass.
    /// </summary>
    private void ResetFromBaseShape(CommandList cl)
    {
        var graphics = WorldCreator.Renderer.Graphics;
        var biome = WorldCreator.Properties.BiomeSettings.SelectedBiome;

        var texture = graphics.ResourceFactory.CreateTexture(TextureDescription.Texture2D(biome.CustomBaseShape.Texture.Width,
            biome.CustomBaseShape.Texture.Height, 1, 1, PixelFormat.R32_Float, TextureUsage.Sampled | TextureUsage.Storage));
        try
        {
            texture.Name = nameof(texture);

            var baseShapeData = baseShapeBuffer;
            var terrainBase = WorldCreator.Properties.TerrainBase;
            baseShapeData.Data.Seed = terrainBase.Seed;
            baseShapeData.Data.LevelScale = 1u;
            // LevelScale doubles once for every LevelStep entry up to and including the first
            // nonzero one; for example, steps [0, 0, 0.5, …] give 1→2→4→8, and all-zero steps give
            // 2^count.
            foreach (var f in biome.LevelStep)
            {
                baseShapeData.Data.LevelScale <<= 1;
                if (f > float.Epsilon) break;
            }
            baseShapeData.Data.Cutoff = new StoreVector2<float>(biome.Cutoff.Min, biome.Cutoff.Max);
            baseShapeData.Data.OperationKind = (uint)biome.Operation;
            // The noise height range is divided by the terrain height scale, so the shader works
            // in normalised height.
            baseShapeData.Data.HeightRange = new StoreVector2<float>(biome.BaseShape.NoiseHeight.Min / terrainBase.GetHeightScale(),
                biome.BaseShape.NoiseHeight.Max / terrainBase.GetHeightScale());

            // set reads the temporary texture and writes the biome texture; otherSet is the
            // reverse.
            var set = graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                baseShapeComputePipeline.Description.ResourceLayouts[0], baseShapeBuffer.DeviceBuffer, texture,
                biome.CustomBaseShape.Texture
            ));

            try
            {
                var otherSet = graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                    baseShapeComputePipeline.Description.ResourceLayouts[0], baseShapeBuffer.DeviceBuffer,
                    biome.CustomBaseShape.Texture, texture
                ));

                try
                {
                    cl.SetPipeline(baseShapeComputePipeline);
                    var subdivision = biome.CustomBaseShape.Subdivision;
                    var minSkipStep = biome.GetStartStep();

                    for (var i = 0; i < subdivision; i++)
                    {
                        var n = i + 1;
                        var size = (uint) 1 << n;

                        var noise = biome.LevelStep[n - 1] * 0.01f;

                        // The generator is sampled at the start step, or on the last pass when the
                        // start step lies beyond the current subdivision, so its output is used
                        // exactly once.
                        var renderHeight = n == minSkipStep || (minSkipStep >= subdivision && i == subdivision - 1);

                        baseShapeData.Data.StepSize = size;
                        baseShapeData.Data.Strength = noise * biome.GeneralStrength;
                        baseShapeData.Data.LevelStep = noise;
                        baseShapeData.Data.Offset3 =
                            new StoreVector2<float>(biome.OffsetX * size, biome.OffsetZ * size);
                        baseShapeData.Data.Size3 = new StoreVector2<uint>(size, size);

                        baseShapeData.Update(cl);

                        if (renderHeight)
                        {
                            // Flushed before generation because GenerateTexture records on the
                            // same command list.
                            WorldCreator.Renderer.FlushCommandsAndWait(cl, true, false);

                            var sampledHeight = WorldCreator.Generator.BaseShapeGenerator.GenerateTexture(
                                WorldCreator.Generator.GeneratorData, cl, biome);
                            try
                            {
                                // A generated texture wider than the target is resampled down;
                                // otherwise it is copied texel for texel into the top-left region.
                                // Both textures get the copy so whichever one the next pass reads
                                // is current.
                                if ((sampledHeight.Width > texture.Width))
                                {
                                    cl.CopyResampleTexture(sampledHeight, texture);
                                    cl.CopyResampleTexture(sampledHeight, biome.CustomBaseShape.Texture);
                                }
                                else
                                {
                                    cl.CopyTexture(sampledHeight, 0, 0, 0, 0, 0, texture, 0, 0, 0, 0, 0,
                                        sampledHeight.Width, sampledHeight.Height, 1, 1);
                                    cl.CopyTexture(sampledHeight, 0, 0, 0, 0, 0, biome.CustomBaseShape.Texture, 0, 0, 0, 0, 0,
                                        sampledHeight.Width, sampledHeight.Height, 1, 1);
                                }

                                // Makes the transfer writes visible to the following compute
                                // passes.
                                cl.Barrier(VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.Transfer,
                                    VkPipelineStageFlags.ComputeShader);

                                WorldCreator.Renderer.FlushCommandsAndWait(cl, true, false);
                            }
                            finally
                            {
                                sampledHeight?.Dispose();
                            }
                        }
                        else
                        {
                            cl.SetPipeline(baseShapeComputePipeline);
                            // i even uses set, which writes the biome texture; i odd uses
                            // otherSet, which writes the temporary texture.
                            cl.SetComputeResourceSet(0, i % 2 != 0 ? otherSet : set);
                            cl.Dispatch((uint) Math.Ceiling(size / (float) 16), (uint) Math.Ceiling(size / (float) 16), 1);
                        }

                        // Each pass must see the previous pass's writes before it reads.
                        cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite,
                            VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
                    }

                    // When the last pass index is odd, its output is in the temporary texture and
                    // must be copied back. For example, Subdivision 4 ends on i = 3 and copies,
                    // while Subdivision 3 ends on i = 2, which already wrote the biome texture.
                    if (((subdivision - 1) % 2) == 1)
                    {
                        cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite,
                            VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.Transfer);

                        cl.CopyTexture(texture, biome.CustomBaseShape.Texture, 0, 0);
                    }

                    WorldCreator.Renderer.FlushCommandsAndWait(cl, true, false);
                }
                finally
                {
                    // Sets and the temporary texture are released in reverse order of creation,
                    // even if a pass throws.
                    otherSet?.Dispose();
                }
            }
            finally
            {
                set?.Dispose();
            }
        }
        finally
        {
            texture?.Dispose();
        }
    }

    private void UpdateRadius()
    {
        // One wheel unit changes the radius by 0.5, within 0.5 to 64.
        radius = Math.Clamp(radius + WorldCreator.Input.MouseWheelDelta * 0.5f, 0.5f, 64);
    }

    /// <summary>
    /// Starts an edit drag at the current cursor: it stores the tile-space and screen-space origins
    /// and the hit height for the drag plane. It marks the first movement as starting a
    /// modification and notes how many operations were buffered before the drag so
    /// RecordAction(true) can collapse the rest.
    /// </summary>
    private void BeginDrag()
    {
        dragging = true;
        modificationPending = true;
        mouseOffset = Vector2.Zero;
        initialMouse = curPosition;
        dragStartMouse = WorldCreator.Input.MousePosition;
        dragMouseHeight = localMousePosition?.Y ?? 0f;
        selectionModified = false;
        buffer2HighlightIndex = actionClearBuffer.Count;
    }

    /// <summary>
    /// Paints the selection when the cursor has a hit. It enqueues one operation per tile entered,
    /// carrying the segment from the previous cursor position to the current one, so fast mouse
    /// movement leaves no gaps. reset selects SetSelection; otherwise add chooses between
    /// AddSelection and RemoveSelection. For example, curPosition (12.7, 3.2) falls in tile (12,
    /// 3).
    /// </summary>
    private void Selection(bool reset, bool add)
    {
        if (localMousePosition is not null)
        {
            var localTilePosition = new StoreVector2<int>(FloatExtensions.FloorInt(curPosition.X), FloatExtensions.FloorInt(curPosition.Y));

            if (reset || (localTilePosition.X != lastUsedTilePosition.X ||
                          localTilePosition.Y != lastUsedTilePosition.Y))
            {
                selectionModified = true;
                lastUsedTilePosition = localTilePosition;
                var operation = new Operation
                {
                    NewPosition = curPosition,
                    Position = previousPosition.X == float.MinValue ? curPosition : previousPosition,
                    Radius = radius,
                    OperationMode = (uint) OperationMode,
                    Type = (uint) (reset ? OperationType.SetSelection
                        : add ? OperationType.AddSelection : OperationType.RemoveSelection)
                };

                operationQueue.Enqueue(new OperationInfo(CurrentBiome, operation));
            }
        }
    }

    /// <summary>
    /// Rebases the drag: the offset goes to zero and the screen origin moves to the current mouse.
    /// It queues an operation with that zero offset, so later movement is measured from here.
    /// UpdateInput calls this while the right button is held and when the control mode changes
    /// mid-drag.
    /// </summary>
    private void UpdateOpMovement()
    {
        mouseOffset = Vector2.Zero;
        dragStartMouse = WorldCreator.Input.MousePosition;
        var operation = new Operation
        {
            Offset = mouseOffset,
            Position = initialMouse,
            Radius = falloff,
            NewPosition = newPosition,
            OperationMode = (uint) OperationMode,
            Falloff = (uint) FalloffMode,
            Type = 5 + (uint) EditMode
        };

        operationQueue.Enqueue(new OperationInfo(CurrentBiome, operation));
    }

    private void UpdateFalloff()
    {
        var lastFalloff = falloff;
        // Wheel input changes the falloff by whole units within 1 to 32; an operation is queued
        // only if the value actually changed.
        falloff = Math.Clamp(falloff + WorldCreator.Input.MouseWheelDelta, 1f, 32);

        if (FloatExtensions.AbsFloat(falloff - lastFalloff) > float.Epsilon)
        {
            var operation = new Operation
            {
                Offset = mouseOffset / CurrentBiome.CustomBaseShape.HeightScale,
                Position = initialMouse,
                Radius = falloff,
                NewPosition = newPosition,
                OperationMode = (uint) OperationMode,
                Falloff = (uint) FalloffMode,
                Type = 5 + (uint) EditMode
            };

            operationQueue.Enqueue(new OperationInfo(CurrentBiome, operation));
        }
    }

    /// <summary>
    /// Queues the drag edit for this frame when the mouse moved, or on the first frame after
    /// BeginDrag even without movement. The offset is (start − mouse) × 0.005 divided by the base
    /// shape's HeightScale; for example, 100 px above the start gives a Y of 0.5 before that
    /// division.
    /// </summary>
    private void UpdateMovement()
    {
        var delta = WorldCreator.Input.MouseDelta;
        if (Math.Abs(delta.X) > float.Epsilon || Math.Abs(delta.Y) > float.Epsilon || modificationPending)
        {
            mouseOffset = (dragStartMouse - WorldCreator.Input.MousePosition) * 0.005f;

            var operation = new Operation
            {
                Offset = mouseOffset / CurrentBiome.CustomBaseShape.HeightScale,
                Position = initialMouse,
                Radius = falloff,
                NewPosition = newPosition,
                OperationMode = (uint) OperationMode,
                Falloff = (uint) FalloffMode,
                Type = 5 + (uint) EditMode
            };

            // The first operation of a drag carries ModificationStarted, so UpdateHighlight
            // snapshots the untouched texture for the rest of the drag to read from.
            operationQueue.Enqueue(new OperationInfo(CurrentBiome, operation, 0, 0, modificationPending));

            modificationPending = false;
        }
    }

    /// <summary>
    /// Turns mouse and keyboard state into queued operations once per frame while the custom base
    /// shape is being edited with its own texture. It casts a ray, tracks the cursor in tile units,
    /// fades the overlay, and then dispatches to MultiSelect or Immediate handling. Selection
    /// painting is recorded when its button is released, and drags are recorded when they end.
    /// </summary>
    public void UpdateInput()
    {
        var biome = WorldCreator.Properties.BiomeSettings.SelectedBiome;
        if (biome is null||
            biome.CustomBaseShape.UseMap || 
            !biome.CustomBaseShape.IsVisible() || 
            WorldCreator.Properties.BiomeSettings.SelectedProperty != BiomeProperty.CustomBaseShape ||
            WorldCreator.Properties.SelectedPropertyTab != default) return;

        if(WorldCreator.Renderer is null || WorldCreator.Renderer.MainRenderTexture is null) return;
        if (WorldCreator.UIManager.Canvases[0].IsDialogActive) return;

        var baseShape = biome.CustomBaseShape;

        var size = new Vector2(WorldCreator.Renderer.MainRenderTexture.Width, WorldCreator.Renderer.MainRenderTexture.Height);
        var screenUv = WorldCreator.Input.MousePosition / size;

        // Get ray
        var ray = WorldCreator.SceneView.Camera.GetRay(screenUv);

        // The callback stores the hit point in localMousePosition, which the rest of this method
        // reads.
        WorldCreator.SceneView.CastRay(ray, GetMouseMode, false);

        var hovering = WorldCreator.MouseInScene;

        // With no terrain hit and no drag, a left click elsewhere in the scene clears the
        // selection and the overlay fades at 5 per second.
        if (localMousePosition is null && !dragging)
        {
            if (hovering && WorldCreator.Input.IsButtonPressed(MouseButton.Left)) operationQueue.Enqueue(new OperationInfo
            (
                CurrentBiome,
                new Operation
                {
                    Type = (uint) OperationType.ClearSelection
                }
            ));

            highlightFade = MathF.Max(highlightFade - WorldCreator.DeltaTime * 5, 0);
        }
        else
        {
            if (highlightFade < 1) highlightFade += WorldCreator.DeltaTime * 5;
            previousPosition = curPosition;

            // Tile coordinates are the hit's X and Z multiplied by 2^Subdivision; for example, X
            // 0.25 at subdivision 8 gives 64.
            if (localMousePosition is not null)
                curPosition = new Vector2(localMousePosition.Value.X,
                    localMousePosition.Value.Z) * (1 << baseShape.Subdivision);
            else
                curPosition = new Vector2(float.MinValue);

            var ctrl = WorldCreator.Input.IsKeyDown(Key.ControlLeft);
            var shift = WorldCreator.Input.IsKeyDown(Key.ShiftLeft);
            var l = WorldCreator.Input.IsButtonDown(MouseButton.Left);
            var p = WorldCreator.Input.IsButtonPressed(MouseButton.Left);

            // Switching control mode mid-drag commits the current movement through
            // UpdateOpMovement and drops out of the drag without recording.
            if (previousControlMode != ControlMode && dragging)
            {
                UpdateOpMovement();
                dragging = false;
            }

            previousControlMode = ControlMode;

            //Keep highlight active until the mouse button is released
            if (keepHighlightActive is not null && !WorldCreator.Input.IsButtonDown(keepHighlightActive.Value))
            {
                // Records everything painted since the last record as a single action.
                RecordAction();
                keepHighlightActive = null;
            }

            if (ControlMode == ControlModeType.MultiSelect)
            {
                if (!dragging)
                {
                    // Ctrl turns the wheel into radius control; left paints with AddSelection and
                    // right with RemoveSelection, and the button is remembered so its release
                    // records the action.
                    if (ctrl)
                    {
                        UpdateRadius();

                        if (localMousePosition is not null)
                        {
                            if (WorldCreator.Input.IsButtonDown(MouseButton.Left))
                            {
                                Selection(false, true);
                                keepHighlightActive = MouseButton.Left;
                            }
                            else if (WorldCreator.Input.IsButtonDown(MouseButton.Right))
                            {
                                Selection(false, false);
                                keepHighlightActive = MouseButton.Right;
                            }
                        }

                        selectionModified = false;
                    }
                    else if (shift)
                    {
                        // Holding shift in MultiSelect starts an edit drag, which continues while
                        // shift stays down.
                        BeginDrag();
                    }
                    else if (hovering && ((l && keepHighlightActive == MouseButton.Left) || p))
                    {
                        Selection(p, true);
                        keepHighlightActive = MouseButton.Left;
                    }
                }
                else
                {
                    if (!WorldCreator.Input.IsKeyDown(Key.ShiftLeft))
                    {
                        // Releasing shift ends the drag and records it with the per-frame
                        // operations collapsed.
                        dragging = false;
                        RecordAction(true);
                    }
                    else
                    {
                        // Mouse drag and wheel go to the terrain edit instead of the camera on
                        // this frame.
                        WorldCreator.SceneView.Camera.IgnoreNextCameraRotate();
                        WorldCreator.SceneView.Camera.IgnoreNextScrollZoom();

                        newPosition = new Vector2();
                        // The plane has normal +Y and distance −dragMouseHeight, so it is y =
                        // dragMouseHeight; if the ray misses it, newPosition stays at zero.
                        if (ray.Intersects(new Plane(Vector3.UnitY, -dragMouseHeight), out var distance))
                        {
                            var pos = ray.GetPosition(distance);
                            newPosition = new Vector2(pos.X, pos.Z) * (1 << baseShape.Subdivision);

                            // Holding the right button rebases the drag each frame at the new
                            // projected position.
                            if (WorldCreator.Input.IsButtonDown(MouseButton.Right)) UpdateOpMovement();
                        }

                        // Movement is queued before any falloff change, so both apply in that
                        // order on this frame.
                        UpdateMovement();
                        UpdateFalloff();

                        dragging = true;
                    }
                }
            }
            else
            {
                if (!dragging)
                {
                    if (hovering)
                    {
                        // In Immediate mode, releasing the left button or holding shift starts a
                        // drag, and holding left paints, with a fresh press replacing the
                        // selection.
                        if (WorldCreator.Input.IsButtonReleased(MouseButton.Left) || WorldCreator.Input.IsKeyDown(Key.ShiftLeft))
                        {
                            BeginDrag();
                        }
                        else if (WorldCreator.Input.IsButtonDown(MouseButton.Left))
                            Selection(WorldCreator.Input.IsButtonPressed(MouseButton.Left), true);
                    }
                }
                else if (WorldCreator.Input.IsButtonReleased(MouseButton.Left))
                {
                    dragging = false;
                    RecordAction(true);
                }
                else
                {
                    WorldCreator.SceneView.Camera.IgnoreNextCameraRotate();
                    WorldCreator.SceneView.Camera.IgnoreNextScrollZoom();

                    newPosition = new Vector2();
                    if (ray.Intersects(new Plane(Vector3.UnitY, -dragMouseHeight), out var distance))
                    {
                        var pos = ray.GetPosition(distance);
                        newPosition = new Vector2(pos.X, pos.Z) * (1 << baseShape.Subdivision);

                        if (WorldCreator.Input.IsButtonDown(MouseButton.Right)) UpdateOpMovement();
                    }

                    UpdateMovement();
                    UpdateFalloff();

                    dragging = true;
                }
            }
        }
    }

    /// <summary>
    /// Ray-cast callback that stores the hit point, or null when nothing was hit.
    /// </summary>
    private void GetMouseMode(Ray ray, Vector3? hit)
    {
        if (hit.HasValue) localMousePosition = new Vector3(hit.Value.X, hit.Value.Y, hit.Value.Z);
        else localMousePosition = null;
    }

    /// <summary>
    /// Keeps highlightTexture square at the height texture's width, recreating it when the size
    /// changes. Before disposing, it ends, submits and waits on the list, then re-begins it. Then,
    /// when forced or after a history replay, it runs a ClearSelection pass; forced passes are not
    /// added to actionClearBuffer, so they never enter history.
    /// </summary>
    private void UpdateHighlight(CommandList cl, bool forceRegeneration)
    {
        uint texSize = CurrentBiome.CustomBaseShape.Texture.Width;
        if (highlightTexture is null || texSize != highlightTexture.Width)
        {
            var graphics = WorldCreator.Renderer.Graphics;

            cl.End();
            graphics.SubmitCommands(cl);
            graphics.WaitForIdle();

            highlightTexture?.Dispose();
            highlightTexture = graphics.ResourceFactory.CreateTexture(
                TextureDescription.Texture2D(texSize, texSize, 1, 1, PixelFormat.R32_UInt, TextureUsage.Sampled | TextureUsage.Storage));

            cl.Begin();
            selectionChanged = true;
            forceRegeneration = true;
        }

        if (forceRegeneration || registerHighlight)
        {
            var operationInfo = new OperationInfo
            (
                CurrentBiome,
                new Operation
                {
                    Type = (uint)OperationType.ClearSelection
                }
            );

            UpdateHighlight(cl, operationInfo, !forceRegeneration);
            registerHighlight = false;
        }
    }

    /// <summary>
    /// Executes one operation. It snapshots the height texture into lastTexture when the operation
    /// starts a modification or the size changed, and adds the operation to actionClearBuffer if
    /// requested. It rebinds the compute resources when the selection changed and reports a base
    /// shape change. It then either runs the CPU-side rebuild for Types 255 and above or dispatches
    /// the compute shader over the whole highlight texture.
    /// </summary>
    private void UpdateHighlight(CommandList cl, OperationInfo info, bool saveDuringAction = true)
    {
        var b = info.Biome;
        b.CustomBaseShape.Update(cl, true);

        var currentTexture = b.CustomBaseShape.Texture;

        bool record = info.ModificationStarted;

        // The snapshot must match the live texture's size, mip count and format for CopyTexture; a
        // new snapshot forces a copy and a resource-set rebuild.
        if (lastTexture is null || lastTexture.Width != currentTexture.Width)
        {
            //Wait for the last operation to complete to dispose the texture
            WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Renderer.MainCommandList, true, false);
            lastTexture?.Dispose();
            lastTexture = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(
                TextureDescription.Texture2D(currentTexture.Width, currentTexture.Height,
                    currentTexture.MipLevels, 1, currentTexture.Format,
                    TextureUsage.Sampled));
            record = true;
            selectionChanged = true;
        }

        // Barriers order the copy after earlier compute writes and before later compute reads.
        if (record)
        {
            cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite, VkPipelineStageFlags.ComputeShader,
                VkPipelineStageFlags.Transfer);

            cl.CopyTexture(currentTexture, lastTexture, 0, 0);

            cl.Barrier(VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.Transfer, VkPipelineStageFlags.ComputeShader);
        }

        // saveDuringAction is false only for the internal forced clear, so that operation stays
        // out of history.
        if(saveDuringAction && info.AddToAction) actionClearBuffer.Add(info);

        // The set binds lastTexture and the live height texture, so it is rebuilt when either may
        // have changed; currentReference then records which texture it was built for.
        if (selectionChanged)
        {
            WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Renderer.MainCommandList, true, false);
            computeResourceSet?.Dispose();
            computeResourceSet = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(
                new ResourceSetDescription(computePipeline.Description.ResourceLayouts[0],
                    opBuffer.DeviceBuffer, lastTexture, b.CustomBaseShape.Texture, highlightTexture,
                    WorldCreator.Renderer.Graphics.LinearSampler));

            currentReference = b.CustomBaseShape.Texture;
        }

        // Types 0 to 2 only touch the selection; every other type, including ClearSelection,
        // reports a base shape change.
        if (info.Operation.Type >= 3)
        {
            WorldCreator.Change(PropertyChangedType.BaseShapeChanged);
        }

        // ResetFromBaseShape and ChangeSubdivision run on the CPU side; a subdivision step
        // replaces the texture, so the resource sets are marked for rebuild.
        if (info.Operation.Type >= 255)
        {
            switch (info.Operation.Type)
            {
                case (uint) OperationType.ResetFromBaseShape:
                    ResetFromBaseShape(cl);
                    break;
                case (uint)OperationType.ChangeSubdivision:
                    PerformOperation(info.Biome, info.NewSubdivision, info.LastSubdivision);
                    selectionChanged = true;
                    break;
            }
        }
        else
        {
            cl.SetPipeline(computePipeline.Pipeline);
            cl.SetComputeResourceSet(0, computeResourceSet);

            uint w, h;
            // Add and remove selection pass a square footprint of ceil(radius) × 2 + 1, for
            // example radius 2.3 gives 7. Every other type passes the full texture size. The
            // dispatch always covers the whole highlight texture either way.
            if (info.Operation.Type <= 1)
            {
                w = h = (uint) MathF.Ceiling(info.Operation.Radius) * 2 + 1;
            }
            else
            {
                w = highlightTexture.Width;
                h = highlightTexture.Height;
            }

            // The whole Operation is copied first and Size is set afterwards, so the value
            // computed here replaces any Size the caller put in.
            opBuffer.Data = info.Operation;
            opBuffer.Data.Size = new StoreVector2<uint>(w, h);
            opBuffer.Update(cl);

            var groupsX = (uint) Math.Ceiling(highlightTexture.Width / (float) computePipeline.Description.ThreadGroupSizeX);
            var groupsY = (uint) Math.Ceiling(highlightTexture.Height / (float) computePipeline.Description.ThreadGroupSizeY);

            cl.Dispatch(groupsX, groupsY, 1);
            cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite,
                VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
        }
    }

    /// <summary>
    /// Runs every queued operation in order until TryDequeue finds the queue empty.
    /// </summary>
    private void UpdateDeferredOperations()
    {
        var cl = WorldCreator.Renderer.MainCommandList;
        if (operationQueue.Count > 0)
            while (true)
            {
                if (!operationQueue.TryDequeue(out var operation)) break;
                UpdateHighlight(cl, operation);
            }
    }
    

    /// <summary>
    /// Fills the overlay uniforms and rebuilds the overlay resource set when needed. Sculpt mode is
    /// 0 while shift is held or a drag is active (showing the falloff brush) and 1 otherwise
    /// (showing the selection radius). Radii are divided by 2^Subdivision, so 8 tiles at
    /// subdivision 8 gives 0.03125. A missing hit sends float.MaxValue as the cursor.
    /// </summary>
    private void UpdateShapeEditor(Biome biome, CommandList cl)
    {
        float heightScale = 1 << biome.CustomBaseShape.Subdivision;

        uint type = WorldCreator.Input.IsKeyDown(Key.ShiftLeft) || dragging ? 0u : 1u;
        highlightBuffer.Data.ViewMatrix = WorldCreator.SceneView.Camera.View;
        highlightBuffer.Data.ProjectionMatrix = WorldCreator.SceneView.Camera.Projection;
        highlightBuffer.Data.CameraPosition = WorldCreator.SceneView.Camera.Position;
        highlightBuffer.Data.BrushRadius = (type == 1 ? radius : falloff) / heightScale;
        highlightBuffer.Data.SculptMode = type;
        highlightBuffer.Data.FalloffKind = (uint)FalloffMode;
        highlightBuffer.Data.CursorPosition = localMousePosition.HasValue ? new Vector2(localMousePosition.Value.X, localMousePosition.Value.Z) : new Vector2(float.MaxValue);

        highlightBuffer.Data.GridScale = heightScale;
        highlightBuffer.Data.EditBlend = FloatExtensions.Saturate(highlightFade);
        highlightBuffer.Update(cl);

        // The command list must be recording on entry; it is ended, submitted and drained so the
        // old set is no longer in use when disposed, then begun again.
        if (selectionChanged || WorldCreator.SceneView.SceneDepthTexture != lastDepth)
        {
            //Wait until drawing is done with old resource sets before updating the resource set
            cl.End();
            WorldCreator.Renderer.Graphics.SubmitCommands(cl);
            WorldCreator.Renderer.Graphics.WaitForIdle();

            highlightResourceSet?.Dispose();
            highlightResourceSet = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(
                new ResourceSetDescription(pipeline.Description.ResourceLayouts[0],
                    highlightBuffer.DeviceBuffer, WorldCreator.SceneView.SceneDepthTexture, highlightTexture,
                    WorldCreator.Renderer.Graphics.LinearSampler));

            lastDepth = WorldCreator.SceneView.SceneDepthTexture;
            cl.Begin();
        }
    }

    /// <summary>
    /// Per-frame GPU step while the custom base shape is being edited. It builds the reference
    /// texture if missing and restores from it when a replay is pending. It then refreshes the
    /// highlight and drains the queue, and finally uploads overlay data unless the overlay is
    /// invisible and nothing changed. The command list is begun here and always submitted before
    /// returning.
    /// </summary>
    public void Update()
    {
        var biome = WorldCreator.Properties.BiomeSettings.SelectedBiome;
        if (biome is null || !biome.CustomBaseShape.IsVisible() ||
            WorldCreator.Properties.BiomeSettings.SelectedProperty != BiomeProperty.CustomBaseShape ||
            WorldCreator.Properties.SelectedPropertyTab != default)
            return;

        var cl = WorldCreator.Renderer.MainCommandList;
        cl.Begin();

        selectionChanged = currentReference != biome.CustomBaseShape.Texture;

        if (biome.CustomBaseShape.ReferenceTexture is null)
        {
            biome.CustomBaseShape.RebuildReference(cl);
        }

        // Restoring before the queue is drained makes replayed operation lists start from the
        // reference rather than from the edited state.
        if (resetReference)
        {
            biome.CustomBaseShape.ResetFromReference(biome, cl);
            resetReference = false;
            WorldCreator.Change(PropertyChangedType.BaseShapeChanged);
        }

        UpdateHighlight(cl, false);
        UpdateDeferredOperations();

        if (!selectionChanged && (highlightFade < float.Epsilon))
        {
            cl.End();
            WorldCreator.Renderer.Graphics.SubmitCommands(cl);
            return;
        }

        UpdateShapeEditor(biome, cl);
        cl.End();
        WorldCreator.Renderer.Graphics.SubmitCommands(cl);
    }

    /// <summary>
    /// Draws the selection overlay into fb unless the base shape uses a map, a dialog is open, or
    /// the overlay has faded out with no change. No vertex buffer is bound, so the three vertices'
    /// positions come from the Highlight vertex shader.
    /// </summary>
    public void Render(CommandList cl, Framebuffer fb)
    {
        var biome = WorldCreator.Properties.BiomeSettings.SelectedBiome;
        if (biome is not { CustomBaseShape.UseMap: false } || !biome.CustomBaseShape.IsVisible() ||
            WorldCreator.Properties.BiomeSettings.SelectedProperty != BiomeProperty.CustomBaseShape ||
            WorldCreator.Properties.SelectedPropertyTab != default)
            return;

        if (WorldCreator.UIManager.Canvases[0].IsDialogActive) return;

        selectionChanged = currentReference != biome.CustomBaseShape.Texture;
        if (!selectionChanged && (highlightFade < float.Epsilon))
            return;

        UpdateShapeEditor(biome, cl);

        cl.SetFramebuffer(fb);
        cl.SetPipeline(pipeline.Pipeline);
        cl.SetFullViewport(0);
        cl.SetGraphicsResourceSet(0, highlightResourceSet);

        cl.Draw(3);
    }

    /// <summary>
    /// A 10 px cross drawn black at 3 px and then white at 2 px, so it stays visible on both light
    /// and dark backgrounds.
    /// </summary>
    private void DrawCross(SKCanvas canvas, SKPoint point)
    {
        using (var paint = new SKPaint())
        {
            paint.IsStroke = true;
            paint.Color = SKColors.Black;
            paint.IsAntialias = true;
            paint.StrokeCap = SKStrokeCap.Round;
            paint.StrokeWidth = 3f;
            float size = 5f;
            canvas.DrawLine(point.X - size, point.Y, point.X + size, point.Y, paint);
            canvas.DrawLine(point.X, point.Y - size, point.X, point.Y + size, paint);
            paint.Color = SKColors.White;
            paint.StrokeWidth = 2f;
            canvas.DrawLine(point.X - size, point.Y, point.X + size, point.Y, paint);
            canvas.DrawLine(point.X, point.Y - size, point.X, point.Y + size, paint);
        }
    }

    /// <summary>
    /// Horizontal slider for Align whose fill follows the mouse. amount is (mouse.X − start.X) ×
    /// 0.0025, clamped to 0..1, and the fill width is amount × 400 px. Moving 200 px right gives
    /// 0.5, a 200 px fill and a label of 50.
    /// </summary>
    private void DrawAlignSlider(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        var fillColor = new SKColor(170, 170, 255, 200);
        var backgroundColor = new SKColor(128, 128, 255, 128);
        float amount = FloatExtensions.Saturate(-mouseOffset.X * 0.5f);
        float barHeight = 50f;
        var start = dragStartMouse;
        var rect = new SKRect(start.X, start.Y - barHeight, start.X + 400f, start.Y);
        var border = rect;
        paint.Color = backgroundColor;
        canvas.DrawRect(rect, paint);
        paint.IsStroke = false;
        paint.Color = fillColor;
        rect.Right = start.X + amount / 0.005f * 2f;
        canvas.DrawRect(rect, paint);
        paint.Color = new SKColor(255, 255, 255, 150);
        paint.IsStroke = true;
        paint.StrokeWidth = 2f;
        canvas.DrawRect(border, paint);
        paint.Color = new SKColor(255, 255, 255, 150);
        paint.IsStroke = false;
        paint.TextAlign = SKTextAlign.Right;
        var textBounds = default(SKRect);
        paint.TextSize = 55f;
        paint.MeasureText("", ref textBounds);
        paint.IsAntialias = true;
        canvas.DrawText(FloatExtensions.RoundInt(amount * 100f).ToString() + "", new SKPoint(border.Right, border.Bottom - 5f), paint);
    }

    /// <summary>
    /// Draws a translucent hint box with three centred lines at 60% of the viewport width, then,
    /// during a drag, a gizmo for the current EditMode anchored at the screen point where the drag
    /// started.
    /// </summary>
    private void RenderViewportText(SKCanvas canvas)
    {
        var biome = WorldCreator.Properties.BiomeSettings.SelectedBiome;
        if (biome is null || !biome.CustomBaseShape.IsVisible() ||
            WorldCreator.Properties.BiomeSettings.SelectedProperty != BiomeProperty.CustomBaseShape ||
            WorldCreator.Properties.SelectedPropertyTab != default)
            return;

        var viewport = WorldCreator.UIManager.Canvases[0].GetRoot(UILayer.Default).FindControl(control => control.Name == "", true, false);
        float lineHeight = 30f;
        float boxWidth = 650f;
        float textY = viewport.GlobalBounds.Height - lineHeight * 3f;
        float centerX = viewport.GlobalBounds.Width * 0.6f;

        using var textPaint = new SKPaint
        {
            TextSize = 28f,
            IsAntialias = true,
            Typeface = WorldCreator.UIManager.GlobalTypeFace,
            TextAlign = SKTextAlign.Center
        };
        textPaint.Color = new SKColor(0, 0, 0, 128);
        canvas.DrawRoundRect(new SKRect(centerX - boxWidth / 2f, textY - lineHeight, centerX + boxWidth / 2f, textY + lineHeight * 2.4f), 15f, 15f, textPaint);
        textPaint.Color = SKColors.White;
        canvas.DrawText("".ToUpperInvariant(), new SKPoint(centerX, textY), textPaint);
        canvas.DrawText("".ToUpperInvariant(), new SKPoint(centerX, textY + lineHeight), textPaint);
        canvas.DrawText("".ToUpperInvariant(), new SKPoint(centerX, textY + lineHeight * 2f), textPaint);

        if (!dragging) return;

        var origin = new SKPoint(dragStartMouse.X, dragStartMouse.Y);
        using (var paint = new SKPaint { IsAntialias = true })
        {
            switch (EditMode)
            {
                case EditModeType.Add:
                case EditModeType.Pull:
                case EditModeType.Push:
                {
                    // Vertical ruler for height edits. unit is the number of pixels per height
                    // unit, because the shown height is the drag distance × 0.005 × heightScale;
                    // for example, heightScale 2 gives 100 px per unit. Major ticks fall every 25
                    // units and minor ticks every 5, over 9 majors, giving an extent of 225 units
                    // either way. Pull keeps only the upper half and clamps height to at least 0;
                    // Push does the reverse.
                    var activeColor = SKColors.White;
                    var inactiveColor = new SKColor(200, 200, 200);
                    var mouse = WorldCreator.Input.MousePosition;
                    float heightScale = WorldCreator.Properties.TerrainBase.GetHeightScale();
                    float unit = 1f / (heightScale * 0.005f);
                    paint.StrokeWidth = 2f;
                    paint.IsAntialias = false;
                    paint.IsStroke = true;
                    float barHalfWidth = 15f;
                    int minorStep = 5;
                    int majorStep = 25;
                    int minorCount = majorStep / minorStep;
                    int majorCount = 9;
                    float extent = majorCount * unit * minorCount * minorStep;
                    var fadeShader = SKShader.CreateLinearGradient(new SKPoint(dragStartMouse.X, dragStartMouse.Y),
                        new SKPoint(dragStartMouse.X, dragStartMouse.Y + unit * majorCount * majorStep),
                        new[] { SKColors.White, new SKColor(255, 255, 255, 0) }, new[] { 0.7f, 1f }, SKShaderTileMode.Mirror);
                    float height = mouseOffset.Y * heightScale;
                    bool up = true;
                    bool down = true;
                    if (EditMode == EditModeType.Pull)
                    {
                        height = MathF.Max(height, 0f);
                        down = false;
                    }
                    else if (EditMode == EditModeType.Push)
                    {
                        height = MathF.Min(height, 0f);
                        up = false;
                    }

                    float barTop = up ? origin.Y - extent : origin.Y;
                    float barHeight = up && down ? extent * 2f : extent;
                    using (var barPaint = new SKPaint())
                    {
                        var verticalShader = SKShader.CreateLinearGradient(new SKPoint(dragStartMouse.X, dragStartMouse.Y),
                            new SKPoint(dragStartMouse.X, dragStartMouse.Y + unit * majorCount * majorStep),
                            new[] { new SKColor(94, 94, 150, 100), new SKColor(32, 32, 64, 0) }, new[] { 0.7f, 1f }, SKShaderTileMode.Mirror);
                        var horizontalShader = SKShader.CreateLinearGradient(new SKPoint(dragStartMouse.X, dragStartMouse.Y),
                            new SKPoint(dragStartMouse.X + barHalfWidth, dragStartMouse.Y),
                            new[] { new SKColor(255, 255, 255, 255), new SKColor(255, 255, 255, 0) }, new[] { 0.95f, 1f }, SKShaderTileMode.Mirror);
                        barPaint.Shader = SKShader.CreateCompose(horizontalShader, verticalShader, SKBlendMode.SrcIn);
                        canvas.DrawRect(dragStartMouse.X - barHalfWidth, barTop, barHalfWidth * 2f, barHeight, barPaint);
                    }

                    var activeShader = SKShader.CreateCompose(SKShader.CreateColor(activeColor), fadeShader, SKBlendMode.DstATop);
                    var inactiveShader = SKShader.CreateCompose(SKShader.CreateColor(inactiveColor), fadeShader, SKBlendMode.DstATop);
                    for (int major = 0; major < majorCount; major++)
                    {
                        float tickHalfWidth = 10f;
                        float y;
                        if (down)
                        {
                            y = unit * majorStep * major + origin.Y;
                            // A tick is drawn in the active colour when it lies between the origin
                            // and the mouse.
                            paint.Shader = y - mouse.Y < 0f ? activeShader : inactiveShader;
                            canvas.DrawLine(dragStartMouse.X - tickHalfWidth, y, dragStartMouse.X + tickHalfWidth, y, paint);
                        }
                        if (up)
                        {
                            y = -unit * majorStep * major + origin.Y;
                            paint.Shader = y - mouse.Y > 0f ? activeShader : inactiveShader;
                            canvas.DrawLine(dragStartMouse.X - tickHalfWidth, y, dragStartMouse.X + tickHalfWidth, y, paint);
                        }

                        tickHalfWidth = 5f;
                        for (int minor = 1; minor < minorCount; minor++)
                        {
                            if (down)
                            {
                                y = unit * (minor * minorStep + major * majorStep) + origin.Y;
                                paint.Shader = y - mouse.Y < 0f ? activeShader : inactiveShader;
                                canvas.DrawLine(dragStartMouse.X - tickHalfWidth, y, dragStartMouse.X + tickHalfWidth, y, paint);
                            }
                            if (up)
                            {
                                y = -unit * (minor * minorStep + major * majorStep) + origin.Y;
                                paint.Shader = y - mouse.Y > 0f ? activeShader : inactiveShader;
                                canvas.DrawLine(dragStartMouse.X - tickHalfWidth, y, dragStartMouse.X + tickHalfWidth, y, paint);
                            }
                        }
                    }

                    paint.Shader = inactiveShader;
                    paint.StrokeWidth = 2f;
                    canvas.DrawLine(new SKPoint(dragStartMouse.X, barTop), new SKPoint(dragStartMouse.X, barTop + barHeight), paint);
                    paint.Shader = activeShader;
                    paint.StrokeWidth = 2f;
                    // The indicator from the origin follows the mouse but is capped at the ruler
                    // extent and at the allowed direction for Pull or Push.
                    float offset = WorldCreator.Input.MousePosition.Y - origin.Y;
                    offset = MathF.Min(extent, FloatExtensions.AbsFloat(offset)) * MathF.Sign(offset);
                    if (!up) offset = MathF.Max(offset, 0f);
                    if (!down) offset = MathF.Min(offset, 0f);
                    canvas.DrawLine(origin, new SKPoint(dragStartMouse.X, offset + origin.Y), paint);
                    paint.Color = SKColors.White;
                    paint.IsStroke = false;
                    paint.TextAlign = SKTextAlign.Right;
                    var textBounds = default(SKRect);
                    paint.TextSize = 70f;
                    paint.MeasureText("", ref textBounds);
                    paint.IsAntialias = true;
                    paint.Shader = null;
                    canvas.Restore();
                    canvas.DrawText(FloatExtensions.RoundInt(height).ToString() + "", new SKPoint(dragStartMouse.X - 40f, dragStartMouse.Y - textBounds.MidY), paint);
                    break;
                }
                case EditModeType.Align:
                    DrawAlignSlider(canvas);
                    DrawCross(canvas, origin);
                    break;
                // Duplicate shows a dashed line from the drag origin to the mouse, black under
                // white for contrast.
                case EditModeType.Duplicate:
                {
                    var target = new SKPoint(WorldCreator.Input.MousePosition.X, WorldCreator.Input.MousePosition.Y);
                    paint.PathEffect = SKPathEffect.CreateDash(new[] { 10f, 10f }, 1f);
                    paint.StrokeCap = SKStrokeCap.Round;
                    paint.Color = SKColors.Black;
                    paint.StrokeWidth = 3f;
                    canvas.DrawLine(origin, target, paint);
                    paint.Color = SKColors.White;
                    paint.StrokeWidth = 2f;
                    canvas.DrawLine(origin, target, paint);
                    DrawCross(canvas, origin);
                    break;
                }
                // Scale slider centred on the drag origin, 800 px wide. scale is (mouse.X −
                // start.X) × 0.0025, clamped to −1..1; the fill covers scale × 0.5 + 0.5 of the
                // width and the label shows 1 + scale. For example, 200 px right gives a 75% fill
                // and 1.5.
                case EditModeType.Scale:
                {
                    var fillColor = new SKColor(170, 170, 255, 200);
                    var backgroundColor = new SKColor(128, 128, 255, 128);
                    float scale = Math.Clamp(-mouseOffset.X * 0.5f, -1f, 1f);
                    float barHeight = 50f;
                    float halfWidth = 400f;
                    var start = dragStartMouse;
                    var rect = new SKRect(start.X - halfWidth, start.Y - barHeight, start.X + halfWidth, start.Y);
                    var border = rect;
                    paint.Color = backgroundColor;
                    canvas.DrawRect(rect, paint);
                    paint.IsStroke = false;
                    paint.Color = fillColor;
                    rect.Right = rect.Left + rect.Width * (scale * 0.5f + 0.5f);
                    canvas.DrawRect(rect, paint);
                    paint.Color = new SKColor(255, 255, 255, 150);
                    paint.IsStroke = true;
                    paint.StrokeWidth = 2f;
                    canvas.DrawRect(border, paint);
                    paint.Color = new SKColor(255, 255, 255, 150);
                    paint.IsStroke = false;
                    paint.TextAlign = SKTextAlign.Right;
                    var textBounds = default(SKRect);
                    paint.TextSize = 55f;
                    paint.MeasureText("", ref textBounds);
                    paint.IsAntialias = true;
                    float value = 1f + scale;
                    canvas.DrawText(value.ToString("", CultureInfo.InvariantCulture), new SKPoint(border.Right, border.Bottom - 5f), paint);
                    DrawCross(canvas, origin);
                    break;
                }
                // Tilt shows a circle centred on the origin whose radius is the mouse distance,
                // with a line toward the mouse stopping 3 px inside the rim.
                case EditModeType.Tilt:
                {
                    var delta = WorldCreator.Input.MousePosition - dragStartMouse;
                    var rect = default(SKRect);
                    float diameter = delta.Length() * 2f;
                    rect.Size = new SKSize(diameter, diameter);
                    rect.Offset(dragStartMouse.X - diameter * 0.5f, dragStartMouse.Y - diameter * 0.5f);
                    paint.Color = new SKColor(128, 128, 255, 50);
                    canvas.DrawOval(rect, paint);
                    paint.IsStroke = true;
                    paint.StrokeCap = SKStrokeCap.Square;
                    paint.StrokeWidth = 3f;
                    paint.Color = new SKColor(200, 200, 255, 150);
                    canvas.DrawOval(rect, paint);
                    paint.Color = new SKColor(255, 255, 255, 150);
                    paint.IsStroke = true;
                    var direction = Vector2.Normalize(delta) * (diameter * 0.5f - 3f);
                    canvas.DrawLine(origin, origin + new SKPoint(direction.X, direction.Y), paint);
                    DrawCross(canvas, origin);
                    break;
                }
                case EditModeType.Rotate:
                {
                    // The dial is tipped about the screen X axis by (1 − |forward·up|) × 90°, so
                    // it lies flat when the camera looks straight down and stands upright for a
                    // horizontal view.
                    float tilt = 1f - FloatExtensions.AbsFloat(Vector3.Dot(WorldCreator.SceneView.Camera.Forward, Vector3.UnitY));
                    var matrix = SKMatrix44.CreateRotation(1f, 0f, 0f, tilt * MathF.PI * 0.5f);
                    matrix.PreTranslate(-origin.X, -origin.Y, 0f);
                    matrix.PostTranslate(origin.X, origin.Y, 0f);
                    canvas.SetMatrix(matrix.Matrix);
                    var path = new SKPath();
                    var rect = default(SKRect);
                    float size = 200f;
                    rect.Size = new SKSize(size, size);
                    rect.Offset(dragStartMouse.X - size * 0.5f, dragStartMouse.Y - size * 0.5f);
                    path.MoveTo(new SKPoint(rect.MidX, rect.MidY));
                    // The swept angle is −mouseOffset.X radians; 100 px to the right gives 0.5
                    // rad, about 29°.
                    path.ArcTo(rect, 0f, -FloatExtensions.RadiansToDegrees(mouseOffset.X), false);
                    paint.Color = new SKColor(128, 128, 255, 128);
                    canvas.DrawOval(rect, paint);
                    paint.IsStroke = true;
                    paint.StrokeCap = SKStrokeCap.Square;
                    paint.StrokeWidth = 3f;
                    paint.Color = new SKColor(200, 200, 255, 128);
                    canvas.DrawOval(rect, paint);
                    paint.IsStroke = false;
                    paint.Color = new SKColor(170, 170, 255, 200);
                    canvas.DrawPath(path, paint);
                    paint.Color = new SKColor(255, 255, 255, 150);
                    paint.IsStroke = true;
                    var direction = new Vector2(MathF.Cos(-mouseOffset.X), MathF.Sin(-mouseOffset.X)) * (size * 0.5f - 3f);
                    canvas.DrawLine(origin, origin + new SKPoint(direction.X, direction.Y), paint);
                    canvas.DrawLine(origin, new SKPoint(origin.X + size * 0.5f - 3f, origin.Y), paint);
                    paint.TextAlign = SKTextAlign.Right;
                    path = new SKPath();
                    path.MoveTo(new SKPoint(rect.MidX, rect.MidY));
                    path.ArcTo(rect, 0f, -FloatExtensions.RadiansToDegrees(mouseOffset.X), true);
                    canvas.DrawPath(path, paint);
                    paint.IsStroke = false;
                    paint.TextSize = 0.35f * size;
                    paint.Color = new SKColor(255, 255, 255, 120);
                    // Unary minus applies before %, so the remainder can be negative and is
                    // shifted into 0..359; a drag of 0.5 rad to the left gives −29, shown as 331.
                    int degrees = -FloatExtensions.RoundInt(FloatExtensions.RadiansToDegrees(mouseOffset.X)) % 360;
                    if (degrees < 0) degrees = 360 + degrees;
                    canvas.DrawText(degrees.ToString() + "", new SKPoint(rect.Right - 0.15f * size, rect.MidY - 0.075f * size), paint);
                    canvas.ResetMatrix();
                    DrawCross(canvas, origin);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Releases the GPU objects this class created; currentReference and lastDepth belong to other
    /// objects and are only cleared.
    /// </summary>
    public void Dispose()
    {
        pipeline?.Dispose();
        computePipeline?.Dispose();
        graphicsShader?.Dispose();
        computeShader?.Dispose();
        highlightBuffer?.Dispose();
        opBuffer?.Dispose();
        highlightTexture?.Dispose();
        computeResourceSet?.Dispose();
        highlightResourceSet?.Dispose();
        lastTexture?.Dispose();
        currentReference = null;
        lastDepth = null;
        baseShapeComputePipeline?.Dispose();
        baseShapeComputeShader?.Dispose();
        baseShapeBuffer?.Dispose();
        fillComputePipeline?.Dispose();
        fillShader?.Dispose();
        noiseFillBuffer?.Dispose();
        fillSampler?.Dispose();
    }

    /// <summary>
    /// A queued operation together with its target biome. The subdivision fields are only read for
    /// ChangeSubdivision. ModificationStarted makes UpdateHighlight snapshot the texture before
    /// running, and AddToAction lets the operation join actionClearBuffer and so the next recorded
    /// replay list.
    /// </summary>
    public struct OperationInfo
    {
        public readonly Operation Operation;
        public readonly Biome Biome;
        public readonly int LastSubdivision;
        public readonly int NewSubdivision;
        public bool ModificationStarted;
        public bool AddToAction;
        public string? Path;

        public OperationInfo(Biome biome, Operation operation, int lastSubdivision = 0, int newSubdivision = 0, bool modificationStarted = false, bool addToAction = true, string? path = null)
        {
            Biome = biome;
            Operation = operation;
            LastSubdivision = lastSubdivision;
            NewSubdivision = newSubdivision;
            ModificationStarted = modificationStarted;
            AddToAction = addToAction;
            Path = path;
        }
    }
    
    /// <summary>
    /// Uniform data for the Highlight shader; field order and types define the layout the shader
    /// reads, so it must change together with that shader.
    /// </summary>
    private struct CameraBuffer
    {
        public Matrix4x4 ViewMatrix;
        public Matrix4x4 ProjectionMatrix;
        public Vector3 CameraPosition;
        public float BrushRadius;
        public Vector2 CursorPosition;
        public uint SculptMode;
        public uint FalloffKind;
        public float GridScale;
        public float EditBlend;
    }

    /// <summary>
    /// Uniform data uploaded through opBuffer for each dispatch. Positions are in tile units,
    /// Offset is the scaled drag distance, Radius holds the selection radius or the falloff
    /// depending on the type, and Size is set by UpdateHighlight just before upload.
    /// </summary>
    public struct Operation
    {
        public StoreVector2<uint> Size;
        public Vector2 Position;
        public Vector2 NewPosition;
        public Vector2 Offset;
        public uint Type;
        public uint Falloff;
        public uint OperationMode;
        public float Radius;
    }

    /// <summary>
    /// Per-pass uniform for the ApplyBaseShape shader, rewritten and uploaded before each doubling
    /// pass in ResetFromBaseShape.
    /// </summary>
    private struct StepPassData
    {
        public StoreVector2<float> Offset3;
        public StoreVector2<float> Cutoff;
        public StoreVector2<float> HeightRange;
        public StoreVector2<uint> Size3;
        public float Strength;
        public float LevelStep;
        public uint StepSize;
        public uint Seed;
        public uint OperationKind;
        public uint LevelScale;
    }

    /// <summary>
    /// Uniform for the CustomBaseShape fill shader, filled once per subdivision step in
    /// PerformOperation.
    /// </summary>
    private struct InitialPassData
    {
        public StoreVector2<float> Offset2;
        public StoreVector2<float> Cutoff;
        public StoreVector2<uint> Size2;
        public float Strength;
        public uint Seed;
        public uint IsFirstPass;
    }
}
