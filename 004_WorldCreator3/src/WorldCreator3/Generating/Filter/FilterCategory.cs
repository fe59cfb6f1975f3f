namespace WorldCreator3.Generating.Filter;

/// <summary>
/// The group a filter is listed under in the filter picker.
/// </summary>
public enum FilterCategory
{
	General,
	Erosion,
	Simulation,
	Sediment,
	Drift,
	Dry,
	Effect,
	Design,
	Terrace,
	Ridged,
}

/// <summary>
/// How a filter's result is compared with the input. The generator packs the value from bit 1 of
/// the operation constant.
/// </summary>
public enum FilterOperationCompare
{
	Threshold,
}
