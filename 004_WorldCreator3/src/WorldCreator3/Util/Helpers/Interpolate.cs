namespace WorldCreator3.Util.Helpers
{
    public static class Interpolate
    {
        /// <summary>
        /// Returns a float that is an interpolation between min and max, using value as the weight between them.
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public static float Lerp(float min, float max, float value)
        {
            // value is not clamped: Lerp(10, 20, 0.25) = 12.5, and value 2 extrapolates to 30.
            return min + (max - min) * value;
        }
    }
}
