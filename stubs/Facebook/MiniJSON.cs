// Stand-in for Facebook.MiniJSON, the JSON helper shipped with the Facebook SDK: Deserialize gives
// Dictionary<string, object>, List<object>, string, long, double, bool or null; Serialize writes those (and any
// IDictionary / IList, numbers, strings) back as JSON text.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (JsonDocument document = JsonDocument.Parse(json))
                {
                    return Convert(document.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private static object Convert(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    var map = new Dictionary<string, object>();
                    foreach (JsonProperty property in element.EnumerateObject()) map[property.Name] = Convert(property.Value);
                    return map;
                case JsonValueKind.Array:
                    var list = new List<object>();
                    foreach (JsonElement item in element.EnumerateArray()) list.Add(Convert(item));
                    return list;
                case JsonValueKind.String:
                    return element.GetString();
                case JsonValueKind.Number:
                    long integer;
                    // An integer too large for a long, or one written with an exponent, comes back
                    // as a double here; Facebook's MiniJSON gives 0 for those.
                    if (element.TryGetInt64(out integer)) return integer;
                    return element.GetDouble();
                case JsonValueKind.True:
                    return true;
                case JsonValueKind.False:
                    return false;
                default:
                    return null;
            }
        }

        public static string Serialize(object obj)
        {
            var builder = new StringBuilder();
            Write(builder, obj);
            return builder.ToString();
        }

        private static void Write(StringBuilder builder, object value)
        {
            if (value == null)
            {
                builder.Append("null");
            }
            else if (value is string || value is char)
            {
                builder.Append(JsonSerializer.Serialize(value.ToString()));
            }
            else if (value is bool)
            {
                builder.Append((bool)value ? "true" : "false");
            }
            else if (value is IDictionary)
            {
                builder.Append('{');
                bool first = true;
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    if (!first) builder.Append(',');
                    first = false;
                    Write(builder, entry.Key.ToString());
                    builder.Append(':');
                    Write(builder, entry.Value);
                }
                builder.Append('}');
            }
            else if (value is IList)
            {
                builder.Append('[');
                bool first = true;
                foreach (object item in (IList)value)
                {
                    if (!first) builder.Append(',');
                    first = false;
                    Write(builder, item);
                }
                builder.Append(']');
            }
            else if (value is float || value is double || value is decimal)
            {
                builder.Append(System.Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            }
            else if (value is System.IConvertible)
            {
                builder.Append(System.Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else
            {
                Write(builder, value.ToString());
            }
        }
    }
}
