using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using WorldCreator3.Settings.Attributes;
using WorldCreator3.Settings.Checks;
using WorldCreator3.UI;

namespace WorldCreator3.Settings
{
    /// <summary>
    /// Builds a settings panel from the ControlAttributes of a type: first those on the type, then
    /// those on its public properties and parameterless methods, in declaration order (a derived
    /// type's members before its base's). Members without a ControlAttribute or with UIIgnore get
    /// nothing. Each member's attributes make their controls through Create, handed a UIPropertyInfo
    /// of the member on the object that dataInfo yields; a method's control calls it when clicked.
    /// <para>The structure attributes of a member come first, by Order. A Container (Category) is a
    /// header placed in the panel; the controls after it follow it. A Group (Layout) is placed in the
    /// panel, or with AttachToContainer inside the current group, and takes the controls that
    /// follow. Tabs hold the Tab pages after them, and a page takes the groups and controls that
    /// follow. Dynamic in an attribute's PropertyChangedType stands for the propertyChangedType
    /// given here. A member's Equality/InequalityChecks enable its controls only while they hold.
    /// Unless skipInside or UISkipInside, the object a property holds is built the same way after
    /// the property's controls. With previous (an earlier build of the panel), the properties a
    /// control there overrides are kept on the control of the same path. The outermost build then
    /// has the panel show its data (UpdateControlsUI).</para>
    /// </summary>
    public static class UIBuilder
    {
        [ThreadStatic] static HashSet<object> building;

        public static void BuildUI(Control parent, Type type, Control previous = null, IUIDataInfo dataInfo = null,
            PropertyChangedType propertyChangedType = PropertyChangedType.Nothing, bool skipInside = false)
        {
            object obj = dataInfo?.GetData();
            building ??= new HashSet<object>(ReferenceEqualityComparer.Instance);
            // An object that holds itself (or an ancestor) is built once.
            if (obj != null && !building.Add(obj)) return;
            try
            {
                Control container = parent, group = parent, tabs = null;
                foreach (ControlAttribute attribute in Sorted(type.GetCustomAttributes<ControlAttribute>(true)))
                    Place(attribute, dataInfo, null, propertyChangedType, ref container, ref group, ref tabs);

                foreach (MemberInfo member in Members(type))
                {
                    if (member.IsDefined(typeof(UIIgnoreAttribute), true)) continue;
                    List<ControlAttribute> attributes = Sorted(member.GetCustomAttributes<ControlAttribute>(true)).ToList();
                    IUIDataInfo info = null;
                    foreach (ControlAttribute attribute in attributes)
                    {
                        IUIDataInfo memberInfo = new UIPropertyInfo(() => dataInfo?.GetData(), member as PropertyInfo, attribute);
                        info ??= IsStructure(attribute) ? null : memberInfo;
                        Place(attribute, IsStructure(attribute) ? dataInfo : memberInfo, member, propertyChangedType, ref container, ref group, ref tabs);
                    }
                    // A member that only heads a section (a Category) shows the object it holds in it.
                    if (attributes.Count > 0) info ??= new UIPropertyInfo(() => dataInfo?.GetData(), member as PropertyInfo, PropertyChangedType.Nothing);

                    if (info != null && !skipInside && member is PropertyInfo property && !property.IsDefined(typeof(UISkipInsideAttribute), true)
                        && !property.PropertyType.IsValueType && property.PropertyType != typeof(string) && info.GetData() is { } value)
                        BuildUI(group, value.GetType(), null, info, propertyChangedType);
                }
            }
            finally
            {
                if (obj != null) building.Remove(obj);
            }

            if (previous != null) KeepOverrides(parent, previous);
            // A built panel shows the values of its data from the start.
            if (building.Count == 0) parent.UpdateControlsUI();
        }

        static bool IsStructure(ControlAttribute attribute) => attribute.AttributeType is ControlAttributeType.Container
            or ControlAttributeType.Group or ControlAttributeType.Tab or ControlAttributeType.Tabs;

        /// <summary>
        /// The structure attributes by Order, then the controls in the order they were given.
        /// </summary>
        static IEnumerable<ControlAttribute> Sorted(IEnumerable<ControlAttribute> attributes)
        {
            List<ControlAttribute> list = attributes.ToList();
            return list.Where(IsStructure).OrderBy(a => a.Order).Concat(list.Where(a => !IsStructure(a)));
        }

        static IEnumerable<MemberInfo> Members(Type type)
        {
            const BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy;
            return type.GetMembers(flags)
                .Where(m => m is PropertyInfo || m is MethodInfo { IsSpecialName: false } method && method.GetParameters().Length == 0)
                .OrderByDescending(m => Depth(m.DeclaringType))
                // A property's accessor is numbered among the methods, so both follow the source.
                .ThenBy(m => m is PropertyInfo p ? (p.GetMethod ?? p.SetMethod).MetadataToken : m.MetadataToken);
        }

        static int Depth(Type type)
        {
            int depth = 0;
            for (; type != null; type = type.BaseType) depth++;
            return depth;
        }

        static void Place(ControlAttribute attribute, IUIDataInfo info, MemberInfo member, PropertyChangedType propertyChangedType,
            ref Control container, ref Control group, ref Control tabs)
        {
            if (attribute.PropertyChangedType.HasFlag(PropertyChangedType.Dynamic))
                attribute.PropertyChangedType = attribute.PropertyChangedType & ~PropertyChangedType.Dynamic | propertyChangedType;

            Control control = attribute.Create(info);
            if (control == null) return;
            // A control that builds its own parts (the gradient editor) reads its data through this.
            control.DataObjectFunc ??= info;
            switch (attribute.AttributeType)
            {
                case ControlAttributeType.Container:
                    container.Add(control);
                    group = container;
                    return;
                case ControlAttributeType.Tabs:
                    container.Add(control);
                    group = tabs = control;
                    return;
                case ControlAttributeType.Tab:
                    (tabs ?? container).Add(control);
                    group = container = control;
                    return;
                case ControlAttributeType.Group:
                    (attribute.AttachToContainer ? group : container).Add(control);
                    group = control;
                    return;
            }

            group.Add(control);
            if (member is MethodInfo method)
                control.OnClick += (c, e) => method.Invoke(method.IsStatic ? null : info.GetObject(), null);

            PropertyCheckAttribute[] checks = member?.GetCustomAttributes<PropertyCheckAttribute>(true).ToArray() ?? [];
            if (checks.Length == 0) return;
            Type type = member.ReflectedType;
            bool Holds() => checks.All(check => check.Check(type.GetProperty(check.checkName)?.GetValue(info.GetObject())));
            control.Enabled = Holds();
            // Checked before each frame's drawing: the control itself is not drawn while disabled.
            group.OnBeforeRenderControl += (_, _) => control.Enabled = Holds();
        }

        internal static void KeepOverrides(Control parent, Control previous)
        {
            int rootLength = parent.GetPath().Length;
            foreach (Control control in parent.Enumerate(false))
            {
                Control old = previous.GetFromPath(control.GetPath().Substring(rootLength));
                if (old == null || old == previous) continue;
                foreach (string name in old.OverrideProperties)
                {
                    control.OverrideProperties.Add(name);
                    PropertyInfo property = typeof(Control).GetProperty(name);
                    if (property is { CanRead: true, CanWrite: true })
                        property.SetValue(control, property.GetValue(old));
                }
            }
        }
    }
}
