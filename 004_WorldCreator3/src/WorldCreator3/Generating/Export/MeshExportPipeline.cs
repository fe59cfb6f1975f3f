/*
 * Turns the final height map into a grid mesh and writes it with Assimp. WriteMesh first records
 * GPU work on the main command list. When colours are wanted, the colour-map conversion renders
 * into a texture the height map's size, and that texture and the height map are each copied into
 * staging textures. A background task then maps them, builds one vertex per cell of the export
 * area with optional texcoords, colours and normals, joins neighbours into quads, averages normals
 * over faces and exports the scene, reporting through one progress item. WriteMesh returns before
 * the task ends, so the file appears later and error is left empty.
 */
using Veldrid;
using WorldCreator3.Util.Extensions;
using System;
using System.Threading;
using Assimp;
using Assimp.Configs;
using Assimp.Unmanaged;
using WorldCreator;
using System.IO;
using System.Threading.Tasks;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using Newtonsoft.Json;
using Settings.Indexing;
using SettingsControls;

namespace WorldCreator3.Generating.Export;

[Name("Mesh")]
internal class MeshExportPipeline : ExportConvertPipeline<MeshExportPipeline.MeshConstants>
{
    /// <summary>
    /// Each access reads the shared WorldCreator state at the moment of the call; nothing is cached
    /// here.
    /// </summary>
    private static TerrainBase TerrainBase => WorldCreator.Properties.TerrainBase;
    private static BiomeSettings BiomeSettings => WorldCreator.Properties.BiomeSettings;
    private static Generator Generator => WorldCreator.Generator;
    private static Render.Renderer Renderer => WorldCreator.Renderer;

    /// <summary>
    /// Uses the colour map's resource layout elements, so the colour resources from
    /// ColormapExportPipeline can be bound to this pipeline's conversion pass.
    /// </summary>
    public MeshExportPipeline() : base("Mesh", false, ColormapExportPipeline.ColorElements)
    {
    }

    [JsonIgnore]
    public bool FlipX { get; set; }

    [JsonIgnore]
    public bool FlipY { get; set; }

    [IndexAttribute(1)]
    [MemberNameControl("Triangulate", PropertyChangedType.Nothing)]
    public bool Triangulate { get; set; }

    [IndexAttribute(1)]
    [MemberNameControl("Clockwise", PropertyChangedType.Nothing)]
    public bool Clockwise { get; set; }

    [MemberNameControl("Normalize", PropertyChangedType.Nothing)]
    [IndexAttribute(1)]
    public bool Normalize { get; set; }

    [IndexAttribute(1)]
    [MemberNameControl("IncludeTexcoords", PropertyChangedType.Nothing)]
    public bool IncludeTexcoords { get; set; }

    [IndexAttribute(1)]
    [MemberNameControl("IncludeNormals", PropertyChangedType.Nothing)]
    public bool IncludeNormals { get; set; }

    [IndexAttribute(1)]
    [MemberNameControl("IncludeTangents", PropertyChangedType.Nothing)]
    public bool IncludeTangents { get; set; }

    /// <summary>
    /// Unlike the other options, a change here is reported as ExportPreviewChanged, since colours
    /// also bring the satellite map into the export (see UsesMapData).
    /// </summary>
    [IndexAttribute(1)]
    [MemberNameControl("IncludeColors", PropertyChangedType.ExportPreviewChanged)]
    public bool IncludeColors { get; set; }
    public override int ExportItemCount => 1;

    /// <summary>
    /// True when the elevation map is used, or when colours are on and the satellite map is used.
    /// </summary>
    public override bool UsesMapData()
    {
        if (IncludeColors && BiomeSettings.IsSatelliteMapUsed())
            return true;
        return BiomeSettings.IsElevationMapUsed();
    }

