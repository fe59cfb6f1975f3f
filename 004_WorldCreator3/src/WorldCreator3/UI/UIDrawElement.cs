/*
 * Pairs a named shape with a named shading and any transitions, resolving the names into objects
 * from a skin. RefreshLinks must run before GetSize or Render produce anything. Both then work on
 * the state's ActiveElement, which may differ from this element, and use the state's own shading
 * while a transition is active.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using WorldCreator3.UI.Rendering;
using WorldCreator3.UI.Skin.Style;
using WorldCreator3.UI.Skin.Shading;
using WorldCreator3.Util;
using System.Numerics;

namespace WorldCreator3.UI
{
	public class UIDrawElement
	{
		#region Serialized data
		public string Name { get; set; }
		public string Shape { get; set; }
		public string Shading { get; set; }
		#endregion

		#region Variables
		private UIShape shapeObject;
		private UIShading shadingObject;
		public Dictionary<TransitionType, UITransition> Transitions;
		#endregion

		#region Parameters
		[JsonIgnore] public UIShape ShapeObject => shapeObject;
		[JsonIgnore] public UIShading ShadingObject => shadingObject;
		#endregion

		#region Constructor
		public UIDrawElement(string shape, string shading)
		{
			Transitions = new Dictionary<TransitionType, UITransition>();
			Shape = shape;
			Shading = shading;
		}
		/// <summary>
		/// A transition's length is its End value; a type with no entry reports 0.
		/// </summary>
		public float GetTransitionLength(TransitionType type)
		{
			if (Transitions.TryGetValue(type, out UITransition value))
				return value.End;
			return 0;
		}
		#endregion

		#region Functions
		public void RefreshLinks(UISkin skin)
		{
			// A failed lookup logs a warning and leaves the field null, because TryGetValue sets
			// its out parameter to default.
			if(!skin.ShapeFile.Shapes.TryGetValue(Shape, out shapeObject)) Logger.Log("Shape could not be found: " + Shape, LogType.Warning);
			if (!skin.ShadingFile.Shading.TryGetValue(Shading, out shadingObject)) Logger.Log("Shading could not be found: " + Shading, LogType.Warning);
			foreach (var kvTran in Transitions)
			{
				kvTran.Value?.RefreshLinks(skin);
			}
		}

		public Vector2 GetSize(Control c, ControlRenderState.DrawElementState drawElementState)
		{
			// Zero is returned unless this element's own links resolved and the active element has
			// a shape.
			if (shapeObject == null || shadingObject == null) return Vector2.Zero;
			UIDrawElement source = drawElementState.ActiveElement;
			if (source?.shapeObject == null) return Vector2.Zero;
			if (drawElementState.ActiveTransition != null) return source.shapeObject.GetSize(c, drawElementState.Shading.UIPaint);
			return source.shapeObject.GetSize(c, source.shadingObject?.UIPaint);
		}
		public void Render(UIRenderInfo renderInfo, Control control, ControlRenderState.DrawElementState drawElementState)
		{
			UIDrawElement source = drawElementState?.ActiveElement;
			if (source?.shadingObject == null) return;

			if (drawElementState?.ActiveTransition != null)
			{
				// Apply runs before ApplyControl and the shape's render call, both of which read
				// drawElementState.Shading.
				drawElementState.ActiveTransition.Apply(drawElementState.ActiveElement, drawElementState);
				drawElementState.Shading.ApplyControl(control);
				source.shapeObject?.Render(renderInfo, drawElementState.Shading.UIPaint, control);
			}
			else
			{
				source.shadingObject.ApplyControl(control);
				source.shapeObject?.Render(renderInfo, source.shadingObject!.UIPaint, control);
			}
		}
		#endregion
	}
}
