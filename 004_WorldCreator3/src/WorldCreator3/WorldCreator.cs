/*
 * Runs the application as one static hub that owns the window, renderer, Skia UI layer, scene view
 * and terrain generator, and drives them from a single main loop. Initialize builds these in
 * dependency order and must run before Run, which calls Update once per frame until the running
 * flag is cleared. Callers record edits by OR-ing PropertyChangedType flags through Change; Update
 * turns the pending flags into regeneration, scene resets or texture work. Long generator jobs are
 * enumerators that Update steps once per frame, so the UI keeps rendering while terrain builds.
 * Project new, load and save go through yes/no/cancel dialogs whose callbacks run the actual work.
 */
using SkiaSharp;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using App.Login;
using EnumMapping;
using ProjectDialogs;
using StartScreen;
using SubstanceWrapper;
using UIAssets;
using Veldrid;
using Veldrid.Sdl2;
using Veldrid.StartupUtilities;
using WindowHost;
using WorldCreator3.Generating;
using WorldCreator3.Generating.Export;
using WorldCreator3.Input;
using WorldCreator3.Render;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Editor;
using WorldCreator3.UI.Skin;
using WorldCreator3.Util;
using WorldCreator3.Util.Extensions;
using WorldCreator3.Util.Platform;
using static System.Environment;
using Logger = WorldCreator3.Util.Logger;
using ProgressHandler = WorldCreator3.Generating.Export.ProgressHandler;
using Rectangle = System.Drawing.Rectangle;

namespace WorldCreator3;

public static class WorldCreator
{
	public static long                                   FrameIndex { get; private set; }
	public static                  UIManager             UIManager => uiManager;
	public static WCProperties      Properties { get; private set; }
	public static                  UIEditor              UIEditor => uiEditor;
	public static                  User                  User       { get; private set; }
	public static                  float                 Time       { get; private set; }
	public static                  float                 DeltaTime  { get; private set; }
	public static                  Renderer              Renderer   { get; private set; }
	public static                  GraphicsDevice        Graphics   => Renderer.Graphics;
	public static                  Generator             Generator  { get; private set; }
	private static                 RenderDoc             RenderDoc  { get; set; }
	public static                  DeviceStats           DeviceStats { get; private set; }
	public static                  string                ProjectPath { get; set; }
	public static                  bool                  ChangesEnabled { get; set; } = true;
	public static                  SceneView             SceneView => sceneView;
	public static                  SkiaRenderer          SkiaRenderer => skiaRenderer;
	public static                  AreaEditor            AreaEditor { get; } = new();
	public static                  UserLogin             Login { get; private set; } = new();
	public static                  bool                  MouseInScene { get; private set; }
	public static ContentManager ContentManager { get; private set; } = new();
	/// <summary>
	/// Exposes the running generator enumerator itself, not a fraction; it is non-null only while a
	/// stepped job is still in progress.
	/// </summary>
	public static                  IEnumerator<float>    CurrentProgress => generatorProgress;
	public static                  bool                  SceneEnabled { get; set; }
	public static                  bool                  IsGeneratingTerrain => isGeneratingTerrain;
	public static                  bool                  IsGenerating => generatorProgress != null;


