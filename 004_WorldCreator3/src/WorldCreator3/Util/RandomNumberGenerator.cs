namespace WorldCreator3.Util;

public static class RandomNumberGenerator
{
    /// <summary>
    /// Any uint, e.g. a fresh seed.
    /// </summary>
    public static uint GetUInt32() => (uint)Random.Shared.NextInt64(1L << 32);
}
