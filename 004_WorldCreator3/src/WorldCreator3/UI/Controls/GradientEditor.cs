/*
 * Edits a UIGradient. A strip paints the gradient over a tiled background, a row of pins below it
 * marks each element's position, and a color picker edits the selected element's color. Rebuild
 * recreates the pins after elements are added or removed here. Refresh repositions the pins and
 * rebuilds the gradient shader, and pin i stands for element i, which is how clicks map back to
 * elements. The editor's own mouse and drag handlers select, add, remove and move elements, and
 * each change is registered with ActionManager as an undo/redo pair.
 */
using System;
using System.Numerics;
using SkiaSharp;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Skin;
using WorldCreator3.UI.Skin.Shading;
using WorldCreator3.Util.Extensions;
using Veldrid;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;

namespace WorldCreator3.UI.Controls
{
    class GradientEditor : Control
    {
        private Control gradientContainer;
        private ColorPicker colorPicker;
        private SKPaint gradientPaint;
        private SKPaint backgroundPaint;
        private UIGradient gradient;
        private Control pinContainer;
        /// <summary>
        /// Index of the selected element, or -1 when nothing is selected.
        /// </summary>
        private int selected = -1;
        /// <summary>
        /// This field and the two below hold the element index, the element position and the
        /// cursor-to-pin distance recorded at mouse down, for use by Dragging and DragEnd.
        /// </summary>
        private int dragStartSelection;
        private float dragStart;
        private float dragStartOff;

        /// <summary>
        /// Moves the change subscription from the old gradient to the new one, so only the current
        /// gradient's changes reach OnValueChanged. Then it recreates the pins; a null gradient
        /// leaves the row empty.
        /// </summary>
        public UIGradient Gradient { set { if (gradient != null) gradient.OnGradientChanged -= GradientChanged; gradient = value; if (gradient != null) gradient.OnGradientChanged += GradientChanged; Rebuild(); } }

        void GradientChanged(UIGradient obj)
        {
            OnValueChanged?.Invoke(obj);
        }

        public event Action<UIGradient> OnValueChanged;

        public GradientEditor()
        {
            HorizontalLayoutMode = LayoutMode.Fill;
            VerticalLayoutMode = LayoutMode.Shrink;
            LayoutDirection = LayoutDirection.Vertical;

            Padding = new Margin(5, 0);

            gradientContainer = AddGet(new Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Absolute,
                AbsoluteHeight = 30
            });

            pinContainer = AddGet(new Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Absolute,
                LayoutDirection = LayoutDirection.None,
                AbsoluteHeight = 14
            });

            OnMouseDown += MouseDown; OnDragging += Dragging; OnDragEnd += DragEnd;

            DragEnabled = true;
            Selectable = true;

            gradientContainer.OnRenderControl += GradientContainerOnRenderControl;

            gradientPaint = new SKPaint();
            colorPicker = AddGet(new ColorPicker(){Enabled = false});
            colorPicker.OnValueChanged += ColorPickerOnValueChanged;
            OnSizeChanged += control => Refresh();