    /// <summary>
    /// The conversion shader only receives the weightmap's layer count; exportSingle plays no part.
    /// </summary>
    protected override void UpdateConstants(bool exportSingle)
    {
        constantBuffer.Data.Pipeline.ArrayLayers = Generator.Weightmap.Target.ArrayLayers;
    }

    /// <summary>
    /// Elevation must be granted first; the satellite request is only made when colours are
    /// included, and refusal of either cancels the export.
    /// </summary>
    public override bool RequestExport()
    {
        if (!BiomeSettings.RequestElevationExport()) return false;
        return !IncludeColors || BiomeSettings.RequestSatelliteExport();
    }

    /// <summary>
    /// The vertex colours: the colour map at the height map's size.
    /// </summary>
    public override void GetExportInfo(out uint width, out uint height, out PixelFormat outputFormat, out uint layers, out ResourceSet additionalResourceSet)
    {
        width = Generator.FinalHeightMap.Width;
        height = Generator.FinalHeightMap.Height;
        outputFormat = PixelFormat.R8_G8_B8_A8_UNorm;
        layers = 1;
        // The extra set holds the colour map's inputs; the output is sized to the height map so
        // colour and height texels share indices.
        additionalResourceSet = CreateAdditionalSet(ColormapExportPipeline.ColorResources());
    }

    public override bool IsPreviewLinear() => false;

    public override bool WritesMesh => true;

    public override string ToString()
        => StringID.X061H3DLU5BDD80SHIL_UNIT;