	private static UIManager                                   uiManager;
	private static UICanvas                                    uiCanvas;
	private static UIEditor                                    uiEditor;
	private static SkiaRenderer                                skiaRenderer;
	private static Sdl2Window                                  window;
	/// <summary>
	/// Actions queued here may come from any thread; RenderUI drains them on the main loop after
	/// the Skia frame has ended and before the scene's after-UI pass.
	/// </summary>
	private static ConcurrentQueue<Action>                     deferredActions = new ConcurrentQueue<Action>();
	/// <summary>
	/// Each queued graphics action is run inside its own Begin/End of the main command list and
	/// submitted on its own, right after Renderer.Begin in Update.
	/// </summary>
	private static ConcurrentQueue<Action<CommandList>>        deferredGraphicsAction = new ConcurrentQueue<Action<CommandList>>();
	public static readonly         string                      DataPath = Path.Combine(AppContext.BaseDirectory, "Data") + Path.DirectorySeparatorChar;
	private static                 bool                        running;
	private static readonly        ConcurrentQueue<SDL_Event>  queuedEvents = new ConcurrentQueue<SDL_Event>();
	public static event Action<SKCanvas> OnBeforeUIRender;
	public static event Action<SKCanvas> OnAfterUIRender;
	public static readonly         InputManager                Input = new InputManager(); 
	/// <summary>
	/// The seed comes from the current clock in milliseconds since 1970, so each launch gets a
	/// different sequence.
	/// </summary>
	public static readonly         Random                      Random = new Random((int) (FastDateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds);
	private static                 SceneView                   sceneView;

	/// <summary>
	/// Pending change flags collected by Change and consumed by Update; flags the current branch of
	/// Update does not handle stay set for later frames.
	/// </summary>
	private static PropertyChangedType                         propertyChangedTypes;
	/// <summary>
	/// Snapshot of the pending flags taken when a stepped generator job starts, so an abort in
	/// Change can put those flags back and the interrupted work is redone.
	/// </summary>
	private static PropertyChangedType                         currentGeneratorChanges;
	private static bool                                        cursorShown = true;

	private static IEnumerator<float>                          generatorProgress;
	private static float                                       currentProgress;
	private static bool                                        isGeneratingTerrain;

	public static bool ShowCursor
	{
		get => cursorShown;
		set
		{
			// SDL is only called on a real change, which keeps repeated assignments of the same
			// value from toggling the cursor.
			if(cursorShown != value)
				Sdl2Native.SDL_ShowCursor(value ? 1 : 0);
			cursorShown = value;
		}
	}

	private static float                                       frameTime;
	private static int                                         frames;
	private static int                                         fps;
	public static Sdl2Window Window => window;
	public static Version AssemblyVersion => Assembly.GetExecutingAssembly().GetName().Version;
	public const string HeightMapResourceName = "HeightMap";
	
	/// <summary>
	/// Packs build year, major and minor into one integer; for example year 2024, version 3.1 gives
	/// 2024*10000 + 300 + 1 = 20240301.
	/// </summary>
	public static int VersionNumber => BuildInfo.BuildData.BuildDate.Year * 10000 + AssemblyVersion.Major * 100 + AssemblyVersion.Minor;

	public static string VersionName
	{
		get
		{
			var v = AssemblyVersion;
			var prefix = BuildInfo.BuildData.BuildDate.Year.ToString(CultureInfo.InvariantCulture);
			// Before the Renderer exists the null check yields 0, so the year keeps its digits;
			// with sRGB active a build year of 2020 would read "2O2O".
			if((Renderer?.Srgb ?? 0) != 0)
				prefix = prefix.Replace('0', 'O'); // we only use ascii these names to differentiate between srgb and non-srgb
			return $"Version {prefix}.{v?.Major}";
		}
	}


	/// <summary>
	///     Gets or sets the position of the cursor in screen coordinates
	/// </summary>
	public static Vector2      CursorPosition { get => Input.MousePosition;  set => window.SetMousePosition(value); }


	private static int megaExport;
	private static ProgressHandler pg;

	/// <summary>
	/// Calls to this method are removed by the compiler in builds without DEBUG; the same holds for
	/// the end-capture counterpart.
	/// </summary>
	[Conditional("DEBUG")]
	public static void RenderDocStartFrameCapture()
	{
		// Both command lists are flushed and waited on first, so work recorded before the capture
		// call does not fall inside the captured frame.
		Renderer.FlushCommandsAndWait(Renderer.MainCommandList, true, false);
		Renderer.FlushCommandsAndWait(Generator.GeneratorData.CommandList, true, false);
		if(RenderDoc.IsTargetControlConnected())
			RenderDoc.StartFrameCapture();
	}

	[Conditional("DEBUG")]
	public static void RenderDocEndFrameCapture()
	{
		Renderer.FlushCommandsAndWait(Renderer.MainCommandList, true, false);
		Renderer.FlushCommandsAndWait(Generator.GeneratorData.CommandList, true, false);
		if(RenderDoc.IsTargetControlConnected())
			RenderDoc.EndFrameCapture();
	}

	public static void UpdateUI()
	{
		UIManager.UpdateUI();
	}


	public static void Initialize()
	{
		// load the user data first
		User = new User();
		User.Initialize();



		// initialize logging
		Logger.Write("\r\n --------- Starting WorldCreator " + VersionName + "-------------");
		Logger.Log("Welcome to WorldCreator!", LogType.Info);

		// initialize Project and Properties
		Properties = new WCProperties();
		Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);

		// create the window
		window = new Sdl2Window(VersionName, 50, 50, 1920, 1080, SDL_WindowFlags.Resizable, false);
		window.DragDrop += WindowDragDrop;

		// initialize rendering
		Renderer = new Renderer(window);
		skiaRenderer = new SkiaRenderer();


		// initialize export
		Export.Initialize();

		// log GPU info
		Logger.Log(OSVersion.ToString(), LogType.Info);
		Logger.Log($"Locale: {CultureInfo.CurrentCulture.EnglishName}", LogType.Info);

		DeviceStats = new DeviceStats(Renderer.Graphics);
		Logger.Log(DeviceStats.ToString(), LogType.Info);

		// load necessary UI resources for all ui
		UIContent.Initialize();

		UIAssetLoader.Get.LoadAssets(DataPath + Path.DirectorySeparatorChar);

		// create the window UIManager
		uiManager = new UIManager(window);
		sceneView = new SceneView();

		AreaEditor.Initialize();



		Substance.Initialize();

		

		// The project properties are reset to a new project before the Generator is built, so
		// generator initialization sees a complete default project.
		Properties.New();

		// generator
		Generator = new Generator();
		
		Generator.Initialize();

		
		// UI
		uiCanvas = new UICanvas();
		uiCanvas.Skin = UIAssetLoader.Get.GetSkin("ui/uiskin.uiskin");
		uiCanvas.ControlTemplateFile.FilePath = DataPath + Path.DirectorySeparatorChar + "ui" + Path.DirectorySeparatorChar + "template.xml";
		uiCanvas.ControlTemplateFile.Load();

		uiEditor = new UIEditor(uiCanvas);
		uiManager.Canvases.Add(uiCanvas);
		uiManager.Canvases.Add(uiEditor);
		// Draws the GPU info overlay after the first canvas renders its controls, but only while
		// the quick settings GPU info toggle is on.
		uiManager.Canvases[0].OnAfterControlsRender += info =>
		{
			const float pad = 460;
			using SKPaint paint = new SKPaint { TextSize = 28, IsAntialias = true, Typeface = UIManager.GlobalTypeFace, Color = new SKColor(255, 255, 255, 64) };
			var hm = SceneView.HeightmapBrowser;
			var sm = SceneView.SatelliteMapBrowser;
			if(QuickSettingsBar.Get.GpuInfo)
			{
				string[] strLeft =
					{ "FPS", "Device Memory", "Texture Time", "Min Height", "Max Height", "", "Pending Requests", "Loading Tiles", "Aborted Tiles", "", "Pending Requests", "Loading Tiles", "Aborted Tiles" };
				string[] strValue =
				{
					fps.ToString(),
					$"{DeviceStats.TotalAllocatedMB}/{DeviceStats.TotalDeviceMemoryMB} MB",
					$"{Generator.GeneratorTime} ms",
					(Generator.TerrainHeightRange.Min * Properties.TerrainBase.GetHeightScale()).ToString(CultureInfo.InvariantCulture),
					(Generator.TerrainHeightRange.Max * Properties.TerrainBase.GetHeightScale()).ToString(CultureInfo.InvariantCulture),
					"",
					hm.RequestedTiles.ToString(),
					hm.PendingTiles.ToString(),
					hm.AbortedTileRequests.ToString(),
					"",
					sm.RequestedTiles.ToString(),
					sm.PendingTiles.ToString(),
					sm.AbortedTileRequests.ToString()
				};
				// Only the first five label/value pairs (FPS down to Max Height) are drawn; the
				// tile request entries are built but not shown.
				int count = 5;
				paint.TextSize = 15;
				paint.Color = new SKColor(255, 255, 255, 180);
				var size = 180;
				for(int i = 0; i < count; i++)
					skiaRenderer.Canvas.DrawText(strLeft[i], new SKPoint(skiaRenderer.Width - pad - size, 40 + i * paint.FontSpacing), paint);
				paint.TextAlign = SKTextAlign.Right;
				// After switching to right alignment, values end at Width - 460, x = 1460 at 1920
				// px, giving a 180 px column for label plus value.
				for(int i = 0; i < count; i++)
					skiaRenderer.Canvas.DrawText(strValue[i], new SKPoint(skiaRenderer.Width - pad, 40 + i * paint.FontSpacing), paint);
			}
		};
			

		User.Load();


		Settings.License.GetHardwareInformation();
		Login.CheckLicense();
		// The login dialog is shown and the 3D scene disabled, so nothing renders the scene until
		// the login flow turns it back on.
		uiCanvas.ShowDialog(new LoginScreen());
		SceneEnabled =  false;

		window.SetCloseRequestedHandler(WindowOnClosing);

		// SetSize is called once with the initial bounds; later resizes arrive through the SDL
		// event subscription on the next line.
		SetSize(window.Bounds.Width, window.Bounds.Height);
		Sdl2Events.Subscribe(HandleSDLEvents);

		// One Update runs here so the first frame, including the login dialog, is rendered before
		// Run starts its loop.
		Update();
		
		ActionManager.Get.OnStackChanged += () => { UIManager.EndInvisibleMouseDrag(); };
	}

