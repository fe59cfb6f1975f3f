/*
 * Three compute pipelines blend the edges of a texture along X, Z or both so that it can tile,
 * running one dispatch for each enabled axis. Each pipeline builds its resource layout, shader and
 * constant buffer on the first Render call. Each caches a resource set for the textures it last
 * bound. Before each dispatch it writes that axis's blend, height blend and operation into the one
 * shared constant buffer and uploads it. The first works on the generator's Texture0 and copies
 * the result into an output texture, the second also binds a read-only source and passes the array
 * layer count, and the third builds its shader from caller-supplied template text.
 */
using System.Diagnostics;
using Strings2;
using Dispatch;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating;
using WorldCreator3.Render;
using WorldCreator3.Util;

namespace SeamlessBlending
{
    /// <summary>
    /// Blends the seams of GeneratorData.Texture0, which is bound as a read-write texture next to
    /// the uniform buffer, then copies the result into the output texture passed to Render.
    /// </summary>
    class SeamlessBlendPipeline : ManagedComputePipeline
    {
        /// <summary>
        /// Parameters for one dispatch, uploaded through constantBuffer. Axis is 0 for the X pass
        /// and 1 for the Z pass, and Operation holds the SeamlessOperation cast to int. The compute
        /// shader reads these fields through the uniform buffer, so any change to their order or
        /// types has to be made in the shader as well.
        /// </summary>
        private struct BlendParams
        {
            public StoreVector2<uint> Size;
            public int Axis;
            public int Operation;
            public float Blend;
            public float HeightBlend;
        }

        /// <summary>
        /// Binds Texture0 and the uniform buffer; Render rebuilds it only when a different Texture0
        /// object arrives.
        /// </summary>
        private ResourceSet resourceSet;
        private ManagedShader shader;
        /// <summary>
        /// Stays false until CreateResources runs, so Render builds the GPU objects lazily on its
        /// first call.
        /// </summary>
        private bool initialized;
        private ManagedConstantBuffer<SeamlessBlendPipeline.BlendParams> constantBuffer;
        /// <summary>
        /// The texture that resourceSet was built for. Render compares it by reference, and it is
        /// also the source of the copies.
        /// </summary>
        private Texture boundTexture;

        /// <summary>
        /// TileX and TileZ together decide whether Render runs zero, one or two dispatches. With
        /// both false, Render binds the pipeline but neither dispatches nor copies.
        /// </summary>
        public bool TileX
        {
            get
            {
                return this.tileX;
            }
            set
            {
                this.tileX = value;
            }
        }

        public bool TileZ
        {
            get
            {
                return this.tileZ;
            }
            set
            {
                this.tileZ = value;
            }
        }

        public float BlendX
        {
            get
            {
                return this.blendX;
            }
            set
            {
                this.blendX = value;
            }
        }

        public float BlendZ
        {
            get
            {
                return this.blendZ;
            }
            set
            {
                this.blendZ = value;
            }
        }

        public float HeightBlendX
        {
            get
            {
                return this.heightBlendX;
            }
            set
            {
                this.heightBlendX = value;
            }
        }

        public float HeightBlendZ
        {
            get
            {
                return this.heightBlendZ;
            }
            set
            {
                this.heightBlendZ = value;
            }
        }

        public SeamlessOperation OperationX
        {
            get
            {
                return this.operationX;
            }
            set
            {
                this.operationX = value;
            }
        }

        public SeamlessOperation OperationZ
        {
            get
            {
                return this.operationZ;
            }
            set
            {
                this.operationZ = value;
            }
        }

