/*
 * Defines an attribute that builds a checkbox-style icon control for a setting, passing
 * PropertyChangedType.Nothing and -1 to the base. The created control is bound to the data object,
 * and checking it triggers a UI refresh. Hovering adds a label showing the name, and leaving
 * clears the control's children.
 */
using System.Runtime.CompilerServices;
using WorldCreator3.Settings;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.UI;
using App.Controls.CheckBox;
using WorldCreator3;

namespace SettingsAttributes
{
    using WorldCreator = WorldCreator3.WorldCreator;

    internal class ButtonControlAttribute : ControlAttribute
    {
        private string iconName;

        /// <summary>
        /// CallerMemberName fills name with the decorated member's name when it is omitted, and
        /// icon may stay null.
        /// </summary>
        public ButtonControlAttribute([CallerMemberName] string name = null, string icon = null) : base(name, PropertyChangedType.Nothing, -1)
        {
            iconName = icon;
        }

        public override ControlAttributeType AttributeType => ControlAttributeType.Control;

        public override Control Create(IUIDataInfo propertyInfo)
        {
            var iconC = new CheckBox2()
                { Name = Name, IconName = iconName, LayoutDirection = LayoutDirection.None };

            // Every check change triggers a global refresh through WorldCreator.UpdateUI.
            iconC.AddCheckedHandler((b) => { WorldCreator.UpdateUI(); });
            iconC.DataObjectFunc = propertyInfo;
            // DataObjectFunc is assigned before UpdateControlsUI is called.
            iconC.UpdateControlsUI();

            iconC.OnMouseEnter += (c, e) =>
            {
                // The label is sized to its content, right-aligned, and kept 32 units from the
                // right edge.
                c.Add(new Control()
                {
                    HorizontalLayoutMode = LayoutMode.Content, VerticalLayoutMode = LayoutMode.Content,
                    Padding = new Margin(2), StyleName = Strings2.StringLookup.Decode2(1574018457 ^ -1714801016 ^ -1004814055),
                    Alignment = Alignment.Right, Margin = new Margin(0, 0, 32, 0), Text = Name
                });
            };
            iconC.OnMouseLeave += (c, e) => { c.ClearAndDelete(); };
            return iconC;
        }
    }
}
