/*
 * Keeps a style as an ordered list of draw-element names, drawn first to last, plus the element
 * objects resolved from a skin. RefreshLinks must run against a skin before size, transition and
 * render calls see any elements. Names missing from the skin are skipped, so a resolved index can
 * differ from the index of its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WorldCreator3.Core.Types.Collections;

namespace WorldCreator3.UI
{
    public class UIStyle
    {
        /// <summary>
        /// Filled only by RefreshLinks; it is rebuilt from scratch on each call.
        /// </summary>
        private readonly List<UIDrawElement> drawElementObjects;

        public string Name { get; set; }

        /// <summary>
        /// When adding draw elements add them bottom to top, eg first to draw to last to draw
        /// </summary>
        public EventList<string> DrawElements { get; }

        public UIStyle(params string[] drawElements)
        {
            DrawElements = new();
            drawElementObjects = new();
            DrawElements.AddRange(drawElements);
        }

        public UIDrawElement GetDrawElement(int index)
        {
            // Returns null instead of throwing when the index is past the end.
            return index < drawElementObjects.Count ? drawElementObjects[index] : null;
        }


        public void RefreshLinks(UISkin skin)
        {
            drawElementObjects.Clear();
            foreach (var drawElement in DrawElements)
            {
                if (skin.DrawElements.TryGetValue(drawElement, out var obj))
                    drawElementObjects.Add(obj);
            }
        }

        /// <summary>
        /// The longest length among the elements, e.g. 0.2 and 0.5 give 0.5; 0 when none are
        /// resolved.
        /// </summary>
        public float GetTransitionLength(WorldCreator3.UI.Skin.Style.TransitionType type)
        {
            float length = 0;
            foreach (var drawElement in drawElementObjects)
                length = MathF.Max(length, drawElement.GetTransitionLength(type));
            return length;
        }

        public bool HasTransition(WorldCreator3.UI.Skin.Style.TransitionType type)
        {
            foreach (var drawElement in drawElementObjects)
            {
                if (drawElement.Transitions.ContainsKey(type))
                    return true;
            }
            return false;
        }

        public System.Numerics.Vector2 GetSize(Control c)
        {
            System.Numerics.Vector2 size = new(0, 0);
            // Sizes are only combined when each resolved element has a matching render state;
            // otherwise the result is zero. The maximum is taken per component, so (10,4) and
            // (6,8) give (10,8).
            if (drawElementObjects.Count == c.RenderState.DrawElementStates.Count)
            {
                for (int i = 0; i < drawElementObjects.Count; i++)
                    size = System.Numerics.Vector2.Max(drawElementObjects[i].GetSize(c, c.RenderState.DrawElementStates[i]), size);
            }
            return size;
        }

        public void Render(UIRenderInfo renderInfo, Control control)
        {
            // Draw style
            for (int i = 0; i < drawElementObjects.Count; i++)
            {
                // Elements without a matching render state are drawn with a null state.
                var state = control.RenderState.DrawElementStates.Count <= i ? null : control.RenderState.DrawElementStates[i];
                drawElementObjects[i].Render(renderInfo, control, state);
            }
        }


    }
}
