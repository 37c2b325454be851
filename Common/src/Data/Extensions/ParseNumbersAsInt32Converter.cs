using Newtonsoft.Json;
using System;

namespace Common.Data.Extensions;

public class ParseNumbersAsInt32Converter : JsonConverter
{
    public override bool CanConvert(Type objectType)
    {
        // Also claims object, so numbers read into untyped members and dictionary values are
        // narrowed as well.
        return objectType == typeof(long) || objectType == typeof(long?) || objectType == typeof(object);
    }

    /// <summary>
    /// Only reading is converted: writing through this converter called itself again for a long.
    /// </summary>
    public override bool CanWrite => false;

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // A nested object or array is read whole. Whole numbers are narrowed only for object
        // members, since a long member takes a long; outside the int range Convert.ToInt32 throws
        // OverflowException.
        if (reader.TokenType is JsonToken.StartObject or JsonToken.StartArray)
        {
            return serializer.Deserialize(reader);
        }

        return objectType == typeof(object) && reader.Value is long ? Convert.ToInt32(reader.Value) : reader.Value;
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, value);
    }
}
