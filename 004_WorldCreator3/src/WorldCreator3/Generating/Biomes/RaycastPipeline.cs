/*
 * Runs ray and height queries against the generator's heightmap on the GPU and returns each result
 * through a callback. CastRay and GetHeight only queue requests. Update lazily builds the compute
 * pipeline, binds the current Heightmap and MinMax textures, and records one single-invocation
 * dispatch per request, each followed by a 4-byte copy of its result slot into a pooled staging
 * buffer. The batch is submitted under one pooled fence. On each Update, the requests of every
 * signaled fence are read back and turned into a point or null, and their buffers and fence are
 * recycled.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Numerics;
using Veldrid;
using Veldrid.Utilities;
using Vulkan;
using WorldCreator3.Render;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Generating.Biomes;

public class RaycastPipeline
{
    public void CastRay(Ray ray, Action<Ray, Vector3?> callback, bool clamp = false)
    {
        // The slot is this request's position among those queued since the last Update, wrapped to
        // the 16 slots. Its result lives at byte SlotIndex * 4 of resultBuffer, which holds 16 floats.
        rayQueue.Enqueue(new RaycastRequest(ray, callback, false, clamp)
        {
            SlotIndex = rayQueue.Count % 16
        });
    }

    /// <summary>
    /// Builds a vertical ray at (pos.X, 0, pos.Y) pointing along +Y, so pos.Y is the world Z
    /// coordinate. The slot wraps exactly as in CastRay, and the callback later gets that X and Z
    /// with the returned height as Y.
    /// </summary>
    public void GetHeight(Vector2 pos, Action<Ray, Vector3?> callback, bool clamp)
    {
        rayQueue.Enqueue(new RaycastRequest(new Ray(new Vector3(pos.X, 0, pos.Y), Vector3.UnitY), callback, true, clamp)
        {
            SlotIndex = rayQueue.Count % 16
        });
    }

    /// <summary>
    /// Filled per request and uploaded as the Parameters uniform of the Raycast shader, so field
    /// order and types must match that shader's block. The two bools are sent as 0 or 1 floats.
    /// </summary>
    private struct RaycastConstants
    {
        public Vector2 FinalResolution;
        public Vector2 TerrainScale;
        public Vector4 RayOrigin;
        public Vector4 RayDirection;
        public Vector2 ResolutionRatio;
        public uint SlotIndex;
        public float IsHeightQuery;
        public float Clamp;
    }

    private bool pipelineInitialized;

    private ManagedComputePipeline raycastPipeline;
    private ManagedConstantBuffer<RaycastConstants> raycastParameters;
    private ManagedShader raycastShader;
    private ResourceSet raycastSet;
    private DeviceBuffer resultBuffer;
    private Sampler mainSampler;
    
    /// <summary>
    /// Pool of 4-byte staging buffers. A buffer comes back only after its fence has signaled and
    /// its value has been read.
    /// </summary>
    private Queue<DeviceBuffer> stagingBuffers;
    /// <summary>
    /// Fences that have signaled and been reset, ready for the next batch.
    /// </summary>
    private Queue<Fence> fenceQueue;

    private TextureView hmLink;
    private TextureView mmLink;

    private Queue<RaycastRequest> rayQueue;
    /// <summary>
    /// Requests grouped under the fence of the batch that carried them. Entries are never removed;
    /// after readback a fence's list is cleared and reused when that fence is taken from the pool
    /// again.
    /// </summary>
    private Dictionary<Fence, List<RaycastRequest>> fenceCallbacks;
    /// <summary>
    /// Signaled fences are gathered here during the readback pass and recycled only after it ends.
    /// </summary>
    private List<Fence> fencesToSignal;

    /// <summary>
    /// Runs on the first Update rather than in the constructor, so the renderer's device and data
    /// path are read at that point.
    /// </summary>
    private void InitializeRaycastPipeline()
    {
        var graphics = WorldCreator.Renderer.Graphics;
        var shaderStorage = WorldCreator.DataPath + "Shaders/Vegetation/";

        raycastParameters = new ManagedConstantBuffer<RaycastConstants>();
        raycastParameters.Update(null);

        raycastPipeline = new ManagedComputePipeline();
        raycastPipeline.Description.ThreadGroupSizeX = 1;
        raycastPipeline.Description.ThreadGroupSizeY = 1;
        raycastPipeline.Description.ThreadGroupSizeZ = 1;
        raycastPipeline.Description.ResourceLayouts = new[]
        {
            graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                new ResourceLayoutElementDescription("Parameters", ResourceKind.UniformBuffer,
                    ShaderStages.Compute),
                new ResourceLayoutElementDescription("Result", ResourceKind.StructuredBufferReadWrite,
                    ShaderStages.Compute),
                new ResourceLayoutElementDescription("Heightmap", ResourceKind.TextureReadOnly,
                    ShaderStages.Compute),
                new ResourceLayoutElementDescription("MinMax", ResourceKind.TextureReadOnly,
                    ShaderStages.Compute),
                new ResourceLayoutElementDescription("_Sampler", ResourceKind.Sampler, ShaderStages.Compute)
            ))
        };
        // One 4-byte float per slot, 64 bytes in all. This is why SlotIndex wraps at 16.
        uint resultBufferLength = 16;
        resultBuffer = graphics.ResourceFactory.CreateBuffer(new BufferDescription
        {
            Usage = BufferUsage.StructuredBufferReadWrite,
            RawBuffer = false,
            SizeInBytes = resultBufferLength * 4,
            StructureByteStride = 4
        });

        raycastShader = ResourceHelper.LoadCompilableComputeShader(shaderStorage + "Raycast", raycastPipeline);
        raycastPipeline.Rebuild();

        // Create main sampler.
        var samplerDescription = SamplerDescription.Linear;
        // Clamps U, V and W, so samples at the terrain edge take the border texels instead of
        // wrapping to the opposite side.
        samplerDescription.AddressModeW = samplerDescription.AddressModeV = samplerDescription.AddressModeU = SamplerAddressMode.Clamp;
        mainSampler = graphics.ResourceFactory.CreateSampler(samplerDescription);

        pipelineInitialized = true;
    }

    /// <summary>
    /// Reuses a pooled readback buffer when one is free; otherwise it creates a staging buffer just
    /// big enough for one float.
    /// </summary>
    private DeviceBuffer GetBuffer()
    {
        if (stagingBuffers.TryDequeue(out var deviceBuffer)) return deviceBuffer;

        return WorldCreator.Renderer.Graphics.ResourceFactory.CreateBuffer(new BufferDescription
        {
            Usage = BufferUsage.Staging,
            RawBuffer = false,
            SizeInBytes = 4,
            StructureByteStride = 0
        });
    }

    private void ReturnBuffer(DeviceBuffer buffer)
    {
        stagingBuffers.Enqueue(buffer);
    }

    private class RaycastRequest
    {
        public DeviceBuffer ReadbackBuffer;
        public readonly Ray Ray;
        public readonly Action<Ray, Vector3?> Callback;
        public bool IsHeightQuery;
        public bool Clamp;
        public int SlotIndex;

        public RaycastRequest(Ray ray, Action<Ray, Vector3?> callback, bool isHeightQuery, bool clamp)
        {
            Ray = ray;
            Callback = callback;
            IsHeightQuery = isHeightQuery;
            Clamp = clamp;
        }
    }
    
    /// <summary>
    /// cl must already be begun when Update is called. When requests are pending, it is ended,
    /// submitted and begun again, so recording the caller did earlier in it is submitted along with
    /// the raycasts.
    /// </summary>
    public void Update(CommandList cl)
    {
        if (!pipelineInitialized) InitializeRaycastPipeline();

        if (rayQueue.Count > 0)
        {
            var graphics = WorldCreator.Renderer.Graphics;
            // The resource set is rebuilt when either generator texture differs from the one last
            // bound. Commands are flushed and waited on before the old set is disposed.
            if (hmLink == null || hmLink != WorldCreator.Generator.Heightmap || mmLink == null || mmLink != WorldCreator.Generator.MinMaxTexture)
            {
                WorldCreator.Renderer.FlushCommandsAndWait(cl);
                raycastSet?.Dispose();
                raycastSet = graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription
                {
                    BoundResources = new BindableResource[]
                    {
                        raycastParameters.DeviceBuffer,
                        resultBuffer,
                        WorldCreator.Generator.Heightmap,
                        WorldCreator.Generator.MinMaxTexture,
                        mainSampler
                    },
                    Layout = raycastPipeline.Description.ResourceLayouts[0]
                });
                hmLink = WorldCreator.Generator.Heightmap;
                mmLink = WorldCreator.Generator.MinMaxTexture;
            }
            
            // One fence covers every request in this batch. A pooled fence is reused when
            // available, otherwise a new unsignaled one is created.
            if (!fenceQueue.TryDequeue(out Fence fence))
            {
                fence = graphics.ResourceFactory.CreateFence(false);
            }

            while (rayQueue.TryDequeue(out var rayData))
            {
                // Update parameters
                raycastParameters.Data.RayOrigin = rayData.Ray.Origin.ToVector4();
                raycastParameters.Data.RayDirection = rayData.Ray.Direction.ToVector4();
                raycastParameters.Data.SlotIndex = (uint) rayData.SlotIndex;
                raycastParameters.Data.IsHeightQuery = rayData.IsHeightQuery ? 1 : 0;
                raycastParameters.Data.Clamp = rayData.Clamp ? 1 : 0;
                var generationResolution = WorldCreator.Properties.TerrainBase.GetGeneratorTerrainResolution();
                var finalResolution = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();
                
                raycastParameters.Data.FinalResolution = new Vector2(finalResolution.X, finalResolution.Y);
                // For example, a final resolution of 4096 over a generator resolution of 1024
                // gives a ratio of 4 on that axis.
                raycastParameters.Data.ResolutionRatio = new Vector2((float)finalResolution.X / generationResolution.X, (float)finalResolution.Y / generationResolution.Y);
                raycastParameters.Data.TerrainScale = new Vector2(WorldCreator.Properties.TerrainBase.GetHorizontalScale(), WorldCreator.Properties.TerrainBase.GetHeightScale());
                raycastParameters.Update(cl);
                
                // Perform raycast
                cl.SetPipeline(raycastPipeline);
                cl.SetComputeResourceSet(0, raycastSet);
                // The thread group is 1x1x1 and a single group is dispatched, so each request runs
                // exactly one shader invocation.
                cl.Dispatch(1, 1, 1);
                cl.Barrier(
                    VkAccessFlags.ShaderWrite,
                    VkAccessFlags.TransferRead | VkAccessFlags.TransferWrite,
                    VkPipelineStageFlags.ComputeShader,
                    VkPipelineStageFlags.Transfer);
                
                // Get result        
                rayData.ReadbackBuffer = GetBuffer();
                // Copies only this request's slot, e.g. slot 2 is read from byte offset 8.
                cl.CopyBuffer(resultBuffer, (uint) rayData.SlotIndex * 4, rayData.ReadbackBuffer, 0, 4);
                // Orders this copy before the next dispatch in the list, which may write the same
                // slot once more than 16 requests wrap around.
                cl.Barrier(
                    VkAccessFlags.TransferWrite, VkAccessFlags.ShaderRead | VkAccessFlags.ShaderWrite, 
                    VkPipelineStageFlags.Transfer, VkPipelineStageFlags.ComputeShader);

                if (!fenceCallbacks.TryGetValue(fence, out var callbacks)) fenceCallbacks.Add(fence, callbacks = new List<RaycastRequest>());
                callbacks.Add(rayData);
            }
            
            // Makes the copied values visible to the host before they are mapped after the fence
            // signals.
            cl.Barrier(
                VkAccessFlags.TransferWrite, VkAccessFlags.HostRead,
                VkPipelineStageFlags.Transfer, VkPipelineStageFlags.Host);
            
            // Submitting with the fence lets completion be polled without blocking. Begin reopens
            // the list for the caller.
            cl.End();
            graphics.SubmitCommands(cl, fence);
            cl.Begin();
        }

        foreach (var fc in fenceCallbacks)
        {
            // Unsignaled fences are skipped and checked again on a later Update. A fast GPU can
            // signal the batch just submitted in this same call.
            if (!fc.Key.Signaled) continue;
            fencesToSignal.Add(fc.Key);
            foreach (var rayData in fc.Value)
            {
                var mapped = WorldCreator.Renderer.Graphics.Map<float>(rayData.ReadbackBuffer, MapMode.Read);
                float result = mapped[0];
                WorldCreator.Renderer.Graphics.Unmap(rayData.ReadbackBuffer);
                ReturnBuffer(rayData.ReadbackBuffer);
                // Values below -0.5 mean no hit and yield null. For a ray cast the value is a
                // distance t along the ray, and GetPosition gives Origin + Direction * t.
                if (result > -0.5f)
                {
                    if (rayData.IsHeightQuery)
                        rayData.Callback(rayData.Ray, new Vector3(rayData.Ray.Origin.X, result, rayData.Ray.Origin.Z));
                    else rayData.Callback(rayData.Ray, rayData.Ray.GetPosition(result));
                }
                else rayData.Callback(rayData.Ray, null);
            }
        }
        
        // Reset before pooling, so the next batch submitted with this fence starts unsignaled. Its
        // request list is emptied so those callbacks run only once.
        foreach (var fence in fencesToSignal)
        {
            fence.Reset();
            fenceQueue.Enqueue(fence);
            fenceCallbacks[fence].Clear();
        }
        fencesToSignal.Clear();
    }

    public RaycastPipeline()
    {
        pipelineInitialized = false;
        stagingBuffers = new Queue<DeviceBuffer>();
        fenceQueue = new Queue<Fence>();
        rayQueue = new Queue<RaycastRequest>();
        fenceCallbacks = new Dictionary<Fence, List<RaycastRequest>>();
        fencesToSignal = new List<Fence>();
    }
}
