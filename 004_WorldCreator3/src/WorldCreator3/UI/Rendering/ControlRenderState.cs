/*
 * Keeps the rendering state for one control: the style currently applied, one DrawElementState per
 * draw element of that style, and a queue of transitions waiting to start. Refresh swaps the style
 * and resizes the state list to match. DoTransition queues a transition request. Render first
 * advances or starts transitions and then lets the active style draw the control. A queued
 * transition begins only once no draw element has a non-null ActiveTransition.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using WorldCreator3.UI.Skin.Style;

namespace WorldCreator3.UI.Rendering
{
    public class ControlRenderState
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private UIStyle _activeStyle;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private TransitionType _currentTransition;

        private readonly Queue<TransitionType> _transitionQueue;

        public readonly List<DrawElementState> DrawElementStates;

        public UIStyle ActiveStyle
        {
            get => _activeStyle;
            private set => _activeStyle = value;
        }

        public TransitionType CurrentTransition
        {
            get => _currentTransition;
            private set => _currentTransition = value;
        }
        public float TransitionTime;


        public ControlRenderState()
        {
            _transitionQueue = new Queue<TransitionType>();
            DrawElementStates = new List<DrawElementState>();
        }

        /// <summary>
        /// Requests made while no style is active are dropped, not queued.
        /// </summary>
        public void DoTransition(TransitionType type)
        {
            if (ActiveStyle != null)
            {
                _transitionQueue.Enqueue(type);
            }

        }
        /// <summary>
        /// Passing null tears down all per-element state and pending transitions. Passing a style
        /// reuses existing states where the counts allow.
        /// </summary>
        public void Refresh(UIStyle style)
        {
            ActiveStyle = style;
            if (style == null)
            {
                foreach (var ele in DrawElementStates)
                    ele.Dispose();
                DrawElementStates.Clear();
                _transitionQueue.Clear();
                CurrentTransition = TransitionType.None;
            }
            else
            {
                // Surplus states are removed from the front, and the loop below reassigns the rest
                // by index. For example, going from 4 elements to 2 keeps the states that were at
                // indices 2 and 3.
                while (DrawElementStates.Count > style.DrawElements.Count)
                {
                    DrawElementStates[0].Dispose();
                    DrawElementStates.RemoveAt(0);
                }
                while (DrawElementStates.Count < style.DrawElements.Count)
                    DrawElementStates.Add(new DrawElementState(this));
                // Every state is rebound to the style's element at the same index, and any running
                // transition is cancelled.
                for (int i = 0; i < DrawElementStates.Count; i++)
                {
                    DrawElementStates[i].ActiveElement = ActiveStyle.GetDrawElement(i);
                    DrawElementStates[i].ActiveTransition = null;
                }
            }
        }

        /// <summary>
        /// While a transition is current, its time advances and the method returns as long as any
        /// element still has an ActiveTransition. Otherwise the time resets and the queue is
        /// drained completely, each entry overwriting the previous one. With A then B queued, only
        /// B's transitions are applied and B becomes current. Elements whose draw element lacks an
        /// entry for the type get a null transition.
        /// </summary>
        private void UpdateTransition(UIRenderInfo info)
        {
            if (CurrentTransition != TransitionType.None)
            {
                TransitionTime += info.DeltaTime;
                foreach (var ele in DrawElementStates)
                {
                    if (ele.ActiveTransition != null)
                        return;
                }
            }

            TransitionTime = 0;
            CurrentTransition = TransitionType.None;

            while (_transitionQueue.TryDequeue(out var type))
            {
                foreach (var ele in DrawElementStates)
                {
                    if (ele.ActiveElement != null && ele.ActiveElement.Transitions.TryGetValue(type, out var tr))
                        ele.ActiveTransition = tr;
                    else ele.ActiveTransition = null;

                }
                CurrentTransition = type;
            }
        }

        public void Render(Control c, UIRenderInfo renderInfo)
        {
            UpdateTransition(renderInfo);
            ActiveStyle?.Render(renderInfo, c);
        }

        /// <summary>
        /// Holds one draw element's rendering data. It owns a UIShading that Dispose releases, and
        /// Refresh starts true for a newly created state.
        /// </summary>
        public class DrawElementState
        {
            public readonly UIShading Shading;
            public readonly ControlRenderState RenderState;
            public UIDrawElement ActiveElement;
            public UITransition ActiveTransition;
            public bool Refresh;

            public DrawElementState(ControlRenderState state)
            {
                Shading = new UIShading();
                Refresh = true;
                RenderState = state;
            }

            public void Dispose()
            {
                Shading.Dispose();
            }
        }
    }
}
