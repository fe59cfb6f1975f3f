/*
 * Drives the 3D terrain view: each frame it reads the camera and project settings, fills a uniform
 * buffer and a per-material structured buffer, and binds them with the generator's height, weight,
 * biome and base maps into one compute resource set for the scene renderer. The constructor builds
 * the camera, sampler, resource layout and editors, and sets up two tile browsers whose parsers
 * turn downloaded images into shaded heightmaps or satellite bitmaps. Dirty flags set by Reset,
 * ResetBasemap and camera motion decide which costly steps Render repeats. Screenshots are
 * requested with MakeScreenshot and written either before or after the UI pass, by Render or
 * AfterUI.
 */
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Threading.Tasks;
using BiomeTextures;
using Dispatch;
using SkiaSharp;
using Veldrid;
using Veldrid.Utilities;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Biomes;
using WorldCreator3.Map;
using WorldCreator3.Settings;
using WorldCreator3.UI.Skin;
using WorldCreator3.UI.Skin.Shading;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using Texture = Veldrid.Texture;

namespace WorldCreator3.Render;

public class SceneView {
	private ResourceSet _sceneSet;

	private Camera _camera;

	/// <summary>
	/// Shared by every material layer: GetTextureType adds each distinct texture once, so the
	/// packed indices in MaterialEntry point into this array. Its capacity of 64 matches the
	/// textureCount of "mixedMaterialTextures" in the resource layout.
	/// </summary>
	private TextureArray _mixedMaterialArray;
	/// <summary>
	/// One slot per active biome that uses a satellite map, in biome order; capacity 24 matches the
	/// "satelliteArray" layout entry.
	/// </summary>
	private TextureArray _satelliteArray;

	public Camera Camera => _camera;

	private ManagedConstantBuffer<SceneUniforms> constants;
	private ManagedDataBuffer<MaterialEntry> textureData;

	private RaycastPipeline raycast;

	private Sampler _heightmapSampler;

	private ResourceLayout _sceneLayout;

	private RealtimeRenderer _renderer;
	private RendererNew _sceneRenderer;
	private BiomeTextureSet2 biomeTextureCombiner;
	/// <summary>
	/// The next three are written by raycast callbacks queued in Render: the forward mouse ray, the
	/// same ray reversed, and the forward ray with clamping.
	/// </summary>
	public Vector3? CurrentMouseTerrainIntersection { get; private set; }
	public Vector3? CurrentMouseTerrainIntersectionBack { get; private set; }
	public Vector3? CurrentMouseTerrainIntersectionClamped { get; private set; }
	/// <summary>
	/// Camera height minus the Y of the point hit by a +Y ray cast from the camera, or null when
	/// nothing is hit.
	/// </summary>
	public float? CurrentCameraTerrainOffset { get; private set; }
	public Texture SceneDepthTexture => _sceneRenderer.SceneDepthTexture;

	public BaseShapeEditor BaseShapeEditor => _baseShapeEditor;

	public MaskEditor MaskEditor => _maskEditor;

	public DeviceBuffer TextureDataBuffer => textureData.DeviceBuffer;

	/// <summary>
	/// Chooses between _renderer and _sceneRenderer in Render; it is false here, so _sceneRenderer
	/// draws the scene.
	/// </summary>
	private bool useProceduralRendering = false;
	/// <summary>
	/// Passed to _sceneRenderer.Reset when texture data is rebuilt; set by Reset or by any change
	/// of the camera view.
	/// </summary>
	private bool _geometryChanged = true;
	/// <summary>
	/// When true, the next Render rebuilds the material buffer and both texture arrays.
	/// </summary>
	private bool _shouldRecalculateView = true;
	/// <summary>
	/// When true, the next Render regenerates the basemap from the untiled final heightmap, then
	/// clears it.
	/// </summary>
	private bool _needsRetile = true;
	/// <summary>
	/// When true, the next Render runs biomeTextureCombiner.Generate once; nothing here sets it
	/// again.
	/// </summary>
	private bool _updateDisplacement = true;

	public ITerrainBrowser HeightmapBrowser { get; private set; }
	public ITerrainBrowser SatelliteMapBrowser { get; private set; }

	public RendererNew Renderer => _sceneRenderer;

	public TextureArray SatelliteArray => _satelliteArray;

	private bool _takeScreenshot;
	private bool _takeFullScreenshot;
	/// <summary>
	/// View matrix from the previous frame; Render compares it with the current one to spot camera
	/// motion.
	/// </summary>
	private Matrix4x4 _previousViewMatrix;
	private BaseShapeEditor _baseShapeEditor;
	private MaskEditor _maskEditor;
	private HeatmapViewer _heatmapViewer;