        /// <summary>
        /// Describes 32x32x1 thread groups and one layout with a read-write texture and then a
        /// uniform buffer. Render's resource set must list its resources in that same order. The
        /// shader is loaded from a path under DataPath and linked to this pipeline.
        /// </summary>
        public void CreateResources()
        {
            GraphicsDevice graphics = WorldCreator3.WorldCreator.Renderer.Graphics;
            base.Description = new ComputePipelineDescription
            {
                ThreadGroupSizeX = 32u,
                ThreadGroupSizeY = 32u,
                ThreadGroupSizeZ = 1u,
                ResourceLayouts = new ResourceLayout[]
                {
                    graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(new ResourceLayoutElementDescription(StringLookup.Decode2(-1411737900 ^ -1411678106), ResourceKind.TextureReadWrite, ShaderStages.Compute, 1), new ResourceLayoutElementDescription(StringLookup.Decode2(unchecked(-1383489441 - 1552337414) ^ 1359197205), ResourceKind.UniformBuffer, ShaderStages.Compute, 1)))
                }
            };
            string text = WorldCreator3.WorldCreator.DataPath + StringLookup.Decode2(-2101724385 ^ -2101652231);
            shader = ResourceHelper.LoadCompilableComputeShader(text + StringLookup.Decode2(-1562546771 ^ -1562632781), new ManagedComputePipeline[] { this });
            initialized = true;
            constantBuffer = new ManagedConstantBuffer<SeamlessBlendPipeline.BlendParams>();
            // The first upload has no command list, because none exists until Render is called.
            constantBuffer.Update(null);
        }

        /// <summary>
        /// Records the blend passes on data.CommandList. The X pass runs first when TileX is set
        /// and the Z pass second when TileZ is set. Each pass overwrites the shared constant buffer
        /// fields and uploads them before its dispatch, so the update has to stay ahead of that
        /// pass's Dispatch.
        /// </summary>
        public void Render(GeneratorData data, Texture output)
        {
            if (!initialized)
            {
                CreateResources();
            }
            // This is a reference comparison. A new Texture0 object disposes the old set and
            // builds a new one, while the same object reuses the cached set.
            if (data.Texture0 != boundTexture)
            {
                resourceSet?.Dispose();
                resourceSet = WorldCreator3.WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(Description.ResourceLayouts[0], new BindableResource[]
                {
                    data.Texture0,
                    constantBuffer.DeviceBuffer
                }));
                boundTexture = data.Texture0;
            }
            data.CommandList.SetPipeline(Pipeline);
            data.CommandList.SetComputeResourceSet(0u, resourceSet);
            // Size is taken from the output texture, but the group counts below are taken from
            // Texture0.
            constantBuffer.Data.Size = new StoreVector2<uint>(output.Width, output.Height);
            if (TileX)
            {
                constantBuffer.Data.Axis = 0;
                constantBuffer.Data.Blend = BlendX;
                constantBuffer.Data.Operation = (int)OperationX;
                constantBuffer.Data.HeightBlend = HeightBlendX;
                constantBuffer.Update(data.CommandList);
                // Width is divided by 32 and height by 64, each passed through CeilUInt. A 1024 by
                // 1024 Texture0 gives 32 by 16 groups.
                data.CommandList.Dispatch(FloatExtensions.CeilUInt((float)data.Texture0.Width / (float)32), FloatExtensions.CeilUInt((float)data.Texture0.Height / 64f), 1u);
                // When TileZ is off, this copy is the step that puts the X-pass result into
                // output.
                data.CommandList.CopyTexture(boundTexture, TileZ ? data.Texture0 : output, 0u, 0u);
            }
            if (TileZ)
            {
                constantBuffer.Data.Axis = 1;
                constantBuffer.Data.Blend = BlendZ;
                constantBuffer.Data.Operation = (int)OperationZ;
                constantBuffer.Data.HeightBlend = HeightBlendZ;
                constantBuffer.Update(data.CommandList);
                // The Z pass swaps the divisors, width by 64 and height by 32, so a 1024 by 1024
                // texture gives 16 by 32 groups.
                data.CommandList.Dispatch(FloatExtensions.CeilUInt((float)data.Texture0.Width / 64f), FloatExtensions.CeilUInt((float)data.Texture0.Height / (float)32), 1u);
                // Copies the Texture0 result into the output texture after the Z pass.
                data.CommandList.CopyTexture(boundTexture, output, 0u, 0u);
            }
        }

        /// <summary>
        /// Releases the base pipeline resources first, then the shader loaded in CreateResources,
        /// which may still be null if Render never ran.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            shader?.Dispose();
        }

        public SeamlessBlendPipeline()
        {
            initialized = false;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool tileX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool tileZ;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float blendX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float blendZ;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float heightBlendX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float heightBlendZ;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SeamlessOperation operationX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SeamlessOperation operationZ;
    }
}

