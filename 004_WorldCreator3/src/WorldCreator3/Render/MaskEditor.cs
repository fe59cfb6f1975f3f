/*
 * Edits the GPU mask texture of a MaskDistribution, both by painting on the terrain with the mouse
 * and by whole-mask commands: clear, fill, rotate, flip, resample and image import. Every edit
 * becomes an OperationInfo queued in pendingOperations. Update opens the main command list, resets
 * the mask from its reference texture when asked, and then DoPendingOperations runs each entry as
 * a compute dispatch or, for resolution changes, as a separate resample submission. Executed
 * entries collect in doneOperations, and CreateAction turns them into an undoable action that
 * replays a whole operation list on top of the reference mask. UpdateInput drives strokes and
 * brush sizing each frame, Render draws the brush overlay, and Initialize must run before either
 * Update or Render.
 */
using System;
using System.Collections.Generic;
using System.Numerics;
using System.Runtime.InteropServices;
using Veldrid;
using Veldrid.Utilities;
using Vulkan;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Distributions;
using WorldCreator3.Core.Types;
using System.Collections.Concurrent;
using SkiaSharp;
using WorldCreator3.Util.Extensions;
using WorldCreator3.UI;
using Veldrid.ImageSharp;
using ComboValue;
using Tuning;
using Dispatch;

namespace WorldCreator3.Render
{
    /// <summary>
    /// Owns every pipeline, shader, buffer, resource set and scratch texture it creates, and
    /// releases them in Dispose.
    /// </summary>
    public class MaskEditor : IDisposable
    {
        //Graphics
        private ManagedGraphicsPipeline pipeline;
        /// <summary>
        /// Compute pipeline used for every mask operation below type 255 and for clearing
        /// paintTexture before a stroke or transform.
        /// </summary>
        private ManagedComputePipeline operationPipeline;
        private ManagedShader shader;
        private ManagedShader operationShader;

        /// <summary>
        /// Overlay parameters for the graphics pipeline, refilled on every UpdateResources call.
        /// </summary>
        private ManagedConstantBuffer<BrushConstants> constantBuffer;
        /// <summary>
        /// A single operation buffer is shared by all dispatches, so each dispatch overwrites it
        /// before recording.
        /// </summary>
        private ManagedConstantBuffer<Operation> operationBuffer;
        /// <summary>
        /// FIFO queue that DoPendingOperations drains during Update; CreateAction copies its
        /// contents into the recorded action without removing them.
        /// </summary>
        private readonly Queue<OperationInfo> pendingOperations = new();

        /// <summary>
        /// Resource set for operationPipeline, rebuilt in DoOperation whenever resourcesChanged is
        /// set.
        /// </summary>
        private ResourceSet operationResources;
        /// <summary>
        /// Resource set for the overlay pipeline, rebuilt in UpdateResources when the mask or the
        /// scene depth texture changes.
        /// </summary>
        private ResourceSet resources;

        //Editing
        private Vector3? lastRayHit = null;
        /// <summary>
        /// Brush positions are world X and Z taken from the ray hit; float.MinValue in both
        /// components means there was no hit.
        /// </summary>
        private Vector2 lastPosition = Vector2.Zero;
        private Vector2 currentPosition = Vector2.Zero;
        /// <summary>
        /// Screen position where a brush-size drag began; it anchors the slider and the cursor is
        /// put back there on release.
        /// </summary>
        private Vector2 mouseScreenStart;
        /// <summary>
        /// Stored unsquared in 0..1 and squared by GetRadius before it is sent anywhere.
        /// </summary>
        private float radius = 0.2f;
        private float smoothRadius = 0.5f;
        /// <summary>
        /// Overlay fade factor. CreateAction sets it to 4, and it is clamped to 0..1 only when
        /// written to the shader, so after an action it stays fully opaque until the 5-per-second
        /// fade has removed the extra 3.
        /// </summary>
        private float uiblend = 0;

        /// <summary>
        /// Numeric values reach the GPU as OperationMode or EditMode2; GetEditMode relies on there
        /// being exactly two values.
        /// </summary>
        public enum EditModeType
        {
            Add = 0,
            Subtract = 1
        }

        [ComboValueAttribute(2, "EditMode", PropertyChangedType.Nothing)]
        public EditModeType EditMode { get; set; } = EditModeType.Add;

        /// <summary>
        /// Sent unchanged as Falloff in every operation and as FalloffMode2 in the overlay
        /// constants.
        /// </summary>
        public enum FalloffModeType
        {
            Linear = 0,
            Smooth = 1,
            Sphere = 2,
            Sharp = 3
        }

        [ComboValueAttribute(4, "FalloffMode", PropertyChangedType.Nothing)]
        public FalloffModeType FalloffMode { get; set; } = FalloffModeType.Smooth;

        /// <summary>
        /// Sent as Strength on paint operations and as Strength4 in the overlay constants.
        /// </summary>
        [RangeSliderControl(0f, 1f, false, "BrushStrength", PropertyChangedType.Nothing)]
        public float BrushStrength { get; set; } = 1;

        /// <summary>
        /// Moves the resolution one step per queued ChangeResolution entry. For example, going from
        /// 9 to 11 queues 9→10 then 10→11, and going from 9 to 7 queues 9→8 then 8→7. The whole
        /// chain is recorded as a single action.
        /// </summary>
        public void SetSubdivision(int subdivision)
        {
            var currentSubdivision = GetSubdivision();
            var dif = subdivision - currentSubdivision;
            // Same resolution: nothing is queued and no action is recorded.
            if (dif == 0)
                return;
            var signDif = MathF.Sign(dif);
            dif = dif.Abs();

            for (int i = 0; i < dif; i++)
            {
                pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
                {
                    Type = (uint)OperationType.ChangeResolution
                }, currentSubdivision + i * signDif, currentSubdivision + (i + 1) * signDif));
            }