	public TextureArray MaterialTextureArray => _mixedMaterialArray;

	/// <summary>
	/// Width and height of the scene depth texture, or 0 for each when that texture is null.
	/// </summary>
	public StoreVector2<int> Size {
		get {
			return new StoreVector2<int>((int)(SceneDepthTexture?.Width ?? 0), (int)(SceneDepthTexture?.Height ?? 0));
		}
	}

	public bool FastRender {
		get => _sceneRenderer.FastRender;
		set => _sceneRenderer.FastRender = value;
	}

	public unsafe SceneView() {
		_camera = new Camera();
		_mixedMaterialArray = new TextureArray(64, WorldCreator.Renderer.WhiteTexture);
		_satelliteArray = new TextureArray(24, WorldCreator.Renderer.WhiteTexture);
		useProceduralRendering = false;
		_geometryChanged = true;
		_needsRetile = true;
		_updateDisplacement = true;
		var gd = WorldCreator.Renderer.Graphics;
		var rf = gd.ResourceFactory;
		var dataPath = WorldCreator.DataPath;
		biomeTextureCombiner = new BiomeTextureSet2();
		constants = new ManagedConstantBuffer<SceneUniforms>();
		constants.Update(null);
		// Binding order here is a contract: the ResourceSetDescription in Render lists its 14
		// resources in the same order, and the shader is expected to use the same slots.
		_sceneLayout = WorldCreator.Renderer.Graphics.ResourceFactory.CreateResourceLayout(new ResourceLayoutDescription(
			new ResourceLayoutElementDescription("Data", ResourceKind.UniformBuffer, ShaderStages.Compute),
			new ResourceLayoutElementDescription("heightmap", ResourceKind.TextureReadOnly, ShaderStages.Compute),
			new ResourceLayoutElementDescription("weightmap", ResourceKind.TextureReadOnly, ShaderStages.Compute),

			new ResourceLayoutElementDescription("basemap", ResourceKind.TextureReadOnly, ShaderStages.Compute),
			new ResourceLayoutElementDescription("heightmapSampler", ResourceKind.Sampler, ShaderStages.Compute),

			new ResourceLayoutElementDescription("textureData", ResourceKind.StructuredBufferReadOnly, ShaderStages.Compute),
			new ResourceLayoutElementDescription("biomeTexture", ResourceKind.TextureReadOnly, ShaderStages.Compute),

			new ResourceLayoutElementDescription("biomeData", ResourceKind.StructuredBufferReadOnly, ShaderStages.Compute),
			new ResourceLayoutElementDescription("gradientShape", ResourceKind.TextureReadOnly, ShaderStages.Compute),
			new ResourceLayoutElementDescription("gradientContrast", ResourceKind.TextureReadOnly, ShaderStages.Compute),
			new ResourceLayoutElementDescription("gradientHeight", ResourceKind.TextureReadOnly, ShaderStages.Compute),
			
			new ResourceLayoutElementDescription("minMaxTexture", ResourceKind.TextureReadOnly, ShaderStages.Compute),
			new ResourceLayoutElementDescription("mixedMaterialTextures", ResourceKind.TextureReadOnly, ShaderStages.Compute, textureCount:64),
			new ResourceLayoutElementDescription("satelliteArray", ResourceKind.TextureReadOnly, ShaderStages.Compute, textureCount:24)

		));

		_camera.Position = new Vector3(-0.3f, -0.6f, 0.5001f);
		_camera.SetTarget(new Vector3(0.5f, 0, 0.5f), Vector3.UnitY);
		_camera.Fov = 90;
		_camera.NearPlane = 0.1f;
		_camera.FarPlane = 1000f;
		// Clamp addressing keeps sampling at the map edges from wrapping to the far side;
		// filtering is trilinear with up to 16x anisotropy.
		_heightmapSampler = WorldCreator.Renderer.Graphics.ResourceFactory.CreateSampler(new SamplerDescription {
			AddressModeU = SamplerAddressMode.Clamp,
			AddressModeV = SamplerAddressMode.Clamp,
			AddressModeW = SamplerAddressMode.Clamp,
			Filter = SamplerFilter.MinLinear_MagLinear_MipLinear,
			MaximumAnisotropy = 16,
			MaximumLod = 255,
		});
		// Starts with 64 entries; UpdateTextureData only ever grows it, to the number of active
		// texture layers.
		textureData = new ManagedDataBuffer<MaterialEntry>(false);
		textureData.Data = new MaterialEntry[64];
		_sceneRenderer = new RendererNew(_sceneLayout);

		raycast = new RaycastPipeline();
		_baseShapeEditor = new BaseShapeEditor();
		_maskEditor = new MaskEditor();
		_heatmapViewer = new HeatmapViewer();
		_baseShapeEditor.Initialize();
		_maskEditor.Initialize();
		_heatmapViewer.Initialize();

		// Colour ramp keyed by height in the same units GetHeight returns; the keys at 0 and 0.5
		// put a sharp change from water colour to land green right at sea level.
		var gradient = new UIGradient();
		gradient.Add(-11000, new SKColor(10, 10, 10));
		gradient.Add(-1000, new SKColor(20, 110, 255));
		gradient.Add(0, new SKColor(60, 180, 200)); // Sea Level
		gradient.Add(.5f, new SKColor(73, 142, 65));// Sea Level
		gradient.Add(200, new SKColor(83, 182, 75));
		gradient.Add(800, new SKColor(237, 208, 169));
		gradient.Add(1600, new SKColor(201, 157, 49));
		gradient.Add(2400, new SKColor(141, 118, 19));
		gradient.Add(3200, new SKColor(139, 104, 82));
		gradient.Add(6000, new SKColor(255, 255, 255));

		// Decodes a height from the 24-bit RGB value: -10000 + (R*65536 + G*256 + B) * 0.1. For
		// example (1, 134, 160) gives 65536 + 34304 + 160 = 100000, and -10000 + 10000 = 0.
		float GetHeight(SKColor c) =>
			-10000f + (c.Red * 256 * 256 + c.Green * 256 + c.Blue) * 0.1f;
		// Saturation is scaled by 1.35 and lightness by 1.1, each capped at 100, the top of
		// SkiaSharp's HSL range; hue is kept.
		SKColor ParseColor(SKColor c) {
			c.ToHsl(out var hue, out var sat, out var lum);
			// Boost contrast
			lum *= 1.1f;
			sat *= 1.35f;
			return SKColor.FromHsl(hue, Math.Min(sat, 100), Math.Min(lum, 100));
		}

		// Turns one downloaded tile into a float height grid with mips plus a hill-shaded preview
		// bitmap; the optional watermark is blended into the heights, not drawn on the image.
		var heightBitmapParser = new Func<byte[], ITile<HeightData>, SKBitmap, HeightData>((bytes, tile, watermark) => {
			var bitmap = SKBitmap.Decode(bytes);
			var floats = new float[bitmap.Width * bitmap.Height];
			var pixels = bitmap.Pixels;
			// Rows are independent, so they decode in parallel; each one writes only its own slice
			// of floats.
			Parallel.For(0, bitmap.Height, y => {
				var row = y * bitmap.Width;
				for (int x = 0; x < bitmap.Width; x++) {
					var i = row + x;
					var c = pixels[i];
					floats[i] = GetHeight(c);
				}
			});

			// Under the watermark each height moves toward the tile's mean height by the
			// watermark's alpha, so opaque watermark pixels flatten the terrain to that mean.
			if (watermark != null) {
				var averageHeight = 0f;
				for (int i = 0; i < floats.Length; i++)
					averageHeight += floats[i];
				averageHeight /= floats.Length;
				// Centres the watermark; both offsets assume the watermark is no larger than the
				// tile.
				var offsetX = (bitmap.Width - watermark.Width) / 2;
				var offsetY = (bitmap.Height - watermark.Height) / 2;
				var watermarkPixels = watermark.Pixels;
				Parallel.For(0, bitmap.Height, y => {
					var row = (y + offsetY) * bitmap.Width;
					for (int x = 0; x < bitmap.Width; x++) {
						if (x < watermark.Width && y < watermark.Height) {
							var alpha = watermarkPixels[y * (watermark.Width) + x].Alpha / 255f;
							floats[row + x + offsetX] = FloatExtensions.InterpolateFrom(floats[row + x + offsetX], averageHeight, alpha);
						}
					}
				}); // x
			}

			// Mips are built from the heights after the watermark is applied, so every level
			// includes it.
			var data = new CPUTextureFloat(floats, bitmap.Width, bitmap.Height);
			data.GenerateMips();

			var newBitmap = new SKBitmap(new SKImageInfo(bitmap.Width, bitmap.Height, SKColorType.Bgra8888));
			var newBitmapPtr = (SKColor*)newBitmap.GetPixels();
			var lightDirection = Vector3.Normalize(new Vector3(1, 1.0f, 1.0f));
			Parallel.For(0, bitmap.Height, y => {
				var row = y * bitmap.Width;
				// Neighbour rows and columns are clamped to the edge, so border pixels use a
				// one-sided difference instead of reading outside the grid.
				int y0 = (y - 1).Clamp(0, newBitmap.Height - 1);
				int yp0 = (y + 1).Clamp(0, newBitmap.Height - 1);

				var row0 = y0 * bitmap.Width;
				var rowp0 = yp0 * bitmap.Width;
				for (int x = 0; x < newBitmap.Width; x++) {
					int x0 = (x - 1).Clamp(0, newBitmap.Width - 1),
						xp0 = (x + 1).Clamp(0, newBitmap.Width - 1);
					float px = floats[row + x0],
						pxp = floats[row + xp0],
						p0y = floats[row0 + x],
						pp0y = floats[rowp0 + x];
					// The normal comes from central differences in X and Y; Z is 4000 /
					// 2^(zoom+1), so it shrinks as zoom grows and slopes look steeper. At zoom 10
					// Z is 4000 / 2048, about 1.95.
					var normalV = new Vector3(pxp - px,pp0y - p0y, 4000f / (2 << tile.ZoomLevel));
					float z = floats[row + x];
					var normal = Vector3.Normalize(normalV);

					// Maps the dot product from [-1, 1] to [0, 1], then to [0.3, 1], so slopes
					// facing away from the light keep 30% of their colour.
					var gradientMask = ((Vector3.Dot(normal, lightDirection) + 1) * 0.5f);
					gradientMask = gradientMask * 0.7f + 0.3f;
					// Use gradient for shading. 
					var shaded = SKColors.Black.Interpolate(gradient.Get(z), gradientMask);
					newBitmapPtr[y * newBitmap.Width + x] = ParseColor(shaded);
				} // x
			}); // y


			var t = new HeightData {
				SkiaBitmap = newBitmap,
				Data = data
			};
			return t;
		});
		HeightmapBrowser = new TerrainBrowser<HeightData>(heightBitmapParser, 10);
		// Satellite tiles are decoded as they are; a watermark, if given, is painted white over
		// the centre of the bitmap.
		SatelliteMapBrowser = new TerrainBrowser<ColorData>((bytes, tile, watermark) => {
			var bitmap = SKBitmap.Decode(bytes);
			if (watermark != null) DrawCentered(bitmap, SKColors.White, watermark);
			return new ColorData {
				SkiaBitmap = bitmap
			};
		},20);
	}