namespace SeamlessArrayBlending
{
	/// <summary>
	/// Array-texture variant. It binds the target texture as read-write and source as read-only and
	/// passes the layer count to the shader. Unlike the first pipeline, it makes no copy and writes
	/// no separate output.
	/// </summary>
	class SeamlessBlendArrayPipeline : ManagedComputePipeline
	{

		private ResourceSet resourceSet;
		private ManagedShader shader;
		private bool initialized;
		private ManagedConstantBuffer<ArrayBlendParams> constantBuffer;
		private Texture boundTexture;
		/// <summary>
		/// A second cache key, so the resource set is rebuilt when either texture or source
		/// changes.
		/// </summary>
		private Texture boundSource;
		/// <summary>
		/// ArrayLayers sits between Size and Axis, so this layout differs from BlendParams and must
		/// match its own shader.
		/// </summary>
		private struct ArrayBlendParams
		{
			public StoreVector2<uint> Size;
			public int ArrayLayers;
			public int Axis;
			public int Operation;
			public float Blend;
			public float HeightBlend;
		}

		public bool TileX
		{
			get
			{
				return this.tileX;
			}
			set
			{
				this.tileX = value;
			}
		}

		public bool TileZ
		{
			get
			{
				return this.tileZ;
			}
			set
			{
				this.tileZ = value;
			}
		}

		public float BlendX
		{
			get
			{
				return this.blendX;
			}
			set
			{
				this.blendX = value;
			}
		}

		public float BlendZ
		{
			get
			{
				return this.blendZ;
			}
			set
			{
				this.blendZ = value;
			}
		}

		public float HeightBlendX
		{
			get
			{
				return this.heightBlendX;
			}
			set
			{
				this.heightBlendX = value;
			}
		}

		public float HeightBlendZ
		{
			get
			{
				return this.heightBlendZ;
			}
			set
			{
				this.heightBlendZ = value;
			}
		}

		public SeamlessOperation OperationX
		{
			get
			{
				return this.operationX;
			}
			set
			{
				this.operationX = value;
			}
		}

		public SeamlessOperation OperationZ
		{
			get
			{
				return this.operationZ;
			}
			set
			{
				this.operationZ = value;
			}
		}

		/// <summary>
		/// Binding order is read-write texture, read-only texture, then uniform buffer, which
		/// matches the array built in Render. The shader is loaded from its own path under DataPath
		/// and linked to this pipeline.
		/// </summary>
		public void CreateResources()
		{
			GraphicsDevice graphics = WorldCreator3.WorldCreator.Renderer.Graphics;
			base.Description = new ComputePipelineDescription
			{
				ThreadGroupSizeX = 32U,
				ThreadGroupSizeY = 32U,
				ThreadGroupSizeZ = 1U,
                ResourceLayouts = new ResourceLayout[]
                {
					graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(new ResourceLayoutElementDescription(StringLookup.Decode2(455259156 ^ 455248610), ResourceKind.TextureReadWrite, ShaderStages.Compute, 1), new ResourceLayoutElementDescription(StringLookup.Decode2(unchecked(-483190327 + -866789812) ^ -1349929955), ResourceKind.TextureReadOnly, ShaderStages.Compute, 1), new ResourceLayoutElementDescription(StringLookup.Decode2(~1694428755 ^ -1694469152), ResourceKind.UniformBuffer, ShaderStages.Compute, 1)))
                }
			};

