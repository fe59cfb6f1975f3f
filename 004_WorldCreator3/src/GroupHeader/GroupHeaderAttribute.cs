/*
 * Shows a group header as the base row plus one templated header control, with the change type
 * fixed to Nothing.
 */
using Controls.Base;
using Strings2;
using WorldCreator3.Settings;
using UI = WorldCreator3.UI;

namespace GroupHeader
{
    internal class GroupHeaderAttribute : BaseControl
    {
        /// <summary>
        /// Only the name can be set; no change type or layout flag is taken.
        /// </summary>
        public GroupHeaderAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null) : base(name, PropertyChangedType.Nothing, false)
        {
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            var c = base.Create(propertyInfo);
            var headerControl = c.AddGet<UI.Control>(new UI.Control()
            {
                Name = StringLookup.Decode2(1943450824 << 2 ^ -816138146),
                TemplateControl = StringLookup.Decode2(412488381 ^ 412514755)
            });
            headerControl.OverrideProperties.Add("Position");
            return c;
        }
    }
}
