/*
 * Holds the whole project state: thumbnail, terrain base, scene, biome settings, seeds, export
 * settings, project type and camera pose. It moves that state between the running editor and disk.
 * Load and LoadFromText first call CloseProject, then fill this same instance from JSON with
 * Newtonsoft, run the biome post-deserialization hooks and reapply the camera. Save serializes the
 * instance and writes it in one of three ways: a plain JSON working file, a zip package holding
 * project.json plus extra files, or a folder. Packages are recognised by their first four bytes
 * and extracted to a temp folder before reading. ExportSyncFile writes a folder with an XML
 * terrain description, heightmap, splatmaps, a colormap and texture images, and shows a rotating
 * icon until the export pipelines report completion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Numerics;
using System.Text;
using System.Xml;
using Configuration;
using Dispatch;
using Equ;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SkiaSharp;
using SubstanceWrapper;
using Veldrid;
using WorldCreator;
using WorldCreator3.Generating;
using WorldCreator3.Generating.Export;
using WorldCreator3.Properties;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Editor;
using WorldCreator3.UI.Skin;
using WorldCreator3.Util;
using WorldCreator3.Util.Helpers;
using FileMode = System.IO.FileMode;
using Formatting = Newtonsoft.Json.Formatting;

namespace WorldCreator3.Settings;

/// <summary>
/// Editor-facing root of all project settings; a single instance is reused across projects and
/// refilled in place by Load rather than replaced.
/// </summary>
[Layout("Container", LayoutMode.Fill, LayoutMode.Fill, LayoutDirection.Horizontal, Order = 1)]
[Category(null)]
public class WCProperties
{
    /// <summary>
    /// Formatted with the invariant culture so the version string written to the project does not
    /// depend on the user's locale.
    /// </summary>
    public string Version => WorldCreator.VersionNumber.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// CloseProject replaces this with an empty thumbnail built from null.
    /// </summary>
    public ProjectThumbnail Thumbnail { get; private set; }

    // 2. world settings
    public TerrainBase TerrainBase { get; private set; }

    // 3. scene
    public Scene Scene { get; private set; }

    // 4. layers
    public BiomeSettings BiomeSettings { get; } = new();

    // 5. build order
    // Done by the list of biomes

    // 6. seeds
    public List<uint> Seeds { get; private set; } = new();

    // 7. export
    public Export Export { get; private set; } = new();

    // other vars
    public ProjectType ProjectType { get; set; }
    
    /// <summary>
    /// Raised only from the SelectedPropertyTab setter, and only when the tab actually changes.
    /// </summary>
    public event Action<PropertyTab> OnTabSelectionChanged;

    private PropertyTab selectedPropertyTab;

    /// <summary>
    /// Guards ExportSyncFile against starting a second sync while one is running; it is cleared
    /// only in the deferred action that runs after every export item has finished.
    /// </summary>
    private bool syncing;
    /// <summary>
    /// Animation clock for DrawSyncIcon, reset at the start of each sync; it controls both the
    /// icon's fade-in and its rotation.
    /// </summary>
    private float syncTime;
    /// <summary>
    /// The selected tab is UI state and is kept out of the saved project.
    /// </summary>
    [JsonIgnore]
    public PropertyTab SelectedPropertyTab
    {
        get => selectedPropertyTab;
        set
        {
            // Assigning the tab that is already selected returns early, so listeners never get
            // duplicate notifications.
            if (selectedPropertyTab == value)
                return;
            selectedPropertyTab = value;
            OnTabSelectionChanged?.Invoke(value);
        }
    }

    /// <summary>
    /// Not live camera state: Save copies the camera into these two properties and Load applies
    /// them back to the scene camera.
    /// </summary>
    public Vector3 CameraPosition { get; set; }
    public Vector3 CameraDirection { get; set; }

    /// <summary>
    /// Brings the editor back to an empty project: it stops GPU and Substance work, clears undo
    /// history, seeds and biomes, releases the export, and resets the scene view and terrain base.
    /// </summary>
    public void CloseProject()
    {
        // Waits for the main command list before anything below is cleared or released.
        WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Renderer.MainCommandList);
        WorldCreator.SceneView.SatelliteMapBrowser.ClearAreas();
        WorldCreator.SceneView.HeightmapBrowser.ClearAreas();
        Substance.Cancel();

        // Clears undo history so no recorded action still refers to objects from the closed
        // project.
        ActionManager.Get.Clear();

        Seeds.Clear();
        BiomeSettings.Clear();
        if (WorldCreator.SceneView != null && WorldCreator.SceneView.BaseShapeEditor != null)
            WorldCreator.SceneView.BaseShapeEditor.Reset();

        // The old Export is released before it is replaced, then a fresh default instance takes
        // its place.
        Export.Release();
        Export = new Export();

        ProjectType = ProjectType.WorkingFileAbsolutePaths;

        Thumbnail = new ProjectThumbnail(null);
        WorldCreator.SceneView.Reset();
        TerrainBase = new TerrainBase();
    }

    /// <summary>
    /// Starts a fresh project with a default scene and terrain base, one enabled white texture
    /// (metalness 0, roughness 1) on the root biome, that texture selected, the root map
    /// initialised and the camera reset.
    /// </summary>
    public void New()
    {
        CloseProject();
        Scene = new Scene();
        TerrainBase = new TerrainBase();
        BiomeSettings.RootBiome.TextureProperties.Add(new TextureProperties()
        {
            Distribution = new DistributionSettings(),
            Settings = new TextureSettings
            {
                Color = SKColors.White,
                Metalness = 0.0f,
                Roughness = 1f,
                Enabled = true
            }
        });
        // Selects the first texture entry of the root biome, which is the entry added just above.
        BiomeSettings.SelectedTexture = BiomeSettings.RootBiome.TextureProperties[0];
        BiomeSettings.RootBiome.Map.Initialize(BiomeSettings.RootBiome);
        WorldCreator.SceneView.Camera.Reset();
    }

    /// <summary>
    /// Returns true on success. Any exception is logged and gives false, but by then CloseProject
    /// has already run, so a failed load leaves the editor with a cleared project. When
    /// UnpackIfPackage returns null, the read below throws and the method takes that same false
    /// path.
    /// </summary>
    public bool Load(string filePath)
    {
        try
        {
            CloseProject();

            // The path the caller gave is kept for the recent-projects list, because filePath may
            // be replaced by the extracted temp project.json.
            string projectPath = filePath;
            filePath = UnpackIfPackage(filePath);
            string json = File.ReadAllText(filePath);
            var jObject = JObject.Parse(json);
            // The project type is read ahead of full deserialization because ConfigureProject
            // needs it; a missing or unparsable value falls back to WorkingFileAbsolutePaths.
            if (!Enum.TryParse(jObject["ProjectType"]?.Value<string>(), out ProjectType projectType))
                projectType = ProjectType.WorkingFileAbsolutePaths;

            var customProperties = new Dictionary<string, string>();
            // The file is read a second time and its values populate this instance directly. The
            // same project type is passed as both the current and the previous type.
            JsonConvert.PopulateObject(File.ReadAllText(filePath), this, JsonSettingsProvider.ConfigureProject(filePath, projectType, projectType, customProperties));
            // Post-deserialization hooks run on the biome tree, and then every active biome's map
            // is refreshed from its loaded settings.
            BiomeSettings.RootBiome.AfterDeserialization();
            foreach (Biome biome in BiomeSettings.RootBiome.GetActiveBiomes())
                biome.Map.Update(biome);

            // A saved export folder that does not exist on this machine is replaced with the
            // user's global UserExports path.
            if (!Directory.Exists(Export.ExportFolder))
                Export.ExportFolder = WorldCreator.User.GetGlobalFilePath("UserExports");
            
            // The camera looks along the saved direction. For example, position (0,10,0) with
            // direction (0,0,1) gives target (0,10,1), with +Y as up.
            WorldCreator.SceneView.Camera.Position = CameraPosition;
            WorldCreator.SceneView.Camera.SetTarget(CameraPosition + CameraDirection, Vector3.UnitY);

            // The original file or package path is recorded, not the temp project.json.
            WorldCreator.User.AddRecentProject(projectPath);
            ActionManager.Get.Clear();

            return true;
        }
        catch (Exception e)
        {
            Logger.Log("Loading project @ " + filePath + " failed", e, LogType.Error);
        }

        return false;
    }
    
    // Doesn't have file path
    public bool LoadFromText(string text)
    {
        // Works like Load, except that default serializer settings are used because there is no
        // file path to resolve references against. No recent-project entry is added.
        try
        {
            CloseProject();

            JsonConvert.PopulateObject(text, this, JsonSettingsProvider.GetDefaultSettings());
            BiomeSettings.RootBiome.AfterDeserialization();
            foreach (Biome biome in BiomeSettings.RootBiome.GetActiveBiomes())
                biome.Map.Update(biome);

            if (!Directory.Exists(Export.ExportFolder))
                Export.ExportFolder = WorldCreator.User.GetGlobalFilePath("UserExports");
            
            WorldCreator.SceneView.Camera.Position = CameraPosition;
            WorldCreator.SceneView.Camera.SetTarget(CameraPosition + CameraDirection, Vector3.UnitY);

            ActionManager.Get.Clear();

            return true;
        }
        catch (Exception e)
        {
            Logger.Log("Loading project from text failed", e, LogType.Error);
        }

        return false;
    }

    /// <summary>
    /// Reads the first four bytes and compares them, as a uint, against the signature that marks a
    /// file as a package; UnpackIfPackage and LoadProjectText open such files as zip archives.
    /// </summary>
    public bool IsPackage(string filePath)
    {
        FileStream fs = File.OpenRead(filePath);
        
        // Read the first four bytes.
        Span<byte> span = stackalloc byte[4];
        fs.Read(span);
        fs.Dispose();
        uint signature = BitConverter.ToUInt32(span);
        return signature == 0x04034b50;
    }

    /// <summary>
    /// For a plain file the whole text is returned. For a package, the content of the first entry
    /// whose name ends in ".json" (case-sensitive) is returned, or null if there is none.
    /// </summary>
    public string LoadProjectText(string filePath)
    {
        if (!IsPackage(filePath))
            return File.ReadAllText(filePath);

        using var zip = ZipFile.OpenRead(filePath);
        foreach (var entry in zip.Entries)
        {
            if (entry.FullName.EndsWith(".json"))
            {
                using Stream stream = entry.Open();
                using var reader = new StreamReader(stream);
                return reader.ReadToEnd();
            }
        }

        return null;
    }
    
    /// <summary>
    /// Wraps the biome as the root of a throwaway WCProperties and saves it as a package without
    /// touching recent projects, the project path or the title. Save still reads the scene camera
    /// into that temporary instance.
    /// </summary>
    public void SaveBiome(Biome biome, string filePath)
    {
        var prop = new WCProperties();
        prop.BiomeSettings.RootBiome = biome;
        prop.Save(filePath, ProjectType.Package, false);
    }

    /// <summary>
    /// Reads only the BiomeSettings.RootBiome subtree into a new Biome and names it after the file
    /// name without extension. There is no try/catch here, so parse or IO errors reach the caller.
    /// </summary>
    public Biome LoadBiome(string filePath)
    {
        string name = Path.GetFileNameWithoutExtension(filePath);
        filePath = UnpackIfPackage(filePath);

        var biome = new Biome();

        var json = File.ReadAllText(filePath);
        var jObject = JObject.Parse(json);
        string biomeJson = jObject[nameof(BiomeSettings)][nameof(BiomeSettings.RootBiome)]?.ToString();
        if (!Enum.TryParse(jObject[nameof(ProjectType)]?.Value<string>(), out ProjectType projectType))
            projectType = ProjectType.WorkingFileAbsolutePaths;

        var customProperties = new Dictionary<string, string>();
        JsonConvert.PopulateObject(biomeJson, biome, JsonSettingsProvider.ConfigureProject(filePath, projectType, projectType, customProperties));

        biome.Name = name;
        biome.AfterDeserialization();
        return biome;
    }

    /// <summary>
    /// Dispatches on projectType. The WorkingFile types write JSON text, Package writes a zip, and
    /// Folder writes JSON plus copied dependencies. Any other value writes nothing and leaves
    /// ProjectType changed.
    /// </summary>
    public void Save(string path, ProjectType projectType, bool updateUserSettings = true)
    {
        // The camera pose is captured before serialization so it ends up in the JSON.
        CameraPosition = WorldCreator.SceneView.Camera.Position;
        CameraDirection = WorldCreator.SceneView.Camera.Forward;

        // ProjectType is switched before serializing so the file records the new type. The old
        // type is still needed by ConfigureProject and is restored if saving fails.
        var oldProjectType = ProjectType;
        ProjectType = projectType;

        // Runs only after a successful write, and only when updateUserSettings is true, which
        // SaveBiome turns off.
        void UpdateUserSettings(string projectPath)
        {
            if (!updateUserSettings)
                return;
            WorldCreator.User.AddRecentProject(projectPath);
            WorldCreator.ProjectPath = projectPath;
            WorldCreator.UpdateTitle();
        }

        try
        {
            var customProperties = new Dictionary<string, string>();
            // customProperties is handed to the serializer settings. The package and folder
            // branches then read it as pairs of source file path (key) and destination name
            // (value).
            var serializeSettings = JsonSettingsProvider.ConfigureProject(path, projectType, oldProjectType, customProperties);

            string json = JsonConvert.SerializeObject(this, Formatting.Indented, serializeSettings);
            if (projectType == ProjectType.WorkingFileAbsolutePaths ||
                projectType == ProjectType.WorkingFileRelativePaths)
            {
                File.WriteAllText(path, json);
                UpdateUserSettings(path);
                return;
            }

            // The package is a zip holding project.json and one entry per customProperties pair,
            // each copied from its source file.
            if (projectType == ProjectType.Package)
            {
                using (var fs = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var archive = new ZipArchive(fs, ZipArchiveMode.Create))
                {
                    var entry = archive.CreateEntry("project.json", CompressionLevel.Optimal);
                    var stream = entry.Open();
                    var data = Encoding.UTF8.GetBytes(json);
                    stream.Write(data, 0, data.Length);
                    // The JSON entry stream is closed before the next entry is created, because a
                    // ZipArchive in Create mode allows only one open entry at a time.
                    stream.Close();

                    foreach (var file in customProperties)
                    {
                        using var customEntryStream =
                            archive.CreateEntry(file.Value, CompressionLevel.Optimal).Open();
                        using var fileStream = File.OpenRead(file.Key);
                        fileStream.CopyTo(customEntryStream);
                    }

                    UpdateUserSettings(path);
                    return;
                }
            }

            // For "C:/out/Proj/project.json", parentPath becomes "C:/out/Proj/", the JSON is
            // written there, and each dependency is copied to parentPath plus its relative name.
            if (projectType == ProjectType.Folder)
            {
                // path/ProjectName/project.json
                // path/ProjectName/dependencies/...
                var parentPath = Path.GetDirectoryName(path) + "/";
                Directory.CreateDirectory(parentPath);
                
                string newFilePath = parentPath + Path.GetFileName(path);
                using (var fs = new FileStream(newFilePath, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var streamWriter = new StreamWriter(fs))
                {
                    streamWriter.Write(json);

                    foreach (var file in customProperties)
                    {
                        // A failed copy is logged and skipped, so one missing dependency does not
                        // abort the save.
                        try
                        {
                            File.Copy(file.Key, parentPath + file.Value, true);
                        }
                        catch (Exception e)
                        {
                            Logger.Log($"Failed copying file '{file.Key}' to '{parentPath + file.Value}'", e,
                                LogType.Error);
                        }
                    }
                    
                    UpdateUserSettings(newFilePath);
                    return;
                }
                
            }
        }
        catch (Exception e)
        {
            Logger.Log("Failed saving project @ " + path, e, LogType.Error);
            WorldCreator.UIManager.Canvases[0]
                .ShowDialog(UIDialog.CreateOk(Strings.Message_SaveFailed, info =>
                {
                }));
            
            // Restore to old state
            ProjectType = oldProjectType;
        }
    }
    
    /// <summary>
    /// Records whether both command lists were recording, flushes them, and rebuilds the target
    /// folder from scratch. It then reads terrain min/max from the GPU, starts the heightmap,
    /// splatmap and colormap exports, writes terrain_info.xml, and finally restarts recording on
    /// either list that was recording before.
    /// </summary>
    public void ExportSyncFile(string path)
    {
        if (syncing)
            return;
        syncing = true;
        syncTime = 0;
        
        bool begun = WorldCreator.Generator.GeneratorData.CommandList.CommandBufferBegun;
        bool mainBegun = WorldCreator.Renderer.MainCommandList.CommandBufferBegun;
        WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Generator.GeneratorData.CommandList);
        WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Renderer.MainCommandList);
        
        try
        {
            // A missing folder makes Delete throw; that is logged as a warning and the export
            // continues.
            Directory.Delete(path, true);
        }
        catch (Exception e)
        {
            Logger.Log("Unable to remove directory", e, LogType.Warning);
        }
        
        Directory.CreateDirectory(path);
        Directory.CreateDirectory(path + "/Images");
        
        XmlDocument xmlDocument = new XmlDocument();
        xmlDocument.AppendChild(xmlDocument.CreateXmlDeclaration("1.0", null, null));
        
        // Root node
        XmlNode rootNode = xmlDocument.CreateElement("News");
        XmlAttribute xmlAttribute = xmlDocument.CreateAttribute("WritingDate");
        // WritingDate is a fixed literal, not the time of the export.
        xmlAttribute.Value = "08-05-2014 12:28:04";
        rootNode.Attributes?.Append(xmlAttribute);
        
        // Project info
        XmlNode settingsNode = xmlDocument.CreateElement("Project");
        XmlUtility.WriteString(xmlDocument, settingsNode, "Name", Path.GetFileNameWithoutExtension(WorldCreator.ProjectPath));
        
        rootNode.AppendChild(settingsNode);

        // A 1x1 staging texture with two float channels receives the generator's min (first
        // channel) and max (second channel) so the CPU can map and read them.
        var colorBufferMinMax = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new TextureDescription(1, 1, 1, 1, 1,
            PixelFormat.R32_G32_Float, TextureUsage.Staging, TextureType.Texture2D));
        var mainListBegun = WorldCreator.Renderer.MainCommandList.CommandBufferBegun;
        var target = WorldCreator.Generator.MinMaxTexture.Target;
        WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Generator.GeneratorData.CommandList, true, true); // Submit texture write command

        // Copies a single 1x1 region from the last mip level of the min/max texture into the
        // staging texture.
        WorldCreator.Generator.GeneratorData.CommandList.CopyTexture(target, 0, 0, 0, target.MipLevels - 1, 0, colorBufferMinMax, 0, 0, 0, 0, 0, 1, 1, 1, 1);
        WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Generator.GeneratorData.CommandList, mainListBegun, mainListBegun);
        
        var colorMap = WorldCreator.Renderer.Graphics.Map<float>(colorBufferMinMax, MapMode.Read);
        float min = colorMap[0];
        float max = colorMap[1];
        var heightScale = WorldCreator.Properties.TerrainBase.GetHeightScale();
        WorldCreator.Renderer.Graphics.Unmap(colorBufferMinMax);
        colorBufferMinMax.Dispose();

        XmlNode terrainNode = xmlDocument.CreateElement("Terrain");
        // Elevation is the midpoint of min and max times the height scale. For example, min 0.2,
        // max 0.6 and scale 1000 give 0.4 × 1000 = 400. VerticalOffset, MaximumHeight and
        // MinimumHeight are written unscaled.
        XmlUtility.WriteSingle(xmlDocument, terrainNode, "Elevation", (max + min) * 0.5f * heightScale);
        XmlUtility.WriteSingle(xmlDocument, terrainNode, "Rotation", 0);
        XmlUtility.WriteSingle(xmlDocument, terrainNode, "VerticalScale", heightScale);
        XmlUtility.WriteSingle(xmlDocument, terrainNode, "VerticalOffset", min);
        XmlUtility.WriteSingle(xmlDocument, terrainNode, "MaximumHeight", max);
        XmlUtility.WriteSingle(xmlDocument, terrainNode, "MinimumHeight", min);
        // The dimensions are cast to int, so any fractional part is truncated.
        XmlUtility.WriteInteger(xmlDocument, terrainNode, "ColumnCount", (int) WorldCreator.Properties.TerrainBase.TerrainWidth);
        XmlUtility.WriteInteger(xmlDocument, terrainNode, "RowCount",
            (int) WorldCreator.Properties.TerrainBase.TerrainHeight);
        XmlUtility.WriteInteger(xmlDocument, terrainNode, "TerrainResolutionX", (int)WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution().X);
        XmlUtility.WriteInteger(xmlDocument, terrainNode, "TerrainResolutionY",
            (int)WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution().Y);
        rootNode.AppendChild(terrainNode);

        // The heightmap is exported as normalised 16-bit little-endian raw data with a single
        // channel, flipped in Y and not transposed.
        var heightMapPipeline = new HeightmapExportPipeline();
        heightMapPipeline.Format = new ExportInfoRaw
        {
            Normalize = true,
            BitDepth = RawBitDepth.Int16,
            ByteOrder = RawByteOrder.LittleEndian,
            Channels = ExportChannels.R
        };
        heightMapPipeline.Transpose = false;
        heightMapPipeline.FlipY = true;
        heightMapPipeline.NamingConvention = "0_0_{1}.raw";
        
        var splatmapPipeline = new SplatmapExportPipeline();
        splatmapPipeline.Type = SplatmapType.Blend;
        splatmapPipeline.Format = new ExportInfoTarga();
        
        var colormapPipeline = new ColormapExportPipeline();
        colormapPipeline.Format = new ExportInfoPng();
        colormapPipeline.IncludeTextureData = false;

        // The sync icon is drawn after every UI frame until the deferred completion action
        // unsubscribes it.
        WorldCreator.OnAfterUIRender += DrawSyncIcon;
        var progressHandler = new ProgressHandler();
        // A single progress handler counts the items of all three pipelines, so OnAllItemsFinished
        // fires only once every item of every pipeline is done.
        progressHandler.StartProgress(heightMapPipeline.ExportItemCount + splatmapPipeline.ExportItemCount + colormapPipeline.ExportItemCount);
        progressHandler.OnAllItemsFinished += () =>
        {
            // Deferred so that disposal happens after the current frame's commands are flushed.
            // syncing is reset and the icon removed even when disposal throws.
            WorldCreator.DeferAction(() =>
            {
                // Wait for this frame to render and then dispose
                try
                {
                    WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Generator.GeneratorData.CommandList);
                    WorldCreator.Renderer.FlushCommandsAndWait(WorldCreator.Renderer.MainCommandList);
                    
                    heightMapPipeline?.Dispose();
                    splatmapPipeline?.Dispose();
                    colormapPipeline?.Dispose();
                }
                catch (Exception e)
                {
                    Logger.Log("Failed disposing file export", e, LogType.Error);
                }
                syncing = false;
                WorldCreator.OnAfterUIRender -= DrawSyncIcon;
            });
        };
        heightMapPipeline.Export(path, default, progressHandler, out _);
        splatmapPipeline.Export(path, default, progressHandler, out _);
        colormapPipeline.ExportSingle(path + "/Images/terrain_icon.png", default, progressHandler, out _);
        
        // Each splatmap item is one layer of up to four textures: layer i covers active textures
        // 4i to 4i+3. With 6 textures, layer 0 gets 4 and layer 1 gets min(6−4, 4) = 2. A layer
        // past the last texture gets a negative bound and writes no LayerTexture nodes.
        var activeTextureProperties = WorldCreator.Properties.BiomeSettings.GetActiveTextureProperties().ToArray();
        // One layer has 4 items
        var layersNode = xmlDocument.CreateElement("Layers");
        rootNode.AppendChild(layersNode);
        for (int i = 0; i < splatmapPipeline.ExportItemCount; i++)
        {
            string textureName = splatmapPipeline.GetFileName((uint)i);
            XmlNode currentLayerNode = xmlDocument.CreateElement("Layer");
            XmlUtility.WriteString(xmlDocument, currentLayerNode, "Name", textureName);

            int index = i * 4;
            // Loop over number of textures in current layer (max = 4)
            for (int textureIndex = 0; textureIndex < Math.Min(activeTextureProperties.Length - index, 4); textureIndex++)
            {
                var props = activeTextureProperties[index + textureIndex];
                
                XmlNode currentTextureNode = xmlDocument.CreateElement("LayerTexture");
                // The name uses the texture's global index, so file names are unique across
                // layers.
                string name = $"_layer_{index + textureIndex}";
                XmlUtility.WriteString(xmlDocument, currentTextureNode, "Name", name);

                // For image materials, each map is copied only when its path yields a non-null
                // extension; a null texture or path gives null, so that map is skipped.
                if (props.Item1.Settings.Textures.MaterialType == MaterialType.Textures)
                {
                    // Copy images to folder
                    var ext = Path.GetExtension(props.Item1.Settings.Textures?.AlbedoTexture?.Path);
                    if (ext != null)
                    {
                        string newTextureName = $"{name}_Image_Albedo{ext}";
                        props.Item1.Settings.Textures.AlbedoTexture!.Copy(path + "/Images/" + newTextureName);
                        
                        XmlUtility.WriteString(xmlDocument, currentTextureNode, "Albedo", newTextureName);
                    }

                    ext = Path.GetExtension(props.Item1.Settings.Textures?.NormalTexture?.Path);
                    if (ext != null)
                    {
                        string newTextureName = $"{name}_Image_Normal{ext}";
                        props.Item1.Settings.Textures.NormalTexture!.Copy(path + "/Images/" + newTextureName);
                        
                        XmlUtility.WriteString(xmlDocument, currentTextureNode, "Normal", newTextureName);
                    }
                        
                    ext = Path.GetExtension(props.Item1.Settings.Textures?.AOTexture?.Path);
                    if (ext != null)
                    {
                        string newTextureName = $"{name}_Image_Mask{ext}";
                        props.Item1.Settings.Textures.AOTexture!.Copy(path + "/Images/" + newTextureName);
                        
                        XmlUtility.WriteString(xmlDocument, currentTextureNode, "Mask", newTextureName);
                    }
                    
                    ext = Path.GetExtension(props.Item1.Settings.Textures?.DisplacementTexture?.Path);
                    if (ext != null)
                    {
                        string newTextureName = $"{name}_Image_Displacement{ext}";
                        props.Item1.Settings.Textures.DisplacementTexture!.Copy(path + "/Images/" + newTextureName);
                        
                        XmlUtility.WriteString(xmlDocument, currentTextureNode, "Displacement", newTextureName);
                    }
                    
                    ext = Path.GetExtension(props.Item1.Settings.Textures?.RoughnessTexture?.Path);
                    if (ext != null)
                    {
                        string newTextureName = $"{name}_Image_Roughness{ext}";
                        props.Item1.Settings.Textures.RoughnessTexture!.Copy(path + "/Images/" + newTextureName);
                        
                        XmlUtility.WriteString(xmlDocument, currentTextureNode, "Roughness", newTextureName);
                    }
                }
                else if (props.Item1.Settings.Textures.MaterialType == MaterialType.Substance)
                {
                    // Write substance file and preset
                    var ext = Path.GetExtension(props.Item1.Settings.Textures.SubstanceInfo?.Path);
                    string newTextureName = $"{name}_Substance{ext}";
                    
                    props.Item1.Settings.Textures?.SubstanceInfo?.Copy(path + "/Images/" + newTextureName);
                    XmlUtility.WriteString(xmlDocument, currentTextureNode, "SubstancePath", newTextureName);
                    
                    // Get save data
                    var saveData = props.Item1.Settings.Textures?.SubstanceInfo?.Package?.GetInstances()?.FirstOrDefault()?.SavePreset();
                    // Export base64 data
                    if (saveData != null)
                    {
                        saveData = Convert.ToBase64String(Encoding.UTF8.GetBytes(saveData));
                        XmlUtility.WriteString(xmlDocument, currentTextureNode, "InputProperty", saveData);
                    }
                }
                
                // The uniform UV scale fills both axes and the offset is always zero. Glossiness
                // is the inverse of roughness, so roughness 0.3 becomes 0.7.
                XmlUtility.WriteVector2(xmlDocument, currentTextureNode, "Scaling", new Vector2(props.Item1.Settings.UvScale));
                XmlUtility.WriteVector2(xmlDocument, currentTextureNode, "Offset", new Vector2(0));
                XmlUtility.WriteSingle(xmlDocument, currentTextureNode, "Metalness", props.Item1.Settings.Metalness);
                XmlUtility.WriteSingle(xmlDocument, currentTextureNode, "Glossiness", 1 - props.Item1.Settings.Roughness);
                XmlUtility.WriteColor(xmlDocument, currentTextureNode, "Color", props.Item1.Settings.Color);
                
                currentLayerNode.AppendChild(currentTextureNode);
            }

            layersNode.AppendChild(currentLayerNode);
        }

        // The root is appended last, after the declaration, so the saved document has exactly one
        // root element.
        xmlDocument.AppendChild(rootNode);
        xmlDocument.Save(path + "/terrain_info.xml");

        // Recording is restarted only on a list that was recording at the start and is no longer
        // recording, so the caller finds each command list in the state it left.
        if (begun && !WorldCreator.Generator.GeneratorData.CommandList.CommandBufferBegun)
            WorldCreator.Generator.GeneratorData.CommandList.Begin();
        
        if (mainBegun && !WorldCreator.Renderer.MainCommandList.CommandBufferBegun)
            WorldCreator.Renderer.MainCommandList.Begin();
    }
    
    /// <summary>
    /// Clears the wc temp folder located in <see cref="Path.GetTempPath"/>
    /// </summary>
    /// <param name="subFolder">The optional sub folder located in the wc temp folder to clear</param>
    public void ClearTempFiles(string subFolder = "")
    {
        // An empty subFolder deletes the whole worldcreator temp folder. Failures are logged and
        // never thrown.
        try
        {
            string tempPath = Path.GetTempPath() + "worldcreator/" + subFolder;
            if(Directory.Exists(tempPath))
                Directory.Delete(tempPath, true);
        }
        catch (Exception e)
        {
            Logger.Log("Failed to clear temp files", e, LogType.Error);
        }
    }

    /// <summary>
    /// For a package, the ActivePackage temp folder is wiped and the archive is extracted there,
    /// overwriting existing files. The top-level project.json path is returned, or null with an
    /// error log when there is none. Non-package paths are returned unchanged.
    /// </summary>
    private string UnpackIfPackage(string path)
    {
        if (!IsPackage(path))
            return path;
        ClearTempFiles("ActivePackage");

        var tempPath = Path.GetTempPath() + "worldcreator/ActivePackage/";
        Directory.CreateDirectory(tempPath);

        ZipFile.ExtractToDirectory(path, tempPath, true);
        var files = Directory.GetFiles(tempPath, "project.json");
        if (files.Length > 0)
            return files[0];
        Logger.Log("No project.json found", LogType.Error);
        return null;
    }
    
    private void DrawSyncIcon(SKCanvas obj)
    {
        // Alpha ramps from 0 to 128 as syncTime goes from 0 to 2. It uses the value from before
        // this frame's increment.
        using var syncPaint = new SKPaint
        {
            Color = new SKColor(255, 255, 255, (byte)(128 * FloatExtensions.Min(syncTime * 0.5f, 1f))),
            IsAntialias = true
        };
        var access = UIContent.GetIcon("Synchronization");

        // The canvas state is saved here and restored after drawing, so the matrix set for the
        // icon does not affect later UI drawing.
        obj.Save();
        
        // syncTime grows by five per second of frame time; it is used directly as the rotation
        // angle, in radians.
        syncTime += WorldCreator.DeltaTime * 5;
        // The path is shifted by half a unit and scaled by 75, then rotated, so a path drawn in a
        // unit square spins about its centre. The result is placed 50 pixels in from the left edge
        // and 50 up from the bottom of the clip bounds.
        var matrix = SKMatrix.CreateTranslation(-0.5f, -0.5f);
        matrix = matrix.PostConcat(SKMatrix.CreateScale(75, 75));
        matrix = matrix.PostConcat(SKMatrix.CreateRotation(syncTime)); 
        matrix = matrix.PostConcat(SKMatrix.CreateTranslation(obj.DeviceClipBounds.Left + 50, obj.DeviceClipBounds.Bottom - 50));
        obj.SetMatrix(matrix);
        obj.DrawPath(access, syncPaint);
        
        obj.Restore();
    }
}
