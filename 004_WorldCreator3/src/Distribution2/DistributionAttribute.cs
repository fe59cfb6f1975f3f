/*
 * Shows a distribution property as the base row with a DistributionControl. Its getter and setter
 * reach the value through the row's first data function on every call.
 */
using Controls.Base;
using DistributionEditor;
using WorldCreator3.Settings;
using UI = WorldCreator3.UI;

namespace Distribution2
{
    internal class DistributionAttribute : BaseControl
    {
        public DistributionAttribute([System.Runtime.CompilerServices.CallerMemberName] string name = null!, PropertyChangedType propertyChangedType = PropertyChangedType.Nothing) : base(name, propertyChangedType, true)
        {
        }

        public override UI.Control Create(IUIDataInfo propertyInfo)
        {
            var c = base.Create(propertyInfo);

            c.Add(new DistributionControl(() =>
                {
                    var value = c.GetFirstDataFunction(true)?.GetData();
                    // This yields null when there is no data function or the value is not a
                    // DistributionProperty. The setter likewise does nothing when there is no data
                    // function.
                    return value is DistributionProperty dp ? dp : null;
                },
                (d) =>
                {
                    c.GetFirstDataFunction(true)?.SetData(d, false, null);
                })
            {
                VerticalScroll = false,
                ClipContent = false
            });

            c.SetCustomProperty("DEF", PropertyChangedType);
            return c;
        }
    }
}
