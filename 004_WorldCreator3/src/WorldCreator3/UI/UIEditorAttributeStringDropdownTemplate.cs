/*
 * Builds the inspector editor for a string property that names a control template: a combo box of
 * the template names from the edited control's canvas, a row with Save and Clear buttons, and an
 * Ovrd. button. The returned refresh action loads the property into the combo box and installs a
 * converter over the canvas's template file. The enabled states and the button handlers then work
 * through that converter. Save applies the chosen template, or none, through the file, Ovrd.
 * stores a copy of the control under a new name, and Clear drops the control's override
 * properties.
 */
using System.Reflection;
using WorldCreator3.UI;
using WorldCreator3.UI.Controls;
using WorldCreator3.Util.Extensions;

namespace WorldCreator3.UI;

public class UIEditorAttributeStringDropdownTemplate : UIEditorAttribute
{
    public UIEditorAttributeStringDropdownTemplate(string name = null) : base(name)
    {
    }

    private class TemplateTextConverter : ITextConverter
    {
        public ControlTemplateFile Templates
        {
            get;
            private set;
        }

        public TemplateTextConverter(ControlTemplateFile templates)
        {
            Templates = templates;
        }

        public event Action<string> OnValueChanged;

        /// <summary>
        /// Accepts blank text or a name the template file knows, and checkOnly has no effect.
        /// </summary>
        public bool Convert(string text, bool checkOnly)
        {
            return string.IsNullOrWhiteSpace(text) || Templates.Get(text) != null;
        }

        public string Slide(string text, float slide)
        {
            return text;
        }
    }

    /// <summary>
    /// This is shared by every editor this attribute creates, and GetTemplateConverter replaces it
    /// whenever the edited control's canvas has a different template file.
    /// </summary>
    private TemplateTextConverter mTemplates;

    private string[] GetTemplates(object a)
    {
        ControlTemplateFile canvas = (a as Control)?.Canvas?.ControlTemplateFile;
        // Returns an empty list when the object isn't a control or has no canvas or template file,
        // and otherwise the first item of each template entry.
        return canvas == null ? new string[0] : canvas.GetTemplates().Convert(x => x.Item1).ToArray();
    }

    private ITextConverter GetTemplateConverter(object a)
    {
        ControlTemplateFile canvas = (a as Control)?.Canvas?.ControlTemplateFile;
        if (canvas == null)
            return null;
        if (canvas != mTemplates?.Templates)
            mTemplates = new TemplateTextConverter(canvas);
        return mTemplates;
    }

    public override (Control, Action) CreateControl(Func<object> objectGetter, PropertyInfo property,
        Action valueChangedCallback)
    {
        var control = new Control
            { HorizontalLayoutMode = LayoutMode.Fill, VerticalLayoutMode = LayoutMode.Shrink };
        var comboBox = new ComboBoxEdit(() => GetTemplates(objectGetter()));
        bool suppressChanges = false;

        control.Add(comboBox);
        var buttons = control.AddGet(new Control
            { LayoutMode = LayoutMode.Shrink, LayoutDirection = LayoutDirection.Horizontal });
        var applyButton = buttons.AddGet(new Control
        {
            StyleName = "button", HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 40, Margin = new Margin(2, 0, 0, 0),
            Text = "Save", VerticalLayoutMode = LayoutMode.Content
        });
        var clearButton = buttons.AddGet(new Control
        {
            StyleName = "button", HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 45, Margin = new Margin(2, 0, 0, 0),
            Text = "Clear", VerticalLayoutMode = LayoutMode.Content
        });
        var saveButton = control.AddGet(new Control
{
            StyleName = "button", HorizontalLayoutMode = LayoutMode.Absolute, AbsoluteWidth = 45, Margin = new Margin(2, 0, 0, 0),
            Text = "Ovrd.", VerticalLayoutMode = LayoutMode.Content, Enabled = false
        });


        // A blank or known name enables the Save/Clear row and disables Ovrd., while an unknown
        // name, or no converter yet, does the reverse.
        void UpdateEnabledState(string text)
        {
            // While this flag is set, the refresh action returns at once.
            suppressChanges = true;
            if (mTemplates != null && mTemplates.Convert(text, true))
            {
                buttons.Enabled = true;
                saveButton.Enabled = false;
            }
            else
            {
                buttons.Enabled = false;
                saveButton.Enabled = true;
            }

            suppressChanges = false;
        }

        comboBox.OnSelectionChanged += (lastSelection, newSelection, byUser) =>
        {
            if (byUser)
                UpdateEnabledState(newSelection);
        };

        // Ovrd. adds a copy of the control under a name not yet in the file, then refreshes the
        // buttons and the list. The property is set even when the name already existed.
        saveButton.OnClick += (c, e) =>
        {
            var text = comboBox.Text;
            var control = objectGetter() as Control;
            if (control == null || string.IsNullOrWhiteSpace(text))
                return;

            if (mTemplates != null)
            {
                if (mTemplates.Templates.Get(text) == null)
                {
                    mTemplates.Templates.Add(text, control.Duplicate());
                    UpdateEnabledState(comboBox.Text);
                    comboBox.Rebuild();
                }
            }

            property.SetValue(objectGetter(), string.IsNullOrWhiteSpace(text) ? null : text);
            valueChangedCallback();
        };
        applyButton.OnClick += (c, e) =>
        {
            Control tc = objectGetter() as Control;
            if (tc == null)
                return;
            string text = comboBox.Text;
            if (string.IsNullOrWhiteSpace(text))
            {
                // With a blank name, the edited control itself loses its template, and a copy of
                // it is applied.
                Control t = tc;
                t.TemplateControl = "";

                mTemplates.Templates.Apply(t.Duplicate());
                WorldCreator.UIEditor.Rebuild();
            }
            else if (mTemplates.Templates.Get(text) != null)
            {
                Control t = tc.Duplicate();
                t.TemplateControl = text;
                mTemplates.Templates.Apply(t);
                WorldCreator.UIEditor.Rebuild();
            }

            // An unknown name applies nothing but is still written to the property, and a blank
            // name is stored as null.
            property.SetValue(objectGetter(), string.IsNullOrWhiteSpace(text) ? null : text);
            valueChangedCallback();
        };

        clearButton.OnClick += (c, e) =>
        {
            var control = objectGetter() as Control;
            if (control == null)
                return;

            string text = comboBox.Text;
            control.OverrideProperties.Clear();

            // Unlike the other buttons, this writes the raw combo text, so a blank name is stored
            // as it is.
            property.SetValue(control, text);
            valueChangedCallback();
        };

        return (control, () =>
        {
            if (suppressChanges)
                return;
            var t = property.GetValue(objectGetter()) as string;
            // The converter is set before the text, so UpdateEnabledState checks the name against
            // the current canvas's template file.
            comboBox.Converter = GetTemplateConverter(objectGetter());
            comboBox.Text = t;
            UpdateEnabledState(t);
        });
    }
}