    /// <summary>
    /// Runs the GPU steps synchronously, then starts the mesh building and file writing on a task
    /// and returns without waiting for it.
    /// </summary>
    public override unsafe void WriteMesh(string path, CancellationToken cancelToken, ProgressHandler progressHandler, out string error)
    {
        error = "";
        Texture heightMap = Generator.FinalHeightMap;
        GraphicsDevice graphics = Renderer.Graphics;

        CommandList cl = Renderer.MainCommandList;

        // If the caller already began the list, its pending work is submitted first so it doesn't
        // mix with the copies below; otherwise this method begins the list and ends it again
        // before the task starts.
        bool alreadyBegan = cl.CommandBufferBegun;
        if(alreadyBegan)
            Renderer.FlushCommandsAndWait(cl);
        else
            cl.Begin();

        Texture colorStaging = null;
        MappedResource mappedColors = new MappedResource();
        // Initialize prepares the convert pipelines that pipelines[pixelFormat] is read from.
        // texture and textureSet are disposed when this block ends, after the copy into
        // colorStaging has been flushed.
        if(IncludeColors)
        {
            //Prepare
            Initialize();

            //Color export resources
            GetExportInfo(out uint width, out uint height, out PixelFormat pixelFormat, out uint arrayLayers, out ResourceSet resourceSet);
            using Texture texture = graphics.ResourceFactory.CreateTexture(new TextureDescription(width, height, 1, 1, arrayLayers, pixelFormat, TextureUsage.Sampled | TextureUsage.Storage, Veldrid.TextureType.Texture2D));
            using ResourceSet textureSet = graphics.ResourceFactory.CreateResourceSet(new ResourceSetDescription(pipelines[pixelFormat].Description.ResourceLayouts[0], texture, Generator.MinMaxTexture, constantBuffer.DeviceBuffer));

            // Flushing before and after Convert makes the conversion run on its own and complete
            // before its output is copied.
            Renderer.FlushCommandsAndWait(cl);
            Convert(textureSet, resourceSet, pixelFormat, 0, width, height);
            Renderer.FlushCommandsAndWait(cl, true);

            //Copy
            colorStaging = graphics.ResourceFactory.CreateTexture(new TextureDescription(width, height, 1, 1, texture.ArrayLayers, texture.Format, TextureUsage.Staging, Veldrid.TextureType.Texture2D));
            cl.CopyTexture(texture, 0, 0, 0, 0, 0, colorStaging, 0, 0, 0, 0, 0, width, height, 1, texture.ArrayLayers);
            Renderer.FlushCommandsAndWait(cl);
            // colorStaging stays mapped after this method returns; the background task reads it,
            // then unmaps and disposes it.
            mappedColors = graphics.Map(colorStaging, MapMode.Read);
        }

        //Height export resources
        Texture resultTexture = graphics.ResourceFactory.CreateTexture(new TextureDescription(heightMap.Width, heightMap.Height, 1, 1, heightMap.ArrayLayers, heightMap.Format, TextureUsage.Staging, Veldrid.TextureType.Texture2D));

        // Every layer of the whole height map is copied; the export area is cut out later on the
        // CPU.
        cl.CopyTexture(heightMap, 0, 0, 0, 0, 0, resultTexture, 0, 0, 0, 0, 0, heightMap.Width, heightMap.Height, 1, heightMap.ArrayLayers);
        Renderer.FlushCommandsAndWait(cl);

        if(!alreadyBegan)
            cl.End();

        // The item is taken on the calling thread, before the task starts, so items are handed out
        // in call order.
        IProgressItem progressItem = progressHandler.GetNextItem();
        // Format supplies the Assimp export ID and the file format that decides the glTF texcoord
        // case below.
        IMeshExportInfo exportInfo = (IMeshExportInfo)Format;
        Task.Factory.StartNew(() =>
        {
            using AssimpContext context = new AssimpContext();
            context.SetConfig(new MultithreadingConfig(-1));
            context.SetConfig(new FavorSpeedConfig(true));
            Assimp.Scene scene;
            {
                // One scene with a root node, one material and one mesh; the mesh uses material 0
                // and the root node refers to mesh 0.
                scene = new Assimp.Scene();
                scene.RootNode = new Node(StringID.X061EDHB4FN0LZAAUC3G_UNIT);
                scene.Materials.Add(new Material() { Name = StringID.X061QZMP8JQAGM8D17T4_UNIT, ColorAmbient = new Color4D(0, 0, 0, 0) });

                //Mesh
                Assimp.Mesh mesh = new Assimp.Mesh(StringID.X061VT128DR0DDXZ1SMI_UNIT, PrimitiveType.Polygon);
                mesh.MaterialIndex = 0;

                // Two UV components per vertex, so the third component of each texcoord added
                // below is unused.
                if(IncludeTexcoords)
                    mesh.UVComponentCount[0] = 2;

                //Size
                Rectangle exportArea = GetExportArea(heightMap.Width, heightMap.Height);

                int width = exportArea.Width;
                int height = exportArea.Height;

                //Pointers
                float p = 0;
                // The vertex pass takes half of the progress range, 0.5/height per row.
                float progressStep = 0.5f / height;

                var texcoords = mesh.TextureCoordinateChannels[0];
                var colors = mesh.VertexColorChannels[0];

                //Heightmap
                MappedResource heightMapPointer = graphics.Map(resultTexture, MapMode.Read);
                // Example: a 513 × 257 area gives scale 1/512, so x runs from 0 to 1 along the
                // longer side; without Normalize scale is 2 and that side spans 1024 units.
                // Heights are multiplied by the same scale, keeping proportions.
                float scale = 1 / ((float)IntExtensions.Max(exportArea.Width, exportArea.Height) - 1);
                if (!Normalize)
                    scale *= 1024f;
                // Turns raw height samples into world height, including the factor for the
                // terrain's precision setting.
                float heightScale = TerrainBase.GetHeightScale() * TerrainBase.PrecisionToFactor(TerrainBase.Precision);
                // Heights are read as 32-bit floats, one per texel, indexed row by row with the
                // full height map's width.
                float* heights = (float*)heightMapPointer.Data.ToPointer();

                //Color
                uint* colorMapPointer = (uint*)0;
                // A null pointer stands for no colour data; the vertex loop tests the pointer
                // instead of IncludeColors.
                if (IncludeColors)
                    colorMapPointer = (uint*)mappedColors.Data.ToPointer();

                for (int y = 0; y < height; y++)
                {
                    // On cancel the vertex pass stops early; the triangle pass checks the token
                    // again and returns before any file is written.
                    if (cancelToken.IsCancellationRequested)
                        break;

                    progressItem.SetProgress(p);

                    for (int x = 0; x < width; x++)
                    {
                        //Position
                        int index = (y + exportArea.Y) * (int)heightMap.Width + x + exportArea.X;
                        // Grid position in x and z with height as y, all scaled by the same
                        // factor.
                        Vector3D vector = new Vector3D(x, heights[index] * heightScale, y) * scale;
                        mesh.Vertices.Add(vector);

                        //Texcoords
                        if (IncludeTexcoords)
                        {
                            // u follows x and v follows y, as the vertices do; for glTF 2, v is
                            // flipped to 1 - y/(height-1).
                            if (exportInfo.FileFormat != MeshExportFormat.Gltf2)
                            {
                                texcoords.Add(new Vector3D((float)x / (width - 1), (float)y / (height - 1), 0));
                            }
                            else
                            {
                                texcoords.Add(new Vector3D((float)x / (width - 1), 1 - (float)y / (height - 1), 0));
                            }
                        }

                        //Color
                        if (colorMapPointer != (uint*)0)
                        {
                            // The colour texture has the height map's size, so the height's index
                            // picks the same cell.
                            uint color = colorMapPointer[index];
                            // Low byte is red, then green, then blue; the alpha byte is dropped
                            // and the colour is opaque.
                            colors.Add(new SkiaSharp.SKColor((byte)(color & 0xFF), (byte)((color >> 8) & 0xFF), (byte)((color >> 16) & 0xFF)).ToColor4D());
                        }

                        //Normals
                        if (IncludeNormals)
                        {
                            // Central differences: left/right and front/back neighbours, clamped
                            // at the edges of the whole height map rather than the export area, so
                            // vertices on the area's border still use cells just outside it.
                            float rl = heights[(y + exportArea.Y) * heightMap.Width + IntExtensions.Max(x + exportArea.X - 1, 0)];
                            float rr = heights[(y + exportArea.Y) * heightMap.Width + IntExtensions.Min(x + exportArea.X + 1, (int)heightMap.Width - 1)];
                            float rf = heights[IntExtensions.Max(y + exportArea.Y - 1, 0) * heightMap.Width + (x + exportArea.X)];
                            float rb = heights[IntExtensions.Min(y + exportArea.Y + 1, (int)heightMap.Height - 1) * heightMap.Width + (x + exportArea.X)];

                            // The raw differences span two cells; putting 2/heightScale in y
                            // equals scaling the differences by heightScale over a run of 2. A
                            // flat cell gives (0, 2/heightScale, 0), which normalises to (0, 1,
                            // 0).
                            Vector3D normal = new Vector3D(rl - rr, 1 / heightScale * 2, rf - rb);
                            normal.Normalize();

                            mesh.Normals.Add(normal);
                        }
                    }

                    p += progressStep;
                }

                // Both staging textures are unmapped and released once the vertex pass ends,
                // cancelled or not; later passes use only mesh data.
                if (IncludeColors)
                {
                    graphics.Unmap(colorStaging);
                    colorStaging?.Dispose();
                }

                graphics.Unmap(resultTexture);
                resultTexture.Dispose();

                //Triangles
                if (IncludeNormals)
                    progressStep = 0.2f / (height - 1);
                else
                    progressStep = 0.4f / (height - 1);

                // Triangles take 0.4 of the progress range, or 0.2 when smoothing takes another
                // 0.2, so both paths reach 0.9 before Finish sets 1.
                for (int y = 0; y < height - 1; y++)
                {
                    if (cancelToken.IsCancellationRequested)
                    {
                        // Cancelling here finishes the item and returns without writing a file.
                        progressItem.Finish();
                        return;
                    }

                    progressItem.SetProgress(p);

                    if (Clockwise)
                    {
                        for (int x = 0; x < width - 1; x++)
                        {
                            // Vertices are packed per export row, so rows are exportArea.Width
                            // apart. Example with width 4: cell (0,0) gives index 0 and index2 4,
                            // so the clockwise quad is 0,1,5,4 and the other winding 0,4,5,1.
                            int index = y * exportArea.Width + x;
                            int index2 = (y + 1) * exportArea.Width + x;
                            mesh.Faces.Add(new Face(new int[] { index, index + 1, index2 + 1, index2 }));
                        }
                    }
                    else
                    {
                        for (int x = 0; x < width - 1; x++)
                        {
                            int index = y * exportArea.Width + x;
                            int index2 = (y + 1) * exportArea.Width + x;
                            mesh.Faces.Add(new Face(new int[] { index, index2, index2 + 1, index + 1 }));
                        }
                    }

                    p += progressStep;
                }

                //Normal smoothing
                if (IncludeNormals)
                {
                    // One zeroed accumulator per vertex.
                    Vector3D[] normals = new Vector3D[mesh.Normals.Count];
                    progressStep = 0.2f / mesh.Faces.Count;

                    for (int fg = 0; fg < mesh.Faces.Count; fg++)
                    {
                        if (cancelToken.IsCancellationRequested)
                        {
                            progressItem.Finish();
                            return;
                        }

                        Face face = mesh.Faces[fg];
                        for (int ind = 0; ind < face.Indices.Count; ind++)
                        {
                            int i = face.Indices[ind];
                            // Each corner adds its own normal plus those of the corners before and
                            // after it in the face, so an interior vertex shared by four quads
                            // sums twelve normals.
                            normals[i] += mesh.Normals[face.Indices[IntExtensions.Wrap(ind - 1, 0, face.Indices.Count)]];
                            normals[i] += mesh.Normals[i];
                            normals[i] += mesh.Normals[face.Indices[IntExtensions.Wrap(ind + 1, 0, face.Indices.Count)]];
                        }

                        progressItem.SetProgress(p += progressStep);
                    }

                    // Normalising the sums yields the smoothed normals, which replace the
                    // per-vertex ones in place.
                    for (int i = 0; i < normals.Length; i++)
                    {
                        Vector3D n = normals[i];
                        n.Normalize();
                        mesh.Normals[i] = n;
                    }
                }
                scene.Meshes.Add(mesh);
                scene.RootNode.MeshIndices.Add(0);
            }

            string fullPath = Path.GetFullPath(path);

            // Tangents and triangulation are left to Assimp's post-processing on export; without
            // Triangulate the quads are written as polygons.
            var processSteps = PostProcessSteps.None;
            if (IncludeTangents)
            {
                processSteps |= PostProcessSteps.CalculateTangentSpace;
            }

            if (Triangulate)
            {
                processSteps |= PostProcessSteps.Triangulate;
            }

            var success = context.ExportFile(scene, fullPath, exportInfo.ExportID, processSteps);

            if (!success)
            {
                // On failure the path and Assimp's last error string go to the log; nothing is
                // reported back to the caller.
                Util.Logger.Log(StringID.X0642J4ALTD01LBB8DYP_UNIT + fullPath + StringID.X0642XH7B7V01JY1W4US_UNIT + Assimp.Unmanaged.AssimpLibrary.Instance.GetErrorString(), Util.LogType.Error);
            }

            // Finish runs whether or not the export succeeded, so ProgressHandler counts this item
            // as done either way.
            progressItem.Finish();
        });
    }

    /// <summary>
    /// Constant data for the conversion shader; UpdateConstants fills ArrayLayers.
    /// </summary>
    internal struct MeshConstants
    {
        public uint ArrayLayers;
    }
}