            string text = WorldCreator3.WorldCreator.DataPath + StringLookup.Decode2(unchecked(-1629838263 - -937959197) ^ -691819392);
			this.shader = ResourceHelper.LoadCompilableComputeShader(text + StringLookup.Decode2(1151221781 ^ 1151283241), new ManagedComputePipeline[]
			{
				this
			});
			this.initialized = true;
			this.constantBuffer = new ManagedConstantBuffer<SeamlessBlendArrayPipeline.ArrayBlendParams>();
			// The first upload, made before any command list is available.
			this.constantBuffer.Update(null);
		}

		/// <summary>
		/// Runs on the caller's command list. The texture's own width and height set both Size and
		/// the group counts, so the texture and source need not be the same object but are read at
		/// the texture's dimensions.
		/// </summary>
		public void Render(CommandList commandList, Texture texture, Texture source)
		{
			bool flag = !this.initialized;
			if (flag)
			{
				this.CreateResources();
			}
            // Either texture changing by reference disposes the cached set and binds the new pair.
            bool flag2 = source != this.boundSource || texture != this.boundTexture;
            if (flag2)
            {
                this.resourceSet?.Dispose();
                this.resourceSet = WorldCreator3.WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(this.Description.ResourceLayouts[0], new BindableResource[]
                {
                    texture,
                    source,
                    this.constantBuffer.DeviceBuffer
                }));
                this.boundTexture = texture;
                this.boundSource = source;
            }
            commandList.SetPipeline(this.Pipeline);
			commandList.SetComputeResourceSet(0U, this.resourceSet);
			this.constantBuffer.Data.Size = new StoreVector2<uint>(texture.Width, texture.Height);
			// Layer count from the texture, cast to int for the shader. The dispatch depth stays 1
			// whatever the layer count.
			this.constantBuffer.Data.ArrayLayers = (int)texture.ArrayLayers;
			bool tileX = this.TileX;
			if (tileX)
			{
				this.constantBuffer.Data.Axis = 0;
				this.constantBuffer.Data.Blend = this.BlendX;
				this.constantBuffer.Data.Operation = (int)this.OperationX;
				this.constantBuffer.Data.HeightBlend = this.HeightBlendX;
				// Uploads the X-pass values before the dispatch that reads them.
				this.constantBuffer.Update(commandList);
				// A 512 by 256 texture gives 16 by 4 groups here, because width is divided by 32
				// and height by 64.
				commandList.Dispatch(FloatExtensions.CeilUInt((float)texture.Width / (float)32), FloatExtensions.CeilUInt((float)texture.Height / 64f), 1U);
			}
			bool tileZ = this.TileZ;
			if (tileZ)
			{
				this.constantBuffer.Data.Axis = 1;
				this.constantBuffer.Data.Blend = this.BlendZ;
				this.constantBuffer.Data.Operation = (int)this.OperationZ;
				this.constantBuffer.Data.HeightBlend = this.HeightBlendZ;
				// The shared buffer is overwritten for the Z pass after the X dispatch has been
				// recorded.
				this.constantBuffer.Update(commandList);
				// The same 512 by 256 texture gives 8 by 8 groups here, because width is divided
				// by 64 and height by 32.
				commandList.Dispatch(FloatExtensions.CeilUInt((float)texture.Width / 64f), FloatExtensions.CeilUInt((float)texture.Height / (float)32), 1U);
			}
		}

		/// <summary>
		/// Releases the base pipeline resources and then the shader, which stays null if
		/// CreateResources never ran.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
			this.shader?.Dispose();
		}
		public SeamlessBlendArrayPipeline()
		{
            this.initialized = false;
		}

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool tileX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool tileZ;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float blendX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float blendZ;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float heightBlendX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float heightBlendZ;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SeamlessOperation operationX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SeamlessOperation operationZ;
    }
}

