/*
 * Gives a member a scrolling biome view. Create builds a "biomeviewcontrol" with its own
 * BiomeViewState, vertical scrolling and clipping, capped at 250 high and bound to the data info.
 * AttributeType marks it as a SimpleControl.
 */
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;
using WorldCreator3.Util;
using SixLabors.ImageSharp.ColorSpaces;
using WorldCreator3.Settings.Distributions;
using SharpEXR;

namespace WorldCreator3.Settings.BiomeControls
{
    internal class BiomeViewControlAttribute : WorldCreator3.Settings.Attributes.ControlAttribute
    {
        public BiomeViewControlAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null) : base(name)
        {
        }

        
        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            // Each call creates a fresh BiomeViewState, so two views never share state.
            UI.Control control = new UI.Control()
            {
                Name = "biomeviewcontrol",
                State = new UI.Controls.State.BiomeViewState(),
                VerticalScroll = true,
                ClipContent = true,
                MaxHeight = 250,
            };

            // Keeps this control's layout over any layout from a template.
            control.OverrideProperties.Add("Layout");
            control.DataObjectFunc = propertyInfo;

            return control;
        }

        public override ControlAttributeType AttributeType => ControlAttributeType.SimpleControl;
    }
}
