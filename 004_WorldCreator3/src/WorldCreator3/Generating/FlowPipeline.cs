/*
 * Runs a GPU water-flow simulation as a chain of compute shader dispatches over float textures
 * requested from the shared GeneratorData. The caller sets the public parameters and calls Begin,
 * which creates the pipelines once, takes the working textures from the pool, rebuilds resource
 * sets when those textures change, and fills the constant buffer. Enumerating Process then records
 * a seed pass, Iterations rounds of flow and advection passes, and a final normal pass, yielding
 * progress fractions. End copies GeneratorData's Texture1 into the result texture and waits for
 * the GPU, so Begin, a full enumeration of Process, and End must run in that order.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Dispatch;
using Pipelines;
using Veldrid;
using WorldCreator3.Core;
using WorldCreator3.Core.Types;
using WorldCreator3.Render;
using WorldCreator3.Util;

namespace WorldCreator3.Generating;

public class FlowPipeline
{
    private BufferedPipeline<FlowParameters> _pipelineData = null!;
    private BufferedPipeline<FlowParameters> _pipelineData2 = null!;

    private float _iterations;
    private uint _seed;
    private float _rainStrength;
    private float _gravity;
    private float _evaporation;
    private float _heightScale;
    private float _bigSmallTimeFactor;
    private float _endTimeFactor;
    private float _delta;
    private float _waterFactor;
    private float _deepness;
    private float _dampening;

    /// <summary>
    /// Result texture passed to Begin; it is written only in End, by a copy from
    /// _generatorData.Texture1.
    /// </summary>
    private Texture _mGeneratedTexture;
    /// <summary>
    /// Working textures are re-requested from the pool on every Begin. _color, _color2 and _flow
    /// use four 32-bit float channels and _normal uses two. _color2 appears in no resource set and
    /// only receives a copy of _color after each iteration.
    /// </summary>
    private Texture _color;
    private Texture _color2;
    private Texture _flow;
    private Texture _normal;

    private GeneratorData _generatorData;

    private readonly string _assemblyPath;
    private readonly string _path;
    
    /// <summary>
    /// One constant buffer is bound as the "colors" element of set 1 in all four pipelines, so one
    /// upload reaches every pass recorded after it.
    /// </summary>
    private ManagedConstantBuffer<FlowParameters> _constantBuffer;
    private ManagedComputePipeline _pipeOne;
    private ManagedComputePipeline _pipeFlow;
    private ManagedComputePipeline _pipeAdvect;
    private ManagedComputePipeline _pipeNormal;
    
    /// <summary>
    /// Each resource set is bound at slot 1 beside GeneratorData's own set at slot 0. Their
    /// resources follow the element order of the matching layout in Init.
    /// </summary>
    private ResourceSet _resourceSetColors;
    private ResourceSet _resourceSetColorsFlow;
    private ResourceSet _resourceSetColorsFlowNormal;
    private ResourceSet _resourceSetColorsNormal;

    /// <summary>
    /// Set by Begin, then used both for texture requests and for the dispatch group counts in
    /// Process.
    /// </summary>
    private uint _width;
    private uint _height;

    /// <summary>
    /// Stored as a float. Process truncates it to uint for the loop count, so 130.7 runs 130
    /// rounds, but divides by the float when reporting progress.
    /// </summary>
    public float Iterations
    {
        get => _iterations;
        set => _iterations = value;
    }

    public uint Seed
    {
        get => _seed;
        set => _seed = value;
    }

    public float RainStrength
    {
        get => _rainStrength;
        set => _rainStrength = value;
    }

    public float Gravity
    {
        get => _gravity;
        set => _gravity = value;
    }

    public float Evaporation
    {
        get => _evaporation;
        set => _evaporation = value;
    }

    public float HeightScale
    {
        get => _heightScale;
        set => _heightScale = value;
    }

    public float BigSmallTimeFactor
    {
        get => _bigSmallTimeFactor;
        set => _bigSmallTimeFactor = value;
    }

    public float EndTimeFactor
    {
        get => _endTimeFactor;
        set => _endTimeFactor = value;
    }

    public float Delta
    {
        get => _delta;
        set => _delta = value;
    }

    public float WaterFactor
    {
        get => _waterFactor;
        set => _waterFactor = value;
    }

    public float Deepness
    {
        get => _deepness;
        set => _deepness = value;
    }

    public float Dampening
    {
        get => _dampening;
        set => _dampening = value;
    }

    /// <summary>
    /// Sets the default simulation parameters and the shader base paths only. GPU objects are
    /// created later, on the first Begin.
    /// </summary>
    public FlowPipeline(GeneratorData generatorData)
    {
        Iterations = 130;
        Seed = 0;
        RainStrength = 1f;
        Gravity = 0.9f;
        Evaporation = 0.1f;
        HeightScale = 1f;
        BigSmallTimeFactor = 0.5f;
        EndTimeFactor = 0.1f;
        Delta = 0.1f;
        WaterFactor = 0.5f;
        Deepness = 0.5f;
        Dampening = 0.98f;
        _assemblyPath = ResourceHelper.BaseShaderPath;
        _path = ResourceHelper.BaseShaderSourcePath;
        _generatorData = generatorData;
    }

    /// <summary>
    /// Set at the end of Init and cleared by Dispose. It gates pipeline creation and tells Begin
    /// that resource sets must be built.
    /// </summary>
    private bool _initialized;

    /// <summary>
    /// Builds the four compute pipelines. Each has two layouts: set 0 is GeneratorData's shared
    /// layout and set 1 is specific to the pass. The element order in set 1 must match the order of
    /// resources given in Begin's ResourceSetDescription calls.
    /// </summary>
    private void Init()
    {
        if (_initialized) return;
        var gd = WorldCreator.Renderer.Graphics;
        _constantBuffer = new ManagedConstantBuffer<FlowParameters>();
        _constantBuffer.Update(null);
        _pipeOne = new ManagedComputePipeline();
        _pipeOne.Description.ResourceLayouts = new ResourceLayout[]
        {
            _generatorData.ResourceLayout,
            gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                new ResourceLayoutElementDescription("colors", ResourceKind.UniformBuffer, ShaderStages.Compute),
                new ResourceLayoutElementDescription("outTexture", ResourceKind.TextureReadWrite,
                    ShaderStages.Compute)))
        };
        _pipeFlow = new ManagedComputePipeline();
        _pipeFlow.Description.ResourceLayouts = new ResourceLayout[]
        {
            _generatorData.ResourceLayout,
            gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                new ResourceLayoutElementDescription("colors", ResourceKind.UniformBuffer, ShaderStages.Compute),
                new ResourceLayoutElementDescription("readBuffer", ResourceKind.TextureReadOnly, ShaderStages.Compute),
                new ResourceLayoutElementDescription("outBuffer", ResourceKind.TextureReadWrite, ShaderStages.Compute)))
        };
        _pipeAdvect = new ManagedComputePipeline();
        _pipeAdvect.Description.ResourceLayouts = new ResourceLayout[]
        {
            _generatorData.ResourceLayout,
            gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                new ResourceLayoutElementDescription("colors", ResourceKind.UniformBuffer, ShaderStages.Compute),
                new ResourceLayoutElementDescription("readBuffer", ResourceKind.TextureReadWrite,
                    ShaderStages.Compute),
                new ResourceLayoutElementDescription("readFlow", ResourceKind.TextureReadOnly, ShaderStages.Compute),
                new ResourceLayoutElementDescription("outBuffer", ResourceKind.TextureReadWrite, ShaderStages.Compute)))
        };
        _pipeNormal = new ManagedComputePipeline();
        _pipeNormal.Description.ResourceLayouts = new ResourceLayout[]
        {
            _generatorData.ResourceLayout,
            gd.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
                new ResourceLayoutElementDescription("colors", ResourceKind.UniformBuffer, ShaderStages.Compute),
                new ResourceLayoutElementDescription("readBuffer", ResourceKind.TextureReadOnly, ShaderStages.Compute)))
        };
        // Loads precompiled SPIR-V from resources. Flow feeds the seed pass, FlowStepOne the flow
        // pass, FlowStepTwo the advection pass and FlowNormal the normal pass. These names must
        // match the ones CompileAndSave writes.
        var bytes = ResourceHelper.GetBytesFromResource(_assemblyPath + "Flow.comp.spv");
        ManagedShader.FromByteCodeFile(bytes, new[] { _pipeOne });
        bytes = ResourceHelper.GetBytesFromResource(_assemblyPath + "FlowStepOne.comp.spv");
        ManagedShader.FromByteCodeFile(bytes, new[] { _pipeFlow });
        bytes = ResourceHelper.GetBytesFromResource(_assemblyPath + "FlowStepTwo.comp.spv");
        ManagedShader.FromByteCodeFile(bytes, new[] { _pipeAdvect });
        bytes = ResourceHelper.GetBytesFromResource(_assemblyPath + "FlowNormal.comp.spv");
        ManagedShader.FromByteCodeFile(bytes, new[] { _pipeNormal });
        _initialized = true;
    }

    /// <summary>
    /// Sets isNew when the pool hands back a different texture instance. It never clears the flag,
    /// so one change among several calls is enough.
    /// </summary>
    private void _checkTexture(ref Texture texRef, PixelFormat format, GeneratorData generatorData, ref bool isNew)
    {
        // The request uses the current _width and _height, so Begin must assign them before the
        // first check.
        var texEval = generatorData.RequestTexture(_width, _height, format);
        if (texRef != texEval)
        {
            isNew = true;
            texRef = texEval;
        }
    }

    public void Begin(Texture resultTexture, uint width, uint height)
    {
        _width = width;
        _height = height;
        _mGeneratedTexture = resultTexture;
        // Captured before Init flips _initialized. On the first Begin, or the first after Dispose,
        // no resource sets exist and they must be built whatever the pool returns.
        bool isNew = !_initialized;
        Init();
        // Resource sets are rebuilt when Init has just run or when at least one requested texture
        // differs by reference from the one already held.
        _generatorData.ReleaseTextures();
        _checkTexture(ref _color, PixelFormat.R32_G32_B32_A32_Float, _generatorData, ref isNew);
        _checkTexture(ref _color2, PixelFormat.R32_G32_B32_A32_Float, _generatorData, ref isNew);
        _checkTexture(ref _flow, PixelFormat.R32_G32_B32_A32_Float, _generatorData, ref isNew);
        _checkTexture(ref _normal, PixelFormat.R32_G32_Float, _generatorData, ref isNew);
        if (isNew)
        {
            var gd = WorldCreator.Renderer.Graphics;
            // Waits for pending GPU work before the old resource sets are disposed, so no
            // submitted command still refers to them.
            WorldCreator.Renderer.FlushCommandsAndWait(_generatorData.CommandList, true);
            _resourceSetColors?.Dispose();
            _resourceSetColors = gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(_pipeOne.Description.ResourceLayouts[1],
                _constantBuffer.DeviceBuffer,
                _color));
            _resourceSetColorsFlow?.Dispose();
            // In the flow set, _color fills readBuffer and _flow fills outBuffer.
            _resourceSetColorsFlow =
                gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(_pipeFlow.Description.ResourceLayouts[1],
                    _constantBuffer.DeviceBuffer,
                    _color, _flow));
            _resourceSetColorsFlowNormal?.Dispose();
            // In the advection set, _color, _flow and _normal fill readBuffer, readFlow and
            // outBuffer in that order.
            _resourceSetColorsFlowNormal =
                gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(_pipeAdvect.Description.ResourceLayouts[1],
                    _constantBuffer.DeviceBuffer,
                    _color, _flow, _normal));
            _resourceSetColorsNormal?.Dispose();
            _resourceSetColorsNormal =
                gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(_pipeNormal.Description.ResourceLayouts[1],
                    _constantBuffer.DeviceBuffer,
                    _color));
        }
        // These writes change only the CPU copy. The upload happens when Process calls Update on
        // the command list. Source strength, scale and index are fixed here rather than taken from
        // properties.
        _constantBuffer.Data.deltaTime = Delta;
        _constantBuffer.Data.rainAmount = RainStrength;
        _constantBuffer.Data.sourceStrength = 1;
        _constantBuffer.Data.sourceScale = 1;
        _constantBuffer.Data.gravityForce = Gravity;
        _constantBuffer.Data.evaporationRate = Evaporation;
        _constantBuffer.Data.sourceIndex = 0;
        _constantBuffer.Data.heightScaleFactor = HeightScale;
        // Held at zero for every flow and advection pass. Process raises it to the iteration count
        // only before the normal pass.
        _constantBuffer.Data.totalIterations = 0;
        _constantBuffer.Data.gridWidth = (int)width;
        _constantBuffer.Data.cellScale = _constantBuffer.Data.cellScale = 1;
        _constantBuffer.Data.waterLevel = WaterFactor;
        _constantBuffer.Data.depthFactor = Deepness;
        _constantBuffer.Data.dampeningFactor = Dampening;
        // The seamless flags come from global terrain properties and are stored as 1 or 0 because
        // the struct carries them as ints.
        _constantBuffer.Data.seamlessX = WorldCreator.Properties.TerrainBase.SeamlessX ? 1 : 0;
        _constantBuffer.Data.seamlessZ = WorldCreator.Properties.TerrainBase.SeamlessZ ? 1 : 0;
    }

    public IEnumerable<float> Process()
    {
        const int groupSize = 16;
        // Rounds up so partial tiles are covered. A width of 1000 gives 1000/16 = 62.5, so 63
        // groups, which launch 1008 threads across.
        var groupCount = new StoreVector2<uint>(FloatExtensions.CeilUInt((float)_width / groupSize), FloatExtensions.CeilUInt((float)_height / groupSize));
        // Records the upload of the parameters written by Begin ahead of the seed dispatch.
        _constantBuffer.Update(_generatorData.CommandList);
        _generatorData.CommandList.SetPipeline(_pipeOne);
        _generatorData.CommandList.SetComputeResourceSet(0, _generatorData.ResourceSet);
        _generatorData.CommandList.SetComputeResourceSet(1, _resourceSetColors);
        _generatorData.CommandList.Dispatch(groupCount.X, groupCount.Y, 1);
        // Sets the progress interval from the area of GeneratorData's StepSize in units of
        // 1024×1024, with a floor of 2. StepSize 1024 gives 150/1 = 150, so with 130 iterations
        // only i = 0 yields. StepSize 4096 gives 150/16 ≈ 9.4, which truncates to 9.
        int progressSteps = (int)FloatExtensions.Max(150f / ((float)_generatorData.StepSize * _generatorData.StepSize / (1024f * 1024f)), 2f);
        // Each round records a flow dispatch, then an advection dispatch, then a copy of _color
        // into _color2. Commands are recorded only as the enumerator advances, so a caller that
        // stops early leaves later rounds and the normal pass unrecorded.
        for (uint i = 0; i < (uint)Iterations; i++)
        {
            _generatorData.CommandList.SetPipeline(_pipeFlow);
            _generatorData.CommandList.SetComputeResourceSet(0, _generatorData.ResourceSet);
            _generatorData.CommandList.SetComputeResourceSet(1, _resourceSetColorsFlow);
            _generatorData.CommandList.Dispatch(groupCount.X, groupCount.Y, 1);
            _generatorData.CommandList.SetPipeline(_pipeAdvect);
            _generatorData.CommandList.SetComputeResourceSet(0, _generatorData.ResourceSet);
            _generatorData.CommandList.SetComputeResourceSet(1, _resourceSetColorsFlowNormal);
            _generatorData.CommandList.Dispatch(groupCount.X, groupCount.Y, 1);
            _generatorData.CommandList.CopyTexture(_color, _color2);
            if (i % progressSteps == 0)
            {
                // Reports i / Iterations, which stays below 1. Completion is signalled by the
                // enumeration ending, not by a yielded 1.
                yield return i / Iterations;
            }
        }
        // Re-uploads the buffer so the normal pass alone sees the truncated iteration count. Every
        // earlier pass saw 0.
        _constantBuffer.Data.totalIterations = (int)Iterations;
        _constantBuffer.Update(_generatorData.CommandList);
        _generatorData.CommandList.SetPipeline(_pipeNormal);
        _generatorData.CommandList.SetComputeResourceSet(0, _generatorData.ResourceSet);
        _generatorData.CommandList.SetComputeResourceSet(1, _resourceSetColorsNormal);
        _generatorData.CommandList.Dispatch(groupCount.X, groupCount.Y, 1);
        yield break;
    }

    public void End()
    {
        // Copies from GeneratorData's Texture1 rather than from _color, then blocks until all
        // recorded work has finished.
        _generatorData.CommandList.CopyTexture(_generatorData.Texture1, _mGeneratedTexture);
        WorldCreator.Renderer.FlushCommandsAndWait(_generatorData.CommandList, true);
    }

    /// <summary>
    /// Rebuilds each pipeline that Init has already created and skips any that are still null.
    /// </summary>
    public void Rebuild()
    {
        _pipeOne?.Rebuild();
        _pipeFlow?.Rebuild();
        _pipeAdvect?.Rebuild();
        _pipeNormal?.Rebuild();
    }

    /// <summary>
    /// Disposes the pipelines and clears _initialized. The next Begin therefore reruns Init and
    /// rebuilds every resource set, because isNew starts true.
    /// </summary>
    public void Dispose()
    {
        _pipeOne?.Dispose();
        _pipeFlow?.Dispose();
        _pipeAdvect?.Dispose();
        _pipeNormal?.Dispose();
        _initialized = false;
    }

    [Localizable(false)]
    private void _compileShader(string name)
    {
#pragma warning disable CS0618 // Type or member is obsolete
        var shader = ManagedShader.FromFile(_assemblyPath + name + ".comp", new ManagedComputePipeline[] { });
#pragma warning restore CS0618 // Type or member is obsolete
        string outname = _path + "_build/" + name + ".comp.spv";
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outname)!);
        System.IO.File.WriteAllBytes(outname,
            shader.CompileToSpirv(ShaderStages.Compute, name));
    }

    /// <summary>
    /// Writes the four SPIR-V files whose names Init loads, one per pass.
    /// </summary>
    public void CompileAndSave()
    {
        _compileShader("Flow");
        _compileShader("FlowNormal");
        _compileShader("FlowStepOne");
        _compileShader("FlowStepTwo");
    }

    //Stores constant buffer variables in shader, do not modify without compiling shader again!
    [StructLayout(LayoutKind.Sequential)]
    private struct FlowParameters
    {
        /// <summary>
        /// Sequential layout packs 11 floats followed by 5 ints, 16 four-byte fields or 64 bytes in
        /// all. Adding, removing or reordering a field shifts every later offset the shaders read.
        /// </summary>
        public float cellScale;
        public float deltaTime;
        public float sourceStrength;
        public float sourceScale;
        public float gravityForce;
        public float evaporationRate;
        public float heightScaleFactor;
        public float rainAmount;
        public float waterLevel;
        public float depthFactor;
        public float dampeningFactor;
        public int sourceIndex;
        public int totalIterations;
        public int gridWidth;
        public int seamlessX;
        public int seamlessZ;
    }
}