namespace SeamlessProcessing
{
	/// <summary>
	/// Two-pass blend with the same texture and source bindings as the array variant, but its
	/// shader is generated from template text supplied at construction rather than loaded from a
	/// fixed file.
	/// </summary>
	class TemplatedSeamlessBlendPipeline : ManagedComputePipeline
	{
		private struct TemplatedBlendParams
		{
			public StoreVector2<uint> Size;
			public int Axis;
			public int Operation;
			public float Blend;
			public float HeightBlend;
		}

		private ResourceSet resourceSet;
		/// <summary>
		/// Set only at the end of CreateTemplatedResources, so the first Render triggers the shader
		/// generation.
		/// </summary>
		private bool initialized;
		private ManagedConstantBuffer<TemplatedSeamlessBlendPipeline.TemplatedBlendParams> constantBuffer;
		private Texture boundTexture;
		private Texture boundSource;

		public bool TileX
		{
			get
			{
				return this.tileX;
			}
			set
			{
				this.tileX = value;
			}
		}

		public bool TileZ
		{
			get
			{
				return this.tileZ;
			}
			set
			{
				this.tileZ = value;
			}
		}

		public float BlendX
		{
			get
			{
				return this.blendX;
			}
			set
			{
				this.blendX = value;
			}
		}

		public float BlendZ
		{
			get
			{
				return this.blendZ;
			}
			set
			{
				this.blendZ = value;
			}
		}

		public float HeightBlendX
		{
			get
			{
				return this.heightBlendX;
			}
			set
			{
				this.heightBlendX = value;
			}
		}

		public float HeightBlendZ
		{
			get
			{
				return this.heightBlendZ;
			}
			set
			{
				this.heightBlendZ = value;
			}
		}

		public SeamlessOperation OperationX
		{
			get
			{
				return this.operationX;
			}
			set
			{
				this.operationX = value;
			}
		}

		public SeamlessOperation OperationZ
		{
			get
			{
				return this.operationZ;
			}
			set
			{
				this.operationZ = value;
			}
		}

		/// <summary>
		/// Stores the template text. Nothing is generated or compiled until the first Render call.
		/// </summary>
		public TemplatedSeamlessBlendPipeline(string template)
        {
            this.template = template;
			this.initialized = false;
		}

        /// <summary>
        /// Builds the same three-binding layout as the array pipeline. It then sets up a
        /// ShaderGenerator rooted at a folder under DataPath, adds the stored template under a key,
        /// and sets the main template from a watched file before calling Rebuild.
        /// </summary>
        public void CreateTemplatedResources()
		{
			GraphicsDevice graphics = WorldCreator3.WorldCreator.Renderer.Graphics;
			base.Description = new ComputePipelineDescription
			{
				ThreadGroupSizeX = 32u,
				ThreadGroupSizeY = 32u,
				ThreadGroupSizeZ = 1u,
                ResourceLayouts = new ResourceLayout[]
                {
					graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(new ResourceLayoutElementDescription(StringLookup.Decode2(805433504 << 4 ^ 1989900), ResourceKind.TextureReadWrite, ShaderStages.Compute, 1), new ResourceLayoutElementDescription(StringLookup.Decode2(unchecked(1612704209 - 618271683) ^ 994349574), ResourceKind.TextureReadOnly, ShaderStages.Compute, 1), new ResourceLayoutElementDescription(StringLookup.Decode2(-1583754670 ^ -1583828962), ResourceKind.UniformBuffer, ShaderStages.Compute, 1)))
                }
			};
			string text = WorldCreator3.WorldCreator.DataPath + StringLookup.Decode2(719166228 ^ 719123698);
			this.constantBuffer = new ManagedConstantBuffer<TemplatedSeamlessBlendPipeline.TemplatedBlendParams>();
			ShaderGenerator shaderGenerator = new ShaderGenerator(this, text, StringLookup.Decode2(542809861 ^ 542808529));
			// The template is wrapped in a TextWatcherString with no backing source, so its text
			// comes only from the constructor argument.
			shaderGenerator.Add(StringLookup.Decode2(unchecked(-(-1386938759)) ^ 1386901997), new TextWatcherString(null)
			{
				Text = this.template
			});
			shaderGenerator.SetTemplate(ResourceHelper.GetTextWatcher(text + StringLookup.Decode2(-2040406268 ^ -2040483968)), true);
			// Rebuild runs only after the generated text and the template have been registered
			// with shaderGenerator.
			this.Rebuild();
			this.initialized = true;
			// The constantBuffer assigned here is the one Render binds into the resource set and
			// updates.
			this.constantBuffer = new ManagedConstantBuffer<TemplatedSeamlessBlendPipeline.TemplatedBlendParams>();
			this.constantBuffer.Update(null);
		}

