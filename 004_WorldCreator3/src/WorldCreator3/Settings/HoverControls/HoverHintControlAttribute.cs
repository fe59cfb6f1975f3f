/*
 * Gives a method an icon control that shows its name as a hint on hover. Create returns an empty
 * control when no control is wanted. Otherwise it builds a styled control with no layout
 * direction, an optional icon and the data info attached. Entering with the mouse adds a text
 * child aligned to one side. Leaving clears the control's children.
 */
using System;
using StringExtensions;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.HoverControls
{
    [AttributeUsage(System.AttributeTargets.Method, AllowMultiple = true)]
    internal class HoverHintControlAttribute : WorldCreator3.Settings.Attributes.ControlAttribute
    {
        string templateName;
        string iconName;
        bool createControl;
        public HoverHintControlAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null, string templateName = null, string iconname = null, bool createControl = true) : base(name)
        {
            // The template defaults to an empty string, not null, so the style set in Create takes
            // over.
            this.templateName = templateName ?? "";
            this.createControl = createControl;
            this.iconName = iconname;

        }

        public override WorldCreator3.Settings.Attributes.ControlAttributeType AttributeType => WorldCreator3.Settings.Attributes.ControlAttributeType.Control;


        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            if (!createControl) return new UI.Control();

            UI.Control control = new UI.Control()
            {
                Name = Name,
                TemplateControl = templateName,
                // Drawn by its icon: without a template it takes the skin's style of this name.
                StyleName = "HoverHintControl",
                LayoutDirection = LayoutDirection.None
            };

            control.OverrideProperties.Add("Layout");
            // This override keeps the template set here, including an empty one, over any template
            // inherited from elsewhere.
            control.OverrideProperties.Add("TemplateControl");
            control.SetCustomProperty("localized:name", Name != null ? StringHelpers.InsertSeparatorBeforeUpper(Name) : null);
            // The icon and its override are applied only when an icon name was given.
            if (iconName != null)
            {
                control.OverrideProperties.Add("IconName");
                control.IconName = iconName;
            }

            control.DataObjectFunc = propertyInfo;


            void OnMouseEnter(UI.Control c, InputEvent e)
            {
                // Compares the control's center X with half the width of the default layer's root
                // on the first canvas. With a root 1920 wide and a center at 1200, 1200 > 960, so
                // the hint is RightCenter with a 32 right margin. A center at 400 gives LeftCenter
                // with a 32 left margin.
                bool isRightSide = WorldCreator.UIManager.Canvases[0].GetRoot(UILayer.Default).GlobalBounds.Size.X / 2 < c.GlobalBounds.Center.X;

                c.Add(new UI.Control()
                {
                    HorizontalLayoutMode = LayoutMode.Content,
                    VerticalLayoutMode = LayoutMode.Content,
                    Padding = new Margin(2),
                    StyleName = "hoveringtexton",
                    Alignment = isRightSide ? Alignment.RightCenter : Alignment.LeftCenter,
                    Margin = isRightSide ? new Margin(0,0,32,0) : new Margin(32,0,0,0),
                    Text = Name
                });

            } 
            control.OnMouseEnter += OnMouseEnter;



            // ClearAndDelete clears all of the control's children, which removes the hint added on
            // mouse enter.
            control.OnMouseLeave += (c, e) =>
            {
                c.ClearAndDelete();
            };
            return control;
        }
    }
}
