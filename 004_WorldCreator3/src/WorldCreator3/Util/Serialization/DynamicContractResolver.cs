/*
 * A Newtonsoft contract resolver that keeps only the JSON properties a caller-supplied predicate
 * accepts, so that serialization with it ignores every other member.
 */
using Newtonsoft.Json.Serialization;

namespace WorldCreator3.Util.Serialization;

public class DynamicContractResolver : DefaultContractResolver
{
    private readonly Func<JsonProperty, bool> callback;

    public DynamicContractResolver(Func<JsonProperty, bool> callback) => this.callback = callback;

    protected override IList<JsonProperty> CreateProperties(Type type, Newtonsoft.Json.MemberSerialization memberSerialization)
    {
        var properties       = base.CreateProperties(type, memberSerialization);
        var resolvedProperties = new List<JsonProperty>();

        foreach (var property in properties)
        {
            // Accepted properties keep the order produced by the base resolver.
            if (callback(property))
                resolvedProperties.Add(property);
        }

        return resolvedProperties;
    }
}