	/// <summary>
	/// Keeps the projection's aspect ratio equal to the framebuffer's and resets the scene
	/// renderer, since its targets change with the size.
	/// </summary>
	public void Resize(Framebuffer frameBuffer) {
		_camera.AspectRatio = (float)frameBuffer.Width / (float)frameBuffer.Height;
		_sceneRenderer.Resize(frameBuffer);
		_sceneRenderer.Reset(true);
	}

	/// <summary>
	/// Queues the ray in the raycast pipeline; the callback receives the hit point, or null for no
	/// hit.
	/// </summary>
	public void CastRay(Ray ray, Action<Ray, Vector3?> callback, bool clamp = false) {
		raycast.CastRay(ray, callback, clamp);
	}

	public void GetHeight(Vector2 pos, Action<Ray, Vector3?> callback, bool clamp = false) {
		raycast.GetHeight(pos, callback, clamp);
	}

	/// <summary>
	/// Only sets flags; the work happens in the next Render. Passing false rebuilds material data
	/// without telling the renderer that geometry changed.
	/// </summary>
	public void Reset(bool geometryChanged = true) {
		_geometryChanged = geometryChanged;
		_shouldRecalculateView = true;
	}

	public void ResetBasemap() {
		_needsRetile = true;
	}

	/// <summary>
	/// Rebuilds the material table in two passes: the first counts active texture layers to size
	/// the array, the second fills one MaterialEntry per layer in the same biome order. Both
	/// texture arrays are cleared first, so texture indices are given out again from zero each
	/// time.
	/// </summary>
	private void UpdateTextureData(CommandList cl) {
		_sceneRenderer.Reset(_geometryChanged);
		var count_textures = 0;
		foreach (var biome in WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true)) {
			foreach (var texture in biome.GetActiveTextureProperties(false)) {
				count_textures++;
			}
		}

