/*
 * Builds an editor for a property that holds a UIShader subtype instance or null. A combo box
 * lists the subtypes, each subtype gets a panel of nested editors for its attributed properties,
 * and a label acts as the create/remove button. Clicking the label assigns a new instance of the
 * selected type, or clears the property, through ActionManager with a matching undo step. The
 * returned Callback syncs the whole UI from the current property value: it enables only the panel
 * for the value's runtime type and locks the combo box while a shader exists.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using Discovery;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;

namespace PropertyEditors
{
    internal class TypeSelectorEditorAttribute : UIEditorAttribute
    {
        /// <summary>
        /// Maps each shader type to its panel and that panel's combined refresh action.
        /// CreateControl fills it, and the click handler and Callback look panels up by type.
        /// </summary>
        private readonly Dictionary<Type, (Control Control, Action Callback)> shaders;

        public TypeSelectorEditorAttribute(string name = null) : base(name)
        {
            shaders = new Dictionary<Type, (Control Control, Action Callback)> ();
        }

        public override (Control, Action) CreateControl (Func<object> objectGetter, PropertyInfo property, Action valueChangedCallback)
        {
            Control control = new Control ()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode   = LayoutMode.Shrink,
                LayoutDirection      = LayoutDirection.Vertical
            };

            ComboBox<string> comboBox = control.AddGet(new ComboBox<string>());
            // The position of each type here fixes its index in the combo box, so index 0 selected
            // at the end is the first subtype found.
            Type [] types = typeof (UIShader).GetSubTypes ().ToArray ();
            string [] names = new string [types.Count ()];
            for (int i = 0; i < types.Length; ++i)
            {
                Type type = types [i];
                names [i] = type.Name;
                Control shaderControl = control.AddGet(new Control ()
                {
                    HorizontalLayoutMode = LayoutMode.Fill,
                    VerticalLayoutMode   = LayoutMode.Shrink,
                    LayoutDirection      = LayoutDirection.Vertical
                });
                List<Action> callbacks = new List<Action> ();
                // Each nested getter reads the shader object from the outer property on every
                // call, so nested editors always act on whichever instance is currently assigned.
                foreach ((UIEditorAttribute Attribute, PropertyInfo Property) in type.GetAttributedProperties<UIEditorAttribute> ())
                {
                    (Control c, Action callback) = Attribute.CreateControl (() => property.GetValue (objectGetter ()), Property, valueChangedCallback);
                    shaderControl.AddGet(new Control ()
                    {
                        StyleName             = "Item",
                        Text                  = Property.Name + ":",
                        LayoutMode            = LayoutMode.Content,
                        Margin                = new Margin (0, 4, 0, 2)
                    });
                    shaderControl.Add (c);
                    callbacks.Add (callback);
                }
                // Combines the nested editors' refresh callbacks so one call refreshes the whole
                // panel once it becomes active.
                Action act = () => { foreach (Action callback in callbacks) callback (); };
                shaders.Add (type, (shaderControl, act));
            }

            comboBox.SetElements (names);

            Control shaderNameLabel = control.AddGet(new Control ()
            {
                StyleName             = "ComponentLabel",
                Text                  = "",
                LayoutMode            = LayoutMode.Content,
                HorizontalAlignment   = 0.0f,
                Margin                = new Margin (2, 2)
            });

            shaderNameLabel.OnClick += (c, e) =>
            {
                // The type is resolved by prefixing the namespace to the selected name, so the
                // shaders lookup only matches subtypes declared in that namespace.
                Type type = Type.GetType ("WorldCreator3.UI.Shaders." + comboBox.SelectedElement);
                (Control shaderControl, Action propCallback) = shaders [type];
                object target = objectGetter ();
                // A null value takes the create branch, and any existing object takes the remove
                // branch.
                if (property.GetValue (target) == null)
                {
                    // The instance is created once outside the action, so every run of the do step
                    // assigns this same object.
                    var newObj = Activator.CreateInstance (type);
                    ActionManager.Get.Do("Create Shader", () =>
                    {
                        property.SetValue (target, newObj);
                        valueChangedCallback?.Invoke ();
                        shaderNameLabel.Text = "Remove Shader";
                        comboBox.Enabled     = false;
                        EnableShader (shaderControl);
                        propCallback ();
                    },
                    () =>
                    {
                        property.SetValue (target, null);
                        valueChangedCallback?.Invoke ();
                        shaderNameLabel.Text = "Create Shader";
                        comboBox.Enabled = true;
                        EnableShader (null);
                    });
                }
                else
                {
                    // Captures the current object so undo restores that exact instance and picks
                    // its panel by the object's runtime type.
                    var lastObj = property.GetValue (target);
                    ActionManager.Get.Do("Remove Shader", () =>
                    {
                        property.SetValue (target, null);
                        valueChangedCallback?.Invoke ();
                        EnableShader (null);
                        comboBox.Enabled     = true;
                        shaderNameLabel.Text = "Create Shader";
                    },
                    () =>
                    {
                        property.SetValue (target, lastObj);
                        valueChangedCallback?.Invoke ();
                        EnableShader (shaders [lastObj.GetType ()].Control);
                        comboBox.Enabled     = false;
                        shaderNameLabel.Text = "Remove Shader";
                    });
                }
            };

            // Enables only the panel that is the same object as c, so passing null disables every
            // panel.
            void EnableShader (Control c)
            {
                foreach (var b in shaders)
                {
                    b.Value.Control.Enabled = b.Value.Control == c;
                }
            }

            // Refresh entry point: with no shader the combo box is unlocked, and otherwise the
            // matching panel is enabled and its nested editors reloaded.
            void Callback ()
            {
                object obj = property.GetValue (objectGetter ());
                if (obj == null)
                {
                    shaderNameLabel.Text = "Create Shader";
                    EnableShader (null);
                    comboBox.Enabled = true;
                }
                else
                {
                    shaderNameLabel.Text = "Remove Shader";
                    (Control c, Action cb) = shaders [obj.GetType ()];
                    EnableShader (c);
                    cb ();
                    comboBox.Enabled = false;
                }
            }

            // Preselects the first entry so SelectedElement names a type before the label is first
            // clicked.
            comboBox.Select (0);

            return (control, Callback);
        }
    }
}
