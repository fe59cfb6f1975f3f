/*
 * Shows a property as the base row plus a dropdown named with the base's MemberName. Its
 * SortEnumerable flag comes from the attribute and defaults to true.
 */
using App.Dropdowns;
using Controls.Base;
using WorldCreator3.Settings;
using UI = WorldCreator3.UI;

namespace SortableList
{
    internal class SortableListAttribute : BaseControl
    {
        /// <summary>
        /// This is fixed at construction, so every dropdown this attribute creates sorts the same
        /// way.
        /// </summary>
        private readonly bool sortEnumerable;

        public SortableListAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing, bool sortEnumerable = true) : base(name, propertyChangedType, false)
        {
            this.sortEnumerable = sortEnumerable;
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            var c = base.Create(propertyInfo);
            c.AddGet<DropdownControl>(new DropdownControl()
            {
                SortEnumerable = sortEnumerable,
                Name = MemberName
            });
            return c;
        }
    }
}