	private static void WindowDragDrop(DragDropEvent obj)
	{
		UIManager.Drop(obj);
	}

	private static bool WindowOnClosing()
	{
		// Without a login there is nothing to save, so the loop is stopped at once with no prompt.
		if(!Login.LoggedIn)
		{
			running = false;
			return true;
		}
		// The prompt goes to the editor canvas while UI edit mode is on, otherwise to the main
		// canvas; the same choice is made in CheckForSave and CheckForOverwrite.
		UIManager.Canvases[UIEditor.EditMode ? 1 : 0].ShowDialog(
			UIDialog.CreateYesNoCancel(WorldCreator3.Properties.Strings.Project_SaveBeforeClosing, info =>
			{
				switch(info.DialogResult)
				{
					case UIDialog.DialogResult.Cancel: 
						return;
					// On Yes, edit mode also writes the UI templates and skin; if Save returns
					// false (no project file yet, so the Save As dialog was opened) the app keeps
					// running.
					case UIDialog.DialogResult.Yes:
						if(UIEditor.EditMode)
							SaveAll();
						if(!Save())
							return;
						break;
				}
				running = false;
				Logger.Log("Goodbye!", LogType.Info);
			}));
		return true;
	}

	public static void Quit()
	{
		running = false;
	}

	public static void DeferAction(Action a)
	{
		deferredActions.Enqueue(a);
	}
	/// <summary>
	///     Executes an action on the main command list, which will be submitted immediately after the action.
	/// </summary>
	/// <param name="a">The action to execute.</param>
	public static void DeferGraphicsAction(Action<CommandList> a)
	{
		deferredGraphicsAction.Enqueue(a);
	}

