/*
 * Edits a property whose value is a ControlState instance or null. One panel of nested editors is
 * built per ControlState subtype, found through GetAllInheritedTypes and each subtype's
 * UIEditorAttribute properties, and the nested editors read and write the state object currently
 * stored in the property. A combo box picks the subtype, and a button adds or removes the state
 * through ActionManager with a matching undo step. After a refresh or a button step, only the
 * panel matching the stored state's type is enabled, or none when the property is null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Numerics;
using System.Reflection;
using Discovery;
using WorldCreator3.UI;
using WorldCreator3.UI.Actions;
using WorldCreator3.UI.Controls;
using WorldCreator3.UI.Controls.State;

namespace StateEditors
{
    [Localizable(false)]
    class StateEditorAttribute : UIEditorAttribute
    {
        /// <summary>
        /// Keyed by ControlState subtype; each entry pairs that type's panel with an action that
        /// refreshes all of its nested editors, and it is filled during CreateControl.
        /// </summary>
        readonly System.Collections.Generic.Dictionary<Type, (Control, Action)> dictionary;

        public StateEditorAttribute(string name = null) : base(name)
        {
            dictionary = new System.Collections.Generic.Dictionary<Type, (Control, Action)>();
        }

        public override (Control, Action) CreateControl(Func<object> objectGetter, PropertyInfo property, Action valueChangedCallback)
        {
            Control container = new Control()
            {
                HorizontalLayoutMode = LayoutMode.Fill,
                VerticalLayoutMode = LayoutMode.Shrink,
                LayoutDirection = LayoutDirection.Vertical
            };
            ComboBox<string> selection = container.AddGet(new ComboBox<string>());

            //Create all control state editors
            Type[] types = typeof(ControlState).GetAllInheritedTypes().ToArray();
            string[] names = new string[types.Count()];
            // names[i] and types[i] share an index, so the combo box lists plain type names in the
            // same order as the types, and the click handler turns a name back into a Type.
            for(int i = 0; i < types.Length; i++)
            {
                Type t = types[i];
                names[i] = t.Name;

                Control c = container.AddGet(new Control()
                {
                    HorizontalLayoutMode = LayoutMode.Fill,
                    VerticalLayoutMode = LayoutMode.Shrink,
                    LayoutDirection = LayoutDirection.Vertical
                });

                System.Collections.Generic.List<Action> updateCallbacks = new System.Collections.Generic.List<Action>();

                // Each nested getter returns the state stored in the edited property rather than
                // the owner object, so nested editors reflect on that state instance; panels for
                // other types are disabled whenever a state is present.
                foreach (var v in t.GetAttributedProperties<UIEditorAttribute>())
                {
                    (Control, Action) result = v.Item1.CreateControl(() => property.GetValue(objectGetter()), v.Item2, valueChangedCallback);
                    c.AddGet(new Control()
                    {
                        StyleName = UILoader.GetStyle<Label>(),
                        Text = v.Item2.Name + ":",
                        LayoutMode = LayoutMode.Content,
                        Margin = new Margin(0, 4, 0, 2)
                    });
                    c.Add(result.Item1);
                    updateCallbacks.Add(result.Item2);
                }
                Action updateCallback = new Action(() =>
                {
                    foreach (Action a in updateCallbacks) a();
                });

                dictionary.Add(t, (c, updateCallback));
            }
            selection.SetElements(names);


            Control typeWrapper = container.AddGet(new Control()
            {
                StyleName = UILoader.GetStyle<Button>(),
                Text = "",
                LayoutMode = LayoutMode.Content,
                HorizontalAlignment = 0,
                Margin = new Margin(2, 2)
            });
            typeWrapper.OnClick += (c, e) =>
            {
                // Type.GetType with no assembly name searches only the calling assembly and the
                // core library, so the subtype must live there under this namespace for the
                // dictionary lookup to succeed.
                Type t = Type.GetType("WorldCreator3.UI.Controls.State." + selection.SelectedElement);
                var pair = dictionary[t];

                object o = objectGetter();
                object prop = property.GetValue(o);
                // No state yet: create an instance of the selected subtype, bind it to the owner
                // as a Control, and record the step; the undo lambda clears the property and
                // unlocks the selection.
                if (prop == null)
                {
                    ControlState state = Activator.CreateInstance(t) as ControlState;
                    state.SetControl(objectGetter() as Control);
                    ActionManager.Get.Do("control_state_set_type", () =>
                    {
                        property.SetValue(o, state);
                        typeWrapper.Text = "Type: " + t.Name;
                        foreach (KeyValuePair<Type, (Control, Action)> v in dictionary)
                        {
                            v.Value.Item1.Enabled = v.Value.Item1 == pair.Item1;
                        }
                        selection.Enabled = false;
                        pair.Item2();
                    }, () =>
                    {
                        property.SetValue(o, null);
                        typeWrapper.Text = "Add state";
                        selection.Enabled = true;

                        foreach (KeyValuePair<Type, (Control, Action)> v in dictionary)
                        {
                            v.Value.Item1.Enabled = false;
                        }
                    });
                    return;
                }
                // A state exists: removal clears the property and disables every panel; undo puts
                // back the same captured instance.
                ActionManager.Get.Do("control_state_remove_type", () =>
                {
                    property.SetValue(o, null);
                    typeWrapper.Text = "Add state";
                    selection.Enabled = true;
                    foreach(KeyValuePair<Type, (Control, Action)> v in dictionary)
                    {
                        v.Value.Item1.Enabled = false;
                    }
                }, () =>
                {
                    property.SetValue(o, prop);
                    typeWrapper.Text = "Type: " + t.Name;
                    foreach (KeyValuePair<Type, (Control, Action)> v in dictionary)
                    {
                        v.Value.Item1.Enabled = v.Value.Item1 == pair.Item1;
                    }
                    selection.Enabled = false;
                });
            };
            // Selects the first subtype by default; with types A and B, clicking the button while
            // the property is null creates an A.
            selection.Select(0);

            return (container, () =>
            {
                //Update method
                object value = property.GetValue(objectGetter());
                // Null state: all panels off and the combo box unlocked so a type can be picked.
                if (value == null)
                {
                    typeWrapper.Text = "Add state";
                    foreach (KeyValuePair<Type, (Control, Action)> v in dictionary)
                    {
                        v.Value.Item1.Enabled = false;
                    }
                    selection.Enabled = true;
                    return;
                }

                typeWrapper.Text = "Type: " + value.GetType().Name;
                // Looks up by the runtime type, so a stored state must be one of the subtypes
                // found above.
                var pair = dictionary[value.GetType()];
                
                foreach (KeyValuePair<Type, (Control, Action)> v in dictionary)
                {
                    v.Value.Item1.Enabled = v.Value.Item1 == pair.Item1;
                }
                pair.Item2();
                selection.Enabled = false;
            });
        }
    }
}