            backgroundPaint = new SKPaint();
            backgroundPaint.Shader = SKShader.CreateBitmap(UIContent.GetBitmap("Shade"), SKShaderTileMode.Repeat, SKShaderTileMode.Repeat);
        }

        private void DragEnd(Control arg1, InputEvent arg2)
        {
            if (selected < 0) return;
            // The two indices differ when the drag reordered elements, because SetPosition returns
            // the element's new index. Redo runs on the pre-drag order, so it moves the element
            // from its starting index sel. Undo runs on the post-drag order, so it moves the
            // element from elemId back to dragStart.
            int elemId = selected;
            int sel = dragStartSelection;

            float elementPos = gradient.Get(elemId).Position;
            float elementPosStart = dragStart;
            
            ActionManager.Get.Add("ColorPicker", () =>
            {
                selected = gradient.SetPosition(sel, elementPos);
                Refresh(); 
            }, () =>
            {
                selected = gradient.SetPosition(elemId, elementPosStart);
                Refresh(); 
            });
        }

        private void Dragging(Control arg1, InputEvent arg2)
        {
            if (selected < 0) return;
            // Maps cursor X to 0..1 across the strip while keeping the grab offset. Example: strip
            // left 100, width 200, offset 3, cursor at 153 gives 0.25.
            float pos = (arg2.MousePosition.X - dragStartOff - gradientContainer.GlobalBounds.Left) / gradientContainer.GlobalBounds.Width;
            // SetPosition can reorder elements and returns the new index, so selected keeps
            // following the dragged element.
            selected = gradient.SetPosition(selected, Math.Clamp(pos, 0, 1));
            Refresh();
        }

        private void ColorPickerOnValueChanged(SKColor obj)
        {
            if (!colorPicker.Enabled || selected == -1) return;
            gradient.Set(selected, obj);
            Refresh();
        }

        private void MouseDown(Control _, InputEvent e)
        {
            float closest = float.MaxValue;
            Control toSelect = null;

            // Picks the pin whose left edge is nearest the cursor, within 7 px horizontally and
            // with the cursor inside the pin's vertical bounds. If no pin qualifies, toSelect
            // stays null and the click is handled as empty space.
            foreach (Control control in pinContainer)
            {
                float c = control.GlobalBounds.Left - e.MousePosition.X;
                
                float abs = Math.Abs(c);
                
                if (abs > 7 || e.MousePosition.Y < control.GlobalBounds.Top ||
                    e.MousePosition.Y > control.GlobalBounds.Bottom)
                {
                    continue;
                }

                if (abs < closest)
                {
                    closest = abs;
                    toSelect = control;
                }
            }

            if (toSelect != null)
            {
                if (e.MouseButton == MouseButton.Left)
                {
                    int idx = pinContainer.IndexOf(toSelect);
                    dragStart = gradient.Get(idx).Position;
                
                    // Absolute distance between the cursor and the pin's edge, which Dragging
                    // subtracts.
                    dragStartOff = closest;
                    
                    int sel = selected;

                    int newSel = dragStartSelection = pinContainer.IndexOf(toSelect);
                    
                    // Clicking the pin that is already selected records no selection action but
                    // still sets up the drag state above.
                    if (idx != this.selected)
                    {
                        ActionManager.Get.Do("Gradient Element", () =>
                        {
                            this.selected = newSel;
                            colorPicker.Enabled = true;
                            colorPicker.Color = gradient.Get(selected).Color;
                        }, () =>
                        {
                            this.selected = sel;
                            colorPicker.Enabled = this.selected != -1;
                            if (colorPicker.Enabled) colorPicker.Color = gradient.Get(selected).Color;
                        });
                    }
                }
                else if (e.MouseButton == MouseButton.Right)
                {
                    int index = pinContainer.IndexOf(toSelect);
                    UIGradientElement element = gradient.Get(index);
                    
                    // The element is captured before removal so undo can re-add it with the same
                    // position and color and select the index Add returns.
                    ActionManager.Get.Do("Gradient Element", () =>
                    {
                        gradient.Remove(index);
                        colorPicker.Enabled = false;
                        selected = -1;
                        Rebuild();
                    }, () =>
                    {
                        selected = gradient.Add(element.Position, element.Color);
                        colorPicker.Enabled = true;
                        
                        Rebuild();
                    });
                }
            }
            else
            {
                if (e.MouseButton == MouseButton.Left)
                {
                    if (pinContainer.GlobalBounds.Contains(e.MousePosition) ||
                        gradientContainer.GlobalBounds.Contains(e.MousePosition))
                    {
                        // Example: strip left 100, width 200, click at X 150 gives position 0.25.
                        // Clicks in the pin row use the same mapping.
                        float position = Math.Clamp((e.MousePosition.X - gradientContainer.GlobalBounds.Left) / gradientContainer.GlobalBounds.Width, 0, 1);

                        // The element is added and selected right away. The pair registered
                        // afterwards repeats the add on redo and stores the new index in the
                        // captured cellId, so a later undo removes that same element.
                        int cellId = gradient.Add(position, gradient.Get(position));
                        selected = cellId;
                        colorPicker.Enabled = true;
                        Rebuild();
                        ActionManager.Get.Add("Gradient Element", () =>
                        {
                            selected = cellId = gradient.Add(position, gradient.Get(position));
                            colorPicker.Enabled = true;
                            Rebuild();
                        }, () =>
                        {
                            gradient.Remove(cellId);
                            selected = -1;
                            colorPicker.Enabled = false;
                            Rebuild();
                        });
                    }
                }
            }
        }
        
        private void Rebuild()
        {
            // Pins are recreated one per element in element order, so pin index equals element
            // index for Refresh and MouseDown.
            pinContainer.ClearAndDelete();
            if (gradient == null) return;
            foreach (UIGradientElement gradientElement in gradient.GetElements())
            {
                pinContainer.AddGet(new Control()
                {
                    StyleName = "GradientPin", LayoutMode = LayoutMode.Content
                });
            }
            Refresh();
        }

        private void Refresh()
        {
            if (gradient == null) return;
            float w = pinContainer.GlobalBounds.Width;
            for (int i = 0; i < pinContainer.Count; i++)
            {
                Control pin = pinContainer[i];
                // Each pin's left margin is its position times the row width, e.g. 0.25 of 200 px
                // is 50.
                pin.Margin = new Margin(gradient.Get(i).Position * pinContainer.GlobalBounds.Width, 0, 0, 0);
            }
            
            // Disposes the previous shader before replacing it, because Refresh runs on every drag
            // step and resize.
            gradientPaint.Shader?.Dispose();

            // The shader spans 0 to w in local coordinates. The render handler translates the
            // canvas to the strip's corner and draws at the origin so the two line up.
            gradientPaint.Shader = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(w, 0),
                gradient.GetColorArray(), gradient.GetPositionArray(),
                SKShaderTileMode.Repeat);
        }

        private void GradientContainerOnRenderControl(UIRenderInfo obj, Control c)
        {
            SKRect bounds = gradientContainer.GlobalBoundsClipped.ToSkiaRect();
            
            obj.Canvas.Save();
            obj.Canvas.Translate(bounds.Left, bounds.Top);

            bounds.Location = SKPoint.Empty;
            
            obj.Canvas.DrawRect(bounds, backgroundPaint);
            obj.Canvas.DrawRect(bounds, gradientPaint);
            obj.Canvas.ResetMatrix();
        }
    }
}
