/*
 * Newtonsoft converter for string fields that accepts a JSON value of any type and keeps its text,
 * mapping only JSON null to a null string.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
public class DynamicToStringConverter : JsonConverter<string>
{
    public override string ReadJson(JsonReader reader, Type objectType, string existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var token = JToken.Load(reader);

        if (token == null || token.Type == JTokenType.Null)
            return null;

        // A number token such as 42 becomes "42", and an object or array becomes its JSON text.
        return token.ToString(); // This will convert any token to its string representation
    }

    public override void WriteJson(JsonWriter writer, string value, JsonSerializer serializer)
    {
        writer.WriteValue(value);
    }

    public override bool CanRead => true;
    public override bool CanWrite => true;
}
