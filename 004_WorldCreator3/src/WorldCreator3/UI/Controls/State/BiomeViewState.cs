/*
 * Fills a container control for a biome with a template control. SetControl sets layout to fill
 * horizontally and shrink vertically, then UpdateUI reads the Biome from the first data function
 * and rebuilds the contents only when its Count differs from the last one seen.
 */
using Annotations;
using WorldCreator3.Settings;

namespace WorldCreator3.UI.Controls.State;

[LabelAttribute("biomeview")]
public class BiomeViewState : ControlState
{
    private int childrenCount;

    public BiomeViewState()
    {
        // -1 makes the first UpdateUI that finds a biome with a non-negative Count rebuild.
        childrenCount = -1;
    }

    #region Control overrides

    public override void SetControl(Control control)
    {
        if(this.control == control)
            return;
        // Only one control can be bound; a second, different control throws NotSupportedException.
        if(this.control != null) 
            throw new NotSupportedException();
        
        this.control = control;
        
        this.control.HorizontalLayoutMode = LayoutMode.Fill;
        this.control.VerticalLayoutMode = LayoutMode.Shrink;

        Refresh();
        UpdateUI();
    }

    public override void Refresh()
    {
        Release();
    }

    public override void Release()
    {
    }

    public override void UpdateUI()
    {
        var biome = control?.GetFirstDataFunction()?.GetData() as Biome;
        if (biome == null)
            return;
        if (biome.Count != childrenCount)
        {
            childrenCount = biome.Count;
            control!.ClearAndDelete();
            // The rebuild adds a single control using the "Biome" template, whatever the count.
            control.Add(new Control()
            {
                TemplateControl = "Biome",
            });
        }
    }

    public override void UpdateData(bool recordAction)
    {
    }
    #endregion
}
