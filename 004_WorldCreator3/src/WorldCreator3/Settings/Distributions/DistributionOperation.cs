namespace WorldCreator3.Settings.Distributions
{
    /// <summary>
    /// How a distribution joins the value before it; DistributionProperty.GetOperationCode writes
    /// the shader code of each.
    /// </summary>
    public enum DistributionOperation
    {
        Add,
        Subtract,
        Min,
        Max,
        Multiply,
    }
}
