/*
 * Serves as a Newtonsoft.Json serialization binder that maps each type in the executing assembly
 * to a short name: its Label attribute text or its simple name, prefixed with the declaring type's
 * name for nested types. The static constructor builds both lookup directions once. Names that are
 * not in the table fall back to Type.GetType, and unmapped types fall back to their full name. The
 * assembly name is always written as null.
 */
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Annotations;
using WorldCreator3.Util;

namespace WorldCreator3.UI
{
    [Localizable(false)]
    public class UINameBinder : ISerializationBinder
    {
        private static readonly Dictionary<string, Type> typesByName;
        private static readonly Dictionary<Type, string> namesByType;

        static UINameBinder()
        {
            typesByName = new Dictionary<string, Type>();
            namesByType = new Dictionary<Type, string>();
            foreach(Type t in Assembly.GetExecutingAssembly().GetTypes())
            {
                var attr = t.GetCustomAttribute(typeof(LabelAttribute), true);
                if (attr != null)
                {
                    string name = ((LabelAttribute)attr).label;
                    Add(name, t);
                }
                else
                {
                    string name = t.Name;
                    Add(name, t);
                }
            }
        }

        private static void Add(string name, Type type)
        {
            // Types whose name starts with "Delegate" get no mapping.
            if (type.Name.StartsWith("Delegate")) return;
            // Dictionary.Add throws on a duplicate name, so the first type registered under a name
            // keeps it and later ones are only logged. For example, two classes named Button in
            // different namespaces leave only the first with "Button".
            try
            {
                // For example, a type Inner nested in Outer is registered as "Outer+Inner".
                if (type.IsNested) name = type.DeclaringType?.Name + "+" + name;
                typesByName.Add(name, type);
                namesByType.Add(type, name);
            } catch (Exception)
            {
                Logger.Write("Can't add type: " + name + '.');
            }
        }

        public Type BindToType(string assemblyName, string typeName)
        {
            if (typesByName.TryGetValue(typeName, out Type type)) return type;
            else return Type.GetType(typeName);
        }

        public void BindToName(Type serializedType, out string assemblyName, out string typeName)
        {
            assemblyName = null;
            if (!namesByType.TryGetValue(serializedType, out typeName))
                typeName = serializedType.FullName;
        }
    }
}
