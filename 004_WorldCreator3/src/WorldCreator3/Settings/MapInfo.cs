using System;
using System.Collections.Generic;
using System.Numerics;
using SortableList;
using Newtonsoft.Json;
using SeamlessProcessing;
using SkiaSharp;
using Tuning;
using Veldrid;
using WorldCreator3.Core.Types;
using WorldCreator3.Generating.Texturing;
using WorldCreator3.Map;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.CoordinateControls;
using WorldCreator3.Util.Extensions;

#region

#endregion

namespace WorldCreator3.Settings
{
    /// <summary>
    /// Streams height and satellite map tiles for a normalized area, and turns the satellite tiles
    /// into the preview texture and its Skia thumbnail.
    /// </summary>
    public class MapInfo : IDisposable
    {
        public enum MapType
        {
            Height,
            Satellite,
        }

        public enum MapPreviewType
        {
            Continuous,
            MovementFinished,
            RightClick
        }

        private IStreamArea heightArea, satelliteArea;
        private readonly List<ITile> tileNodes = new List<ITile>();
        private SKImage lastImage;
        private bool initialized;
        private Biome biome;
        private readonly TemplatedSeamlessBlendPipeline tileableTemplate = new TemplatedSeamlessBlendPipeline(null);
        private Texture satelliteTexture; //This one is the view of the full terrain map
        private SKPaint bitmapPaint, borderPaint;
        private SKPictureRecorder recorder;
        private Texture satelliteTextureStaging; //This one is the map being generated

        /// <summary>
        ///     This position is normalized between 0-1 of the map
        //      0 width (X) and height (Y) means top left of the terrain.
        //      1 width (X) and height (Y) means bottom right of the terrain.
        /// </summary>
        [CoordinateControl("Position")]
        public Vector2 Position { get; set; }
        
        /// <summary>
        /// Zoom level
        /// </summary>
        [RangeSliderControl(0f, 20f, false, "Zoom", PropertyChangedType.Nothing)]
        public float Zoom { get; set; } = 0f;
        
        /// <summary>
        /// Height scale of the map, from 2.5mm to 10m of maximum height scale.
        /// </summary>
        [RangeSliderControl(0.0025f, 10f, false, "HeightScale", PropertyChangedType.BaseShapeChanged)]
        public float HeightScale { get; set; } = 1f;
        
        [SortableList("Type", PropertyChangedType.Nothing, true)]
        public MapType Type { get; set; } = MapType.Satellite;
        
        [SortableList("PreviewType", PropertyChangedType.Nothing, true)]
        public MapPreviewType PreviewType { get; set; } = MapPreviewType.RightClick;

        [JsonIgnore]
        public Texture SatelliteTexture => satelliteTexture;
        
        /// <summary>
        /// Gets the satellite texture image as a SKBitmap.
        /// </summary>
        [JsonIgnore]
        public SKBitmap SkiaSatelliteImage { get; private set; }
        
        /// <summary>
        /// Runs only once. Later calls, even with a different biome, change nothing, and the
        /// streaming handlers keep the first biome.
        /// </summary>
        public void Initialize(Biome b)
        {
            if (initialized)
                return;
            
            biome = b;
            initialized = true;

            heightArea = WorldCreator.SceneView.HeightmapBrowser.CreateStreamArea();
            satelliteArea = WorldCreator.SceneView.SatelliteMapBrowser.CreateStreamArea();

            heightArea.OnStreamingFinished += (area) => { b.CustomBaseShape.UpdateHeightTexture(b); };
            satelliteArea.OnStreamingFinished += (area) => { UpdateSatelliteTexture(); };
        }

        public void RefreshColorMap()
        {
            UpdateSatelliteTexture();
        }

        /// <summary>
        /// Returns a square in normalized map space, centered on Position with a side of 1/2^Zoom.
        /// Near the edges the square extends past 0..1, because only the center is clamped. This
        /// also writes the clamped Position back.
        /// </summary>
        public RectF GetTargetArea(ITerrainBrowser browser, RectF targetBounds, out float resAdaptedZoom)
        {
            // Example: Zoom 2 gives 4 tiles across, so the area side is 0.25.
            float zoom = MathF.Pow(2, Zoom); //The amount of tiles we need to fetch either horizontal or vertical (usually horizontal)
            float zoomPercentage = 1 / zoom; //The percentage we need to zoom in

            //Clamp between 0, 1
            Position = Vector2.Clamp(Position, Vector2.Zero, Vector2.One);

            //Define area
            RectF targetArea = new RectF(Position.X - zoomPercentage / 2, Position.Y - zoomPercentage / 2, zoomPercentage, zoomPercentage);

            //Adapt Zoom
            resAdaptedZoom = MathF.Max(Zoom + MathF.Log2(MathF.Max(targetBounds.Width, targetBounds.Height) / browser.TileSize), 0);
            // Example: Zoom 1, 1024 px target, TileSize 256 gives 1 + log2(4) = 3. The result is
            // never below 0.
            return targetArea;
        }

