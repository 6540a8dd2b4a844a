/*
 * Newtonsoft converter for int? fields that accepts JSON integers or strings containing digits and
 * turns any other token into null. Writing emits the value as it is.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text.RegularExpressions;

public class DynamicToNullableIntConverter : JsonConverter<int?>
{
    public override int? ReadJson(JsonReader reader, Type objectType, int? existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        JToken token = JToken.Load(reader);

        if (token.Type == JTokenType.Integer)
        {
            return token.ToObject<int?>();
        }
        else if (token.Type == JTokenType.String)
        {
            string str = token.ToString();
            // Only the first run of digits is kept, so signs and decimal points are dropped. "12
            // pcs" gives 12, "-5" gives 5 and "3.75" gives 3, while "abc" or a run too large for
            // int gives null.
            Match match = Regex.Match(str, @"\d+");
            if (match.Success && int.TryParse(match.Value, out int number))
            {
                return number;
            }
        }
        return null;
    }

    public override void WriteJson(JsonWriter writer, int? value, JsonSerializer serializer)
    {
        writer.WriteValue(value);
    }

    public override bool CanRead => true;
    public override bool CanWrite => true;
}
