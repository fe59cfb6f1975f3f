namespace WorldCreator3.UI;

/// <summary>
/// Names of skin styles that controls are built with.
/// </summary>
public static class StyleNames
{
    public const string Button = nameof(Button);
    public const string Label = nameof(Label);
    public const string WhiteButton = nameof(WhiteButton);
    public const string BrowseButton = nameof(BrowseButton);
    public const string GradientBar = nameof(GradientBar);
    public const string PresetList = nameof(PresetList);
    public const string PresetItem = nameof(PresetItem);
    public const string PresetItemTitle = nameof(PresetItemTitle);
}