	/// <summary>
	///     Sets the given property as changed.
	/// </summary>
	public static void Change(PropertyChangedType propertyChangedType)
	{
		// While ChangesEnabled is false the call is dropped entirely, so the flag is neither
		// recorded nor able to abort a running job.
		if(!ChangesEnabled) return;
		propertyChangedTypes |= propertyChangedType;
		// Any of these flags invalidates what the generator is producing, so the running job is
		// aborted right away instead of finishing stale work.
		if(
			propertyChangedType.HasFlag(PropertyChangedType.FilterChanged) ||
			propertyChangedType.HasFlag(PropertyChangedType.GradientChanged) ||
			propertyChangedType.HasFlag(PropertyChangedType.TextureSettingsChanged) ||
			propertyChangedType.HasFlag(PropertyChangedType.BaseShapeChanged) ||
			propertyChangedType.HasFlag(PropertyChangedType.BiomeDistributionChanged) ||
			propertyChangedType.HasFlag(PropertyChangedType.BiomeDistributionSettingsChanged) ||
			propertyChangedType.HasFlag(PropertyChangedType.CameraMoved) ||
			propertyChangedType.HasFlag(PropertyChangedType.ForceGenerate) ||
			propertyChangedType.HasFlag(PropertyChangedType.RenderSettingsChanged) ||
			propertyChangedType.HasFlag(PropertyChangedType.TextureDistributionChanged))
		{
			// Generator resources are only deleted when AllChanged is part of the request, for
			// example after NewProject or a load.
			AbortGenerator(propertyChangedType.HasFlag(PropertyChangedType.AllChanged));
			// The flags of the aborted job are merged back in, so for example a texture job
			// aborted by a camera move is restarted together with the scene reset.
			propertyChangedTypes |= currentGeneratorChanges;
		}
	}

	/// <summary>
	/// Waits for the GPU to go idle before and after, so no in-flight command still uses the old
	/// render targets while they are rebuilt in order: renderer, scene view, Skia surface on the
	/// new texture, then both canvases.
	/// </summary>
	public static void SetSize(int width, int height)
	{
		Renderer.Graphics.WaitForIdle();
		Renderer.Resize(width, height);
		sceneView.Resize(Renderer.MainRenderTarget);
		skiaRenderer.Rebuild(Renderer.MainRenderTexture);
		uiEditor.SetSize(width, height);
		uiCanvas.SetSize(width, height);
		Renderer.Graphics.WaitForIdle();
	}

	public static void SaveAll()
	{
		uiCanvas.ControlTemplateFile.Save();
		uiEditor.SaveAll();
		var skin = uiEditor.EditorWindow.SkinEditor.Skin;
		skin?.Save();
		skin?.ShapeFile?.Save();
		skin?.ShadingFile?.Save();
	}


	/// <summary>
	/// Frame pacing: with LimitFps on and TargetFps 60, the loop sleeps in 1 ms steps until 1/60 s
	/// (about 16.7 ms) has passed since the last frame's Time.
	/// </summary>
	public static void Run()
	{


		var sw = Stopwatch.StartNew();
		running = true;
		while(running)
		{
			if(User.LimitFps && (float) sw.Elapsed.TotalSeconds - Time < 1f / User.TargetFps)
			{
				Thread.Sleep(1);
				continue;
			}
			var newTime = (float) sw.Elapsed.TotalSeconds;
			DeltaTime = newTime - Time;
			Time = newTime;

			Update();
		}

		// Cleanup runs only after the running flag has been cleared by Quit or the closing dialog.
		sceneView.Dispose();

		// save user data
		User.Save();
		// delete temp heightmaps and textures
		Properties.ClearTempFiles("");
	}

	public static void Update()
	{
		// An unfocused window waits 100 ms per frame, which caps it at roughly 10 frames per
		// second.
		if(!window.Focused) Thread.Sleep(100);

		sceneView.BaseShapeEditor.Update();
		sceneView.MaskEditor.Update();

		sceneView.BaseShapeEditor.UpdateInput();
		sceneView.MaskEditor.UpdateInput();

		// Regeneration flags are only acted on in realtime mode or when ForceGenerate is set;
		// otherwise they stay pending until Generate or a forcing change.
		if(User.RealtimeGenerator || propertyChangedTypes.HasFlag(PropertyChangedType.ForceGenerate))
		{
			if(propertyChangedTypes.HasFlag(PropertyChangedType.SatelliteColorChanged))
			{
				foreach(var b in Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true))
				{
					if(b.IsSatelliteColorMapUsed()) b.Map.RefreshColorMap();
				}
				propertyChangedTypes = propertyChangedTypes.RemoveFlag(PropertyChangedType.SatelliteColorChanged);
			}
			// check this first
			if(propertyChangedTypes.HasFlag(PropertyChangedType.AllChanged))
			{
				Generator.UpdateBiomeDistributionSettings();
				Generator.GenerateBiomes();
				foreach(var b in Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true))
					b.Map.Update(b);
				Renderer.FlushCommandsAndWait(Renderer.MainCommandList, true, false);
				Renderer.FlushCommandsAndWait(Generator.GeneratorData.CommandList, true, false);

				GenerateWithProgress();

				sceneView.Reset(true);

				propertyChangedTypes = PropertyChangedType.SubstanceChanged;
			}

			bool generateSlow = false;
			bool generateFast = false;
			// Changed distribution settings imply a new base shape, so BaseShapeChanged is added
			// and handled by the chain below in the same frame.
			if(propertyChangedTypes.HasFlag(PropertyChangedType.BiomeDistributionSettingsChanged))
			{
				Generator.UpdateBiomeDistributionSettings();
				propertyChangedTypes |= PropertyChangedType.BaseShapeChanged;
			}
			if(propertyChangedTypes.HasFlag(PropertyChangedType.BiomeDistributionChanged))
			{
				Generator.GenerateBiomes();
				GenerateWithProgress();
				// Once terrain generation has started, the separate gradient and texture jobs
				// below are skipped, as the terrain job already covers them.
				generateFast = generateSlow = true;
			}
			else if(propertyChangedTypes.HasFlag(PropertyChangedType.BaseShapeChanged) || propertyChangedTypes.HasFlag(PropertyChangedType.FilterChanged))
			{
				GenerateWithProgress();
				generateFast = generateSlow = true;
			}
			else if(propertyChangedTypes.HasFlag(PropertyChangedType.RenderSettingsChanged))
			{
				sceneView.Reset(false);
			}
			else if(propertyChangedTypes.HasFlag(PropertyChangedType.CameraMoved))
				sceneView.Reset(true);
			else if(propertyChangedTypes.HasFlag(PropertyChangedType.TextureSettingsChanged))
			{
				sceneView.Reset(false);
			}
			else if(propertyChangedTypes.HasFlag(PropertyChangedType.ExportPreviewChanged))
			{
				Properties.Export.UpdatePreview();
			}

