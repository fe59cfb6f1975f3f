namespace WorldCreator3.UI;

/// <summary>
/// Style names of the control classes: a class is drawn with the style of its type name, or with
/// the style named for a particular use of it.
/// </summary>
public static class UILoader
{
    public static string GetStyle<T>(string name = null) where T : Control => name ?? typeof(T).Name;
}
