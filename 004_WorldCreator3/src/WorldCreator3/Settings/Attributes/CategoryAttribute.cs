/*
 * Builds the header control for a foldable settings section. The constructor stores the template
 * name and whether a control is wanted, and passes the name and order to ControlAttribute. Create
 * gives back an empty control when no control is wanted. Otherwise it gives a named control bound
 * to the data info, with a display name and a fold flag. Double-clicking the header walks the
 * controls that follow it and runs each one's "func" action, inside one action group.
 */
using System;
using StringExtensions;
using WorldCreator3.Settings;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.Util;

namespace WorldCreator3.Settings.Attributes
{
    //Group / Section Control
    [AttributeUsage(System.AttributeTargets.All, AllowMultiple = true)]
    internal class CategoryAttribute : WorldCreator3.Settings.Attributes.ControlAttribute
    {
        /// <summary>
        /// Defaults to "settingscontrolproperty" when the constructor gets null.
        /// </summary>
        string templateName;
        bool createControl;
        /// <summary>
        /// CallerMemberName fills name with the member the attribute sits on. Order defaults to 0
        /// here, while the base default is -1.
        /// </summary>
        public CategoryAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null, string templateName = null, bool createControl = true, int order = 0, bool removable = false) : base(name, PropertyChangedType.Nothing, order)
        {
            this.templateName = templateName ?? "settingscontrolproperty";
            this.createControl = createControl;
        }

        public override ControlAttributeType AttributeType => ControlAttributeType.Container;

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            // Returns a new empty control, not null, so callers always get a control object.
            if (!createControl) return new UI.Control();

            UI.Control control = new UI.Control()
            {
                Name = Name,
                TemplateControl = templateName,
                DataObjectFunc = propertyInfo,
                // Kept over the template's layout by the "Layout" override below: as tall as its name.
                VerticalLayoutMode = LayoutMode.Shrink,
            };

            control.OverrideProperties.Add("Layout");
            // The display name comes from Name through InsertSeparatorBeforeUpper. It stays null
            // when Name is null.
            control.SetCustomProperty("localized:name", Name != null ? StringHelpers.InsertSeparatorBeforeUpper(Name) : null);
            control.SetCustomProperty("foldable", true);
            control.OnDoubleClick += (sender, ev) =>
            {
                // OpenGroup and CloseGroup must stay paired so that every fold call made in the
                // loop is recorded under one "foldclosecontrols" group.
                ActionManager.Get.OpenGroup("foldclosecontrols");
                UI.Control ele = control;
                // Steps through NextControl from this header onward. It stops at the first control
                // carrying "ignorefold", or at the end of the chain. Controls with no Action under
                // "func" are passed over by the null-conditional call.
                while ((ele = ele.NextControl) != null)
                {
                    if (ele.GetCustomProperty("ignorefold", true) != null)
                        break;
                    
                    (ele.GetCustomProperty("func", true) as Action)?.Invoke();
                }
                ActionManager.Get.CloseGroup();
            };


            return control;
        }
    }



    
}
