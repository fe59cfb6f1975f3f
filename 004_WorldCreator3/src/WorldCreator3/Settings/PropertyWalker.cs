namespace WorldCreator3.Settings;

/// <summary>
/// Called for each property of a distribution tree; setting walk to false skips its children.
/// </summary>
public delegate void PropertyWalker(DistributionProperty property, ref bool walk);