        public void Update(Biome b)
        {
            Initialize(b);
            
            //Height
            int subdivision = -1;
            // The subdivision stays -1 (no height streaming) unless the base shape gives 0 or
            // more.
            if (b.CustomBaseShape.Subdivision > subdivision)
                subdivision = b.CustomBaseShape.Subdivision;

            bool satellite = false;
            
            if (b.IsSatelliteMapUsed())
                satellite = true;

            if (subdivision >= 0)
            {
                // Example: subdivision 10 gives a 1024 px square.
                int res = 1 << subdivision;
                RectF targetArea = GetTargetArea(WorldCreator.SceneView.HeightmapBrowser, new RectF(0, 0, res, res), out float adaptedZoom);

                heightArea.Update(targetArea, adaptedZoom);
            }

            //Satellite map
            if (satellite)
            {
                var browser = WorldCreator.SceneView.SatelliteMapBrowser;
                var texRes = WorldCreator.Properties.TerrainBase.GetSatMapResolution();

                RectF targetArea = GetTargetArea(browser, new RectF(0, 0, texRes.X, texRes.Y), out float adaptedZoom);
                
                //Is the resolution changed in the meantime?
                if (satelliteArea.Area != targetArea)
                {
                    // The target area depends only on Position and Zoom. When it differs from the
                    // streamed area, full satellite resolution is switched off, and the area and
                    // zoom are recomputed at the resulting resolution.
                    WorldCreator.Properties.TerrainBase.FullSatelliteResolution = false;
                    texRes = WorldCreator.Properties.TerrainBase.GetSatMapResolution();
                    targetArea = GetTargetArea(browser, new RectF(0, 0, texRes.X, texRes.Y), out adaptedZoom);
                }
                    
                WorldCreator.Generator.UpdateSatelliteMap();
                satelliteArea.Update(targetArea, adaptedZoom);
            }
        }

        /// <summary>
        /// Starts full resolution height export when needed
        /// </summary>
        public bool RequestHeightExport(Biome b)
        {
            // Returns true when there is nothing to export, that is when the map is unused or the
            // subdivision is negative.
            if (b.CustomBaseShape.UseMap && b.CustomBaseShape.Subdivision >= 0)
            {
                int res = 1 << b.CustomBaseShape.Subdivision;
                RectF targetArea = GetTargetArea(WorldCreator.SceneView.HeightmapBrowser, new RectF(0, 0, res, res), out float adaptedZoom);

                return heightArea.RequestExport(targetArea, adaptedZoom);
            }

            return true;
        }
        
        /// <summary>
        /// Starts full satellite resolution export when needed
        /// </summary>
        public bool RequestSatelliteExport()
        {
            // Export uses the final terrain resolution, not the preview satellite resolution, so
            // the adapted zoom can be higher than during preview.
            var texRes = WorldCreator.Properties.TerrainBase.GetFinalTerrainResolution();

            RectF targetArea = GetTargetArea(WorldCreator.SceneView.SatelliteMapBrowser, new RectF(0, 0, texRes.X, texRes.Y), out float adaptedZoom);
            return satelliteArea.RequestExport(targetArea, adaptedZoom);
        }

        /// <summary>
        /// Updates the satellite texture from the input (GPU)
        /// </summary>
        /// <param name="cl"></param>
        /// <param name="texture"></param>
        /// <param name="img"></param>
        public void UpdateSatelliteTexture(CommandList cl, Texture texture, SKBitmap img)
        {
            // The texture is recreated only on a size change. It copies the source format, so the
            // copy below matches.
            if (satelliteTexture == null || satelliteTexture.Width != texture.Width || satelliteTexture.Height != texture.Height)
            {
                WorldCreator.Renderer.FlushCommandsAndWait(null); 
                
                satelliteTexture?.Dispose();
                satelliteTexture = WorldCreator.Renderer.Graphics.ResourceFactory.CreateTexture(new TextureDescription(texture.Width, texture.Height, 1, 1, 1,
                    texture.Format, TextureUsage.Storage | TextureUsage.Sampled, TextureType.Texture2D));
            }

            // Takes ownership of img, and the previous bitmap is disposed.
            SkiaSatelliteImage?.Dispose();
            SkiaSatelliteImage = img;

            //Copy the terrain texture
            cl.CopyTexture(texture, satelliteTexture);
            
            //Apply Tileable Texture
            tileableTemplate.OperationX = WorldCreator.Properties.TerrainBase.SeamlessOperationX;
            tileableTemplate.OperationZ = WorldCreator.Properties.TerrainBase.SeamlessOperationZ;
            tileableTemplate.BlendX = WorldCreator.Properties.TerrainBase.SeamlessXBlendSize;
            tileableTemplate.BlendZ = WorldCreator.Properties.TerrainBase.SeamlessZBlendSize;
            tileableTemplate.TileX = WorldCreator.Properties.TerrainBase.SeamlessX;
            tileableTemplate.TileZ = WorldCreator.Properties.TerrainBase.SeamlessZ;
            // The seamless settings are re-read on every call, so the tiling blend always follows
            // the current terrain settings. It renders against the final height map.
            tileableTemplate.Render(cl, satelliteTexture, WorldCreator.Generator.FinalHeightMap);
        }
        
