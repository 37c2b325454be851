/*
 * Converts IPAddress values to and from JSON strings. Reading parses a string token and returns
 * the loopback address when the text won't parse or the token is not a string. Writing emits the
 * address's text form.
 */
using System;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Core.Data.Converters
{
    public class IpAddressConverter : JsonConverter<IPAddress>
    {
        public override IPAddress Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options)
        {
            if (reader.TokenType == JsonTokenType.String)
            {
                // Unparsable text, and a null string, become the loopback address rather than an
                // error.
                return IPAddress.TryParse(reader.GetString(), out var address) ? address : IPAddress.Loopback;
            }
            else
            {
                // An object or array is skipped whole, so the reader ends on its last token.
                reader.Skip();
                return IPAddress.Loopback;
            }
        }

        public override void Write(Utf8JsonWriter writer, IPAddress value, JsonSerializerOptions options)
        {
            writer.WriteStringValue(value.ToString());
        }
    }
}
