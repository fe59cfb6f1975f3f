/*
 * Linear interpolation from min toward max by an unclamped factor, matching
 * FloatExtensions.InterpolateFrom.
 */
namespace WorldCreator3.Util.Helpers
{
    public static class WCMath
    {
        public static float Lerp(float min, float max, float factor)
        {
            return min + (max - min) * factor;
        }
    }
}
