/*
 * An interactive editor for a curve of control points, each with a position in the unit square and
 * left and right tangent handles, drawn with SkiaSharp into an offscreen bitmap on a child control
 * that fills this one. Mouse and key events on that child hit-test points and handles in pixel
 * space, then move, insert, delete or reset them. They also push each finished edit into
 * ActionManager as an undoable "Edit Curve" action. The curve is pulled from the first data
 * function in UpdateUI and pushed back in UpdateData. After each edit, NotifyDataChanged raises
 * the bound property's change through WorldCreator.Change. The bitmap and outputScale are rebuilt
 * whenever the child's size changes, and all pixel/field conversions depend on that.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;
using Veldrid.Sdl2;
using WorldCreator3.Core.Types;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util.Extensions;
using Dispatch;

using SkiaSharp;

using Key = Veldrid.Key;

#pragma warning disable CS0618

namespace CurveEditor
{
    using WorldCreator = WorldCreator3.WorldCreator;

    using WorldCreator3;

    /// <summary>
    /// Mouse coordinates are turned into field coordinates by removing the child's global position
    /// and the top-left margin, then dividing by outputScale with Y flipped, so 0 is the bottom of
    /// the plot and 1 the top.
    /// </summary>
    internal sealed class CurveEditorControl : Control
    {
        /// <summary>
        /// Curve being edited; UpdateUI replaces it with whatever Curve the data function returns.
        /// </summary>
        private Curve curve;
        /// <summary>
        /// Child that receives all input and render events; its size sets the bitmap size.
        /// </summary>
        private Control fieldBackground;
        /// <summary>
        /// Canvas over fieldBitmap, redrawn completely by RenderControlPoints.
        /// </summary>
        private SKCanvas fieldCanvas;
        private SKBitmap fieldBitmap;

        /// <summary>
        /// Index of the selected control point, or -1 when none is selected.
        /// </summary>
        private int currentSelection;
        /// <summary>
        /// Index of the control point under the mouse, or -1, as last reported by HitTest.
        /// </summary>
        private int currentHover;

        /// <summary>
        /// Which part of the selected point (position or one tangent handle) is grabbed.
        /// </summary>
        private Selection currentControlPointSelection;
        /// <summary>
        /// Which part of the hovered point is under the mouse; used only to pick highlight paints.
        /// </summary>
        private Selection currentControlPointHover;

        /// <summary>
        /// Mouse position at drag start; drag deltas are measured from here rather than accumulated
        /// per event.
        /// </summary>
        private Vector2 dragStartPos;
        /// <summary>
        /// Value of the grabbed part at drag start: the position, or the tangent offset itself.
        /// </summary>
        private Vector2 selectedPos;

        /// <summary>
        /// Radius in pixels of a drawn control point; tangent handles use 0.7 of it.
        /// </summary>
        private float pointHeight = 4;
        /// <summary>
        /// Largest pixel distance at which a point or handle can still be hit.
        /// </summary>
        private float clickSize = 8;

        /// <summary>
        /// Margins around the plot in pixels: X left, Y top, Z right, W bottom, as used by
        /// RecreateImages and the drawing code.
        /// </summary>
        private Vector4 margin = new Vector4(25, 10, 15, 25);
        /// <summary>
        /// Pixel width and height of the plot area inside the margins; one field unit spans this
        /// many pixels.
        /// </summary>
        private Vector2 outputScale;

        /// <summary>
        /// Snapshot and selection taken at drag start, recorded as the undo state when the drag
        /// ends.
        /// </summary>
        private Curve startCurve;
        private int startSelected;

#pragma warning disable CS8618
        public CurveEditorControl()
#pragma warning restore CS8618
        {
            LayoutMode = LayoutMode.Fill;

            // The child is drag-enabled so it raises the drag start, dragging and drag end events
            // wired below.
            fieldBackground = AddGet(new Control()
            {
                LayoutMode = LayoutMode.Fill,
                DragEnabled = true,
            });

            fieldBackground.OnSizeChanged += FieldBackground_OnGlobalBoundsChanged;
            fieldBackground.OnRenderControl += FieldBackground_OnRenderControl;
            fieldBackground.OnHover += FieldBackground_OnHover;
            fieldBackground.OnMouseDown += FieldBackground_OnMouseDown;
            fieldBackground.OnDragging += FieldBackground_OnDragging;
            fieldBackground.OnDragStart += FieldBackground_DragStart;
            fieldBackground.OnDragEnd += FieldBackground_OnDragEnd;
            fieldBackground.OnDoubleClick += FieldBackground_OnDoubleClick;
            fieldBackground.OnKeyInput += FieldBackground_OnKeyInput;
        }

        /// <summary>
        /// A whole drag becomes one undo step, from the snapshot taken at drag start to the current
        /// curve.
        /// </summary>
        private void FieldBackground_OnDragEnd(Control arg1, InputEvent arg2)
        {
            ChangeCurve(startCurve, startSelected, currentSelection);
        }

        /// <summary>
        /// Records an undoable edit. Redo sets the curve back to its state at this call, and undo
        /// sets it to oldCurve. Each then raises the property change and restores the selection:
        /// end for redo, start for undo.
        /// </summary>
        private void ChangeCurve(Curve oldCurve, int start, int end)
        {
            Curve previousCurve = oldCurve.Clone();
            Curve newCurve = curve.Clone();
            // The closures capture this curve object, so undo and redo act on it even if the curve
            // field later refers to another curve.
            Curve target = curve;
            var property = GetFirstDataFunction()?.ControlAttribute.PropertyChangedType;

            ActionManager.Get.Add("Edit Curve", () =>
            {
                target.Set(newCurve);
                if (property != null) WorldCreator.Change(property.Value);
                currentSelection = end;
            }, () =>
            {
                target.Set(previousCurve);
                if (property != null) WorldCreator.Change(property.Value);
                currentSelection = start;
            }, null);
        }

        private void FieldBackground_OnKeyInput(Control arg1, InputEvent args)
        {
            // Delete needs a selection and more than one point, so the curve can never be emptied
            // this way.
            if (currentSelection >= 0 && curve.ControlPoints.Count > 1 &&
                args.Key == SDL_Keycode.SDLK_DELETE && args.KeyState == InputState.Down)
            {
                var oldCurve = curve.Clone();
                // The undo snapshot is cloned before removal; the removed index is passed as start
                // so undo re-selects the restored point.
                curve.ControlPoints.RemoveAt(currentSelection);
                ChangeCurve(oldCurve, currentSelection, -1);
                currentSelection = -1;
                NotifyDataChanged();
            }
        }

        private void FieldBackground_OnMouseDown(Control arg1, InputEvent args)
        {
            (int i, Selection s) = HitTest(args.MousePosition, currentSelection);
            // A click away from every point and handle gives -1, which clears the selection.
            currentSelection = i;
            currentControlPointSelection = s;
        }

        private void FieldBackground_OnDoubleClick(Control arg1, InputEvent args)
        {
            Curve oldCurve = curve.Clone();
            (int i, Selection s) = HitTest(args.MousePosition, currentSelection);

            // Double-clicking the part that is already selected recomputes that point's tangents;
            // any other double-click inserts a new point at the mouse, converted to field
            // coordinates.
            if (i == currentSelection && s == currentControlPointSelection && currentSelection >= 0)
                curve.RecalcTangents(currentSelection);
            else
            {
                Vector2 pos = PixelPosToFieldPos(args.MousePosition - (fieldBackground.GlobalBounds.Position + new Vector2(margin.X, margin.Y)));
                curve.Insert(pos);
            }

            ChangeCurve(oldCurve, currentSelection, currentSelection);
            NotifyDataChanged();
        }

        /// <summary>
        /// Recomputes the tangents of the point at currentSelection and of each neighbour that
        /// exists on either side.
        /// </summary>
        private void RecalcTangents(int i)
        {
            if (currentSelection > 0)
                curve.RecalcTangents(currentSelection - 1);

            curve.RecalcTangents(currentSelection);

            if (currentSelection < curve.ControlPoints.Count - 1)
                curve.RecalcTangents(currentSelection + 1);
        }

        /// <summary>
        /// Moves point i to selectedPos plus the field-unit delta, clamped to [0,1] on both axes. A
        /// point that passes a neighbour in the drag direction swaps places with it, which keeps
        /// the list ordered by X. For example, with X values 0.2, 0.5, 0.8, dragging index 0 right
        /// to X 0.6 swaps it with index 1, and the selection follows to 1. Only the first neighbour
        /// passed is checked per event, and a direction of 0 never reorders.
        /// </summary>
        private void DragControlPoint(int i, Vector2 mouseDelta, int direction)
        {
            Curve.ControlPoint p = curve.ControlPoints[i];
            Vector2 newPos = Vector2.Clamp(selectedPos + mouseDelta, Vector2.Zero, Vector2.One);

            int insertAtIndex = i;
            if (direction > 0)
            {
                for (int j = i + 1; j < curve.ControlPoints.Count; j++)
                {
                    if (newPos.X > curve.ControlPoints[j].Position.X) { insertAtIndex = j; break; } else continue;
                }
            }
            else if (direction < 0)
            {
                for (int j = i - 1; j >= 0; j--)
                {
                    if (newPos.X < curve.ControlPoints[j].Position.X) { insertAtIndex = j; break; } else continue;
                }
            }

            if (insertAtIndex != i)
            {
                Curve.ControlPoint previous = curve.ControlPoints[insertAtIndex];
                curve.ControlPoints[i] = previous;
                curve.ControlPoints[insertAtIndex] = p;
                currentSelection = insertAtIndex;
            }

            // The position is written to the point taken at the start of the call, after any swap
            // has moved it to its new index.
            p.Position = newPos;
        }

        private void FieldBackground_OnDragging(Control arg1, InputEvent args)
        {
            // With nothing selected a drag changes nothing but still raises the change
            // notification.
            if (currentSelection < 0)
            {
                NotifyDataChanged();
                return;
            }

            bool shiftPressed = WorldCreator.Input.IsKeyDown(Key.ShiftLeft);

            // Converts the total pixel movement since drag start to field units, flipping Y
            // because screen Y grows downward. For example, with outputScale (260, 165), moving
            // the mouse 26 px right and 33 px up gives a delta of (0.1, 0.2).
            Vector2 delta = (args.MousePosition - dragStartPos) / outputScale;
            delta.Y *= -1;

            Curve.ControlPoint p = curve.ControlPoints[currentSelection];

            // Position drags use the sign of this event's horizontal mouse motion, rounded to -1,
            // 0 or 1, as the direction for reordering.
            if (currentControlPointSelection == Selection.Position)
                DragControlPoint(currentSelection, delta, FloatExtensions.RoundInt(FloatExtensions.SignOf(args.MouseDelta.X)));
            else if (currentControlPointSelection == Selection.LeftTangent)
            {
                p.LeftTangent = selectedPos + delta;
                // The left tangent is kept pointing left or straight up or down; X is forced to 0
                // if it goes positive.
                if (p.LeftTangent.X > 0) p.LeftTangent = new Vector2(0, p.LeftTangent.Y);
                // Without left Shift the opposite tangent mirrors this one, keeping the curve
                // smooth through the point; holding Shift lets the two handles differ.
                if (!shiftPressed)
                    p.RightTangent = -p.LeftTangent;
            }
            else if (currentControlPointSelection == Selection.RightTangent)
            {
                p.RightTangent = selectedPos + delta;
                // The right tangent is kept at X of 0 or more, mirroring the left-tangent rule.
                if (p.RightTangent.X < 0) p.RightTangent = new Vector2(0, p.RightTangent.Y);
                if (!shiftPressed)
                    p.LeftTangent = -p.RightTangent;
            }

            NotifyDataChanged();
        }

        private void FieldBackground_OnHover(Control arg1, InputEvent args)
        {
            // Hover tracking is frozen while dragging so the highlighted part does not change
            // mid-drag.
            if (fieldBackground.IsDragged) return;

            (int i, Selection s) = HitTest(args.MousePosition, currentSelection);
            currentHover = i;
            currentControlPointHover = s;
        }

        private void FieldBackground_OnRenderControl(UIRenderInfo arg1, Control arg2)
        {
            // The bitmap is redrawn on every render, so hover and selection changes appear without
            // an explicit invalidate.
            RenderControlPoints();

            // Before the first layout the field has no size; SkiaSharp 2.88 refuses to draw an
            // empty bitmap (it draws through an image, which an empty bitmap doesn't make).
            if (!fieldBitmap.DrawsNothing)
                arg1.Canvas.DrawBitmap(fieldBitmap, arg2.GlobalBounds.ToSkiaRect());
        }

        private void FieldBackground_DragStart(Control arg1, InputEvent args)
        {
            startCurve = curve.Clone();
            startSelected = currentSelection;

            dragStartPos = args.MousePosition;
            if (currentSelection < 0) return;
            Curve.ControlPoint point = curve.ControlPoints[currentSelection];

            // selectedPos stores the grabbed part's starting value; tangents are offsets from the
            // point, so dragging a handle changes only the offset.
            if (currentControlPointSelection == Selection.LeftTangent) selectedPos = point.LeftTangent;
            else if (currentControlPointSelection == Selection.RightTangent) selectedPos = point.RightTangent;
            else selectedPos = point.Position;
        }

        /// <summary>
        /// Wired to the child's size change, so the bitmap and scale always match the child's
        /// current pixel size.
        /// </summary>
        private void FieldBackground_OnGlobalBoundsChanged(Control obj)
        {
            RecreateImages();
            RenderControlPoints();
        }

        /// <summary>
        /// Replaces the bitmap and canvas with ones sized to the child, truncating to whole pixels,
        /// and recomputes outputScale. For example, a 300x200 child gives a plot area of 260x165
        /// with the current margins.
        /// </summary>
        private void RecreateImages()
        {
            fieldBitmap?.Dispose();
            fieldCanvas?.Dispose();

            fieldBitmap = new SKBitmap(new SKImageInfo((int)fieldBackground.GlobalBounds.Width, (int)fieldBackground.GlobalBounds.Height));
            fieldCanvas = new SKCanvas(fieldBitmap);

            outputScale.X = fieldBackground.GlobalBounds.Width - (margin.X + margin.Z);
            outputScale.Y = fieldBackground.GlobalBounds.Height - (margin.Y + margin.W);
        }

        public void NotifyDataChanged()
        {
            // Without a data function no change is raised; the edit stays local to the curve
            // object.
            var property = GetFirstDataFunction()?.ControlAttribute.PropertyChangedType;
            if (property != null) WorldCreator.Change(property.Value);
        }

        public override void Release()
        {
            
        }

        protected override void UpdateUI()
        {
            // A non-Curve or null result leaves the current curve in place.
            var v = GetFirstDataFunction()?.GetData();
            if (v is Curve c) curve = c;
            RenderControlPoints();
        }

        public override void UpdateData(bool addAction)
        {
            GetFirstDataFunction()?.SetData(curve, addAction);
        }

        /// <summary>
        /// Part of a control point picked by HitTest; None is returned only when nothing is within
        /// clickSize.
        /// </summary>
        internal enum Selection
        {
            Position,
            LeftTangent,
            RightTangent,
            None
        }
        
        /// <summary>
        /// Returns the nearest hit within clickSize pixels as an index and part. Every point's
        /// position is tested, but tangent handles only for the point at index previous. Strict
        /// comparisons mean ties go to the lower index, and to the position over a handle.
        /// </summary>
        public (int, Selection) HitTest(Vector2 mouse, int previous)
        {
            mouse -= (fieldBackground.GlobalBounds.Position + new Vector2(margin.X, margin.Y));
            // ignore margin for mouse pos

            float closestDist = float.MaxValue;
            int closestIndex = -1;
            Selection closestSelection = Selection.Position;

            for (int i = 0; i < curve.ControlPoints.Count; i++)
            {
                var p = curve.ControlPoints[i];
                var pos = p.Position;

                float posDist = SelectionDist(p.Position, mouse);

                if (posDist < closestDist)
                {
                    closestDist = posDist;
                    closestIndex = i;
                    closestSelection = Selection.Position;
                }

                if (previous == i)
                {
                    float leftDist = SelectionDist(p.LeftTangent + p.Position, mouse);
                    float rightDist = SelectionDist(p.RightTangent + p.Position, mouse);

                    if (leftDist < closestDist)
                    {
                        closestDist = leftDist;
                        closestIndex = i;
                        closestSelection = Selection.LeftTangent;
                    }

                    if (rightDist < closestDist)
                    {
                        closestDist = rightDist;
                        closestIndex = i;
                        closestSelection = Selection.RightTangent;
                    }
                }
            }

            // SelectionDist maps anything out of range to float.MaxValue, so an unchanged
            // closestDist means nothing was hit.
            if (closestDist == float.MaxValue) return (-1, Selection.None);
            else return (closestIndex, closestSelection);
        }

        /// <summary>
        /// Field-to-pixel maps are relative to the plot's top-left corner and flip Y; the SKPoint
        /// and Vector2 variants compute the same values.
        /// </summary>
        private SKPoint FieldPosToPixelPos(Vector2 pos) => new SKPoint(pos.X * outputScale.X, (1 - pos.Y) * outputScale.Y);
        private Vector2 PixelPosToFieldPos(Vector2 pos) => new Vector2(pos.X / outputScale.X, (1 - pos.Y / outputScale.Y));
        private Vector2 FieldPosToPixelPos1(Vector2 pos) => new Vector2(pos.X * outputScale.X, (1 - pos.Y) * outputScale.Y);
        /// <summary>
        /// Scales a tangent offset to pixels with Y negated; unlike the position map it adds no 1 -
        /// y, because an offset has no origin.
        /// </summary>
        private Vector2 PixelPosToTanPos(Vector2 a) => new Vector2(a.X * outputScale.X, -a.Y * outputScale.Y);

        private void RenderControlPoints()
        {
            // Rendering can run before any size change has created the canvas.
            if (fieldCanvas is null)
                RecreateImages();

            fieldCanvas.Clear();

            using SKPaint p1 = new SKPaint()
            {
                Color = new SKColor(50, 50, 50),
                IsStroke = true,
            };

            using SKPaint p2 = new SKPaint()
            {
                Color = new SKColor(80, 80, 80),
                IsStroke = true,
            };

            using SKPaint p3 = new SKPaint()
            {
                Color = WorldCreator.User.Highlight,
                IsAntialias = true,
                IsStroke = true,
                StrokeWidth = 1.5f,
            };

            using SKPaint tangent = new SKPaint()
            {
                Color = new SKColor(230, 230, 230),
                IsAntialias = true,
                IsStroke = true,
                StrokeWidth = 1.5f,
                PathEffect = SKPathEffect.CreateDash(new float[]{4, 4 }, 1)
            };

            using SKPaint lineColor = new SKPaint()
            {
                Color = new SKColor(230, 230, 230),
                IsAntialias = true,
                IsStroke = true,
                StrokeWidth = 1.5f,
            };

            using SKPaint p6 = new SKPaint()
            {
                Color = new SKColor(255, 255, 255),
                IsAntialias = true
            };

            using SKPaint orange = new SKPaint()
            {
                Color = new SKColor(255, 255, 255),
                IsAntialias = true
            };

            using SKPaint p5 = new SKPaint()
            {
                Color = new SKColor(200, 200, 200),
                IsAntialias = true
            };

            using SKPaint p9 = new SKPaint()
            {
                Color = new SKColor(255, 255, 255),
                IsAntialias = true
            };

            using SKPaint p7 = new SKPaint()
            {
                Color = new SKColor(255, 255, 255),
                IsAntialias = true
            };

            using SKPaint p8 = new SKPaint()
            {
                Color = new SKColor(100, 100, 100),
                IsAntialias = true,
                TextSize = 11,
                Typeface = WorldCreator.UIManager.GlobalTypeFace
            };

            // Nine interior grid lines in each direction, at every tenth of the plot.
            for (int i = 1; i < 10; i++)
            {
                float y = outputScale.Y / 10 * i + margin.Y;
                fieldCanvas.DrawLine(new SKPoint(margin.X, y), new SKPoint(outputScale.X + margin.X, y), p1);
            }

            for (int i = 1; i < 10; i++)
            {
                float x = outputScale.X / 10 * i + margin.X;
                fieldCanvas.DrawLine(new SKPoint(x, margin.Y), new SKPoint(x, outputScale.Y + margin.Y), p1);
            }

            // Centre lines at 0.5 on both axes, drawn with the lighter paint.
            fieldCanvas.DrawLine(margin.X + outputScale.X / 2, margin.Y, margin.X + outputScale.X / 2, margin.Y + outputScale.Y, p2);
            fieldCanvas.DrawLine(margin.X, margin.Y + outputScale.Y / 2, margin.X + outputScale.X, margin.Y + outputScale.Y / 2, p2);

            for (int i = 0; i < 11; i++)
            {
                // Y labels run from 1.0 at the top to 0.0 at the bottom in steps of 0.1, placed in
                // the left margin.
                string str = (1 - i / 10f).ToString("0.0", CultureInfo.InvariantCulture);
                fieldCanvas.DrawText(str, new SKPoint(0, outputScale.Y / 10 * i + margin.Y + 4), p8);
            }

            for (int i = 0; i < 11; i++)
            {
                string str = (i / 10f).ToString("0.0", CultureInfo.InvariantCulture);
                // X labels sit under the plot, shifted 7 px left to roughly centre them on their
                // grid line.
                fieldCanvas.DrawText(str, new SKPoint(outputScale.X / 10 * i + margin.X - 7, outputScale.Y + margin.Y + p8.TextSize + 4), p8);
            }

            p1.StrokeWidth = 1;

            fieldCanvas.DrawRect(new SKRect(margin.X, margin.Y, outputScale.X + margin.X, outputScale.Y + margin.Y), p2);
            // Everything after this is drawn in plot coordinates; Save and Restore below keep this
            // translation, and ResetMatrix at the end removes it.
            fieldCanvas.Translate(margin.X, margin.Y);
            List<Curve.ControlPoint> points = curve.ControlPoints;

            fieldCanvas.Save();
            // The curve is clipped to the plot area because tangents can push it beyond 0 or 1.
            fieldCanvas.ClipRect(new SKRect(0, 0, outputScale.X, outputScale.Y), SKClipOperation.Intersect, false);
            var path = new SKPath();
            for (int i = 0; i < points.Count; i++)
            {
                Curve.ControlPoint point = points[i];
                var displayPoint = FieldPosToPixelPos1(point.Position);

                if (i == 0)
                {
                    // The curve is extended flat from the left edge to the first point's height.
                    path.MoveTo(new SKPoint(0, displayPoint.Y));
                    path.LineTo(displayPoint.ToSkiaPoint());
                }
                else
                {
                    // The fourth value is the segment's end point and the first value's Y its
                    // start height; the second and third are cubic control points.
                    curve.GetClampedValues(i - 1, out var t1i, out var t2i, out var t1o, out var t2o);

                    // When the control points share an X with an end point, the segment is drawn
                    // as a step: flat at the start height to the end X, then vertically to the end
                    // point.
                    if (t2i.X == t1i.X || t1o.X == t2o.X)
                    {
                        path.LineTo(FieldPosToPixelPos(new Vector2(t2o.X, t1i.Y)));
                        path.LineTo(FieldPosToPixelPos(new Vector2(t2o.X, t2o.Y)));
                    }
                    else
                        path.CubicTo(FieldPosToPixelPos1(t2i).ToSkiaPoint(), FieldPosToPixelPos1(t1o).ToSkiaPoint(), FieldPosToPixelPos1(t2o).ToSkiaPoint());

                    if (i == points.Count - 1)
                    {
                        // After the last point the curve continues flat to the right edge.
                        path.LineTo(new SKPoint(outputScale.X, displayPoint.Y));
                    }
                }
            }

            if (points.Count > 0)
                fieldCanvas.DrawPath(path, p3);

            fieldCanvas.Restore();

            for (int i = 0; i < points.Count; i++)
            {
                // The selected point is skipped here and drawn last so it sits on top.
                if (i == currentSelection) continue; // on top
                SKPaint pointColor = i == currentHover && currentControlPointHover == Selection.Position ? p9 : p5;
                fieldCanvas.DrawCircle(FieldPosToPixelPos(points[i].Position), pointHeight, pointColor);
            }

            // Draw on top

            if (currentSelection >= 0)
            {
                Curve.ControlPoint point = points[currentSelection];
                var start = FieldPosToPixelPos(point.Position);
                var tanLeft = PixelPosToTanPos(point.LeftTangent);
                var tanRight = PixelPosToTanPos(point.RightTangent);

                // Tangent lines stop pointHeight pixels short of the handle centre, never less
                // than zero length. For example, a 30 px tangent gives a 26 px line.
                var tanStartLeft = FieldPosToPixelPos1(point.Position) + FloatExtensions.Max(tanLeft.Length() - pointHeight, 0) * Vector2.Normalize(tanLeft);
                var tanStartRight = FieldPosToPixelPos1(point.Position) + FloatExtensions.Max(tanRight.Length() - pointHeight, 0) * Vector2.Normalize(tanRight);

                fieldCanvas.DrawLine(start, tanStartLeft.ToSkiaPoint(), tangent);
                fieldCanvas.DrawLine(start, tanStartRight.ToSkiaPoint(), tangent);

                // A handle uses the paint named orange while it is being dragged, p6 while
                // hovered, and lineColor otherwise.
                fieldCanvas.DrawCircle(FieldPosToPixelPos(point.Position + point.LeftTangent), pointHeight * 0.7f, (fieldBackground.IsDragged && currentControlPointSelection == Selection.LeftTangent) ? orange : ((currentControlPointHover == Selection.LeftTangent) ? p6 : lineColor));
                fieldCanvas.DrawCircle(FieldPosToPixelPos(point.Position + point.RightTangent), pointHeight * 0.7f, (fieldBackground.IsDragged && currentControlPointSelection == Selection.RightTangent) ? orange : ((currentControlPointHover == Selection.RightTangent) ? p6 : lineColor));
                fieldCanvas.DrawCircle(FieldPosToPixelPos(points[currentSelection].Position), pointHeight, p7);
            }

            fieldCanvas.ResetMatrix();
        }

        /// <summary>
        /// Distance is measured in pixels against a mouse position already relative to the plot
        /// origin, so the click radius is the same at any control size.
        /// </summary>
        private float SelectionDist(Vector2 pos, Vector2 mouse)
        {
            float dist = Vector2.Distance(FieldPosToPixelPos1(pos), mouse);
            return dist <= clickSize ? dist : float.MaxValue;
        }
    }
}
