/*
 * Adds an export-type container control and, once the deferred action runs, makes its toggle
 * disable the parent's "exportDist" and "exportPolyCount" controls when toggled on and re-enable
 * them when toggled off.
 */
using WorldCreator3.UI;
using WorldCreator3.UI.Controls.State;
using WorldCreator3.Util;

namespace ToggleBinding
{
    static class ToggleStateBinder
    {
        public static void Normalize(WorldCreator3.UI.Control container)
       {
            var exportTypeContainer = container.AddGet(new WorldCreator3.UI.Control
                {Name = Strings2.StringLookup.Decode2(-1481370562 ^ -1481288466), TemplateControl = "ExportTypeContainer"});
           exportTypeContainer.OverrideProperties.Add(Strings2.StringLookup.Decode2(-492361808 ^ -492365268));
            
           // If the container's state is not a ToggleState when this action runs, no handler is
           // attached.
           WorldCreator3.WorldCreator.DeferAction(() =>
           {
               if (exportTypeContainer?.State is not ToggleState toggleState)
                   return;
               
               // Controls are searched in container.Parent at each toggle, so matching controls
               // added later are also affected.
               toggleState.OnToggle += c =>
               {
                   foreach (var otherControl in container.Parent.FindControls(c =>
                                c.Name == "exportDist" || c.Name == "exportPolyCount", false, false))
                       otherControl.Enabled = !c;
               };
           });
       }
    }
}
