/*
 * Stores keyframes sorted by time and evaluates them: AnimationChannel finds the keyframes around
 * a requested time and asks the later one's Animatable to blend from the earlier one, so the base
 * type steps while AnimatableFloat interpolates.
 */
using System.Collections.Generic;
using WorldCreator3.Util.Helpers;

namespace WorldCreator3.Animation;

internal class Animatable<T>
{
    public T Value;

    public virtual T Get(Animatable<T> last, float v)
    {
        return Value;
    }
}

internal class AnimatableFloat : Animatable<float>
{
    /// <summary>
    /// Receives the earlier keyframe despite the parameter name; v runs from 0 at that keyframe
    /// toward 1 at this one.
    /// </summary>
    public override float Get(Animatable<float> next, float v)
    {
        return Interpolate.Lerp(next.Value, Value, v);
    }
}

internal class AnimationChannel<T, J> where T : Animatable<J>, new()
{
    private readonly SortedDictionary<float, T> keyframes;

    public AnimationChannel()
    {
        keyframes = new SortedDictionary<float, T>();
    }

    public void Set(float time, J value)
    {
        if (keyframes.ContainsKey(time))
            keyframes[time].Value = value;
        else
            keyframes.Add(time, new T { Value = value });
    }

    public J Get(float time)
    {
        KeyValuePair<float, T>? last = null;
        foreach (var keyframe in keyframes)
        {
            if (keyframe.Key > time)
            {
                if (last == null)
                    return keyframe.Value.Value;
                // Keys 1 and 3 at time 2 give a fraction of 0.5; a time exactly on a key moves on
                // to the next pair with a fraction of 0.
                return keyframe.Value.Get(last.Value.Value, (time - last.Value.Key) / (keyframe.Key - last.Value.Key));
            }

            last = keyframe;
        }

        // Past the last keyframe its value holds, and an empty channel yields the default value.
        return last == null ? default : last.Value.Value.Value;
    }
}
