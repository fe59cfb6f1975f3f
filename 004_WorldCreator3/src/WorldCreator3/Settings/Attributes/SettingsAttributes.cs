/*
 * Base for attributes that turn a member into a settings control. The constructor records the
 * member name, looks up a localized display name, and stores the change type and order. Subclasses
 * must implement Create and may override AttributeType (Control by default) and AttachToContainer.
 * ControlAttributeEmpty carries no name and creates no control.
 */
using System;
using System.Security.Cryptography;

namespace WorldCreator3.Settings.Attributes
{
    public abstract class ControlAttribute : Attribute
    {
        public int Order;
        public abstract UI.Control Create(IUIDataInfo propertyInfo);
        public string Name { get; set; }
        public string MemberName { get; set; }
        public PropertyChangedType PropertyChangedType;
        public virtual bool AttachToContainer => false;

        /// <summary>
        /// The lookup key is "settingscontrol" plus the name with "set_" removed. For example, a
        /// member "set_Scale" looks up "settingscontrolScale". On a miss Name keeps the raw name,
        /// "set_" included. A null or empty name leaves Name null.
        /// </summary>
        public ControlAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing, int order = -1)
        {
            MemberName = name;
            if(!string.IsNullOrEmpty(name))
                if (Util.Localization.Get("settingscontrol" + name?.Replace("set_", ""), out var outname))
                    Name = outname;
                else
                    Name = name;
            else Name = null;

            this.PropertyChangedType = propertyChangedType;
            this.Order = order;
        }

        public virtual ControlAttributeType AttributeType => ControlAttributeType.Control;
    }

    public class ControlAttributeEmpty : ControlAttribute
    {
        /// <summary>
        /// Passes null explicitly, so CallerMemberName does not apply and both Name and MemberName
        /// stay null.
        /// </summary>
        public ControlAttributeEmpty(PropertyChangedType propertyChangedType = PropertyChangedType.Nothing) : base(null, propertyChangedType)
        {
        }
        /// <summary>
        /// Produces no control at all, so callers of Create must accept null.
        /// </summary>
        public override UI.Control Create(IUIDataInfo info)
        {
            return null;
        }
    }
}
