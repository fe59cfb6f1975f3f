/*
 * Holds an ordered list of colour stops, each pairing a position with an SKColor, that can be
 * sampled at any position by blending the neighbouring stops. Add and SetPosition insert stops
 * where the list stays sorted by ascending position, while Set with a sequence takes the given
 * order as is. Set, Remove and SetPosition raise OnGradientChanged, but Add does not.
 * GetColorArray and GetPositionArray return index-aligned arrays in list order.
 */
using System.Collections.Generic;
using WorldCreator3.Util.Extensions;
using SkiaSharp;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using System;


namespace WorldCreator3.UI.Skin.Shading
{
    class UIGradient
    {
        private List<UIGradientElement> colors;
        public Action<UIGradient> OnGradientChanged;

        public int Count => colors.Count;

        public UIGradient()
        {
            colors = new List<UIGradientElement>();
        }

        /// <summary>
        /// FindIndex looks for the first strictly greater position, so a stop whose position equals
        /// existing ones is inserted after them. Returns the new stop's index.
        /// </summary>
        public int Add(float position, SKColor color)
        {
            int index = FindIndex(position);
            colors.Insert(index, new UIGradientElement(color, position));
            return index;
        }

        public void Set(IEnumerable<UIGradientElement> elements)
        {
            colors.Clear();
            colors.AddRange(elements);

            OnGradientChanged?.Invoke(this);
        }


        public SKColor GetColor(int index) => colors[index].Color;
        public float GetPosition(int index) => colors[index].Position;

        public SKColor[] GetColorArray()
        {
            var arr = new SKColor[colors.Count];
            for (int i = 0; i < colors.Count; i++)
                arr[i] = colors[i].Color;
            return arr;
        }
        public float[] GetPositionArray()
        {
            var arr = new float[colors.Count];
            for (int i = 0; i < colors.Count; i++)
                arr[i] = colors[i].Position;
            return arr;
        }
        public IEnumerable<UIGradientElement> GetElements()
        {
            foreach (var col in colors)
                yield return col;
        }

        public void Remove(int index)
        {
            if (index < colors.Count)
            {
                colors.RemoveAt(index);
                OnGradientChanged?.Invoke(this);
            }
        }

        public void Set(int index, SKColor color)
        {
            if (index < 0 || index >= Count)
                return;

            colors[index] = new UIGradientElement(color, colors[index].Position);
            OnGradientChanged?.Invoke(this);
        }

        public UIGradientElement Get(int index)
        {
            return colors[index];
        }

        /// <summary>
        /// Implemented as remove plus re-add, so the stop may land at a new index, which is
        /// returned. Listeners are notified once by Remove and again afterwards.
        /// </summary>
        public int SetPosition(int index, float position)
        {
            var ele = colors[index];
            Remove(index);
            var newElement = Add(position, ele.Color);
            OnGradientChanged?.Invoke(this);
            return newElement;
        }



        /// <summary>
        /// Blends the last stop at or before the position with the first stop after it. With stops
        /// at 0 and 1 and position 0.25, FindIndex returns 1, the span is 1 and the blend factor is
        /// 0.25. Before the first stop, both neighbours clamp to index 0. Past the last stop, both
        /// clamp to the last index. In either case the span is 0 and the end colour is returned.
        /// </summary>
        public SKColor Get(float position)
        {
            if (Count == 0)
                return SKColors.Black;

            var index = FindIndex(position);
            var c0 = colors[(index - 1).Clamp(0, colors.Count - 1)];
            var c1 = colors[index.Clamp(0, colors.Count - 1)];

            var span = c1.Position - c0.Position;
            if (span == 0f)
                return c1.Color;
            return c0.Color.Interpolate(c1.Color, Dispatch.FloatExtensions.Clamp((position - c0.Position) / span, 0f, 1f));
        }

        /// <summary>
        /// Linear scan that returns Count when no stop lies past the position.
        /// </summary>
        private int FindIndex(float pos)
        {
            for (int i = 0; i < colors.Count; i++)
            {
                if (pos < colors[i].Position)
                    return i;
            }
            return colors.Count;
        }

    }

}
