/*
 * Describes a layout group as an attribute and turns it into a plain UI control with the stored
 * layout modes, direction, size, style, margin and padding. The full constructor copies its
 * arguments into fields, and the two shorter constructors forward to it. Create builds a new
 * control from those fields each time it is called and binds it to the given property info.
 */
using StringExtensions;
using WorldCreator3.UI;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.Attributes
{
    /// <summary>
    /// AllowMultiple lets one member carry several layout groups, each as its own attribute
    /// instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    internal class LayoutAttribute : ControlAttribute
    {
        private string templateName;
        private LayoutMode horizontalLayout;
        private LayoutMode verticalLayout;
        private LayoutDirection layoutDirection;
        private float layoutWidth;
        private float layoutHeight;
        private string styleName;
        private Margin margin;
        private Margin padding;
        private bool attachToContainer;

        /// <summary>
        /// Keeps the caller's name for the control's Name, while LayoutName below comes from the
        /// base's Name.
        /// </summary>
        private string originalName;

        /// <summary>
        /// Width and height default to 0, and order defaults to -1, which is passed on to the base.
        /// The four margins are kept separately, while padding takes a single value.
        /// </summary>
        public LayoutAttribute(
            [System.Runtime.CompilerServices.CallerMemberName] string name = null,
            LayoutMode horizontalLayout = LayoutMode.Fill,
            LayoutMode verticalLayout = LayoutMode.Fill,
            LayoutDirection layoutDirection = LayoutDirection.Horizontal,
            float layoutWidth = 0,
            float layoutHeight = 0,
            string styleName = null,
            float marginLeft = 0,
            float marginTop = 0,
            float marginRight = 0,
            float marginBottom = 0,
            float padding = 0,
            int order = -1,
            bool attachToContainer = false) : base(name, PropertyChangedType.Nothing, order)
        {
            this.horizontalLayout = horizontalLayout;
            this.verticalLayout = verticalLayout;
            this.layoutDirection = layoutDirection;
            this.layoutWidth = layoutWidth;
            this.layoutHeight = layoutHeight;
            this.styleName = styleName;
            this.margin = new Margin(marginLeft, marginTop, marginRight, marginBottom);
            // The single padding value goes to Margin's one-argument constructor.
            this.padding = new Margin(padding);
            this.attachToContainer = attachToContainer;
            this.originalName = name;
        }

        /// <summary>
        /// fillmode and minmode are the horizontal and vertical layout modes; the group stacks its
        /// rows vertically, as the other groups do.
        /// </summary>
        public LayoutAttribute(string name, LayoutMode fillmode, LayoutMode minmode) : this(name, horizontalLayout: fillmode, verticalLayout: minmode, layoutDirection: LayoutDirection.Vertical) { }

        /// <summary>
        /// parent is the style of the group ("container", as the other groups pass it); marginX
        /// goes to the left and right margin and paddingX is the padding.
        /// </summary>
        public LayoutAttribute(string name, LayoutMode horizontalLayout, LayoutMode verticalLayout, LayoutDirection layoutDirection, string parent, float marginX, float paddingX)
            : this(name, horizontalLayout, verticalLayout, layoutDirection, 0, 0, parent, marginX, 0, marginX, 0, paddingX) { }

        /// <summary>
        /// Returns the attachToContainer argument, which is false unless set.
        /// </summary>
        public override bool AttachToContainer => attachToContainer;
        /// <summary>
        /// Reports Group, where CustomControlAttribute reports SimpleControl.
        /// </summary>
        public override ControlAttributeType AttributeType => ControlAttributeType.Group;

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            var control = new UI.Control()
            {
                Name = originalName,
                HorizontalLayoutMode = this.horizontalLayout,
                VerticalLayoutMode = this.verticalLayout,
                LayoutDirection = this.layoutDirection,
                AbsoluteWidth = this.layoutWidth,
                AbsoluteHeight = this.layoutHeight,
                StyleName = this.styleName,
                Margin = this.margin,
                Padding = this.padding,
                DataObjectFunc = propertyInfo
            };
            // Position is added to OverrideProperties, as the templated controls in the other
            // attributes do.
            control.OverrideProperties.Add("Position");
            // The LayoutName custom property holds Name with a separator inserted before its
            // uppercase letters by StringHelpers.
            control.SetCustomProperty("LayoutName", StringHelpers.InsertSeparatorBeforeUpper(Name));

            return control;
        }
    }
}
