/*
 * Holds text in memory and raises OnTextChanged whenever a different value is assigned to Text.
 * Include files are read from embedded resources under an optional path prefix.
 */
using System.ComponentModel;

namespace WorldCreator3.Util;

public class TextWatcherString : ITextWatcher, IDisposable
{
    private readonly string includePath;

    [Localizable(false)]
    public string Text
    {
        get => text;
        set
        {
            // Assigning the same content again, including null over null, raises no event.
            if (Equals(text, value))
                return;

            text = value;
            OnTextChanged?.Invoke(value);
        }
    }

    private string                      text;
    public  event Action<string> OnTextChanged;

    public TextWatcherString(string includePath = null) => this.includePath = includePath;

    public string ReadIncludeFile(string path)
    {
        if (string.IsNullOrEmpty(path))
            return "";

        // This is plain concatenation, so the prefix needs its own trailing separator, as in
        // "Shaders/" + "common.hlsl".
        path = includePath + path;
        return ResourceHelper.GetTextFromResource(path);
    }

    public void Refresh() => OnTextChanged?.Invoke(Text);

    public void Dispose() { }
}
