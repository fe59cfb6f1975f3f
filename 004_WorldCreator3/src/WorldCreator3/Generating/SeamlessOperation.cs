namespace WorldCreator3.Generating;

/// <summary>
/// How seamless blending joins opposite edges. The blend shader receives the integer value.
/// </summary>
public enum SeamlessOperation
{
    Average,
    Min,
    Max,
}
