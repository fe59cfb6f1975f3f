/*
 * Builds the control through the base class, then nests a child inside it that uses
 * UI/category.xml and carries the category flag. The outer control, not the child, is what callers
 * get back.
 */
namespace Controls.SettingRows;

using System.Runtime.CompilerServices;
using Controls.Base;
using WorldCreator3.Settings;
using WorldCreator3.UI;

internal class Category : BaseControl
{
    public Category([CallerMemberName] string name = null!, bool editable = false) : base(name, PropertyChangedType.Nothing, editable)
    {

    }

    public override Control Create(IUIDataInfo propertyInfo)
    {
        Control outercontrol = base.Create(propertyInfo);

        // The child's name comes from the outer name, so an outer control named "Terrain" holds a
        // child named "Category_Terrain".
        var categoryControl = outercontrol.AddGet(new Control()
        {
            Name = $"Category_{outercontrol.Name}",
            TemplateControl = "UI/category.xml",
        });

        categoryControl.OverrideProperties.Add("Category");
        categoryControl.SetCustomProperty("IsCategory", true);
        
        return outercontrol;
    }
}
