using System;

namespace WorldCreator3.UI.Controls
{
    /// <summary>
    /// Checks and steps the text of a text box. OnValueChanged pushes new text out to the box.
    /// </summary>
    public interface ITextConverter
    {
        event Action<string> OnValueChanged;
        bool Convert(string text, bool invokeEvent);
        string Slide(string text, float distance);
    }
}
