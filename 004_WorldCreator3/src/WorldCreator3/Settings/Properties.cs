namespace WorldCreator3.Settings;

/// <summary>
/// Names of the custom properties that the controls read from themselves or their parents.
/// </summary>
public static class Properties
{
    // The same filter key that DropDownState reads.
    public const string CustomTypeFilter = "typefilter";
    // The dropdown runs this callback after writing its value; GradientEditorControl sets it.
    public const string Changed = "OnValueChanged";
    public const string DefaultAddButtonName = nameof(DefaultAddButtonName);
}
