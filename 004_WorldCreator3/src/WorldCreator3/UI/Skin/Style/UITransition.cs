/*
 * Blends a draw element's shading toward a target element, looked up by name in the skin, over the
 * render-state time window from Start to End.
 */
using WorldCreator3.UI.Rendering;

namespace WorldCreator3.UI.Skin.Style
{

    public class UITransition
    {
        /// <summary>
        /// Set by RefreshLinks. It becomes null when the skin has no element with that name.
        /// </summary>
        private UIDrawElement transitionElement;
        
        public float Start { get; set; }
        public float End { get; set; }
        public string TransitionElement { get; set; }

        public void RefreshLinks(UISkin skin)
        {

            if (!skin.DrawElements.TryGetValue(TransitionElement, out transitionElement))
            {
            }
        }

        public void Apply(UIDrawElement source, ControlRenderState.DrawElementState drawElementState)
        {
            // Normalized progress: with Start=0, End=0.5 and a time of 0.25, t=0.5. Past End the
            // state switches to the target, clears the transition and clamps t to 1.
            var t = (drawElementState.RenderState.TransitionTime - Start) / (End - Start);
            if (t > 1f)
            {
                drawElementState.ActiveElement = transitionElement;
                drawElementState.ActiveTransition = null;
                t = 1f;
            }
            // Shading is blended only when both the source and the target have a shading object.
            if (transitionElement?.ShadingObject != null && source.ShadingObject != null)
            {
                UIShading.Transition(source.ShadingObject, transitionElement.ShadingObject, drawElementState.Shading, t);
            }
        }
    }

}
