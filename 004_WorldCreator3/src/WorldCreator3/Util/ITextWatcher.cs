using System;

namespace WorldCreator3.Util;

/// <summary>
/// Shader source text that reports when it changes, read from a file or held in memory.
/// </summary>
public interface ITextWatcher : IDisposable
{
    string Text { get; }
    event Action<string> OnTextChanged;
    string ReadIncludeFile(string path);
    void Refresh();
}
