using Comparers;
using Configuration;
using Newtonsoft.Json;
using WorldCreator3.Util;
namespace WorldCreator3.UI;
public class ControlTemplateFile : WCFile
{
    private int templateIndex = 1;
    /// <summary>
    /// Keys compare case-insensitively, so "Panel" and "panel" name the same template and Add
    /// rejects the second.
    /// </summary>
    private readonly Dictionary<string, Control> controlTemplates = new(new CaseInsensitiveEqualityComparer());
    public event Action<(string Name, Control Control)>? OnTemplateAdded;
    public event Action<(string Name, Control Control)>? OnTemplateChanged;
    public event Action<(string Name, Control Control)>? OnTemplateRemoved;
    /// <summary>
    /// Returns a template by name. If the template cannot be obtained, null is returned.
    /// </summary>
    public Control? Get(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return null;
        if (controlTemplates.TryGetValue(name, out Control? template))
            return template;
        return null;
    }
    /// <summary>
    /// Generated controls are gathered here first and removed afterwards, so the tree is not
    /// changed while Enumerate walks it.
    /// </summary>
    private readonly List<Control> generatedCache = new();
    private void RemoveGenerated(Control control)
    {
        foreach (Control c in control.Enumerate(true))
        {
            if (c.WasGenerated)
                generatedCache.Add(c);
        }
        foreach (Control c in generatedCache)
            c.Remove();
        generatedCache.Clear();
    }
    public void UpdateAllTemplates()
    {
        foreach (KeyValuePair<string, Control> template in controlTemplates)
            template.Value.UpdateFromTemplate(false);
        // Runs only after every template has updated in the loop above, so parents are refreshed
        // against the finished set.
        foreach (KeyValuePair<string, Control> template in controlTemplates)
            template.Value.RefreshParents();
    }
    /// <summary>
    /// Adds a template object. If the method returns true, the name of the template and the template control is provided.
    /// Returns false and a template object with null as name and control if it could not be added because of a name conflict.
    /// </summary>
    public bool Add(string name, Control control)
    {
        // On a name conflict nothing is changed and no event is raised.
        if (controlTemplates.ContainsKey(name))
            return false;
        RemoveGenerated(control);
        control.UpdateFromTemplate(false);
        SetTemplateIndexValues(control);
        controlTemplates.Add(name, control);
        UpdateAllTemplates();
        OnTemplateAdded?.Invoke((name, control));
        return true;
    }
    public bool Apply(Control control)
    {
        // The control's TemplateControl must name an existing template, which the control then
        // replaces; a control without one changes nothing.
        if (Get(control.TemplateControl) == null)
            return false;
        RemoveGenerated(control);
        controlTemplates[control.TemplateControl] = control;
        control.UpdateFromTemplate(false);
        SetTemplateIndexValues(control);
        UpdateAllTemplates();
        OnTemplateChanged?.Invoke((control.TemplateControl, control));
        return true;
    }
    /// <summary>
    /// Removes a template from the template list by its name.
    /// Returns true if the template existed.
    /// </summary>
    public bool Remove(string name)
    {
        if (controlTemplates.TryGetValue(name, out Control? control))
        {
            controlTemplates.Remove(name);
            OnTemplateRemoved?.Invoke((name, control));
            return true;
        }
        return false;
    }
    private void SetTemplateIndexValues(Control control)
    {
        // An ignored control is skipped with its whole subtree and takes no number. Otherwise
        // numbering is depth-first: a root given 5 leaves 6 for its first child.
        if (control.IgnoreInTemplate)
            return;
        control.TemplateIndex = templateIndex++;
        foreach (Control c in control)
            SetTemplateIndexValues(c);
    }
    /// <summary>
    /// Returns all templates.
    /// </summary>
    public IEnumerable<(string Name, Control Control)> GetTemplates()
    {
        foreach (KeyValuePair<string, Control> template in controlTemplates)
            yield return (template.Key, template.Value);
    }
    protected override void Clear()
    {
        controlTemplates.Clear();
        templateIndex = 1;
    }
    public override void Load()
    {
        try
        {
            // Clear all controls.
            foreach (string key in controlTemplates.Keys.ToArray())
                Remove(key);
            controlTemplates.Clear();
            // Load the controls.
            string text = ResourceHelper.GetText(FilePath);
            (Dictionary<string, Control>, int) templateAndIndex =
                JsonConvert.DeserializeObject<(Dictionary<string, Control>, int)>(text, JsonSettingsProvider.GetDefaultSettings())!;
            // Add numbers each loaded control from the current counter, which the saved counter
            // then replaces.
            foreach (KeyValuePair<string, Control> kv in templateAndIndex.Item1)
                Add(kv.Key, kv.Value);
            templateIndex = templateAndIndex.Item2;
            UpdateAllTemplates();
        }
        catch (Exception e)
        {
            Logger.Log("Unable to read template settings.", e, LogType.Error);
        }
    }
    protected override void SaveFile(string path)
    {
        // Ignored controls are removed from the live templates, so they are neither written nor
        // kept after saving.
        List<Control> ignoreInTemplate = new();
        foreach (KeyValuePair<string, Control> template in controlTemplates)
        {
            foreach (Control c in template.Value.GetChildren(true, false))
            {
                if (c.IgnoreInTemplate)
                    ignoreInTemplate.Add(c);
            }
        }
        foreach (Control c in ignoreInTemplate)
            c.Remove();
        File.WriteAllText(
            path,
            JsonConvert.SerializeObject((controlTemplates, templateIndex), Formatting.Indented, JsonSettingsProvider.GetDefaultSettings())
            );
    }
}