		/// <summary>
		/// Same flow as the array pipeline's Render: lazy creation, a resource set keyed on both
		/// textures, then an optional X pass followed by an optional Z pass, each with its own
		/// constant buffer upload. No layer count is sent.
		/// </summary>
		public void Render(CommandList commandList, Texture texture, Texture source)
		{
			bool flag = !this.initialized;
			if (flag)
			{
				this.CreateTemplatedResources();
			}
			// Comparing both textures by reference means swapping either one rebuilds the binding.
			bool flag2 = source != this.boundSource || texture != this.boundTexture;
			if (flag2)
			{
				this.resourceSet?.Dispose();
				this.resourceSet = WorldCreator3.WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(this.Description.ResourceLayouts[0], new BindableResource[]
				{
					texture,
					source,
					this.constantBuffer.DeviceBuffer
                }));
                this.boundTexture = texture;
                this.boundSource = source;
            }
			commandList.SetPipeline(this.Pipeline);
			commandList.SetComputeResourceSet(0u, this.resourceSet);
			// Size comes from the target texture, as do both dispatch sizes below.
			this.constantBuffer.Data.Size = new StoreVector2<uint>(texture.Width, texture.Height);
			bool tileX = this.TileX;
			if (tileX)
			{
				this.constantBuffer.Data.Axis = 0;
				this.constantBuffer.Data.Blend = this.BlendX;
				this.constantBuffer.Data.Operation = (int)this.OperationX;
				this.constantBuffer.Data.HeightBlend = this.HeightBlendX;
				this.constantBuffer.Update(commandList);
				// Width is divided by 32 and height by 64, so a 2048 by 2048 texture gives 64 by
				// 32 groups.
				commandList.Dispatch(FloatExtensions.CeilUInt((float)texture.Width / (float)32), FloatExtensions.CeilUInt((float)texture.Height / 64f), 1u);
			}
			bool tileZ = this.TileZ;
			if (tileZ)
			{
				this.constantBuffer.Data.Axis = 1;
				this.constantBuffer.Data.Blend = this.BlendZ;
				this.constantBuffer.Data.Operation = (int)this.OperationZ;
				this.constantBuffer.Data.HeightBlend = this.HeightBlendZ;
				this.constantBuffer.Update(commandList);
				// The divisors are swapped, so a 2048 by 2048 texture gives 32 by 64 groups.
				commandList.Dispatch(FloatExtensions.CeilUInt((float)texture.Width / 64f), FloatExtensions.CeilUInt((float)texture.Height / (float)32), 1u);
			}
		}

		/// <summary>
		/// Only base pipeline resources are released, because this class keeps no shader field of
		/// its own.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool tileX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool tileZ;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float blendX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float blendZ;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float heightBlendX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private float heightBlendZ;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SeamlessOperation operationX;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SeamlessOperation operationZ;
        /// <summary>
        /// Shader text handed to ShaderGenerator when resources are first created in
        /// CreateTemplatedResources.
        /// </summary>
        private readonly string template;
	}
}
