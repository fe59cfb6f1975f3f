/*
 * Takes the control built by BaseControl and appends a "coordinatecontrol" with a new
 * CoordinateState. That control fills the width and shrinks to its content in height.
 */
using Controls.Base;
using WorldCreator3.Settings;

namespace WorldCreator3.Settings.CoordinateControls
{
    internal class CoordinateControlAttribute : BaseControl
    {
        public CoordinateControlAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null) : base(name, PropertyChangedType.Nothing, false)
        {
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            UI.Control control = base.Create(propertyInfo);

            // Each call gets its own CoordinateState instance.
            UI.Control coordinates = control.AddGet(new UI.Control()
            {
                Name = "coordinatecontrol",
                HorizontalLayoutMode = UI.LayoutMode.Fill,
                VerticalLayoutMode = UI.LayoutMode.Shrink,
                State = new UI.Controls.State.CoordinateState(),
            });
            coordinates.OverrideProperties.Add("Layout");

            // Returns the outer control, which holds the coordinate child.
            return control;
        }
    }
}