        /// <summary>
        /// Draws a set of terrain tiles to the output canvas.
        /// </summary>
        /// <param name="tileNodes">A list of tiles.</param>
        /// <param name="sourceBounds">The source tile bounds.</param>
        /// <param name="targetBounds">The desired drawing bounds.</param>
        /// <param name="canvas">The canvas to draw on.</param>
        /// <param name="tileDataFunc">The function retrieving the image from the tile.</param>
        /// <param name="drawBorder">True when we want to render the borders as well.</param>
        public void DrawToCanvas(List<ITile> tileNodes, RectF sourceBounds, RectF targetBounds, 
            SKCanvas canvas, Func<ITile, SKBitmap> tileDataFunc, bool drawBorder = false)
        {
            foreach (ITile tileNode in tileNodes)
            {
                RectF drawBounds = tileNode.Area;

                // Maps the tile from source space into target pixels. Example: tile X 0.5, width
                // 0.25, source X 0.25, width 0.5, target 1024 wide gives X 512 and width 512.
                drawBounds.X -= sourceBounds.X;
                drawBounds.Y -= sourceBounds.Y;
                drawBounds.X /= sourceBounds.Width;
                drawBounds.Y /= sourceBounds.Height;
                drawBounds.Width /= sourceBounds.Width;
                drawBounds.Height /= sourceBounds.Height;

                drawBounds.X *= targetBounds.Width;
                drawBounds.Y *= targetBounds.Height;
                drawBounds.Width *= targetBounds.Width;
                drawBounds.Height *= targetBounds.Height;

                drawBounds.X += targetBounds.Left;
                drawBounds.Y += targetBounds.Top;

                var finalDrawImg = tileDataFunc.Invoke(tileNode);
                
                canvas.DrawBitmap(finalDrawImg, drawBounds.ToSkiaRect(), bitmapPaint);
                
                if (drawBorder)
                    canvas.DrawRect(drawBounds.ToSkiaRect(), borderPaint);
            }
        }

        /// <summary>
        ///     Updates the used texture for the preview when in 3d view
        /// </summary>
        private void UpdateSatelliteTexture()
        {
            // Deferred, and it first re-runs Update so the streaming areas follow the current
            // position and zoom before drawing.
            WorldCreator.DeferAction(() =>
            {
                Update(biome);

                //Copy from CPU to GPU
                var tex = WorldCreator.Generator.SatelliteMapStaging;
                RectF sourceBounds = GetTargetArea(WorldCreator.SceneView.SatelliteMapBrowser, new RectF(0, 0, tex.Width, tex.Height), out var adaptedZoom);
                RectF targetBounds = new RectF(0, 0, tex.Width, tex.Height);

                tileNodes.Clear();
                WorldCreator.SceneView.SatelliteMapBrowser.CollectTiles(sourceBounds, adaptedZoom, tileNodes);
                // Tiles are recorded as a picture covering the whole staging texture, using each
                // tile's colour bitmap.
                DrawToCanvas(tileNodes, sourceBounds, targetBounds, recorder.BeginRecording(targetBounds.ToSkiaRect()), (d) => d.GetData<ColorData>().SkiaBitmap);
                
                //Do the actual drawing
                using (SKPicture picture = recorder.EndRecording())
                {
                    //Create image
                        using (var image = SKImage.FromPicture(picture, new SKSizeI((int)tex.Width, (int)tex.Height)))
                        {
                            lastImage?.Dispose();
                            lastImage = image;
                    
                            //Update the image now
                            var mapped = WorldCreator.Renderer.Graphics.Map(tex, MapMode.Write); //needs write access as we use that in FFT passes
                            // Pixels are written as RGBA8888 with a row stride of width × 4 bytes
                            // straight into the mapped staging texture.
                            image.ReadPixels(new SKImageInfo(image.Width, image.Height, SKColorType.Rgba8888), mapped.Data, image.Width * 4);
                            WorldCreator.Renderer.Graphics.Unmap(tex);
                            
                            // A small fixed-size downscale of the image becomes the Skia copy kept
                            // in SkiaSatelliteImage.
                            var skTex = new SKBitmap(new SKImageInfo(385, 385));
                            image.ScalePixels(skTex.PeekPixels(), SKFilterQuality.Low);
                            
                            //Update CommandList
                            CommandList cl = WorldCreator.Renderer.MainCommandList;
                            cl.Begin();
                            UpdateSatelliteTexture(cl, tex, skTex);
                            cl.End();
                            WorldCreator.Renderer.Graphics.SubmitCommands(cl);
                            
                            // Signalled after submission, so listeners react to the new satellite
                            // texture.
                            WorldCreator.Change(PropertyChangedType.TextureDistributionChanged);
                        }
                }
            });
        }
        public void Dispose()
        {
            lastImage?.Dispose();
            bitmapPaint?.Dispose();
            borderPaint?.Dispose();
            recorder?.Dispose();
            satelliteTextureStaging?.Dispose();
        }
    }
}
