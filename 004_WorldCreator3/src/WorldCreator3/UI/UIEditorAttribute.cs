/*
 * Base for attributes that build an editor for a property: CreateControl returns the control plus
 * a refresh action that reloads it from the property, and subclasses call valueChangedCallback
 * after writing.
 */
using System;
using System.ComponentModel;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using WorldCreator3.UI.Controls.State;

namespace WorldCreator3.UI
{
    [Localizable(false)]
    public abstract class UIEditorAttribute : Attribute
    {
        public readonly string Name;

        public UIEditorAttribute(string name = null) 
        {
            Name = name;
        }

        public abstract (Control, Action) CreateControl(Func<object> objectGetter, PropertyInfo property, Action valueChangedCallback);
    }
}
