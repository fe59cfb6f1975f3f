using System.ComponentModel;
using WorldCreator3.Render;
using WorldCreator3.Util;

namespace WorldCreator3.Generating;

/// <summary>
/// A generator that builds a shader using a template and text watchers
/// </summary>
public class ShaderGenerator
{
    /// <summary>
    /// The current generated shader code
    /// </summary>
    public string Code => watcher.Text;
    /// <summary>
    /// The managed shader
    /// </summary>
    private ManagedShader shader;
    /// <summary>
    /// The current text watcher
    /// </summary>
    private TextWatcherString watcher;
    /// <summary>
    /// The template
    /// </summary>
    private ITextWatcher template;
    /// <summary>
    /// For which string the different template text watchers are
    /// </summary>
    private readonly Dictionary<string, List<ITextWatcher>> textWatchers;

    /// <summary>
    /// Create a new shader generator using a pipeline and glsl shader templates
    /// </summary>
    /// <param name="pipeline">The pipeline which the shader should have</param>
    /// <param name="includePath">The path to the main include</param>
    /// <param name="entryPoint">The functions name at which the pipeline should start</param>
    public ShaderGenerator(ManagedComputePipeline pipeline, string includePath, string entryPoint = "main")
    {
        textWatchers = new Dictionary<string, List<ITextWatcher>>();
        watcher = new TextWatcherString(includePath);
        shader = ManagedShader.FromText(watcher, entryPoint, pipeline);
    }

    /// <summary>
    /// Clear all watchers
    /// </summary>
    public void Clear()
    {
        // Only drops the watchers; they are not disposed here.
        textWatchers.Clear();
    }
    /// <summary>
    /// Set the template for a pipeline
    /// </summary>
    /// <param name="watcher">The text watcher for the template</param>
    /// <param name="rebuild">Whether or not to rebuild the shader immediately</param>
    public void SetTemplate(ITextWatcher watcher, bool rebuild = true)
    {
        template = watcher;
        // Any later change of the template text rebuilds the shader.
        template.OnTextChanged += OnTextChanged;
        if (rebuild) template.Refresh();
    }

    private void OnTextChanged(string obj) => Rebuild();
    /// <summary>
    /// Add an open text watchers `text`. After the initial update (creation), watchers are not updated unless <see cref="Rebuild"/> or <see cref="SetTemplate"/> is called.
    /// </summary>
    /// <param name="templateString">The string that has to be templated</param>
    /// <param name="textWatcher">The text watcher for the string</param>
    [Localizable(false)]
    public void Add(string templateString, ITextWatcher textWatcher)
    {
        // Several watchers may share one template string; their texts are joined in the order they
        // were added.
        if (!textWatchers.TryGetValue(templateString, out var watchers))
            textWatchers.Add(templateString, watchers = new List<ITextWatcher>());
        watchers.Add(textWatcher);
    }
    /// <summary>
    /// Dispose all resources
    /// </summary>
    public void Dispose()
    {
        template?.Dispose();
        shader?.Dispose();
        foreach (var textWatchers in textWatchers)
        foreach (var watcher in textWatchers.Value)
            watcher.Dispose();
        template = null;
        shader = null;
    }

    /// <summary>
    /// Rebuild the shader
    /// </summary>
    public void Rebuild()
    {
        // Each key in the template is replaced by the joined texts of its watchers. An empty key
        // makes string.Replace throw.
        string newText = template.Text;
        foreach (var textWatcher in textWatchers)
        {
            string text = "";
            foreach (var watcher in textWatcher.Value)
                text += watcher.Text;
            newText = newText.Replace(textWatcher.Key, text);
        }

        // The shader is built from this watcher, so setting its text is what carries the new code
        // to the shader.
        watcher.Text = newText;
    }
}
