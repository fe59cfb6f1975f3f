/*
 * Controls how DistributionProperty values are written to and read from JSON with Newtonsoft.Json,
 * handing both directions back to the serializer.
 */
using Newtonsoft.Json;
using WorldCreator3.Settings;

namespace Converters
{
    internal class DistributionPropertyConverter : JsonConverter<DistributionProperty>
    {
        public override void WriteJson(JsonWriter writer, DistributionProperty value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value, typeof(object));
        }

        public override DistributionProperty ReadJson(JsonReader reader, Type objectType, DistributionProperty existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            var result = serializer.Deserialize<DistributionProperty>(reader);
            // A null result, as from a JSON null, keeps the existing value instead of replacing
            // it.
            if (result == null) return existingValue;
            return result;
        }
    }
}
