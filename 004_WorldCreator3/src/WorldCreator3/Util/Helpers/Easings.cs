/*
 * Easing curves that map progress t, normally from 0 to 1, to an eased value that reaches 1 at t =
 * 1.
 */
using System;

namespace WorldCreator3.Util.Helpers
{
	public static class Easings
	{
        public static float ElasticIn(float t)
        {
            float p = 0.3f;
            float s = p / 4;
            // t is shifted to t - 1, so the exponential is 1 at the end and about 0.001 at the
            // start; with s = p/4 the sine is -1 at t = 1, and the negation gives 1.
            float postFix = (float)Math.Pow(2, 10 * (t -= 1));
            return -(postFix * (float)Math.Sin((t - s) * (2 * (float)Math.PI) / p));
        }
        public static float ElasticInOut(float t)
        {
            float s = 0.3f * 1.5f / 4;
            float p = 0.3f * 1.5f;

            t *= 2;
            // A scaled t of 2 is the end of the curve, so it returns exactly 1 without evaluating
            // the sine.
            if (t == 2)
                return 1;
            if (t < 1)
                return -0.5f * ((float)Math.Pow(2, 10 * (t -= 1)) * (float)Math.Sin((t - s) * (2 * (float)Math.PI) / p));
            return (float)Math.Pow(2, -10 * (t -= 1)) * (float)Math.Sin((t - s) * (2 * (float)Math.PI) / p) * 0.5f + 1;
        }

        public static float BounceOut(float t)
        {
            // 7.5625 is (11/4)^2, so the first parabola reaches 1 at t = 4/11; the later arcs
            // bottom out at 0.75, 0.9375 and 0.984375, and the last one ends at exactly 1 when t =
            // 1.
            if(t < 4.0 / 11.0)
                return  7.5625f * t * t;
            if (t < 8.0f / 11.0f )
                return 7.5625f * (t -= 6.0f / 11.0f) * t + 0.75f;
            if (t < 10.0f / 11.0f )
                return 7.5625f * (t -= 9.0f / 11.0f) * t + 0.9375f;
            return 7.5625f * (t -= 21.0f / 22.0f) * t + 0.984375f;
        }
    }
}
