/*
 * Implements a horizontal slider that stores its value normalized to 0..1 and converts it to
 * pixels when needed. The knob is placed by its left margin in a container without automatic
 * layout. Under it, the line is split into a left part that reaches the knob's center and a right
 * part that fills the rest. Dragging reports each step through OnLocationChanged and is bracketed
 * by OnChangeStart and OnChangeEnd. On release, the slider registers an undo/redo pair with
 * ActionManager.
 */
using System;
using System.Numerics;
using WorldCreator3.Core.Types;
using WorldCreator3.UI.Actions;
using Veldrid;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;

namespace WorldCreator3.UI.Controls
{
    class EditorSlider : Control
    {
        private Control knob;
        private Control leftLine;
        private Control rightLine;
        private Control sliderContainer;
        public Action<float> OnChangeStart;
        public Action<float> OnLocationChanged;
        public Action<float> OnChangeEnd;
        private float dragStart;
        private float startValue;
        private float normalizedValue = 0;

        /// <summary>
        /// Clamps any assigned value into 0..1 (1.3 becomes 1) and then repositions the knob.
        /// Unlike dragging, this setter raises no event.
        /// </summary>
        public float Location { get => normalizedValue; set { normalizedValue = Math.Clamp(value, 0, 1); UpdatePosition(); } }

        public EditorSlider()
        {
            HorizontalLayoutMode = LayoutMode.Fill;
            VerticalLayoutMode = LayoutMode.Shrink;
            LayoutDirection = LayoutDirection.Vertical;

            sliderContainer = AddGet(new Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.None,
                VerticalAlignment = 0f
            });

            Name = nameof(EditorSlider);
            
            Control controlContainer = sliderContainer.AddGet(new Control()
            {
                LayoutMode = LayoutMode.Fill,
                LayoutDirection = LayoutDirection.Horizontal
            });
            
            controlContainer.Add(leftLine = new Control()
            {
                StyleName = "ControlContainerOutlineInvert",
                VerticalLayoutMode = LayoutMode.Fill,
                HorizontalLayoutMode = LayoutMode.Absolute,
                Alignment = Alignment.Center
            });
            
            controlContainer.Add(rightLine = new Control()
            {
                StyleName = "ControlContainerOutline",
                LayoutMode = LayoutMode.Fill,
                Alignment = Alignment.Center
            });

            sliderContainer.Add(knob = new Control()
            {
                StyleName = "ControlContainerOutline",
                LayoutMode = LayoutMode.Content,
                Alignment = Alignment.Left
            });

            

            knob.DragEnabled = true; 
            knob.Selectable = true; 
            // Remembers the value from before the drag for undo. It also stores how far the cursor
            // is from the knob's left edge, so Dragging keeps that grab point under the cursor
            // instead of snapping the knob's edge to it.
            knob.OnDragStart += (c, e) =>
            {
                startValue = normalizedValue;
                OnChangeStart?.Invoke(normalizedValue);
                dragStart = e.MousePosition.X - GlobalBounds.Left - knob.Margin.Left;
            }; 
            knob.OnDragging += Dragging;
            knob.OnDragEnd += (c, e) =>
            {
                OnChangeEnd?.Invoke(normalizedValue);
                float val = normalizedValue;
                float start = startValue;
                // The final and starting values are copied into locals so the pair replays only
                // this drag. One callback sets Location to the final value and the other to the
                // starting value, and each then calls OnLocationChanged.
                ActionManager.Get.Add("EditorSlider", () =>
                {
                    Location = val;
                    OnLocationChanged?.Invoke(normalizedValue);
                }, () =>
                {
                    Location = start;
                    OnLocationChanged?.Invoke(normalizedValue);
                });
            };
            OnSizeChanged += control => UpdatePosition(); 
        }

        private void Dragging(Control arg1, InputEvent arg2)
        {
            RectF container = sliderContainer.GlobalBounds;

            // Converts cursor X to a knob offset along the track, which is the container width
            // minus the knob width. Example: container 200 wide, knob 20, dragStart 10, cursor 100
            // px past the container's left edge gives 90, clamped to 0..180, so the value is 90 /
            // 180 = 0.5.
            float absClip = Math.Clamp(arg2.MousePosition.X - container.Left - dragStart, 0, container.Width - knob.GlobalBounds.Width);

            normalizedValue = absClip / (container.Width - knob.GlobalBounds.Width);

            UpdatePosition();
            OnLocationChanged?.Invoke(normalizedValue);
        }

        private void UpdatePosition()
        {
            // Reverses the Dragging mapping. A value of 0.5 on a 180 px track puts the knob's left
            // margin at 90, and the left line ends at 90 + 20 * 0.5 = 100, the knob's center.
            float clip = normalizedValue * (sliderContainer.GlobalBounds.Width - knob.GlobalBounds.Width);
        
            knob.Margin = new Margin(clip, 0, 0, 0);
            leftLine.AbsoluteSize = new Vector2(clip + knob.GlobalBounds.Width * 0.5f, 0);
        }
    }
}
