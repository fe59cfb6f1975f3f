/*
 * Builds the export page's custom controls: a preview on which the user moves or resizes the
 * export rectangle, a panel that rebuilds pipeline-specific settings on request, and a fixed-width
 * area control. The export area is held in Properties.Export.Area in normalized 0–1 coordinates.
 * GetSelectedExportArea clips it to the unit square and passes it through FlipNormalizedRect with
 * the pipeline's flags, and GetControlExportArea maps that onto a control's screen bounds. The
 * preview's drag handlers share local variables captured by their closures: drag start snapshots
 * the area and picks an edge, dragging rewrites the area, and drag end records one undo step.
 */
using System;
using System.Numerics;
using Dispatch;
using SkiaSharp;
using Veldrid;
using Veldrid.Sdl2;
using WorldCreator;
using WorldCreator3.Properties;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Controls.State;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.Generating.Export;

public static class CustomControls
{
    private static WCProperties Properties => WorldCreator.Properties;
    private static UIManager UIManager => WorldCreator.UIManager;

    public static void CreatePreviewRenderer(Control container)
    {
        // Panel that shrinks to fit the fixed-size preview inside it.
        Control wrapper = container.AddGet(new Control
        {
            LayoutMode = LayoutMode.Shrink,
            HorizontalAlignment = 0,
            Margin = new Margin(5),
            Padding = new Margin(5),
            StyleName = Strings.Styles.Panel
        });

        Control imagePreview = wrapper.AddGet(new Control
        {
            LayoutMode = LayoutMode.Absolute,
            AbsoluteSize = new Vector2(360.0f, 360.0f)
        });
        // Draws the preview stretched over the control, then outlines the export area; Exclusion
        // blending with white inverts what lies beneath, so the outline shows on both light and
        // dark terrain.
        imagePreview.OnAfterRenderControl += (info, control) =>
        {
            using SKPaint paint = new SKPaint { IsAntialias = false };
            if (Export.Preview == null) return;
            
            info.Canvas.DrawImage(Export.Preview, control.GlobalBounds.ToSkiaRect(), paint);
                        
            paint.IsStroke = true;
            paint.StrokeWidth = 2;
            paint.IsAntialias = true;
            paint.Color = SKColors.White;
            paint.BlendMode = SKBlendMode.Exclusion;
                        
            info.Canvas.DrawRect(GetControlExportArea(control).ToSkiaRect(), paint);
        };

        // State shared by the drag handlers below. An edgeDir of (0,0) moves the whole rectangle;
        // otherwise each axis holds -1, 0 or 1 to pick the left/top or right/bottom edge.
        Point edgeDir = new Point(0, 0);
        Vector2 moveStart = Vector2.Zero;
        Vector2 targetRect = Vector2.Zero;
        RectF exportArea = default;
        RectF startArea = default;
        bool inMove = false;
        imagePreview.DragEnabled = true;
        imagePreview.OnDragStart += (control, ev) =>
        {
            SDL_SystemCursor cursor;
            // inMove is assigned inside the condition, so a drag engages only with the left button
            // over the rectangle or its edge band.
            if (inMove = GetEdgeCursor(control, ev.MousePosition, out cursor, out edgeDir) &&
                         ev.MouseButton == MouseButton.Left)
            {
                Vector2 resolution = new Vector2(WorldCreator.Generator.FinalHeightMap!.Width, WorldCreator.Generator.FinalHeightMap.Height);
                // Scales mouse motion; with Shift held, a 360-pixel preview of a 1024-wide map
                // gives 360/1024≈0.35, raised to 1 and times 0.25, for quarter-speed movement.
                targetRect = WorldCreator.Input.IsKeyDown(Key.ShiftLeft)
                    ? (control.GlobalBounds.Size / resolution).Max(Vector2.One) * 0.25f
                    : Vector2.One;
                UIManager.SetOverrideCursor(cursor);
                // exportArea is the flipped, preview-space snapshot that dragging edits; startArea
                // is the stored value kept for undo.
                exportArea = GetSelectedExportArea();
                startArea = Properties.Export.Area;
                moveStart = ev.MousePosition;
            }
            
        };
        imagePreview.OnDragging += (control, ev) =>
        {
            if (!inMove) return;

            IExportPipeline? pipeline = Properties.Export.SelectedPreset?.SelectedPipeline;
                        
            RectF area = exportArea;
            // Total offset since drag start as a fraction of the preview, so 36 pixels right on a
            // 360-pixel preview gives 0.1, or 0.025 with the Shift factor.
            Vector2 diffV = (ev.MousePosition - moveStart) / control.GlobalBounds.Size * targetRect;
            if (edgeDir.X == 0 && edgeDir.Y == 0)
            {
                // Moving keeps the size and clamps the corner so the whole rectangle stays inside
                // the unit square.
                Vector2 newValue = Vector2.Clamp(area.Position + diffV, Vector2.Zero,
                    new Vector2(1 - area.Width, 1 - area.Height));
                area.Position = newValue;
            }
            else
            {
                // startP is 1 on axes where the left or top edge moves, endP where the right or
                // bottom edge moves; edgeDir (-1,1) gives startP (1,0) and endP (0,1).
                Vector2 startP = new Vector2(-edgeDir.X.Min(0), -edgeDir.Y.Min(0));
                Vector2 endP = new Vector2(edgeDir.X.Max(0), edgeDir.Y.Max(0));
                        
                // Each corner is clamped against the opposite one, so an edge dragged past its
                // partner stops there instead of inverting the rectangle.
                Vector2 topLeft = Vector2.Clamp(area.Position + startP * diffV, Vector2.Zero, area.RightBottom);
                Vector2 bottomRight = Vector2.Clamp(area.RightBottom + endP * diffV, area.Position, Vector2.One);

                area.Set(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
            }
            
            // Each step starts from the snapshot plus the total offset, so clamping never
            // accumulates. The result goes through FlipNormalizedRect before being stored, and the
            // parent refreshes so other controls show the new area.
            Properties.Export.Area = area.FlipNormalizedRect(pipeline!.FlipX, pipeline.FlipY);
            container.Parent!.UpdateControlsUI();
        };
        imagePreview.OnDragEnd += (_, _) =>
        {
            if (!inMove) return;

            // An undo action is added only if the area actually changed; the lambdas capture fixed
            // old and new values.
            if (Properties.Export.Area != startArea)
            {
                RectF oldValue = startArea;
                RectF newValue = Properties.Export.Area;
                ActionManager.Get.Add("exportModifyArea", () => Properties.Export.Area = newValue,
                    () => Properties.Export.Area = oldValue);
            }
            UIManager.SetOverrideCursor(null);
        };
        imagePreview.OnHover += (control, ev) =>
        {
            // While a drag is active the override cursor set at drag start stays in charge.
            if (control.IsDragged) return;
            GetEdgeCursor(control, ev.MousePosition, out SDL_SystemCursor cursor, out _);
            control.Cursor = cursor;
        };
        
        // Splatmap limits refresh whenever the Save tab is selected, and once on a deferred event
        // after this build.
        Properties.OnTabSelectionChanged += _ => { if (_ == PropertyTab.Save) UpdateSplatmaps(); };
        UIManager.Canvases[0].DeferEvent(UpdateSplatmaps);
        

        void UpdateSplatmaps()
        {
            Control? parent = container.Parent;
            if (parent == null) return;
            
            // The sibling SaveArea control is found through the parent; without a parent or that
            // control nothing is updated.
            Control? c = parent.FindControl(x => x.Name == Strings.CustomControls.SaveArea);
            if (c == null) return;
            
            c.OverrideProperties.Add(Strings.CustomControls.SaveArea);

            if (Properties.Export.SelectedPreset?.SelectedPipeline is SplatmapExportPipeline pipeline)
            {
                // Highest layer index: 4 layers give a maximum of 3, and a single layer gives 0,
                // which disables the control.
                uint maxLayer = pipeline.Layers - 1;
                Control control = c[1];
                control.SetCustomProperty(Strings.CustomControls.MaxValue, (float)maxLayer);
                control.UpdateControlsUI();
                c.Enabled = maxLayer != 0;
            }
            else c.Enabled = false;
        }
    }

    public static void Format(Control container)
    {
        // The wrapper binds to the pipeline's PixelType and ParsedPixelType properties; the
        // pipeline comes from the container's first data function.
        IUIDataInfo first = container.GetFirstDataFunction(true);
        IExportPipeline? pipeline = first.GetObject() as IExportPipeline;

        container.LayoutDirection = LayoutDirection.Vertical;
        Control wrapper = container.AddGet(new Control
        {
            Name = Strings.Names.ImageSaveSettings,
            TemplateControl = Strings.TemplateControls.PanelExpandable,
        });
        wrapper.DataObjectFunc = new UIPropertyInfo(() => pipeline!, () => pipeline!, pipeline!.GetType().GetProperty(PipelinePropertyNames.PixelType),
            pipeline.GetType().GetProperty(PipelinePropertyNames.ParsedPixelType), PropertyChangedType.Nothing);
        wrapper.OverrideProperties.Add(PipelinePropertyNames.PixelType);

        Control propertyContainer = new()
        {
            HorizontalLayoutMode = LayoutMode.Fill,
            VerticalLayoutMode = LayoutMode.Shrink,
            LayoutDirection = LayoutDirection.Vertical,
            Padding = new(10.0f, 10.0f),
            Margin = new(0.0f, 10.0f, 0, 0),
            StyleName = Strings.Styles.PanelDimmed
        };
        // Callback stored on the wrapper under AddFloatOverride: given an object, it rebuilds the
        // reused property block from that object's type and places it right after the wrapper.
        void Add(object v)
        {
            propertyContainer.Clear();
                
            // The index is taken now, but insertion runs on a deferred canvas event.
            int oldIndex = wrapper.Parent!.IndexOf(wrapper);
            wrapper.Canvas.DeferEvent(() => wrapper.Parent.Insert(oldIndex + 1, propertyContainer));

            UIBuilder.BuildUI(propertyContainer, v.GetType(), null, 
                new UIPropertyInfo(() => v), PropertyChangedType.Nothing, true);
            // Built within the panel's own build, which does not update it, the block is updated
            // here to show its values.
            propertyContainer.UpdateControlsUI();
            // A block with no generated controls is disabled; otherwise its first child gets no
            // margin and the PixelType override.
            propertyContainer.Enabled = propertyContainer.Count != 0;
            
            if (propertyContainer.Count > 0)
            {
                propertyContainer[0].OverrideProperties.Add(PipelinePropertyNames.PixelType);
                propertyContainer[0].Margin = default;
            }
        }

        wrapper.SetCustomProperty(Strings.AttributeData.AddFloatOverride, new Action<object>(Add));
    }

    public static void Area(Control container)
    {
        // Single child holding an AreaState, fixed at 128 wide.
        container.Add(new Control
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                State = new AreaState()
            });
        container[0].OverrideProperties.Add(Strings.CustomControls.SaveArea);

        container[0].AbsoluteWidth = 128;
    }