            //Apply and create action
            CreateAction();
        }

        /// <summary>
        /// Resolution is an exponent; the mask width is 1 &lt;&lt; Resolution, as Resample and
        /// UpdateResources use it.
        /// </summary>
        public int GetSubdivision() => MaskDistribution.Resolution;

        /// <summary>
        /// Both radii are squared before use. For example, a radius of 0.2 gives 0.04 and a smooth
        /// radius of 0.5 gives 0.25.
        /// </summary>
        private float GetRadius() => MathF.Pow(radius, 2);
        private float GetSmoothRadius() => MathF.Pow(smoothRadius, 2);
        /// <summary>
        /// Builds the overlay graphics pipeline and the operation, resample and base-shape compute
        /// pipelines, plus their constant buffers, and hooks the slider drawing into the UI pass.
        /// This must run before Update, Render or any edit, because those bind these objects
        /// unconditionally.
        /// </summary>
        public void Initialize()
        {
            pipeline = new ManagedGraphicsPipeline();
            pipeline = new ManagedGraphicsPipeline();
            GraphicsDevice gd = WorldCreator.Renderer.Graphics;
            // Alpha blending, with depth test and depth write both off, writing a single RGBA8
            // colour target with back faces culled.
            pipeline.Description.BlendState = BlendStateDescription.SingleAlphaBlend;
            pipeline.Description.DepthStencilState = new DepthStencilStateDescription(false, false, ComparisonKind.LessEqual);
            pipeline.Description.Outputs = new OutputDescription(null, new OutputAttachmentDescription(PixelFormat.R8_G8_B8_A8_UNorm));
            pipeline.Description.RasterizerState = new RasterizerStateDescription(FaceCullMode.Back, PolygonFillMode.Solid, FrontFace.Clockwise, true, false);
            pipeline.Description.PrimitiveTopology = PrimitiveTopology.TriangleList;
            // Binding order here must match the order of resources given to CreateResourceSet in
            // UpdateResources: buffer, depth, mask, paint, sampler.
            pipeline.Description.ResourceLayouts = new ResourceLayout[]
            {
                gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(new ResourceLayoutElementDescription[]
                {
                    new ResourceLayoutElementDescription("UBO", ResourceKind.UniformBuffer, ShaderStages.Vertex | ShaderStages.Fragment),
                    new ResourceLayoutElementDescription("Depth", ResourceKind.TextureReadOnly, ShaderStages.Fragment),
                    new ResourceLayoutElementDescription("Mask", ResourceKind.TextureReadOnly, ShaderStages.Fragment),
                    new ResourceLayoutElementDescription("Paint", ResourceKind.TextureReadOnly, ShaderStages.Fragment),
                    new ResourceLayoutElementDescription("LinearSampler", ResourceKind.Sampler, ShaderStages.Fragment)
                })),
            };

            // The shader is rebuilt before its pipeline because the pipeline is created from it.
            shader = ResourceHelper.LoadCompilableVertFragShader(WorldCreator.DataPath + "Shaders/Editors/MaskEdit.vert", WorldCreator.DataPath + "Shaders/Editors/MaskEdit.frag", pipeline);
            shader.Rebuild();
            pipeline.Rebuild();

            operationPipeline = new ManagedComputePipeline();
            gd = WorldCreator.Renderer.Graphics;
            // Every dispatch below divides the texture size by these 16×16 group sizes, rounding
            // up.
            operationPipeline.Description.ThreadGroupSizeX = operationPipeline.Description.ThreadGroupSizeY = 16;
            operationPipeline.Description.ThreadGroupSizeZ = 1;
            // Order must match the set built in DoOperation: operation buffer, paintTexture, mask,
            // sampler.
            operationPipeline.Description.ResourceLayouts = new ResourceLayout[]
            {
                gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(new ResourceLayoutElementDescription[]
                {
                    new ResourceLayoutElementDescription("UBO", ResourceKind.UniformBuffer, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("Paint", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("Input", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("Result", ResourceKind.Sampler, ShaderStages.Compute),
                })),
            };

            operationShader = ResourceHelper.LoadCompilableComputeShader(WorldCreator.DataPath + "Shaders/Editors/MaskEdit.comp", operationPipeline);
            operationShader.Rebuild();
            operationPipeline.Rebuild();

            var samplerDescr = SamplerDescription.Linear;
            // Clamp addressing keeps resampling at the borders from reading texels that wrap round
            // from the opposite edge.
            samplerDescr.AddressModeU = samplerDescr.AddressModeV = SamplerAddressMode.Clamp;
            resampleSampler = WorldCreator.Renderer.Graphics.ResourceFactory.CreateSampler(samplerDescr);
            resamplePipeline = new ManagedComputePipeline();
            resamplePipeline.Description.ThreadGroupSizeX = resamplePipeline.Description.ThreadGroupSizeY = 16;
            resamplePipeline.Description.ThreadGroupSizeZ = 1;
            // Order must match the set built in Resample: source mask, output texture,
            // resampleSampler, constant buffer.
            resamplePipeline.Description.ResourceLayouts = new ResourceLayout[]
            {
                WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(new ResourceLayoutElementDescription[]
                {
                    new ResourceLayoutElementDescription("ResultTexture", ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("OutTexture", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("R21TextureSampler", ResourceKind.Sampler, ShaderStages.Compute),
                    new ResourceLayoutElementDescription("UBO", ResourceKind.UniformBuffer, ShaderStages.Compute),
                })),
            };
            resampleShader = ResourceHelper.LoadCompilableComputeShader(WorldCreator.DataPath + "Shaders/Importer/Resample.comp", resamplePipeline);
            resampleShader.Rebuild();
            resamplePipeline.Rebuild();

            // Each constant buffer gets Update(null) here, before its DeviceBuffer is placed into
            // resource sets by DoOperation, Resample and UpdateResources.
            operationBuffer = new ManagedConstantBuffer<Operation>();
            operationBuffer.Update(null);

            constantBuffer = new ManagedConstantBuffer<BrushConstants>();
            constantBuffer.Update(null);

            baseShapePipeline = new ManagedComputePipeline();
            gd = WorldCreator.Renderer.Graphics;
            baseShapePipeline.Description.ThreadGroupSizeX = baseShapePipeline.Description.ThreadGroupSizeY = 16;
            baseShapePipeline.Description.ThreadGroupSizeZ = 1;
            baseShapePipeline.Description.ResourceLayouts = new ResourceLayout[]
            {
                gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(new ResourceLayoutElementDescription[]
                {
                    new("UBO", ResourceKind.UniformBuffer, ShaderStages.Compute),
                    new("Result", ResourceKind.TextureReadOnly, ShaderStages.Compute),
                    new("R21Sampler", ResourceKind.TextureReadWrite, ShaderStages.Compute),
                }))
            };

            baseShapeShader = ResourceHelper.LoadCompilableComputeShader(WorldCreator.DataPath + "Shaders/Editors/MaskCreator.comp", baseShapePipeline);

            baseShapeConstantBuffer = new ManagedConstantBuffer<BaseShapeConstants>();
            baseShapeConstantBuffer.Update(null);

            resampleConstantBuffer = new ManagedConstantBuffer<ResampleConstants>();
            resampleConstantBuffer.Update(null);

            // UIRender runs before each UI pass and draws the size slider only while a brush value
            // is being dragged.
            WorldCreator.OnBeforeUIRender += UIRender;
        }

        /// <summary>
        /// Fills the mask. The FillMask entry is also put straight into lastDoneOperations, so it
        /// becomes part of the baseline that the next action replays and that its undo returns to.
        /// </summary>
        public void Create(bool createAction = true)
        {
            pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
            {
                Type = (uint)OperationType.FillMask
            }));
            lastDoneOperations.Add(new OperationInfo(MaskDistribution, new Operation()
            {
                Type = (uint)OperationType.FillMask
            }));

            if (createAction)
                CreateAction();
        }

        /// <summary>
        /// Records an action from the current lists without queuing anything new.
        /// </summary>
        public void Delete()
        {
            CreateAction();
        }

        /// <summary>
        /// Drops all edit history and per-stroke state so a different or reloaded distribution
        /// starts clean. It does not record an action.
        /// </summary>
        public void Reset()
        {
            lastDoneOperations.Clear();
            doneOperations.Clear();
            pendingOperations.Clear();

            firstOperationChange = false;
            dragging = false;

            // With lastMaskTexture null, the next Update sees the mask as changed and rebuilds
            // both resource sets.
            lastMaskTexture = null;

            lastRayHit = null;

            // UpdatePaintTexture recreates the scratch texture at the mask's size on the next
            // operation or resource update.
            paintTexture?.Dispose();
            paintTexture = null;

            lastDepthTexture = null;

            dragStartIndex = 0;

            resetToReference = false;
            firstOperationChange = false;

            dragStartIndex = 0;

            resourcesChanged = true;
        }

        /// <summary>
        /// Queues a clear of the whole mask; pass false to apply it without adding an undo step.
        /// </summary>
        public void Clear(bool recordAction = true)
        {
            pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
            {
                Type = (uint)OperationType.ClearMask
            }));
            if (recordAction)
                CreateAction();
        }

        /// <summary>
        /// Queues a fill of the whole mask; pass false to apply it without adding an undo step.
        /// </summary>
        public void Fill(bool recordAction = true)
        {
            pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
            {
                Type = (uint)OperationType.FillMask
            }));
            if (recordAction)
                CreateAction();

        }

        /// <summary>
        /// Loads an image file and makes it the new reference mask. All earlier operations are
        /// dropped, because CreateAction replaces the history when it is given a reference texture.
        /// </summary>
        public void Import(string filePath)
        {
            var cl = WorldCreator.Renderer.MainCommandList;
            var dst = MaskDistribution;
            var last = dst.ReferenceMask;
            var lastSubdivision = dst.ReferenceResolution;
            ImageSharpTextureRgba32 tex = new ImageSharpTextureRgba32(filePath);
            using Texture rawTexture = tex.CreateDeviceTexture(WorldCreator.Renderer.Graphics, WorldCreator.Renderer.Graphics.ResourceFactory);

            // The target is created from the current mask, and the loaded image is resampled into
            // it.
            var target = dst.Mask.CreateNew();
            // The command list is flushed before the copy is recorded and flushed again after it,
            // so the copy has finished before rawTexture is disposed at the end of the method.
            WorldCreator.Renderer.FlushCommandsAndWait(cl, true, true);
            cl.CopyResampleTexture(rawTexture, target, 0, 0, 1);
            WorldCreator.Renderer.FlushCommandsAndWait(cl, false, false);

            CreateAction(false, target);
        }

        /// <summary>
        /// Transform entries use OperationMode 0 for RotateLeft, 1 for RotateRight, 2 for FlipX and
        /// 3 for FlipZ. modificationStarted is true, so DoOperation clears paintTexture before the
        /// transform runs.
        /// </summary>
        public void RotateLeft()
        {
            pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
            {
                Type = (uint)OperationType.Transform,
                OperationMode = 0,
            }, 0, 0, true));
            CreateAction();
        }

        public void RotateRight()
        {
            pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
            {
                Type = (uint)OperationType.Transform,
                OperationMode = 1,
            }, 0, 0, true));
            CreateAction();
        }

        public void FlipX()
        {
            pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
            {
                Type = (uint)OperationType.Transform,
                OperationMode = 2,
            }, 0, 0, true));
            CreateAction();
        }

        public void FlipZ()
        {
            pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
            {
                Type = (uint)OperationType.Transform,
                OperationMode = 3,
            }, 0, 0, true));
            CreateAction();
        }

        /// <summary>
        /// Records an undoable action and resets the history lists. lastDoneOperations holds the
        /// full replay list for the state after the previous action. doneOperations holds the
        /// entries executed since then. The new replay list is doneOperations followed by
        /// pendingOperations, or only pendingOperations when newRef resets the history to a new
        /// reference texture.
        /// </summary>
        private void CreateAction(bool combineLastOperation = false, Texture newRef = null)
        {
            // Merging applies only when the current stroke executed something, that is, when
            // entries were added after dragStartIndex.
            if (combineLastOperation && doneOperations.Count > dragStartIndex)
            {
                if (pendingOperations.Count != 0)
                {
                    // With entries still queued the merge is skipped and only this message is
                    // logged; the rest of the method still runs.
                    Logger.Write("You can't combine last operation and use new pendingoperations at the same time.");
                }
                else
                {
                    // Keeps only the last executed entry on top of the previous baseline. Setting
                    // ModificationStarted makes its replay clear paintTexture first.
                    var lastOperation = doneOperations[^1];
                    lastOperation.ModificationStarted = true;
                    doneOperations.Clear(); //Remove the partial erase and so on

                    doneOperations.AddRange(lastDoneOperations);

                    doneOperations.Add(lastOperation);
                }
            }

            // Snapshot of the state before this action, which the undo delegate replays.
            List<OperationInfo> addBefore = new List<OperationInfo>(lastDoneOperations);

            List<OperationInfo> operations = new List<OperationInfo>(doneOperations);
            // With a new reference texture the history restarts: Update resets the mask from that
            // texture and then runs only the pending entries.
            if (newRef != null) //Reset to texture
            {
                operations.Clear();
                doneOperations.Clear();
                resetToReference = true;
            }
            foreach (var op in pendingOperations)
                operations.Add(op);

            // The new list becomes the baseline for the next action, so each action stores a
            // complete list instead of a difference from the previous one.
            lastDoneOperations.Clear();
            lastDoneOperations.AddRange(operations);

            // Captured values are closed over by both delegates, so undo and redo still target
            // this distribution and reference even after MaskDistribution is replaced.
            var modified = MaskDistribution;
            var oldRef = modified.ReferenceMask;
            var lastRefSubdivision = modified.ReferenceResolution;
            var newReference = newRef;
            var lastSubdivision = modified.Resolution;
            var changeType = PropertyChangedType;
            if (newRef != null)
                modified.SetReference(newRef, lastSubdivision);
            
            // Both delegates follow the same pattern: make this distribution current, replace the
            // queue with a stored list, and set resetToReference. The next Update then rebuilds
            // the mask from its reference and replays that list.
            ActionManager.Get.Add("Mask operation", () =>
            {
                MaskDistribution = modified;
                PropertyChangedType = changeType;
                pendingOperations.Clear();
                foreach (var operation in operations)
                    pendingOperations.Enqueue(operation);
                resetToReference = true;

                lastDoneOperations.Clear();
                lastDoneOperations.AddRange(operations);
                doneOperations.Clear();

                // Shows the overlay at full strength after undo or redo so the result is visible.
                uiblend = 4f;
                if (newReference != null)
                {
                    modified.SetReference(newReference, lastSubdivision);
                }
            }, () =>
            {
                // Undo replays addBefore, the list as it was before this action.
                MaskDistribution = modified;
                PropertyChangedType = changeType;
                pendingOperations.Clear();
                foreach (var operation in addBefore)
                    pendingOperations.Enqueue(operation);
                resetToReference = true;

                lastDoneOperations.Clear();
                lastDoneOperations.AddRange(addBefore);
                doneOperations.Clear();

                uiblend = 4f;
                // A reset-to-texture action restores the previous reference and its resolution on
                // undo.
                if (newReference != null)
                    modified.SetReference(oldRef, lastRefSubdivision);
            });
            // Keeps the overlay fully visible for a moment after the edit is recorded.
            uiblend = 4f;
        }

        /// <summary>
        /// Replaces the mask with a new R32_Float texture of size 1 &lt;&lt; newSubdivison, filled
        /// by sampling the old mask. It must be called while the main command list is recording;
        /// the list is ended and submitted here, the GPU is waited on twice, and the list is
        /// reopened before returning so the caller can keep recording.
        /// </summary>
        private void Resample(MaskDistribution dst, int newSubdivison, int lastSubdivision)
        {
            // Ends and submits the work recorded so far and waits for it, so the mask is in its
            // final state before it is sampled.
            WorldCreator.Renderer.MainCommandList.End();
            WorldCreator.Renderer.Graphics.SubmitCommands(WorldCreator.Renderer.MainCommandList);
            WorldCreator.Renderer.Graphics.WaitForIdle();
            var width = 1 << newSubdivison;
            var texture = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new TextureDescription((uint)width, (uint)width, 1, 1, 1, PixelFormat.R32_Float, TextureUsage.Sampled | TextureUsage.Storage, TextureType.Texture2D));
            texture.Name = "Resample Texture";
            var gd = WorldCreator.Renderer.Graphics;
            var resourceFactory = gd.ResourceFactory;
            var targetLayout = resamplePipeline.Description.ResourceLayouts[0];
            // The old mask is bound as the read-only source and the new texture as the read-write
            // output.
            var resourceSet = resourceFactory.CreateResourceSet(new ResourceSetDescription(targetLayout, dst.Mask, texture, resampleSampler, resampleConstantBuffer.DeviceBuffer));
            var dif = newSubdivison - lastSubdivision;
            var cl = WorldCreator.Renderer.MainCommandList;
            cl.Begin();
            // The size sent to the shader is the output size, 1 << newSubdivison. For example,
            // going from 9 to 10 gives 1024.
            var last = newSubdivison;
            var res = 1 << last;
            resampleConstantBuffer.Data.Size = new StoreVector2<uint>((uint)res, (uint)res);
            resampleConstantBuffer.Update(cl);
            cl.SetPipeline(resamplePipeline);
            cl.SetComputeResourceSet(0, resourceSet);
            // Groups cover the output in 16×16 tiles rounded up; for example, 1024 gives 64 groups
            // per axis.
            cl.Dispatch(FloatExtensions.CeilUInt((float)texture.Width / 16f), FloatExtensions.CeilUInt((float)texture.Height / 16f), 1);
            cl.End();
            gd.SubmitCommands(cl);
            gd.WaitForIdle();
            // The GPU has been waited on above, so the set can be released right away.
            resourceSet.Dispose();

            // The resolution is updated together with the texture so UpdateResources and later
            // dispatches read matching sizes.
            dst.Resolution = newSubdivison;
            dst.SetMask(texture);
            // Reopened because DoPendingOperations and Update go on recording into this list.
            cl.Begin();
        }

        /// <summary>
        /// True from the left-button press in the scene until its release.
        /// </summary>
        private bool dragging;

        /// <summary>
        /// Which brush value the current invisible mouse drag is changing.
        /// </summary>
        private BrushSetting brushSetting = BrushSetting.None;

        /// <summary>
        /// Small state machine for sizing the brush with the keyboard held down. Left Control
        /// starts a radius drag and left Shift a smoothing drag, with Control winning when both are
        /// held. Releasing the key that started the drag ends it and puts the cursor back where it
        /// began.
        /// </summary>
        private void UpdateBrush()
        {
            var min = WorldCreator.Input.IsKeyDown(Key.ControlLeft);
            var max = WorldCreator.Input.IsKeyDown(Key.ShiftLeft);
            switch (brushSetting)
            {
                case BrushSetting.None:
                    if (min)
                    {
                        brushSetting = BrushSetting.Radius;
                        WorldCreator.UIManager.StartInvisibleMouseDrag(vector2 =>
                        {
                            // Each pixel of horizontal movement changes the value by 0.001, so 100
                            // pixels to the right adds 0.1, clamped to 0..1.
                            radius = Math.Clamp(radius + vector2.X * 0.001f, 0, 1);
                            brushChanging = true;
                        });
                    }
                    else if (max)
                    {
                        brushSetting = BrushSetting.SmoothRadius;
                        WorldCreator.UIManager.StartInvisibleMouseDrag(vector2 =>
                        {
                            // The lower bound keeps the smoothing radius from ever reaching zero.
                            smoothRadius = Math.Clamp(smoothRadius + vector2.X * 0.001f, 0.00001f, 1f);
                            brushChanging = true;
                        });
                    }
                    else
                        return;
                    // Recorded only when a drag starts, because the early return above skips this
                    // step when no key is held.
                    mouseScreenStart = WorldCreator.Input.MousePosition;
                    break;
                case BrushSetting.Radius:
                    if (!min)
                    {
                        brushChanging = false;
                        WorldCreator.UIManager.EndInvisibleMouseDrag();
                        WorldCreator.UIManager.SetSystemMousePosition(mouseScreenStart);
                        brushSetting = BrushSetting.None;
                    }
                    break;
                case BrushSetting.SmoothRadius:
                    if (!max)
                    {
                        brushChanging = false;
                        WorldCreator.UIManager.EndInvisibleMouseDrag();
                        WorldCreator.UIManager.SetSystemMousePosition(mouseScreenStart);
                        brushSetting = BrushSetting.None;
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Begins a stroke. dragStartIndex marks where this stroke's entries will start in
        /// doneOperations, so CreateAction can tell whether the stroke executed anything.
        /// </summary>
        private void StartDrag()
        {
            dragging = true;
            firstOperationChange = true;
            dragStartIndex = doneOperations.Count;
            // Replaced by the hit position on the first UpdateOperation, because
            // firstOperationChange is set.
            lastPosition = new Vector2(float.MinValue);
        }

        /// <summary>
        /// Queued while the right button is held during a stroke. Its Type comes from GetEditMode,
        /// and it carries the current radius and falloff but no positions.
        /// </summary>
        private void ResetOperation()
        {
            pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
            {
                Radius = GetRadius(),
                SmoothRadius = GetSmoothRadius(),
                Falloff = (uint)FalloffMode,
                Type = GetEditMode(),
            }));
        }

        /// <summary>
        /// Holding left Alt swaps the mode: (0 + 1) % 2 = 1 and (1 + 1) % 2 = 0.
        /// </summary>
        private uint GetEditMode()
        {
            return WorldCreator.Input.IsKeyDown(Key.AltLeft) ?
                (uint)((((int)EditMode) + 1) % 2) : (uint)EditMode;
        }

        /// <summary>
        /// Adds one paint segment from lastPosition to currentPosition whenever the hit point moved
        /// since the last frame or the stroke has just started.
        /// </summary>
        private void UpdateOperation(bool started = false)
        {
            // The difference is taken before lastPosition is overwritten. On the first call it is
            // therefore measured from float.MinValue, but the firstOperationChange condition
            // queues the segment anyway.
            var mouseDif = lastPosition - currentPosition;
            // The first segment starts and ends at the same point, which stamps a single dab.
            if (firstOperationChange)
                lastPosition = currentPosition;
            if (Math.Abs(mouseDif.X) > float.Epsilon || Math.Abs(mouseDif.Y) > float.Epsilon || firstOperationChange)
            {
                pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
                {
                    Position = lastPosition,
                    Radius = GetRadius(),
                    SmoothRadius = GetSmoothRadius(),
                    OperationMode = GetEditMode(),
                    NewPosition = currentPosition,
                    Falloff = (uint)FalloffMode,
                    Type = (uint)OperationType.Paint,
                    Strength = BrushStrength,
                }, 0, 0, firstOperationChange));
                firstOperationChange = false;
            }
            lastPosition = currentPosition;
        }

        /// <summary>
        /// Ends a stroke by queuing Apply in the current mode, then records the stroke as one
        /// action.
        /// </summary>
        private void ApplyOperation()
        {
            pendingOperations.Enqueue(new OperationInfo(MaskDistribution, new Operation()
            {
                Type = (uint)OperationType.Apply,
                OperationMode = GetEditMode()
            }));
            CreateAction(true);
        }

        /// <summary>
        /// Runs once per frame to track the brush under the cursor, handle brush sizing, and start,
        /// continue or finish strokes.
        /// </summary>
        public void UpdateInput()
        {
            var dst = MaskDistribution;
            if (dst == null)
                return;
            if (WorldCreator.Renderer == null || WorldCreator.Renderer.MainRenderTexture == null) return;
            bool doingOp = WorldCreator.Input.MouseDelta.Length() > float.Epsilon;
            Vector2 mainSize = new Vector2(WorldCreator.Renderer.MainRenderTexture.Width, WorldCreator.Renderer.MainRenderTexture.Height);
            // Normalises the cursor to 0..1 of the main render target; for example, (960, 540) on
            // 1920×1080 gives (0.5, 0.5).
            Vector2 normalizedPos = WorldCreator.Input.MousePosition / mainSize;
            Ray ray = WorldCreator.SceneView.Camera.GetRay(normalizedPos);
            // No ray is cast while a brush value is being dragged, so lastRayHit keeps the point
            // where the drag began.
            if (brushSetting == BrushSetting.None)
                WorldCreator.SceneView.CastRay(ray, RaycastCallback);

            var notInScene = !WorldCreator.MouseInScene || WorldCreator.UIManager.IsInvisibleMouseDragging;
            if (!brushChanging)
            {
                // With nothing hit, no stroke in progress and the cursor outside the scene, only
                // brush keys are handled and the overlay fades at 5 per second, for example from 1
                // to 0 in 0.2 s.
                if (!lastRayHit.HasValue && !dragging)
                    if (notInScene)
                    {
                        UpdateBrush();
                        uiblend = Math.Max(uiblend - WorldCreator.DeltaTime * 5, 0);
                        return;
                    }

                // Fades the overlay in at the same rate while the cursor is over the terrain.
                if (uiblend < 1)
                    uiblend += WorldCreator.DeltaTime * 5;
                // An invisible drag that is not a brush-size drag owns the mouse, so painting is
                // skipped.
                if (WorldCreator.UIManager.IsInvisibleMouseDragging)
                    return;
            }
            if (lastRayHit.HasValue)
            {
                currentPosition = new Vector2(lastRayHit.Value.X, lastRayHit.Value.Z);
            }
            else
            {
                // Without a hit the position becomes float.MinValue, so a stroke continued off the
                // terrain sends a far-away point.
                currentPosition = new Vector2(float.MinValue);
            }

            if (!dragging)
            {
                UpdateBrush();
                if (WorldCreator.Input.IsButtonPressed(MouseButton.Left) && !notInScene)
                {
                    StartDrag();
                }
            }
            else
            {
                // Releasing the left button ends the stroke wherever the cursor is.
                if (!WorldCreator.Input.IsButtonDown(MouseButton.Left))
                {
                    dragging = false;
                    ApplyOperation();
                }
                else
                {
                    // Stops the same drag from also rotating or zooming the camera.
                    WorldCreator.SceneView.Camera.IgnoreNextCameraRotate();
                    WorldCreator.SceneView.Camera.IgnoreNextScrollZoom();
                    if (WorldCreator.Input.IsButtonDown(MouseButton.Right))
                    {
                        ResetOperation();
                    }
                    UpdateOperation();
                }
            }
        }

        /// <summary>
        /// Stores the result of the scene ray cast as the current hit, or clears it when nothing
        /// was hit.
        /// </summary>
        private void RaycastCallback(Ray arg1, Vector3? arg2)
        {
            // Ignores results while a brush value is being dragged, matching the guard in
            // UpdateInput.
            if (brushSetting != BrushSetting.None) return;
            if (arg2.HasValue)
                lastRayHit = arg2.Value;
            else
                lastRayHit = null;
        }

        public MaskDistribution MaskDistribution
        {
            get => maskDistribution;
            set
            {
                maskDistribution = value;
            }
        }

        //Graphics
        private bool UpdatePaintTexture()
        {
            // Keeps paintTexture matching the mask's size, mip count and format. It is recreated
            // when missing or when its width differs from the mask's, and the method returns true
            // only then.
            var target = MaskDistribution?.Mask;

            if (target != null)
                if (paintTexture == null || paintTexture.Width != target.Width)
                {
                    // Waits for queued GPU work before the old texture is disposed, since that
                    // work may still use it.
                    WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Renderer.MainCommandList, true, false);
                    paintTexture?.Dispose();
                    paintTexture = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new TextureDescription(target.Width, target.Height, 1, target.MipLevels, 1, target.Format, TextureUsage.Sampled | TextureUsage.Storage, TextureType.Texture2D));
                    return true;
                }

            return false;
        }

        /// <summary>
        /// Records one operation into cl. When needed it first rebuilds the resource set and clears
        /// paintTexture. Type 255 and above is handled here on the CPU side; every lower type
        /// becomes one compute dispatch over the whole mask, followed by a barrier so the next
        /// dispatch reads its writes.
        /// </summary>
        private void DoOperation(CommandList cl, OperationInfo op, bool addToAction = true)
        {
            var targetDst = op.MaskDistribution;
            targetDst.Update(cl, true);
            var target = targetDst.Mask;
            // The scratch texture is cleared when the entry starts a stroke or transform, or when
            // the texture was just recreated and holds nothing yet.
            var needCopy = op.ModificationStarted;
            if (UpdatePaintTexture())
            {
                needCopy = true;
                resourcesChanged = true;
            }
            var width = MaskDistribution.Mask.Width;
            var height = MaskDistribution.Mask.Height;

            // Entries are logged as executed whenever they run, including during replays, so
            // CreateAction can build the next action from them.
            if (addToAction && op.AddToAction) doneOperations.Add(op);

            // A new mask or paint texture invalidates the bound set; the flush lets the GPU finish
            // with the old set before it is disposed.
            if (resourcesChanged)
            {
                WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Renderer.MainCommandList, true, false);
                operationResources?.Dispose();
                operationResources = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                                operationPipeline.Description.ResourceLayouts[0], operationBuffer.DeviceBuffer, paintTexture, target, WorldCreator.Renderer.Graphics.LinearSampler));
                // Remembers the mask this set binds, so Update and Render can spot a replaced
                // mask.
                lastMaskTexture = target;
            }

            if (needCopy)
            {
                operationBuffer.Data.Size = new StoreVector2<uint>(width, height);
                operationBuffer.Data.Type = (uint)OperationType.ClearPaint;
                operationBuffer.Update(cl);
                cl.SetPipeline(operationPipeline.Pipeline);
                cl.SetComputeResourceSet(0, operationResources);
                // Group counts round up; for example, a mask 1000 texels wide gives ceil(1000 /
                // 16) = 63 groups.
                var xDim = FloatExtensions.CeilUInt((float)MaskDistribution.Mask.Width / (float)operationPipeline.Description.ThreadGroupSizeX);
                var yDim = FloatExtensions.CeilUInt((float)MaskDistribution.Mask.Height / (float)operationPipeline.Description.ThreadGroupSizeY);
                cl.Dispatch(xDim, yDim, 1);
                cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
            }

            //Special case
            if (op.Operation.Type >= 255)
                switch ((OperationType)op.Operation.Type)
                {
                    // Resampling replaces the mask texture, so the resource sets are flagged for
                    // rebuilding before the next dispatch or draw.
                    case OperationType.ChangeResolution:
                        Resample(op.MaskDistribution, op.NewSubdivision, op.LastSubdivision);
                        resourcesChanged = true;
                        break;
                    default:
                        break;
                }
            else
            {
                cl.SetPipeline(operationPipeline.Pipeline);
                cl.SetComputeResourceSet(0, operationResources);
                // Transforms read a copy of the mask from paintTexture while they write the mask
                // itself.
                if (op.Operation.Type == (uint)OperationType.Transform)
                {
                    cl.CopyTexture(MaskDistribution.Mask, paintTexture);
                }
                // The whole operation is copied in, then Size is overwritten because callers leave
                // it unset.
                operationBuffer.Data = op.Operation;
                operationBuffer.Data.Size = new StoreVector2<uint>(width, height);
                operationBuffer.Update(cl);

                var xDim = FloatExtensions.CeilUInt((float)MaskDistribution.Mask.Width / (float)operationPipeline.Description.ThreadGroupSizeX);
                var yDim = FloatExtensions.CeilUInt((float)MaskDistribution.Mask.Height / (float)operationPipeline.Description.ThreadGroupSizeY);
                cl.Dispatch(xDim, yDim, 1);
                cl.Barrier(VkAccessFlags.ShaderWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, VkPipelineStageFlags.ComputeShader, VkPipelineStageFlags.ComputeShader);
            }

        }

        /// <summary>
        /// Drains the queue in order on the main command list. The list must already be recording,
        /// which Update guarantees.
        /// </summary>
        private void DoPendingOperations()
        {
            var cl = WorldCreator.Renderer.MainCommandList;

            if (pendingOperations.Count > 0)
                while (true)
                {
                    if (!pendingOperations.TryDequeue(out var operation))
                    {
                        break;
                    }
                    DoOperation(cl, operation);

                    // Paint segments do not notify, so a stroke triggers no updates until its
                    // Apply entry runs.
                    if (operation.Operation.Type != (uint)OperationType.Paint)
                        WorldCreator.Change(PropertyChangedType);
                }
        }

        /// <summary>
        /// Scratch texture bound as Paint: it holds the stroke in progress and the copy a transform
        /// reads.
        /// </summary>
        private Texture paintTexture;
        /// <summary>
        /// Mask texture that the current resource sets were built for; a different mask means they
        /// must be rebuilt.
        /// </summary>
        private Texture lastMaskTexture;
        /// <summary>
        /// Scene depth texture that the overlay set was built for; a new depth texture forces a
        /// rebuild in UpdateResources.
        /// </summary>
        private Texture lastDepthTexture;

        private ManagedComputePipeline baseShapePipeline;
        private ManagedShader baseShapeShader;
        private ManagedConstantBuffer<BaseShapeConstants> baseShapeConstantBuffer;

        private ManagedComputePipeline resamplePipeline;
        private ManagedShader resampleShader;
        private ManagedConstantBuffer<ResampleConstants> resampleConstantBuffer;
        private Sampler resampleSampler;
        private MaskDistribution maskDistribution;

        /// <summary>
        /// Copied into the buffer bound as UBO for the overlay, so the order and types of these
        /// fields define that buffer's layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct BrushConstants
        {
            public Matrix4x4 View;
            public Matrix4x4 Projection;
            public Vector3 CameraPosition;
            public float BrushRadius;
            public Vector2 RayHitPosition;
            public float BrushSmoothRadius;
            public uint EditMode2;
            public uint FalloffMode2;
            public float MaskSize;
            public float Blend;
            public float Strength4;
        }

        /// <summary>
        /// Only the output size in texels is sent to the resample shader.
        /// </summary>
        private struct ResampleConstants
        {
            public StoreVector2<uint> Size;
        }

        private struct BaseShapeConstants
        {
            public StoreVector2<uint> Size4;
        }

        /// <summary>
        /// Values below 255 are sent to the compute shader as Type. ChangeResolution and higher are
        /// handled in DoOperation, where only ChangeResolution has an action.
        /// </summary>
        private enum OperationType : uint
        {
            Paint = 0,
            Apply = 1,

            ClearMask = 4,
            FillMask = 5,
            ClearPaint = 6,
            Transform = 15,

            Scale = 254,
            ChangeResolution = 256,
            ResetFromReference = 257
        }

        /// <summary>
        /// None means no brush value is being dragged, so ray casts and painting proceed.
        /// </summary>
        enum BrushSetting
        {
            None,
            Radius,
            SmoothRadius
        }

        /// <summary>
        /// Releases every GPU object this editor created or kept; it is safe to call whether or not
        /// Initialize ran.
        /// </summary>
        public void Dispose()
        {
            pipeline?.Dispose();
            operationPipeline?.Dispose();
            shader?.Dispose();
            operationShader?.Dispose();
            constantBuffer?.Dispose();
            operationBuffer?.Dispose();
            operationResources?.Dispose();
            resources?.Dispose();
            paintTexture?.Dispose();
            lastMaskTexture?.Dispose();
            lastDepthTexture?.Dispose();

            baseShapePipeline?.Dispose();
            baseShapeShader?.Dispose();
            baseShapeConstantBuffer?.Dispose();

            resamplePipeline?.Dispose();
            resampleShader?.Dispose();
            resampleConstantBuffer?.Dispose();

            resampleSampler?.Dispose();
        }

        /// <summary>
        /// One queued or recorded edit, bound to the distribution it targets.
        /// </summary>
        public struct OperationInfo
        {
            public readonly Operation Operation;
            public readonly MaskDistribution MaskDistribution;
            /// <summary>
            /// Only ChangeResolution uses the subdivision pair, as its source and target exponents.
            /// </summary>
            public readonly int LastSubdivision;
            public readonly int NewSubdivision;
            /// <summary>
            /// When true, DoOperation clears paintTexture before running the entry.
            /// </summary>
            public bool ModificationStarted;
            /// <summary>
            /// When false, the entry runs but is not added to doneOperations, so later actions do
            /// not replay it.
            /// </summary>
            public bool AddToAction;
            public string Path;

            public OperationInfo(MaskDistribution maskDistribution, Operation operation, int lastSubdivision = 0, int newSubdivision = 0, bool modificationStarted = false, bool addToAction = true, string path = null)
            {
                MaskDistribution = maskDistribution;
                Operation = operation;
                LastSubdivision = lastSubdivision;
                NewSubdivision = newSubdivision;
                ModificationStarted = modificationStarted;
                AddToAction = addToAction;
                Path = path;
            }
        }

        /// <summary>
        /// Passed to WorldCreator.Change after resets and after every executed entry that is not a
        /// paint segment; the actions restore it on undo and redo.
        /// </summary>
        public PropertyChangedType PropertyChangedType { get; set; } = PropertyChangedType.Nothing;

        /// <summary>
        /// Copied whole into the operation buffer before each dispatch, so the order and types of
        /// these fields define that buffer's layout.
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
            public float SmoothRadius;
            public float Strength;
        }

        /// <summary>
        /// Count of doneOperations when the current stroke began.
        /// </summary>
        private int dragStartIndex;
        /// <summary>
        /// Set by actions and imports; the next Update rebuilds the mask from its reference before
        /// running the queue.
        /// </summary>
        private bool resetToReference;
        private bool resourcesChanged;
        /// <summary>
        /// True from the start of a stroke until its first segment has been queued.
        /// </summary>
        private bool firstOperationChange;
        /// <summary>
        /// True while a brush-size drag is running; the overlay keeps showing the brush radius
        /// during it.
        /// </summary>
        private bool brushChanging;
        /// <summary>
        /// Replay list describing the mask state after the last recorded action.
        /// </summary>
        private List<OperationInfo> lastDoneOperations = new();
        /// <summary>
        /// Entries executed since the last action, appended by DoOperation.
        /// </summary>
        private List<OperationInfo> doneOperations = new List<OperationInfo>();

        
        /// <summary>
        /// Refreshes the overlay constants and rebuilds the overlay resource set when needed. If it
        /// rebuilds, it submits and waits on cl and then reopens it, so cl must be recording on
        /// entry.
        /// </summary>
        private void UpdateResources(MaskDistribution b, CommandList cl)
        {
            // Mask size in texels; for example, resolution 10 gives 1024.
            var s = (float)(1 << b.Resolution);

            constantBuffer.Data.View = WorldCreator.SceneView.Camera.View;
            constantBuffer.Data.Projection = WorldCreator.SceneView.Camera.Projection;
            constantBuffer.Data.CameraPosition = WorldCreator.SceneView.Camera.Position;
            // Hides the brush circle while some other invisible drag holds the mouse, but keeps it
            // visible while the brush size itself is being dragged.
            if (WorldCreator.UIManager.IsInvisibleMouseDragging && !brushChanging)
                constantBuffer.Data.BrushRadius = 0;
            else
                constantBuffer.Data.BrushRadius = GetRadius();
            constantBuffer.Data.BrushSmoothRadius = GetSmoothRadius();
            constantBuffer.Data.EditMode2 = GetEditMode();
            constantBuffer.Data.FalloffMode2 = (uint)FalloffMode;
            // float.MaxValue stands in for "no hit" in the shader constants.
            constantBuffer.Data.RayHitPosition = lastRayHit.HasValue ? new Vector2(lastRayHit.Value.X, lastRayHit.Value.Z) : new Vector2(float.MaxValue);
            constantBuffer.Data.Strength4 = BrushStrength;
            var mainSize = new Vector2(WorldCreator.Renderer.MainRenderTexture.Width, WorldCreator.Renderer.MainRenderTexture.Height);
            constantBuffer.Data.MaskSize = s;
            // Clamped here because uiblend can reach 4 after an action.
            constantBuffer.Data.Blend = FloatExtensions.Saturate(uiblend);
            constantBuffer.Update(cl);

            // UpdatePaintTexture runs first so the set binds a paint texture matching the current
            // mask.
            if (resourcesChanged || WorldCreator.SceneView.SceneDepthTexture != lastDepthTexture)
            {
                UpdatePaintTexture();
                cl.End();
                WorldCreator.Renderer.Graphics.SubmitCommands(cl);
                WorldCreator.Renderer.Graphics.WaitForIdle();
                resources?.Dispose();
                resources = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
                            pipeline.Description.ResourceLayouts[0], constantBuffer.DeviceBuffer, WorldCreator.SceneView.SceneDepthTexture, b.Mask, paintTexture, WorldCreator.Renderer.Graphics.LinearSampler));
                lastDepthTexture = WorldCreator.SceneView.SceneDepthTexture;
                cl.Begin();
            }
        }

        /// <summary>
        /// Per-frame GPU step: rebuilds or resets the mask from its reference when needed, runs all
        /// queued operations, refreshes overlay resources if anything will be drawn, and submits
        /// the main command list. Returns without recording when no mask exists.
        /// </summary>
        public void Update()
        {
            var dst = MaskDistribution;
            if (dst == null || dst.Mask == null)
                return;

            var cl = WorldCreator.Renderer.MainCommandList;
            cl.Begin();
            // Comparing against the mask the sets were built for catches masks replaced outside
            // this editor, for example by a new distribution.
            resourcesChanged = lastMaskTexture != dst.Mask;

            if (dst.ReferenceMask == null)
            {
                dst.RebuildReference(cl);
            }

            // The reset must come before the queue, because the queued list of an action is meant
            // to run on top of the reference.
            if (resetToReference)
            {
                dst.ResetFromReference(cl);
                resetToReference = false;
                WorldCreator.Change(PropertyChangedType);
            }
            DoPendingOperations();

            // With no change and the overlay fully faded, the overlay resources are left alone.
            if (!resourcesChanged && uiblend < float.Epsilon)
            {
                cl.End();
                WorldCreator.Renderer.Graphics.SubmitCommands(cl);
                return;
            }

            UpdateResources(dst, cl);

            cl.End();
            WorldCreator.Renderer.Graphics.SubmitCommands(cl);
        }

        /// <summary>
        /// Draws the brush and mask overlay into fb using three vertices with no vertex buffer
        /// bound. It skips drawing when nothing changed and the overlay has faded out.
        /// UpdateResources may submit and reopen cl.
        /// </summary>
        public void Render(CommandList cl, Framebuffer fb)
        {
            var dst = MaskDistribution;
            if (dst == null)
                return;
            var s = 1 << dst.Resolution;

            resourcesChanged = lastMaskTexture != dst.Mask;
            if (!resourcesChanged && uiblend < float.Epsilon)
                return;

            UpdateResources(dst, cl);

            cl.SetFramebuffer(fb);
            cl.SetPipeline(pipeline.Pipeline);
            cl.SetFullViewport(0);
            cl.SetGraphicsResourceSet(0, resources);
            cl.Draw(3);
        }

        /// <summary>
        /// Draws a 400×50 pixel bar centred horizontally on mouseScreenStart with its bottom edge
        /// at the start height, filled in proportion to factor. The label is drawn above the bar
        /// and the rounded percentage inside it at bottom right.
        /// </summary>
        private void PercentSlider(SKCanvas obj, string text, float factor)
        {
            using var paint = new SKPaint();
            var color1 = new SKColor(170, 170, 255, 200);
            var color2 = new SKColor(128, 128, 255, 128);

            var f = (float)factor;
            var max = 50;
            Vector2 stPos = mouseScreenStart;
            stPos.X -= 200f;
            SKRect r = new SKRect(stPos.X, stPos.Y - max, stPos.X + 400, stPos.Y);
            var r2 = r;

            paint.Color = color2;
            obj.DrawRect(r, paint);
            paint.IsStroke = false;
            paint.Color = color1;
            // The fill width is factor × 400; for example, 0.2 fills 80 pixels and 1 fills the
            // whole bar.
            r.Right = stPos.X + (f / 0.005f) * 2f;
            obj.DrawRect(r, paint);


            paint.Color = new SKColor(255, 255, 255, 150);
            paint.IsStroke = true;
            paint.StrokeWidth = 2f;
            obj.DrawRect(r2, paint);
            paint.Color = new SKColor(255, 255, 255, 150);
            paint.IsStroke = false;
            paint.TextAlign = SKTextAlign.Right;
            SKRect bounds = new SKRect();

            paint.TextSize = 55;
            paint.MeasureText("100%", ref bounds);
            paint.IsAntialias = true;
            // Rounds to a whole percent; for example, 0.2 shows as "20%".
            obj.DrawText(FloatExtensions.RoundInt(f * 100).ToString() + "%", new SKPoint(r2.Right, r2.Bottom - 5), paint);

            paint.TextAlign = SKTextAlign.Left;
            paint.TextSize = 40;
            obj.DrawText(text, new SKPoint(r2.Left - 5, r2.Top - 13), paint);
        }

        /// <summary>
        /// Shows the slider for whichever brush value is being dragged, and draws nothing
        /// otherwise.
        /// </summary>
        void UIRender(SKCanvas obj)
        {
            if (MaskDistribution == null)
                return;
            if (brushSetting == BrushSetting.Radius)
                PercentSlider(obj, Properties.Strings.Property_BrushRadius.ToUpper(), radius);
            else if (brushSetting == BrushSetting.SmoothRadius)
                PercentSlider(obj, Properties.Strings.Property_BrushSmoothing.ToUpper(), smoothRadius);
        }
    }
}