			// Gradient regeneration takes precedence; texture regeneration only runs this frame
			// when the gradient flag is not set.
			if(propertyChangedTypes.HasFlag(PropertyChangedType.GradientChanged) && !generateSlow)
			{
				GenerateGradientsWithProgress();
			}
			else if(propertyChangedTypes.HasFlag(PropertyChangedType.TextureDistributionChanged) && !generateFast)
			{
				GenerateTexturesWithProgress();
			}

			if(propertyChangedTypes.HasFlag(PropertyChangedType.SubstanceChanged))
				foreach(var (bp, _) in Properties.BiomeSettings.GetActiveTextureProperties())
					bp.Settings.Textures.SubstanceInfo?.Render();

			if(propertyChangedTypes.HasFlag(PropertyChangedType.HeatmapChanged))
			{
				// While a stepped job is running, the heatmap request is remembered and performed
				// when that job completes.
				if(CurrentProgress != null)
					generateHeatmap = true;
				else 
					Generator.GenerateHeatmap();
			}

			// Every flag is cleared here, including ones no branch above handled this frame.
			propertyChangedTypes = PropertyChangedType.Nothing;
		} // no regeneration
		else
		{
			// Without regeneration, only cheap updates are applied and each handled flag is
			// removed individually, so terrain-related flags remain pending for a later forced
			// run.
			if(propertyChangedTypes.HasFlag(PropertyChangedType.SatelliteColorChanged))
			{
				foreach(var b in Properties.BiomeSettings.RootBiome.GetActiveBiomes(false, true))
				{
					if(b.IsSatelliteColorMapUsed()) b.Map.RefreshColorMap();
				}
				propertyChangedTypes = propertyChangedTypes.RemoveFlag(PropertyChangedType.SatelliteColorChanged);
			}
			if(propertyChangedTypes.HasFlag(PropertyChangedType.RenderSettingsChanged) ||
			   propertyChangedTypes.HasFlag(PropertyChangedType.CameraMoved) ||
			   propertyChangedTypes.HasFlag(PropertyChangedType.TextureSettingsChanged))
			{
				// With realtime generation off, camera moves reset the scene without restarting
				// accumulation (false) instead of the full reset used above.
				sceneView.Reset(false);
				propertyChangedTypes = propertyChangedTypes.RemoveFlag(
					PropertyChangedType.RenderSettingsChanged | PropertyChangedType.TextureSettingsChanged | PropertyChangedType.CameraMoved);
			}

			if(propertyChangedTypes.HasFlag(PropertyChangedType.ExportPreviewChanged))
			{
				Properties.Export.UpdatePreview();
				propertyChangedTypes = propertyChangedTypes.RemoveFlag(PropertyChangedType.ExportPreviewChanged);
			}

			if(propertyChangedTypes.HasFlag(PropertyChangedType.SubstanceChanged))
				foreach(var (bp, _) in Properties.BiomeSettings.GetActiveTextureProperties())
					bp.Settings.Textures.SubstanceInfo?.Render();
		    
			if(propertyChangedTypes.HasFlag(PropertyChangedType.HeatmapChanged))
			{
				if(CurrentProgress != null)
					generateHeatmap = true;
				else 
					Generator.GenerateHeatmap();
			}
		}

		// start render commands
		if(Input.IsKeyPressed(Key.F1) && !UIManager.IsDialogActive)
		{
			UIManager.Canvases[0].ShowDialog(new StartMenu(true, true));
		}

		Renderer.Begin();

		// Each deferred graphics action gets its own begin, end and submit, so one action's
		// commands are executed before the next one is recorded.
		while(deferredGraphicsAction.TryDequeue(out var a))
		{
			Renderer.MainCommandList.Begin();
			a.Invoke(Renderer.MainCommandList);
			Renderer.MainCommandList.End();
			Renderer.Graphics.SubmitCommands(Renderer.MainCommandList);
		}

		if(SceneEnabled)
			sceneView.Render();

		uiManager.Update();
		RenderUI();
		Renderer.End();

		// Events are pumped after rendering, so the hotkeys checked below react to input from this
		// pump.
		Input.Update(window.PumpEvents());

		// exporting etc...
		AreaEditor.Update();

		// update frame time info
		if(frameTime >= 1f)
		{
			fps = frames;
			frames = 0;
			frameTime = 0;
		}

		frames++;
		frameTime += DeltaTime;
		FrameIndex++;


		if(!UIManager.IsDialogActive)
		{
			if(Input.IsKeyPressed(Key.F2))
				UIEditor.EditMode = !UIEditor.EditMode;
			if(Input.IsKeyPressed(Key.F3))
				UIManager.Enabled = !UIManager.Enabled;

			if(Input.IsKeyPressed(Key.F5))
				SaveAsDialog();
			if(Input.IsKeyPressed(Key.F6))
				LoadDialog(false);
			if(Input.IsKeyPressed(Key.F11))
				SceneView.MakeScreenshot(true);
			if(Input.IsKeyPressed(Key.F12))
				SceneView.MakeScreenshot(false);


		}

		// this is not based on real mouse input state
		MouseInScene = UIManager.Canvases[0].GetRoot(UILayer.Default).Pick(Input.MousePosition, false) == null;

		SceneView.HeightmapBrowser.Update();
		SceneView.SatelliteMapBrowser.Update();

		// The running generator job advances by one step per frame; when MoveNext returns false,
		// the job state is cleared and the scene and basemap are reset to show the result.
		if(generatorProgress != null)
		{
			try
			{
				if(!generatorProgress.MoveNext())
				{
					currentGeneratorChanges = PropertyChangedType.Nothing;
					generatorProgress = null;
					sceneView.Reset(true);
					sceneView.ResetBasemap();
					isGeneratingTerrain = false;
					currentProgress = 1f;
					if(generateHeatmap)
						Generator.GenerateHeatmap();
					generateHeatmap = false;
				}
			} 
			catch(Exception ex)
			{
				Logger.Log("Unknown exception occured during generation: ", ex, LogType.Error);
				currentGeneratorChanges = PropertyChangedType.Nothing;
				// currentGeneratorChanges is cleared before Change, so the failed job's flags are
				// not merged back; Change aborts the generator and sets ForceGenerate, so the next
				// Update retries generation.
				Change(PropertyChangedType.ForceGenerate);
				generatorProgress = null;
				sceneView.Reset(true);
				sceneView.ResetBasemap();
				isGeneratingTerrain = false;
				currentProgress = 1f;
				if(generateHeatmap)
					Generator.GenerateHeatmap();
				generateHeatmap = false;
			}
		}
	}

	public static void RenderUI()
	{
		// render UI
		skiaRenderer.Begin();

		OnBeforeUIRender?.Invoke(skiaRenderer.Canvas);

		AreaEditor.RenderUI(skiaRenderer.Canvas);

		// Draw order on the Skia canvas is: before-UI handlers, area editor overlay, UI canvases,
		// after-UI handlers.
		uiManager.Render(skiaRenderer.Canvas, skiaRenderer.Surface);

		OnAfterUIRender?.Invoke(skiaRenderer.Canvas);

		skiaRenderer.End();


		// draw deferred draw calls
		while(deferredActions.TryDequeue(out var a))
			a();

		sceneView.AfterUI();
	}

	public static void AbortGenerator(bool deleteResources)
	{
		// Resets all job state even when no Generator exists yet; sceneView, however, must already
		// be created.
		Generator?.Abort(deleteResources);
		generatorProgress = null;
		currentProgress = 1;
		isGeneratingTerrain = false;
		sceneView.Reset(true);
	}

	/// <summary>
	/// Runs terrain generation to completion in one call by draining the enumerator, blocking the
	/// loop until it is done.
	/// </summary>
	private static void FullGenerate()
	{
		Renderer.FlushCommandsAndWait(Renderer.MainCommandList, true, false);
		Renderer.FlushCommandsAndWait(Generator.GeneratorData.CommandList, true, false);
		foreach(var _ in Generator.GenerateWithProgress()) { }
		isGeneratingTerrain = false;
		sceneView.Reset(false);
		sceneView.ResetBasemap();
	}

	private static void GenerateGradientsWithProgress()
	{
		// Gradient and texture jobs never replace a running terrain job, and they do not set
		// isGeneratingTerrain, so a later terrain job can replace them.
		if(isGeneratingTerrain) return;
		generatorProgress = Generator.GenerateGradientHeatmaps(Generator.FinalHeightMapNoTiling, true).GetEnumerator();
		currentProgress = 0;
		// The first step runs immediately; an enumerator with no steps finishes at once with the
		// same cleanup as a job completed in Update.
		if(!generatorProgress.MoveNext())
		{
			generatorProgress = null;
			sceneView.Reset(false);
			sceneView.ResetBasemap();
			currentProgress = 1;
			if(generateHeatmap)
				Generator.GenerateHeatmap();
			generateHeatmap = false;
		}
		else currentGeneratorChanges = propertyChangedTypes;
	}

	private static void GenerateTexturesWithProgress()
	{
		if(isGeneratingTerrain) return;
		generatorProgress = Generator.GenerateTextures(Generator.FinalHeightMapNoTiling).GetEnumerator();
		currentProgress = 0;
		if(!generatorProgress.MoveNext())
		{
			generatorProgress = null;
			sceneView.Reset(false);
			sceneView.ResetBasemap();
			currentProgress = 1;
			if(generateHeatmap)
				Generator.GenerateHeatmap();
			generateHeatmap = false;
		}
		else currentGeneratorChanges = propertyChangedTypes;
	}

	private static void GenerateWithProgress()
	{ 
		// Replaces whatever job is in generatorProgress and marks terrain as generating, which
		// blocks new gradient and texture jobs until it finishes.
		generatorProgress = Generator.GenerateWithProgress().GetEnumerator();
		currentProgress = 0;
		isGeneratingTerrain = true;
		if(!generatorProgress.MoveNext())
		{
			generatorProgress = null;
			sceneView.Reset(true);
			sceneView.ResetBasemap();
			isGeneratingTerrain = false;
			currentProgress = 1;
			if(generateHeatmap)
				Generator.GenerateHeatmap();
			generateHeatmap = false;
		} else currentGeneratorChanges = propertyChangedTypes;
	}

	/// <summary>
	/// Set when a heatmap is requested during a running job; every completion and failure path
	/// consumes it and clears it.
	/// </summary>
	private static bool generateHeatmap;
    
	/// <summary>
	/// Sets the flag directly rather than through Change, so it works while ChangesEnabled is false
	/// and does not abort a running job.
	/// </summary>
	public static void Generate()
	{
		propertyChangedTypes |= PropertyChangedType.ForceGenerate;
	}

	public static void NewProject(bool skipSaveCheck, Action successCallback = null)
	{
		CheckForSave(() =>
		{
			// reset the project
			Properties.New();
			// reset the UI
			UIEditor.RefreshUI();
			// AllChanged makes Change abort with resource deletion, and ForceGenerate makes the
			// next Update regenerate even with realtime mode off.
			Change(PropertyChangedType.ForceGenerate | PropertyChangedType.AllChanged);
			// An empty ProjectPath makes the next Save open the Save As dialog, since no file
			// exists at that path.
			ProjectPath = "";
			successCallback?.Invoke();
		}, skipSaveCheck);
	}

	public static void CheckForSave(Action onSuccess, bool skipCheck)
	{
		if(skipCheck)
		{
			onSuccess();
			return;
		}

		UIManager.Canvases[UIEditor.EditMode ? 1 : 0].ShowDialog(UIDialog.CreateYesNoCancel(WorldCreator3.Properties.Strings.Project_SaveQuestion, info =>
		{
			switch(info.DialogResult)
			{
				case UIDialog.DialogResult.Cancel: return;
				case UIDialog.DialogResult.Yes:
					// A failed or deferred save (Save returning false) cancels onSuccess, so the
					// pending action never runs on top of unsaved changes.
					if(!Save())
						return;
					break;
			}

			onSuccess();
		}));
	}

	public static void CheckForOverwrite(Action onSuccess)
	{
		UIManager.Canvases[UIEditor.EditMode ? 1 : 0].ShowDialog(UIDialog.CreateYesNoCancel(WorldCreator3.Properties.Strings.Dialog_OverwriteProject, info =>
		{
			switch(info.DialogResult)
			{
				// Only Yes runs the action; No and Cancel both just close the dialog.
				case UIDialog.DialogResult.Yes: onSuccess(); break;
				case UIDialog.DialogResult.No:
				case UIDialog.DialogResult.Cancel: return;
			}
		}));
	}

	public static void UpdateTitle()
	{
		Window.Title = $"{VersionName} - {Path.GetFileNameWithoutExtension(ProjectPath)} - {Properties.ProjectType}";
	}

	public static bool Save()
	{
		// Saves in place only when the project file already exists; otherwise the Save As dialog
		// is opened and false is returned.
		if(File.Exists(ProjectPath))
		{
			Properties.Save(ProjectPath, Properties.ProjectType, true);

			return true;
		}

		return SaveAsDialog();
	}

	public static bool SaveAsDialog()
	{
		// The dialog is non-blocking, so this always returns false and callers treat the save as
		// not done yet.
		UIManager.Canvases[0].ShowDialog(new NewProjectDialog());
		return false;
	}

	/// <summary>
	///     Loads the given project, be it a block or terrain project
	/// </summary>
	/// <param name="path"> The path to load from </param>
	/// <param name="skipSaveCheck"> If true, will bypass the check if there are unsaved changes. </param>
	/// <param name="clearPath">If true, the saved project location will be cleared, requiring the user to save before overwriting again</param>
	public static void LoadWithCheck(string path, bool skipSaveCheck, bool clearPath)
	{
		CheckForSave(() =>
		{
			if(Properties.Load(path))
			{
				UIEditor.RefreshUI();
				Change(PropertyChangedType.ForceGenerate | PropertyChangedType.AllChanged);
				// With clearPath the loaded project has no save location, so the next Save goes
				// through the Save As dialog instead of overwriting the source file.
				ProjectPath = clearPath ? "" : path;
				UpdateTitle();
			}
		}, skipSaveCheck);
	}

	/// <summary>
	///     Loads the given project, be it a block or terrain project from a string representation(I.e. url)
	/// </summary>
	/// <param name="text"> The string to load from </param>
	/// <param name="skipSaveCheck"> If true, will bypass the check if there are unsaved changes. </param>
	public static void LoadWithCheckFromText(string text, bool skipSaveCheck)
	{
		CheckForSave(() =>
		{
			if(Properties.LoadFromText(text))
			{
				UIEditor.RefreshUI();
				Change(PropertyChangedType.ForceGenerate | PropertyChangedType.AllChanged);
				// Projects loaded from text have no file, so the path is cleared and the next Save
				// asks for a location.
				ProjectPath = "";
				UpdateTitle();
			}
		}, skipSaveCheck);
	}

	/// <summary>
	///     Loads the given project, be it a block or terrain project
	/// </summary>
	/// <param name="path"> The path to load from </param>
	/// <returns> True if loading was successfull, false otherwise. </returns>
	public static bool Load(string path)
	{
		// Unlike LoadWithCheck, this loads without any unsaved-changes prompt and reports success;
		// on failure the project path and title are left unchanged.
		if(!Properties.Load(path))
			return false;
		UIEditor.RefreshUI();
		Change(PropertyChangedType.ForceGenerate | PropertyChangedType.AllChanged);
		ProjectPath = path;
		UpdateTitle();
		return true;
	}

	public static void LoadDialog(bool skipSaveCheck, Action successCallback = null)
	{
		CheckForSave(() =>
		{
		// The dialog starts in the last folder used for projects and falls back to the current
		// project path when none is stored.
		var file = User.LastProjectSaveFolder ?? ProjectPath;
		if(FileDialog.OpenFile(ref file, out var resultPath, new FileDialog.Filter(WorldCreator3.Properties.Strings.Description_WorldCreator3Project, "wcp", "wcpp")))
		{
			Load(resultPath);
			User.LastProjectSaveFolder = Path.GetDirectoryName(resultPath);
			successCallback?.Invoke();
		}
		}, skipSaveCheck);
	}

	#region UTILITY

	public static string ToProjectRelativePath(string path)
	{
		// ProjectPath is used as the base for the relative path; ToAbsolutePath below resolves
		// against the same base.
		var result = Path.GetRelativePath(ProjectPath, path);
		return result;
	}


	public static void DrawDeleteBox(Vector2 position)
	{
		var c = UIManager.Canvases[0].Find(control => control.Name == "PrecisionGroupBox");
		if(c == null) return;

		const float SIZE = 50;
		// The circle's centre follows the pointer but is clamped to at most 85 px left of the
		// PrecisionGroupBox's right edge; with that edge at 1000 and the pointer at x 980, the
		// centre is at 915.
		var p = new Vector2(Math.Min(c.GlobalBounds.Right - 85, position.X), position.Y);
		// Highlighted when the pointer is within 50 px of the clamped centre: at x 980 the
		// distance is 65, so not highlighted; at x 900 the centre equals the pointer, distance 0,
		// so highlighted.
		var highlighted = Vector2.Distance(p, position) < SIZE;
		// Drawing is deferred to the canvas's draw pass on the default layer, so the box appears
		// in the UI render rather than at call time.
		UIManager.Canvases[0].DeferDrawEvent(() =>
		{
			var color = highlighted ? new SKColor(150, 100, 100, 100) : new SKColor(150, 150, 150, 100);
			using var paint = new SKPaint { Color = color, IsAntialias = true };
			skiaRenderer.Canvas.DrawCircle(p.ToSkiaPoint(), SIZE, paint);

			paint.Color = highlighted ? new SKColor(255, 100, 100, 255) : new SKColor(255, 255, 255, 255);
			// Translating to the top-left of a 50×50 box around the centre and scaling by 50 maps
			// the icon path's coordinates onto that box; ResetMatrix then clears the transform for
			// later drawing.
			skiaRenderer.Canvas.Translate(-SIZE / 2 + p.X, -SIZE / 2 + p.Y);
			skiaRenderer.Canvas.Scale(SIZE, SIZE);
			skiaRenderer.Canvas.DrawPath(UIContent.GetIcon("icon_trash"), paint);
			skiaRenderer.Canvas.ResetMatrix();
		}, UILayer.Default);
	}

	public static bool IsInsideDeleteBox(Vector2 position)
	{
		// Must use the same size, control name and clamp as DrawDeleteBox so the hit test matches
		// the highlighted circle.
		const float SIZE = 50;
		var c = UIManager.Canvases[0].Find(control => control.Name == "PrecisionGroupBox");
		if(c == null) return false;
		var p = new Vector2(Math.Min(c.GlobalBounds.Right - 85, position.X), position.Y);
		return Vector2.Distance(p, position) < SIZE;
	}

	public static string ToAbsolutePath(string path)
	{
		// Path.GetFullPath with a base path throws when ProjectPath is not a fully qualified path,
		// as after NewProject or a load with clearPath.
		var result = Path.GetFullPath(path, ProjectPath);
		return result;
	}

	#endregion

	private static void HandleSDLEvents(ref SDL_Event ev)
	{
		switch(ev.type)
		{
			case SDL_EventType.WindowEvent:
				// The event is reinterpreted in place as a window event, which is valid only after
				// the type check above.
				var e = Unsafe.As<SDL_Event, SDL_WindowEvent>(ref ev);
				switch(e.@event)
				{
					case SDL_WindowEventID.SizeChanged:
						SetSize(e.data1, e.data2);
						break;
				}

				break;
		}

		// Every SDL event, including the resize handled above, is also forwarded to the UI
		// manager.
		uiManager.HandleSDLEvents(ref ev);
	}

	/// <summary>
	///     Log all adapters with their info and select one of them.
	/// </summary>
	[Localizable(false)]
	public static int SelectDeviceCallback(string[] arg)
	{
		string adapterString = "Select an adapter:";
		foreach(var s in arg)
			adapterString += "\r\n" + s;
		Logger.Log(adapterString, LogType.Info);
			
		// With zero or one adapter, index 0 is chosen without asking and stored in the user
		// settings.
		if(arg.Length <= 1)
		{
			User.SelectedGraphicsDeviceIndex = 0;
			return 0;
		}

		// A stored index is reused only if it still falls within the current adapter list;
		// otherwise the user is asked and the answer is stored.
		if(User.SelectedGraphicsDeviceIndex >= 0 && User.SelectedGraphicsDeviceIndex < arg.Length)
			return User.SelectedGraphicsDeviceIndex;
		User.SelectedGraphicsDeviceIndex = MessageWindow.Run(arg);
		return User.SelectedGraphicsDeviceIndex;
	}
}