		if (textureData.Data.Length < count_textures)
			textureData.Data = new MaterialEntry[count_textures];
		_mixedMaterialArray.Textures.Clear();
		count_textures = 0;
		var contentManager = WorldCreator.ContentManager;
		_satelliteArray.Textures.Clear();

		var displacementTotal = WorldCreator.Properties.Scene.GetDisplacementValue();
		// With material generation off, no entries are written and TextureCount becomes 0, though
		// the old buffer contents stay in place.
		if (WorldCreator.User.GenerateMaterials) {
			foreach (var biome in WorldCreator.Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true)) {
				if (biome.IsSatelliteMapUsed())
					_satelliteArray.Textures.Add(biome.Map.SatelliteTexture ?? WorldCreator.Renderer.EmptyTexture);
				foreach (var layer in biome.GetActiveTextureProperties(false)) {
					var settings = layer.Settings;
					var textures = layer.Settings.Textures;
					// Four 8-bit texture slots packed high to low: albedo, normal, roughness,
					// ambient occlusion. Each is 0 for no texture or array index + 1.
					var packedInfo = ((uint)255 & GetTextureType(biome, settings, SceneTextureType.Albedo)) << 24
					                 | ((uint)255 & GetTextureType(biome, settings, SceneTextureType.Normal)) << 16
					                 | ((uint)255 & GetTextureType(biome, settings, SceneTextureType.Roughness)) << 8
					                 | ((uint)255 & GetTextureType(biome, settings, SceneTextureType.AmbientOcclusion));
					var packedFlags = (uint)0;
					var packedInfo2 = (uint)0;
					if (layer.Settings.UseSatelliteImage)
						packedFlags = packedFlags.SetBit(0);
					if (layer.Settings.IsGloss)
						packedFlags = packedFlags.SetBit(1);
					if (layer.Settings.DisplacementEnabled)
						packedFlags = packedFlags.SetBit(2);
					if (layer.Settings.FlipNormalY)
						packedFlags = packedFlags.SetBit(3);
					if(layer.Settings.GradientInfo.GradientType != GradientType.None)
							packedFlags = packedFlags.SetBit(4);
					if (layer.Settings.TriplanarProjection)
						packedFlags = packedFlags.SetBit(5);
					if (layer.Settings.StochasticDistribution)
						packedFlags = packedFlags.SetBit(6);
					if (layer.Settings.HeightBlending)
						packedFlags = packedFlags.SetBit(7);
					if (layer.Settings.HeightBlendingDetails)
						packedFlags = packedFlags.SetBit(8);
					// The top byte holds HeightBlendingDetailScale scaled to 0..255 (0.5 gives
					// 127); bits 0 to 8 hold the boolean options above.
					packedFlags |= (((uint)255 & (uint)(settings.HeightBlendingDetailScale * 255))) << 24;
					// Displacement, gradient weight and gradient slots fill the upper three bytes;
					// the low byte is HeightBlendingSmoothness scaled to 0..255.
					packedInfo2 |= ((uint)255 & GetTextureType(biome, settings, SceneTextureType.Displacement)) << 24
					              | ((uint)255 & GetTextureType(biome, settings, SceneTextureType.GradientWeight)) << 16
					              | ((uint)255 & GetTextureType(biome, settings, SceneTextureType.Gradient)) << 8
					              | ((uint)255 & (uint)(settings.HeightBlendingSmoothness * 255f));

					
					textureData.Data[count_textures++] = new MaterialEntry {
						BaseColor = layer.Settings.Color.ToVector4(),
						NormalStrength = layer.Settings.NormalStrength,
						UvTransform = new Vector4(layer.Settings.UvScale, 0, 0, 0),
						Metalness = layer.Settings.Metalness,
						Roughness = layer.Settings.Roughness,
						TextureFlags = packedFlags,
						BlendFlags = packedInfo2,
						TextureIndices = packedInfo,
						HeightScale = (layer.Settings.HeightScale / displacementTotal) * layer.Settings.HeightScale,
						SatelliteLayer = (uint)(_satelliteArray.Textures.Count - 1)
					};
				}
			}
		}

		textureData.Update(WorldCreator.Renderer.MainCommandList);
		// Lets the shader know how many entries of textureData are valid, since the array may be
		// longer.
		constants.Data.TextureCount = (uint)count_textures;
		// Texture data is now done!

		_shouldRecalculateView = false;
	}

	/// <summary>
	/// Per frame: queue and run mouse and camera raycasts, update the camera, rebuild dirty data,
	/// upload the uniforms, rebuild the resource set, draw the scene and then the editor overlays,
	/// and submit.
	/// </summary>
	public void Render() {
		var renderer = WorldCreator.Renderer;
		var gd = renderer.Graphics;
		var cl = renderer.MainCommandList;
		cl.Begin();

		#region main scene

		var ray = Camera.GetRay(WorldCreator.Input.MousePosition / new System.Numerics.Vector2(renderer.MainRenderTarget.Width, renderer.MainRenderTarget.Height));
		CastRay(ray, (r, v) => {
			CurrentMouseTerrainIntersection = v;
		});
		// The reversed ray finds terrain behind the camera along the mouse direction.
		var rayBack = new Ray(ray.Origin, -ray.Direction);
		CastRay(rayBack, (r, v) => {
			CurrentMouseTerrainIntersectionBack = v;
		});
		CastRay(ray, (r,v) => {
			CurrentMouseTerrainIntersectionClamped = v;
		}, true);
		// A +Y ray from the camera measures its height above the terrain for
		// CurrentCameraTerrainOffset.
		CastRay(new Ray(_camera.Position,Vector3.UnitY), (r, v) => {
			if(!v.HasValue )
				CurrentCameraTerrainOffset = null;
			else
				CurrentCameraTerrainOffset = r.Origin.Y - v.Value.Y;
		});
		raycast.Update(cl); // Execute raycast
		// Update camera based on input
		if (Camera.IsDragging || (!WorldCreator.UIManager.IsDialogActive &&
		    !WorldCreator.UIManager.IsInputFocused)) {
			_camera.Update();
		}

		// Any view change forces a full material rebuild and a renderer reset this frame.
		if (_previousViewMatrix != _camera.View) {
			// Mark texture data as changed if camera changed
			_geometryChanged = true;
			_shouldRecalculateView = true;
		}
		_previousViewMatrix = _camera.View;
		
		if (_shouldRecalculateView)
			UpdateTextureData(cl);
		if (_needsRetile) {
			WorldCreator.Generator.GenerateBasemap(WorldCreator.Renderer.MainCommandList, WorldCreator.Generator.FinalHeightMapNoTiling);
			_needsRetile = false;
		}

		constants.Data.View = _camera.View;
		constants.Data.CameraPosition = new Vector4(_camera.Position, 0);
		constants.Data.Projection = _camera.Projection;
		constants.Data.SunDirection = WorldCreator.Properties.Scene.SunDirection.ToVector4();
		constants.Data.CloudColor = WorldCreator.Properties.Scene.CloudColor.ToVector4();
		var baseHeightScale = WorldCreator.Properties.TerrainBase.GetGeneratorTerrainResolution();
		var finalHeightScale = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();
		constants.Data.FinalResolution = finalHeightScale;
		constants.Data.TerrainScale = new StoreVector2<float>(WorldCreator.Properties.TerrainBase.GetHorizontalScale(),WorldCreator.Properties.TerrainBase.GetHeightScale());
		constants.Data.ShowBiomes = WorldCreator.Properties.Scene.ShowBiomes?1:0;
		var selectedBiome = WorldCreator.Properties.BiomeSettings.SelectedBiome;
		// With no selected biome the index is -1 and the child fields are left at their previous
		// values.
		if (selectedBiome != null) {
			constants.Data.SelectedBiomeIndex = selectedBiome.BiomeIndex;
			// Child biomes are passed as the first child's index plus a count.
			if (selectedBiome.Count > 0) {
				constants.Data.ChildBiomeIndex = (uint)selectedBiome[0].BiomeIndex;
				constants.Data.ChildBiomeCount = (uint)selectedBiome.Count;
			}
			else {
				constants.Data.ChildBiomeIndex = 0;
				constants.Data.ChildBiomeCount = 0;
			}
		}
		else {
			constants.Data.SelectedBiomeIndex = -1;
		}
			
		constants.Data.ShowTopo = WorldCreator.User.ShowTopo?1:0;
		// Final resolution divided by generator resolution on each axis; 4096 over 1024 gives 4.
		constants.Data.ResolutionRatio = new StoreVector2<float>((float)finalHeightScale.X / (float)baseHeightScale.X,(float)finalHeightScale.Y / (float)baseHeightScale.Y);
		constants.Update(cl);
		if (_updateDisplacement) {
			biomeTextureCombiner.Generate(cl);
			_updateDisplacement = false;
		}
		// Flushes pending work so the textures used below are finished before the resource set is
		// built over them.
		WorldCreator.Renderer.FlushCommandsAndWait(cl, true);
		// Each array gets at least one texture so the bindings are never empty.
		if (_mixedMaterialArray.Textures.Count == 0)
			_mixedMaterialArray.Textures.Add(WorldCreator.Renderer.EmptyTexture);
		if (_satelliteArray.Textures.Count == 0)
			_satelliteArray.Textures.Add(WorldCreator.Renderer.EmptyTexture);
		// The resource set is rebuilt every frame because the generator's textures and the texture
		// arrays can be replaced; the previous one is disposed first.
		_sceneSet?.Dispose();
		_sceneSet = gd.ResourceFactory.CreateResourceSet(new ResourceSetDescription(
			_sceneLayout,
			constants.DeviceBuffer,
			WorldCreator.Generator.Heightmap,
			WorldCreator.Generator.Weightmap?.Target ?? WorldCreator.Renderer.EmptyTexture,
			WorldCreator.Generator.BaseMap,
			_heightmapSampler,
			textureData.DeviceBuffer,
			WorldCreator.Generator.BiomeTexture,
			WorldCreator.Generator.BiomeDataBuffer.DeviceBuffer,
			biomeTextureCombiner.BaseNoise.TextureView,
			biomeTextureCombiner.alvoSnfqnd.TextureView,
			biomeTextureCombiner.CoarseNoise.TextureView,
			WorldCreator.Generator.MinMaxTextureWhole,
			_mixedMaterialArray,
			_satelliteArray

		));
		if (useProceduralRendering)
			_renderer.Render(_sceneSet);
		else
			_sceneRenderer.Render(_sceneSet);

		// Editor overlays are drawn after the scene into the main render target, so they appear on
		// top of it.
		_baseShapeEditor.Render(cl, renderer.MainRenderTarget);
		_heatmapViewer.Render(cl,renderer.MainRenderTarget);
		_maskEditor.Render(cl, renderer.MainRenderTarget);
		WorldCreator.AreaEditor.Render(cl, renderer.MainRenderTarget);
		#endregion

		// Runs screenshots that exclude the UI; AfterUI runs those that include it.
		ExecuteAfterUi(false);
		cl.End();
		gd.SubmitCommands(cl);
	}
	public void AfterUI()
	{
		ExecuteAfterUi(true);
	}

	private void ExecuteAfterUi(bool ui)
	{
		// The request is handled only in the pass that matches its includeUi choice, so one
		// request leads to exactly one capture.
		if (_takeScreenshot && ui == _takeFullScreenshot)
		{

			var transparent = WorldCreator.User.TransparentBackground;
			var extension =
				transparent
					? ".png"
					: ".jpg";
			var prefix = "WorldCreator-";

			var projectName =
				Path.GetFileNameWithoutExtension(WorldCreator.ProjectPath)?.Trim();
			if (string.IsNullOrWhiteSpace(projectName))
				projectName = "Untitled";

			// Tries WorldCreator-<project>-0, -1, and so on, until a name is not yet present among
			// the global files.
			var rngName = "";
			int iter = 0;
			do
			{
				rngName = $"{prefix}{projectName}-{(iter++)}{extension}";
			} while (WorldCreator.User.GlobalFileExists(rngName));
			var bytes = CreateScreenshot(transparent);
			var encoded = bytes.Encode(transparent ? SKEncodedImageFormat.Png : SKEncodedImageFormat.Jpeg, 100);
			bytes.Dispose();
			using var stream = WorldCreator.User.WriteGlobalFile(rngName);
			encoded.SaveTo(stream);
			encoded.Dispose();
			// Reset state
			_takeScreenshot = false;
			_takeFullScreenshot = false;
		}
	}

	/// <summary>
	/// Copies the main render texture into a CPU-readable staging texture and builds an RGBA image
	/// from it, using the row pitch. When the command list was already recording, it is ended and
	/// submitted here and then begun again, so the caller can go on recording.
	/// </summary>
	public SkiaSharp.SKImage CreateScreenshot(bool transparent)
	{
		var renderer = WorldCreator.Renderer;
		var gd = renderer.Graphics;
		var cl = renderer.MainCommandList;
		var wasActive = cl.CommandBufferBegun;
		if (!wasActive)
			cl.Begin();
		var rt = renderer.MainRenderTexture;
		var textureDescription = new TextureDescription {
			Type = rt.Type,
			Height = rt.Height,
			Width = rt.Width,
			Format = rt.Format,
			ArrayLayers = 1,
			Depth = rt.Depth,
			MipLevels = 1,
			Usage = TextureUsage.Staging,
			SampleCount = rt.SampleCount
		};
		var stagingTexture = gd.ResourceFactory.CreateTexture(textureDescription);
		// Earlier commands must complete before the copy, or the capture could show a partly drawn
		// frame.
		WorldCreator.Renderer.FlushCommandsAndWait(cl,true);
		cl.CopyTexture(renderer.MainRenderTexture, stagingTexture, 0, 0);
		cl.End();
		gd.SubmitCommands(cl);
		gd.WaitForIdle();
		var res = gd.Map(stagingTexture,MapMode.Read);
		// Transparent captures keep alpha as unpremultiplied; otherwise alpha is ignored.
		var bitmap = SkiaSharp.SKImage.FromPixelCopy(new SkiaSharp.SKImageInfo((int)rt.Width,(int)rt.Height,SkiaSharp.SKColorType.Rgba8888,transparent ? SkiaSharp.SKAlphaType.Unpremul : SkiaSharp.SKAlphaType.Opaque, SkiaSharp.SKColorSpace.CreateSrgb() ), res.Data, (int)res.RowPitch);
		gd.Unmap(stagingTexture);
		stagingTexture.Dispose();
		if (wasActive)
			cl.Begin();
		return bitmap;
	}

	/// <summary>
	/// Only records the request; the capture happens at the end of the next Render, or in AfterUI
	/// when includeUi is true.
	/// </summary>
	public void MakeScreenshot(bool includeUi = false)
	{
		_takeScreenshot = true;
		_takeFullScreenshot = includeUi;
	}

	public void Dispose() {
		_sceneSet?.Dispose();
	}

	internal static void DrawCentered(SKBitmap bitmap, SKColor color, SKBitmap overlay) {
		using var canvas = new SKCanvas(bitmap);
		using var paint = new SKPaint { Color = color };
		// Centre offsets become negative when the overlay is larger than the bitmap, so it is
		// cropped evenly on each side.
		float left = (bitmap.Width - overlay.Width) / 2f;
		float top = (bitmap.Height - overlay.Height) / 2f;
		canvas.DrawBitmap(overlay, new SKRect(left, top, left + overlay.Width, top + overlay.Height), paint);
	}

	/// <summary>
	/// Finds the texture for one slot of a layer and returns 0 when there is none, or its index in
	/// _mixedMaterialArray + 1, adding it if it is new. Equal textures share a slot, because
	/// IndexOf is checked before adding.
	/// </summary>
	private uint GetTextureType(Biome biome, TextureSettings settings, SceneTextureType type) {
		Texture texture = null;
		// Gradient textures come from the biome or from the layer's gradient asset, depending on
		// the gradient type.
		if (type == SceneTextureType.Gradient) {
			if (settings.GradientInfo.GradientType == GradientType.None)
				texture = null;
			else
				texture = settings.GradientInfo.GradientType == GradientType.Biome
					? biome.Gradient?.GetTexture()
					: settings.GradientInfo?.GradientAsset?.GetTexture();
		}
		else if (type == SceneTextureType.GradientWeight) {
			texture = settings.GradientInfo.GradientType == GradientType.None ? null : settings.GradientInfo.GetWeightTexture();
		}
		else if (settings.Textures.MaterialType == MaterialType.Textures) {
			// Slot types are cast straight to ImportTextureType, so the two enums must keep
			// matching values.
			var assetPath = settings.Textures.GetAssetPath((ImportTextureType)type);
			texture = WorldCreator.ContentManager.GetTexture(new AssetPath(assetPath?.Path, false, assetPath?.RawImportSettings), type == SceneTextureType.Albedo, false, PropertyChangedType.TextureSettingsChanged)?.GetTexture();
		}
		else if (settings.Textures.MaterialType == MaterialType.Substance) {
			texture = settings.Textures.SubstanceInfo?.GetTexture((ImportTextureType)type);
		}

		if (texture == null)
			return 0;
		var index = _mixedMaterialArray.Textures.IndexOf(texture);
		if (index < 0) {
			_mixedMaterialArray.Textures.Add(texture);
			index = _mixedMaterialArray.Textures.Count - 1;
		}
		return (uint)(index + 1);
	}

	/// <summary>
	/// Uploaded as the scene's uniform buffer; field order and sizes make up its layout.
	/// </summary>
	private struct SceneUniforms {
		public Matrix4x4 View;
		public Matrix4x4 Projection;
		public Vector4 CameraPosition;
		public Vector4 SunDirection;
		public Vector4 ReservedVector;
		public Vector4 CloudColor;
		public StoreVector2<uint> FinalResolution;
		public StoreVector2<float> TerrainScale;
		public StoreVector2<float> ResolutionRatio;
		public uint TextureCount;
		public int ShowBiomes;
		public int SelectedBiomeIndex;
		public uint ChildBiomeIndex;
		public uint ChildBiomeCount;
		public float ShowTopo;
	}

	private struct PaddingVector {
		public Vector4 Value;
	}

	/// <summary>
	/// One element of the structured buffer "textureData"; the field order fixes the stride and
	/// offsets.
	/// </summary>
	private struct MaterialEntry {
		public Vector4 BaseColor;
		public Vector4 UvTransform;
		public Vector2 ReservedVector2;
		public uint ReservedA;
		public uint ReservedB;
		public uint SatelliteLayer;
		public float Metalness;
		public float Roughness;
		public float NormalStrength;
		public float HeightScale;
		public uint TextureFlags;
		public uint BlendFlags;
		public uint TextureIndices;
	}

}
