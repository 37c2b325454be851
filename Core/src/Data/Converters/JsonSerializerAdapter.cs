/*
 * Serializes and deserializes T with System.Text.Json and a fixed set of options. Null properties
 * are left out when writing, enums are read and written as camel-case names (integer values are
 * also accepted on read), and IPAddress values go through IpAddressConverter.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Core.Data.Converters
{
    public class JsonSerializerAdapter<T> : ISerializer<T>
    {
        public T? Deserialize(string serializedData)
        {
            return JsonSerializer.Deserialize<T>(serializedData, GetOptions());
        }

        public string Serialize(T? value)
        {
            return JsonSerializer.Serialize(value, GetOptions());
        }

        private static JsonSerializerOptions GetOptions()
        {
            // A new options instance is built on every call, so the two methods never share state.
            return new JsonSerializerOptions()
            {
                DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
                Converters = {
                    new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true),
                    new IpAddressConverter()
                }
            };
        }
    }
}
