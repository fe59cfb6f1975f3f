/*
 * Shows a square, rounded map preview for a biome. Dragging pans the view and the wheel zooms it,
 * and both write into the biome's map settings. Every frame it paints heightmap or satellite tiles
 * for that view. The constructor subscribes the handlers and creates one stream area per tile
 * browser, and rendering enables only the one that matches the map type. Input handlers refresh
 * the grandparent's controls and call the map update when the preview mode asks for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

using WorldCreator3.Util;
using WorldCreator3.UI;
using WorldCreator3.Settings;
using SkiaSharp;
using WorldCreator3.Core.Types;
using WorldCreator3.Util.Extensions;
using WorldCreator;
using WorldCreator3.Map;
using WorldCreator3.Properties;
using Dispatch;

internal sealed class MapPreviewControl : Control
{
    /// <summary>
    /// Reused every frame: cleared, then refilled by the browser for the current target area.
    /// </summary>
    List<ITile> tileList = new List<ITile>();
    IStreamArea heightmapArea, satelliteArea;
    Biome biome;
    public MapPreviewControl(Biome biome)
    {
        tileList = new List<ITile>();

        this.biome = biome;
        OnAfterRenderControl += onAfterRender;
        OnScroll += onScroll;
        OnDragging += onDragging;
        OnDragEnd += onDragEnd;
        DragEnabled = true;
        OnClick += onClick;
        OnSizeChanged += onSizeChanged;
        OnDelete += Delete;
        heightmapArea = WorldCreator3.WorldCreator.SceneView.HeightmapBrowser.CreateStreamArea();
        satelliteArea = WorldCreator3.WorldCreator.SceneView.SatelliteMapBrowser.CreateStreamArea();
        heightmapArea.Priority = 1;
        satelliteArea.Priority = 1;

        VerticalLayoutMode = LayoutMode.Absolute;
        // Starting height only; onSizeChanged replaces it with the width.
        AbsoluteHeight = 1.0f;
    }
    private void onSizeChanged(Control control)
    {
        // Height follows width, so the preview stays square.
        AbsoluteHeight = control.GlobalBounds.Width;
    }
    private void Delete(Control _)
    {
        // Hooked to OnDelete, so both stream areas are released when the control is deleted.
        heightmapArea.Destroy();
        satelliteArea.Destroy();
    }
    private void onClick(Control control, InputEvent a)
    {
        // Only a right click counts, and it refreshes the map only in RightClick preview mode.
        if (a.MouseButton != Veldrid.MouseButton.Right) return;
        if (biome.Map.PreviewType == MapInfo.MapPreviewType.RightClick) biome.Map.Update(biome);
    }
    private void onDragEnd(Control control, InputEvent a)
    {
        if (biome.Map.PreviewType == MapInfo.MapPreviewType.MovementFinished) biome.Map.Update(biome);
    }
    private void onDragging(Control control, InputEvent inputEvent)
    {
        MapInfo map = biome.Map;
        // The pixel delta divided by the control size gives a fraction of the view, and dividing
        // by 2^zoom turns it into map units. For example, a 100 px drag on a 400 px control at
        // zoom 2 moves Position by 0.25 / 4 = 0.0625. The subtraction makes the map follow the
        // cursor.
        map.Position -= inputEvent.MouseDelta / control.GlobalBounds.Size / MathF.Pow(2, map.Zoom);
        Parent.Parent.UpdateControlsUI();
    }
    private void onScroll(Control control, InputEvent inputEvent)
    {
        MapInfo map = biome.Map;
        //Scroll
        float oldZoom = map.Zoom;
        float actualZoom = oldZoom;

        //Get wheel input and apply to zoom
        actualZoom += (float)inputEvent.Scroll;
        // Zoom is kept to whole levels between 0 and 20.
        actualZoom = FloatExtensions.Clamp(FloatExtensions.RoundFloat(actualZoom), 0f, 20f);

        //Get Mouse offset from center
        RectF bounds = control.GlobalBounds;
        // Cursor position relative to the control centre, from -0.5 to 0.5 on each axis.
        Vector2 mouseOffsetFromCenter = (inputEvent.MousePosition - bounds.Position) / bounds.Size - new Vector2(0.5f);

        float invScale1 = 1f / MathF.Pow(2, oldZoom);
        float invScale2 = 1f / MathF.Pow(2, actualZoom);
        // Shifts Position toward the cursor by the change in inverse scale. For example, going
        // from zoom 1 to 2 gives 0.5 - 0.25 = 0.25, so a cursor at the right edge (0.5) moves
        // Position by 0.125.
        float compensation = invScale1 - invScale2;
        map.Position += mouseOffsetFromCenter * compensation;

        map.Zoom = actualZoom;
        Parent.Parent.UpdateControlsUI();

        // A scroll has no end event, so MovementFinished mode updates right away.
        if (biome.Map.PreviewType == MapInfo.MapPreviewType.MovementFinished) biome.Map.Update(biome);
    }
    void onAfterRender(UIRenderInfo a, Control control)
    {
        MapInfo map = biome.Map;
        //Handle if is in heightmap or satellite mode
        ITerrainBrowser browser;
        IStreamArea streamArea;
        // The enabled flags are set every frame, so only the area of the shown map type streams
        // tiles.
        if (map.Type == MapInfo.MapType.Height)
        {
            browser = WorldCreator3.WorldCreator.SceneView.HeightmapBrowser;
            streamArea = heightmapArea;
            satelliteArea.Enabled = false;
            heightmapArea.Enabled = true;
        }
        else
        {
            browser = WorldCreator3.WorldCreator.SceneView.SatelliteMapBrowser;
            streamArea = satelliteArea;
            satelliteArea.Enabled = true;
            heightmapArea.Enabled = false;
        }
        //Get screen pos -> Offset from center -> Apply inverse scale and calculate position to show
        RectF bounds = control.GlobalBounds;
        // The same area and zoom drive both streaming and tile collection.
        RectF targetArea = map.GetTargetArea(browser, bounds, out float zoom);
        streamArea.Update(targetArea, zoom);

        tileList.Clear();
        browser.CollectTiles(targetArea, zoom, tileList);
        // Continuous mode updates the map on every frame.
        if (map.PreviewType == MapInfo.MapPreviewType.Continuous) map.Update(biome);

        //Draw
        a.Canvas.Save();
        // Clips drawing to a rounded rectangle of radius 5; the Restore at the end removes the
        // clip.
        a.Canvas.ClipRoundRect(new SKRoundRect(bounds.ToSkiaRect(), 5), SKClipOperation.Intersect, true);

        if (browser.IsValid)
        {
            static SKBitmap dataFunc(ITile a) => a.GetData<ITileData>().SkiaBitmap;
            map.DrawToCanvas(tileList, targetArea, bounds, a.Canvas, dataFunc);

            if (browser.IsRequestLimitReached)
            {
                using SKPaint textPaint = new SKPaint() { TextAlign = SKTextAlign.Center, IsAntialias = true, Color = SKColors.White, FakeBoldText = true, };
                a.Canvas.DrawText(Strings.Map_TileLimitReached.ToUpperInvariant(), new SKPoint(bounds.Center.X, bounds.Center.Y), textPaint);
                a.Canvas.DrawText(Strings.Map_UpgradeMapTiler.ToUpperInvariant(), new SKPoint(bounds.Center.X, bounds.Center.Y + 15), textPaint);
            }
        }
        else
        {
            using SKPaint textPaint = new SKPaint() { TextAlign = SKTextAlign.Center, IsAntialias = true, Color = SKColors.White, FakeBoldText = true };
            // Message order: still loading, then no service token, then a token that is set but
            // invalid.
            if (!browser.Initialized) a.Canvas.DrawText(Strings.Map_Loading.ToUpperInvariant(), new SKPoint(bounds.Center.X, bounds.Center.Y), textPaint);
            else if (string.IsNullOrWhiteSpace(WorldCreator3.WorldCreator.User.MapTilerServiceToken)) a.Canvas.DrawText(Strings.Map_EnterServiceToken.ToUpperInvariant(), new SKPoint(bounds.Center.X, bounds.Center.Y), textPaint);
            else a.Canvas.DrawText(Strings.Map_InvalidServiceToken.ToUpper(), new SKPoint(bounds.Center.X, bounds.Center.Y), textPaint);
        }

        // The count of tiles still pending is drawn in the top-left corner.
        if (browser.PendingTiles > 0)
        {
            using SKPaint textPaint2 = new SKPaint() { TextAlign = SKTextAlign.Left, IsAntialias = true, FakeBoldText = true, Color = new SKColor(255, 255, 255, 220) };
            var m = Strings.Map_TilesLeft;
            a.Canvas.DrawText($"{m} {browser.PendingTiles}".ToUpper(), new SKPoint(bounds.Left + 5, bounds.Top + 15), textPaint2);
        }
        a.Canvas.Restore();
    }
}
