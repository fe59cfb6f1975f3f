namespace WorldCreator3.Settings.Attributes
{
    /// <summary>
    /// The static method that CustomControlAttribute binds by name to fill its control.
    /// </summary>
    internal delegate void FunctionDelegate(UI.Control control);
}