    internal static RectF GetSelectedExportArea()
    {
        IExportPipeline? pipeline = Properties.Export.SelectedPreset?.SelectedPipeline;
        // Without a selected pipeline the result is an empty default rectangle.
        if (pipeline == null) return default(RectF);
        
        RectF value = Properties.Export.Area;
        RectF bounds = new RectF(0, 0, 1, 1);
        bounds.Clip(ref value);
        return value.FlipNormalizedRect(pipeline.FlipX, pipeline.FlipY);
    }
    internal static RectF GetControlExportArea(Control c) => c.GlobalBounds.AlignNormalizedRect(GetSelectedExportArea());

    internal static bool GetEdgeCursor(Control c, Vector2 mouse, out SDL_SystemCursor cursor, out Point edgeDir)
    {
        // Edge band width in pixels, on both sides of each border.
        float edgeSize = 25;
        RectF bounds = GetControlExportArea(c);
        RectF innerRect = bounds;
        // Shrinks each side by min(size-25, 25): a 100-wide rectangle keeps a 50-wide move region,
        // a 30-wide one keeps 20, and one 25 wide or less is not shrunk.
        float max = (innerRect.Width - edgeSize).Min(edgeSize);
        if (max > 0)
        {
            innerRect.Width -= max * 2;
            innerRect.X += max;
        }

        max = (innerRect.Height - edgeSize).Min(edgeSize);
        if (max > 0)
        {
            innerRect.Height -= max * 2;
            innerRect.Y += max;
        }

        if (innerRect.Contains(mouse))
        {
            edgeDir = new Point(0, 0);
            cursor = SDL_SystemCursor.SizeAll;
            return true;
        }
        // Outside the rectangle grown by the band nothing is hit and the arrow cursor is returned.
        if (!bounds.Grow(edgeSize).Contains(mouse))
        {
            edgeDir = new Point(0, 0);
            cursor = SDL_SystemCursor.Arrow;
            return false;
        }
        edgeDir.X = mouse.X < innerRect.Left ? -1 : mouse.X > innerRect.Right ? 1 : 0;
        edgeDir.Y = mouse.Y < innerRect.Top ? -1 : mouse.Y > innerRect.Bottom ? 1 : 0;
        // Diagonal cursors follow corner pairs: bottom-right and top-left get NWSE, bottom-left
        // and top-right get NESW.
        if (edgeDir.Y > 0)
        {
            if (edgeDir.X > 0)
                cursor = SDL_SystemCursor.SizeNWSE;
            else if (edgeDir.X < 0)
                cursor = SDL_SystemCursor.SizeNESW;
            else
                cursor = SDL_SystemCursor.SizeNS;
        }
        else if (edgeDir.Y < 0)
        {
            if (edgeDir.X > 0)
                cursor = SDL_SystemCursor.SizeNESW;
            else if (edgeDir.X < 0)
                cursor = SDL_SystemCursor.SizeNWSE;
            else
                cursor = SDL_SystemCursor.SizeNS;
        }
        else
        {
            cursor = SDL_SystemCursor.SizeWE;
        }

        return true;
    }
}
