/*
 * Generic helpers: swapping two variables, and cloning or persisting objects as JSON through
 * Json.NET with settings from JsonSettingsProvider. WcDuplicate hands SerializeWc's text to
 * DeserializeWc, which initializes filters after loading.
 */
using System;
using Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace WorldCreator3.Util;

public static class Helper
{
    public static void Swap<T>(ref T left, ref T right)
    {
        var tmp = left;
        left = right;
        right = tmp;
    }

    /// <summary>
    /// Deep copy through a JSON round trip, so only what the default settings serialize carries
    /// over, and the result can be null.
    /// </summary>
    public static T WcDuplicate<T>(this T o) where T : class
    {
        return DeserializeWc<T>(SerializeWc(o));
    }

    public static string SerializeWc<T>(this T o)
    {
        var settings = JsonSettingsProvider.GetDefaultSettings();
        var text = JsonConvert.SerializeObject(o, typeof(object), settings);
        
        return text;
    }

    public static string SerializeWc<T>(this T o, Func<JsonProperty, bool> callback)
    {
        var settings = JsonSettingsProvider.GetFilteredSettings(callback);
        var text = JsonConvert.SerializeObject(o, typeof(object), settings);

        return text;
    }
    
    public static T? DeserializeWc<T>(this string s) where T : class
    {
        // Empty or whitespace-only text yields null instead of a parse error.
        if (string.IsNullOrWhiteSpace(s)) return null;

        var o = JsonConvert.DeserializeObject(s, typeof(T), JsonSettingsProvider.GetDefaultSettings()) as T;

        switch (o)
        {
            case null:
                return null;
            // After parsing, each filter of a biome, or a lone filter, is initialized; other types
            // are returned as parsed.
            case WorldCreator3.Settings.Biome biome:
            {
                foreach (var filterProperty in biome.Filters)
                {
                    filterProperty.Settings.Filter.Initialize();
                }

                break;
            }
            case WorldCreator3.Generating.IFilter filter:
                filter.Initialize();
                break;
        }

        return o;
    }

    public static T? SimpleDuplicate<T>(this T o)
    {
        // Uses Json.NET's own defaults rather than the shared settings, and reads o's runtime
        // type, so o must not be null.
        return (T?) JsonConvert.DeserializeObject(JsonConvert.SerializeObject(o), o.GetType());
    }
}
